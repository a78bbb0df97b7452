/*
 * Builds the two astrology PDF reports with QuestPDF and writes each one to the caller's stream.
 * The druid report shows the tree and its description. The zodiac report adds an icon, the
 * temperament, a bordered fundamentals box, the description and an optional compatibility section.
 * Both reports share AstrologyPageFrame for the A4 size, margins, header and paged footer, and
 * both pass free text through AddAstrologyParagraphs. Blank optional fields produce no line.
 */
using System;
using Avalonia.Controls;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace BioRhythmApp
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// PDF «Друиды»: дерево по дате рождения и его описание.
        /// </summary>
        private static void GenerateAstrologyDruidsPdfReport(Stream output, string title, string personName, DateTime birth,
            string tree, string treeDesc)
        {
            // QuestPDF won't generate until a license is set, so each generator sets it itself and
            // works whichever one runs first.
            QuestPDF.Settings.License = LicenseType.Community;
            // A single page descriptor is used; content that overflows continues on further pages
            // with the same frame.
            Document.Create(doc => doc.Page(page =>
            {
                AstrologyPageFrame(page, title, personName, birth);
                page.Content().Column(col =>
                {
                    col.Item().Text("Дерево: " + tree).FontSize(14).SemiBold();
                    AddAstrologyParagraphs(col, treeDesc);
                });
            })).GeneratePdf(output);
        }

        /// <summary>
        /// PDF «Зодиак»: знак с иконкой, темперамент, тип психики, фундамент сущности (как на вкладке),
        /// описание знака и совместимость.
        /// </summary>
        private static void GenerateAstrologyZodiacPdfReport(Stream output, string title, string personName, DateTime birth,
            string zodiacName, string temperament, string psyche, string description, string? zodiacIconPath,
            string dominant, string stage, string overrideTemperament, string notes,
            string compatName, string compatBody)
        {
            QuestPDF.Settings.License = LicenseType.Community;
            Document.Create(doc => doc.Page(page =>
            {
                AstrologyPageFrame(page, title, personName, birth);
                page.Content().Column(col =>
                {
                    col.Item().Row(r =>
                    {
                        // Without an icon path the 48-point icon cell is left out and the text
                        // column takes the full row.
                        if (!string.IsNullOrWhiteSpace(zodiacIconPath))
                            r.ConstantItem(48).PaddingRight(8).Element(e =>
                            {
                                // Any exception from the image call is swallowed, which leaves the
                                // icon cell blank.
                                try { e.Image(zodiacIconPath).FitArea(); }
                                catch { }
                            });
                        r.RelativeItem().Column(c =>
                        {
                            c.Item().Text("Знак Зодиака: " + zodiacName).FontSize(14).SemiBold();
                            if (!string.IsNullOrWhiteSpace(temperament)) c.Item().Text("Темперамент: " + temperament);
                            if (!string.IsNullOrWhiteSpace(psyche)) c.Item().Text("Тип психики: " + psyche);
                        });
                    });

                    // The box has a 1-point light grey border and 8-point padding; its heading
                    // always shows, even when all four fields are blank.
                    col.Item().PaddingTop(10).Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).Column(c =>
                    {
                        c.Item().Text("Фундамент сущности").FontSize(12).SemiBold();
                        if (!string.IsNullOrWhiteSpace(dominant)) c.Item().Text("Доминирует: " + dominant);
                        if (!string.IsNullOrWhiteSpace(stage)) c.Item().Text("Астральное тело: " + stage);
                        if (!string.IsNullOrWhiteSpace(overrideTemperament)) c.Item().Text("Темперамент по методике: " + overrideTemperament);
                        if (!string.IsNullOrWhiteSpace(notes)) c.Item().Text(notes).FontColor(Colors.Grey.Darken2);
                    });

                    AddAstrologyParagraphs(col, description);

                    // The section is shown when either part has text; with a blank name the
                    // heading still reads «Совместимость — ».
                    if (!string.IsNullOrWhiteSpace(compatName) || !string.IsNullOrWhiteSpace(compatBody))
                    {
                        col.Item().PaddingTop(10).Text("Совместимость — " + compatName).FontSize(12).SemiBold();
                        AddAstrologyParagraphs(col, compatBody);
                    }
                });
            })).GeneratePdf(output);
        }

        // Общие поля, заголовок и нижний колонтитул с номерами страниц
        private static void AstrologyPageFrame(PageDescriptor page, string title, string personName, DateTime birth)
        {
            // A margin of 36 points is half an inch on every side.
            page.Size(PageSizes.A4);
            page.Margin(36);
            page.DefaultTextStyle(x => x.FontSize(11));
            page.Header().Column(col =>
            {
                col.Item().Text("Астрология").FontSize(18).SemiBold();
                col.Item().Text(title).FontSize(12).FontColor(Colors.Grey.Darken2);
                // For example, a birth on 5 March 1990 prints as «05.03.1990».
                col.Item().PaddingBottom(8).Text($"{personName} — {birth:dd.MM.yyyy}").FontColor(Colors.Grey.Darken2);
            });
            page.Footer().Row(r =>
            {
                r.RelativeItem().Text(FooterStamp()).FontSize(8).FontColor(Colors.Grey.Darken2);
                // This is a fixed 80-point right-aligned cell; QuestPDF fills in the current and
                // total page numbers at layout, giving for example «Стр. 2 / 3».
                r.ConstantItem(80).AlignRight().Text(t =>
                {
                    t.Span("Стр. ").FontSize(9);
                    t.CurrentPageNumber().FontSize(9);
                    t.Span(" / ").FontSize(9);
                    t.TotalPages().FontSize(9);
                });
            });
        }

        private static void AddAstrologyParagraphs(ColumnDescriptor col, string? text)
        {
            // Line endings are normalised to \n first, so CRLF and CR text split alike. Blank
            // lines are dropped and the rest are trimmed, so "A\r\n\r\n B " gives two paragraphs,
            // "A" and "B"; null text gives none.
            foreach (var p in (text ?? "").ReplaceLineEndings("\n").Split('\n'))
                if (!string.IsNullOrWhiteSpace(p)) col.Item().PaddingTop(6).Text(p.Trim());
        }
    }
}
