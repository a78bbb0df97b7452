/*
 * Builds two PDF reports with QuestPDF and copies a zodiac PNG asset to a temporary file. The
 * solar report splits a plain-text export into four headed sections, each shown as a bordered
 * bullet box, and adds an optional Kp chart image. The compatibility report takes two people, an
 * anchor date and four precomputed percentages with trend arrows. It renders them as a table,
 * level words and recommendation lines, adding extra warnings where the two partners' cycles
 * diverge. Both reports use the same header, bordered boxes and footer with a stamp and page
 * counter, and write the finished PDF into the caller's stream.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using BioRhythmApp.Services;
using BioRhythmApp.ViewModels;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using QuestPDF.Fluent;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using TextAlignment = Avalonia.Media.TextAlignment;
using PdfColors = QuestPDF.Helpers.Colors;
namespace BioRhythmApp
{
    public partial class MainWindow
    {
        // === ФУНКЦИЯ ДЛЯ ГЕНЕРАЦИИ PDF-ОТЧЕТОВ ПРО СОЛНЦЕ ===
        private static void GenerateSolarPdfReport(Stream output, string title, string exportPlain, string chartImagePath)
        {
            // QuestPDF needs a license type before it generates a document. The Community license
            // is set on every call, so this report works no matter which report the process builds
            // first.
            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;

            // Each section is requested from ExtractSection with its own heading as the start
            // marker and the next heading as the end marker. The headings must match the export
            // text exactly, or the section comes back as whatever ExtractSection returns for a
            // missing marker.
            string metrics = ExtractSection(exportPlain, "Текущие показатели:", "Влияние на организм:");
            string effects = ExtractSection(exportPlain, "Влияние на организм:", "Рекомендации:");
            string advice = ExtractSection(exportPlain, "Рекомендации:", "Прогноз:");
            // Forecast is the last section, so it gets a null end marker instead of a following
            // heading.
            string forecast = ExtractSection(exportPlain, "Прогноз:", null);

            // The whole report is laid out on one page definition. Content that runs past the page
            // flows onto extra pages, and the footer counter reflects that.
            var document = QuestPDF.Fluent.Document.Create(doc =>
            {
                doc.Page(page =>
                {
                    page.Size(QuestPDF.Helpers.PageSizes.A4);
                    // The margin is 36 points on every side, which is half an inch on A4.
                    page.Margin(36);
                    page.DefaultTextStyle(x => x.FontSize(11));

                    page.Header().Column(col =>
                    {
                        col.Item().Text("Солнце").FontSize(18).SemiBold();
                        col.Item().Text(title).FontSize(12).FontColor(PdfColors.Grey.Darken2);
                    });

                    page.Content().Column(col =>
                    {
                        // A section that is empty or only whitespace is left out entirely, box and
                        // heading included, so a partial export still renders.
                        if (!string.IsNullOrWhiteSpace(metrics))
                        {
                            col.Item().Border(1).BorderColor(PdfColors.Grey.Lighten2).Padding(8).Column(c2 =>
                            {
                                c2.Item().Text("Текущие показатели").SemiBold().FontSize(12);
                                // Line endings are normalised to "\n" first so CRLF exports split
                                // the same way. Leading bullets, spaces and tabs are stripped,
                                // blank lines are dropped and a single "• " is added back. For
                                // example, "• Kp 5\r\n\r\n\tВетер" becomes two items, "• Kp 5" and
                                // "• Ветер", with no doubled bullet.
                                foreach (var raw in metrics.ReplaceLineEndings("\n").Split('\n'))
                                {
                                    var t = raw.TrimStart('•', ' ', '\t');
                                    if (!string.IsNullOrWhiteSpace(t)) c2.Item().Text("• " + t);
                                }
                            });
                        }

                        if (!string.IsNullOrWhiteSpace(effects))
                        {
                            col.Item().PaddingTop(10).Border(1).BorderColor(PdfColors.Grey.Lighten2).Padding(8).Column(c2 =>
                            {
                                c2.Item().Text("Влияние на организм").SemiBold().FontSize(12);
                                foreach (var raw in effects.ReplaceLineEndings("\n").Split('\n'))
                                {
                                    var t = raw.TrimStart('•', ' ', '\t');
                                    if (!string.IsNullOrWhiteSpace(t)) c2.Item().Text("• " + t);
                                }
                            });
                        }

                        if (!string.IsNullOrWhiteSpace(advice))
                        {
                            col.Item().PaddingTop(10).Border(1).BorderColor(PdfColors.Grey.Lighten2).Padding(8).Column(c2 =>
                            {
                                c2.Item().Text("Рекомендации").SemiBold().FontSize(12);
                                foreach (var raw in advice.ReplaceLineEndings("\n").Split('\n'))
                                {
                                    var t = raw.TrimStart('•', ' ', '\t');
                                    if (!string.IsNullOrWhiteSpace(t)) c2.Item().Text("• " + t);
                                }
                            });
                        }


                        if (!string.IsNullOrWhiteSpace(forecast))
                        {
                            col.Item().PaddingTop(10).Border(1).BorderColor(PdfColors.Grey.Lighten2).Padding(8).Column(c2 =>
                            {
                                c2.Item().Text("Прогноз на 24 часа").SemiBold().FontSize(12);
                                foreach (var raw in forecast.ReplaceLineEndings("\n").Split('\n'))
                                {
                                    var t = raw.TrimStart('•', ' ', '\t');
                                    if (!string.IsNullOrWhiteSpace(t)) c2.Item().Text("• " + t);
                                }
                            });
                        }

                        // The chart block is shown only when a path is given. Its heading stays
                        // even if the image itself fails.
                        if (!string.IsNullOrWhiteSpace(chartImagePath))
                        {
                            col.Item().PaddingTop(10).Text("График Kp-индекса (текущий месяц)").SemiBold().FontSize(12);
                            col.Item().PaddingTop(6).Element(e =>
                            {
                                // If loading the image from the path throws here, a grey note
                                // replaces it and the rest of the PDF is still produced.
                                try { e.Image(chartImagePath).FitWidth(); }
                                catch { e.Text("Не удалось вставить изображение графика").FontColor(PdfColors.Grey.Darken1); }
                            });
                        }
                    });

                    // The footer row gives the stamp all the width left over after an 80-point
                    // right-aligned slot. That slot holds the "page N / total" counter, filled in
                    // by QuestPDF at render time.
                    page.Footer().Row(r =>
                    {
                        r.RelativeItem().Text(FooterStamp()).FontSize(8).FontColor(PdfColors.Grey.Darken2);
                        r.ConstantItem(80).AlignRight().Text(t =>
                        {
                            t.Span("Стр. ").FontSize(9);
                            t.CurrentPageNumber().FontSize(9);
                            t.Span(" / ").FontSize(9);
                            t.TotalPages().FontSize(9);
                        });
                    });
                });
            });

            // The PDF is written into the given stream. Opening, positioning and disposing that
            // stream stay with the caller.
            document.GeneratePdf(output);
        }
        private static void GenerateCompatibilityPdfReport(
    Stream output,
    string title,
    string personAName, DateTime personADob,
    string personBName, DateTime personBDob,
    DateTime anchorDate,
    int physPct, string physArrow,
    int emoPct, string emoArrow,
    int intelPct, string intelArrow,
    int intuPct, string intuArrow,
    int overallPct,
    string chartImagePath)
        {
            // The license is set here too, so this report does not depend on the solar report
            // having run first.
            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;

            // The thresholds split 0–100 into three bands. For example, 67 gives "высокая", 50
            // gives "умеренная" and 33 gives "низкая".
            string levelWord(int pct) => pct >= 67 ? "высокая" : (pct >= 34 ? "умеренная" : "низкая");
            // This turns a percentage into a fraction of a full turn in radians: 50 gives π and
            // 100 gives 2π.
            double rad(int pct) => pct / 100.0 * 2.0 * Math.PI;
            // Each partner's age in days at the anchor date is taken plus half a day, then placed
            // on a sine wave of the given period. A pair counts as critical when the two sines
            // have opposite signs, or when they differ by at least 0.6. For example, with period
            // 23, d1 = 10.5 gives about 0.27 and d2 = 12.5 gives about −0.27, so the signs differ
            // and the result is true.
            bool crit(DateTime anchor, int period, DateTime a, DateTime b)
            {
                double d1 = (anchor.Date - a.Date).TotalDays + 0.5;
                double d2 = (anchor.Date - b.Date).TotalDays + 0.5;
                double s1 = Math.Sin(2 * Math.PI * d1 / period);
                double s2 = Math.Sin(2 * Math.PI * d2 / period);
                bool diffSign = (s1 >= 0) != (s2 >= 0);
                bool bigGap = Math.Abs(s1 - s2) >= 0.6;
                return diffSign || bigGap;
            }
            // The phrase is chosen only by the arrow symbol. "▲" picks the rising text, "▼" the
            // falling text, and any other value, including null, the steady text.
            string tip(string name, string up, string down, string flat, string arrow, double pctRad)
            {
                if (arrow == "▲") return name + " — " + up;
                if (arrow == "▼") return name + " — " + down;
                return name + " — " + flat;
            }

            var doc = QuestPDF.Fluent.Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Margin(36);
                    page.DefaultTextStyle(x => x.FontSize(11));

                    page.Header().Column(col =>
                    {
                        col.Item().Text("Согласованность").FontSize(18).SemiBold();
                        col.Item().Text(title).FontSize(12).FontColor(PdfColors.Grey.Darken2);
                    });

                    page.Content().Column(col =>
                    {
                        // Both birth dates are printed as day.month.year, e.g. 05.03.1990, using
                        // the current culture for the separators in the format.
                        string personLine = $"Пара: {personAName} — {personADob:dd.MM.yyyy}; {personBName} — {personBDob:dd.MM.yyyy}";
                        col.Item().Text(personLine).FontColor(PdfColors.Grey.Darken2);

                        col.Item().PaddingTop(6).Border(1).BorderColor(PdfColors.Grey.Lighten2).Padding(8).Column(c2 =>
                        {
                            c2.Item().Text("Краткий обзор").SemiBold().FontSize(12);
                            c2.Item().Text($"Средняя согласованность: {overallPct}%");
                        });

                        col.Item().PaddingTop(10).Border(1).BorderColor(PdfColors.Grey.Lighten2).Padding(8).Column(c2 =>
                        {
                            c2.Item().Text("Показатели").SemiBold().FontSize(12);
                            c2.Item().Table(table =>
                            {
                                table.ColumnsDefinition(c =>
                                {
                                    // The name column takes all remaining width. The percentage
                                    // and arrow columns are fixed at 58 and 26 points.
                                    c.RelativeColumn(3);
                                    c.ConstantColumn(58);
                                    c.ConstantColumn(26);
                                });

                                // Each call fills exactly three cells, and with three columns
                                // defined the table wraps into one row per call. Adding or
                                // removing a cell here would shift every following row.
                                void addRow(string name, int pct, string arrow)
                                {
                                    table.Cell().Element(e => e.Text(name).Bold());
                                    table.Cell().Element(e => e.AlignRight().Text(pct + "%").SemiBold());
                                    // An unknown arrow is shown as a grey "•". "▲" is drawn in
                                    // green and "▼" in red. ShowEntire keeps the glyph from being
                                    // split across a page break.
                                    table.Cell().Element(e => e.AlignRight().ShowEntire().Text(arrow == "▲" ? "▲" : (arrow == "▼" ? "▼" : "•"))
                                        .FontSize(12).FontColor(arrow == "▲" ? "#1B5E20" : (arrow == "▼" ? "#B71C1C" : "#6C757D")));
                                }

                                // The numbers in the labels are the cycle lengths in days, and
                                // they must match the periods passed to crit and the sine divisors
                                // below.
                                addRow("Физический (23)", physPct, physArrow);
                                addRow("Эмоциональный (28)", emoPct, emoArrow);
                                addRow("Интеллектуальный (33)", intelPct, intelArrow);
                                addRow("Интуитивный (38)", intuPct, intuArrow);
                            });
                        });

                        // The compatibility chart has the same optional image handling as the
                        // solar report: the heading always appears and a grey note replaces a
                        // failed image.
                        if (!string.IsNullOrWhiteSpace(chartImagePath))
                        {
                            col.Item().PaddingTop(10).Text("График (текущий диапазон)").SemiBold().FontSize(12);
                            col.Item().PaddingTop(6).Element(e =>
                            {
                                try { e.Image(chartImagePath).FitWidth(); }
                                catch { e.Text("Не удалось вставить изображение графика").FontColor(PdfColors.Grey.Darken1); }
                            });
                        }

                        // тексты в одну строку (без списков)
                        col.Item().PaddingTop(10).Border(1).BorderColor(PdfColors.Grey.Lighten2).Padding(8).Column(c2 =>
                        {
                            c2.Item().Text("Состояния").SemiBold().FontSize(12);
                            c2.Item().Text("Физический: " + levelWord(physPct));
                            c2.Item().Text("Эмоциональный: " + levelWord(emoPct));
                            c2.Item().Text("Интеллектуальный: " + levelWord(intelPct));
                            c2.Item().Text("Интуитивный: " + levelWord(intuPct));
                        });

                        // рекомендации и «Критические переходы…»
                        double physRad = rad(physPct);
                        double emoRad = rad(emoPct);
                        double intelRad = rad(intelPct);
                        double intuRad = rad(intuPct);

                        // One divergence flag is computed per cycle, all at the same anchor date
                        // and for the same two birth dates.
                        bool critPhys = crit(anchorDate, 23, personADob, personBDob);
                        bool critEmo = crit(anchorDate, 28, personADob, personBDob);
                        bool critIntel = crit(anchorDate, 33, personADob, personBDob);
                        bool critIntu = crit(anchorDate, 38, personADob, personBDob);

                        string tipPhys = tip(
                            "Физический",
                            "подъём — можно планировать совместные активные дела.",
                            "спад — снизьте общую нагрузку и избегайте перегрузок.",
                            "ровно — поддерживайте умеренный совместный режим.",
                            physArrow, physRad);

                        string tipEmo = tip(
                            "Эмоциональный",
                            "подъём — общение и совместное творчество заходят лучше.",
                            "спад — делайте паузы в диалоге, не обостряйте спорные темы.",
                            "ровно — решайте рутину спокойно, обсуждая важное без спешки.",
                            emoArrow, emoRad);

                        string tipIntel = tip(
                            "Интеллектуальный",
                            "подъём — беритесь за совместный анализ и сложные задачи.",
                            "спад — оставьте сложное на другой день, проверяйте расчёты и формулировки вдвоём.",
                            "ровно — подойдут привычные дела и уточнения деталей.",
                            intelArrow, intelRad);

                        string tipIntu = tip(
                            "Интуитивный",
                            "подъём — полезны совместные стратегические решения и тонкие переговоры.",
                            "спад — ориентируйтесь на факты и понятные критерии для обоих.",
                            "ровно — держите баланс логики и чутья в совместных решениях.",
                            intuArrow, intuRad);

                        // These are the same half-day-offset ages that crit uses. They feed the
                        // per-cycle sines that choose the wording of each warning below.
                        double d1 = (anchorDate.Date - personADob.Date).TotalDays + 0.5;
                        double d2 = (anchorDate.Date - personBDob.Date).TotalDays + 0.5;

                        double sPhys1 = Math.Sin(2 * Math.PI * d1 / 23.0);
                        double sPhys2 = Math.Sin(2 * Math.PI * d2 / 23.0);
                        double sEmo1 = Math.Sin(2 * Math.PI * d1 / 28.0);
                        double sEmo2 = Math.Sin(2 * Math.PI * d2 / 28.0);
                        double sIntel1 = Math.Sin(2 * Math.PI * d1 / 33.0);
                        double sIntel2 = Math.Sin(2 * Math.PI * d2 / 33.0);
                        double sIntu1 = Math.Sin(2 * Math.PI * d1 / 38.0);
                        double sIntu2 = Math.Sin(2 * Math.PI * d2 / 38.0);

                        // The four base tips always come first, in table order. Warnings are
                        // appended after them.
                        var tipsList = new List<string> { tipPhys, tipEmo, tipIntel, tipIntu };
                        // The "Критические переходы" heading is added only when at least one cycle
                        // is flagged, so a calm pair gets just the four tips.
                        if (critPhys || critEmo || critIntel || critIntu)
                        {
                            tipsList.Add("⚠️ Критические переходы:");
                            if (critPhys)
                            {
                                // The same sign and 0.6-gap tests as in crit decide between the
                                // "levels diverge" sentence and the milder half-period sentence.
                                bool signMismatch = (sPhys1 >= 0) != (sPhys2 >= 0);
                                bool bigGap = Math.Abs(sPhys1 - sPhys2) >= 0.6;
                                tipsList.Add((signMismatch || bigGap) ?
                                    "— Физический: уровни у партнёров расходятся — согласуйте темп и вид активности, избегайте перегрузок и соревновательности." :
                                    "— Физический: возможна смена полупериода — планируйте осторожно совместную активность.");
                            }
                            if (critEmo)
                            {
                                bool signMismatch = (sEmo1 >= 0) != (sEmo2 >= 0);
                                bool bigGap = Math.Abs(sEmo1 - sEmo2) >= 0.6;
                                // When the divergence test does not hold, the emotional message
                                // depends on the arrow. "▼" gets the shorter softening line, and
                                // any other arrow gets the longer one.
                                tipsList.Add((signMismatch || bigGap) ?
                                    "— Эмоциональный: уровни у партнёров расходятся — один на подъёме, другой на спаде. Больше терпения, мягкости и пауз; важные решения — без спешки." :
                                    (emoArrow == "▼" ? "— Эмоциональный: перепады — больше мягкости и пауз в диалоге." : "— Эмоциональный: возможны перепады настроения — говорите мягче, делайте паузы, не обостряйте спорные темы."));
                            }
                            if (critIntel)
                            {
                                bool signMismatch = (sIntel1 >= 0) != (sIntel2 >= 0);
                                bool bigGap = Math.Abs(sIntel1 - sIntel2) >= 0.6;
                                // As with the emotional cycle, the fallback wording for the
                                // intellectual cycle depends on whether the arrow is "▼".
                                tipsList.Add((signMismatch || bigGap) ?
                                    "— Интеллектуальный: расхождение концентрации — синхронизируйте план, договоритесь о простых общих шагах и проверках." :
                                    (intelArrow == "▼" ? "— Интеллектуальный: идеи могут быть «сырыми» — договоритесь о простых шагах." :
                                    "— Интеллектуальный: идеи могут расходиться — проверяйте расчёты и формулировки, ищите консенсус по шагам."));
                            }
                            if (critIntu)
                            {
                                bool signMismatch = (sIntu1 >= 0) != (sIntu2 >= 0);
                                bool bigGap = Math.Abs(sIntu1 - sIntu2) >= 0.6;
                                // The intuitive cycle follows the same pattern: a divergence
                                // message first, then an arrow-dependent fallback.
                                tipsList.Add((signMismatch || bigGap) ?
                                    "— Интуитивный: различается «чутьё» — согласуйте критерии успеха, фиксируйте договорённости и проверяйте предположения фактами." :
                                    (intuArrow == "▼" ? "— Интуитивный: неопределённость — держитесь фактов и критериев." :
                                    "— Интуитивный: растёт неопределённость — опирайтесь на факты и прозрачные критерии, избегайте «срывов на ощущениях»."));
                            }
                        }

                        // Each collected string becomes its own line in the recommendations box,
                        // in the order it was added.
                        col.Item().PaddingTop(10).Border(1).BorderColor(PdfColors.Grey.Lighten2).Padding(8).Column(c2 =>
                        {
                            c2.Item().Text("Рекомендации").SemiBold().FontSize(12);
                            foreach (var t in tipsList)
                                c2.Item().Text(t);
                        });
                    });

                    // The footer matches the solar report: the stamp on the left and an 80-point
                    // page counter on the right.
                    page.Footer().Row(r =>
                    {
                        r.RelativeItem().Text(FooterStamp()).FontSize(8).FontColor(PdfColors.Grey.Darken2);
                        r.ConstantItem(80).AlignRight().Text(t =>
                        {
                            t.Span("Стр. ").FontSize(9);
                            t.CurrentPageNumber().FontSize(9);
                            t.Span(" / ").FontSize(9);
                            t.TotalPages().FontSize(9);
                        });
                    });
                });
            });

            // As with the solar report, the caller keeps ownership of the output stream.
            doc.GeneratePdf(output);
        }

        // === Загрузка PNG зодиака (ru) во временный файл; сопоставление RU → EN для asset-имени ===
        private static string? SaveZodiacIconPngTemp(string zodiacRu, int size)
        {
            // Any failure, such as a missing asset or a temp-folder write error, is caught and
            // returns null. Callers must treat null as "no icon".
            try
            {
                string key = zodiacRu.Trim().ToLowerInvariant();
                // Matching is case-insensitive and ignores surrounding spaces. An unrecognised
                // name passes through as the lowercased input and is used directly as the asset
                // file name.
                string englishName = key switch
                {
                    "овен" => "aries",
                    "телец" => "taurus",
                    "близнецы" => "gemini",
                    "рак" => "cancer",
                    "лев" => "leo",
                    "дева" => "virgo",
                    "весы" => "libra",
                    "скорпион" => "scorpio",
                    "стрелец" => "sagittarius",
                    "козерог" => "capricorn",
                    "водолей" => "aquarius",
                    "рыбы" => "pisces",
                    _ => key
                };

                // The asset is read from the embedded resources of the BioRhythm assembly, under
                // Assets/Zodiac.
                var uri = new Uri($"avares://BioRhythm/Assets/Zodiac/{englishName}.png");
                using var asset = Avalonia.Platform.AssetLoader.Open(uri);
                // A GUID in "N" format (32 hex digits, no hyphens) makes each file name unique, so
                // repeated calls never overwrite a file another report may still be reading.
                var path = Path.Combine(Path.GetTempPath(), $"zodiac_{englishName}_{Guid.NewGuid():N}.png");
                using var file = File.Create(path);
                // Both streams are disposed when the try block ends. The file is therefore fully
                // written and closed before the caller gets the path, and deleting it later is up
                // to the caller.
                asset.CopyTo(file);
                return path;
            }
            catch
            {
                // Returning null rather than throwing lets report building go on without the icon.
                return null;
            }
        }
    }
}
