/*
 * Shows a help window with a header, an optional picture and a long text whose lines are styled by
 * a few fixed rules, and exports the same text to PDF, HTML or plain text. The text passed to
 * SetContent is kept in _rawText, and the save handler reads it from there, so the window and
 * every export start from the same input. The window path runs SetFormattedText and
 * AppendFormattedLine to build TextBlock inlines. The PDF path repeats the line loop and calls
 * RenderFormattedLine, and BuildHtml repeats it for HTML. All three use their own copy of the same
 * keyword regex and the same explanation-block rule, so the copies must change together for the
 * outputs to match.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Interactivity;
using System.Collections.Generic;

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;

using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Dto;

// QuestPDF
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;


namespace BioRhythmApp.Views
{
    public partial class FoundationInfoWindow : Window
    {
        /// <summary>
        /// Looked up by name in the constructor. Each can be null if the XAML has no control of
        /// that name, which is why every use is null-checked.
        /// </summary>
        private Image? _img;
        private TextBlock? _txt;
        private TextBlock? _header;
        /// <summary>
        /// Exports read this string rather than the TextBlock, so they apply their own styling to
        /// the source text.
        /// </summary>
        private string _rawText = string.Empty; // сохраняем исходный текст для экспортов

        /// <summary>
        /// InitializeComponent must run before FindControl, because the named controls exist only
        /// after the XAML is loaded.
        /// </summary>
        public FoundationInfoWindow()
        {
            InitializeComponent();
            _img = this.FindControl<Image>("Picture");
            _txt = this.FindControl<TextBlock>("LongText");
            _header = this.FindControl<TextBlock>("HeaderText");
        }

        private void InitializeComponent()
        {
#pragma warning disable 436
            AvaloniaXamlLoader.Load(this);
#pragma warning restore 436
        }

        /// <summary>
        /// Null text is stored as empty. The text is stored and rendered only when the LongText
        /// control was found. A null picture hides the Image, and a non-null one shows it.
        /// </summary>
        public void SetContent(string text, IImage? picture)
        {
            if (_txt != null)
            {
                _rawText = text ?? string.Empty;
                SetFormattedText(_txt, _rawText);
            }
            if (_img != null)
            {
                _img.Source = picture;
                _img.IsVisible = picture != null;
            }
        }

        /// <summary>
        /// Sets both the window title and the visible header. The save handler reads the header
        /// first, so this value also names exported files.
        /// </summary>
        public void SetHeader(string title)
        {
            Title = title;
            if (_header != null)
                _header.Text = title;
        }

        // --- Форматирование: пояснения курсивом + жирным, без морфологии ---
        private static void SetFormattedText(TextBlock tb, string text)
        {
            // Полный сброс
            tb.Inlines?.Clear();

            // The inlines were already cleared above. Empty or null text also resets Text, so
            // nothing from a previous call stays visible.
            if (string.IsNullOrEmpty(text))
            {
                tb.Text = string.Empty;
                return;
            }

            // Нормализуем строки
            var lines = text.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');

            // Флаг для "блока пояснений" — активен с "Важное пояснение:" до пустой строки
            bool inExplanation = false;

            // Each line is styled from its own content plus the inExplanation flag carried over
            // from earlier lines. Example: for the lines 'Важное пояснение:', 'текст', '' and
            // 'дальше', the first is plain apart from its bold keyword, the second is italic and
            // bold, the blank line ends the block, and the last is normal.
            for (int li = 0; li < lines.Length; li++)
            {
                var line = lines[li];
                var trimmed = line.Trim();

                // The header must be the whole trimmed line. The same phrase inside a longer line
                // does not open a block, though the regex still makes it bold.
                bool isHeader = string.Equals(trimmed, "Важное пояснение:", StringComparison.OrdinalIgnoreCase);
                // A list item starts with a dash and a space after any leading whitespace. List
                // items are italic whether or not a block is open.
                bool isListItem = line.TrimStart().StartsWith("— ") || line.TrimStart().StartsWith("- ");

                // Курсив — для пунктов списка и строк пояснения; жирный — для строк пояснения.
                bool forceItalic = isListItem || (inExplanation && !isHeader && !string.IsNullOrWhiteSpace(trimmed));
                // The header line itself and blank lines are never forced bold or italic by the
                // block. Only non-blank lines after the header qualify.
                bool forceBold = (inExplanation && !isHeader && !string.IsNullOrWhiteSpace(trimmed));

                // The style flags are computed before the state update below, so the header line
                // is drawn with the state from before it.
                AppendFormattedLine(tb, line, forceItalic: forceItalic, forceBold: forceBold);

                // Учёт состояния блока
                if (isHeader)
                {
                    inExplanation = true;
                }
                else if (string.IsNullOrWhiteSpace(trimmed))
                {
                    // Any whitespace-only line closes the block, so one blank line ends the
                    // explanation.
                    inExplanation = false;
                }

                // перенос строки (кроме последней)
                if (li < lines.Length - 1)
                    tb.Inlines?.Add(new Avalonia.Controls.Documents.LineBreak());
            }
        }

        /// <summary>
        /// Splits one line into runs. Plain stretches between regex matches take the line-level
        /// flags, and matches get their own bold rules. An empty line adds a single empty Run and
        /// skips the regex.
        /// </summary>
        private static void AppendFormattedLine(TextBlock tb, string line, bool forceItalic, bool forceBold)
        {
            if (string.IsNullOrEmpty(line))
            {
                tb.Inlines?.Add(new Avalonia.Controls.Documents.Run { Text = string.Empty });
                return;
            }

            // Показываем ТОЛЬКО исходный текст, без морфологии.
            // Добавляем курсив/жирный для пояснений/интересных фраз.
            var rx = new Regex(@"(Важное пояснение:|Пояснение по типам темперамента:|Эфирное тело|Астральное тело|\b[GF]\b|(?:Сангвиник|Флегматик|Меланхолик|Холерик)\s*→?)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            // The regex matches the two explanation headers, the two body phrases, a standalone G
            // or F, and the four temperament names with trailing whitespace and an optional arrow.
            // IgnoreCase also lets it match a lowercase g or f. last marks where the previous
            // match ended, so the gaps between matches become plain runs.
            int last = 0;
            foreach (Match m in rx.Matches(line))
            {
                // Only a non-empty gap before the match gets a run.
                if (m.Index > last)
                {
                    var textBefore = line.Substring(last, m.Index - last);
                    tb.Inlines?.Add(new Avalonia.Controls.Documents.Run
                    {
                        Text = textBefore,
                        FontStyle = forceItalic ? FontStyle.Italic : FontStyle.Normal,
                        FontWeight = forceBold ? FontWeight.Bold : FontWeight.Normal
                    });
                }

                var value = m.Value;
                // Both header phrases count here, although only the first one opens a block in the
                // line loop. A header match is bold and never italic.
                bool isHeader = string.Equals(value.Trim(), "Важное пояснение:", StringComparison.OrdinalIgnoreCase) || string.Equals(value.Trim(), "Пояснение по типам темперамента:", StringComparison.OrdinalIgnoreCase);
                // Runs on the untrimmed value, which may end in spaces or an arrow; the pattern's
                // own \s*→? allows for those.
                bool isTemperamentName = Regex.IsMatch(value, @"^(Сангвиник|Флегматик|Меланхолик|Холерик)\s*→?$", RegexOptions.IgnoreCase);
                bool isBodyLabel = Regex.IsMatch(value.Trim(), @"^(Эфирное тело|Астральное тело|[GF])$", RegexOptions.IgnoreCase);

                // Example: in 'Сангвиник → живой' outside a block, the match 'Сангвиник →' becomes
                // a bold run and ' живой' becomes a normal tail run.
                tb.Inlines?.Add(new Avalonia.Controls.Documents.Run
                {
                    Text = value,
                    FontStyle = (forceItalic && !isHeader) ? FontStyle.Italic : FontStyle.Normal,
                    FontWeight = (forceBold || isHeader || isTemperamentName || isBodyLabel) ? FontWeight.Bold : FontWeight.Normal
                });

                // Matches returns non-overlapping hits in order, so last only moves forward, and
                // the next gap starts right after this match.
                last = m.Index + m.Length;
            }

            // The text after the last match, or the whole line when nothing matched, gets the
            // line-level style.
            if (last < line.Length)
            {
                var tail = line.Substring(last);
                tb.Inlines?.Add(new Avalonia.Controls.Documents.Run
                {
                    Text = tail,
                    FontStyle = forceItalic ? FontStyle.Italic : FontStyle.Normal,
                    FontWeight = forceBold ? FontWeight.Bold : FontWeight.Normal
                });
            }
        }

        private void OnCloseClick(object? sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// This is async void because it is an event handler. Exceptions from opening or writing
        /// the file are caught below and shown in a message box, and a cancelled picker simply
        /// returns.
        /// </summary>
        private async void OnSaveClick(object? sender, RoutedEventArgs e)
        {
            // Берём заголовок и текст. Текст — «сырым», как задано.
            var title = _header?.Text ?? Title ?? "Фундамент сущности";
            // The title falls back from the header text to the window title, then to a fixed name.
            var content = _rawText ?? string.Empty;

            // These choices only steer the picker. The format actually written is decided by the
            // extension of the name the picker returns.
            var filters = new List<FilePickerFileType>
            {
                new FilePickerFileType("PDF")      { Patterns = new[] { "*.pdf" } },
                new FilePickerFileType("HTML")     { Patterns = new[] { "*.html", "*.htm" } },
                new FilePickerFileType("Текст")    { Patterns = new[] { "*.txt" } },
            };

            // The suggested name always ends in .pdf and contains today's date, which makes PDF
            // the default choice.
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Сохранить справку",
                SuggestedFileName = $"{title} — {DateTime.Now:yyyy-MM-dd}.pdf",
                FileTypeChoices = filters
            });

            if (file is null) return;

            // Lowercased so that .PDF or .Html also match. Any other extension, or none, falls
            // through to plain text.
            string ext = Path.GetExtension(file.Name).ToLowerInvariant();

            try
            {
                // The stream is disposed when control leaves the try block. The writers below use
                // leaveOpen so they do not close it first.
                await using var stream = await file.OpenWriteAsync();

                if (ext == ".pdf")
                {
                    // Настройки QuestPDF
                    QuestPDF.Settings.License = LicenseType.Community;

                    // The page is A4 with a 36-point margin and 11-point body text. The license is
                    // set just before this, because QuestPDF requires one before it builds a
                    // document.
                    var document = QuestPDF.Fluent.Document.Create(doc =>
                    {
                        doc.Page(page =>
                        {
                            page.Size(PageSizes.A4);
                            page.Margin(36);
                            page.DefaultTextStyle(x => x.FontSize(11));

                            // Заголовок
                            page.Header().Text(title).FontSize(16).SemiBold();

                            // Основной контент с курсивом и жирным (логика пояснений как в окне)
                            page.Content().Column(col =>
                            {
                                // ReplaceLineEndings also turns other Unicode newline forms into
                                // \n, whereas the window path handles only \r\n and \r.
                                var lines = (content ?? string.Empty).ReplaceLineEndings("\n").Split('\n');
                                bool inExplanation = false;

                                // Uses the same line rules as the window loop. Each line becomes
                                // one column item, so line breaks come from the column instead of
                                // LineBreak inlines.
                                for (int i = 0; i < lines.Length; i++)
                                {
                                    var line = lines[i];
                                    var trimmed = line.Trim();

                                    bool isHeader = string.Equals(trimmed, "Важное пояснение:", StringComparison.OrdinalIgnoreCase);
                                    bool isListItem = line.TrimStart().StartsWith("— ") || line.TrimStart().StartsWith("- ");

                                    bool forceItalic = isListItem || (inExplanation && !isHeader && !string.IsNullOrWhiteSpace(trimmed));
                                    bool forceBold = (inExplanation && !isHeader && !string.IsNullOrWhiteSpace(trimmed));

                                    // line and the flags are declared inside the loop, so this
                                    // lambda keeps the values of its own iteration.
                                    col.Item().Element(c =>
                                        RenderFormattedLine(c, line, forceItalic: forceItalic, forceBold: forceBold));

                                    // обновить состояние
                                    if (isHeader) inExplanation = true;
                                    else if (string.IsNullOrWhiteSpace(trimmed)) inExplanation = false;
                                }
                            });

                            // Подпись страниц (необязательно)
                            page.Footer().AlignRight().Text(t =>
                            {
                                // The footer reads 'Стр. n / total', and QuestPDF fills in the
                                // current and total page numbers.
                                t.Span("Стр. ").FontSize(9);
                                t.CurrentPageNumber().FontSize(9);
                                t.Span(" / ").FontSize(9);
                                t.TotalPages().FontSize(9);
                            });
                        });
                    });

                    // Пишем PDF
                    document.GeneratePdf(stream);
                    // Returning skips the HTML and text branches, and the stream is still disposed
                    // by the await using.
                    return;
                }

                if (ext == ".html" || ext == ".htm")
                {
                    // UTF-8 matches the meta charset tag written into the head, so non-ASCII text
                    // is read back correctly.
                    using var writer = new StreamWriter(stream, Encoding.UTF8, leaveOpen: true);
                    var html = BuildHtml(content);
                    // The title is HTML-encoded in both the title tag and the h2. The body from
                    // BuildHtml is already encoded piece by piece.
                    await writer.WriteAsync("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title><style>body{font-family:sans-serif;line-height:1.55} p{margin:0 0 8px 0}</style></head><body><h2>" + WebUtility.HtmlEncode(title) + "</h2>" + html + "</body></html>");
                    // The using declaration disposes the writer on return, which flushes the text
                    // into the stream before the stream itself is disposed.
                    return;
                }

                // .txt и прочее — как есть
                using (var writer = new StreamWriter(stream, Encoding.UTF8, leaveOpen: true))
                {
                    // Plain text receives the raw content with no styling.
                    await writer.WriteAsync(content);
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported with its message, and nothing is rethrown.
                var box = MessageBoxManager.GetMessageBoxStandard(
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

        // --- QuestPDF: рендер одной строки с той же логикой, что и в окне ---
        private static void RenderFormattedLine(QuestPDF.Infrastructure.IContainer container, string line, bool forceItalic, bool forceBold)
        {
            // Uses the same pattern as the window path. Gaps and matches become spans of one text
            // block, and Italic and Bold are applied only when their flag is true.
            var rx = new Regex(@"(Важное пояснение:|Пояснение по типам темперамента:|Эфирное тело|Астральное тело|\b[GF]\b|(?:Сангвиник|Флегматик|Меланхолик|Холерик)\s*→?)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            // Ставим текст в контейнер
            container.Text(t =>
            {
                if (string.IsNullOrEmpty(line))
                {
                    t.Span(" "); // пустая строка ради высоты строки
                    return;
                }

                int last = 0;
                foreach (Match m in rx.Matches(line))
                {
                    // кусок до совпадения
                    if (m.Index > last)
                    {
                        var before = line.Substring(last, m.Index - last);
                        var span = t.Span(before);
                        if (forceItalic) span.Italic();
                        if (forceBold) span.Bold();
                    }

                    // само совпадение
                    var matchValue = m.Value;
                    // Same bold and italic rules as AppendFormattedLine, so a header match stays
                    // upright even inside a forced-italic line.
                    bool isHeader = string.Equals(matchValue.Trim(), "Важное пояснение:", StringComparison.OrdinalIgnoreCase) || string.Equals(matchValue.Trim(), "Пояснение по типам темперамента:", StringComparison.OrdinalIgnoreCase);
                    bool isTemperamentName = Regex.IsMatch(matchValue, @"^(Сангвиник|Флегматик|Меланхолик|Холерик)\s*→?$", RegexOptions.IgnoreCase);
                    bool isBodyLabel = Regex.IsMatch(matchValue.Trim(), @"^(Эфирное тело|Астральное тело|[GF])$", RegexOptions.IgnoreCase);
                    var matchSpan = t.Span(matchValue);
                    if (forceItalic && !isHeader) matchSpan.Italic();
                    if (forceBold || isHeader || isTemperamentName || isBodyLabel) matchSpan.Bold();

                    last = m.Index + m.Length;
                }

                // хвост
                if (last < line.Length)
                {
                    var tail = line.Substring(last);
                    var span = t.Span(tail);
                    if (forceItalic) span.Italic();
                    if (forceBold) span.Bold();
                }
            });
        }

        // --- HTML с курсивом/жирным для пояснений (без морфологии) ---
        private static string BuildHtml(string raw)
        {
            // Builds only the body markup; OnSaveClick wraps it in the html, head and body tags.
            var rx = new Regex(@"(Важное пояснение:|Пояснение по типам темперамента:|Эфирное тело|Астральное тело|\b[GF]\b|(?:Сангвиник|Флегматик|Меланхолик|Холерик)\s*→?)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            StringBuilder sb = new StringBuilder();

            // Null input is treated as empty, which gives one empty line and so a single <br/>.
            var lines = (raw ?? string.Empty).ReplaceLineEndings("\n").Split('\n');
            bool inExplanation = false;

            foreach (var line in lines)
            {
                var trimmed = line.Trim();
                bool isHeader = string.Equals(trimmed, "Важное пояснение:", StringComparison.OrdinalIgnoreCase);
                bool isListItem = line.TrimStart().StartsWith("— ") || line.TrimStart().StartsWith("- ");

                bool forceItalic = isListItem || (inExplanation && !isHeader && !string.IsNullOrWhiteSpace(trimmed));
                bool forceBold = (inExplanation && !isHeader && !string.IsNullOrWhiteSpace(trimmed));

                // A whitespace-only line becomes <br/> instead of an empty paragraph and closes
                // the explanation block.
                if (string.IsNullOrWhiteSpace(trimmed))
                {
                    sb.Append("<br/>");
                    inExplanation = false;
                }
                else
                {
                    sb.Append("<p>");

                    int last = 0;
                    foreach (Match m in rx.Matches(line))
                    {
                        if (m.Index > last)
                        {
                            // Every piece is encoded before it is wrapped, so characters such as <
                            // or & in the text stay literal and cannot open tags.
                            var before = WebUtility.HtmlEncode(line.Substring(last, m.Index - last));
                            // When both flags are true, strong is nested inside em. The fixed
                            // order means the tags always close in reverse.
                            if (forceItalic && forceBold) sb.Append($"<em><strong>{before}</strong></em>");
                            else if (forceBold) sb.Append($"<strong>{before}</strong>");
                            else if (forceItalic) sb.Append($"<em>{before}</em>");
                            else sb.Append(before);
                        }

                        var rawMatch = m.Value;
                        bool isHeaderMatch = string.Equals(rawMatch.Trim(), "Важное пояснение:", StringComparison.OrdinalIgnoreCase) || string.Equals(rawMatch.Trim(), "Пояснение по типам темперамента:", StringComparison.OrdinalIgnoreCase);
                        bool isTemperamentNameMatch = Regex.IsMatch(rawMatch, @"^(Сангвиник|Флегматик|Меланхолик|Холерик)\s*→?$", RegexOptions.IgnoreCase);
                        bool isBodyLabelMatch = Regex.IsMatch(rawMatch.Trim(), @"^(Эфирное тело|Астральное тело|[GF])$", RegexOptions.IgnoreCase);
                        var encoded = WebUtility.HtmlEncode(rawMatch);
                        // Same rule as the window: header matches lose italic, and headers,
                        // temperament names and body labels are always bold.
                        bool matchItalic = forceItalic && !isHeaderMatch;
                        bool matchBold = forceBold || isHeaderMatch || isTemperamentNameMatch || isBodyLabelMatch;

                        if (matchItalic && matchBold) sb.Append($"<em><strong>{encoded}</strong></em>");
                        else if (matchBold) sb.Append($"<strong>{encoded}</strong>");
                        else if (matchItalic) sb.Append($"<em>{encoded}</em>");
                        else sb.Append(encoded);

                        last = m.Index + m.Length;
                    }

                    if (last < line.Length)
                    {
                        var tail = WebUtility.HtmlEncode(line.Substring(last));
                        if (forceItalic && forceBold) sb.Append($"<em><strong>{tail}</strong></em>");
                        else if (forceBold) sb.Append($"<strong>{tail}</strong>");
                        else if (forceItalic) sb.Append($"<em>{tail}</em>");
                        else sb.Append(tail);
                    }

                    sb.Append("</p>");

                    // The flag is set after the header's own paragraph is written, so only the
                    // lines that follow are styled as explanation.
                    if (isHeader) inExplanation = true;
                }
            }

            return sb.ToString();
        }


    }
}
