/*
 * Shows biorhythm details for one person on one date in an Avalonia window, and can export that
 * view as plain text or as an HTML page. LoadDayInfo is the single entry point: it computes four
 * sine rhythms from the whole days between birth and target date, caches them in fields, and fills
 * every named control. RecalcAverage, the day-step handlers and the arrow keys all reuse those
 * cached fields, so LoadDayInfo must run before any of them. The export builders read back
 * whatever text the controls currently hold, rather than recomputing anything.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using BioRhythmApp.Helpers;
using BioRhythmApp.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using System;
using System.Linq;
using System.Net;
using System.Text;
using Avalonia.Media;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace BioRhythmApp.Views;

public partial class DayInfoWindow : Window
{
    /// <summary>
    /// Fallback display name, also used by LoadDayInfo when the given name is null, empty or
    /// whitespace.
    /// </summary>
    private string _personName = "Выбранная персона";
    private DateTime _birthDate;
    private DateTime _targetDate;
    /// <summary>
    /// Rhythm values in the range -1..1 from the last LoadDayInfo, kept so RecalcAverage can rerun
    /// when the checkbox changes without recomputing the current day.
    /// </summary>
    private double _phys, _emo, _intel, _intu;

    /// <summary>
    /// Loads the XAML, which creates the named controls (TitleBlock, SummaryBox, PhysPercent and so
    /// on) that the methods below write to.
    /// </summary>
    public DayInfoWindow() => InitializeComponent();

    /// <summary>
    /// Stores the inputs and refreshes every control for the given date; the day-step handlers call
    /// it again with a shifted date and the same name and birth date.
    /// </summary>
    public void LoadDayInfo(string personName, DateTime birthDate, DateTime date)
    {
        _personName = string.IsNullOrWhiteSpace(personName) ? "Выбранная персона" : personName;
        _birthDate = birthDate;
        _targetDate = date;

        var (phys, emo, intel, intu) = Compute(date, birthDate);
        _phys = phys; _emo = emo; _intel = intel; _intu = intu;

        // Formats with the ru-RU culture to get Russian day and month names, then strips every
        // comma, including any commas in the person's name.
        TitleBlock.Text = $"{date.ToString("dddd, dd MMMM yyyy", new System.Globalization.CultureInfo("ru-RU"))} — {_personName}".Replace(",", "");

        var zodiacImg = this.FindControl<Image>("ZodiacImage");
        var zodiacLbl = this.FindControl<TextBlock>("ZodiacLabel");

        // Both zodiac controls are looked up by name and may be absent, so the zodiac sign is
        // resolved only if at least one of them exists.
        if (zodiacImg != null || zodiacLbl != null)
        {
            var (key, name) = GetZodiacKeyAndName(birthDate);

            if (zodiacLbl != null)
                zodiacLbl.Text = name;

            if (zodiacImg != null)
            {
                // Any failure to open or decode the asset, such as a missing file for the key, is
                // caught, and the image is cleared so a previous day's sign is not left showing.
                try
                {
                    // ожидается Assets/Zodiac/<key>.png (ключ из GetZodiacKeyAndName)
                    var uri = new Uri($"avares://BioRhythm/Assets/Zodiac/{key}.png");
                    using var stream = AssetLoader.Open(uri);
                    zodiacImg.Source = new Bitmap(stream);
                }
                catch
                {
                    // если знака нет — просто не показываем картинку
                    zodiacImg.Source = null;
                }
            }
        }

        SummaryBox.Text = BuildGeneralAdvice(phys, emo, intel, intu);

        PhysPercent.Text = Percent(phys);
        EmoPercent.Text = Percent(emo);
        IntelPercent.Text = Percent(intel);
        IntuPercent.Text = Percent(intu);

        // The arrow shows the slope at the same half-day offset as Compute; 23, 28, 33 and 38 are
        // the periods Compute uses for the physical, emotional, intellectual and intuitive
        // rhythms.
        SetArrow(PhysArrow, Derivative(date, birthDate, 23));
        SetArrow(EmoArrow, Derivative(date, birthDate, 28));
        SetArrow(IntelArrow, Derivative(date, birthDate, 33));
        SetArrow(IntuArrow, Derivative(date, birthDate, 38));

        PhysCrit.IsVisible = IsCriticalByHalfPeriods(date, birthDate, 23);
        EmoCrit.IsVisible = IsCriticalByHalfPeriods(date, birthDate, 28);
        IntelCrit.IsVisible = IsCriticalByHalfPeriods(date, birthDate, 33);
        IntuCrit.IsVisible = IsCriticalByHalfPeriods(date, birthDate, 38);

        PhysCycle.Text = $"день {DayOfCycle(date, birthDate, 23)}/23";
        EmoCycle.Text = $"день {DayOfCycle(date, birthDate, 28)}/28";
        IntelCycle.Text = $"день {DayOfCycle(date, birthDate, 33)}/33";
        IntuCycle.Text = $"день {DayOfCycle(date, birthDate, 38)}/38";

        StatesBox.Text =
            $"Физическое: {(phys >= 0 ? "положительное" : "отрицательное")}\n" +
            $"Эмоциональное: {(emo >= 0 ? "положительное" : "отрицательное")}\n" +
            $"Интеллектуальное: {(intel >= 0 ? "положительное" : "отрицательное")}\n" +
            $"Интуитивное: {(intu >= 0 ? "положительное" : "отрицательное")}";

        PeaksBox.Text = BuildPeaksAdvice(_targetDate, _birthDate, _phys, _emo, _intel, _intu);

        // TotalDays is a double and is negative when the date is before birth; N0 prints it with
        // no decimals and with the current culture's digit grouping.
        var lived = (date.Date - birthDate.Date).TotalDays;
        LivedDaysBlock.Text = $"Прожито дней: {lived:N0}";

        // The checkbox is reset from the saved setting on every load, so a toggle made on one day
        // does not carry over to the next day shown.
        UseThreeRhythmsCheck.IsChecked = AppSettings.UseTripleAverageInDayInfo;
        RecalcAverage();
    }

    private void OnRecalcAverage(object? sender, RoutedEventArgs e) => RecalcAverage();

    /// <summary>
    /// Averages the cached rhythms, using three of them when the checkbox is ticked and all four
    /// otherwise, then compares that average with the same average for the next day to choose a
    /// trend arrow. Differences under 1e-6 count as flat.
    /// </summary>
    private void RecalcAverage()
    {
        bool useThree = UseThreeRhythmsCheck.IsChecked == true;

        double avg = useThree
            ? (_phys + _emo + _intel) / 3.0
            : (_phys + _emo + _intel + _intu) / 4.0;

        OverallPercent.Text = Percent(avg);

        var (nextPhys, nextEmo, nextIntel, nextIntu) = Compute(_targetDate.AddDays(1), _birthDate);

        double nextAvg = useThree
            ? (nextPhys + nextEmo + nextIntel) / 3.0
            : (nextPhys + nextEmo + nextIntel + nextIntu) / 4.0;

        if (Math.Abs(nextAvg - avg) < 1e-6)
        {
            OverallArrow.Text = "→";
            OverallArrow.Foreground = Brushes.Gray;
        }
        else if (nextAvg > avg)
        {
            OverallArrow.Text = "▲";
            OverallArrow.Foreground = Brushes.ForestGreen;
        }
        else
        {
            OverallArrow.Text = "▼";
            OverallArrow.Foreground = Brushes.IndianRed;
        }
    }

    /// <summary>
    /// Samples each rhythm at midday by adding 0.5 to the whole-day count. Example: on the birth
    /// date t = 0.5, so phys = sin(π/23) ≈ 0.136, which Percent shows as 57%.
    /// </summary>
    private static (double phys, double emo, double intel, double intu) Compute(DateTime date, DateTime birth)
    {
        double t = (date.Date - birth.Date).TotalDays + 0.5; // со сдвигом на 0.5
        double phys = Math.Sin(2 * Math.PI * t / 23);
        double emo = Math.Sin(2 * Math.PI * t / 28);
        double intel = Math.Sin(2 * Math.PI * t / 33);
        double intu = Math.Sin(2 * Math.PI * t / 38);
        return (phys, emo, intel, intu);
    }

    /// <summary>
    /// Returns the cosine at the same t as Compute; its sign matches the sine's slope, though it is
    /// not scaled by 2π/period, so SetArrow's 0.02 threshold applies to the raw cosine.
    /// </summary>
    private static double Derivative(DateTime date, DateTime birth, int period)
    {
        double t = (date.Date - birth.Date).TotalDays + 0.5; // со сдвигом на 0.5
        return Math.Cos(2 * Math.PI * t / period);
    }

    /// <summary>
    /// Marks a day as critical when the rhythm crosses zero between this day and the next. It
    /// samples at whole days with no 0.5 offset, unlike Compute.
    /// </summary>
    private static bool IsCriticalByHalfPeriods(DateTime day, DateTime birth, int period)
    {
        double t = (day.Date - birth.Date).TotalDays;
        double vToday = Math.Sin(2 * Math.PI * t / period);
        double vNext = Math.Sin(2 * Math.PI * (t + 1) / period);

        // An exact zero today counts as critical, and an exact zero tomorrow does not, so a
        // crossing that lands on a whole day is flagged once. Example: the birth date (t = 0) is
        // always critical; for period 23, sin at t = 11 is positive and at t = 12 is negative, so
        // day 11 is flagged.
        if (Math.Abs(vToday) < 1e-9) return true;
        if (Math.Abs(vNext) < 1e-9) return false;
        return vToday * vNext < 0;
    }

    /// <summary>
    /// Maps -1..1 linearly onto 0..100, so 0.5 gives 75%. Math.Round defaults to rounding halves to
    /// even, so 62.5 gives 62.
    /// </summary>
    private static string Percent(double v)
    {
        // p = (x+1)/2*100%; округление до целых
        double p = (v + 1.0) / 2.0 * 100.0;
        return $"{Math.Round(p)}%";
    }

    /// <summary>
    /// Uses a double modulo with +period and a second modulo to keep the result in 1..period even
    /// for dates before birth. Example for period 23: 0 days gives 1, 23 days gives 1, and -1 day
    /// gives (-1 + 23) % 23 + 1 = 23.
    /// </summary>
    private static int DayOfCycle(DateTime date, DateTime birth, int period)
    {
        return (int)((((date.Date - birth.Date).TotalDays) % period + period) % period) + 1;
    }

    // Иконка тренда
    private static void SetArrow(TextBlock target, double derivative)
    {
        // Near a peak or trough the cosine is close to zero, so |cos| < 0.02 shows a flat arrow
        // instead of a misleading up or down.
        if (Math.Abs(derivative) < 0.02)
        {
            target.Text = "→";
            target.Foreground = Brushes.Gray;
        }
        else if (derivative > 0)
        {
            target.Text = "▲";
            target.Foreground = Brushes.ForestGreen;
        }
        else
        {
            target.Text = "▼";
            target.Foreground = Brushes.IndianRed;
        }
    }

    // ------------------- Краткий обзор / рекомендации ------------------------
    private static string BuildGeneralAdvice(double phys, double emo, double intel, double intu)
    {
        double avg = (phys + emo + intel + intu) / 4.0;
        bool intelPositive = intel > 0.6;
        bool anyNegLower = (phys < -0.3 || emo < -0.3 || intu < -0.3);

        var sb = new StringBuilder();
        // The opening sentence is chosen in priority order: a strong intellect (above 0.6)
        // combined with any other rhythm below -0.3 wins over the average-based bands, and
        // averages between -0.2 and 0.2 inclusive are neutral.
        if (intelPositive && anyNegLower)
            sb.Append("Сегодня благоприятный день для анализа, но запуск новых проектов лучше отложить. ");
        else if (avg > 0.2)
            sb.Append("День в целом конструктивный. ");
        else if (avg < -0.2)
            sb.Append("День требует аккуратности. ");
        else
            sb.Append("Нейтральный день. ");

        // These sentences are added independently of the opening one, so several can appear; the
        // Trim at the end removes the trailing space each sentence leaves.
        if (intelPositive) sb.Append("Подойдут логические задачи. ");
        if (phys < -0.3) sb.Append("Физические нагрузки уменьшите. ");
        if (emo < -0.3) sb.Append("Ищите спокойное окружение. ");
        if (intu < -0.3) sb.Append("Полагайтесь на факты. ");

        return sb.ToString().Trim();
    }

    /// <summary>
    /// Builds the multi-line recommendations in four parts: one headline chosen by the first
    /// matching condition, sentences for peaks or troughs only, an emotional-peak caution, and a
    /// list of critical crossings.
    /// </summary>
    private static string BuildPeaksAdvice(DateTime date, DateTime birth, double phys, double emo, double intel, double intu)
    {
        var sb = new StringBuilder();

        // Critical flags are recomputed here with the same method and periods that LoadDayInfo
        // uses for the visibility markers, so the text and the markers agree.
        bool critPhys = IsCriticalByHalfPeriods(date, birth, 23);
        bool critEmo = IsCriticalByHalfPeriods(date, birth, 28);
        bool critIntel = IsCriticalByHalfPeriods(date, birth, 33);
        bool critIntu = IsCriticalByHalfPeriods(date, birth, 38);

        // Мини-сводка
        if (intel > 0.6 && intu > 0.6)
            sb.AppendLine("Сильная интеллектуальная и интуитивная активность — удачный день для переговоров, подписания документов, стратегических решений и обучения.");
        else if (intel > 0.6 && emo > 0.6)
            sb.AppendLine("Ясная голова и эмоциональный подъём — хорошо заходят презентации, общение и сложные задачи.");
        else if (phys > 0.6 && emo > 0.6)
            sb.AppendLine("Много сил и хороший настрой — отлично для активных дел, поездок, спорта и командной работы.");
        else if (intel > 0.6)
            sb.AppendLine("Интеллектуальный подъём — беритесь за анализ, расчёты, проектирование и работу с документами.");
        else if (intu > 0.6)
            sb.AppendLine("Интуиция на высоте — полезны тонкие переговоры, поиск нестандартных ходов, стратегическое планирование.");
        else if (emo > 0.6)
            sb.AppendLine("Эмоциональный подъём — вдохновение, творчество и коммуникации в приоритете.");
        else if (phys > 0.6)
            sb.AppendLine("Физический подъём — время для дел «в движение»: уборка, поездки, тренировки, дела по дому и участку.");
        else
            sb.AppendLine("Ярко выраженных преимуществ нет — планируйте спокойно и без перегрузок.");

        sb.AppendLine();

        // Плюсы ТОЛЬКО на максимуме (≥0.9); минусы — только на минимуме (≤ -0.9)
        void AppendPeakOrTrough(string title, double v, string up, string down)
        {
            // Values strictly between -0.9 and 0.9 add no line, so on most days this section is
            // empty.
            if (v >= 0.9) sb.AppendLine($"{title} максимум — {up}");
            else if (v <= -0.9) sb.AppendLine($"{title} минимум — {down}");
        }

        AppendPeakOrTrough("Физический", phys,
            "двигайтесь больше: тренировки, прогулки, дела «на ногах». " +
            "Хороши силовые нагрузки и упражнения на выносливость, но без фанатизма. " +
            "Добавьте разминку в начале и спокойные упражнения в конце; пейте воду; не гонитесь за рекордами — закрепляйте форму.",
            "бережный режим. Снизьте нагрузки, избегайте подъёма тяжестей, экстремального спорта и авралов. " +
            "Дайте телу восстановиться: сон, вода, спокойные прогулки, лёгкая растяжка.");

        AppendPeakOrTrough("Эмоциональный", emo,
            "вдохновение, чувство завершённости, желание творить и любить. Идеально для встреч, творчества, публичных выступлений.",
            "повышенная чувствительность — бережнее к себе и к словам, делайте паузы в спорных темах.");

        AppendPeakOrTrough("Интеллектуальный", intel,
            "сложные задачи, обучение, структурирование идей, проектирование и расчёты.",
            "не спешите с выводами — полезна двойная проверка цифр и логики.");

        AppendPeakOrTrough("Интуитивный", intu,
            "тонкие переговоры, стратегические решения, «видение картины целиком».",
            "опирайтесь на факты и ясные критерии, не принимайте решений «с бухты-барахты».");

        // Уведомление о сильном эмоциональном подъёме
        if (emo >= 0.9)
        {
            sb.AppendLine();
            sb.AppendLine("⚠️ Однако сильные эмоции могут сделать реакции более вспыльчивыми и снизить сдержанность. Сохраняйте осознанность и делайте паузы, прежде чем реагировать или принимать решения.");
        }

        // Критические дни
        sb.AppendLine();
        // The blank line above is always added, so when no rhythm is critical TrimEnd removes it
        // along with the other trailing line breaks.
        if (critPhys || critEmo || critIntel || critIntu)
        {
            sb.AppendLine("⚠️ Критические переходы:");
            if (critPhys)
                sb.AppendLine("— Физический: координация и сила скачут — избегайте перегрузок, будьте внимательны за рулём и с техникой.");
            if (critEmo)
                sb.AppendLine("— Эмоциональный: возможны резкие перепады настроения — чаще делайте паузы и не обостряйте споры.");
            if (critIntel)
                sb.AppendLine("— Интеллектуальный: идеи могут быть импульсивными или «сырыми» — проверяйте расчёты, уточняйте детали и рассмотрите альтернативные варианты.");
            if (critIntu)
                sb.AppendLine("— Интуитивный: сомнения и иррациональные страхи — держитесь фактов и конкретных критериев успеха.");
        }

        return sb.ToString().TrimEnd();
    }


    // Текст для экспорта (в формате txt/md)
    public string BuildExportText()
    {
        var sb = new StringBuilder();
        sb.AppendLine(TitleBlock.Text);
        sb.AppendLine();
        sb.AppendLine("Краткий обзор:");
        sb.AppendLine(SummaryBox.Text);
        sb.AppendLine();
        sb.AppendLine("Показатели:");
        sb.AppendLine($"Физический:       {PhysPercent.Text}, {PhysCycle.Text}");
        sb.AppendLine($"Эмоциональный:    {EmoPercent.Text}, {EmoCycle.Text}");
        sb.AppendLine($"Интеллектуальный: {IntelPercent.Text}, {IntelCycle.Text}");
        sb.AppendLine($"Интуитивный:      {IntuPercent.Text}, {IntuCycle.Text}");
        sb.AppendLine($"Среднее по ритмам: {OverallPercent.Text}");
        sb.AppendLine($"{LivedDaysBlock.Text}");
        sb.AppendLine();
        sb.AppendLine("Состояния:");
        sb.AppendLine(StatesBox.Text);
        sb.AppendLine();
        sb.AppendLine("Рекомендации:");
        sb.AppendLine(PeaksBox.Text);
        return sb.ToString();
    }

    public string BuildExportHtml()
    {
        // Encodes null as an empty string, so a control with no text does not throw.
        static string E(string s) => WebUtility.HtmlEncode(s ?? string.Empty);
        static string ColorArrows(string s) =>
         s.Replace("▲", "<span style=\"color:#228B22;\">▲</span>")
          .Replace("▼", "<span style=\"color:#CD5C5C;\">▼</span>")
          .Replace("→", "<span style=\"color:#777777;\">→</span>");

        // The whole text is HTML-encoded before the colored spans are inserted; in the other order
        // the span markup itself would be escaped. The labels matched are the ones used in the
        // states section, so only those four lines get colored dots.
        var markedText = E(BuildExportText())
        .Replace("Физическое:", "<span style=\"color:#FF0000;\">●</span> Физическое:")
        .Replace("Эмоциональное:", "<span style=\"color:#228B22;\">●</span> Эмоциональное:")
        .Replace("Интеллектуальное:", "<span style=\"color:#0000FF;\">●</span> Интеллектуальное:")
        .Replace("Интуитивное:", "<span style=\"color:#C71585;\">●</span> Интуитивное:");

        var text = ColorArrows(markedText);
        // Because this is an interpolated verbatim string, the CSS braces are doubled and the
        // quotes are written as pairs; only the encoded title and the prepared body text are
        // inserted.
        return
$@"<!DOCTYPE html>
<html lang=""ru""><head><meta charset=""UTF-8"">
<title>{E(TitleBlock.Text)}</title>
<style>
 body{{font-family:system-ui,-apple-system,Segoe UI,Roboto,Ubuntu,'Helvetica Neue',Arial,sans-serif;line-height:1.5;margin:24px;}}
 h2{{margin:0 0 10px;font-size:20px}}
 pre{{white-space:pre-wrap}}
 .note{{background:#F6F6FB;border:1px solid #B9B9D0;padding:8px;border-radius:8px;margin-top:10px}}
</style>
</head><body>
<h2>{E(TitleBlock.Text)}</h2>
<pre>{text}</pre>
</body></html>";
    }

    /// <summary>
    /// Steps one day back and keeps the stored name and birth date, which requires an earlier
    /// LoadDayInfo.
    /// </summary>
    private void OnPrevDay(object? sender, RoutedEventArgs e)
        => LoadDayInfo(_personName, _birthDate, _targetDate.AddDays(-1));

    private void OnNextDay(object? sender, RoutedEventArgs e)
        => LoadDayInfo(_personName, _birthDate, _targetDate.AddDays(1));

    /// <summary>
    /// The base handler runs first; the day-step handlers ignore their arguments, which is why null
    /// is passed as the event args.
    /// </summary>
    protected override void OnKeyDown(Avalonia.Input.KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key == Avalonia.Input.Key.Left) OnPrevDay(this, null!);
        if (e.Key == Avalonia.Input.Key.Right) OnNextDay(this, null!);
    }

    /// <summary>
    /// Checks the date ranges from Aries to Aquarius in order and returns the sign glyph with its
    /// Russian name; any date not matched falls through to Pisces, which covers 19 February to 20
    /// March. Example: 19 January gives Capricorn and 20 January gives Aquarius.
    /// </summary>
    private static string GetZodiacShort(DateTime birth)
    {
        int m = birth.Month, d = birth.Day;
        return (m == 3 && d >= 21) || (m == 4 && d <= 19) ? "♈ Овен" :
               (m == 4 && d >= 20) || (m == 5 && d <= 20) ? "♉ Телец" :
               (m == 5 && d >= 21) || (m == 6 && d <= 20) ? "♊ Близнецы" :
               (m == 6 && d >= 21) || (m == 7 && d <= 22) ? "♋ Рак" :
               (m == 7 && d >= 23) || (m == 8 && d <= 22) ? "♌ Лев" :
               (m == 8 && d >= 23) || (m == 9 && d <= 22) ? "♍ Дева" :
               (m == 9 && d >= 23) || (m == 10 && d <= 22) ? "♎ Весы" :
               (m == 10 && d >= 23) || (m == 11 && d <= 21) ? "♏ Скорпион" :
               (m == 11 && d >= 22) || (m == 12 && d <= 21) ? "♐ Стрелец" :
               (m == 12 && d >= 22) || (m == 1 && d <= 19) ? "♑ Козерог" :
               (m == 1 && d >= 20) || (m == 2 && d <= 18) ? "♒ Водолей" :
               "♓ Рыбы"; // (2,19)-(3,20)
    }

    // Возвращает короткий ключ файла и локализованное имя
    private static (string key, string name) GetZodiacKeyAndName(DateTime birth)
    {
        // Uses the same boundaries as GetZodiacShort; the English key builds the asset file name
        // and the Russian name goes to the label.
        int m = birth.Month, d = birth.Day;
        return (m == 3 && d >= 21) || (m == 4 && d <= 19) ? ("aries", "Овен") :
               (m == 4 && d >= 20) || (m == 5 && d <= 20) ? ("taurus", "Телец") :
               (m == 5 && d >= 21) || (m == 6 && d <= 20) ? ("gemini", "Близнецы") :
               (m == 6 && d >= 21) || (m == 7 && d <= 22) ? ("cancer", "Рак") :
               (m == 7 && d >= 23) || (m == 8 && d <= 22) ? ("leo", "Лев") :
               (m == 8 && d >= 23) || (m == 9 && d <= 22) ? ("virgo", "Дева") :
               (m == 9 && d >= 23) || (m == 10 && d <= 22) ? ("libra", "Весы") :
               (m == 10 && d >= 23) || (m == 11 && d <= 21) ? ("scorpio", "Скорпион") :
               (m == 11 && d >= 22) || (m == 12 && d <= 21) ? ("sagittarius", "Стрелец") :
               (m == 12 && d >= 22) || (m == 1 && d <= 19) ? ("capricorn", "Козерог") :
               (m == 1 && d >= 20) || (m == 2 && d <= 18) ? ("aquarius", "Водолей") :
                                                             ("pisces", "Рыбы");
    }
    /// <summary>
    /// Handler that closes this window.
    /// </summary>
    private void OnClose(object? sender, RoutedEventArgs e) => Close();
}
