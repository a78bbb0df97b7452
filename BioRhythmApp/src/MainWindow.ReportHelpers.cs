/*
 * Static helpers for the biorhythm and pair compatibility reports, used from the rest of the
 * window class. The four cycles are modelled as sines with periods of 23, 28, 33 and 38 days,
 * counted in whole days from the birth date. A cosine gives each cycle's direction, and
 * half-period crossings or a sign change of a pair's average mark critical days. Text helpers turn
 * values into 0..100 percents, arrows and advice lines, parse such lines back, and HTML-encode
 * them, while the QuestPDF helpers lay out coloured arrows, dots and table rows. No state is
 * shared apart from constant colour strings.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Media;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using Color = Avalonia.Media.Color;

namespace BioRhythmApp
{
    public partial class MainWindow : Window
    {
        // Извлекает текст секции из enriched-строки
        private static string ExtractSection(string text, string header, string? nextHeader)
        {
            // Null or empty text gives an empty result, as does a header that is not found; the
            // header match is ordinal and ignores case.
            if (string.IsNullOrEmpty(text)) return string.Empty;
            var start = text.IndexOf(header, StringComparison.OrdinalIgnoreCase);
            if (start < 0) return string.Empty;
            start += header.Length;
            int end = -1;
            // When nextHeader is null or does not occur after the header, the section runs to the
            // end of the text; e.g. "A:\nx\nB:\ny" with headers "A:" and "B:" yields "x".
            if (nextHeader != null)
                end = text.IndexOf(nextHeader, start, StringComparison.OrdinalIgnoreCase);
            string seg = end >= 0 ? text.Substring(start, end - start) : text.Substring(start);
            // Line endings become "\n" before trimming, so only leading and trailing CR, LF and
            // spaces go, and blank lines inside the section stay.
            return seg.ReplaceLineEndings("\n").Trim('\r', '\n', ' ');
        }

        // Расчёт четырёх циклов на заданную дату
        private static (double phys, double emo, double intu, double spir) Compute(DateTime date, DateTime birth)
        {
            // Subtracting the .Date parts ignores the time of day; a date before birth gives
            // negative days, but every value still stays within [-1, 1].
            var days = (date.Date - birth.Date).TotalDays;
            // Example: day 6 gives sin(2π·6/23) ≈ 0.997, and day 23 completes a period and is back
            // near 0.
            double phys = Math.Sin(2 * Math.PI * days / 23.0);
            double emo = Math.Sin(2 * Math.PI * days / 28.0);
            double intu = Math.Sin(2 * Math.PI * days / 33.0);
            double spir = Math.Sin(2 * Math.PI * days / 38.0);
            return (phys, emo, intu, spir);
        }

        private static double Derivative(DateTime date, DateTime birth, int period)
        {
            // Only the cosine is returned, without the 2π/P factor, so its sign and not its size
            // carries the meaning.
            var days = (date.Date - birth.Date).TotalDays;
            // знак производной sin(2π t / P) совпадает со знаком cos(2π t / P)
            return Math.Cos(2 * Math.PI * days / period);
        }
        
        private static bool IsCriticalByHalfPeriods(DateTime day, DateTime birth, int period)
        {
            var daysToday = (day.Date - birth.Date).TotalDays;     // дней от даты рождения
            var daysTomorrow = daysToday + 1.0;              // то же для следующего дня

            double halfPeriod = period / 2.0;

            // The counts are the half-periods reached, rounded up, and tomorrow's count is higher
            // only when some multiple of P/2 falls in [today, tomorrow). With P=23 (half 11.5),
            // day 11 gives 1 and then 2, so it is critical. With P=28, day 13 gives 1 and 1 (not
            // critical), and day 14 gives 1 and 2 (critical). Day 0 is always critical.
            long halvesToday = (long)Math.Ceiling(daysToday / halfPeriod);
            long halvesTomorrow = (long)Math.Ceiling(daysTomorrow / halfPeriod);

            return halvesTomorrow > halvesToday;
        }

        // ----- HTML-ХЕЛПЕРЫ -----
        internal static string HtmlEnc(string s)
        {
            // WebUtility.HtmlEncode escapes characters such as <, >, & and quotes so that report
            // text cannot form markup.
            return WebUtility.HtmlEncode(s);
        }

        // "\n" → "<p>…</p>"
        internal static string HtmlParagraphs(string s)
        {
            // CRLF is replaced before lone CR, so a Windows line break becomes one "\n" and not
            // two. Each blank or whitespace-only line becomes <br/> and every other line an
            // encoded paragraph, so "a\n\nb" gives "<p>a</p><br/><p>b</p>".
            var lines = s.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
            var sb = new System.Text.StringBuilder();
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                    sb.Append("<br/>");
                else
                    sb.Append("<p>").Append(HtmlEnc(line)).Append("</p>");
            }
            return sb.ToString();
        }
        
        // ----- ОБЩИЕ ХЕЛПЕРЫ ДЛЯ ШКАЛ СОВМЕСТИМОСТИ -----
        internal static double CycleValue(DateTime anchor, DateTime birth, int period)
        {
            // Same sine as Compute, but for any single period passed in.
            double t = (anchor.Date - birth.Date).TotalDays;
            return Math.Sin(2 * Math.PI * t / period);
        }

        internal static double CycleSlope(DateTime anchor, DateTime birth, int period)
        {
            // производная sin(2πt/P) = (2π/P) * cos(2πt/P)
            double t = (anchor.Date - birth.Date).TotalDays;
            // The unscaled cosine lies in [-1, 1], and TrendArrow's 0.02 dead zone is compared
            // against this value.
            return  Math.Cos(2 * Math.PI * t / period);
        }

        internal static string TrendArrow(double v)
        {
            // Values with |v| < 0.02 count as a plateau; e.g. 0.015 gives "→" and -0.3 gives "▼".
            const double eps = 0.02; // зона "примерно одинаково"
            if (Math.Abs(v) < eps) return "→"; // плато
            return v > 0 ? "▲" : "▼";          // вверх/вниз
        }

        /// <summary>
        /// Maps [-1, 1] onto 0..100: -1 gives 0, 0 gives 50 and 0.74 gives 87; inputs outside that
        /// range are not clamped. In SignWord, exactly 0 counts as positive.
        /// </summary>
        internal static int ToPercent(double v) => (int)Math.Round((v + 1.0) / 2.0 * 100.0); // 0..100
        internal static string SignWord(double v) => v >= 0 ? "положительное" : "отрицательное";

        /// <summary>
        /// A falling arrow with level ≥ 0.85 or ≥ 0.6 gets a fixed sentence, and a lower level gets
        /// tDown. A rising arrow with level ≤ 0.4 gets a fixed sentence, otherwise tUp. Any other
        /// arrow, "→" or empty included, gets tFlat; e.g. "▼" with level 0.7 gives the moderate
        /// sentence.
        /// </summary>
        internal static string CompatibilityAdvice(string title, string tUp, string tDown, string tFlat, string arrow, double level)
        {
            if (arrow == "▼")
            {
                if (level >= 0.85)
                    return $"{title}: уровень пары высокий — планируйте совместную активность в поддерживающем режиме, без перегрузок.";
                if (level >= 0.6)
                    return $"{title}: умеренно — сохраняйте темп вдвоём, избегая резких нагрузок и соревновательности.";
                return $"{title}: {tDown}";
            }
            if (arrow == "▲")
            {
                if (level <= 0.4)
                    return $"{title}: подъём — начинайте с лёгких совместных задач и плавно наращивайте активность.";
                return $"{title}: {tUp}";
            }
            return $"{title}: {tFlat}";
        }

        // ===== ПЕРИОДИЧНОСТЬ (2 участника) =====

        // Критический день пары: среднее значение цикла пары переходит через ноль в течение суток
        private static bool IsPairCritical(DateTime day, int period, DateTime aDob, DateTime bDob)
        {
            // Three samples are taken: the day, 12 hours later and the next day. Because
            // PairAverage truncates to .Date, y2 equals y1 unless the day's time is noon or later,
            // and y2 only takes part in the all-near-zero check.
            const double eps = 0.001;
            // The check order matters: all three near zero gives false, then y1 near zero gives
            // true, then y3 near zero gives false, and only then a sign change decides; e.g.
            // y1=0.2 and y3=-0.1 gives true.
            double y1 = PairAverage(day, period, aDob, bDob);
            double y2 = PairAverage(day.AddHours(12), period, aDob, bDob);
            double y3 = PairAverage(day.AddDays(1), period, aDob, bDob);

            // если все три почти ноль — критичным не считаем
            if (Math.Abs(y1) < eps && Math.Abs(y2) < eps && Math.Abs(y3) < eps) return false;

            // даже если y1 ≈ 0 — считаем критичным
            if (Math.Abs(y1) < eps) return true;

            // если y3 почти ноль — синхронизации нет (y1 ≠ 0)
            if (Math.Abs(y3) < eps) return false;

            // классическая проверка смены знака между днём периода и +1 днём
            return y1 * y3 < 0;
        }

        
        /// <summary>
        /// Mean of both partners' sines for one period. Equal birth dates give the single person's
        /// value, and phases half a period apart cancel to 0.
        /// </summary>
        internal static double PairAverage(DateTime d, int period, DateTime a, DateTime b)
            => (Math.Sin(2*Math.PI*(d.Date - a.Date).TotalDays/period) + Math.Sin(2*Math.PI*(d.Date - b.Date).TotalDays/period)) / 2.0;
        


        // ===== КОМПАТИБИЛИТИ: HTML/PDF ХЕЛПЕРЫ =====

        internal static string CompatHtmlEncode(string s)
        {
            // Same encoding as HtmlEnc.
            return WebUtility.HtmlEncode(s);
        }

        // "\n" → "<p>…</p>"
        internal static string CompatHtmlParagraphs(string s)
        {
            // Same line rules as HtmlParagraphs, using CompatHtmlEncode for each non-blank line.
            var lines = s.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
            var sb = new System.Text.StringBuilder();
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                    sb.Append("<br/>");
                else
                    sb.Append("<p>").Append(CompatHtmlEncode(line)).Append("</p>");
            }
            return sb.ToString();
        }

        // значение по факту пары в дату
        internal static double CompatCycleValue(DateTime anchor, DateTime birth, int period)
        {
            // Same formula as CycleValue: the sine of whole days since birth over the period.
            double t = (anchor.Date - birth.Date).TotalDays;
            return Math.Sin(2 * Math.PI * t / period);
        }

        // производная по факту пары
        internal static double CompatCycleSlope(DateTime anchor, DateTime birth, int period)
        {
            // As in CycleSlope, the cosine is returned without the 2π/P factor.
            double t = (anchor.Date - birth.Date).TotalDays;
            // d/dt sin(2πt/P) = (2π/P) cos(2πt/P)
            return Math.Cos(2 * Math.PI * t / period);
        }

        internal static string CompatTrendArrow(double v)
        {
            // The same ±0.02 plateau zone as TrendArrow.
            const double eps = 0.02;
            if (Math.Abs(v) < eps) return "→";
            return v > 0 ? "▲" : "▼";
        }

        /// <summary>
        /// Same mapping as ToPercent: 0 gives 50, 1 gives 100.
        /// </summary>
        internal static int CompatToPercent(double v) => (int)Math.Round((v + 1.0) / 2.0 * 100.0); // 0…100
        
        internal static void SetTabButtonState(Button? button, bool isActive)
        {
            // A null button is ignored. Active tabs get a light blue background and inactive ones
            // grey, while the text is always black.
            if (button == null) return;
            button.Background = new SolidColorBrush(Color.Parse(isActive ? "#DDE8FF" : "#F0F0F0"));
            button.Foreground  = Brushes.Black;
        }
        
        // Возвращает стрелку из строки или null
        internal static string? FindArrow(string s)
        {
            // Arrows are checked by priority and not by position, so text holding "→" before "▲"
            // returns "▲".
            if (s.Contains('▲')) return "▲";
            if (s.Contains('▼')) return "▼";
            if (s.Contains('→')) return "→";
            return null;
        }

        // Цвет для стрелочки
        internal static string ArrowColor(string arrow) => arrow switch
        {
            "▲" => "#228B22",
            "▼" => "#CD5C5C",
            _   => "#777777"
        };

        // Рисует обычный текст; если встречает стрелку — красит её цветом
        internal static void TextWithColoredArrow(IContainer container, string text)
        {
            // Text without any of the three arrows is drawn as one plain text element.
            var arrow = FindArrow(text);
            if (arrow is null)
            {
                container.Text(text);
                return;
            }

            // FindArrow has already confirmed the arrow is present, so i is never negative, and
            // each arrow is a single character.
            int i = text.IndexOf(arrow, StringComparison.Ordinal);
            var before = text[..i];
            var after  = text[(i + arrow.Length)..];

            // Three spans in one text block; only the arrow span gets a colour, and the text
            // around it keeps the default style.
            container.Text(t =>
            {
                t.Span(before);
                t.Span(arrow).FontColor(ArrowColor(arrow));
                t.Span(after);
            });
        }

        // Разбор строки вида: "Имя: NNN% arrow описание"
        internal static bool TryParseCycleLine(string line, out string name, out string pct, out string arrow, out string day)
        {
            // Every output is reset first, so each false return leaves them empty.
            name = pct = arrow = day = string.Empty;
            var t = line.Trim();
            if (t.Length == 0) return false;

            int colon = t.IndexOf(':');
            // A missing colon, or one at index 0 with no name before it, rejects the line.
            if (colon <= 0) return false;

            name = t[..colon].Trim();
            var rest = t[(colon + 1)..].Trim();

            int pctIdx = rest.IndexOf('%');
            // "%" needs at least one character before it, and pct keeps the sign. E.g.
            // "Физический: 87% ▲ день 5" gives "Физический", "87%", "▲" and "день 5".
            if (pctIdx <= 0) return false;
            pct = rest[..(pctIdx + 1)].Trim();

            rest = rest[(pctIdx + 1)..].Trim();
            // A line ending right after "%" still succeeds, with arrow and day left empty.
            if (rest.Length == 0) return true; // нет стрелки/дня — всё равно ок

            // стрелка = первый после "NNN%" символ (▲ ▼ →)
            arrow = rest[0].ToString();
            rest = rest.Length > 1 ? rest[1..].Trim() : "";

            // день — берём подстроку начиная с первого вхождения "день"
            int dayIdx = rest.IndexOf("день", StringComparison.OrdinalIgnoreCase);
            // When "день" does not occur, day stays empty.
            if (dayIdx >= 0)
                day = rest[dayIdx..].Trim();

            return true;
        }
        
        // Цвет для стрелочки (единый с HTML)
        internal static string ArrowColorHex(string arrow) => arrow switch
        {
            "▲" => "#228B22",
            "▼" => "#CD5C5C",
            _   => "#777777"
        };

        // Цвет точки по названию периода
        internal static string PeriodDotColor(string name)
        {
            // 2й, 3й, 4й цикл — как в HTML-блоке
            return name switch
            {
                var s when s.StartsWith("2-й", StringComparison.Ordinal) => "#1E90FF",
                var s when s.StartsWith("3-й", StringComparison.Ordinal) => "#0000FF",
                var s when s.StartsWith("4-й", StringComparison.Ordinal) => "#8A2BE2",
                _ => "#888888"
            };
        }

        // PDF-ячейки
        internal static IContainer PdfCellPad(IContainer x) => x.PaddingVertical(3);
        /// <summary>
        /// Vertical padding of 3 plus right alignment, for number columns.
        /// </summary>
        internal static IContainer PdfCellRight(IContainer x) => x.PaddingVertical(3).AlignRight();
        internal static IContainer PdfCellCenter(IContainer x) => x.PaddingVertical(3).AlignCenter();

        // Процент из строки → значение [-1..1]
        internal static double? ParsePercentValue(string line)
        {
            // Takes the leftmost 1–3 digits followed by optional spaces and "%". Because of the
            // three-digit limit, int.Parse cannot overflow, and "1234%" matches "234".
            var m = Regex.Match(line, @"(\d{1,3})\s*%");
            if (!m.Success) return null;
            var pct = int.Parse(m.Groups[1].Value);
            // Clamping keeps the result in [-1, 1]; e.g. "150%" becomes 1.0 and "87%" gives 0.74.
            pct = Math.Clamp(pct, 0, 100);
            return (pct / 100.0) * 2.0 - 1.0;
        }

        // ===== КОМПАТИБИЛИТИ: PDF-РУЧНЫЕ КОМПОНЕНТЫ =====

        private static void AddCompatDotRow(string title, double v, string colorHex, ColumnDescriptor column)
        {
            // One row: a fixed 16-point column with a coloured dot, then a stretching column with
            // the sign word, where v = 0 reads as positive.
            column.Item().Row(r =>
            {
                r.ConstantItem(16).PaddingRight(2).Text("●").FontColor(colorHex).FontSize(9);
                r.RelativeItem().Text($"{title}: {(v >= 0 ? "положительное" : "отрицательное")}")
                    .FontSize(10);
            });
        }

        // % всегда с символом процента
        internal static string FormatPercent(double v) => $"{Math.Round((v + 1.0) / 2.0 * 100.0)}%"; // 0..100, "87%"
        
        
        
        // Обёртки ячеек для таблицы биоритмов
        internal static IContainer CellPad(IContainer x) => x.PaddingVertical(3);
        /// <summary>
        /// Same right-aligned wrapper as PdfCellRight, for the biorhythm table.
        /// </summary>
        internal static IContainer CellRight(IContainer x) => x.PaddingVertical(3).AlignRight();
        internal static IContainer CellCenter(IContainer x) => x.PaddingVertical(3).AlignCenter();

        // Строка таблицы биоритмов (5 ячеек)
        private static void AddBioTableRow(string name, bool crit, string pct, string arrow, string day, TableDescriptor table)
        {
            // ИМЯ (левая колонка)
            table.Cell().Element(CellPad)
             .Text(name);

            // КРИТИЧЕСКИЙ ДЕНЬ (центр)
            table.Cell().Element(CellCenter)
             .Text(crit ? "●" : " ")
             .FontColor("#FFC107"); // amber

            // % (правая колонка)
            table.Cell().Element(CellRight)
             .Text(pct);

            // СТРЕЛКА (центр, цветная)
            table.Cell().Element(CellCenter)
             .Text(arrow)
             .FontColor(arrow switch
             {
                 "▲" => "#228B22",
                 "▼" => "#CD5C5C",
                 _   => "#808080"
             });

            // КОММЕНТАРИЙ
            table.Cell().Element(CellPad)
             .Text(day);
        }
        
        
        // PDF: компактная строка совместимости
        private static void AddCompatibilityLine(string title, double v, string colorHex, ColumnDescriptor column)
        {
            // Same row layout as AddCompatDotRow: dot column, then title with sign word.
            column.Item().Row(r =>
            {
                r.ConstantItem(16).PaddingRight(2).Text("●").FontColor(colorHex)
                    .FontSize(9);
                r.RelativeItem().Text($"{title}: {(v >= 0 ? "положительное" : "отрицательное")}")
                    .FontSize(10);
            });
        }
        
        // Цвет стрелки «вверх/вниз/плато»
        internal static string TrendArrowColor(string arrow) => arrow switch
        {
            "▲" => "#228B22",
            "▼" => "#CD5C5C",
            _   => "#777777"
        };

        // % → значение компатибилити [-1..1] и образец слова
        internal static string PercentWord(int pct) => pct < 50 ? "отрицательное" : "положительное";
        /// <summary>
        /// Inverse of ToPercent: 0 gives -1, 50 gives 0 and 100 gives 1. In PercentWord, 50 counts
        /// as positive.
        /// </summary>
        internal static double PercentToValue(int pct) => pct / 100.0 * 2.0 - 1.0;

        // Переход через ноль в конкретный день для пары дат рождения a и b (совместимость)
        internal static bool IsPairCriticalDay(DateTime day, int period, DateTime a, DateTime b)
        {
            // Same decision order as IsPairCritical, using PairAverageValue: all three samples
            // near zero gives false, y1 near zero gives true, y3 near zero gives false, otherwise
            // a sign change between y1 and y3 decides.
            const double eps = 0.001; double y1=PairAverageValue(day,period,a,b), y2=PairAverageValue(day.AddHours(12),period,a,b), y3=PairAverageValue(day.AddDays(1),period,a,b); if (Math.Abs(y1)<eps && Math.Abs(y2)<eps && Math.Abs(y3)<eps) return false; if (Math.Abs(y1)<eps) return true; if (Math.Abs(y3)<eps) return false; return y1*y3<0;
        }

        /// <summary>
        /// Same mean of two sines as PairAverage.
        /// </summary>
        internal static double PairAverageValue(DateTime d, int period, DateTime a, DateTime b)
            => (Math.Sin(2*Math.PI*(d.Date - a.Date).TotalDays/period) + Math.Sin(2*Math.PI*(d.Date - b.Date).TotalDays/period))/2.0;

        // Идентичный построчный текст для HTML/PDF
        internal static string CompatibilityLineText(string title, string tUp, string tDown, string tFlat, string arrow, double level)
        {
            // Same thresholds and branches as CompatibilityAdvice (0.85 and 0.60 when falling,
            // 0.40 when rising), so HTML and PDF lines match.
            if (arrow == "▼")
            {
                if (level >= 0.85) return $"{title}: уровень пары высокий — планируйте совместную активность в поддерживающем режиме, без перегрузок.";
                if (level >= 0.60) return $"{title}: умеренно — сохраняйте темп вдвоём, избегая резких нагрузок и соревновательности.";
                return title + ": " + tDown;
            }
            if (arrow == "▲")
            {
                if (level <= 0.40) return $"{title}: подъём — начинайте с лёгких совместных задач и плавно наращивайте активность.";
                return title + ": " + tUp;
            }
            return title + ": " + tFlat;
        }

        
        // ===== СОВМЕСТИМОСТЬ: общие обёртки ячеек =====
        internal static IContainer Cell(IContainer x) => x.PaddingVertical(3);
        /// <summary>
        /// Right-aligned and centred wrappers with the same 3-point padding as Cell, for the
        /// percent and arrow columns.
        /// </summary>
        internal static IContainer CompatCellRight(IContainer x) => x.PaddingVertical(3).AlignRight();
        internal static IContainer CompatCellCenter(IContainer x) => x.PaddingVertical(3).AlignCenter();

        // ===== СОВМЕСТИМОСТЬ: строка из 3 колонок =====
        private static void AddCompatibilityTableRow(string name, int pct, string arrow, TableDescriptor table)
        {
            // 1) Название
            table.Cell().Element(Cell).Text(name);

            // 2) Число с «%»
            table.Cell().Element(CompatCellRight).Text($"{pct}%");

            // 3) Стрелка с цветом как в HTML
            table.Cell().Element(CompatCellCenter).Text(arrow).FontColor(TrendArrowColor(arrow));
        }
    }
}
