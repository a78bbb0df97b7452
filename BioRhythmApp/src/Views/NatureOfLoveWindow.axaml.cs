/*
 * Shows a fixed text window with three actions: close, open the full text, and save a copy. The
 * save handler walks the controls under ContentRoot into one ordered list of header and body text
 * blocks. It renders that list three ways (plain text, an HTML page and a QuestPDF document), and
 * each puts a "more" link after the first non-blank body line. A save picker chooses the target,
 * and the lowercase file extension picks which rendering is written. Failures to open or save are
 * shown in an InfoDialogWindow and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Markup.Xaml;
using Avalonia.LogicalTree;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace BioRhythmApp.Views;

public partial class NatureOfLoveWindow : Window
{
    public NatureOfLoveWindow()
    {
        // Loads the XAML, which creates the named controls that TitleText lookup and ContentRoot
        // rely on during saving.
        InitializeComponent();
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnDetailsClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            // The path is built from the application base directory, so the lookup does not depend
            // on the current working directory.
            var filePath = Path.Combine(AppContext.BaseDirectory, "Assets", "Text", "Любовь.html");
            if (File.Exists(filePath))
            {
                // UseShellExecute hands the HTML file to the operating system's default handler;
                // without it the process start would try to run the file as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            }
            else
            {
                // A missing file is reported in a dialog and no exception is raised.
                var info = new InfoDialogWindow();
                info.SetContent("Файл не найден", "Полный текст недоступен. Файл Любовь.html не найден в папке Assets/Text.");
                info.ShowDialog(this);
            }
        }
        catch (Exception ex)
        {
            // Catches failures from the shell launch, for example when no application is
            // associated with the file type.
            var error = new InfoDialogWindow();
            error.SetContent("Ошибка", $"Не удалось открыть файл: {ex.Message}");
            error.ShowDialog(this);
        }
    }

    /// <summary>
    /// This is an async void event handler, so the surrounding try is the only place its exceptions
    /// are handled.
    /// </summary>
    private async void OnSaveClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            // This single link target is shared by the plain, HTML and PDF renderings.
            const string moreUrl = "https://books.example/library/volume1/index.html#p=107";

            // Собираем содержимое из визуального дерева
            var title = this.FindControl<TextBlock>("TitleText")?.Text ?? "Природа любви в биоритмологии";
            // The list keeps document order, and isHeader selects heading or paragraph formatting
            // later. The title above falls back to the fixed text only when TitleText is missing
            // or its Text is null, not when it is empty.
            var blocks = new List<(bool isHeader, string text)>();

            // Depth-first recursion over container controls. Any node that matches no case,
            // including null, is skipped, so its text never reaches the output.
            void Collect(object? node)
            {
                switch (node)
                {
                    case TextBlock tb:
                    {
                        var txt = ExtractText(tb);
                        if (!string.IsNullOrWhiteSpace(txt))
                        {
                            // Example: a regular-weight TextBlock at size 16 counts as a header, a
                            // bold one at 12 counts as a header, and a normal one at 14 is body
                            // text.
                            var isHeader = tb.FontWeight is Avalonia.Media.FontWeight.Bold or Avalonia.Media.FontWeight.SemiBold || tb.FontSize >= 16;
                            blocks.Add((isHeader, txt));
                        }
                        break;
                    }
                    // In Avalonia, Expander derives from ContentControl. This case comes before
                    // the general ContentControl case so the header is recorded before the content
                    // is walked.
                    case Expander exp:
                    {
                        var header = exp.Header?.ToString();
                        if (!string.IsNullOrWhiteSpace(header)) blocks.Add((true, header!.Trim()));
                        Collect(exp.Content);
                        break;
                    }
                    // A Border without a child matches none of the cases and contributes nothing.
                    case Border b when b.Child is not null:
                        Collect(b.Child);
                        break;
                    case Panel p:
                        // Children are visited in collection order, which becomes the order of the
                        // output.
                        foreach (var child in p.Children) Collect(child);
                        break;
                    case ContentControl c:
                        Collect(c.Content);
                        break;
                }
            }

            // ContentRoot is the only starting point, so nothing outside it is saved.
            Collect(ContentRoot);

            // Простая текстовая версия
            var sbPlain = new StringBuilder();
            // Flags whether the first body block, the one that carries the link, has been written
            // yet.
            var firstContent = false;
            foreach (var (isHeader, text) in blocks)
            {
                if (string.IsNullOrWhiteSpace(text)) continue;
                // Only the first body block is split line by line to attach the link. Headers and
                // later body blocks are appended whole, each followed by a blank line.
                if (!isHeader && !firstContent)
                {
                    // CRLF and lone CR are normalised to LF, so splitting on '\n' yields the same
                    // lines on any platform.
                    var lines = text.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
                    var firstLine = false;
                    foreach (var l in lines)
                    {
                        var line = l.TrimEnd();
                        // Example: for "\nAlpha\nBeta", the empty first line is copied as is,
                        // "Alpha" receives the link suffix, and "Beta" is copied unchanged.
                        if (!firstLine && !string.IsNullOrWhiteSpace(line))
                        {
                            sbPlain.AppendLine($"{line} Подробнее: {moreUrl}");
                            firstLine = true;
                        }
                        else
                        {
                            sbPlain.AppendLine(line);
                        }
                    }
                    sbPlain.AppendLine();
                    firstContent = true;
                }
                else
                {
                    sbPlain.AppendLine(text);
                    sbPlain.AppendLine();
                }
            }
            // TrimEnd removes the blank lines appended after the last block.
            var plain = sbPlain.ToString().TrimEnd();

            // HTML версия
            var sbHtml = new StringBuilder();
            // The title is HTML-encoded in both the head title and the h2 heading, so markup
            // characters in it display literally.
            sbHtml.Append("<html><head><meta charset=\"utf-8\"><title>").Append(HtmlEncode(title)).Append("</title>");
            sbHtml.Append("<style>body{font-family:sans-serif;line-height:1.55} main{max-width:820px;margin:0 auto} h2{text-align:center} h3{margin:14px 0 8px} p{margin:0 0 10px}</style></head><body>");
            sbHtml.Append("<main>");
            sbHtml.Append("<h2>").Append(HtmlEncode(title)).Append("</h2>");
            // The flag is reset so the HTML pass places its own link independently of the
            // plain-text pass.
            firstContent = false;
            foreach (var (isHeader, text) in blocks)
            {
                if (string.IsNullOrWhiteSpace(text)) continue;
                var lines = text.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
                if (isHeader)
                {
                    sbHtml.Append("<h3>").Append(HtmlEncode(text.Trim())).Append("</h3>");
                }
                else
                {
                    foreach (var l in lines)
                    {
                        var line = l.TrimEnd();
                        // Blank lines are dropped, and each remaining line becomes its own
                        // paragraph, so line breaks inside a block turn into paragraph breaks.
                        if (string.IsNullOrWhiteSpace(line)) continue;
                        if (!firstContent)
                        {
                            // The URL is encoded as well, because it sits inside a quoted href
                            // attribute.
                            sbHtml.Append("<p>")
                                  .Append(HtmlEncode(line)).Append(" ")
                                  .Append("<a href=\"").Append(HtmlEncode(moreUrl)).Append("\" target=\"_blank\">Подробнее…</a>")
                                  .Append("</p>");
                            firstContent = true;
                        }
                        else
                        {
                            sbHtml.Append("<p>").Append(HtmlEncode(line)).Append("</p>");
                        }
                    }
                }
            }
            sbHtml.Append("</main>");
            sbHtml.Append("</body></html>");
            var html = sbHtml.ToString();

            var filters = new List<FilePickerFileType>
            {
                new("PDF") { Patterns = new[] { "*.pdf" } },
                new("HTML") { Patterns = new[] { "*.html", "*.htm" } },
                new("Текст") { Patterns = new[] { "*.txt" } }
            };

            // The suggested name ends in .pdf with the current date in yyyy-MM-dd form, but the
            // user may pick another filter or extension.
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Сохранить документ",
                SuggestedFileName = $"Природа любви — {DateTime.Now:yyyy-MM-dd}.pdf",
                FileTypeChoices = filters
            });

            // The picker returns null when the user cancels, and then nothing is written.
            if (file is null) return;

            // Example: "Notes.HTM" becomes ".htm" and selects HTML. Any other extension, or none
            // at all, falls through to plain text.
            var ext = Path.GetExtension(file.Name).ToLowerInvariant();
            // The stream is declared before the writers, so each writer is disposed and flushed
            // first and the stream is closed afterwards.
            await using var stream = await file.OpenWriteAsync();

            if (ext == ".pdf")
            {
                // QuestPDF requires a license type to be set before a document is generated.
                QuestPDF.Settings.License = LicenseType.Community;
                var doc = Document.Create(container =>
                {
                    container.Page(page =>
                    {
                        page.Size(PageSizes.A4);
                        page.Margin(36);
                        page.DefaultTextStyle(x => x.FontSize(11));

                        page.Header()
                            .Text(title)
                            .FontSize(18).SemiBold();

                        page.Content().Column(col =>
                        {
                            // The empty-list placeholder applies only when nothing was collected
                            // at all. Blocks that are whitespace-only are skipped below and leave
                            // the column empty.
                            if (blocks.Count == 0)
                            {
                                col.Item().Text("Содержимое недоступно.").FontColor(QuestPDF.Helpers.Colors.Grey.Darken2);
                                return;
                            }

                            // A local flag separate from the outer one, scoped to this layout
                            // callback.
                            var firstContent = false;
                            foreach (var (isHeader, text) in blocks)
                            {
                                if (string.IsNullOrWhiteSpace(text)) continue;

                                if (isHeader)
                                {
                                    col.Item().PaddingTop(8).Text(text).FontSize(14).SemiBold();
                                    continue;
                                }

                                var lines = text.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
                                var firstLine = false;
                                foreach (var l in lines)
                                {
                                    var line = l.TrimEnd();
                                    if (string.IsNullOrWhiteSpace(line)) continue;
                                    // firstLine resets for each block, but firstContent stays set
                                    // after the first link. Together they limit the hyperlink to a
                                    // single line in the whole document.
                                    if (!firstContent && !firstLine)
                                    {
                                        // The whole column item is wrapped in the hyperlink, so
                                        // the line text is clickable as well as the blue "more"
                                        // span.
                                        col.Item().Hyperlink(moreUrl).Text(t =>
                                        {
                                            t.Span(line);
                                            t.Span(" ");
                                            t.Span("Подробнее…").FontColor(QuestPDF.Helpers.Colors.Blue.Medium);
                                        });
                                        firstLine = true;
                                        firstContent = true;
                                    }
                                    else
                                    {
                                        col.Item().Text(line);
                                    }
                                }
                            }
                        });

                        // Renders a "page N / total" footer using QuestPDF's page-number
                        // placeholders.
                        page.Footer().AlignRight().Text(t =>
                        {
                            t.Span("Стр. ").FontSize(9);
                            t.CurrentPageNumber().FontSize(9);
                            t.Span(" / ").FontSize(9);
                            t.TotalPages().FontSize(9);
                        });
                    });
                });

                doc.GeneratePdf(stream);
            }
            else if (ext == ".html" || ext == ".htm")
            {
                // leaveOpen keeps the stream open for its own await using, while disposing the
                // writer still flushes the UTF-8 text.
                await using var writer = new StreamWriter(stream, Encoding.UTF8, leaveOpen: true);
                await writer.WriteAsync(html);
            }
            else
            {
                await using var writer = new StreamWriter(stream, Encoding.UTF8, leaveOpen: true);
                // A placeholder is written when the plain rendering is empty, so the saved file is
                // never blank.
                await writer.WriteAsync(string.IsNullOrWhiteSpace(plain) ? "Содержимое недоступно." : plain);
            }
        }
        catch (Exception ex)
        {
            var err = new InfoDialogWindow();
            err.SetContent("Ошибка", $"Не удалось сохранить файл: {ex.Message}");
            // The error dialog is awaited, so the handler ends only after the user closes it.
            await err.ShowDialog(this);
        }
    }

    /// <summary>
    /// Returns trimmed text with LF line breaks, or an empty string when the block has no usable
    /// text.
    /// </summary>
    private static string ExtractText(TextBlock tb)
    {
        // A non-blank Text property takes priority. Inlines are read only when Text is null or
        // whitespace.
        if (!string.IsNullOrWhiteSpace(tb.Text))
            return tb.Text.Trim();

        if (tb.Inlines is not null && tb.Inlines.Count > 0)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var inline in tb.Inlines)
            {
                switch (inline)
                {
                    case Run r:
                        sb.Append(r.Text);
                        break;
                    case Bold b:
                        // Only Run elements directly inside Bold are read, so deeper nested
                        // inlines inside it are skipped.
                        foreach (var boldInline in b.Inlines)
                            if (boldInline is Run boldRun) sb.Append(boldRun.Text);
                        break;
                    case LineBreak:
                        sb.Append('\n');
                        break;
                    default:
                    {
                        // Reflection reads a public string Text property from any other inline
                        // type. Types without one add nothing.
                        var text = inline.GetType().GetProperty("Text")?.GetValue(inline) as string;
                        if (!string.IsNullOrEmpty(text)) sb.Append(text);
                        break;
                    }
                }
            }
            // Line breaks are normalised in the same way the rendering passes expect before they
            // split lines.
            return sb.ToString().Replace("\r\n", "\n").Replace("\r", "\n").Trim();
        }

        return string.Empty;
    }

    /// <summary>
    /// Delegates to WebUtility.HtmlEncode, which escapes characters such as &lt;, &gt;, &amp; and
    /// quotes.
    /// </summary>
    private static string HtmlEncode(string text)
        => WebUtility.HtmlEncode(text);
}
