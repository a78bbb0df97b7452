/*
 * Drives Form1 through its controls: sets birth and target dates, clicks generate and pumps
 * messages, then checks the text summary, chart series, month grid and ASCII calendar, regenerates
 * for another date to check the target marker, and renders the chart to count red pixels.
 * Invariant culture keeps decimal points and month names fixed.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Biorhythm.WinForms.Tests
{
  public class Form1Tests
  {
    [Fact]
    public void BuildCalendarFillsChartSummaryAndMonthGrid()
    {
      Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
      using (var form = new Form1())
      {
        form.Show();
        form.dtpBirthdate.Value = new DateTime(1990, 5, 17);
        form.dtpTargetDate.Value = new DateTime(2026, 12, 13);
        form.btnGenerate.PerformClick();
        // Processes pending window messages so work queued by the click has run before the
        // asserts.
        Application.DoEvents();

        Assert.Contains("Physical: -0.888\r\nEmotional: 0.623\r\nIntellectual: -0.91\r\n", form.txtOutput.Text);
        Assert.Contains("UPCOMING CRITICAL DAYS", form.txtOutput.Text);
        var series = form.chartBiorhythm.Series;
        Assert.Equal(new[] { "Physical", "Emotional", "Intellectual", "Intuition", "Aesthetic", "Awareness", "Spiritual", "WellBeing" },
          series.Select(s => s.Name));
        Assert.All(series, s => Assert.Equal(31, s.Points.Count));
        Assert.Equal(7, form.dgvMonth.ColumnCount);
        Assert.StartsWith("December 2026", form.txtASCII.Text);
        // Day cells sit under their weekday names: Saturday the 12th under "Sa".
        var ascii = form.txtASCII.Text.Split('\n');
        // Row 1 holds weekday names and row 3 the week containing the 12th, so equal column
        // indexes mean the day is aligned.
        Assert.Equal(ascii[1].IndexOf("Sa"), ascii[3].IndexOf("12"));

        // A new target date moves the single marker rather than adding one.
        form.dtpTargetDate.Value = new DateTime(2027, 1, 20);
        form.btnGenerate.PerformClick();
        var strips = form.chartBiorhythm.ChartAreas[0].AxisX.StripLines;
        // IntervalOffset holds the date as an OLE Automation value, so exactly one entry must
        // equal the new date's ToOADate.
        Assert.Equal(new[] { new DateTime(2027, 1, 20).ToOADate() }, strips.Select(l => l.IntervalOffset));

        // The stand-in chart draws: the Physical series is the only pure red on it.
        using (var bmp = new Bitmap(form.chartBiorhythm.Width, form.chartBiorhythm.Height))
        {
          form.chartBiorhythm.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
          // Walks every pixel by a flat index, with x = i % width and y = i / width.
          int red = Enumerable.Range(0, bmp.Width * bmp.Height)
            .Count(i => bmp.GetPixel(i % bmp.Width, i / bmp.Width).ToArgb() == Color.Red.ToArgb());
          Assert.True(red > 200, $"{red} red pixels");
        }
      }
    }
  }
}
