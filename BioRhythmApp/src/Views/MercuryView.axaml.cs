/*
 * Shows how far Mercury sits from the Sun on the sky over a window of days around a chosen date,
 * along with a top-down diagram of the Sun, Earth and Mercury and text lists of events, influence
 * notes and facts. Attaching to the visual tree or calling SetAnchorDate runs RebuildData, then
 * Redraw and DrawScheme. RebuildData fills _series, _extrema, Events, Influence and
 * IsRetrogradeNow. The two draw methods read that shared state to clear and refill their canvases,
 * so the data must be built before anything is drawn. The export methods turn the same state into
 * plain text, HTML, or PNG files in the temp folder.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using BioRhythmApp.Helpers;
using BioRhythmApp.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Reactive.Linq;
using System.Text;
using AvColor = Avalonia.Media.Color;
using AvPoint = Avalonia.Point;
using AvRect = Avalonia.Rect;
using AvSize = Avalonia.Size;
using AvVector = Avalonia.Vector;

namespace BioRhythmApp.Views
{
    public partial class MercuryView : UserControl
    {
        /// <summary>
        /// Passed as the window length to BuildElongationSeries. It is the same 116 that the first
        /// Facts entry quotes.
        /// </summary>
        private const int SynodicDays = 116;

        /// <summary>
        /// Starts as today's local date and only changes through SetAnchorDate.
        /// </summary>
        private DateOnly _anchorDate = DateOnly.FromDateTime(DateTime.Now);
        /// <summary>
        /// Rebuilt together with _extrema in RebuildData, and read by both draw methods. Until the
        /// first rebuild it is empty, so DrawMercuryPlot just clears its canvas and returns.
        /// </summary>
        private List<Mercury.ElongationPoint> _series = new();
        private List<Mercury.Extrema> _extrema = new();
        private DateOnly? _personBirthDate;

        /// <summary>
        /// A plain computed property that raises no change notification of its own. Bindings
        /// re-read it only when RebindCaption resets DataContext.
        /// </summary>
        public string CurrentCaption =>
            "Положение Меркурия на " + _anchorDate.ToString("dd MMMM yyyy", new CultureInfo("ru-RU"));

        /// <summary>
        /// Written at the end of RebuildData. Like CurrentCaption, bindings see the new value only
        /// after the DataContext reset in RebindCaption.
        /// </summary>
        public bool IsRetrogradeNow { get; private set; }

        public string Intro { get; } =
            "Угол к Солнцу показывает, насколько Меркурий «отошёл» от него на небе. " +
            "Плюс — видимость вечером, минус — утром. При соединении с Солнцем планету не видно.";

        /// <summary>
        /// Events and Influence are cleared and refilled in place, so anything bound to them keeps
        /// the same collection instance across rebuilds.
        /// </summary>
        public ObservableCollection<string> Events { get; } = new();
        public ObservableCollection<string> Influence { get; } = new();
        public ObservableCollection<string> Facts { get; } = new()
        {
            "Полный цикл относительно Земли ≈ 116 суток",
            "Орбитальный период ≈ 88 суток",
            "Среднее расстояние от Солнца ≈ 0.387 а.е."
        };

        /// <summary>
        /// Entry i labels sector i in DrawSchemeCore, which starts at 150 − 30·i degrees.
        /// </summary>
        private static readonly string[] _zodiac = new[] {"Овен","Телец","Близнецы","Рак","Лев","Дева",
                               "Весы","Скорпион","Стрелец","Козерог","Водолей","Рыбы" };

        public MercuryView()
        {
            InitializeComponent();
            // The view is its own binding source, which is why RebindCaption can refresh bindings
            // by resetting this property.
            DataContext = this;

            // Data is built on attach rather than in the constructor, so the first draw happens
            // once the host canvases are part of the tree.
            this.AttachedToVisualTree += (_, __) =>
            {
                RebuildData();
                Redraw();
                DrawScheme();
            };
            // Redraws on size changes without rebuilding data. Before attach, _series is still
            // empty, so the plot pass only clears its canvas.
            this.GetObservable(BoundsProperty).Subscribe(_ => { Redraw(); DrawScheme(); });
        }

        public string InfluenceTitle => "Влияние и рекомендации";

        public DateOnly AnchorDate => _anchorDate;

        /// <summary>
        /// Order matters: the data must be rebuilt before Redraw and DrawScheme read _series,
        /// _extrema and _anchorDate. RebuildData also rebinds at its end, so the caption is
        /// refreshed twice.
        /// </summary>
        public void SetAnchorDate(DateOnly d)
        {
            _anchorDate = d;
            RebindCaption();
            RebuildData();
            Redraw();
            DrawScheme();
        }

        /// <summary>
        /// Only stores the date; no rebuild or redraw follows.
        /// </summary>
        public void SetPersonBirthDate(DateOnly d)
        {
            _personBirthDate = d;
        }

        /// <summary>
        /// Recomputes everything that depends on _anchorDate: the elongation series, its extrema,
        /// the event and influence strings, and the retrograde flag.
        /// </summary>
        private void RebuildData()
        {
            _series = Mercury.BuildElongationSeries(_anchorDate, SynodicDays);
            _extrema = Mercury.DetectExtrema(_series);

            Events.Clear();
            foreach (var e in Mercury.BuildEvents(_anchorDate, _series, _extrema))
                Events.Add(e);

            Influence.Clear();
            foreach (var s in Mercury.BuildInfluence(
                 _anchorDate, _series, _extrema,
                 null,
                 null))
                Influence.Add(s);

            var sv = this.FindControl<ScrollViewer>("InfluenceScroll");
            if (sv != null)
            {
                // Queued on the UI thread instead of run at once, so the scroll happens after the
                // current work finishes. The horizontal offset is kept and only the vertical one
                // goes back to the top.
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    var off = sv.Offset;
                    sv.Offset = new AvVector(off.X, 0);
                });
            }

            var retroSpans = Mercury.GetRetrogradeSpans(_anchorDate, 200);
            // Both span ends count as retrograde, so a date equal to Start or End sets the flag.
            IsRetrogradeNow = retroSpans.Exists(r => _anchorDate >= r.Start && _anchorDate <= r.End);

            RebindCaption();
        }

        private void OnRetroMoreClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Each click opens a new, non-modal window; nothing here tracks or reuses an existing
            // one.
            var win = new RetrogradeInfoWindow();
            win.Show();
        }

        private void RebindCaption()
        {
            // Setting DataContext to null and back makes every binding re-evaluate. This is how
            // CurrentCaption and IsRetrogradeNow reach the UI.
            var dc = DataContext;
            DataContext = null;
            DataContext = dc;
        }

        private void Redraw()
        {
            if (PlotHost is null) return;

            // The floors give an unmeasured or collapsed host a drawable area. DrawMercuryPlot
            // then raises the height floor to 200.
            int w = (int)Math.Max(PlotHost.Bounds.Width, 360);
            int h = (int)Math.Max(PlotHost.Bounds.Height, 180);
            DrawMercuryPlot(PlotHost, w, h, forExport: false);
        }

        /// <summary>
        /// Draws the plot onto the given canvas from _series, _extrema and _anchorDate. The
        /// forExport flag only thickens strokes, strengthens alpha and enlarges fonts; the geometry
        /// is the same either way.
        /// </summary>
        private void DrawMercuryPlot(Canvas target, int width, int height, bool forExport)
        {
            void AddLine(double x1, double y1, double x2, double y2, Avalonia.Media.IBrush brush)
            {
                target.Children.Add(new Avalonia.Controls.Shapes.Line
                {
                    StartPoint = new AvPoint(x1, y1),
                    EndPoint = new AvPoint(x2, y2),
                    Stroke = brush,
                    StrokeThickness = forExport ? 1.25 : 1.0
                });
            }

            // Maps minValue to the bottom edge and maxValue to the top. Example with top 6, innerH
            // 120 and range −30..30: a value of 15 gives 6 + 120 − 45·2 = 36.
            double ValueToY(double val, double top, double innerH, double minValue, double maxValue)
                => top + innerH - (val - minValue) * (innerH / (maxValue - minValue));

            target.Children.Clear();
            // The canvas is cleared first, so a short series leaves it empty rather than showing a
            // stale plot.
            if (_series.Count < 2) return;

            double w = Math.Max(width, 360);
            double h = Math.Max(height, 200);

            double left = 56;
            double right = 14;
            double top = 6;
            double bottom = 42;

            // The margins reserve room for the Y labels on the left and the date labels below. The
            // inner area never shrinks below 240×120.
            double innerW = Math.Max(w - left - right, 240);
            double innerH = Math.Max(h - top - bottom, 120);

            var axisBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(forExport ? "#55000000" : "#33000000"));
            var gridBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(forExport ? "#22000000" : "#11000000"));

            // The vertical range is fixed. ValueToY does not clamp, so degrees outside ±30 are
            // drawn above or below the frame.
            double minV = -30.0;
            double maxV = +30.0;
            // Each series point gets one equal horizontal step. For example, 117 points across an
            // inner width of 580 give 5 px per point.
            double stepX = innerW / Math.Max(1, (_series.Count - 1));

            // Each extremum is shaded as a band from about 3 days before to 3 days after it,
            // snapped to the nearest series indices. Bands are blue for maxima and orange for
            // minima.
            foreach (var ex in _extrema)
            {
                int i0 = ClosestIndexToDate(_series, ex.Date.AddDays(-3));
                int i1 = ClosestIndexToDate(_series, ex.Date.AddDays(3));
                // The swap keeps x0 at or left of x1, so the rectangle width is never negative.
                if (i1 < i0) (i0, i1) = (i1, i0);

                double x0 = left + i0 * stepX;
                double x1 = left + i1 * stepX;

                var brush = ex.IsMax
                    ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(forExport ? "#223FA9FF" : "#113FA9FF"))
                    : new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(forExport ? "#22FF9800" : "#11FF9800"));

                var rect = new Avalonia.Controls.Shapes.Rectangle
                {
                    Fill = brush,
                    Width = Math.Max(1, x1 - x0),
                    Height = innerH
                };
                Canvas.SetLeft(rect, x0);
                Canvas.SetTop(rect, top);
                target.Children.Add(rect);
            }

            AddLine(left, top + innerH, left + innerW, top + innerH, axisBrush);
            AddLine(left, top, left, top + innerH, axisBrush);

            // Horizontal grid lines with labels. The format "+#0;-#0;0" prints +15, -15 and 0.
            foreach (var gv in new[] { -30.0, -15.0, 0.0, 15.0, 30.0 })
            {
                double yv = ValueToY(gv, top, innerH, minV, maxV);
                AddLine(left, yv, left + innerW, yv, gridBrush);

                var tb = new TextBlock
                {
                    Text = gv.ToString("+#0;-#0;0"),
                    Foreground = Avalonia.Media.Brushes.Gray,
                    FontSize = forExport ? 12 : 11
                };
                Canvas.SetLeft(tb, 6);
                Canvas.SetTop(tb, yv - 8);
                target.Children.Add(tb);
            }

            var ruCal = new CultureInfo("ru-RU");
            var startD = _series[0].Date;
            var endD = _series[^1].Date;
            int spanDays = endD.DayNumber - startD.DayNumber;

            // Aims for one tick per 120 px, clamped to 5..9 ticks. Example: an inner width of 580
            // gives 5 ticks, and a span of 116 days gives 116 / 5 = 23, which ChooseNiceStep turns
            // into 28.
            int targetTicks = (int)Math.Clamp(innerW / 120.0, 5, 9);
            int step = ChooseNiceStep(Math.Max(5, spanDays / Math.Max(1, targetTicks)));

            for (var d = startD; d <= endD; d = d.AddDays(step))
            {
                // The day offset from the first point is used as the point index. Ticks line up
                // with the curve only when the series holds one point per consecutive day.
                int idx = d.DayNumber - startD.DayNumber;
                double x = left + idx * stepX;

                AddLine(x, top + innerH, x, top + innerH + 4, axisBrush);

                var tb = new TextBlock
                {
                    Text = d.ToString("dd.MM", ruCal),
                    Foreground = Avalonia.Media.Brushes.Gray,
                    FontSize = forExport ? 12 : 11
                };
                Canvas.SetLeft(tb, x - 18);
                Canvas.SetTop(tb, top + innerH + 6);
                target.Children.Add(tb);

                AddLine(x, top, x, top + innerH, gridBrush);
            }

            // The curve itself, one vertex per series point, placed with the same stepX and
            // ValueToY as the grid.
            var poly = new Avalonia.Controls.Shapes.Polyline
            {
                Stroke = Helpers.ChartStyle.SecondaryM2Brush,
                StrokeThickness = Helpers.ChartStyle.LineThickness + (forExport ? 0.5 : 0.0),
                Points = new Avalonia.Collections.AvaloniaList<AvPoint>()
            };
            for (int i = 0; i < _series.Count; i++)
            {
                double x = left + i * stepX;
                double y = ValueToY(_series[i].Degrees, top, innerH, minV, maxV);
                poly.Points.Add(new AvPoint(x, y));
            }
            target.Children.Add(poly);

            // The marker snaps to the series point nearest the anchor date. An anchor outside the
            // series range lands on the nearer end.
            int curIdx = ClosestIndexToDate(_series, _anchorDate);
            double curX = left + curIdx * stepX;
            AddLine(curX, top, curX, top + innerH, new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(forExport ? "#55FF0000" : "#33FF0000")));

            var valNow = _series[curIdx].Degrees;
            double yNow = ValueToY(valNow, top, innerH, minV, maxV);
            var dot = new Avalonia.Controls.Shapes.Ellipse
            {
                Width = 8,
                Height = 8,
                Fill = Helpers.ChartStyle.PrimaryPhysBrush,
                Stroke = Avalonia.Media.Brushes.White,
                StrokeThickness = forExport ? 1.25 : 1.0
            };
            Canvas.SetLeft(dot, curX - 4);
            Canvas.SetTop(dot, yNow - 4);
            target.Children.Add(dot);
        }

        private void DrawScheme()
        {
            if (SchemeHost is null) return;

            double w = SchemeHost.Bounds.Width;
            double h = SchemeHost.Bounds.Height;

            // Before layout the canvas reports zero size. The parent's bounds are used instead,
            // with floors of 320×200, and fixed 320×200 applies when there is no control parent.
            if (w <= 0 || h <= 0)
            {
                if (SchemeHost.Parent is Control p)
                {
                    w = Math.Max(p.Bounds.Width, 320);
                    h = Math.Max(p.Bounds.Height, 200);
                }
                else
                {
                    w = 320; h = 200;
                }
            }

            DrawSchemeCore(SchemeHost, w, h, forExport: false);
        }

        /// <summary>
        /// Draws the top-down diagram: zodiac sectors, orbit circles, the Sun, then Earth and
        /// Mercury placed by heliocentric longitude. An arc at Earth spans from the Sun direction
        /// to the Mercury direction.
        /// </summary>
        private void DrawSchemeCore(Canvas target, double w, double h, bool forExport)
        {
            void AddLine(double x1, double y1, double x2, double y2, Avalonia.Media.IBrush brush)
            {
                target.Children.Add(new Avalonia.Controls.Shapes.Line
                {
                    StartPoint = new AvPoint(x1, y1),
                    EndPoint = new AvPoint(x2, y2),
                    Stroke = brush,
                    StrokeThickness = forExport ? 2.5 : 1.5
                });
            }

            // Wraps an angle into −π..π so the arc takes the shorter way round. For example, a raw
            // difference of 350° becomes −10°.
            double NormalizeAngle(double a)
            {
                while (a > Math.PI) a -= 2 * Math.PI;
                while (a < -Math.PI) a += 2 * Math.PI;
                return a;
            }

            void DrawArc(double cx_, double cy_, double aStart, double aEnd, double radius, Avalonia.Media.IBrush brush)
            {
                // Uses 16 segments per radian with a minimum of 8. A 1-radian arc is drawn with 16
                // segments.
                int steps = Math.Max(8, (int)(Math.Abs(aEnd - aStart) * 16));
                var poly = new Avalonia.Controls.Shapes.Polyline
                {
                    Stroke = brush,
                    StrokeThickness = forExport ? 4.5 : 3.0,
                    Points = new Avalonia.Collections.AvaloniaList<AvPoint>()
                };
                for (int i = 0; i <= steps; i++)
                {
                    double a = aStart + (aEnd - aStart) * i / steps;
                    poly.Points.Add(new AvPoint(cx_ + Math.Cos(a) * radius, cy_ + Math.Sin(a) * radius));
                }
                target.Children.Add(poly);
            }

            target.Children.Clear();

            double margin = forExport ? 22 : 6;
            // Radius of Earth's orbit circle. Example with w 320, h 200 and margin 6: min(320,
            // 200) − 12 = 188, then 188 / 2 + 10 = 104, then 104 · 0.8 = 83.2.
            double Rp = (Math.Max(1.0, Math.Min(w, h) - margin * 2) / 2 + 10) * 0.8;

            double cx = w / 2;
            double cy = h / 2 + (forExport ? 6 : -8);

            double dotSun = forExport ? 16 : 10;
            // Mercury's circle uses the same 0.387 ratio that the Facts list gives as its mean
            // distance from the Sun.
            double Rmer = Rp * 0.387098;

            var gridBrush = new Avalonia.Media.SolidColorBrush(AvColor.Parse("#22000000"));

            // сектора
            double ring = Rp + (forExport ? 24 : 16);
            for (int i = 0; i < 12; i++)
            {
                // Sector boundaries sit at 150 − 30·i degrees. Each label sits 15° past its
                // boundary, halfway toward the boundary of sector i − 1.
                double a = (150 - i * 30) * Math.PI / 180;
                double xd = cx + Math.Cos(a) * ring;
                double yd = cy + Math.Sin(a) * ring;

                target.Children.Add(new Avalonia.Controls.Shapes.Line
                {
                    StartPoint = new AvPoint(cx, cy),
                    EndPoint = new AvPoint(xd, yd),
                    Stroke = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#33AAAAAA")),
                    StrokeThickness = forExport ? 2 : 1
                });

                double midR = ring + (forExport ? 8 : 6);
                double mid = a + (Math.PI / 12);
                double xt = cx + Math.Cos(mid) * midR;
                double yt = cy + Math.Sin(mid) * midR;

                var tb = new TextBlock
                {
                    Text = _zodiac[i],
                    Foreground = Avalonia.Media.Brushes.Gray,
                    FontSize = forExport ? 12 : 9
                };
                Canvas.SetLeft(tb, xt - 12);
                Canvas.SetTop(tb, yt - 6);
                target.Children.Add(tb);
            }

            // фиксированные окружности орбит
            var earthCircle = new Avalonia.Controls.Shapes.Ellipse
            {
                Width = Rp * 2,
                Height = Rp * 2,
                Stroke = gridBrush,
                StrokeThickness = forExport ? 2 : 1,
                Fill = Avalonia.Media.Brushes.Transparent
            };
            Canvas.SetLeft(earthCircle, cx - Rp);
            Canvas.SetTop(earthCircle, cy - Rp);
            target.Children.Add(earthCircle);

            var mercCircle = new Avalonia.Controls.Shapes.Ellipse
            {
                Width = Rmer * 2,
                Height = Rmer * 2,
                Stroke = gridBrush,
                StrokeThickness = forExport ? 2 : 1,
                Fill = Avalonia.Media.Brushes.Transparent
            };
            Canvas.SetLeft(mercCircle, cx - Rmer);
            Canvas.SetTop(mercCircle, cy - Rmer);
            target.Children.Add(mercCircle);

            // Солнце
            var sun = new Avalonia.Controls.Shapes.Ellipse
            {
                Width = dotSun * 2,
                Height = dotSun * 2,
                Fill = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFF2C94C")),
                Stroke = Avalonia.Media.Brushes.Goldenrod,
                StrokeThickness = forExport ? 2.5 : 1.5
            };
            Canvas.SetLeft(sun, cx - dotSun);
            Canvas.SetTop(sun, cy - dotSun);
            target.Children.Add(sun);

            // Гелиоцентрические долготы
            var anchorLocal = new DateTime(
                _anchorDate.Year, _anchorDate.Month, _anchorDate.Day,
                12, 0, 0, DateTimeKind.Local);

            var whenUtc = anchorLocal.ToUniversalTime();

            // If either lookup fails, drawing stops here. The sectors, orbits and Sun stay, but
            // there are no planets, lines or labels.
            if (!SwissEphemerisService.TryGetEclipticLongitudeHeliocentric(whenUtc, SwissEphemerisService.SE_EARTH, out double lonEarthDeg)) return;
            if (!SwissEphemerisService.TryGetEclipticLongitudeHeliocentric(whenUtc, SwissEphemerisService.SE_MERCURY, out double lonMercDeg)) return;

            // Longitude is mapped to screen angle as 180 − lon. Because screen y points down, a
            // longitude of 0° lands left of the Sun and 90° lands directly below it.
            double thetaE = (180.0 - lonEarthDeg) * Math.PI / 180.0;
            double thetaM = (180.0 - lonMercDeg) * Math.PI / 180.0;

            double ex = Math.Cos(thetaE), ey = Math.Sin(thetaE);
            // Mercury is placed on a circle of 0.387098 in units of Rp, so its dot always sits on
            // mercCircle.
            double mx = 0.387098 * Math.Cos(thetaM);
            double my = 0.387098 * Math.Sin(thetaM);

            double ex_s = cx + ex * Rp, ey_s = cy + ey * Rp;
            double mx_s = cx + mx * Rp, my_s = cy + my * Rp;

            double dotE = forExport ? 9 : 6;
            double dotM = forExport ? 6 : 4;

            // Draws the Earth–Sun line and the Earth–Mercury line. The arc drawn later between
            // these two lines shows the angle seen from Earth.
            AddLine(ex_s, ey_s, cx, cy, new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFB000")));
            AddLine(ex_s, ey_s, mx_s, my_s, ChartStyle.SecondaryM2Brush);

            var earthDot = new Avalonia.Controls.Shapes.Ellipse
            {
                Width = dotE * 2,
                Height = dotE * 2,
                Fill = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#3D8BFF")),
                Stroke = Avalonia.Media.Brushes.White,
                StrokeThickness = forExport ? 2 : 1
            };
            Canvas.SetLeft(earthDot, ex_s - dotE);
            Canvas.SetTop(earthDot, ey_s - dotE);
            target.Children.Add(earthDot);

            var mercDot = new Avalonia.Controls.Shapes.Ellipse
            {
                Width = dotM * 2,
                Height = dotM * 2,
                Fill = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FF9800")),
                Stroke = Avalonia.Media.Brushes.White,
                StrokeThickness = forExport ? 2 : 1
            };
            Canvas.SetLeft(mercDot, mx_s - dotM);
            Canvas.SetTop(mercDot, my_s - dotM);
            target.Children.Add(mercDot);

            void AddLabel(string text, double xx, double yy, Avalonia.Media.IBrush color)
            {
                var tb = new TextBlock
                {
                    Text = text,
                    Foreground = color,
                    FontSize = forExport ? 18 : 12
                };
                Canvas.SetLeft(tb, xx);
                Canvas.SetTop(tb, yy);
                target.Children.Add(tb);
            }

            AddLabel("Солнце", cx + dotSun + 6, cy - (forExport ? 10 : 8), Avalonia.Media.Brushes.Black);
            AddLabel("Земля", ex_s + dotE + 6, ey_s - (forExport ? 10 : 8), Avalonia.Media.Brushes.Black);
            AddLabel("Меркурий", mx_s + dotM + 6, my_s - (forExport ? 10 : 8), Avalonia.Media.Brushes.Black);

            var toSun = ((cx - ex_s), (cy - ey_s));
            var toMerc = ((mx_s - ex_s), (my_s - ey_s));

            double sunAngle = Math.Atan2(toSun.Item2, toSun.Item1);
            // The signed angle from the Sun direction to the Mercury direction, both measured at
            // Earth and normalized so the arc never exceeds half a turn.
            double sweep = NormalizeAngle(Math.Atan2(toMerc.Item2, toMerc.Item1) - sunAngle);

            double arcR = forExport ? 32 : 22;
            DrawArc(ex_s, ey_s, sunAngle, sunAngle + sweep, arcR, new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#553FA9FF")));
        }

        /// <summary>
        /// Linear scan for the point with the smallest day distance. Ties keep the earlier index,
        /// and an empty list returns 0, which DrawMercuryPlot avoids by returning early on short
        /// series.
        /// </summary>
        private static int ClosestIndexToDate(List<Mercury.ElongationPoint> s, DateOnly d)
        {
            int best = 0;
            int diff = int.MaxValue;
            for (int i = 0; i < s.Count; i++)
            {
                int cur = Math.Abs(s[i].Date.DayNumber - d.DayNumber);
                if (cur < diff) { diff = cur; best = i; }
            }
            return best;
        }

        /// <summary>
        /// Rounds a rough day interval up to a fixed step. For example, 8 becomes 7, 14 becomes 14,
        /// and anything above 21 becomes 28.
        /// </summary>
        private static int ChooseNiceStep(int rough)
        {
            if (rough <= 6) return 5;
            if (rough <= 9) return 7;
            if (rough <= 12) return 10;
            if (rough <= 16) return 14;
            if (rough <= 21) return 20;
            return 28;
        }

        /// <summary>
        /// Reflects the collections as left by the last RebuildData; nothing is recomputed here.
        /// </summary>
        public string BuildExportText()
        {
            var ru = new CultureInfo("ru-RU");
            var sb = new StringBuilder();

            sb.AppendLine($"Заголовок: Меркурий — {_anchorDate.ToString("dddd, dd MMMM yyyy", ru)}");
            sb.AppendLine();
            sb.AppendLine("События:");
            foreach (var s in Events) sb.AppendLine("• " + s);
            sb.AppendLine();
            sb.AppendLine("Влияние и рекомендации:");
            foreach (var s in Influence) sb.AppendLine("• " + s);
            sb.AppendLine();
            sb.AppendLine("Факты:");
            foreach (var s in Facts) sb.AppendLine("• " + s);

            return sb.ToString();
        }

        public string BuildExportHtml()
        {
            // Every inserted string is HTML-encoded, so markup characters in event or influence
            // text appear literally.
            static string esc(string t) => WebUtility.HtmlEncode(t);
            var ru = new CultureInfo("ru-RU");

            var sb = new StringBuilder();
            sb.AppendLine("<html><head><meta charset=\"utf-8\"><title>Меркурий</title><style>body{font-family:sans-serif;line-height:1.4} h2{margin:10px 0} ul{margin:4px 0 10px 16px}</style></head><body>");
            sb.AppendLine($"<h2>Меркурий — {esc(_anchorDate.ToString("dddd, dd MMMM yyyy", ru))}</h2>");

            // Appends an h3 heading and a bullet list to the shared builder for one collection.
            void list(string title, ObservableCollection<string> coll)
            {
                sb.AppendLine($"<h3>{esc(title)}</h3><ul>");
                foreach (var s in coll) sb.AppendLine($"<li>{esc(s)}</li>");
                sb.AppendLine("</ul>");
            }

            list("События", Events);
            list("Влияние и рекомендации", Influence);
            list("Факты", Facts);

            sb.AppendLine("</body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// Renders the live PlotHost as it was last drawn for screen size; it is not redrawn at the
        /// requested pixel size. Any exception gives null, and nothing here deletes the returned
        /// file.
        /// </summary>
        public string? SavePlotPngTemp(int width, int height)
        {
            if (PlotHost is null) return null;

            try
            {
                // The bitmap size is the caller's choice. Parts of the canvas beyond it are cut
                // off, and unused area stays transparent.
                using var rt = new Avalonia.Media.Imaging.RenderTargetBitmap(new Avalonia.PixelSize(width, height));
                rt.Render(PlotHost);

                // A GUID in the name gives every export its own file, so File.OpenWrite creates a
                // new file instead of overwriting a previous one.
                var tmp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"mercury_{Guid.NewGuid():N}.png");
                using var fs = System.IO.File.OpenWrite(tmp);
                rt.Save(fs);
                return tmp;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Draws a fresh copy with export styling at the requested size on a canvas that never
        /// joins the visual tree, so the on-screen plot is untouched.
        /// </summary>
        public string? SavePlotPngTempOffscreen(int width, int height)
        {
            try
            {
                var host = new Canvas();
                DrawMercuryPlot(host, width, height, forExport: true);

                var size = new AvSize(width, height);
                // The detached canvas gets no layout pass of its own, so Measure and Arrange are
                // called by hand before rendering.
                host.Measure(size);
                host.Arrange(new Avalonia.Rect(size));
                host.InvalidateVisual();

                using var rt = new Avalonia.Media.Imaging.RenderTargetBitmap(new Avalonia.PixelSize(width, height));
                // Subpixel text smears on the bitmap's transparent background, so labels are drawn greyscale.
                Avalonia.Media.RenderOptions.SetTextRenderingMode(host, Avalonia.Media.TextRenderingMode.Antialias);
                rt.Render(host);

                var tmp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"mercury_{Guid.NewGuid():N}.png");
                using var fs = System.IO.File.OpenWrite(tmp);
                rt.Save(fs);
                return tmp;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same as SavePlotPngTemp but for SchemeHost, keeping whatever size and styling the
        /// on-screen diagram has.
        /// </summary>
        public string? SaveSchemePngTemp(int width, int height)
        {
            if (SchemeHost is null) return null;

            try
            {
                using var rt = new Avalonia.Media.Imaging.RenderTargetBitmap(new Avalonia.PixelSize(width, height));
                rt.Render(SchemeHost);

                var tmp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"mercury_scheme_{Guid.NewGuid():N}.png");
                using var fs = System.IO.File.OpenWrite(tmp);
                rt.Save(fs);
                return tmp;
            }
            catch
            {
                return null;
            }
        }

        public string? SaveSchemePngTempOffscreen(int width, int height)
        {
            try
            {
                var host = new Canvas();
                var size = new AvSize(width, height);
                // The integer pixel size is passed as the drawing width and height, so the diagram
                // is centred and scaled for the bitmap rather than for the screen.
                DrawSchemeCore(host, width, height, forExport: true);

                host.Measure(size);
                host.Arrange(new Avalonia.Rect(size));
                host.InvalidateVisual();

                using var rt = new Avalonia.Media.Imaging.RenderTargetBitmap(new Avalonia.PixelSize(width, height));
                // Subpixel text smears on the bitmap's transparent background, so labels are drawn greyscale.
                Avalonia.Media.RenderOptions.SetTextRenderingMode(host, Avalonia.Media.TextRenderingMode.Antialias);
                rt.Render(host);

                var tmp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"mercury_scheme_{Guid.NewGuid():N}.png");
                using var fs = System.IO.File.OpenWrite(tmp);
                rt.Save(fs);
                return tmp;
            }
            catch
            {
                return null;
            }
        }
    }
}
