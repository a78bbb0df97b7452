/*
 * Computes seven sine-wave cycles from the days between the birth date and other dates, and shows
 * them four ways when the button is clicked. btnGenerate_Click reads both pickers, rebuilds the
 * chart series through SetupChart and CreateSeries, plots 31 days around the chosen date, marks
 * that date with AddTargetMarker and writes a value summary to txtOutput. It then fills the month
 * grid and the text calendar for the picked month and appends a look-ahead from today. Each method
 * recomputes the cycles itself from the pickers; they share only the controls and the cycle-length
 * constants.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Biorhythm
{
  [DesignerGenerated()]
  public partial class Form1 : Form
  {
    // Cycle Lengths
    private const int PHY_CYCLE = 23;
    /// <summary>
    /// Each constant is a period in days: a cycle's value is sin(2π·n/period), so it repeats every
    /// period days and is zero at each multiple of half a period.
    /// </summary>
    private const int EMO_CYCLE = 28;
    private const int INT_CYCLE = 33;
    private const int INTUITION_CYCLE = 38;
    private const int AESTHETIC_CYCLE = 43;
    private const int AWARE_CYCLE = 48;
    private const int SPIRITUAL_CYCLE = 53;
    public Form1() : base()
    {
      // InitializeComponent also hooks btnGenerate's Click to btnGenerate_Click, so nothing more
      // is attached here.
      InitializeComponent();
    }

    /// <summary>
    /// Order matters: the chart series must exist before points are added, and txtOutput is set
    /// before the look-ahead text is appended to it.
    /// </summary>
    private void btnGenerate_Click(object sender, EventArgs e)
      {
    // Retrieve user inputs
    DateTime dob = dtpBirthdate.Value;
    DateTime selectedDate = dtpTargetDate.Value;
    // TimeSpan.Days keeps whole days only, and is negative when the target precedes the birth
    // date, which flips the sign of every sine.
    int days = (selectedDate - dob).Days;

    // Reset chart series before plotting
    SetupChart();

    // Generate data for ±15 days interval
    DateTime rangeStart = selectedDate.AddDays(-15);
    DateTime rangeEnd = selectedDate.AddDays(15);

    // Both ends are inclusive, so each series gets 31 points, from 15 days before to 15 days after
    // the selected date. The loop looks series up by the names SetupChart just created.
    for (DateTime dt = rangeStart; DateTime.Compare(dt, rangeEnd) <= 0; dt = dt.AddDays(1))
    {
        double daysLived = (dt - dob).Days;

        // Calculate cycles
        double phy = Math.Sin(2 * Math.PI * daysLived / PHY_CYCLE);
        double emo = Math.Sin(2 * Math.PI * daysLived / EMO_CYCLE);
        double intel = Math.Sin(2 * Math.PI * daysLived / INT_CYCLE);
        double intuition = Math.Sin(2 * Math.PI * daysLived / INTUITION_CYCLE);
        double aesthetic = Math.Sin(2 * Math.PI * daysLived / AESTHETIC_CYCLE);
        double aware = Math.Sin(2 * Math.PI * daysLived / AWARE_CYCLE);
        double spiritual = Math.Sin(2 * Math.PI * daysLived / SPIRITUAL_CYCLE);
        // Mean of the seven cycles, so it also stays within -1 to 1; all zeros give 0.
        double wellBeing = (phy + emo + intel + intuition + aesthetic + aware + spiritual) / 7;

        // Add X,Y coordinates to chart series
        chartBiorhythm.Series["Physical"].Points.AddXY(dt, phy);
        chartBiorhythm.Series["Emotional"].Points.AddXY(dt, emo);
        chartBiorhythm.Series["Intellectual"].Points.AddXY(dt, intel);
        chartBiorhythm.Series["Intuition"].Points.AddXY(dt, intuition);
        chartBiorhythm.Series["Aesthetic"].Points.AddXY(dt, aesthetic);
        chartBiorhythm.Series["Awareness"].Points.AddXY(dt, aware);
        chartBiorhythm.Series["Spiritual"].Points.AddXY(dt, spiritual);
        chartBiorhythm.Series["WellBeing"].Points.AddXY(dt, wellBeing);
    }

    // Add target marker
    AddTargetMarker(selectedDate);

    // Calculate exact values for selected date
    double phySel = Math.Sin(2 * Math.PI * days / PHY_CYCLE);
    double emoSel = Math.Sin(2 * Math.PI * days / EMO_CYCLE);
    double intSel = Math.Sin(2 * Math.PI * days / INT_CYCLE);
    double intuitionSel = Math.Sin(2 * Math.PI * days / INTUITION_CYCLE);
    double aestheticSel = Math.Sin(2 * Math.PI * days / AESTHETIC_CYCLE);
    double awareSel = Math.Sin(2 * Math.PI * days / AWARE_CYCLE);
    double spiritualSel = Math.Sin(2 * Math.PI * days / SPIRITUAL_CYCLE);
    double wellBeingSel = (phySel + emoSel + intSel + intuitionSel + aestheticSel + awareSel + spiritualSel) / 7;

    // Check for criticality
    string alertMsg = "";
    // A cycle counts as critical within 0.05 of zero. With whole day counts, odd periods only
    // qualify on exact multiples: for 23 at n=11, sin(π/23)≈0.136 misses, and for 53
    // sin(π/53)≈0.059 misses. Even periods qualify every half period, such as every 14 days for
    // 28.
    if (Math.Abs(phySel) < 0.05) alertMsg += "Physical ";
    if (Math.Abs(emoSel) < 0.05) alertMsg += "Emotional ";
    if (Math.Abs(intSel) < 0.05) alertMsg += "Intellectual ";
    if (Math.Abs(intuitionSel) < 0.05) alertMsg += "Intuition ";
    if (Math.Abs(aestheticSel) < 0.05) alertMsg += "Aesthetic ";
    if (Math.Abs(awareSel) < 0.05) alertMsg += "Awareness ";
    if (Math.Abs(spiritualSel) < 0.05) alertMsg += "Spiritual ";

    // Show detailed summary
    string summary =
        $"Date: {selectedDate.ToShortDateString()}" + "\r\n" +
        $"Physical: {Math.Round(phySel, 3)}" + "\r\n" +
        $"Emotional: {Math.Round(emoSel, 3)}" + "\r\n" +
        $"Intellectual: {Math.Round(intSel, 3)}" + "\r\n" +
        $"Intuition: {Math.Round(intuitionSel, 3)}" + "\r\n" +
        $"Aesthetic: {Math.Round(aestheticSel, 3)}" + "\r\n" +
        $"Awareness: {Math.Round(awareSel, 3)}" + "\r\n" +
        $"Spiritual: {Math.Round(spiritualSel, 3)}" + "\r\n" +
        $"Well-Being Index: {Math.Round(wellBeingSel, 3)}" + "\r\n" +
        (alertMsg != "" ? $"CRITICAL: {alertMsg}" : "No critical cycle today");
    // Overwrites any earlier text; the upcoming list is appended after the calendars are built.
    txtOutput.Text = summary;

    // Build calendar grid & ASCII view
    BuildMonthCalendar();
    // Both calendars read the pickers directly, not the values computed above.
    PrintAsciiCalendar();

    // Add upcoming critical days summary
    txtOutput.Text += "\r\n\r\n" + GetUpcomingCriticalDays();
}
/// <summary>
/// Clearing removes every series, including the one set up in InitializeComponent, so repeated
/// clicks start empty. The Y range of ±1.2 leaves headroom above the sine peaks of ±1.
/// </summary>
private void SetupChart()
{
    chartBiorhythm.Series.Clear();
    chartBiorhythm.ChartAreas[0].AxisX.LabelStyle.Format = "MM/dd";
    chartBiorhythm.ChartAreas[0].AxisY.Minimum = -1.2;
    chartBiorhythm.ChartAreas[0].AxisY.Maximum = 1.2;
    chartBiorhythm.ChartAreas[0].AxisY.Interval = 0.5;

    CreateSeries("Physical", Color.Red);
    CreateSeries("Emotional", Color.Blue);
    CreateSeries("Intellectual", Color.Green);
    CreateSeries("Intuition", Color.Purple);
    CreateSeries("Aesthetic", Color.Goldenrod);
    CreateSeries("Awareness", Color.Brown);
    CreateSeries("Spiritual", Color.DarkCyan);
    CreateSeries("WellBeing", Color.Black); // combined well-being curve

    // Make WellBeing line dotted
    chartBiorhythm.Series["WellBeing"].BorderDashStyle = ChartDashStyle.Dot;
    chartBiorhythm.Series["WellBeing"].BorderWidth = 2;
}
/// <summary>
/// With XValueType Date, DateTime X values are shown as dates, so the "MM/dd" axis format applies.
/// </summary>
private void CreateSeries(string name, Color color)
{
    Series s = new Series(name);
    s.ChartType = SeriesChartType.Line;
    s.BorderWidth = 2;
    s.Color = color;
    s.XValueType = ChartValueType.Date;
    chartBiorhythm.Series.Add(s);
}
/// <summary>
/// Old strip lines are cleared so repeated clicks leave one marker. Interval 0 draws a single strip
/// at IntervalOffset, which is in OLE Automation days, so 0.15 spans about a seventh of a day.
/// </summary>
private void AddTargetMarker(DateTime target)
{
    var chartArea = chartBiorhythm.ChartAreas[0];
    chartArea.AxisX.StripLines.Clear();
    StripLine targetLine = new StripLine();
    targetLine.Interval = 0;
    targetLine.BackColor = Color.FromArgb(60, Color.Black);
    targetLine.StripWidth = 0.15;
    targetLine.IntervalOffset = target.ToOADate();
    targetLine.Text = "Selected Date";
    targetLine.TextAlignment = StringAlignment.Center;
    targetLine.ForeColor = Color.Black;
    targetLine.Font = new Font("Arial", 8, FontStyle.Bold);
    chartArea.AxisX.StripLines.Add(targetLine);
}
/// <summary>
/// Lays the picked month out as a seven-column grid with Sunday in column 0, marking each day's
/// critical cycles with symbols and a cell colour.
/// </summary>
private void BuildMonthCalendar()
{
    // Grab the month/year from your DateTimePicker
    DateTime baseDate = dtpTargetDate.Value;
    DateTime firstDay = new DateTime(baseDate.Year, baseDate.Month, 1);

    // Clear any old columns/rows
    dgvMonth.Columns.Clear();
    dgvMonth.Rows.Clear();

    // Add 7 columns for days of the week
    for (int i = 1; i <= 7; i++)
    {
        // Column i takes day name i-1: i=1 gives index 0 and i=2..7 give (i-1)%7 = 1..6, matching
        // DayOfWeek numbering, so startCol lands under the right header.
        if (i == 1)
            dgvMonth.Columns.Add("col" + i, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[0]); // Sunday
        else
        {
            dgvMonth.Columns.Add("col" + i, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[(i - 1) % 7]);
        }
    }

    dgvMonth.RowTemplate.Height = 32;

    // Figure out the weekday of the 1st
    int startCol = (int)firstDay.DayOfWeek; // Sunday=0
    // The first row is added before the loop; later rows are added only when a week wraps.
    int row = dgvMonth.Rows.Add();
    int col = startCol;

    // We'll iterate through each day of the month
    DateTime current = firstDay;
    int daysInMonth = DateTime.DaysInMonth(firstDay.Year, firstDay.Month);

    for (int day = 1; day <= daysInMonth; day++)
    {
        // Calculate biorhythm for this date
        TimeSpan span = current - dtpBirthdate.Value.Date;
        // Uses the date part of the birth date, so the time of day picked does not shift the
        // count.
        int n = span.Days;

        double phyVal = Math.Sin(2 * Math.PI * n / PHY_CYCLE);
        double emoVal = Math.Sin(2 * Math.PI * n / EMO_CYCLE);
        double intVal = Math.Sin(2 * Math.PI * n / INT_CYCLE);
        double intuitionVal = Math.Sin(2 * Math.PI * n / INTUITION_CYCLE);
        // This grid uses a tighter 0.03 threshold; with whole days it selects the same days as
        // 0.05 above, because misses are at least sin(π/53)≈0.059.
        bool intuitionAlert = Math.Abs(intuitionVal) < 0.03;
        double aestheticVal = Math.Sin(2 * Math.PI * n / AESTHETIC_CYCLE);
        bool aestheticAlert = Math.Abs(aestheticVal) < 0.03;
        double awareVal = Math.Sin(2 * Math.PI * n / AWARE_CYCLE);
        bool awareAlert = Math.Abs(awareVal) < 0.03;
        double spiritualVal = Math.Sin(2 * Math.PI * n / SPIRITUAL_CYCLE);
        bool spiritualAlert = Math.Abs(spiritualVal) < 0.03;

        // Alert detection
        bool phyAlert = Math.Abs(phyVal) < 0.03;
        bool emoAlert = Math.Abs(emoVal) < 0.03;
        bool intAlert = Math.Abs(intVal) < 0.03;

        string emoji = "";
        Color background = Color.White;
        int alertCount = 0;

        if (phyAlert) { alertCount++; emoji += "🔴"; }
        if (emoAlert) { alertCount++; emoji += "🔵"; }
        if (intAlert) { alertCount++; emoji += "🟢"; }
        if (intuitionAlert) { alertCount++; emoji += "🟣"; }
        if (aestheticAlert) { alertCount++; emoji += "🟡"; }
        if (awareAlert) { alertCount++; emoji += "🟤"; }
        if (spiritualAlert) { alertCount++; emoji += "🔶"; }

        // Two alerts prefix a star to the two symbols; three or more replace all symbols with a
        // single one.
        if (alertCount == 2)
        {
            emoji = "⭐ " + emoji; // Optional flair
        }
        else if (alertCount >= 3)
        {
            emoji = "💥";
            background = Color.LightCoral; // Highlight red background
        }
        // One alert colours the cell for physical, emotional, intellectual, intuition or
        // aesthetic; awareness or spiritual alone leave it white.
        if (alertCount == 1)
        {
            if (phyAlert) background = Color.LightCoral;
            if (emoAlert) background = Color.LightBlue;
            if (intAlert) background = Color.LightGreen;
            if (intuitionAlert) background = Color.MediumPurple;
            if (aestheticAlert) background = Color.Gold;
        }
        else if (alertCount == 2)
        {
            background = Color.LightGray;
        }
        else if (alertCount >= 3)
        {
            // For three or more alerts, this is the colour the cell finally gets, after the
            // earlier LightCoral.
            background = Color.OrangeRed;
        }

        // Assign background color to calendar cell
        dgvMonth.Rows[row].Cells[col].Style.BackColor = background;

        // Put day number + alert icons in the cell
        dgvMonth.Rows[row].Cells[col].Value = day.ToString() + " " + emoji;
        // Apply RAG coloring
        dgvMonth.Rows[row].Cells[col].Style.BackColor = background;

        // Next column
        col++;
        // Column 6 is Saturday; the next day starts a new row at column 0.
        if (col > 6)
        {
            row = dgvMonth.Rows.Add();
            col = 0;
        }

        current = current.AddDays(1);
    }
}
/// <summary>
/// Builds a fixed-width text calendar of the picked month into txtASCII, tagging each day by how
/// many cycles are critical.
/// </summary>
private void PrintAsciiCalendar()
{
    // Get the birth date and the month/year from dtpTargetDate
    DateTime birthDate = dtpBirthdate.Value.Date;
    DateTime targetDate = dtpTargetDate.Value;
    DateTime firstDay = new DateTime(targetDate.Year, targetDate.Month, 1);

    // Build the ASCII calendar
    System.Text.StringBuilder sb = new System.Text.StringBuilder();
    sb.AppendLine(firstDay.ToString("MMMM yyyy"));
    sb.AppendLine("Su  Mo  Tu  We  Th  Fr  Sa");

    // startCol then serves as a running weekday counter: the month's first day, then incremented
    // per day.
    int startCol = (int)firstDay.DayOfWeek;
    // The leading gap is four characters per weekday before the 1st, the width of a day cell.
    sb.Append(new string(' ', startCol * 4));

    DateTime current = firstDay;
    int daysInMonth = DateTime.DaysInMonth(firstDay.Year, firstDay.Month);

    for (int day = 1; day <= daysInMonth; day++)
    {
        // Calculate biorhythms for this date
        TimeSpan span = current - birthDate;
        double n = span.Days;

        double phyVal = Math.Sin(2 * Math.PI * n / PHY_CYCLE);
        double emoVal = Math.Sin(2 * Math.PI * n / EMO_CYCLE);
        double intVal = Math.Sin(2 * Math.PI * n / INT_CYCLE);
        double intuitionVal = Math.Sin(2 * Math.PI * n / INTUITION_CYCLE);
        double aestheticVal = Math.Sin(2 * Math.PI * n / AESTHETIC_CYCLE);
        double awareVal = Math.Sin(2 * Math.PI * n / AWARE_CYCLE);
        double spiritualVal = Math.Sin(2 * Math.PI * n / SPIRITUAL_CYCLE);
        // Count the cycles that are critical
        int alertCount = (Math.Abs(phyVal) < 0.03 ? 1 : 0) +
                 (Math.Abs(emoVal) < 0.03 ? 1 : 0) +
                 (Math.Abs(intVal) < 0.03 ? 1 : 0) +
                 (Math.Abs(intuitionVal) < 0.03 ? 1 : 0) +
                 (Math.Abs(aestheticVal) < 0.03 ? 1 : 0) +
                 (Math.Abs(awareVal) < 0.03 ? 1 : 0) +
                 (Math.Abs(spiritualVal) < 0.03 ? 1 : 0);


        // Choose a symbol
        string marker;
        // Markers by count: 0 gives a space, 1 "+", 2 "*", 3 or more "!".
        if (alertCount < 3)
        {
            marker = alertCount == 2 ? "*" : (alertCount == 1 ? "+" : " ");
        }
        else
        {
            marker = "!";
        }

        // Each cell is four characters, two for the padded day, one marker and one space, matching
        // the header's spacing. Example: a month starting on Wednesday gets 12 leading spaces.
        sb.Append(day.ToString().PadLeft(2) + marker + " ");

        // Break to new line after Saturday
        if (startCol % 7 == 6) sb.AppendLine();
        // startCol % 7 then gives the weekday of the next day; for that Wednesday start, day 4
        // hits 6 (Saturday) and ends the line.
        startCol++;

        current = current.AddDays(1);
    }

    // Replaces the whole text each time.
    txtASCII.Text = sb.ToString();
}
/// <summary>
/// Lists critical days from today's date, ignoring the target picker, using the same 0.03 threshold
/// as the calendars.
/// </summary>
private string GetUpcomingCriticalDays()
{
    DateTime birthdate = dtpBirthdate.Value.Date;
    DateTime start = DateTime.Today;  // today’s date at midnight
    DateTime end = DateTime.Today.AddDays(30);

    StringBuilder sb = new StringBuilder();
    sb.AppendLine("UPCOMING CRITICAL DAYS (Next 30 Days):");
    sb.AppendLine("---------------------------------------");

    // Inclusive ends give 31 dates: today plus the next 30.
    for (DateTime date = start; DateTime.Compare(date, end) <= 0; date = date.AddDays(1))
    {
        TimeSpan span = date - birthdate;
        double n = span.Days;

        double phyVal = Math.Sin(2 * Math.PI * n / PHY_CYCLE);
        double emoVal = Math.Sin(2 * Math.PI * n / EMO_CYCLE);
        double intVal = Math.Sin(2 * Math.PI * n / INT_CYCLE);
        double intuitionVal = Math.Sin(2 * Math.PI * n / INTUITION_CYCLE);
        double aestheticVal = Math.Sin(2 * Math.PI * n / AESTHETIC_CYCLE);
        double awareVal = Math.Sin(2 * Math.PI * n / AWARE_CYCLE);
        double spiritualVal = Math.Sin(2 * Math.PI * n / SPIRITUAL_CYCLE);

        List<string> alerts = new List<string>();
        if (Math.Abs(phyVal) < 0.03) alerts.Add("Physical");
        if (Math.Abs(emoVal) < 0.03) alerts.Add("Emotional");
        if (Math.Abs(intVal) < 0.03) alerts.Add("Intellectual");
        if (Math.Abs(intuitionVal) < 0.03) alerts.Add("Intuition");
        if (Math.Abs(aestheticVal) < 0.03) alerts.Add("Aesthetic");
        if (Math.Abs(awareVal) < 0.03) alerts.Add("Awareness");
        if (Math.Abs(spiritualVal) < 0.03) alerts.Add("Spiritual");

        if (alerts.Count > 0)
        {
            // Days with no alert are skipped, so the result may hold only the two header lines.
            string type = alerts.Count == 1 ? "Single Critical" :
                          alerts.Count == 2 ? "Double Critical" :
                          "MULTI Critical!";

            // Example line: "date  → Double Critical: Emotional, Intuition", with names in the
            // fixed order they were checked.
            sb.AppendLine($"{date.ToShortDateString()}  → {type}: {string.Join(", ", alerts)}");
        }
    }

    return sb.ToString();
}
    }
}
