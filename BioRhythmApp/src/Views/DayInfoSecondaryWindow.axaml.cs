/*
 * Shows a per-day summary of three sine rhythms counted from a birth date, with periods of 49, 74
 * and 110 days, and builds plain-text and HTML exports of the same summary. LoadDayInfo stores the
 * name, birth date and shown date in fields. It then fills each row through SetRow and sets the
 * average, arrow, lived-days and advice blocks, with Value, Derivative and IsCriticalByHalfPeriods
 * supplying the numbers. The previous/next handlers and the arrow keys call LoadDayInfo again with
 * the date shifted by one day. BuildExportText and BuildExportHtml read the stored fields, so they
 * reflect the day LoadDayInfo last loaded; before any load, the fields hold their default values.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using BioRhythmApp.Views;

namespace BioRhythmApp.Views
{
    public partial class DayInfoSecondaryWindow : Window
    {
        // состояние
        private string _personName;
        /// <summary>
        /// _birthDate and _currentDate are set only by LoadDayInfo and are the base for day
        /// navigation and for both exports.
        /// </summary>
        private DateTime _birthDate;
        private DateTime _currentDate;

        public DayInfoSecondaryWindow()
        {
            // Loads the XAML that the named blocks used below belong to, so it has to run before
            // LoadDayInfo.
            InitializeComponent();
        }

        /// <summary>
        /// Recomputes every block from its arguments alone, which lets navigation call it again for
        /// a neighbouring day.
        /// </summary>
        public void LoadDayInfo(string personName, DateTime birthDate, DateTime date)
        {
            _personName = personName;
            _birthDate = birthDate;
            _currentDate = date;

            // Заголовок
            TitleBlock.Text = $"{date.ToString("dddd, dd MMMM yyyy", new System.Globalization.CultureInfo("ru-RU"))} — {personName}"
                .Replace(",", "");

            // Подзаголовок
            Subhead.Text = "Сводка по ментальным ритмам (49 / 74 / 110 дней).";

            // Проценты (для табличек)
            SetRow(M2Percent, M2Arrow, M2Cycle, M2Crit, birthDate, date, 49);
            SetRow(M3Percent, M3Arrow, M3Cycle, M3Crit, birthDate, date, 74);
            SetRow(M4Percent, M4Arrow, M4Cycle, M4Crit, birthDate, date, 110);

            // «Среднее»: среднее значений трёх ритмов, а затем (x+1)/2
            double v49  = Value(birthDate, date, 49);
            double v74  = Value(birthDate, date, 74);
            double v110 = Value(birthDate, date, 110);

            // The average is taken on raw values in [-1, 1] and only then mapped to a percent; for
            // example, values 0.5, -0.5 and 0 average to 0, which gives 50%.
            double avgVal = (v49 + v74 + v110) / 3.0;
            int    avgPct = (int)Math.Round((avgVal + 1.0) / 2.0 * 100.0);
            AvgPercent.Text = $"{avgPct}%";

            // Стрелка «среднего» — по средней производной трёх ритмов:
            double dAvg = (Derivative(birthDate, date, 49) +
                           Derivative(birthDate, date, 74) +
                           Derivative(birthDate, date, 110)) / 3.0;

            // Derivative returns a cosine, so the average is near zero around rhythm peaks and
            // troughs; below 0.02 in magnitude the trend shows as flat. The colour is then chosen
            // from the arrow text itself.
            AvgArrow.Text = Math.Abs(dAvg) < 0.02 ? "→" : (dAvg > 0 ? "▲" : "▼");
            AvgArrow.Foreground = AvgArrow.Text == "▲" ? Brushes.ForestGreen
                                : AvgArrow.Text == "▼" ? Brushes.IndianRed
                                                        : Brushes.Gray;

            // «Прожито дней»
            var ru = new CultureInfo("ru-RU");
            // Both dates are cut to midnight, so the count is whole days, and a date before birth
            // gives a negative count. ru-RU with N0 groups thousands, e.g. 12345 prints as "12
            // 345".
            double lived = (date.Date - birthDate.Date).TotalDays;
            LivedDaysBlock.Text = "Прожито дней: " + lived.ToString("N0", ru);

            // Текст пояснения — через Inlines (без XmlEscape/LiteralParser)
            SetAdviceText(avgPct, AvgArrow.Text, AvgArrow.Foreground);
        }

        // ====== Helpers: проценты/циклы/стрелки/критики ======

        private void SetRow(TextBlock percentBlock, TextBlock arrowBlock, TextBlock cycleBlock, TextBlock critDot,
                            DateTime birthDate, DateTime date, int period)
        {
            // The value is mapped from [-1, 1] to [0, 100] by (v+1)/2. For example, 10 days after
            // birth with period 49 gives sin(2π·10.5/49) ≈ 0.975, which rounds to 99%.
            double val = Value(birthDate, date, period);        // [-1..1]
            int pct = (int)Math.Round((val + 1.0) / 2.0 * 100.0);
            percentBlock.Text = pct + "%";

            // Стрелка — по производной
            double d = Derivative(birthDate, date, period);
            arrowBlock.Text = Math.Abs(d) < 0.02 ? "→" : (d > 0 ? "▲" : "▼");
            arrowBlock.Foreground =
                arrowBlock.Text == "▲" ? Brushes.ForestGreen :
                arrowBlock.Text == "▼" ? Brushes.IndianRed : Brushes.Gray;

            // День цикла
            int dayInCycle = (int)(((date - birthDate).TotalDays % period + period) % period) + 1;
            // The day number uses the full time difference, and adding the period after % keeps
            // dates before birth positive. For example, 3 days before birth with period 49 gives
            // -3 % 49 = -3, then +49 = 46, so "день 47/49"; day 49 after birth wraps to day 1.
            cycleBlock.Text = $"день {dayInCycle}/{period}";

            // Критический день: смена знака синуса между соседними днями
            critDot.IsVisible = IsCriticalByHalfPeriods(date, birthDate, period);
        }

        /// <summary>
        /// The 0.5 offset samples the middle of the day, so day 0 reads sin(π/period) rather than
        /// exactly zero.
        /// </summary>
        private static double Value(DateTime birthDate, DateTime date, int period)
        {
            // sin(2π*(dayDiff + 0.5)/period)
            double daysVal = (date.Date - birthDate.Date).TotalDays + 0.5;
            return Math.Sin(2.0 * Math.PI * daysVal / period);
        }

        private static double Derivative(DateTime birthDate, DateTime date, int period)
        {
            // производная sin(2πt/T): d/dt = (2π/T)*cos(...);
            // нам нужен лишь знак для стрелки
            double daysVal = (date.Date - birthDate.Date).TotalDays + 0.5;
            // Callers only use the sign and how close it is to zero, so the 2π/period factor of
            // the true derivative is left out; the 0.02 threshold is compared against the bare
            // cosine.
            return Math.Cos(2.0 * Math.PI * daysVal / period);
        }

        /// <summary>
        /// Unlike Value, this samples at whole day counts without the half-day offset. It marks a
        /// day when its sine and the next day's sine have opposite signs.
        /// </summary>
        private static bool IsCriticalByHalfPeriods(DateTime day, DateTime birth, int period)
        {
            // Смена знака синуса на границе половины цикла
            double t = (day.Date - birth.Date).TotalDays;
            double vToday = Math.Sin(2.0 * Math.PI * t / period);
            double vNext = Math.Sin(2.0 * Math.PI * (t + 1) / period);
            // For example, t = 0 gives sin 0 and is critical. For period 74, t = 37 gives sin(π),
            // a tiny float, which is also caught here.
            if (Math.Abs(vToday) < 1e-9) return true;      // точно ноль — считаем критом
            // For period 49, t = 48 makes the next value sin(2π), nearly zero, so the crossing is
            // left to the next day, which the previous rule marks.
            if (Math.Abs(vNext) < 1e-9) return false;      // vNext ~ 0 — не переход
            // For example, with period 49, t = 24 gives about 0.064 and t = 25 about -0.064, so
            // day 24 is marked.
            return (vToday * vNext) < 0;                   // смена знака
        }

        // ====== Кнопки/клавиши ======

        private void OnPrevDay(object sender, RoutedEventArgs e)
        {
            // Reuses the stored name and birth date; only the shown date moves.
            LoadDayInfo(_personName, _birthDate, _currentDate.AddDays(-1));
        }

        private void OnNextDay(object sender, RoutedEventArgs e)
        {
            LoadDayInfo(_personName, _birthDate, _currentDate.AddDays(1));
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The navigation handlers ignore their arguments, so null is passed. Marking the key
            // handled stops further routing of the event.
            switch (e.Key)
            {
                case Key.Left:
                    OnPrevDay(null, null);
                    e.Handled = true;
                    break;
                case Key.Right:
                    OnNextDay(null, null);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    Close();
                    e.Handled = true;
                    break;
            }
        }

        // ====== Текст пояснения через Inlines ======
        private void SetAdviceText(int avgPct, string arrow, IBrush arrowBrush)
        {
            // The Inlines are cleared and rebuilt so the arrow stays a separate Run that can carry
            // the trend colour.
            if (AdviceBlock == null) return;
            AdviceBlock?.Inlines?.Clear();

            // Обычный текст
            AdviceBlock?.Inlines?.Add(new Run
            {
                Text = $"В этот день средний уровень ментальных ритмов — {avgPct}%. Тенденция: "
            });

            // Стрелка с цветом (без XML-разбора и без литерала в XAML)
            AdviceBlock?.Inlines?.Add(new Run
            {
                Text = arrow,
                Foreground = arrowBrush,
                FontWeight = FontWeight.SemiBold
            });

            AdviceBlock?.Inlines?.Add(new Run
            {
                Text = ". Сопоставляйте умственную нагрузку с самочувствием."
            });
        }

/// <summary>
/// Repeats LoadDayInfo's formulas from the stored fields instead of reading the on-screen blocks,
/// so the export holds the same numbers for the loaded day.
/// </summary>
public string BuildExportText()
{
    // те же расчёты, что и в LoadDayInfo
    int Pct(double v) => (int)Math.Round((v + 1.0) / 2.0 * 100.0);

    double v49  = Value(_birthDate, _currentDate, 49);
    double v74  = Value(_birthDate, _currentDate, 74);
    double v110 = Value(_birthDate, _currentDate, 110);

    // Same wrap-around day-of-cycle formula as SetRow, so dates before birth also land in
    // 1..period.
    int day49  = (int)(((_currentDate - _birthDate).TotalDays % 49  + 49 ) % 49 ) + 1;
    int day74  = (int)(((_currentDate - _birthDate).TotalDays % 74  + 74 ) % 74 ) + 1;
    int day110 = (int)(((_currentDate - _birthDate).TotalDays % 110 + 110) % 110) + 1;

    int pct49  = Pct(v49);
    int pct74  = Pct(v74);
    int pct110 = Pct(v110);
    // Averages the raw values first and then applies Pct, matching the on-screen average.
    int avgPct = Pct((v49 + v74 + v110) / 3.0);

    // тенденция
    double dAvg = (Derivative(_birthDate, _currentDate, 49) +
                   Derivative(_birthDate, _currentDate, 74) +
                   Derivative(_birthDate, _currentDate, 110)) / 3.0;
    string arrow = Math.Abs(dAvg) < 0.02 ? "→" : (dAvg > 0 ? "▲" : "▼");

    // прожито дней с русским разделителем тысяч
    var ru = new System.Globalization.CultureInfo("ru-RU");
    string livedStr = (_currentDate.Date - _birthDate.Date).TotalDays.ToString("N0", ru);

    // короткие справки — как в виджете
    const string shortFaq =
        "2-й ментальный (цикл 49 дней) — увеличение уровня восприятия и осознания информации\n" +
        "3-й ментальный (цикл 74 дня) — рост осознанного восприятия; первые возможности направленного влияния\n" +
        "4-й ментальный (цикл 110 дней) — начало тонкого взаимодействия с природой и космосом";

    // The verbatim string keeps its line breaks as written. The rhythm labels here are the
    // prefixes WrapRhythmDotsHtml searches for, so renaming them drops the coloured markers.
    return
$@"Заголовок:
{_currentDate.ToString("dddd, dd MMMM yyyy", ru)} — {_personName}

Сводка:
В этот день средний уровень ментальных ритмов — {avgPct}%. Тенденция: {arrow}.

Показатели:
2-й ментальный: {pct49}%   {TrendArrow(49)}   день {day49}/49
3-й ментальный: {pct74}%   {TrendArrow(74)}   день {day74}/74
4-й ментальный: {pct110}%  {TrendArrow(110)}  день {day110}/110
Среднее по ритмам: {avgPct}%   {arrow}

Прожито дней:
{livedStr}

Примечание:
Ритмы носят ориентировочный характер; важнее тенденция.

Справка:
{shortFaq}
";
}

// Версия для экспорта (с HTML-пометками)
public string BuildExportHtml()
{
    // Берём готовый «чистый» текст
    var raw = BuildExportText();

    // 1) Стрелки ▲/▼/→ (U+25B2/25BC/2192) оборачиваем в цветные HTML-span
    var withColors = WrapArrowHtml(System.Net.WebUtility.HtmlEncode(raw));

    // 2) Перед названиями ментальных ритмов ставим цветные точки:
    //    2-й голубой, 3-й синий, 4-й фиолетовый
    withColors = WrapRhythmDotsHtml(withColors);

    // The text is HTML-encoded before the span tags are inserted, so the tags stay markup while
    // text such as the name is escaped. The pre block keeps the text's line breaks.
    return
$@"<!doctype html>
<html lang=""ru""><meta charset=""utf-8"">
<title>Ментальные ритмы — {System.Net.WebUtility.HtmlEncode(_personName)} — {_currentDate:yyyy-MM-dd}</title>
<style>
 body{{font-family:system-ui,-apple-system,Segoe UI,Roboto,Ubuntu,'Helvetica Neue',Arial,sans-serif;line-height:1.45;margin:24px;}}
 h1{{font-size:20px;margin:0 0 6px;}}
 h2{{font-size:16px;margin:16px 0 6px;}}
 .mono{{color:#555;font-style:italic; white-space:pre-wrap}}
 .tbl{{border-collapse:collapse;margin-top:6px}}
 .tbl th,.tbl td{{padding:6px 8px;border:1px solid #ddd}}
 .ok{{color:#228B22}}.down{{color:#CD5C5C}}.flat{{color:#777}}
 .note{{background:#F6F6FB;border:1px solid #B9B9D0;padding:8px;border-radius:8px;margin-top:10px}}
</style>
<h1>Ментальные ритмы — {_currentDate.ToString("dddd, dd MMMM yyyy", new System.Globalization.CultureInfo("ru-RU"))} — {System.Net.WebUtility.HtmlEncode(_personName)}</h1>
<p>Сводка по ментальным ритмам.</p>
<pre class=""mono"">{withColors}</pre>
</html>";
}

/// <summary>
/// Opens a fixed web page through the shell. Any exception is swallowed, so a failed launch does
/// nothing visible.
/// </summary>
private void OnOpenLink(object sender, RoutedEventArgs e)
{
    try
    {
        Process.Start(new ProcessStartInfo
        {
            FileName = "https://wakeupnow.info/reading/POkC/index.html",
            UseShellExecute = true
        });
    }
    catch
    {
    }
}

// Стрелка тенденции для одного ритма
private string TrendArrow(int period)
{
    // Same flat/up/down rule as SetRow, applied to one period for the export rows.
    var d = Derivative(_birthDate, _currentDate, period);
    return Math.Abs(d) < 0.02 ? "→" : (d > 0 ? "▲" : "▼");
}


// Unicode-стрелки в тексте окрашиваем через HTML
internal static string WrapArrowHtml(string text)
{
    // Each occurrence anywhere in the text is wrapped, including the summary and average lines.
    text = text.Replace("▲", "<span style=\"color:#228B22;\">▲</span>");
    text = text.Replace("▼", "<span style=\"color:#CD5C5C;\">▼</span>");
    text = text.Replace("→", "<span style=\"color:#777777;\">→</span>");
    return text;
}


// Цветной маркер перед названием ментального ритма
// (49→1E90FF, 74→0000FF, 110→8A2BE2).
internal static string WrapRhythmDotsHtml(string text)
{
    // Строки из BuildExportText() находим по префиксу названия.
    text = text.Replace("2-й ментальный",
                        "<span style=\"color:#1E90FF;\">●</span> 2-й ментальный");
    // Every occurrence is marked, so the lines of the reference block, which begin with the same
    // labels, also get markers.
    text = text.Replace("3-й ментальный",
                        "<span style=\"color:#0000FF;\">●</span> 3-й ментальный");
    text = text.Replace("4-й ментальный",
                        "<span style=\"color:#8A2BE2;\">●</span> 4-й ментальный");
    return text;
}
    }
}
