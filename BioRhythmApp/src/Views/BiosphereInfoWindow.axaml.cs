/*
 * Shows reference text in a window and saves it as PDF, HTML or plain text. SetContent puts the
 * text into the ContentText block, and OnSaveClick reads it back from that same block. OnSaveClick
 * then asks the user for a file and writes the text in the format given by that file's extension.
 * Any error while writing is reported in a message box.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

namespace BioRhythmApp.Views
{
    public partial class BiosphereInfoWindow : Window
    {
        /// <summary>
        /// InitializeComponent loads the markup that creates ContentText, so it must run before
        /// SetContent or OnSaveClick can find that control.
        /// </summary>
        public BiosphereInfoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If no control named ContentText is found, the call silently does nothing.
        /// </summary>
        public void SetContent(string text)
        {
            var tb = this.FindControl<TextBlock>("ContentText");
            if (tb != null) tb.Text = text;
        }

        private void OnClose(object? sender, RoutedEventArgs e) => Close();

        private async void OnSaveClick(object? sender, RoutedEventArgs e)
        {
            // Falls back to an empty string when the control or its text is null, so every format
            // below writes at least an empty document.
            var content = (this.FindControl<TextBlock>("ContentText")?.Text) ?? string.Empty;
            var defaultFileName = $"Биосфера Земли — справка — {DateTime.Now:yyyy-MM-dd}.pdf";

            var fileTypes = new List<FilePickerFileType>
            {
                new FilePickerFileType("PDF") { Patterns = new[] { "*.pdf" } },
                new FilePickerFileType("HTML") { Patterns = new[] { "*.html", "*.htm" } },
                new FilePickerFileType("Текст") { Patterns = new[] { "*.txt" } },
            };

            var saveOptions = new FilePickerSaveOptions
            {
                Title = "Сохранить справку",
                SuggestedFileName = defaultFileName,
                FileTypeChoices = fileTypes
            };

            var file = await StorageProvider.SaveFilePickerAsync(saveOptions);
            // A null result means the user cancelled the picker, so no file is created.
            if (file is null) return;

            // The format follows the typed file name, not the chosen filter: lower-casing sends
            // ".PDF" to the PDF branch, and any other extension, or none, is written as plain
            // text.
            var ext = Path.GetExtension(file.Name).ToLowerInvariant();
            try
            {
                await using var stream = await file.OpenWriteAsync();
                if (ext == ".pdf")
                {
                    // Generate PDF using QuestPDF
                    QuestPDF.Settings.License = LicenseType.Community;
                    var title = "Биосфера Земли — справка";
                    var document = Document.Create(doc =>
                    {
                        doc.Page(page =>
                        {
                            page.Size(QuestPDF.Helpers.PageSizes.A4);
                            page.Margin(36);
                            page.DefaultTextStyle(x => x.FontSize(11));

                            page.Header().Text(title).FontSize(16).SemiBold();

                            page.Content().Column(col =>
                            {
                                // Line endings are normalised first, so "a\r\n\r\nb" and "a\n\nb"
                                // both split into "a", "" and "b", one column item per line.
                                var lines = (content ?? string.Empty).ReplaceLineEndings("\n").Split('\n');
                                foreach (var ln in lines)
                                {
                                    var line = ln.TrimEnd();
                                    // A blank line becomes a single space rather than empty text,
                                    // so its item still holds a line's height and the gap between
                                    // paragraphs stays.
                                    if (string.IsNullOrWhiteSpace(line))
                                        col.Item().Text(" ");
                                    else
                                        col.Item().Text(line);
                                }
                            });

                            // QuestPDF fills in the current page and the total page count on each
                            // page, giving "Стр. 2 / 5".
                            page.Footer().AlignRight().Text(t =>
                            {
                                t.Span("Стр. ").FontSize(9);
                                t.CurrentPageNumber().FontSize(9);
                                t.Span(" / ").FontSize(9);
                                t.TotalPages().FontSize(9);
                            });
                        });
                    });

                    document.GeneratePdf(stream);
                }
                else if (ext == ".html" || ext == ".htm")
                {
                    // Simple HTML with UTF-8
                    using var writer = new StreamWriter(stream);
                    // The encoded text escapes characters such as < and &, and pre-wrap keeps the
                    // original line breaks and spacing without adding br tags.
                    var html = "<html><head><meta charset=\"utf-8\"><title>Биосфера Земли — справка</title>" +
                               "<style>body{font-family:sans-serif;line-height:1.5;white-space:pre-wrap}</style>" +
                               "</head><body><h2>Биосфера Земли — справка</h2>" +
                               "<div>" + EncodeHtml(content) + "</div></body></html>";
                    await writer.WriteAsync(html);
                }
                else
                {
                    // Plain text UTF-8
                    using var writer = new StreamWriter(stream, Encoding.UTF8, -1, leaveOpen: true);
                    // Encoding.UTF8 writes a byte-order mark before the text, and a buffer size of
                    // -1 selects the default. leaveOpen lets the outer await using close the
                    // stream.
                    await writer.WriteAsync(content);
                }
            }
            catch (Exception ex)
            {
                // Failures while opening or writing the stream are shown with the exception
                // message. They are not rethrown, because exceptions from an async void handler
                // would otherwise escape to the UI thread.
                var box = MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard(
                    new MessageBoxStandardParams
                    {
                        ContentTitle = "Ошибка",
                        ContentMessage = "Не удалось сохранить файл:\n" + ex.Message,
                        ButtonDefinitions = ButtonEnum.Ok,
                        Icon = MsBox.Avalonia.Enums.Icon.Error
                    });
                await box.ShowAsync();
            }
        }

        internal static string EncodeHtml(string t) => WebUtility.HtmlEncode(t);
    }
}
