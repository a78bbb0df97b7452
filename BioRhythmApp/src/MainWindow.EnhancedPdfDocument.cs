/*
 * Builds a one-template A4 PDF bioritm report with QuestPDF from values the caller has already
 * computed. A header shows a fixed title and the caller's title. The content is a single column:
 * an optional summary, a table of four cycles, an optional chart image, a block of up/down states
 * and optional recommendations. The table's values pass through NormalizeValue, and its trend
 * arrows and cycle days are derived from the two dates via Derivative. The footer shows
 * FooterStamp() and page numbers.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Microsoft.Data.Sqlite;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using System.Net.Http;
using Avalonia;

#pragma warning disable

namespace BioRhythmApp
{
    public partial class MainWindow : Window
    {
        // =================== PDF ===================

        private static IDocument GenerateEnhancedPdfReport(
            DateTime anchorDate, DateTime birthDate,
            string title, string summary,
            bool crit23, double phys,
            bool crit28, double emo,
            bool crit33, double intel,
            bool crit38, double intu,
            string chartImagePath, string recommendations)
        {
            // A single page descriptor is enough: QuestPDF continues overflowing content onto
            // extra pages with the same header and footer, which is why the footer shows a total
            // page count.
            return QuestPDF.Fluent.Document.Create(doc => doc.Page(page =>
            {
                page.Size(PageSizes.A4);
                // Margin is in points, so 36 is half an inch on each side.
                page.Margin(36);
                page.DefaultTextStyle(x => x.FontSize(11));

                page.Header().Column(col =>
                {
                    col.Item().Text("Отчёт по биоритмам").FontSize(18).SemiBold();
                    col.Item().Text(title).FontSize(12).FontColor(Colors.Grey.Darken2);
                });

                page.Content().Column(col =>
                {
                    // Whitespace-only summaries are skipped entirely, and shown ones are trimmed.
                    if (!string.IsNullOrWhiteSpace(summary))
                    {
                        col.Item().PaddingTop(8).Text(t =>
                        {
                            t.Span("Краткий обзор: ").SemiBold();
                            t.Span(summary.Trim());
                        });
                    }

                    col.Item()
                       .PaddingTop(12)
                       .Border(1).BorderColor(Colors.Grey.Lighten2)
                       .Padding(8)
                       .Column(c2 =>
                       {
                           c2.Item().Text("Показатели").SemiBold().FontSize(12);
                           c2.Item().Table(table =>
                           {
                               // Five columns match the five cells each Row call adds: name,
                               // marker, value, arrow and day text. The two relative columns split
                               // whatever width the three fixed ones (in points) leave.
                               table.ColumnsDefinition(c =>
                               {
                                   c.RelativeColumn(2);
                                   c.ConstantColumn(18);
                                   c.ConstantColumn(58);
                                   c.ConstantColumn(26);
                                   c.RelativeColumn(2);
                               });

                               // The table fills cells left to right, row by row, so Row must add
                               // exactly five cells in this order. The empty-text branches exist
                               // so a row never comes up short and shifts every later cell.
                               void Row(string name, bool isCrit, double val, string arrow, string dayText)
                               {
                                   table.Cell().PaddingVertical(2)
                                        .Text(name + (isCrit ? " (критический)" : ""));

                                   if (isCrit)
                                       table.Cell().Text("✽").SemiBold();
                                   else
                                       table.Cell().Text("✛").FontColor(Colors.Grey.Darken2).SemiBold();

                                   // Three format sections give positive, negative and zero
                                   // outputs, so 0.5 prints "+0.500", -0.25 prints "-0.250" and 0
                                   // prints "0.000"; invariant culture keeps the dot separator.
                                   table.Cell().Text(val.ToString("+0.000;-0.000;0.000", CultureInfo.InvariantCulture));
                                   table.Cell().AlignCenter().Text(arrow).Bold().FontSize(12);

                                   if (!string.IsNullOrEmpty(dayText))
                                       table.Cell().Text(t => { t.Span("("); t.Span(dayText).Bold(); t.Span(")"); });
                                   else
                                       table.Cell().Text("");
                               }

                               // A slope whose magnitude is under 0.02 counts as flat: 0.015 gives
                               // "→", 0.05 gives "▲" and -0.3 gives "▼". Derivative is called a
                               // second time only when the slope is not flat.
                               string trend(int period) =>
                                   Math.Abs(Derivative(anchorDate, birthDate, period)) < 0.02
                                   ? "→"
                                   : (Derivative(anchorDate, birthDate, period) > 0 ? "▲" : "▼");

                               // The remainder is taken twice, with period added between, so the
                               // result stays within 0..period-1 even when the anchor is before
                               // birth. The +1 then makes the day 1-based. For example, 100 days
                               // with period 23 gives 8, so day 9. For -5 days, -5 becomes 18, so
                               // day 19. Whole-date subtraction keeps TotalDays integral, so the
                               // cast loses nothing.
                               int cycleDay(int period) =>
                                   (int)((((anchorDate.Date - birthDate.Date).TotalDays % period) + period) % period) + 1;

                               Row("Физический", crit23, NormalizeValue(phys), trend(23), $"день {cycleDay(23)}/23");
                               Row("Эмоциональный", crit28, NormalizeValue(emo), trend(28), $"день {cycleDay(28)}/28");
                               Row("Интеллектуальный", crit33, NormalizeValue(intel), trend(33), $"день {cycleDay(33)}/33");
                               Row("Интуитивный", crit38, NormalizeValue(intu), trend(38), $"день {cycleDay(38)}/38");
                           });
                       });

                    if (!string.IsNullOrWhiteSpace(chartImagePath))
                    {
                        col.Item().PaddingTop(12).Text("График (текущий диапазон)").SemiBold().FontSize(12);
                        col.Item()
                           .PaddingTop(6)
                           .PaddingBottom(4)
                           .Element(e =>
                           {
                               // If loading the image throws, for example for a missing file, a
                               // grey note replaces it so the rest of the report still renders.
                               try { e.Image(chartImagePath).FitWidth(); }
                               catch { e.Text("Не удалось вставить изображение графика").FontColor(Colors.Grey.Darken1); }
                           });
                    }

                    col.Item()
                       .PaddingTop(12)
                       .Border(1).BorderColor(Colors.Grey.Lighten2)
                       .Padding(8)
                       .Column(cc =>
                       {
                           cc.Item().Text("Состояния").SemiBold().FontSize(12);
                           void AddState(string name, double v, string color)
                           {
                               // Only the sign matters here: 0.001 reads as above average, and
                               // only an exact zero reads as around average.
                               var state = v > 0 ? "↑ выше среднего" : (v < 0 ? "↓ ниже среднего" : "→ около среднего");
                               cc.Item().Text(t => { t.Span(name + ": "); t.Span(state).FontColor(color).Bold(); });
                           }
                           // This block receives the raw values, not the normalized ones shown in
                           // the table, and each cycle gets its own fixed hex colour.
                           AddState("Физическое", phys, "#FF0000");
                           AddState("Эмоциональное", emo, "#228B22");
                           AddState("Интеллектуальное", intel, "#59B8FF");
                           AddState("Интуитивное", intu, "#C71585");
                       });

                    if (!string.IsNullOrWhiteSpace(recommendations))
                    {
                        col.Item()
                           .PaddingTop(12)
                           .Border(1).BorderColor(Colors.Grey.Lighten2)
                           .Padding(8)
                           .Column(cc =>
                           {
                               cc.Item().Text("Рекомендации").SemiBold().FontSize(12);
                               // Recommendations are trimmed and set one size smaller than the
                               // body text.
                               cc.Item().PaddingTop(4).Text(recommendations.Trim()).FontSize(10);
                           });
                    }
                });

                page.Footer().Row(r =>
                {
                    // The stamp takes all width left after the fixed 80-point page-number box.
                    r.RelativeItem(1).Text(FooterStamp()).FontSize(8).FontColor(Colors.Grey.Darken2);
                    r.ConstantItem(80).AlignRight().Text(t =>
                    {
                        t.Span("Стр. ").FontSize(9);
                        // CurrentPageNumber and TotalPages are placeholders QuestPDF fills
                        // separately on each rendered page.
                        t.CurrentPageNumber().FontSize(9);
                        t.Span(" / ").FontSize(9);
                        t.TotalPages().FontSize(9);
                    });
                });
            }));
        }
    }
}
