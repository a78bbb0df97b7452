/*
 * Loads a bundled Russian help text into ContentText when the window is built and binds the window
 * to itself so the view shows that text. The save handler asks for a target file, picks PDF, HTML
 * or plain text from the chosen extension and writes ContentText into the opened stream. Load
 * failures put a fallback message in ContentText, and save failures are reported in an error
 * dialog instead of propagating.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;   // важно: новые IStorageProvider/IStorageFile
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Avalonia.Platform;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;


namespace BioRhythmApp.Views
{
    public partial class RetrogradeInfoWindow : Window
    {
        public RetrogradeInfoWindow()
        {
            InitializeComponent();
            // Loading runs after InitializeComponent, so the XAML controls already exist when
            // ContentText is first assigned.
            LoadContentFromResource();
            // DataContext is set after the text is loaded; ContentText (RetrogradeInfoWindow.ContentText.cs)
            // notifies its changes, so later assignments show too.
            DataContext = this; // TextBlock Text={Binding ContentText}
        }

        private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();

        // Сохранение как файл: PDF | HTML | TXT
        private async void OnSaveClick(object? sender, RoutedEventArgs e)
        {
            // Типы файлов в новом API
            var fileTypes = new List<FilePickerFileType>
            {
                new FilePickerFileType("PDF") { Patterns = new[] { "*.pdf" } },
                new FilePickerFileType("HTML") { Patterns = new[] { "*.html", "*.htm" } },
                new FilePickerFileType("Текст") { Patterns = new[] { "*.txt" } }
            };

            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Сохранить справку",
                SuggestedFileName = $"Ретроградный Меркурий — {DateTime.Now:yyyy-MM-dd}.pdf",
                FileTypeChoices = fileTypes
            });

            // The picker gives null when the user cancels, so nothing is opened or written.
            if (file is null) return;

            // Определяем формат по расширению
            var ext = Path.GetExtension(file.Name).ToLowerInvariant();

            // The try block also covers OpenWriteAsync, so a file that cannot be opened reaches
            // the same error dialog as a failed write.
            try
            {
                // The stream stays open through whichever branch runs and is disposed when the try
                // block exits.
                await using var stream = await file.OpenWriteAsync();

                // The extension was lowercased, so "Note.PDF" takes this branch; an unlisted
                // extension or none, such as "note", falls through to the plain-text branch.
                if (ext == ".pdf")
                {
                    // === PDF через QuestPDF ===
                    // Community-лицензия (для распространения/монетизации возможно нужна коммерческая)
                    QuestPDF.Settings.License = LicenseType.Community;

                    string title = "Ретроградный Меркурий — полезная информация";
                    // A null ContentText becomes empty, and splitting "" yields one empty line, so
                    // the PDF still gets a page with a single blank item.
                    string body = ContentText ?? string.Empty;

                    // The document is described through nested callbacks and then rendered in one
                    // call into the picker's stream.
                    QuestPDF.Fluent.Document.Create(container =>
                    {
                        container.Page(page =>
                        {
                            page.Size(PageSizes.A4);
                            page.Margin(36);
                            page.DefaultTextStyle(x => x.FontSize(11));

                            page.Header().Text(title).FontSize(16).SemiBold();

                            page.Content().Column(col =>
                            {
                                // разделяем по абзацам
                                foreach (var line in body.ReplaceLineEndings("\n").Split('\n'))
                                {
                                    // Trailing spaces are trimmed, and a blank line becomes a
                                    // single-space item so it keeps a line's height as a paragraph
                                    // gap; "a\r\n\r\nb" normalises to "a\n\nb" and yields items
                                    // "a", " ", "b".
                                    var clean = line.TrimEnd();
                                    if (string.IsNullOrWhiteSpace(clean))
                                        col.Item().Text(" ");
                                    else
                                        col.Item().Text(clean);
                                }
                            });

                            // The footer reads "Стр. 2 / 5" style text, with both numbers filled
                            // in by QuestPDF while the pages are laid out.
                            page.Footer().AlignRight().Text(t =>
                            {
                                t.Span("Стр. ").FontSize(9);
                                t.CurrentPageNumber().FontSize(9);
                                t.Span(" / ").FontSize(9);
                                t.TotalPages().FontSize(9);
                            });
                        });
                    }).GeneratePdf(stream);
                }
                else if (ext == ".html" || ext == ".htm")
                {
                    // StreamWriter encodes UTF-8 by default, which matches the charset declared in
                    // the page head.
                    using var writer = new StreamWriter(stream);
                    // The text is HTML-encoded so characters like < and & stay literal, and the
                    // pre-wrap style keeps its line breaks without adding br tags.
                    await writer.WriteAsync(
                        "<html><head><meta charset=\"utf-8\"><title>Ретроградный Меркурий</title>" +
                        "<style>body{font-family:sans-serif;line-height:1.5;white-space:pre-wrap}</style>" +
                        "</head><body>" +
                        "<h2>Ретроградный Меркурий — полезная информация</h2>" +
                        $"<div>{Escape(ContentText ?? string.Empty)}</div>" +
                        "</body></html>"
                    );
                }
                else
                {
                    // .txt
                    using var writer = new StreamWriter(stream);
                    // A null ContentText is written as an empty string, producing an empty file.
                    await writer.WriteAsync(ContentText ?? "");
                }
            }
            catch (Exception ex)
            {
                var box = MessageBoxManager.GetMessageBoxStandard(
                                new MessageBoxStandardParams
                                {
                                    ContentTitle = "Ошибка",
                                    ContentMessage = "Не удалось сохранить файл:\n" + ex.Message,
                                    ButtonDefinitions = ButtonEnum.Ok,
                                    Icon = MsBox.Avalonia.Enums.Icon.Error
                                });

                // The method waits for the dialog to close and then returns without rethrowing.
                await box.ShowAsync();
            }
        }


        private void LoadContentFromResource()
        {
            try
            {
                var asmName = Assembly.GetExecutingAssembly().GetName().Name;
                // The avares URI uses the executing assembly's name, so the text must be packed as
                // an Avalonia resource in this same assembly.
                var uri = new Uri($"avares://{asmName}/Assets/Text/retrograde_info_ru.txt");
                using var stream = AssetLoader.Open(uri);
                // A byte order mark in the asset takes precedence over the UTF-8 default.
                using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
                ContentText = reader.ReadToEnd();
            }
            catch
            {
                // Any failure, such as a missing asset, leaves this message in place of the text,
                // so the constructor does not throw from loading.
                ContentText = "Не удалось загрузить текст справки.";
            }
        }

        // Простейшее экранирование для HTML
        internal static string Escape(string t) => WebUtility.HtmlEncode(t);
    }
}
