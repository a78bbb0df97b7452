/*
 * Draws a one-month biorhythm chart with one column per day of MonthStart's month, four sine
 * curves with periods of 23, 28, 33 and 38 days counted from BirthDate, and one bar per day
 * showing their average. Render places a plot area inside fixed margins and draws the grid lines,
 * the zero axis and the per-day labels first. It then computes each day's four values once,
 * filling each bar at once and collecting points that DrawSpline later smooths, so the curves are
 * drawn over the bars. CriticalPeriodsForDay decides the dots above each day and GetBarBrush picks
 * the bar colours.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BioRhythmApp.Views;

public class MonthChartPreview : Control
{
    /// <summary>
    /// Defaults to DateTime.MinValue, so until it is set every day's phase is measured from that
    /// date.
    /// </summary>
    public static readonly StyledProperty<DateTime> BirthDateProperty =
        AvaloniaProperty.Register<MonthChartPreview, DateTime>(nameof(BirthDate), DateTime.MinValue);

    /// <summary>
    /// The default is the first day of the month current when the static property is registered,
    /// not when each control is created.
    /// </summary>
    public static readonly StyledProperty<DateTime> MonthStartProperty =
        AvaloniaProperty.Register<MonthChartPreview, DateTime>(
            nameof(MonthStart),
            new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1));

    public DateTime BirthDate { get => GetValue(BirthDateProperty); set => SetValue(BirthDateProperty, value); }
    public DateTime MonthStart { get => GetValue(MonthStartProperty); set => SetValue(MonthStartProperty, value); }

    public bool UseBarShadows { get; set; } = false;

    /// <summary>
    /// Vertical inset between the plot edges and the band used by curves and bars, so values of ±1
    /// stay inside the plot.
    /// </summary>
    private const double GraphPad = 8;
    /// <summary>
    /// Bars take 95% of a day column, leaving a gap between neighbours.
    /// </summary>
    private const double BarWidthFrac = 0.95;

    static MonthChartPreview()
    {
        // A change of either property only invalidates the visual, so the next Render redraws with
        // the new month or birth date.
        BirthDateProperty.Changed.AddClassHandler<MonthChartPreview>((x, _) => x.InvalidateVisual());
        MonthStartProperty.Changed.AddClassHandler<MonthChartPreview>((x, _) => x.InvalidateVisual());
    }

    public override void Render(DrawingContext ctx)
    {
        base.Render(ctx);

        // Works in local coordinates starting at 0,0; if either side is below 10 px nothing is
        // drawn.
        var bounds = new Rect(Bounds.Size);
        if (bounds.Width < 10 || bounds.Height < 10)
            return;

        // русская локаль
        var ru = new CultureInfo("ru-RU");

        // дни месяца
        int daysInMonth = DateTime.DaysInMonth(MonthStart.Year, MonthStart.Month);
        if (daysInMonth <= 0)
            return;

        // The 18 px top and bottom margins hold the day numbers and weekday names, and the sides
        // get 6 px; the plot size is clamped to at least 1 px.
        double top = 18;
        double bottom = 18;
        double left = 6;
        double right = 6;
        Rect plot = new Rect(
            bounds.Left + left,
            bounds.Top + top,
            Math.Max(1, bounds.Width - left - right),
            Math.Max(1, bounds.Height - top - bottom));

        // сетка вертикальных линий
        var gridPen = new Pen(new SolidColorBrush(Color.Parse("#F0F0F0"), 1.0), 1);
        // Draws daysInMonth + 1 lines at column boundaries, for example 31 lines for a 30-day
        // month, so every day has its own column.
        for (int i = 0; i <= daysInMonth; i++)
        {
            double x = plot.Left + i * plot.Width / daysInMonth;
            ctx.DrawLine(gridPen, new Point(x, plot.Top), new Point(x, plot.Bottom));
        }

        // осевая линия
        ctx.DrawLine(new Pen(Brushes.Gray, thickness: 1.2), new Point(plot.Left, ZeroY()), new Point(plot.Right, ZeroY()));

        // подписи дней и индикаторы критических дней
        for (int day = 0; day < daysInMonth; day++)
        {
            // The loop index is zero-based, so day + 1 is the day of the month.
            var date = new DateTime(MonthStart.Year, MonthStart.Month, day + 1);
            // Column centre, used for the critical dots and the weekday label.
            double centerX = plot.Left + (day + 0.5) * plot.Width / daysInMonth;

            // номер дня
            var txtNumber = new FormattedText((day + 1).ToString(), ru, FlowDirection.LeftToRight, Typeface.Default, 12, Brushes.Black)
            {
                TextAlignment = TextAlignment.Left
            };
            // The day number sits 4 px right of its column's left edge, in the top margin.
            double numberX = plot.Left + day * plot.Width / daysInMonth + 4;
            ctx.DrawText(txtNumber, new Point(numberX, bounds.Top + 1));

            // по точке на каждый цикл, у которого в этот день критическая точка (по полупериодам)
            var critList = CriticalPeriodsForDay(date, BirthDate);
            // Dots are centred on the column with 8 px between centres: for three critical cycles
            // totalW is 16, so the dots fall at centerX − 8, centerX and centerX + 8.
            if (critList.Count > 0)
            {
                double dotSize = 6;
                double spacing = 8;
                double totalW = (critList.Count - 1) * spacing;
                double startX = centerX - totalW / 2.0;
                // The dots sit 2 px inside the plot's top edge, just under the day numbers.
                double yCrit = bounds.Top + top + 2;

                var critBrush = new SolidColorBrush(Color.Parse("#FFC107"));
                foreach (var k in Enumerable.Range(0, critList.Count))
                {
                    double px = startX + k * spacing;
                    ctx.DrawEllipse(critBrush, null, new Point(px, yCrit), dotSize / 2, dotSize / 2);
                }
            }

            // день недели, красным выходные
            string dow = date.ToString("ddd", ru);
            // Capitalises the first letter of the abbreviated Russian day name and keeps the rest.
            dow = char.ToUpper(dow[0]) + dow.Substring(1);
            bool weekend = date.DayOfWeek == DayOfWeek.Sunday || date.DayOfWeek == DayOfWeek.Saturday;
            var txtDow = new FormattedText(dow, ru, FlowDirection.LeftToRight, Typeface.Default, 12, weekend ? Brushes.Red : Brushes.Black)
            {
                TextAlignment = TextAlignment.Left
            };
            // Centres the weekday name under its column, inside the bottom margin.
            double dowX = centerX - txtDow.Width / 2.0;
            ctx.DrawText(txtDow, new Point(dowX, bounds.Bottom - bottom + 2));
        }

        // кривые и столбики
        double innerTop = plot.Top + GraphPad;
        double innerBottom = plot.Bottom - GraphPad;
        // ToY maps +1 to innerTop and −1 to innerBottom; because GraphPad is applied equally at
        // both ends, 0 maps to ZeroY, which the bars use as their base.
        double innerH = Math.Max(1, innerBottom - innerTop);

        // One point list per cycle, filled in day order and turned into curves only after all bars
        // are drawn.
        var p23 = new List<Point>();
        var p28 = new List<Point>();
        var p33 = new List<Point>();
        var p38 = new List<Point>();

        double dayWidth = plot.Width / daysInMonth;

        for (int day = 0; day < daysInMonth; day++)
        {
            var date = new DateTime(MonthStart.Year, MonthStart.Month, day + 1);
            double x = plot.Left + (day + 0.5) * dayWidth;

            // S returns sin(2π·t/period) for t days since BirthDate, a value in [−1, 1].
            double v23 = S(date, 23);
            double v28 = S(date, 28);
            double v33 = S(date, 33);
            double v38 = S(date, 38);

            p23.Add(new Point(x, ToY(v23)));
            p28.Add(new Point(x, ToY(v28)));
            p33.Add(new Point(x, ToY(v33)));
            p38.Add(new Point(x, ToY(v38)));

            // средний + столбик
            double avg = (v23 + v28 + v33 + v38) / 4.0;

            double amp = innerH / 2.0;
            // Bar height is |avg| times half the inner band, at least 1 px: with innerH 100 and
            // avg −0.5 the bar is 25 px tall and starts at ZeroY going down, while a non-negative
            // avg grows upward from ZeroY.
            double barH = Math.Max(1, Math.Abs(avg) * amp);
            double barW = dayWidth * BarWidthFrac;

            var barLeft = x - barW / 2.0;
            var barTop = avg >= 0 ? (ZeroY() - barH) : (ZeroY());

            // The brush depends on the sign and size of the average, see GetBarBrush.
            ctx.FillRectangle(GetBarBrush(avg), new Rect(barLeft, barTop, barW, barH));
        }

        // сглаженные кривые
        DrawSpline(ctx, p23, Brushes.Red, 2);
        DrawSpline(ctx, p28, Brushes.Green, 2);
        DrawSpline(ctx, p33, new SolidColorBrush(Color.Parse("#59B8FF")), 2);
        DrawSpline(ctx, p38, Brushes.MediumVioletRed, 2);

        // локальные функции
        double ZeroY() => plot.Top + plot.Height / 2.0;
        // For example, v = 0.5 gives innerTop + innerH/4.
        double ToY(double v) => innerTop + innerH * (1 - (v + 1) / 2.0);
        // Uses TotalDays of the full DateTime difference, so any time of day in either date shifts
        // the phase by a fraction, unlike the whole-date difference in IsCriticalByHalfPeriods.
        double S(DateTime d, double period) =>
            System.Math.Sin(2 * System.Math.PI * (d - BirthDate).TotalDays / period);
    }

    // половина периода
    private static bool IsCriticalByHalfPeriods(DateTime day, DateTime birth, int period)
    {
        // A day is critical when a multiple of period/2 falls in [delta, delta + 1), found by
        // comparing Ceiling counts for today and tomorrow. With period 23 (half 11.5), delta 11
        // gives 1 and then 2, so it is critical; with period 28, delta 14 is critical and delta 13
        // is not. The birth day (delta 0) is critical for every period.
        double delta = (day.Date - birth.Date).TotalDays;
        double deltaNext = delta + 1.0;

        double half = period / 2.0;

        long halvesToday = (long)System.Math.Ceiling(delta / half);
        long halvesTomorrow = (long)System.Math.Ceiling(deltaNext / half);

        return halvesTomorrow > halvesToday;
    }

    // критические по полупериодам циклы из 23, 28, 33, 38
    private static List<int> CriticalPeriodsForDay(DateTime day, DateTime birth)
    {
        // Periods are checked in the fixed order 23, 28, 33, 38; an empty list means no dots for
        // that day.
        var list = new List<int>();
        foreach (int period in new[] { 23, 28, 33, 38 })
            if (IsCriticalByHalfPeriods(day, birth, period)) list.Add(period);
        return list;
    }

    private static void DrawSpline(DrawingContext ctx, IReadOnlyList<Point> pts, IBrush stroke, double thickness)
    {
        // With fewer than two points nothing is drawn.
        if (pts.Count < 2) return;

        var sg = new StreamGeometry();
        using (var sgc = sg.Open())
        {
            sgc.BeginFigure(pts[0], isFilled: false);

            for (int i = 0; i < pts.Count - 1; i++)
            {
                // At the ends the first or last point stands in for the missing neighbour, so
                // every interval has four control points.
                var p0 = i == 0 ? pts[0] : pts[i - 1];
                var p1 = pts[i];
                var p2 = pts[i + 1];
                var p3 = (i + 2 < pts.Count) ? pts[i + 2] : pts[i + 1];

                // отрезки сплайна катмулла-рома
                const int seg = 8;
                // Each interval becomes 8 straight segments starting at s = 1, since t = 0 is the
                // previous endpoint; 30 days give 29 intervals and 232 LineTo calls.
                for (int s = 1; s <= seg; s++)
                {
                    double t = s / (double)seg;
                    sgc.LineTo(CatmullRom(p0, p1, p2, p3, t));
                }
            }

            // The figure is left open and unfilled, and round joins smooth the corners between
            // segments.
            sgc.EndFigure(isClosed: false);
        }

        var pen = new Pen(stroke, thickness) { LineJoin = PenLineJoin.Round };
        ctx.DrawGeometry(null, pen, sg);
    }

    private static Point CatmullRom(Point p0, Point p1, Point p2, Point p3, double t)
    {
        double t2 = t * t;
        double t3 = t2 * t;

        // Uniform Catmull-Rom: t = 0 returns p1 and t = 1 returns p2, so the curve passes through
        // every data point, while p0 and p3 only shape the tangents.
        double x = 0.5 * ((2 * p1.X) +
                          (-p0.X + p2.X) * t +
                          (2 * p0.X - 5 * p1.X + 4 * p2.X - p3.X) * t2 +
                          (-p0.X + 3 * p1.X - 3 * p2.X + p3.X) * t3);

        double y = 0.5 * ((2 * p1.Y) +
                          (-p0.Y + p2.Y) * t +
                          (2 * p0.Y - 5 * p1.Y + 4 * p2.Y - p3.Y) * t2 +
                          (-p0.Y + 3 * p1.Y - 3 * p2.Y + p3.Y) * t3);

        return new Point(x, y);
    }

    // цвет бара
    private static IBrush GetBarBrush(double v)
    {
        // при |v| > 0.9 насыщенный цвет затемняется до 85%
        static Color Darken(Color c, double f)
        {
            // Each channel is scaled and then truncated by the byte cast, and alpha is kept.
            byte r = (byte)(c.R * f);
            byte g = (byte)(c.G * f);
            byte b = (byte)(c.B * f);
            return Color.FromArgb(c.A, r, g, b);
        }

        double absV = System.Math.Abs(v);
        // The 0.85 factor only changes the top band, because |v| > 0.9 already implies |v| ≥ 0.75.
        double factor = absV > 0.9 ? 0.85 : 1.0;

        // Non-negative and negative values use separate sets of three brushes, each split at |v|
        // 0.75 and 0.50; for example, v = −0.6 gets the middle negative brush.
        if (v >= 0)
        {
            if (absV >= 0.75) return new SolidColorBrush(Darken(Color.Parse("#009900"), factor), 1.0);
            if (absV >= 0.50) return new SolidColorBrush(Color.Parse("#00CC00"), 1.0);
            return new SolidColorBrush(Color.Parse("#66E066"), 1.0);
        }
        else
        {
            if (absV >= 0.75) return new SolidColorBrush(Darken(Color.Parse("#8B0000"), factor), 1.0);
            if (absV >= 0.50) return new SolidColorBrush(Color.Parse("#FF0000"), 1.0);
            return new SolidColorBrush(Color.Parse("#FF6666"), 1.0);
        }
    }
}
