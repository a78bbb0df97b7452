/*
 * Renders three kinds of one-page-layout PDF reports with QuestPDF into a caller-supplied stream.
 * Each method cuts a plain-text export into labelled sections with ExtractSection, then lays out
 * an A4 page: a header with a fixed heading and a subtitle, a content column of optional bordered
 * text blocks and images, and a footer with FooterStamp and page numbers. Text blocks are filled
 * line by line, with leading bullets and whitespace stripped and blank lines dropped. The QuestPDF
 * license is set before each Document.Create, because generation reads that global setting.
 * Content is written only when GeneratePdf runs at the end, and the stream is left open for the
 * caller.
 */
using System;
using System.Globalization;
using System.IO;
using Avalonia;
using Avalonia.Platform.Storage;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Interactivity;
using System.Text.Json;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Colors = QuestPDF.Helpers.Colors;

namespace BioRhythmApp;

public partial class MainWindow : Window
{
    /// <summary>
    /// Builds the planet report: the events, influence and facts sections come from exportPlain,
    /// and two optional image files are placed between the influence and facts blocks. An image
    /// path that is null or whitespace drops both its heading and its image.
    /// </summary>
    private static void GenerateMercuryPdfReport(Stream output, string title, string exportPlain, string chartImagePath, string schemeImagePath)
    {
        // A static, process-wide setting; assigning it on every call is harmless and keeps each
        // entry point usable when called on its own.
        QuestPDF.Settings.License = LicenseType.Community;

        // Each section is requested with its own label and the label expected to follow it. The
        // end label marks where this section stops, so the order of labels in the export must
        // match these pairs.
        string events = ExtractSection(exportPlain, "События:", "Влияние и рекомендации:");
        string influence = ExtractSection(exportPlain, "Влияние и рекомендации:", "Факты:");
        // A null end label asks for everything after "Факты:", so facts must be the last section
        // of the export.
        string facts = ExtractSection(exportPlain, "Факты:", null);

        // The page lambdas run when GeneratePdf lays out the document and writes output. Errors
        // other than image loading reach the caller.
        Document.Create(doc =>
        {
            // A single page definition is given. QuestPDF flows a long content column onto extra
            // pages and repeats the header and footer on each of them.
            doc.Page(page =>
            {
                page.Size(PageSizes.A4);
                // Margins are in points, so 36 leaves half an inch on every side of the A4 sheet.
                page.Margin(36);
                page.DefaultTextStyle(x => x.FontSize(11));

                // Шапка
                page.Header().Column(col =>
                {
                    col.Item().Text("Меркурий").FontSize(18).SemiBold();
                    col.Item().Text(title).FontSize(12).FontColor(Colors.Grey.Darken2);
                });

                // Контент
                page.Content().Column(col =>
                {
                    // События
                    if (!string.IsNullOrWhiteSpace(events))
                    {
                        // Only non-blank sections get a block. An empty section produces no empty
                        // frame and no heading.
                        col.Item()
                           .Border(1).BorderColor(Colors.Grey.Lighten2)
                           .Padding(8)
                           .Column(c2 =>
                           {
                               c2.Item().Text("События").FontSize(12).SemiBold();
                               // Line endings are normalised first so that "\r\n", "\r" and "\n"
                               // exports all split the same way, with no stray "\r" left at line
                               // ends.
                               foreach (var line in events.ReplaceLineEndings("\n").Split('\n'))
                               {
                                   // Only leading bullets, spaces and tabs are removed. For
                                   // example, "  • Восход" becomes "Восход" and is then
                                   // re-prefixed as "• Восход", so bullets never double up.
                                   // Bullets inside the text stay.
                                   var t = line.TrimStart('•', ' ', '\t');
                                   // A line made only of bullets or whitespace, such as "•\t",
                                   // trims to empty and is skipped. This means blank separator
                                   // lines in the export add no empty rows.
                                   if (!string.IsNullOrWhiteSpace(t))
                                       c2.Item().Text("• " + t);
                               }
                           });
                    }

                    // Влияние и рекомендации
                    if (!string.IsNullOrWhiteSpace(influence))
                    {
                        col.Item()
                           .PaddingTop(10)
                           .Border(1).BorderColor(Colors.Grey.Lighten2)
                           .Padding(8)
                           .Column(c2 =>
                           {
                               c2.Item().Text("Влияние и рекомендации").FontSize(12).SemiBold();
                               foreach (var line in influence.ReplaceLineEndings("\n").Split('\n'))
                               {
                                   var t = line.TrimStart('•', ' ', '\t');
                                   if (!string.IsNullOrWhiteSpace(t))
                                       c2.Item().Text("• " + t);
                               }
                           });
                    }

                    // График (если есть)
                    if (!string.IsNullOrWhiteSpace(chartImagePath))
                    {
                        col.Item()
                           .PaddingTop(10)
                           .Text("График видимости (текущий диапазон)")
                           .FontSize(12).SemiBold();

                        // The image loads inside a try, so a missing or unreadable file becomes a
                        // grey notice in place of the picture and the rest of the report still
                        // renders.
                        col.Item()
                           .PaddingTop(6)
                           .Element(e =>
                           {
                               // FitWidth scales the picture to the content column's width and
                               // keeps its aspect ratio, so tall images can push later blocks onto
                               // another page.
                               try { e.Image(chartImagePath).FitWidth(); }
                               catch { e.Text("Не удалось вставить изображение графика").FontColor(Colors.Grey.Darken1); }
                           });
                    }

                    // Схема (если есть)
                    if (!string.IsNullOrWhiteSpace(schemeImagePath))
                    {
                        col.Item()
                           .PaddingTop(10)
                           .Text("Схема положения на орбитах")
                           .FontSize(12).SemiBold();

                        col.Item()
                           .PaddingTop(6)
                           .Element(e =>
                           {
                               try { e.Image(schemeImagePath).FitWidth(); }
                               catch { e.Text("Не удалось вставить изображение схемы").FontColor(Colors.Grey.Darken1); }
                           });
                    }

                    // Факты
                    if (!string.IsNullOrWhiteSpace(facts))
                    {
                        col.Item()
                           .PaddingTop(10)
                           .Border(1).BorderColor(Colors.Grey.Lighten2)
                           .Padding(8)
                           .Column(c2 =>
                           {
                               c2.Item().Text("Факты").FontSize(12).SemiBold();
                               foreach (var line in facts.ReplaceLineEndings("\n").Split('\n'))
                               {
                                   var t = line.TrimStart('•', ' ', '\t');
                                   if (!string.IsNullOrWhiteSpace(t))
                                       c2.Item().Text("• " + t);
                               }
                           });
                    }
                });

                // Подвал
                page.Footer().Row(r =>
                {
                    // The relative item takes whatever width is left after the fixed 80-point page
                    // counter on the right.
                    r.RelativeItem().Text(FooterStamp()).FontSize(8).FontColor(Colors.Grey.Darken2);
                    // Page numbers are placeholders that QuestPDF fills in during layout. This
                    // yields text such as "Стр. 2 / 3" on each page.
                    r.ConstantItem(80).AlignRight().Text(t =>
                    {
                        t.Span("Стр. ").FontSize(9);
                        t.CurrentPageNumber().FontSize(9);
                        t.Span(" / ").FontSize(9);
                        t.TotalPages().FontSize(9);
                    });
                });
            });
        }).GeneratePdf(output);
    }
    /// <summary>
    /// Builds the biorhythm report for one person on one anchor date. The four indicator values and
    /// their critical-day flags are computed here, while the summary and recommendation texts come
    /// from plainExport. Unlike the other two reports, the indicator block is always drawn, even
    /// when every section is empty.
    /// </summary>
    private static void GenerateEnhancedPdfReport(
        Stream output,
        string personName,
        DateTime birthDate,
        DateTime anchorDate,
        string plainExport,
        string chartImagePath)
    {
        // Set before Document.Create for the same reason as in the other report methods:
        // generation reads this global license setting.
        QuestPDF.Settings.License = LicenseType.Community;

        // 1) Базовые расчёты
        var (phys, emo, intel, bio) = Compute(anchorDate, birthDate);

        // 2) Рубежи
        bool crit23 = IsCriticalByHalfPeriods(anchorDate, birthDate, 23);
        // Each period length gets its own flag: 23 goes with the physical line, 28 with the
        // emotional, 33 with the intellectual and 38 with the biological.
        bool crit28 = IsCriticalByHalfPeriods(anchorDate, birthDate, 28);
        bool crit33 = IsCriticalByHalfPeriods(anchorDate, birthDate, 33);
        bool crit38 = IsCriticalByHalfPeriods(anchorDate, birthDate, 38);

        // 3) Секции из plainExport
        string summary = ExtractSection(plainExport, "Краткий обзор:", "Показатели:");
        // States are read out of the export here but are not placed anywhere in the layout below.
        string states = ExtractSection(plainExport, "Состояния:", "Рекомендации:");
        // Recommendations run from their label to the end of the export, so that label must come
        // last.
        string recommendations = ExtractSection(plainExport, "Рекомендации:", null);

        // 4) Заголовок
        var ru = new System.Globalization.CultureInfo("ru-RU");
        // The long Russian date pattern puts a comma after the weekday. Replace then removes every
        // comma in the combined string, including any that appear in personName.
        string title = (anchorDate.ToString("dddd, dd MMMM yyyy", ru) + " — " + personName)
                         .Replace(",", "");

        // 5) Рисуем PDF
        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(36);
                page.DefaultTextStyle(x => x.FontSize(11));

                page.Header().Column(col =>
                {
                    col.Item().Text("Биоритмы").FontSize(20).SemiBold();
                    col.Item().Text(title).FontSize(12).FontColor(Colors.Grey.Darken2);
                });

                page.Content().Column(col =>
                {
                    // Краткий обзор
                    if (!string.IsNullOrWhiteSpace(summary))
                    {
                        // Summary lines are stripped of leading bullets like the other blocks, but
                        // they are added without a "• " prefix.
                        col.Item().Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).Column(c =>
                        {
                            c.Item().Text("Краткий обзор").FontSize(12).SemiBold();
                            foreach (var line in summary.ReplaceLineEndings("\n").Split('\n'))
                            {
                                var t = line.TrimStart('•', ' ', '\t');
                                // Blank or bullet-only lines are dropped, so the summary keeps
                                // only lines that carry text.
                                if (!string.IsNullOrWhiteSpace(t))
                                    c.Item().Text(t);
                            }
                        });
                    }

                    // Показатели
                    col.Item().PaddingTop(10).Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).Column(c =>
                    {
                        // The single Row holding one RelativeItem column gives the indicators the
                        // full block width.
                        c.Item().Text("Показатели на дату").FontSize(12).SemiBold();
                        c.Item().Row(r =>
                        {
                            r.RelativeItem().Column(left =>
                            {
                                // ToPercent maps each value from -1..1 to a whole percent from 0 to 100.
                                left.Item().Text($"Физический: {ToPercent(phys)}%  {(crit23 ? " (критический день)" : "")}");
                                left.Item().Text($"Эмоциональный: {ToPercent(emo)}%   {(crit28 ? " (критический день)" : "")}");
                                left.Item().Text($"Интеллектуальный: {ToPercent(intel)}%  {(crit33 ? " (критический день)" : "")}");
                                // The marker text is appended only when the matching flag is true.
                                // Otherwise the interpolation adds an empty string and leaves only
                                // the trailing spaces.
                                left.Item().Text($"Биологический: {ToPercent(bio)}%  {(crit38 ? " (критический день)" : "")}");
                            });
                        });
                    });

                    

                    // Рекомендации
                    if (!string.IsNullOrWhiteSpace(recommendations))
                    {
                        // Drawn only when the recommendations section is non-blank. Like the
                        // summary, its lines are shown without a bullet prefix.
                        col.Item().PaddingTop(10).Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).Column(c =>
                        {
                            c.Item().Text("Рекомендации для дат").FontSize(12).SemiBold();
                            foreach (var line in recommendations.ReplaceLineEndings("\n").Split('\n'))
                            {
                                var t = line.TrimStart('•', ' ', '\t');
                                if (!string.IsNullOrWhiteSpace(t))
                                    c.Item().Text(t);
                            }
                        });
                    }

