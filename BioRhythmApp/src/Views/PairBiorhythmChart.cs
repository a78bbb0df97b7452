/*
 * Draws a 31-day chart for a pair of people. For each day it plots the average of the two people's
 * sine curves for periods of 23, 28, 33 and 38 days, and puts dots under the days where an average
 * crosses zero. Changing the anchor date or either birth date rebuilds the whole grid through
 * BuildChartGrid: month labels, day numbers with their dots, weekday names, legend, and a fresh
 * canvas. The curves are then redrawn on that canvas from the actual column widths, whenever the
 * canvas is attached or resized. A click on the graph row turns into a date and is shown in a
 * single reusable PairDayInfoWindow. SaveChartPngTemp renders the grid as it stands to a temporary
 * PNG.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using BioRhythmApp.Helpers;

namespace BioRhythmApp.Views;

public partial class PairBiorhythmChart : UserControl
{
    /// <summary>
    /// With 31 columns and the center at index 15, the anchor date has 15 days on each side.
    /// </summary>
    private const int DaysToShow = 31;
    private const int CenterDayIndex = 15;
    /// <summary>
    /// Keeps the graph row from collapsing to zero height, because that row's star height could
    /// otherwise shrink to nothing.
    /// </summary>
    private const double GraphMinHeight = 260;

    /// <summary>
    /// Assigned anew on every BuildChartGrid call, which discards the previous canvas together with
    /// the grid's other children.
    /// </summary>
    private Canvas _graphCanvas = null!;
    /// <summary>
    /// Holds the single open info window. It is cleared by that window's Closed handler, so the
    /// next click opens a new window.
    /// </summary>
    private PairDayInfoWindow? _pairInfoWindow;

    private DateTime _anchorDate = DateTime.Today;
    private DateTime _personABirthDate = DateTime.Today;
    private DateTime _personBBirthDate = DateTime.Today;

    /// <summary>
    /// Only used as labels passed to the info window on a click.
    /// </summary>
    public string PersonAName { get; set; } = "Персона A";
    public string PersonBName { get; set; } = "Персона B";

    public DateTime AnchorDate
    {
        get => _anchorDate;
        set
        {
            // Only the date part is kept, so a value with a time of day lands on the same column
            // and gives the same curves as midnight of that day.
            var normalized = value.Date;
            // An unchanged date returns early, which skips a full rebuild of every grid child.
            if (normalized == _anchorDate) return;
            _anchorDate = normalized;
            // A rebuild is needed, not just a redraw, because day numbers, month labels and
            // critical dots all depend on this date.
            BuildChartGrid();
            RedrawGraphs();
        }
    }

    public DateTime PersonABirthDate
    {
        get => _personABirthDate;
        set
        {
            var normalized = value.Date;
            if (normalized == _personABirthDate) return;
            _personABirthDate = normalized;
            // Critical dots depend on both birth dates, so the grid is rebuilt and not only the
            // curves.
            BuildChartGrid();
            RedrawGraphs();
        }
    }

    public DateTime PersonBBirthDate
    {
        get => _personBBirthDate;
        set
        {
            var normalized = value.Date;
            if (normalized == _personBBirthDate) return;
            _personBBirthDate = normalized;
            BuildChartGrid();
            RedrawGraphs();
        }
    }

    public PairBiorhythmChart()
    {
        // InitializeComponent has to run first, because BuildChartGrid reads ChartGrid, which
        // comes from the markup and is skipped while it is null.
        InitializeComponent();
        BuildChartGrid();
    }

    /// <summary>
    /// Сохраняет текущий вид ChartGrid как PNG во временный файл.
    /// Вызывайте после Dispatcher.UIThread.InvokeAsync(..., Render), если нужно дождаться готовности.
    /// </summary>
    public string SaveChartPngTemp(int width, int height)
    {
        // Throws rather than returning an empty path, so callers always get a real file path or an
        // exception.
        if (ChartGrid == null)
            throw new InvalidOperationException("ChartGrid не инициализирован.");

        // The grid is scaled to fit width × height, so the whole chart with its legend is in the picture.
        double scale = Math.Min(width / ChartGrid.Bounds.Width, height / ChartGrid.Bounds.Height);
        // The DPI is scaled along with the pixel size so the visual is drawn enlarged, not
        // cropped. For example, a 620×400 grid with width 1240 and height 1000 gives scale min(2,
        // 2.5) = 2, which is a 1240×800 bitmap at 192 DPI.
        using var bmp = new RenderTargetBitmap(new PixelSize((int)(ChartGrid.Bounds.Width * scale), (int)(ChartGrid.Bounds.Height * scale)), new Vector(96 * scale, 96 * scale));
        // Subpixel text smears on the bitmap's transparent background, so labels are drawn greyscale.
        RenderOptions.SetTextRenderingMode(ChartGrid, TextRenderingMode.Antialias);
        // Renders whatever layout the grid has now; if it has not been measured yet, Bounds are
        // zero and the sizes above are not usable.
        bmp.Render(ChartGrid);

        // The GUID in "N" format (32 hex digits) gives each call its own file name; deleting the
        // file is left to the caller.
        var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"pair_biorhythm_{Guid.NewGuid():N}.png");
        using (var fs = File.OpenWrite(path))
            bmp.Save(fs);

        return path;
    }

    /// <summary>
    /// Rows are 0 for month labels, 1 for day numbers and dots, 2 for the graph, 3 for weekdays and
    /// 4 for the legend. Everything is cleared first, so calling this again never stacks
    /// duplicates.
    /// </summary>
    private void BuildChartGrid()
    {
        if (ChartGrid == null) return;

        ChartGrid.ColumnDefinitions.Clear();
        ChartGrid.RowDefinitions.Clear();
        ChartGrid.Children.Clear();

        ChartGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        ChartGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        // Only the graph row is star-sized, so it takes all spare height while the label rows stay
        // at their natural size.
        ChartGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        ChartGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        ChartGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        for (int i = 0; i < DaysToShow; i++)
            ChartGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

        // Goes back CenterDayIndex days, so that column 15 is the anchor date.
        var startOfChart = _anchorDate.AddDays(-CenterDayIndex);
        // Month labels need the chart's first date to compute column spans, so this runs after
        // startOfChart is known.
        AddMonthLabels(startOfChart);

        for (int i = 0; i < DaysToShow; i++)
        {
            var day = startOfChart.AddDays(i);
            // The culture is built per day; "ddd" gives the short Russian weekday name, and its
            // first letter is raised to upper case below.
            var weekdayShort = day.ToString("ddd", new CultureInfo("ru-RU"));

            var dayNumText = new TextBlock
            {
                Text = day.Day.ToString(),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12,
                Margin = new Thickness(0, -2, 0, 0)
            };

            Grid.SetRow(dayNumText, 1);
            Grid.SetColumn(dayNumText, i);
            ChartGrid.Children.Add(dayNumText);

            // Returns null on days with no crossing, so most cells get only the number.
            var criticalMark = CreateCriticalMarkers(day);
            if (criticalMark != null)
            {
                Grid.SetRow(criticalMark, 1);
                Grid.SetColumn(criticalMark, i);
                // ZIndex 1 keeps the dots above the center-column highlight, which has ZIndex 0
                // and covers the same cell.
                criticalMark.ZIndex = 1;
                ChartGrid.Children.Add(criticalMark);
            }

            var dayLabel = new TextBlock
            {
                Text = char.ToUpper(weekdayShort[0]) + weekdayShort[1..],
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12,
                Foreground = (day.DayOfWeek == DayOfWeek.Sunday || day.DayOfWeek == DayOfWeek.Saturday)
                    ? Brushes.Red
                    : Brushes.Black
            };

            Grid.SetRow(dayLabel, 3);
            Grid.SetColumn(dayLabel, i);
            ChartGrid.Children.Add(dayLabel);

            if (i == CenterDayIndex)
            {
                // The translucent highlight spans rows 1–3 of column 15 only, marking the anchor
                // date across numbers, graph and weekday.
                var highlightBorder = new Border
                {
                    Background = new SolidColorBrush(
                        Color.FromArgb(30, 100, 100, 255),
                        1)
                };

                Grid.SetRow(highlightBorder, 1);
                Grid.SetRowSpan(highlightBorder, 3);
                Grid.SetColumn(highlightBorder, i);
                highlightBorder.ZIndex = 0;
                ChartGrid.Children.Add(highlightBorder);
            }

            // Each column draws only its left edge; the last column's right edge is added
            // separately after the loop.
            var delimiter = new Border
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1, 0, 0, 0)
            };

            Grid.SetRow(delimiter, 1);
            Grid.SetRowSpan(delimiter, 3);
            Grid.SetColumn(delimiter, i);
            ChartGrid.Children.Add(delimiter);
        }

        var outerRight = new Border
        {
            BorderBrush = Brushes.Black,
            BorderThickness = new Thickness(0, 0, 1, 0)
        };

        Grid.SetRow(outerRight, 1);
        Grid.SetRowSpan(outerRight, 3);
        Grid.SetColumn(outerRight, DaysToShow - 1);
        ChartGrid.Children.Add(outerRight);

        // Vertically centered in row 2. This matches v = 0 on the canvas, because RedrawGraphs
        // uses equal top and bottom margins.
        var centerLine = new Border
        {
            BorderBrush = ChartStyle.CenterLineBrush,
            BorderThickness = new Thickness(0, ChartStyle.CenterLineThickness, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };

        Grid.SetRow(centerLine, 2);
        Grid.SetColumnSpan(centerLine, DaysToShow);
        ChartGrid.Children.Add(centerLine);

        // The canvas spans all 31 columns from column 0, so canvas x = 0 is column 0's left edge.
        // RedrawGraphs depends on this for its x positions.
        _graphCanvas = new Canvas
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            MinHeight = GraphMinHeight
        };

        Grid.SetRow(_graphCanvas, 2);
        Grid.SetColumnSpan(_graphCanvas, DaysToShow);
        ChartGrid.Children.Add(_graphCanvas);

        var legendGrid = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 20,
            Margin = new Thickness(0, 2, 0, 0)
        };

        // The numbers in these legend texts are the same periods passed to Cross and used in
        // RedrawGraphs.
        legendGrid.Children.Add(CreateLegendItem("Физический (23)", ChartStyle.PrimaryPhysBrush));
        legendGrid.Children.Add(CreateLegendItem("Эмоциональный (28)", ChartStyle.PrimaryEmoBrush));
        legendGrid.Children.Add(CreateLegendItem("Интеллектуальный (33)", ChartStyle.PrimaryIntelBrush));
        legendGrid.Children.Add(CreateLegendItem("Интуитивный (38)", ChartStyle.PrimaryIntuiBrush));
        legendGrid.Children.Add(CreateCriticalLegendItem("Критические дни"));

        Grid.SetRow(legendGrid, 4);
        Grid.SetColumnSpan(legendGrid, DaysToShow);
        ChartGrid.Children.Add(legendGrid);

        // Added last in row 2 so it sits above the canvas and gets the clicks. A Transparent
        // background, unlike no background, makes it hit-testable.
        var hitOverlay = new Border
        {
            Background = Brushes.Transparent,
            Cursor = new Cursor(StandardCursorType.Hand)
        };

        Grid.SetRow(hitOverlay, 2);
        Grid.SetColumnSpan(hitOverlay, DaysToShow);
        hitOverlay.PointerPressed += OnChartPointerPressed;
        ChartGrid.Children.Add(hitOverlay);

        // The immediate RedrawGraphs calls in the setters often find zero bounds; these handlers
        // draw once the canvas has a real size, and again on each resize.
        _graphCanvas.AttachedToVisualTree += (_, __) => { RedrawGraphs(); };
        _graphCanvas.PropertyChanged += (_, e) =>
        {
            if (e.Property == Visual.BoundsProperty)
                RedrawGraphs();
        };
    }

    // -------------------- ПОМЕТКИ "ВНИЗУ ДАТЫ" --------------------
    private Control? CreateCriticalMarkers(DateTime day)
    {
        // The 1e-9 tolerance treats a value as exactly zero, unlike the looser 0.001 check below.
        static bool IsZero(double v) => Math.Abs(v) < 1e-9;

        // Averages the two people's sine values for one period; the result stays within [-1, 1].
        double AvgPair(DateTime date, double period, DateTime birthA, DateTime birthB)
        {
            var valA = Math.Sin(2.0 * Math.PI * (date - birthA).TotalDays / period);
            var valB = Math.Sin(2.0 * Math.PI * (date - birthB).TotalDays / period);
            return (valA + valB) / 2.0;
        }

        // Samples the start of the day, noon and the start of the next day. It reports true when
        // the average changes sign within the day, for example from 0.2 to -0.1, since their
        // product is negative.
        bool Cross(double period)
        {
            var vStart = AvgPair(day, period, PersonABirthDate, PersonBBirthDate);
            var vNoon = AvgPair(day.AddHours(12.0), period, PersonABirthDate, PersonBBirthDate);
            var vNext = AvgPair(day.AddDays(1.0), period, PersonABirthDate, PersonBBirthDate);

            // When all three samples are near zero the curve is flat, not crossing. For example,
            // birth dates 14 days apart cancel the 28-day average on every day, so no dots are
            // drawn for that period.
            if (Math.Abs(vStart) < 0.001 && Math.Abs(vNoon) < 0.001 && Math.Abs(vNext) < 0.001)
                return false;

            // A zero at the very start of the day counts here. A zero at the next midnight returns
            // false, so that crossing is marked once, on the following day.
            if (IsZero(vStart)) return true;
            if (IsZero(vNext)) return false;
            return vStart * vNext < 0;
        }

        // The order matters: index 0..3 matches periods 23, 28, 33 and 38, though all dots share
        // one color.
        var hits = new List<bool>
        {
            Cross(23), Cross(28), Cross(33), Cross(38)
        };

        int count = 0;
        foreach (var h in hits)
            if (h) count++;

        if (count == 0)
            return null;

        var grid = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, -6)
        };

        const double spacing = 8.0;
        // Centers the dots around the cell middle: with count = 3, startX = -(2)/2·8 = -8, so the
        // dots sit at -8, 0 and +8.
        double startX = -(count - 1) / 2.0 * spacing;

        int idx = 0;
        for (int i = 0; i < hits.Count; i++)
        {
            if (!hits[i]) continue;

            var dot = new Ellipse
            {
                Width = 5,
                Height = 5,
                Fill = new SolidColorBrush(ChartStyle.CriticalDotColor),
                [ToolTip.TipProperty] = "Критическая точка (пересечение 50%)",
                RenderTransform = new TranslateTransform(startX + idx * spacing, 0)
            };

            idx++;
            grid.Children.Add(dot);
        }

        return grid;
    }

    // -------------------- ГРАФИКИ --------------------
    private void RedrawGraphs()
    {
        // Same formula as AvgPair's parts: the fraction of the period elapsed since birth, mapped
        // onto one sine cycle.
        double S(DateTime date, DateTime birth, double period)
        {
            double days = (date - birth).TotalDays;
            return Math.Sin(2.0 * Math.PI * days / period);
        }

        if (_graphCanvas == null || ChartGrid == null) return;

        // Cleared before the size checks, so a canvas with no room ends up empty rather than
        // showing old curves.
        _graphCanvas.Children.Clear();

        double w = _graphCanvas.Bounds.Width;
        double h = _graphCanvas.Bounds.Height;
        if (w <= 0 || h <= 0) return;

        const double topMargin = 8;
        const double bottomMargin = 8;

        double top = topMargin;
        double bottom = h - bottomMargin;

        double innerHeight = bottom - top;
        if (innerHeight <= 0) return;

        // Column widths from the grid are needed below; this guards against a grid not yet rebuilt
        // with its 31 columns.
        if (ChartGrid.ColumnDefinitions.Count < DaysToShow)
            return;

        // Prefix sums of the actual column widths: cum[i] is column i's left edge, and cum[31] is
        // the total width. Curve points thus line up with the grid lines even when star columns
        // round to unequal widths.
        var cum = new double[DaysToShow + 1];
        cum[0] = 0;
        for (int i = 0; i < DaysToShow; i++)
            cum[i + 1] = cum[i] + ChartGrid.ColumnDefinitions[i].ActualWidth;

        double DayLeft(int col) => cum[col];
        double DayRight(int col) => cum[col + 1];
        double DayCenter(int col) => (DayLeft(col) + DayRight(col)) / 2.0;

        // Maps +1 to the top margin and -1 to the bottom. For example, h = 276 gives inner height
        // 260, and v = 0 gives y = 8 + 130 = 138, the middle.
        double ToY(double v) => top + innerHeight * (1 - (v + 1) / 2.0);

        var startOfChart = _anchorDate.AddDays(-CenterDayIndex);

        var ptsPhys = new List<Point>();
        var ptsEmo = new List<Point>();
        var ptsIntel = new List<Point>();
        var ptsIntui = new List<Point>();

        // A point half a day before the first date is placed at the left edge, so the curve
        // reaches the border instead of starting at the first column's center.
        var t0 = startOfChart.AddDays(-0.5);
        var yPhys0 = (S(t0, PersonABirthDate, 23) + S(t0, PersonBBirthDate, 23)) / 2.0;
        var yEmo0 = (S(t0, PersonABirthDate, 28) + S(t0, PersonBBirthDate, 28)) / 2.0;
        var yIntel0 = (S(t0, PersonABirthDate, 33) + S(t0, PersonBBirthDate, 33)) / 2.0;
        var yIntui0 = (S(t0, PersonABirthDate, 38) + S(t0, PersonBBirthDate, 38)) / 2.0;

        ptsPhys.Add(new Point(DayLeft(0), ToY(yPhys0)));
        ptsEmo.Add(new Point(DayLeft(0), ToY(yEmo0)));
        ptsIntel.Add(new Point(DayLeft(0), ToY(yIntel0)));
        ptsIntui.Add(new Point(DayLeft(0), ToY(yIntui0)));

        for (int i = 0; i < DaysToShow; i++)
        {
            // Each date is midnight, plotted at its column's center, so x positions move by whole
            // days from column to column.
            var date = startOfChart.AddDays(i);

            var valPhys = (S(date, PersonABirthDate, 23) + S(date, PersonBBirthDate, 23)) / 2.0;
            var valEmo = (S(date, PersonABirthDate, 28) + S(date, PersonBBirthDate, 28)) / 2.0;
            var valIntel = (S(date, PersonABirthDate, 33) + S(date, PersonBBirthDate, 33)) / 2.0;
            var valIntui = (S(date, PersonABirthDate, 38) + S(date, PersonBBirthDate, 38)) / 2.0;

            var xCenter = DayCenter(i);
            ptsPhys.Add(new Point(xCenter, ToY(valPhys)));
            ptsEmo.Add(new Point(xCenter, ToY(valEmo)));
            ptsIntel.Add(new Point(xCenter, ToY(valIntel)));
            ptsIntui.Add(new Point(xCenter, ToY(valIntui)));
        }

        // The right-edge counterpart: 30.5 days after the start is half a day past the last
        // column's date, placed at its right edge. Each list ends up with 33 points.
        var tN = startOfChart.AddDays(30.5);
        var yPhysN = (S(tN, PersonABirthDate, 23) + S(tN, PersonBBirthDate, 23)) / 2.0;
        var yEmoN = (S(tN, PersonABirthDate, 28) + S(tN, PersonBBirthDate, 28)) / 2.0;
        var yIntelN = (S(tN, PersonABirthDate, 33) + S(tN, PersonBBirthDate, 33)) / 2.0;
        var yIntuiN = (S(tN, PersonABirthDate, 38) + S(tN, PersonBBirthDate, 38)) / 2.0;

        ptsPhys.Add(new Point(DayRight(DaysToShow - 1), ToY(yPhysN)));
        ptsEmo.Add(new Point(DayRight(DaysToShow - 1), ToY(yEmoN)));
        ptsIntel.Add(new Point(DayRight(DaysToShow - 1), ToY(yIntelN)));
        ptsIntui.Add(new Point(DayRight(DaysToShow - 1), ToY(yIntuiN)));

        _graphCanvas.Children.Add(MakeSplinePolyline(ptsPhys, ChartStyle.PrimaryPhysBrush));
        _graphCanvas.Children.Add(MakeSplinePolyline(ptsEmo, ChartStyle.PrimaryEmoBrush));
        _graphCanvas.Children.Add(MakeSplinePolyline(ptsIntel, ChartStyle.PrimaryIntelBrush));
        _graphCanvas.Children.Add(MakeSplinePolyline(ptsIntui, ChartStyle.PrimaryIntuiBrush));
    }

    /// <summary>
    /// Draws a Catmull-Rom spline through the points, so the curve passes through every daily
    /// value.
    /// </summary>
    private static Polyline MakeSplinePolyline(IReadOnlyList<Point> dayPoints, IBrush stroke)
    {
        // Each segment between two points is split into 8 samples; 33 points give 32·8 + 1 = 257
        // polyline points.
        const int sub = 8;
        var resultPoints = new List<Point>();

        // Below four points there is too little for the spline, and a plain polyline through the
        // given points is returned.
        if (dayPoints.Count < 4)
        {
            return new Polyline
            {
                Stroke = stroke,
                StrokeThickness = ChartStyle.LineThickness,
                Points = new Points(dayPoints),
                StrokeJoin = PenLineJoin.Round
            };
        }

        for (int seg = 0; seg < dayPoints.Count - 1; seg++)
        {
            // At the ends the missing neighbor is replaced by the endpoint itself, so the first
            // and last segments still have four control points.
            var p0 = seg > 0 ? dayPoints[seg - 1] : dayPoints[seg];
            var p1 = dayPoints[seg];
            var p2 = dayPoints[seg + 1];
            var p3 = seg + 2 < dayPoints.Count ? dayPoints[seg + 2] : p2;

            // t runs 0, 1/8 … 7/8; t = 1 is left out because the next segment starts at that same
            // point.
            for (int k = 0; k < sub; k++)
            {
                double t = k / (double)sub;
                double t2 = t * t;
                double t3 = t2 * t;

                double x = 0.5 * ((2 * p1.X) + (-p0.X + p2.X) * t +
                                  (2 * p0.X - 5 * p1.X + 4 * p2.X - p3.X) * t2 +
                                  (-p0.X + 3 * p1.X - 3 * p2.X + p3.X) * t3);

                double y = 0.5 * ((2 * p1.Y) + (-p0.Y + p2.Y) * t +
                                  (2 * p0.Y - 5 * p1.Y + 4 * p2.Y - p3.Y) * t2 +
                                  (-p0.Y + 3 * p1.Y - 3 * p2.Y + p3.Y) * t3);

                resultPoints.Add(new Point(x, y));
            }
        }

        // Adds the final point, which the half-open t loop never reaches.
        resultPoints.Add(dayPoints[^1]);

        return new Polyline
        {
            Stroke = stroke,
            StrokeThickness = ChartStyle.LineThickness,
            Points = new Points(resultPoints),
            StrokeJoin = PenLineJoin.Round,
            StrokeLineCap = PenLineCap.Round
        };
    }

    /// <summary>
    /// Walks the 31 days and closes a label span each time the month changes. For example, starting
    /// on the 20th of a 30-day month gives columns 0–10 for that month and 11–30 for the next.
    /// </summary>
    private void AddMonthLabels(DateTime startDate)
    {
        var ru = new CultureInfo("ru-RU");
        int spanStart = 0;
        var currentMonth = startDate.Month;

        // Starts at 1 because day 0 sets currentMonth; each change adds the span that just ended.
        for (int i = 1; i < DaysToShow; i++)
        {
            var date = startDate.AddDays(i);
            if (date.Month != currentMonth)
            {
                AddMonthLabel(startDate, spanStart, i - spanStart, ru);
                spanStart = i;
                currentMonth = date.Month;
            }
        }

        // The last month always gets a label, so a window within a single month gets one label
        // spanning all 31 columns.
        AddMonthLabel(startDate, spanStart, DaysToShow - spanStart, ru);
    }

    private void AddMonthLabel(DateTime startDate, int startCol, int span, CultureInfo ru)
    {
        if (ChartGrid == null) return;

        var firstDay = startDate.AddDays(startCol);
        // The name is built from the first of the month, so "MMMM yyyy" gives the nominative form;
        // its first letter is raised to upper case below.
        var monthName = new DateTime(firstDay.Year, firstDay.Month, 1).ToString("MMMM yyyy", ru);
        monthName = char.ToUpper(monthName[0]) + monthName[1..];

        var monthText = new TextBlock
        {
            Text = monthName,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 5)
        };

        Grid.SetRow(monthText, 0);
        Grid.SetColumn(monthText, startCol);
        Grid.SetColumnSpan(monthText, span);
        ChartGrid.Children.Add(monthText);
    }

    private Control CreateLegendItem(string text, IBrush color)
    {
        var sp = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };

        sp.Children.Add(new Border
        {
            Width = 18,
            Height = 4,
            Background = color,
            VerticalAlignment = VerticalAlignment.Center,
            CornerRadius = new CornerRadius(2)
        });

        sp.Children.Add(new TextBlock
        {
            Text = text,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        });

        return sp;
    }

    /// <summary>
    /// Turns the click's x into a column, then a date, and shows that date's pair details.
    /// </summary>
    private void OnChartPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (ChartGrid == null) return;

        var pos = e.GetPosition(ChartGrid);
        if (ChartGrid.ColumnDefinitions.Count == 0) return;

        double x = pos.X;
        double acc = 0;
        int colIndex = -1;

        // The same cumulative-width mapping as in RedrawGraphs: the first column whose right edge
        // reaches x is the one clicked.
        for (int i = 0; i < ChartGrid.ColumnDefinitions.Count; i++)
        {
            acc += ChartGrid.ColumnDefinitions[i].ActualWidth;
            if (x <= acc)
            {
                colIndex = i;
                break;
            }
        }

        // An x past the total width, for example from rounding at the right border, falls into the
        // last column.
        if (colIndex < 0)
            colIndex = ChartGrid.ColumnDefinitions.Count - 1;

        // Column 15 maps to the anchor date itself; column 0 is 15 days earlier.
        var day = _anchorDate.AddDays(colIndex - CenterDayIndex);

        // Without a Window as the top level there is no owner to show the dialog against, so the
        // click is ignored.
        var owner = TopLevel.GetTopLevel(this) as Window;
        if (owner == null) return;

        // Only one window exists at a time; a later click reloads it with the new day and brings
        // it forward instead of opening another.
        if (_pairInfoWindow == null)
        {
            _pairInfoWindow = new PairDayInfoWindow();
            _pairInfoWindow.Closed += (_, _) => { _pairInfoWindow = null; };
            _pairInfoWindow.LoadDayInfo(
                PersonAName, PersonABirthDate,
                PersonBName, PersonBBirthDate,
                day);
            _pairInfoWindow.Show(owner);
        }
        else
        {
            _pairInfoWindow.LoadDayInfo(
                PersonAName, PersonABirthDate,
                PersonBName, PersonBBirthDate,
                day);
            _pairInfoWindow.Activate();
        }
    }
    /// <summary>
    /// The legend dot is 10 px, larger than the 5 px dots under the dates, and uses the same color.
    /// </summary>
    private Control CreateCriticalLegendItem(string text)
    {
        var sp = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };

        sp.Children.Add(new Ellipse
        {
            Width = 10,
            Height = 10,
            Fill = new SolidColorBrush(ChartStyle.CriticalDotColor),
            VerticalAlignment = VerticalAlignment.Center
        });

        sp.Children.Add(new TextBlock
        {
            Text = text,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        });

        return sp;
    }
}
