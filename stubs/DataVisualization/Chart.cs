// Stand-in for System.Windows.Forms.DataVisualization.Charting (Mono's assembly is an empty shell
// that throws NotImplementedException). Holds only what the Biorhythm form calls, and draws a line
// chart with System.Drawing: one chart area with axes, strip lines, the series and a legend.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
  /// <summary>
  /// Only Line exists here, and the painter draws every series as a line whatever its ChartType.
  /// The library's enum has many more chart types.
  /// </summary>
  public enum SeriesChartType { Line }
  public enum ChartValueType { Auto, Double, Date, DateTime }
  public enum ChartDashStyle { NotSet, Dash, DashDot, DashDotDot, Dot, Solid }

  /// <summary>A list that repaints its chart when it changes; elements are also found by name.</summary>
  public class ChartCollection<T> : Collection<T>
  {
    private readonly Func<Control> owner;
    internal ChartCollection(Func<Control> owner) { this.owner = owner; }
    internal void Changed() => owner()?.Invalidate();
    public T this[string name]
    {
      get
      {
        foreach (T e in this) if ((e as ChartNamedElement)?.Name == name) return e;
        throw new ArgumentException($"No chart element named '{name}'.");
      }
    }
    protected override void InsertItem(int index, T item)
    {
      if (item is ChartNamedElement e) e.Owner = owner();
      base.InsertItem(index, item); Changed();
    }
    protected override void SetItem(int index, T item) { base.SetItem(index, item); Changed(); }
    protected override void RemoveItem(int index) { base.RemoveItem(index); Changed(); }
    protected override void ClearItems() { base.ClearItems(); Changed(); }
  }

  public abstract class ChartNamedElement
  {
    public string Name { get; set; } = "";
    internal Control Owner;
  }

  public class Chart : Control, ISupportInitialize
  {
    public Chart()
    {
      SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
      BackColor = Color.White;
      ChartAreas = new ChartCollection<ChartArea>(() => this);
      Legends = new ChartCollection<Legend>(() => this);
      Series = new ChartCollection<Series>(() => this);
    }
    public ChartCollection<ChartArea> ChartAreas { get; }
    public ChartCollection<Legend> Legends { get; }
    public ChartCollection<Series> Series { get; }
    public void BeginInit() { }
    public void EndInit() => Invalidate();

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      // Only the first chart area is drawn, and every series goes into it and into the legend
      // whatever its ChartArea and Legend names say. The library draws every chart area and places
      // each series in the area its ChartArea names.
      if (ChartAreas.Count > 0) ChartPainter.Paint(e.Graphics, ClientRectangle, Font, ChartAreas[0], Series.ToList(), Legends.Count > 0);
    }
  }

  public class ChartArea : ChartNamedElement
  {
    public ChartArea()
    {
      AxisX = new Axis(() => Owner);
      AxisY = new Axis(() => Owner);
    }
    public Axis AxisX { get; }
    public Axis AxisY { get; }
  }

  /// <summary>Minimum, Maximum and Interval are NaN until set, and then come from the data.</summary>
  public class Axis
  {
    internal Axis(Func<Control> owner) { StripLines = new ChartCollection<StripLine>(owner); }
    public double Minimum { get; set; } = double.NaN;
    public double Maximum { get; set; } = double.NaN;
    public double Interval { get; set; } = double.NaN;
    public LabelStyle LabelStyle { get; } = new LabelStyle();
    public ChartCollection<StripLine> StripLines { get; }
  }

  public class LabelStyle { public string Format { get; set; } = ""; }

  public class Legend : ChartNamedElement { }

  /// <summary>A band across the axis: one at IntervalOffset when Interval is 0, else one every Interval.</summary>
  public class StripLine
  {
    public double Interval { get; set; }
    public double IntervalOffset { get; set; }
    public double StripWidth { get; set; }
    public Color BackColor { get; set; } = Color.Empty;
    public Color ForeColor { get; set; } = Color.Black;
    public string Text { get; set; } = "";
    public StringAlignment TextAlignment { get; set; } = StringAlignment.Far;
    public Font Font { get; set; }
  }

  public class Series : ChartNamedElement
  {
    public Series() { Points = new DataPointCollection(() => Owner); }
    public Series(string name) : this() { Name = name; }
    public string ChartArea { get; set; } = "";
    public string Legend { get; set; } = "";
    public SeriesChartType ChartType { get; set; } = SeriesChartType.Line;
    public Color Color { get; set; } = Color.Empty;
    public int BorderWidth { get; set; } = 1;
    public ChartDashStyle BorderDashStyle { get; set; } = ChartDashStyle.Solid;
    public ChartValueType XValueType { get; set; } = ChartValueType.Auto;
    public DataPointCollection Points { get; }
  }

  public class DataPoint
  {
    public double XValue { get; set; }
    public double[] YValues { get; set; } = { 0 };
  }

  public class DataPointCollection : ChartCollection<DataPoint>
  {
    internal DataPointCollection(Func<Control> owner) : base(owner) { }
    /// <summary>Dates are stored as OLE Automation dates (days), as the form expects.</summary>
    public int AddXY(object xValue, double yValue)
    {
      double x = xValue is DateTime d ? d.ToOADate() : Convert.ToDouble(xValue);
      Add(new DataPoint { XValue = x, YValues = new[] { yValue } });
      return Count - 1;
    }
  }

  internal static class ChartPainter
  {
    /// <summary>
    /// Series with no colour set take these five in turn by index. These are not the colours of the
    /// library's default palette.
    /// </summary>
    private static readonly Color[] Palette = { Color.SteelBlue, Color.OrangeRed, Color.SeaGreen, Color.Orchid, Color.Goldenrod };

    public static void Paint(Graphics g, Rectangle bounds, Font font, ChartArea area, System.Collections.Generic.List<Series> series, bool legend)
    {
      g.SmoothingMode = SmoothingMode.AntiAlias;
      bool dates = series.Any(s => s.XValueType == ChartValueType.Date || s.XValueType == ChartValueType.DateTime);
      var pts = series.SelectMany(s => s.Points).ToList();
      var (xMin, xMax) = Range(area.AxisX, pts.Select(p => p.XValue), dates);
      var (yMin, yMax) = Range(area.AxisY, pts.Select(p => p.YValues[0]), false);

      // Legend on the right: a short line in each series' pen, then its name.
      int legendWidth = 0, row = font.Height + 2;
      if (legend && series.Count > 0)
      {
        legendWidth = (int)series.Max(s => g.MeasureString(s.Name, font).Width) + 34;
        int lx = bounds.Right - legendWidth, ly = bounds.Top + Math.Max(4, (bounds.Height - row * series.Count) / 2);
        for (int i = 0; i < series.Count; i++, ly += row)
        {
          using (var pen = PenFor(series[i], i)) g.DrawLine(pen, lx + 4, ly + row / 2, lx + 24, ly + row / 2);
          g.DrawString(series[i].Name, font, Brushes.Black, lx + 28, ly);
        }
      }

      double yStep = Step(area.AxisY.Interval, yMax - yMin, 8, false);
      string yFormat = area.AxisY.LabelStyle.Format;
      var yTicks = Ticks(yMin, yMax, yStep).ToList();
      int yLabelWidth = yTicks.Count == 0 ? 0 : (int)yTicks.Max(v => g.MeasureString(Label(v, yFormat, false), font).Width);
      var plot = Rectangle.FromLTRB(bounds.Left + yLabelWidth + 8, bounds.Top + 8,
        bounds.Right - legendWidth - 10, bounds.Bottom - font.Height - 10);
      if (plot.Width < 10 || plot.Height < 10) return;
      float X(double v) => plot.Left + (float)((v - xMin) / (xMax - xMin) * plot.Width);
      float Y(double v) => plot.Bottom - (float)((v - yMin) / (yMax - yMin) * plot.Height);

      // Grid and labels: values on the Y axis, dates or values under the X axis.
      using (var grid = new Pen(Color.Gainsboro))
      {
        var right = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
        foreach (double v in yTicks)
        {
          g.DrawLine(grid, plot.Left, Y(v), plot.Right, Y(v));
          g.DrawString(Label(v, yFormat, false), font, Brushes.Black, plot.Left - 3, Y(v), right);
        }
        string xFormat = area.AxisX.LabelStyle.Format;
        float widest = g.MeasureString(Label(xMax, xFormat, dates), font).Width + 12;
        double xStep = Step(area.AxisX.Interval, xMax - xMin, Math.Max(1, (int)(plot.Width / widest)), dates);
        var center = new StringFormat { Alignment = StringAlignment.Center };
        foreach (double v in Ticks(xMin, xMax, xStep))
        {
          g.DrawLine(grid, X(v), plot.Top, X(v), plot.Bottom);
          g.DrawString(Label(v, xFormat, dates), font, Brushes.Black, X(v), plot.Bottom + 4, center);
        }
      }

      g.SetClip(plot);
      // Only strip lines on the X axis are painted here. Those added to AxisY.StripLines are kept
      // but never drawn, while the library draws strip lines on both axes.
      foreach (var strip in area.AxisX.StripLines) DrawStrip(g, plot, strip, xMin, xMax, X, font);
      for (int i = 0; i < series.Count; i++)
      {
        var line = series[i].Points.Select(p => new PointF(X(p.XValue), Y(p.YValues[0]))).ToArray();
        if (line.Length < 2) continue;
        using (var pen = PenFor(series[i], i)) g.DrawLines(pen, line);
      }
      g.ResetClip();
      g.DrawRectangle(Pens.Black, plot);
    }

    private static void DrawStrip(Graphics g, Rectangle plot, StripLine s, double min, double max, Func<double, float> x, Font font)
    {
      for (double from = s.Interval > 0 ? min + s.IntervalOffset : s.IntervalOffset; from <= max;
           from = s.Interval > 0 ? from + s.Interval : double.PositiveInfinity)
      {
        float left = x(from), width = Math.Max(1f, x(from + s.StripWidth) - left);
        if (!s.BackColor.IsEmpty) using (var b = new SolidBrush(s.BackColor)) g.FillRectangle(b, left, plot.Top, width, plot.Height);
        if (string.IsNullOrEmpty(s.Text)) continue;
        // The text runs upward along the strip, placed along it by TextAlignment.
        var state = g.Save();
        g.TranslateTransform(left + width + 1, plot.Bottom);
        g.RotateTransform(-90);
        using (var b = new SolidBrush(s.ForeColor))
          g.DrawString(s.Text, s.Font ?? font, b, new RectangleF(0, 0, plot.Height, (s.Font ?? font).Height + 2),
            new StringFormat { Alignment = s.TextAlignment });
        g.Restore(state);
      }
    }

    private static Pen PenFor(Series s, int index)
    {
      var pen = new Pen(s.Color.IsEmpty ? Palette[index % Palette.Length] : s.Color, Math.Max(1, s.BorderWidth));
      switch (s.BorderDashStyle)
      {
        case ChartDashStyle.Dash: pen.DashStyle = DashStyle.Dash; break;
        case ChartDashStyle.DashDot: pen.DashStyle = DashStyle.DashDot; break;
        case ChartDashStyle.DashDotDot: pen.DashStyle = DashStyle.DashDotDot; break;
        case ChartDashStyle.Dot: pen.DashStyle = DashStyle.Dot; break;
      }
      return pen;
    }

    private static (double, double) Range(Axis axis, Collections.Generic.IEnumerable<double> values, bool dates)
    {
      var list = values.ToList();
      double lo = !double.IsNaN(axis.Minimum) ? axis.Minimum : list.Count > 0 ? list.Min() : 0;
      double hi = !double.IsNaN(axis.Maximum) ? axis.Maximum : list.Count > 0 ? list.Max() : 1;
      if (dates && double.IsNaN(axis.Minimum)) lo = Math.Floor(lo);
      if (dates && double.IsNaN(axis.Maximum)) hi = Math.Ceiling(hi);
      return hi > lo ? (lo, hi) : (lo - 1, lo + 1);
    }

    /// <summary>The set interval, or a 1-2-5 step (whole days on a date axis) giving at most maxTicks.</summary>
    private static double Step(double interval, double span, int maxTicks, bool dates)
    {
      if (interval > 0) return interval;
      double step = Math.Pow(10, Math.Floor(Math.Log10(span / maxTicks)));
      foreach (double m in new[] { 1.0, 2, 5, 10 })
        if (span / (step * m) <= maxTicks) { step *= m; break; }
      return dates ? Math.Max(1, Math.Round(step)) : step;
    }

    /// <summary>Multiples of step inside [min, max].</summary>
    private static double[] Ticks(double min, double max, double step)
    {
      var ticks = new Collections.Generic.List<double>();
      for (double v = Math.Ceiling(min / step - 1e-9) * step; v <= max + 1e-9 && ticks.Count < 1000; v += step)
        ticks.Add(Math.Round(v, 10));
      return ticks.ToArray();
    }

    private static string Label(double v, string format, bool dates) =>
      dates ? DateTime.FromOADate(v).ToString(string.IsNullOrEmpty(format) ? "d" : format)
            : v.ToString(string.IsNullOrEmpty(format) ? "G" : format);
  }
}