                    // График (если есть)
                    if (!string.IsNullOrWhiteSpace(chartImagePath))
                    {
                        col.Item().PaddingTop(10).Text("График видимости по дням").FontSize(12).SemiBold();
                        // Image failures are caught here so that the indicator and text blocks
                        // above still produce a PDF.
                        col.Item().PaddingTop(6).Element(e =>
                        {
                            try { e.Image(chartImagePath).FitWidth(); }
                            catch { e.Text("Не удалось вставить изображение графика").FontColor(Colors.Grey.Darken1); }
                        });
                    }
                });

                page.Footer().Row(r =>
    {
        // The footer matches the other reports, with a stamp at size 8 on the left and the page
        // counter fixed to 80 points on the right.
        r.RelativeItem().Text(FooterStamp()).FontSize(8).FontColor(Colors.Grey.Darken2);
        r.ConstantItem(80).AlignRight().Text(t =>
        {
            // The literal spans here set no size, so they use the page default of 11, while the
            // page numbers are set to 9.
            t.Span("Стр. ");
            t.CurrentPageNumber().FontSize(9);
            t.Span(" / ");
            t.TotalPages().FontSize(9);
        });
    });
});
        }).GeneratePdf(output);
    }

    /// <summary>
    /// Builds the Earth biosphere report from two sections, events and summary, followed by a chart
    /// and an optional scheme image. schemeImagePath defaults to null, and IsNullOrWhiteSpace then
    /// skips the scheme block entirely.
    /// </summary>
    private static void GenerateBiospherePdfReport(
            Stream output,
            string title,
            string exportPlain,
            string chartImagePath,
            string? schemeImagePath = null)
        {
            // The fully qualified enum is the same LicenseType that the other methods use through
            // the using directive.
            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;

        // Разбиваем экспорт на секции: События и Сводка
        string events = ExtractSection(exportPlain, "События:", "Сводка:");
        // Everything after "Сводка:" is the summary, and events stop where that label begins, so
        // events must precede the summary in the export.
        string summary = ExtractSection(exportPlain, "Сводка:", null);

        // Blocks appear in this order: events, chart, scheme, summary. Any block whose source is
        // blank or whose path is missing is left out without leaving a gap.
        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(36);
                page.DefaultTextStyle(x => x.FontSize(11));

                // Шапка
                page.Header().Column(col =>
                {
                    col.Item().Text("Биосфера Земли").FontSize(18).SemiBold();
                    col.Item().Text(title).FontSize(12).FontColor(Colors.Grey.Darken2);
                });

                // Контент
                page.Content().Column(col =>
                {
                    // Блок «События»
                    if (!string.IsNullOrWhiteSpace(events))
                    {
                        col.Item()
                           .Border(1).BorderColor(Colors.Grey.Lighten2)
                           .Padding(8)
                           .Column(c2 =>
                           {
                               c2.Item().Text("События").FontSize(12).SemiBold();
                               foreach (var line in events.ReplaceLineEndings("\n").Split('\n'))
                               {
                                   // Bullet handling is the same as in the planet report: leading
                                   // markers are stripped and each kept line is re-prefixed with a
                                   // single "• ".
                                   var t = line.TrimStart('•', ' ', '\t');
                                   if (!string.IsNullOrWhiteSpace(t))
                                       c2.Item().Text("• " + t);
                               }
                           });
                    }

                    // Блок с графиком
                    if (!string.IsNullOrWhiteSpace(chartImagePath))
                    {
                        col.Item().PaddingTop(10).Text("График индекса (текущий месяц)")
                           .FontSize(12).SemiBold();

                        col.Item().PaddingTop(6).Element(e =>
                        {
                            try { e.Image(chartImagePath).FitWidth(); }
                            catch { e.Text("Не удалось вставить изображение графика").FontColor(Colors.Grey.Darken1); }
                        });
                    }

                    // Блок со схемой (если есть картинка схемы)
                    if (!string.IsNullOrWhiteSpace(schemeImagePath))
                    {
                        // This heading uses 12 points of top padding, slightly more than the 10
                        // used before the chart heading, which separates the two images a little
                        // more.
                        col.Item().PaddingTop(12).Text("Схема (Солнце — Земля — Луна)")
                           .FontSize(12).SemiBold();

                        col.Item().PaddingTop(6).Element(e =>
                        {
                            try { e.Image(schemeImagePath).FitWidth(); }
                            catch { e.Text("Не удалось вставить изображение схемы").FontColor(Colors.Grey.Darken1); }
                        });
                    }

                    // Блок «Сводка»
                    if (!string.IsNullOrWhiteSpace(summary))
                    {
                        // The summary comes after the images, so on long reports it is the block
                        // most likely to move to a second page.
                        col.Item().PaddingTop(10)
                           .Border(1).BorderColor(Colors.Grey.Lighten2)
                           .Padding(8)
                           .Column(c2 =>
                           {
                               c2.Item().Text("Сводка").FontSize(12).SemiBold();
                               foreach (var line in summary.ReplaceLineEndings("\n").Split('\n'))
                               {
                                   var t = line.TrimStart('•', ' ', '\t');
                                   if (!string.IsNullOrWhiteSpace(t))
                                       c2.Item().Text("• " + t);
                               }
                           });
                    }
                });

                // Подвал
                page.Footer().Row(r =>
                {
                    r.RelativeItem().Text(FooterStamp()).FontSize(8).FontColor(Colors.Grey.Darken2);
                    r.ConstantItem(80).AlignRight().Text(t =>
                    {
                        t.Span("Стр. ").FontSize(9);
                        t.CurrentPageNumber().FontSize(9);
                        t.Span(" / ").FontSize(9);
                        t.TotalPages().FontSize(9);
                    });
                });
            });
        }).GeneratePdf(output);
    }
}
