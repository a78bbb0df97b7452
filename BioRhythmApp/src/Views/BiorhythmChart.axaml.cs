/*
 * Draws a 31-day biorhythm chart centred on an anchor date as an Avalonia grid, and can save it as
 * a PNG. BuildChartGrid lays out the static parts: month labels, day numbers, critical-day dots,
 * weekday names, separators, the zero line, the legend, an empty canvas for curves and a
 * transparent click layer. RedrawGraphs fills that canvas with one sine curve per period and one
 * daily average bar, measured from the grid's column widths. The canvas is recreated on every
 * rebuild, and it redraws itself when attached and whenever its bounds change. A click maps the
 * pointer to a day column and opens or refreshes a day-info window for that date.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BioRhythmApp.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace BioRhythmApp.Views
{
    public partial class BiorhythmChart : UserControl
    {
        /// <summary>
        /// Primary shows the 23, 28, 33 and 38-day cycles; Secondary shows the 49, 74 and 110-day
        /// cycles. It also picks the legend and which periods get critical-day dots.
        /// </summary>
        public enum BiorhythmMode { Primary, Secondary }

        /// <summary>
        /// Read by CreateShadow only when UseBarShadows is true: BySign gives a faint green or red
        /// shadow by the bar's sign, and any other value gives translucent black.
        /// </summary>
        public ShadowStyle BarShadowStyle { get; set; }

        /// <summary>
        /// Read when dots and the legend swatch are created, so a change shows only after the next
        /// BuildChartGrid.
        /// </summary>
        public Color CriticalDotColor = ChartStyle.CriticalDotColor;        
        /// <summary>
        /// Checked for each bar in RedrawGraphs; when false, bars get no effect at all.
        /// </summary>
        public bool UseBarShadows { get; set; } = true;

        private DateTime _anchorDate = DateTime.Today;
        private DateTime _personBirthDate = DateTime.Today;
        private string _personName = "Выбранная персона";
        /// <summary>
        /// Column count of the grid; day columns, curve samples and click indices all run from 0 to
        /// DaysToShow - 1.
        /// </summary>
        private const int DaysToShow = 31;
        /// <summary>
        /// Must stay (DaysToShow - 1) / 2. The offsets by it in BuildChartGrid, RedrawGraphs and
        /// the click handler assume 15 days on each side.
        /// </summary>
        private const int CenterDayIndex = 15;
        /// <summary>
        /// The primary-mode day window this chart opened; reset to null when that window closes, so
        /// the next click opens a new one.
        /// </summary>
        private DayInfoWindow? _infoWindow;
        /// <summary>
        /// Vertical inset in pixels at the top and bottom of the plot, so the peaks at +1 and -1
        /// stay 8 px inside the row.
        /// </summary>
        private const double GraphPad = 8;
        /// <summary>
        /// Replaced on every BuildChartGrid; RedrawGraphs clears and refills whichever canvas is
        /// current.
        /// </summary>
        private Canvas? _graphCanvas;

        // ширина столбца цикла
        private const double BarWidthFrac = 0.95;

        public bool MarkOnlyPrimaryCritical = false;

        /// <summary>
        /// ChartGrid is the named grid loaded by InitializeComponent, so the chart can be built
        /// only after that call.
        /// </summary>
        public BiorhythmChart()
        {
            InitializeComponent();
            BuildChartGrid();
        }

       /// <summary>
       /// Writes the chart to a new PNG file in the temp folder and returns its path. The image
       /// size comes from the grid's current layout bounds, so the chart must already have been
       /// measured and arranged.
       /// </summary>
       public string SaveChartPngTemp(int width, int height)
        {
            if (ChartGrid is null)
                throw new InvalidOperationException("ChartGrid не инициализирован.");

            // Renders the grid as currently laid out, scaled to fit width × height, so the whole
            // chart with its labels and legend is in the picture.
            double scale = Math.Min(width / ChartGrid.Bounds.Width, height / ChartGrid.Bounds.Height);
            // One scale is used on both axes, so the aspect ratio is kept. Example: with bounds
            // 800×400 and a request of 1600×1200, scale = min(2, 3) = 2, giving a 1600×800 bitmap.
            var pixelSize = new PixelSize((int)(ChartGrid.Bounds.Width * scale), (int)(ChartGrid.Bounds.Height * scale));
            // The DPI is raised by the same factor, so the grid renders at its layout size
            // multiplied by scale instead of being cropped to the top-left corner.
            using var bmp = new RenderTargetBitmap(pixelSize, new Vector(96 * scale, 96 * scale));
            // Subpixel text smears on the bitmap's transparent background, so labels are drawn greyscale.
            RenderOptions.SetTextRenderingMode(ChartGrid, TextRenderingMode.Antialias);
            bmp.Render(ChartGrid);

            // The "N" GUID format is 32 hex digits without hyphens, so every call gets its own
            // file name.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"biorhythm_{Guid.NewGuid():N}.png");
            using (var fs = File.OpenWrite(path))
                bmp.Save(fs);
            return path;
        }

        /// <summary>
        /// Only the date part is kept; setting the same day again does nothing, so nothing is
        /// rebuilt.
        /// </summary>
        public DateTime AnchorDate
        {
            get => _anchorDate;
            set
            {
                var d = value.Date;
                if (d != _anchorDate)
                {
                    _anchorDate = d;
                    // The rebuild must come first because it creates the canvas that RedrawGraphs
                    // draws on.
                    BuildChartGrid();
                    RedrawGraphs();
                }
            }
        }

        private BiorhythmMode _mode = BiorhythmMode.Primary;
        public BiorhythmMode Mode
        {
            get => _mode;
            set
            {
                // An unchanged mode returns early, so repeated assignments cause no rebuild.
                if (_mode == value) return;
                _mode = value;
                BuildChartGrid();
                RedrawGraphs();
            }
        }

        private static readonly int[] PrimaryPeriods = { 23, 28, 33 };
        private static readonly int[] AllPeriods = { 23, 28, 33, 38 };
        private static readonly int[] SecondaryPeriods = { 49, 74, 110 };
        /// <summary>
        /// Tells whether a sine of the given period crosses zero in the half-open day [day, day+1).
        /// Period 23, day 11 after birth: sin(2π·11/23) &gt; 0 and sin(2π·12/23) &lt; 0, so the
        /// crossing at 11.5 days is marked on day 11. Period 28, day 14: sA is about 0, so it
        /// returns true; for day 13, sB is about 0, so it returns false. Each crossing is therefore
        /// marked exactly once.
        /// </summary>
        bool CrossInDay_ClosedLeft(DateTime day, DateTime birth, int period)   // Левый край замкнут, правый — открыт (правый относится к следующему дню).
        {
            // Both dates are cut to midnight, so dA is a whole number of days.
            double dA = (day.Date - birth.Date).TotalDays;
            double sA = Math.Sin(2 * Math.PI * dA / period);
            double sB = Math.Sin(2 * Math.PI * (dA + 1.0) / period);

            if (Math.Abs(sA) < 1e-9) return true;      // на левом краю — считаем критический
            if (Math.Abs(sB) < 1e-9) return false;     // на правом краю — НЕ отмечаем здесь (он отметится на следующем дне)

            // Exact zeros at the edges are handled above, so only a real change of sign counts
            // here.
            return sA * sB < 0;                        // strict sign change inside the interval
        }
        /// <summary>
        /// Returns the periods that cross zero on the day, in the order of the period array. That
        /// order sets the left-to-right order of the dots. Primary mode checks all four primary
        /// periods, including 38.
        /// </summary>
        List<int> CriticalPeriodsForDay(DateTime day)
        {
            var criticalPeriods = new List<int>();
            var periodsToCheck = Mode == BiorhythmMode.Secondary ? SecondaryPeriods : AllPeriods;

            foreach (var period in periodsToCheck)
            {
                if (CrossInDay_ClosedLeft(day, _personBirthDate, period))
                    criticalPeriods.Add(period);
            }
            return criticalPeriods;
        }
        /// <summary>
        /// Rebuilds the grid from scratch. Rows are 0 months, 1 day numbers and dots, 2 plot, 3
        /// weekday and 4 legend. The 31 columns are star-sized, so they share the width equally.
        /// </summary>
        private void BuildChartGrid()
        {
            // Clearing the children also drops the previous canvas and click layer together with
            // their handlers.
            ChartGrid.ColumnDefinitions.Clear();
            ChartGrid.RowDefinitions.Clear();
            ChartGrid.Children.Clear();

            ChartGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); // 0 — месяцы
            ChartGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); // 1 — даты/точки
            ChartGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star)); // 2 — ось/столбики
            ChartGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); // 3 — день недели
            ChartGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); // 4 — легенда

            for (int i = 0; i < DaysToShow; i++)
                ChartGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            // The first column is the anchor minus CenterDayIndex days; for an anchor of 20 March
            // the columns run from 5 March to 4 April.
            var startDate = _anchorDate.AddDays(-CenterDayIndex);
            AddMonthLabels(startDate);

            for (int i = 0; i < DaysToShow; i++)
            {
                var day = startDate.AddDays(i);

                // day of month
                var dayText = new TextBlock { Text = day.Day.ToString(), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontSize = 12, Margin = new Thickness(0, -2, 0, 0) };
                Grid.SetRow(dayText, 1); Grid.SetColumn(dayText, i);
                ChartGrid.Children.Add(dayText);

                // точки критических дней, по одной на каждый цикл, в ряд
                var crit = CriticalPeriodsForDay(day);

                // The dots are centred as a group. With 3 dots at a spacing of 8, the offsets are
                // -8, 0 and +8; with 2 dots they are -4 and +4.
                if (crit.Count > 0)
                {
                    for (int j = 0; j < crit.Count; j++)
                    {
                        var dot = new Ellipse
                        {
                            Width = 5,
                            Height = 5,
                            Fill = new SolidColorBrush(CriticalDotColor)
                        };
                        // A high ZIndex keeps the dots above the centre highlight and the
                        // separators in the same cell.
                        dot.ZIndex = 10;

                        Grid.SetRow(dot, 1);
                        Grid.SetColumn(dot, i);
                        double spacing = 8; // 5px dot + 3px gap
                        double offsetX = (j - (crit.Count - 1) / 2.0) * spacing;
                        // The negative bottom margin pushes each dot 6 px below row 1, toward the
                        // top of the plot.
                        dot.Margin = new Thickness(0, 0, 0, -6);
                        dot.HorizontalAlignment = HorizontalAlignment.Center;
                        dot.VerticalAlignment = VerticalAlignment.Bottom;
                        dot.RenderTransform = new TranslateTransform(offsetX, 0);
                        ChartGrid.Children.Add(dot);
                    }
                }

                // day of week (red on weekends)
                var dowText = new TextBlock { Text = System.Char.ToUpper(day.ToString("ddd", new CultureInfo("ru-RU"))[0]) + day.ToString("ddd", new CultureInfo("ru-RU")).Substring(1), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontSize = 12, Foreground = (day.DayOfWeek == DayOfWeek.Sunday || day.DayOfWeek == DayOfWeek.Saturday) ? Brushes.Red : Brushes.Black };
                Grid.SetRow(dowText, 3); Grid.SetColumn(dowText, i);
                ChartGrid.Children.Add(dowText);
                // === highlight for center column (i == CenterDayIndex) ===
                if (i == CenterDayIndex)
                {
                    // A translucent blue band marks the anchor column across rows 1 to 3.
                    var highlight = new Border
                    {
                        Background = new SolidColorBrush(Color.FromArgb(30, 100, 100, 255), 1)
                    };
                    Grid.SetRow(highlight, 1);
                    Grid.SetRowSpan(highlight, 3);
                    Grid.SetColumn(highlight, i);
                    // ZIndex 0 keeps the band under the dots (ZIndex 10).
                    highlight.ZIndex = 0;
                    ChartGrid.Children.Add(highlight);
                }

                // separators: thin left edge of each column (right edge of the last column is drawn at the end)
                var separator = new Border { BorderBrush = Brushes.Black, BorderThickness = new Thickness(1, 0, 0, 0) };
                Grid.SetRow(separator, 1); Grid.SetRowSpan(separator, 3); Grid.SetColumn(separator, i);
                ChartGrid.Children.Add(separator);
            }
            // right edge
            var rightEdge = new Border { BorderBrush = Brushes.Black, BorderThickness = new Thickness(0, 0, 1, 0) };
            Grid.SetRow(rightEdge, 1); Grid.SetRowSpan(rightEdge, 3); Grid.SetColumn(rightEdge, DaysToShow - 1);
            ChartGrid.Children.Add(rightEdge);

            // === zero-axis line at fixed Y ===
            var zeroLine = new Border
            {
                BorderBrush = ChartStyle.CenterLineBrush,
                BorderThickness = new Thickness(0, ChartStyle.CenterLineThickness, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // The border has no height and is centred in row 2, so its top edge sits at h/2. That
            // equals RedrawGraphs' ZeroY, since 8 + (h − 16) / 2 = h / 2.
            Grid.SetRow(zeroLine, 2);
            Grid.SetColumnSpan(zeroLine, DaysToShow);
            ChartGrid.Children.Add(zeroLine);

            // === overlay layer for curves ===
            _graphCanvas = new Canvas
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                IsHitTestVisible = false
            };
            // The canvas spans all columns of row 2, so its x coordinates match the running column
            // widths used in RedrawGraphs.
            Grid.SetRow(_graphCanvas, 2);
            Grid.SetColumnSpan(_graphCanvas, DaysToShow);
            ChartGrid.Children.Add(_graphCanvas);

            // Click layer above the graphs
            var clickLayer = new Border { Background = Brushes.Transparent};

            // курсор-рука
            clickLayer.Cursor = new Cursor(StandardCursorType.Hand);
            // A transparent background, unlike a null one, takes hit tests. Because it is added
            // after the canvas, it sits on top and catches every click on the plot.
            Grid.SetRow(clickLayer, 2);
            Grid.SetColumnSpan(clickLayer, DaysToShow);
            clickLayer.PointerPressed += OnChartPointerPressed; // open day info on click
            ChartGrid.Children.Add(clickLayer);
            // The freshly built canvas has no size yet. These hooks redraw once it is attached and
            // again every time layout changes its bounds.
            _graphCanvas.AttachedToVisualTree += (_, __) => RedrawGraphs();
            _graphCanvas.PropertyChanged += (_, e) =>
            {
                if (e.Property == Visual.BoundsProperty) RedrawGraphs();
            };

            // === horizontal legend at the bottom (BELOW the graphs) ===
            var legend = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 2, 0, 0), Spacing = 20 };
            // The legend follows Mode, so it changes only when BuildChartGrid runs again.
            if (Mode == BiorhythmMode.Primary)
            {
                legend.Children.Add(CreateLegendItem("Физический (23)", ChartStyle.PrimaryPhysBrush));
                legend.Children.Add(CreateLegendItem("Эмоциональный (28)", ChartStyle.PrimaryEmoBrush));
                legend.Children.Add(CreateLegendItem("Интеллектуальный (33)", ChartStyle.PrimaryIntelBrush));
                legend.Children.Add(CreateLegendItem("Интуитивный (38)", ChartStyle.PrimaryIntuiBrush));
                legend.Children.Add(CreateCriticalLegendItem("Критические дни"));
            }
            else
            {
                legend.Children.Add(CreateLegendItem("2-й ментальный (49)", ChartStyle.SecondaryM2Brush));
                legend.Children.Add(CreateLegendItem("3-й ментальный (74)", ChartStyle.SecondaryM3Brush));
                legend.Children.Add(CreateLegendItem("4-й ментальный (110)", ChartStyle.SecondaryM4Brush));
                legend.Children.Add(CreateCriticalLegendItem("Критические дни"));
            }
            Grid.SetRow(legend, 4);
            Grid.SetColumnSpan(legend, DaysToShow);
            ChartGrid.Children.Add(legend);
        }

        /// <summary>
        /// Clears the canvas and draws it again for the current size. Bars go in first and curves
        /// last, so the curves are drawn on top of the bars.
        /// </summary>
        private void RedrawGraphs()
        {
            if (_graphCanvas is null) return;
            _graphCanvas.Children.Clear();

            double w = _graphCanvas.Bounds.Width;
            double h = _graphCanvas.Bounds.Height;
            // Before the first layout pass the bounds are zero, so nothing is drawn until the
            // bounds change.
            if (w <= 0 || h <= 0) return;

            // === plot boundaries (Y): equal inset top and bottom ===
            const double innerTop = GraphPad;
            double innerBottom = h - GraphPad;
            double innerHeight = innerBottom - innerTop;
            if (innerHeight <= 0) return;

            // The column widths below come from the grid's ActualWidth values, so all 31 columns
            // must exist.
            if (ChartGrid is null || ChartGrid.ColumnDefinitions.Count < DaysToShow) return;

            // Pre-compute cumulative sums for accurate column boundaries
            var cum = new double[DaysToShow + 1];
            // cum[i] is the left edge of column i and cum[i+1] its right edge, so uneven rounded
            // widths still line up with the grid's separators.
            cum[0] = 0;
            for (int i = 0; i < DaysToShow; i++)
                cum[i + 1] = cum[i] + ChartGrid.ColumnDefinitions[i].ActualWidth;

            double DayLeft(int i) => cum[i];
            double DayRight(int i) => cum[i + 1];
            double DayWidth(int i) => DayRight(i) - DayLeft(i);
            double DayCenter(int i) => (DayLeft(i) + DayRight(i)) / 2.0;

            double ZeroY() => innerTop + innerHeight / 2.0;
            // Maps +1 to innerTop and -1 to innerBottom. With h = 200, innerHeight = 184 and
            // ToY(0.5) = 8 + 184·0.25 = 54.
            double ToY(double value) => innerTop + innerHeight * (1.0 - ((value + 1.0) / 2.0));
            // The dates are at midnight, so the day-centre samples use whole days. The edge
            // samples use half days.
            double S(DateTime d, double period) => Math.Sin(2 * Math.PI * (d - _personBirthDate).TotalDays / period);

            DateTime startDate = _anchorDate.AddDays(-CenterDayIndex);
            // Column centres stand for whole days, so the left edge of the plot stands for half a
            // day before the first column and the right edge for half a day after the 31st.
            DateTime prevDate = startDate.AddDays(-0.5);
            DateTime nextDate = startDate.AddDays(30.5);

            // крайние точки кривых — на левой и правой границах графика
            double left = DayLeft(0);
            // The outer edge points make every curve run across the full plot instead of stopping
            // at the first and last column centres.
            double right = DayRight(DaysToShow - 1);

            if (Mode == BiorhythmMode.Primary)
            {
                // Room for 33 points: one left edge, 31 day centres and one right edge.
                var physPoints = new List<Avalonia.Point>(33);
                var emoPoints = new List<Avalonia.Point>(33);
                var intelPoints = new List<Avalonia.Point>(33);
                var intuPoints = new List<Avalonia.Point>(33);

                physPoints.Add(new Avalonia.Point(left, ToY(S(prevDate, 23))));
                emoPoints.Add(new Avalonia.Point(left, ToY(S(prevDate, 28))));
                intelPoints.Add(new Avalonia.Point(left, ToY(S(prevDate, 33))));
                intuPoints.Add(new Avalonia.Point(left, ToY(S(prevDate, 38))));

                for (int i = 0; i < DaysToShow; i++)
                {
                    var day = startDate.AddDays(i);
                    double phys = S(day, 23), emo = S(day, 28), intel = S(day, 33), intu = S(day, 38);

                    double x = DayCenter(i); // центр столбца

                    physPoints.Add(new Avalonia.Point(x, ToY(phys)));
                    emoPoints.Add(new Avalonia.Point(x, ToY(emo)));
                    intelPoints.Add(new Avalonia.Point(x, ToY(intel)));
                    intuPoints.Add(new Avalonia.Point(x, ToY(intu)));

                    // === AVERAGE BAR GROWING UP/DOWN TOWARDS ZERO (Y INVERTED) ===
                    double avg = (phys + emo + intel + intu) / 4.0;
                    // The bar's full height is half the inner height, so an average of ±1 reaches
                    // the top or bottom inset.
                    double zeroY = ZeroY();

                    const double barHalfHeight = 0.5;
                    double barHeightRange = innerHeight * barHalfHeight;

                    // Example with innerHeight 184: an average of 0.5 gives 46 px. The one-pixel
                    // floor keeps a bar visible when the average is 0, and such a bar is drawn
                    // upward.
                    double barHeight = Math.Max(1, Math.Abs(avg) * barHeightRange);

                    double barWidth = DayWidth(i) * BarWidthFrac;

                    double baseX = x - barWidth / 2;
                    double baseY;
                    // A Rectangle's top-left corner is what gets placed, so upward bars start
                    // barHeight above zero and downward bars start at zero.
                    if (avg >= 0)
                    {
                        // Up from zero: bottom at zero, rect spans up by barHeight
                        baseY = zeroY - barHeight;
                    }
                    else
                    {
                        // Down from zero: top at zero (bottom at zero+barHeight)
                        baseY = zeroY;
                    }

                    // The colour depends on the sign and size of avg, and the shadow depends on
                    // UseBarShadows and BarShadowStyle.
                    var avgRect = new Rectangle
                    {
                        Width = barWidth,
                        Height = barHeight,
                        Fill = GetBarBrush(avg),
                        RadiusX = 0,
                        RadiusY = 0,
                        Opacity = 1.0,
                        Effect = UseBarShadows ? CreateShadow(avg) : null
                    };
                    // Each bar is centred on its column with 5% of the column width left empty.
                    Canvas.SetLeft(avgRect, baseX);
                    Canvas.SetTop(avgRect, baseY);
                    _graphCanvas.Children.Add(avgRect);
                }

                // крайние точки для плавного правого края
                physPoints.Add(new Avalonia.Point(right, ToY(S(nextDate, 23))));
                // Right-edge points sampled half a day after the last column.
                emoPoints.Add(new Avalonia.Point(right, ToY(S(nextDate, 28))));
                intelPoints.Add(new Avalonia.Point(right, ToY(S(nextDate, 33))));
                intuPoints.Add(new Avalonia.Point(right, ToY(S(nextDate, 38))));

                // Added after every bar, so the curves are drawn over the bars.
                _graphCanvas.Children.Add(MakeSplinePolyline(physPoints, ChartStyle.PrimaryPhysBrush));
                _graphCanvas.Children.Add(MakeSplinePolyline(emoPoints, ChartStyle.PrimaryEmoBrush));
                _graphCanvas.Children.Add(MakeSplinePolyline(intelPoints, ChartStyle.PrimaryIntelBrush));
                _graphCanvas.Children.Add(MakeSplinePolyline(intuPoints, ChartStyle.PrimaryIntuiBrush));
            }
            else
            {
                // === Secondary ===
                var m2Points = new List<Avalonia.Point>(33);
                // The same layout as primary mode, with three periods and no fourth curve.
                var m3Points = new List<Avalonia.Point>(33);
                var m4Points = new List<Avalonia.Point>(33);

                m2Points.Add(new Avalonia.Point(left, ToY(S(prevDate, 49))));
                m3Points.Add(new Avalonia.Point(left, ToY(S(prevDate, 74))));
                m4Points.Add(new Avalonia.Point(left, ToY(S(prevDate, 110))));

                for (int i = 0; i < DaysToShow; i++)
                {
                    var day = startDate.AddDays(i);
                    double m2 = S(day, 49), m3 = S(day, 74), m4 = S(day, 110);
                    double x = DayCenter(i); // центр столбца
                    m2Points.Add(new Avalonia.Point(x, ToY(m2)));
                    m3Points.Add(new Avalonia.Point(x, ToY(m3)));
                    m4Points.Add(new Avalonia.Point(x, ToY(m4)));

                    // === AVERAGE BAR GROWING UP/DOWN TOWARDS ZERO (Y INVERTED) ===
                    double avg = (m2 + m3 + m4) / 3.0;
                    // The average of the three secondary cycles, sized and placed exactly like the
                    // primary bars.
                    double zeroY = ZeroY();

                    const double barHalfHeight = 0.5;
                    double barHeightRange = innerHeight * barHalfHeight;

                    double barHeight = Math.Max(1, Math.Abs(avg) * barHeightRange);
                    double barWidth = DayWidth(i) * BarWidthFrac;
                    double baseX = x - barWidth / 2;
                    double baseY;
                    if (avg >= 0)
                    {
                        // Up from zero: bottom at zero, rect spans up by barHeight
                        baseY = zeroY - barHeight;
                    }
                    else
                    {
                        // Down from zero: top at zero (bottom at zero+barHeight)
                        baseY = zeroY;
                    }

                    var avgRect = new Rectangle
                    {
                        Width = barWidth,
                        Height = barHeight,
                        Fill = GetBarBrush(avg),
                        Opacity = 1.0,
                        Effect = UseBarShadows ? CreateShadow(avg) : null
                    };
                    Canvas.SetLeft(avgRect, baseX);
                    Canvas.SetTop(avgRect, baseY);
                    _graphCanvas.Children.Add(avgRect);
                }

                m2Points.Add(new Avalonia.Point(right, ToY(S(nextDate, 49))));
                m3Points.Add(new Avalonia.Point(right, ToY(S(nextDate, 74))));
                m4Points.Add(new Avalonia.Point(right, ToY(S(nextDate, 110))));

                _graphCanvas.Children.Add(MakeSplinePolyline(m2Points, ChartStyle.SecondaryM2Brush));
                _graphCanvas.Children.Add(MakeSplinePolyline(m3Points, ChartStyle.SecondaryM3Brush));
                _graphCanvas.Children.Add(MakeSplinePolyline(m4Points, ChartStyle.SecondaryM4Brush));
            }
        }
        /// <summary>
        /// Smooths the points into a Catmull-Rom curve with 8 samples per interval. The 33 points
        /// passed in from RedrawGraphs become 32·8 + 1 = 257 points. The curve passes through every
        /// input point.
        /// </summary>
        private static Polyline MakeSplinePolyline(IReadOnlyList<Avalonia.Point> dayPoints, IBrush stroke)
        {
            var interp = new List<Avalonia.Point>();
            // Fewer than 4 points are drawn as straight segments.
            if (dayPoints.Count < 4)
            {
                // Fallback to linear
                return new Polyline
                {
                    Stroke = stroke,
                    StrokeThickness = ChartStyle.LineThickness,
                    Points = new Avalonia.Points(dayPoints)
                };
            }

            // Catmull-Rom spline with 8 subdivisions per day interval
            for (int i = 0; i < dayPoints.Count - 1; i++)
            {
                // At the two ends the missing neighbour is replaced by the endpoint itself, so the
                // first and last segments have no outside point to bend toward.
                Avalonia.Point p0 = (i > 0) ? dayPoints[i - 1] : dayPoints[i];
                Avalonia.Point p1 = dayPoints[i];
                Avalonia.Point p2 = dayPoints[i + 1];
                Avalonia.Point p3 = (i + 2 < dayPoints.Count) ? dayPoints[i + 2] : p2;

                for (int j = 0; j < 8; j++)
                {
                    // t runs from 0 to 7/8. At t = 0 the formula gives p1, and the t = 1 point is
                    // the start of the next segment.
                    double t = j / 8.0;
                    double t2 = t * t;
                    double t3 = t2 * t;
                    double x = 0.5 * ((2 * p1.X) +
                                      (-p0.X + p2.X) * t +
                                      (2 * p0.X - 5 * p1.X + 4 * p2.X - p3.X) * t2 +
                                      (-p0.X + 3 * p1.X - 3 * p2.X + p3.X) * t3);
                    double y = 0.5 * ((2 * p1.Y) +
                                      (-p0.Y + p2.Y) * t +
                                      (2 * p0.Y - 5 * p1.Y + 4 * p2.Y - p3.Y) * t2 +
                                      (-p0.Y + 3 * p1.Y - 3 * p2.Y + p3.Y) * t3);
                    interp.Add(new Avalonia.Point(x, y));
                }
            }
            // The last input point is added here because the loop never reaches t = 1 on the final
            // segment.
            interp.Add(dayPoints[dayPoints.Count - 1]);

            var pl = new Polyline
            {
                Stroke = stroke,
                StrokeThickness = ChartStyle.LineThickness,
                Points = new Avalonia.Points(interp)
            };
            pl.StrokeJoin = PenLineJoin.Round;
            return pl;
        }

        /// <summary>
        /// Green for averages of zero and above, red for negative ones, in three shades: below 0.5,
        /// from 0.5, and from 0.75. Above 0.9 the darkest shade is darkened again by 0.85.
        /// </summary>
        private IBrush GetBarBrush(double v)
        {
            var abs = Math.Abs(v);
            var darken = abs > 0.9 ? 0.85 : 1.0;
            if (v >= 0)
            {
                if (abs >= 0.75) return new SolidColorBrush(Darken(Avalonia.Media.Color.Parse("#009900"), darken));
                if (abs >= 0.50) return new SolidColorBrush(Avalonia.Media.Color.Parse("#00CC00"));
                return new SolidColorBrush(Avalonia.Media.Color.Parse("#66E066"));
            }
            else
            {
                if (abs >= 0.75) return new SolidColorBrush(Darken(Avalonia.Media.Color.Parse("#8B0000"), darken));
                if (abs >= 0.50) return new SolidColorBrush(Avalonia.Media.Color.Parse("#FF0000"));
                return new SolidColorBrush(Avalonia.Media.Color.Parse("#FF6666"));
            }
        }
        /// <summary>
        /// The BySign colours carry a low alpha byte (0x22), and the black one alpha 136. The
        /// effect's Opacity of 0.9 is applied on top of that.
        /// </summary>
        private IEffect CreateShadow(double avg)
        {
            var color = BarShadowStyle == ShadowStyle.BySign
                ? (avg >= 0 ? Color.Parse("#22006400") : Color.Parse("#22A00000"))
                : Color.FromArgb(136, 0, 0, 0);
            return new DropShadowEffect { Color = color, Opacity = 0.9, BlurRadius = 10 };

        }
        /// <summary>
        /// Scales each colour channel and keeps alpha; the byte cast truncates. Example: #009900 at
        /// 0.85 gives green 153·0.85 = 130.05, which becomes 130.
        /// </summary>
        private static Color Darken(Color color, double factor)
        {
            byte r = (byte)(color.R * factor);
            byte g = (byte)(color.G * factor);
            byte b = (byte)(color.B * factor);
            return Color.FromArgb(color.A, r, g, b);
        }

        /// <summary>
        /// Splits the columns into runs of the same month and adds one label spanning each run.
        /// Example: starting on 20 January, days 0 to 11 are January, so January spans 12 columns
        /// and February spans the remaining 19.
        /// </summary>
        private void AddMonthLabels(DateTime startDate)
        {
            var ru = new CultureInfo("ru-RU");
            int spanStart = 0;
            var currentMonth = startDate.Month;
            for (int i = 1; i < DaysToShow; i++)
            {
                var day = startDate.AddDays(i);
                if (day.Month != currentMonth)
                {
                    AddMonthLabel(startDate, spanStart, i - spanStart, ru);
                    spanStart = i;
                    currentMonth = day.Month;
                }
            }
            // The last run has not been emitted by the loop, so it is added here.
            AddMonthLabel(startDate, spanStart, DaysToShow - spanStart, ru);
        }

        private void AddMonthLabel(DateTime startDate, int startCol, int span, CultureInfo ru)
        {
            var firstDayOfMonth = startDate.AddDays(startCol);
            // The title is made from the first of the month at the start column, in the Russian
            // culture, and its first letter is upper-cased.
            var monthTitle = new DateTime(firstDayOfMonth.Year, firstDayOfMonth.Month, 1).ToString("MMMM yyyy", ru);
            monthTitle = System.Char.ToUpper(monthTitle[0]) + monthTitle.Substring(1);

            var monthLabel = new TextBlock { Text = monthTitle, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 5) };
            Grid.SetRow(monthLabel, 0);
            Grid.SetColumn(monthLabel, startCol);
            Grid.SetColumnSpan(monthLabel, span);
            ChartGrid.Children.Add(monthLabel);
        }

        /// <summary>
        /// A short coloured bar followed by the curve's name.
        /// </summary>
        private Control CreateLegendItem(string text, IBrush color)
        {
            var sp = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            sp.Children.Add(new Border { Width = 18, Height = 4, Background = color, VerticalAlignment = VerticalAlignment.Center, CornerRadius = new CornerRadius(2) });
            sp.Children.Add(new TextBlock { Text = text, FontSize = 12, VerticalAlignment = VerticalAlignment.Center });
            return sp;
        }

        /// <summary>
        /// Uses the same colour as the dots, so it changes only when the legend is rebuilt.
        /// </summary>
        private Control CreateCriticalLegendItem(string text)
        {
            var sp = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            sp.Children.Add(new Ellipse { Width = 10, Height = 10, Fill = new SolidColorBrush(CriticalDotColor), VerticalAlignment = VerticalAlignment.Center });
            sp.Children.Add(new TextBlock { Text = text, FontSize = 12, VerticalAlignment = VerticalAlignment.Center });
            return sp;
        }

        /// <summary>
        /// Cubic ease-out from 0 to 1. Example: t = 0.5 gives 1 − 0.5³ = 0.875.
        /// </summary>
        static double EaseOut(double t) => 1 - Math.Pow(1 - t, 3);

        /// <summary>
        /// Grows a rectangle from zero height to full height over the duration, with a timer driven
        /// by wall-clock time. An existing ScaleTransform is reused, otherwise a new one replaces
        /// RenderTransform.
        /// </summary>
        private void AnimateScaleY(Rectangle rect, TimeSpan duration)
        {
            // Use existing ScaleTransform if present, else create with Y scale 0
            if (rect.RenderTransform is not ScaleTransform st)
            {
                st = new ScaleTransform(1, 0);
                rect.RenderTransform = st;
            }
            // The scale is reset to 0 even on a reused transform, so each call restarts the
            // animation.
            st.ScaleY = 0;

            var sw = Stopwatch.StartNew();
            // A 16 ms tick gives about 60 updates per second. Progress comes from the stopwatch,
            // so late ticks do not slow the animation.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            timer.Tick += (_, __) =>
            {
                double progress = sw.Elapsed.TotalMilliseconds / duration.TotalMilliseconds;
                if (progress >= 1.0)
                {
                    st.ScaleY = 1.0;
                    timer.Stop();
                }
                else
                {
                    st.ScaleY = EaseOut(progress);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Turns the x position of a click into a day column and opens or refreshes the day-info
        /// window for that date.
        /// </summary>
        private void OnChartPointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var pos = e.GetPosition(ChartGrid);
            if (ChartGrid.ColumnDefinitions.Count == 0) return;

            double x = pos.X;
            double cum = 0;
            int idx = -1;
            // The first column whose running right edge reaches x wins, so negative x lands in
            // column 0.
            for (int i = 0; i < ChartGrid.ColumnDefinitions.Count; i++)
            {
                cum += ChartGrid.ColumnDefinitions[i].ActualWidth;
                if (x <= cum)
                {
                    idx = i;
                    break;
                }
            }
            // An x past the last edge falls into the last column.
            if (idx < 0) idx = ChartGrid.ColumnDefinitions.Count - 1;

            // Example: column 20 gives the anchor plus 5 days.
            var clickedDate = _anchorDate.AddDays(idx - CenterDayIndex);

            // owner-based lookup via Window.OwnedWindows
            var parentWindow = TopLevel.GetTopLevel(this) as Avalonia.Controls.Window;
            // Without a Window as top level there is no owner, so the click is ignored.
            if (parentWindow is null) return;

            // Secondary windows are found among the owner's visible owned windows, while primary
            // mode keeps its window in _infoWindow. Either way, at most one visible window is
            // reused per mode.
            if (Mode == BiorhythmMode.Secondary)
            {
                DayInfoSecondaryWindow? existingSec = null;
                var owned = parentWindow.OwnedWindows;
                if (owned is not null)
                    foreach (var w in owned)
                        if (w is DayInfoSecondaryWindow sec && sec.IsVisible) { existingSec = sec; break; }
                if (existingSec is null)
                {
                    var win = new DayInfoSecondaryWindow();
                    win.LoadDayInfo(PersonName, _personBirthDate, clickedDate);
                    win.Show(parentWindow);
                }
                else
                {
                    existingSec.LoadDayInfo(PersonName, _personBirthDate, clickedDate);
                    existingSec.Activate();
                }
            }
            else
            {
                if (_infoWindow is null || !_infoWindow.IsVisible)
                {
                    _infoWindow = new DayInfoWindow();
                    // Clearing the field on close means a closed window is never reloaded.
                    _infoWindow.Closed += (_, __) => _infoWindow = null;
                    _infoWindow.LoadDayInfo(PersonName, _personBirthDate, clickedDate);
                    _infoWindow.Show(parentWindow);
                }
                else
                {
                    _infoWindow.LoadDayInfo(PersonName, _personBirthDate, clickedDate);
                    _infoWindow.Activate();
                }
            }
        }

        /// <summary>
        /// Only the date part is stored. The rebuild recomputes the critical dots, and the new
        /// canvas redraws the curves once it is attached.
        /// </summary>
        public DateTime PersonBirthDate
        {
            get => _personBirthDate;
            set
            {
                var d = value.Date;
                if (d != _personBirthDate)
                {
                    _personBirthDate = d;
                    BuildChartGrid(); // чтобы перерисовались критические дни по новой дате рождения
                }
            }
        }
        /// <summary>
        /// Null, empty or whitespace names fall back to the default label. The name is passed to
        /// the day-info windows.
        /// </summary>
        public string PersonName
        {
            get => _personName;
            set => _personName = string.IsNullOrWhiteSpace(value) ? "Выбранная персона" : value;
        }
    }
 }
