using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BioRhythmApp.Views
{
    public sealed class ChartPoint
    {
        public DateTime Date { get; set; }
        public double Value { get; set; }   // phase (−1..+1)
    }

    public partial class SimpleChart : UserControl
    {
        public static readonly StyledProperty<IList<ChartPoint>?> ItemsProperty =
            AvaloniaProperty.Register<SimpleChart, IList<ChartPoint>?>(nameof(Items));

        /// <summary>
        /// Reports a day-of-month number within the drawn range, only when IsInteractive is true.
        /// </summary>
        public event Action<int>? DayClicked;

        public IList<ChartPoint>? Items
        {
            get => GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        // selected (red) day
        public static readonly StyledProperty<int?> SelectedDayProperty =
            AvaloniaProperty.Register<SimpleChart, int?>(nameof(SelectedDay));

        public int? SelectedDay
        {
            get => GetValue(SelectedDayProperty);
            set => SetValue(SelectedDayProperty, value);
        }

        public static readonly StyledProperty<bool> IsInteractiveProperty =
			AvaloniaProperty.Register<SimpleChart, bool>(nameof(IsInteractive), defaultValue: true);

		public bool IsInteractive
		{
		    get => GetValue(IsInteractiveProperty);
		    set => SetValue(IsInteractiveProperty, value);
		}

        /// <summary>
        /// Render writes these and OnPointerPressed reads them, so a click is mapped against the
        /// last drawn layout.
        /// </summary>
        private Rect _plotRect;
        private int _minDay, _maxDay;

        static SimpleChart()
        {
            // Changing Items or SelectedDay redraws the chart; IsInteractive has no handler
            // because it affects no drawing.
            ItemsProperty.Changed.AddClassHandler<SimpleChart>((x, _) => x.InvalidateVisual());
            SelectedDayProperty.Changed.AddClassHandler<SimpleChart>((x, _) => x.InvalidateVisual());
        }

        public SimpleChart()
        {
            InitializeComponent();
            this.PointerPressed  += OnPointerPressed;
            this.PointerEntered  += (_, __) => Cursor = new Cursor(StandardCursorType.Hand);
            this.PointerMoved    += (_, __) => Cursor = new Cursor(StandardCursorType.Hand);
            this.PointerExited   += (_, __) => Cursor = Cursor.Default;
        }
        private void InitializeComponent() => AvaloniaXamlLoader.Load(this);
		
        public override void Render(DrawingContext ctx)
        {
            base.Render(ctx);
            var baseRect = new Rect(Bounds.Size);
            // Below 10 px nothing is drawn and the previous plot rect and day range stay in effect
            // for clicks.
            if (baseRect.Width < 10 || baseRect.Height < 10) return;

            // margins for the axes
            const double left = 32, right = 16, top = 16, bottom = 40;
            // Max(1, …) keeps the plot at least 1 px in each direction when margins eat the space.
            _plotRect = new Rect(baseRect.X + left, baseRect.Y + top,
                                 Math.Max(1, baseRect.Width - left - right),
                                 Math.Max(1, baseRect.Height - top - bottom));
            // Reset on every render, so with fewer than two items the click handler sees an empty
            // range and does nothing.
            _minDay = 0;
            _maxDay = 0;

            // fixed vertical range: -4 .. +4
            const double yMin = -4.0, yMax = +4.0;

            // Y grid
            var gridPen = new Pen(new SolidColorBrush(Color.Parse("#E5E7EB")));
            // The zero line is skipped here because a black axis is drawn at zero afterwards.
            for (int v = (int)Math.Ceiling(yMin); v <= (int)Math.Floor(yMax); v++)
            {
                double y = MapY(v, yMin, yMax, _plotRect);
                if (v != 0) ctx.DrawLine(gridPen, new Point(_plotRect.Left, y), new Point(_plotRect.Right, y));

                var label = new FormattedText(
                    v.ToString("+0;-0;0"), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                    new Typeface(FontFamily.Default, weight: FontWeight.SemiBold),
                    13, Brushes.Gray)
                { TextAlignment = TextAlignment.Right };
                // shift slightly above/below the gridline so it does not cover the line
                double dy = Math.Abs(v - yMin) < 1e-9 ? 12 : 6;
                ctx.DrawText(label, new Point(_plotRect.Left - 18, y - dy));
            }
            var vgrid = new Pen(new SolidColorBrush(Color.Parse("#F3F4F6")), 1);   // faint rows
            var vgridAxis = new Pen(Brushes.Black, 2);                             // main X axis

            double visibleRange = 4.0; // -4.0..+4.0
            double step = 0.2;         // every 0.2 = 5 cells ×2
            double from = -visibleRange, to = +visibleRange;

            // The tolerance keeps +4 in the loop despite rounding from adding 0.2 forty times,
            // giving 41 lines.
            for (double v = from; v <= to + 1e-9; v += step)
            {
                double y = MapY(v, from, to, _plotRect);

                if (Math.Abs(v) < 1e-9)
                {
                    // 0 = the main axis is drawn in black
                    ctx.DrawLine(vgridAxis, new Point(_plotRect.Left, y), new Point(_plotRect.Right, y));
                }
                else
                {
                    // the other levels in faint grey
                    ctx.DrawLine(vgrid, new Point(_plotRect.Left, y), new Point(_plotRect.Right, y));
                }
            }

            // Zero or one item draws only the background grid, with no curve, axes or second set
            // of labels.
            if (Items is { Count: > 1 })
            {
                // --- 1) Data in days of the month (1..31) ---
                // Note: year and month are ignored; Day is enough.
                var xsDay = Items.Select(d => d.Date.Day).ToArray();      // e.g. 11,12,13,...
                // Values are placed on the fixed −4..+4 scale, so a phase of ±1 only reaches the
                // ±1 gridlines.
                var ysVal = Items.Select(d => d.Value).ToArray();         // raw PHASE (−1..+1) or RHYTHM (−4..+4) – the mapping is the same

                // X range in days
                _minDay = xsDay.Min();   // first day shown
                _maxDay = xsDay.Max();   // last day shown
                if (_maxDay == _minDay) _maxDay = _minDay + 1; // guards against division by zero

                // --- 2) Vertical day gridlines + fixed step ---
                const int stepDays = 5;
                var vgridMinor = new Pen(new SolidColorBrush(Color.Parse("#F3F4F6")), 1);  // light cells
                var vgridMajor = new Pen(new SolidColorBrush(Color.Parse("#E5E7EB")), 1);  // fainter cell frame

                for (int d = _minDay; d <= _maxDay; d++)
                {
                    // With days 11..31 and a 200 px plot, day 21 sits 10 × 200 / 20 = 100 px from
                    // the left.
                    double x = _plotRect.Left + (d - _minDay) * _plotRect.Width / Math.Max(1, _maxDay - _minDay);
                    // Heavier lines fall on calendar days divisible by 5, not on every fifth day
                    // from the start.
                    var dayPen = (d % stepDays == 0) ? vgridMajor : vgridMinor;
                    ctx.DrawLine(dayPen, new Point(x, _plotRect.Top), new Point(x, _plotRect.Bottom));
                }

                // --- 3) Bottom labels (days of the month) every 5 days + the last day ---
                var tickPen = new Pen(Brushes.Black, 2);

                // Every label shows the first item's month, even if later items fall in another.
                var monthNumber = Items?.FirstOrDefault()?.Date.Month ?? 1;    // taken from the data

                for (int d = _minDay; d <= _maxDay; d++)
                {
                    bool isLast = (d == _maxDay);
                    bool isStep = (d % stepDays == 0);

                    // drawn only on the step and always on the last day
                    if (!isStep && !isLast) continue;

                    // exception: if a step label would merge with the last one (e.g. ...24,31,31), the last one wins
                    if (isStep && d == _maxDay - 1) continue;

                    double x = _plotRect.Left + (d - _minDay) * _plotRect.Width / Math.Max(1, _maxDay - _minDay);

                    // tick on the bottom axis
                    ctx.DrawLine(tickPen, new Point(x, _plotRect.Bottom), new Point(x, _plotRect.Bottom + 6));

                    // label text: DD.MM (day and month without the year)
                    var text = new FormattedText(
                        $"{d:00}.{monthNumber:00}",
                        CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                        new Typeface(FontFamily.Default, weight: FontWeight.SemiBold),
                        13, Brushes.Gray)
                    { TextAlignment = TextAlignment.Center };

                    // 22 is half of the 44 px label width, centring the label on its tick before
                    // clamping.
                    double textX = x - 22;
                    // clamp into the plot, sticking to the left/right edge instead of centring
                    double minX = _plotRect.Left;                            // 44 = label width
                    double maxX = _plotRect.Right - 44 - 1;                  // 1px margin so it does not touch the axis
                    if (textX < minX) textX = minX;
                    if (textX > maxX) textX = maxX;

                    ctx.DrawText(text, new Point(textX, _plotRect.Bottom + 8));
                }
                // === SMOOTHED RHYTHM CURVE ===
                // (X in days and Y = Value)
                var pen = new Pen(Brushes.DodgerBlue, 2);

                // upsampling: steps = segments between points (8 softens sharp bends)
                DrawSmoothLine(ctx, _plotRect, xsDay, ysVal, yMin, yMax, pen, stepsPerSeg: 8);

                // mark the selected day (red), its position interpolated on the curve
                if (SelectedDay is int sel && sel >= _minDay && sel <= _maxDay)
                {
                    // An exact day match wins; otherwise the value is a straight line between the
                    // two samples around sel (days 10 and 12 with 0.4 and 0.8 give 0.6 for day
                    // 11). This needs days in ascending order; if no pair brackets sel, no marker
                    // is drawn.
                    double? selVal = null;

                    // find/interpolate the value for the selected day
                    for (int i = 0; i < xsDay.Length; i++)
                        if (xsDay[i] == sel) { selVal = ysVal[i]; break; }

                    if (selVal == null)
                    {
                        for (int i = 1; i < xsDay.Length; i++)
                        {
                            if (xsDay[i - 1] < sel && sel < xsDay[i])
                            {
                                var f = (double)(sel - xsDay[i - 1]) / (xsDay[i] - xsDay[i - 1]);
                                selVal = ysVal[i - 1] * (1 - f) + ysVal[i] * f;
                                break;
                            }
                        }
                    }

                    if (selVal != null)
                    {
                        double v = (double)selVal;
                        double sx = _plotRect.Left + (sel - _minDay) * _plotRect.Width / Math.Max(1, _maxDay - _minDay);
                        double sy = MapY(v, yMin, yMax, _plotRect);

                        // vertical guideline
                        var guide = new Pen(new SolidColorBrush(Color.Parse("#33FF0000")), 1.5);
                        ctx.DrawLine(guide, new Point(sx, _plotRect.Top), new Point(sx, _plotRect.Bottom));

                        // point
                        var outlinePen = new Pen(Brushes.White, 1.5);
                        ctx.DrawEllipse(Brushes.Red, outlinePen, new Point(sx, sy), 4, 4);
                    }
                }

                // Y axis
                var axis = new Pen(Brushes.Black, 2);
                // Axes are drawn after the curve so they lie on top of it.
                ctx.DrawLine(axis, new Point(_plotRect.Left, _plotRect.Top), new Point(_plotRect.Left, _plotRect.Bottom));

                // Horizontal line at zero (0)
                double yZero = MapY(0, yMin, yMax, _plotRect);
                var zeroAxis = new Pen(Brushes.Black, 2);
                ctx.DrawLine(zeroAxis, new Point(_plotRect.Left, yZero), new Point(_plotRect.Right, yZero));


                // horizontal X axis
                ctx.DrawLine(axis, new Point(_plotRect.Left, _plotRect.Bottom), new Point(_plotRect.Right, _plotRect.Bottom));
                // labels at each whole level of the Y axis
                for (int v = (int)Math.Ceiling(yMin); v <= (int)Math.Floor(yMax); v++)
                {
                    double ys = MapY(v, yMin, yMax, _plotRect);
                    var label = new FormattedText(
                        v.ToString("+0;-0;0"), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                        new Typeface(FontFamily.Default, weight: FontWeight.SemiBold), 13, Brushes.Gray)
                    { TextAlignment = TextAlignment.Right };
                    double dy = Math.Abs(v - yMin) < 1e-9 ? 12 : 6;
                    ctx.DrawText(label, new Point(_plotRect.Left - 18, ys - dy));
                }
            }


            // === SMOOTH LINE: Catmull-Rom over X–Y (days of the month) ===
            static void DrawSmoothLine(DrawingContext ctx, Rect plot, int[] days, double[] vals,
                                       double yMin, double yMax, Pen pen, int stepsPerSeg = 8)
            {
                int n = days.Length;
                if (n == 0) return;

                // Same range and guard as the caller, so the curve lines up with the day gridlines
                // and ticks.
                int minDay = days.Min();
                int maxDay = days.Max();
                if (maxDay == minDay) maxDay = minDay + 1;

                Point Map(int day, double val)
                {
                    // Never divides by zero, because maxDay is at least minDay + 1.
                    double x = plot.Left + (day - minDay) * plot.Width / (maxDay - minDay);
                    double y = MapY(val, yMin, yMax, plot);
                    return new Point(x, y);
                }

                // input points in pixels
                var pts = new Point[n];
                for (int i = 0; i < n; i++) pts[i] = Map(days[i], vals[i]);

                // own Catmull-Rom spline function (smooth joins)
                static Point CatmullRom(Point p0, Point p1, Point p2, Point p3, double t)
                {
                    // Catmull–Rom computed for x and y separately
                    // p = 0.5*(2*p1 + (-p0 + p2)*t + (2*p0 - 5*p1 + 4*p2 - p3)*t^2 + (-p0 + 3*p1 - 3*p2 + p3)*t^3)
                    double t2 = t*t, t3 = t2*t;

                    double x = 0.5 * (
                        2*p1.X + (-p0.X + p2.X)*t +
                        (2*p0.X - 5*p1.X + 4*p2.X - p3.X)*t2 +
                        (-p0.X + 3*p1.X - 3*p2.X + p3.X)*t3
                    );
                    double y = 0.5 * (
                        2*p1.Y + (-p0.Y + p2.Y)*t +
                        (2*p0.Y - 5*p1.Y + 4*p2.Y - p3.Y)*t2 +
                        (-p0.Y + 3*p1.Y - 3*p2.Y + p3.Y)*t3
                    );
                    return new Point(x, y);
                }

                // draw a polyline through the dense Catmull–Rom points
                var geom = new StreamGeometry();
                using (var gctx = geom.Open())
                {
                    // start at the first point
                    gctx.BeginFigure(pts[0], isFilled: false);

                    // a few segments for each span i..i+1
                    for (int i = 0; i < n - 1; i++)
                    {
                        // take the four points around it (prev, i, i+1, next); at the ends the edge point is repeated
                        var p0 = i == 0 ? pts[0] : pts[i - 1];
                        var p1 = pts[i];
                        var p2 = pts[i + 1];
                        var p3 = (i + 2) < n ? pts[i + 2] : pts[i + 1];

                        // s starts at 1 because t = 0 is p1, the point the figure already stands
                        // on; t = 1 lands exactly on p2.
                        for (int s = 1; s <= stepsPerSeg; s++)
                        {
                            double t = (double)s / stepsPerSeg;
                            gctx.LineTo(CatmullRom(p0, p1, p2, p3, t));
                        }
                    }

                    gctx.EndFigure(isClosed: false);
                }

                // draw the geometry
                ctx.DrawGeometry(null, pen, geom);
            }

        }

        /// <summary>
        /// Linear map with no clamping: yMin goes to the bottom edge, yMax to the top. With −4..+4,
        /// top 16 and height 200, v = 0 gives 216 − 100 = 116; values outside the range land
        /// outside the plot.
        /// </summary>
        private static double MapY(double v, double yMin, double yMax, Rect plot)
        {
            double t = (v - yMin) / (yMax - yMin);
            return plot.Bottom - t * plot.Height;
        }

        // click → work out the day from x
        private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (!IsInteractive) return;                   // ignore the click when not enabled
            if (Items is not { Count: > 0 }) return;

            var p = e.GetPosition(this);
            if (!_plotRect.Contains(p)) return;
            // Also stops clicks before a chart with at least two items has been rendered.
            if (_maxDay <= _minDay) return;

            // Rounds to the nearest day: with days 11..31 and width 200, a click 47 px in gives
            // 0.235 × 20 = 4.7, so day 16.
            double t = (p.X - _plotRect.Left) / Math.Max(1, _plotRect.Width);
            int day = _minDay + (int)Math.Round(t * (_maxDay - _minDay));
            // The clamp keeps the reported day within the drawn range.
            day = Math.Max(_minDay, Math.Min(_maxDay, day));

            DayClicked?.Invoke(day);
        }
    }
}
