/*
 * Two static report builders render A4 PDFs with QuestPDF and write them to a stream the caller
 * supplies. Each one cuts labelled sections out of a plain-text export and lays out a header, a
 * content column and a footer with a stamp and a page counter. Content blocks appear only when
 * their section text, or the chart image path, is non-blank. The secondary report finds its
 * sections with a local Slice helper that stops at the first blank line. The moon report uses
 * ExtractSection with the following label as the end boundary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Microsoft.Data.Sqlite;
using Avalonia.Media.Imaging;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using ReactiveUI;
using Colors = QuestPDF.Helpers.Colors;

namespace BioRhythmApp
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the secondary report from exportPlain; title is shown only when no headline
        /// section is found, and chartImagePath may be blank to leave out the chart.
        /// </summary>
        private static void GenerateSecondaryPdfReport(
                Stream output,
                string title,
                string exportPlain,
                string chartImagePath)
        {
            // Returns the trimmed text after the first case-insensitive match of head, up to the
            // next "\n\n" or the end of src. For example, "Сводка: abc\n\nX" with head "Сводка:"
            // gives "abc". A missing label gives an empty string, which hides the matching block
            // further down.
            string Slice(string src, string head)
            {
                int i = src.IndexOf(head, StringComparison.OrdinalIgnoreCase);
                if (i < 0) return string.Empty;
                i += head.Length;
                // Indexing from i, this returns either -1 or a value of at least i, so the check
                // on the next line only tells "found" from "not found".
                int next = src.IndexOf("\n\n", i, StringComparison.Ordinal);
                string raw = next >= i ? src.Substring(i, next - i) : src[i..];
                return raw.Trim();
            }

            // Each label is searched for across the whole export on its own, so the order of
            // sections in the text does not matter, but the first match wins if a label text also
            // appears earlier.
            string headline = Slice(exportPlain, "Заголовок:");
            string summary = Slice(exportPlain, "Сводка:");
            string measures = Slice(exportPlain, "Показатели:");
            string lived = Slice(exportPlain, "Прожито дней:");
            string note = Slice(exportPlain, "Примечание:");

            // The license is a process-wide QuestPDF setting and is set on every call, before the
            // document is generated.
            QuestPDF.Settings.License = LicenseType.Community;

            Document.Create(doc =>
            {
                doc.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(36);
                    page.DefaultTextStyle(x => x.FontSize(11));

                    page.Header().Column(col =>
                    {
                        col.Item().Text("Ментальные ритмы").FontSize(18).SemiBold();
                        // Falls back to the caller's title when the export has no headline or a
                        // blank one.
                        col.Item().Text(string.IsNullOrWhiteSpace(headline) ? title : headline)
                            .FontSize(12).FontColor(Colors.Grey.Darken2);
                    });

                    page.Content().Column(col =>
                    {
                        if (!string.IsNullOrWhiteSpace(summary))
                        {
                            col.Item().PaddingTop(6).Element(e => TextWithColoredArrow(e, summary));
                        }

                        if (!string.IsNullOrWhiteSpace(measures))
                        {
                            col.Item().PaddingTop(10).Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).Column(c2 =>
                            {
                                c2.Item().Text("Показатели").FontSize(12).SemiBold();
                                c2.Item().Table(table =>
                                {
                                    // Five columns: dot marker, name, percent, arrow and day.
                                    // Every accepted measure line must add exactly five cells, or
                                    // later rows would shift across columns.
                                    table.ColumnsDefinition(c =>
                                    {
                                        // The three constant columns take 100 pt in total. The two
                                        // relative columns split what is left 3:2, so 400 pt left
                                        // gives 240 pt to the name and 160 pt to the day.
                                        c.ConstantColumn(16);
                                        c.RelativeColumn(3);
                                        c.ConstantColumn(58);
                                        c.ConstantColumn(26);
                                        c.RelativeColumn(2);
                                    });
                                    // Line endings are made uniform first so that "\r\n" exports
                                    // split the same way as "\n" ones. The same measures text is
                                    // walked again further down for the state rows.
                                    foreach (var raw in measures.ReplaceLineEndings("\n").Split('\n'))
                                    {
                                        // Lines that TryParseCycleLine rejects add no cells at all,
                                        // which keeps the row alignment intact.
                                        if (TryParseCycleLine(raw, out var name, out var pct, out var arrow, out var day))
                                        {
                                            // The dot colour is chosen from the parsed name, and
                                            // the arrow colour on the arrow cell is chosen from
                                            // the arrow text, even when that text is blank.
                                            table.Cell().Element(CellCenter).Text("●").FontColor(PeriodDotColor(name)).FontSize(9);
                                            table.Cell().Element(Cell).Text(name);
                                            table.Cell().Element(CellRight).Text(pct);
                                            // Blank arrow and day values still produce a cell,
                                            // holding a single space, so the row keeps all five of
                                            // its cells.
                                            table.Cell().Element(CellCenter).Text(string.IsNullOrWhiteSpace(arrow) ? " " : arrow).FontColor(ArrowColorHex(arrow));
                                            table.Cell().Element(Cell).Text(string.IsNullOrWhiteSpace(day) ? " " : day);
                                        }
                                    }
                                });
                            });
                        }

                        // A blank path skips both the chart heading and the image.
                        if (!string.IsNullOrWhiteSpace(chartImagePath))
                        {
                            col.Item().PaddingTop(10).Text("График (текущий диапазон)").FontSize(12).SemiBold();
                            col.Item().PaddingTop(6).Element(e =>
                            {
                                // If loading or placing the image throws, a grey placeholder line
                                // takes its place, so the rest of the PDF is still generated.
                                try { e.Image(chartImagePath).FitWidth(); }
                                catch { e.Text("Не удалось вставить изображение графика").FontColor(Colors.Grey.Darken1); }
                            });
                        }

                        // The block is added when either value is present; each line inside it is
                        // added only when its own value is non-blank.
                        if (!string.IsNullOrWhiteSpace(lived) || !string.IsNullOrWhiteSpace(note))
                        {
                            col.Item().PaddingTop(10).Column(cc =>
                            {
                                if (!string.IsNullOrWhiteSpace(lived))
                                    cc.Item().Text("Прожито дней: " + lived).Italic().FontColor(Colors.Grey.Darken2);
                                if (!string.IsNullOrWhiteSpace(note))
                                    cc.Item().PaddingTop(4).Text(note).FontColor(Colors.Grey.Darken2);
                            });
                        }

                        if (!string.IsNullOrWhiteSpace(measures))
                        {
                            // Second pass over measures: each trimmed line is matched by an
                            // ordinal, case-sensitive prefix and goes to at most one of the three
                            // values because of the else-if chain. If two lines share a prefix,
                            // the later one overwrites the earlier.
                            double? parsed2 = null, parsed3 = null, parsed4 = null;
                            foreach (var raw in measures.ReplaceLineEndings("\n").Split('\n'))
                            {
                                var t = raw.Trim();
                                if (t.StartsWith("2-й", StringComparison.Ordinal)) parsed2 = ParsePercentValue(t);
                                else if (t.StartsWith("3-й", StringComparison.Ordinal)) parsed3 = ParsePercentValue(t);
                                else if (t.StartsWith("4-й", StringComparison.Ordinal)) parsed4 = ParsePercentValue(t);
                            }
                            // A prefix that never matched stays null and becomes 0 here, so its
                            // row is still drawn, with a value of 0, rather than left out.
                            double val2 = parsed2.GetValueOrDefault();
                            double val3 = parsed3.GetValueOrDefault();
                            double val4 = parsed4.GetValueOrDefault();

                            col.Item().PaddingTop(12).Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).Column(cc =>
                            {
                                cc.Item().Text("Состояния").FontSize(12).SemiBold();

                                // Labels and hex colours are fixed per row, and the three rows are
                                // always added in this order whenever measures is non-blank.
                                AddCompatDotRow("2-й ментальный (49)", val2, "#1E90FF", cc);
                                AddCompatDotRow("3-й ментальный (74)", val3, "#0000FF", cc);
                                AddCompatDotRow("4-й ментальный (110)", val4, "#8A2BE2", cc);
                            });
                        }
                    });

                    page.Footer().Row(r =>
                    {
                        // The stamp text takes the remaining width, and the page counter sits in a
                        // fixed 80 pt column on the right.
                        r.RelativeItem().Text(FooterStamp()).FontSize(8).FontColor(Colors.Grey.Darken2);
                        r.ConstantItem(80).AlignRight().Text(t =>
                        {
                            t.Span("Стр. ").FontSize(9);
                            // QuestPDF fills in the current page and total page numbers during
                            // layout, so the counter stays correct when the content runs onto more
                            // pages.
                            t.CurrentPageNumber().FontSize(9);
                            t.Span(" / ").FontSize(9);
                            t.TotalPages().FontSize(9);
                        });
                    });
                });
            }).GeneratePdf(output);
        }
        /// <summary>
        /// Builds the moon report. moonGlyphImagePath is optional, and without it the facts list
        /// takes the full width of its row.
        /// </summary>
        private static void GenerateMoonPdfReport(
                Stream output,
                string title,
                string exportPlain,
                string chartImagePath,
                string? moonGlyphImagePath = null)
        {
            QuestPDF.Settings.License = LicenseType.Community;

            // Each section is taken between its own label and the next one. Facts is the last
            // section and is given null as its end label.
            string events = ExtractSection(exportPlain, "События:", "Влияние и рекомендации:");
            string influence = ExtractSection(exportPlain, "Влияние и рекомендации:", "Факты:");
            string facts = ExtractSection(exportPlain, "Факты:", null);

            Document.Create(doc =>
            {
                doc.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(36);
                    page.DefaultTextStyle(x => x.FontSize(11));

                    page.Header().Column(col =>
                    {
                        col.Item().Text("Луна").FontSize(18).SemiBold();
                        // Unlike the secondary report, the caller's title is always used here.
                        col.Item().Text(title).FontSize(12).FontColor(Colors.Grey.Darken2);
                    });

                    page.Content().Column(col =>
                    {
                        if (!string.IsNullOrWhiteSpace(events))
                        {
                            col.Item().Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).Column(c2 =>
                            {
                                c2.Item().Text("События").FontSize(12).SemiBold();
                                foreach (var t in events.ReplaceLineEndings("\n").Split('\n'))
                                {
                                    // Any mix of leading bullets, spaces and tabs is removed, and
                                    // a single "• " is added back, so "\t•• text" becomes "• text"
                                    // and bullets already in the source are not doubled. Lines
                                    // that are blank after trimming are dropped.
                                    var line = t.TrimStart('•', ' ', '\t');
                                    if (!string.IsNullOrWhiteSpace(line)) c2.Item().Text("• " + line);
                                }
                            });
                        }

                        if (!string.IsNullOrWhiteSpace(influence))
                        {
                            col.Item().PaddingTop(10).Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).Column(c2 =>
                            {
                                c2.Item().Text("Влияние и рекомендации").FontSize(12).SemiBold();
                                foreach (var t in influence.ReplaceLineEndings("\n").Split('\n'))
                                {
                                    // Same bullet normalisation as for events, applied to the
                                    // influence section.
                                    var line = t.TrimStart('•', ' ', '\t');
                                    if (!string.IsNullOrWhiteSpace(line)) c2.Item().Text("• " + line);
                                }
                            });
                        }

                        // A blank path leaves out both the heading and the image.
                        if (!string.IsNullOrWhiteSpace(chartImagePath))
                        {
                            col.Item().PaddingTop(10).Text("График освещённости (текущий диапазон)").FontSize(12).SemiBold();
                            col.Item().PaddingTop(6).Element(e =>
                            {
                                // An image that fails to load or place is swapped for grey text
                                // instead of stopping PDF generation.
                                try { e.Image(chartImagePath).FitWidth(); }
                                catch { e.Text("Не удалось вставить изображение графика").FontColor(Colors.Grey.Darken1); }
                            });
                        }

                        if (!string.IsNullOrWhiteSpace(facts))
                        {
                            // The facts box is a row with a single relative item, which holds the
                            // heading and a nested row for the glyph and the list.
                            col.Item().PaddingTop(10).Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).Row(row =>
                            {
                                row.RelativeItem().Column(c2 =>
                                {
                                    c2.Item().Text("Факты").FontSize(12).SemiBold();
                                    c2.Item().Row(r2 =>
                                    {
                                        // The 40 pt glyph column is reserved only when a path is
                                        // given.
                                        if (!string.IsNullOrWhiteSpace(moonGlyphImagePath))
                                        {
                                            r2.ConstantItem(40).Element(e =>
                                            {
                                                // FitArea scales the glyph to fit both dimensions of
                                                // its cell. The empty catch leaves the 40 pt column
                                                // blank if the image cannot be loaded.
                                                try { e.Image(moonGlyphImagePath).FitArea(); }
                                                catch { }
                                            });
                                        }
                                        r2.RelativeItem().Column(list =>
                                        {
                                            // Fact lines get the same trim-and-rebullet treatment
                                            // as the other sections.
                                            foreach (var t in facts.ReplaceLineEndings("\n").Split('\n'))
                                            {
                                                var line = t.TrimStart('•', ' ', '\t');
                                                if (!string.IsNullOrWhiteSpace(line)) list.Item().Text("• " + line);
                                            }
                                        });
                                    });
                                });
                            });
                        }
                    });

                    // The footer layout matches the secondary report: stamp on the left, "page /
                    // total" on the right.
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
}
