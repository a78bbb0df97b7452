/*
 * Turns an HTML string into Avalonia inline content inside a TextBlock, using regular expressions
 * over a small tag set instead of building a DOM. RenderInto finds h1–h3, p, div, ol and ul blocks
 * and also renders the text between them. It sends each block to a heading, list, paragraph or div
 * path, and headings, lists, paragraphs and divs all pass their text on to ParseInline.
 * ParseInline walks the inline tags with stacks for style, link, span color and span class, and
 * hands each text run to AppendRunOrLink. NormalizeHtmlText runs first to collapse whitespace and
 * turn br into newlines; it leaves entities encoded, so each run is decoded exactly once. Images
 * are extracted separately by InsertImages and shown ahead of their block's text.
 */
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Input;
using System.Diagnostics;
using System;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls.Primitives;
using System.Collections.Generic;

namespace BioRhythmApp.Helpers
{
    /// <summary>
    /// Простой рендерер HTML для нативных контролов (TextBlock, InlineUIContainer, Image).
    /// Поддерживает изображения, заголовки, абзацы, списки и ссылки; абзацы выводятся отдельными блоками.
    /// </summary>
    public static class LightHtmlRenderer
    {
        /// <summary>
        /// Holds the place of br tags while NormalizeHtmlText collapses whitespace. It is not a
        /// whitespace character, so the collapsing regexes leave it alone, and it becomes a newline
        /// only after collapsing, so line breaks survive.
        /// </summary>
        private const string BrSentinel = "\uE000"; // временная замена для <br>

        /// <summary>
        /// Rebuilds host's inlines from html, and host.FontSize becomes the base size for every
        /// nested TextBlock. onAnchorClick gets the anchor id without its leading '#'; if it is
        /// null, in-page link clicks do nothing.
        /// </summary>
        public static void RenderInto(TextBlock host, string html, System.Action<string> onAnchorClick = null)
        {
            if (host == null) return;

            var inlines = host.Inlines;
            // Existing content is cleared before the emptiness check, so empty or whitespace html
            // leaves the host blank rather than unchanged.
            if (inlines != null) inlines.Clear();
            if (string.IsNullOrWhiteSpace(html)) return;

            // Ищем основные блоки: h1-3, p, div, ol, ul.
            var blockPattern = new Regex(@"<(h[1-3]|p|div|ol|ul)([^>]*)>([\s\S]*?)</\1>", RegexOptions.IgnoreCase);
            // The backreference makes the closing tag match the opening name, and the lazy body
            // ends at the first closing tag of that name.
            var matches = blockPattern.Matches(html);
            // With no recognized block the html is split on </p>. Example: "A</p><p>B" splits into
            // "A" and "<p>B"; the second is stripped to "B", giving "A", a blank-line Run, then
            // "B".
            if (matches.Count == 0)
            {
                // Fallback: если блоков нет, просто разбиваем по </p>
                var fallbackBlocks = System.Text.RegularExpressions.Regex.Split(html, "</p>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Makes the "\n\n" separator go between blocks only, never before the first one.
                bool firstBlock = true;
                foreach (var rawBlock in fallbackBlocks)
                {
                    var block = rawBlock.Trim();
                    if (string.IsNullOrEmpty(block)) continue;
                    block = System.Text.RegularExpressions.Regex.Replace(block, @"<p[^>]*>", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    block = NormalizeHtmlText(block);
                    if (!firstBlock && inlines != null)
                    {
                        inlines.Add(new Run("\n\n"));
                    }
                    firstBlock = false;
                    ParseInline(inlines, block, onAnchorClick, host.FontSize);
                }
                return;
            }

            // This flag is shared by AppendLoose and the block loop, so a blank-line separator
            // lands between any two consecutive pieces, whether loose text or block.
            bool first = true;
            // Text outside the blocks is rendered too; the head, doctype and html/body tags are left out.
            int looseStart = 0;
            void AppendLoose(string raw)
            {
                // Example: for "<html><body>Intro<p>A</p>Tail</body></html>" the slice before the
                // p reduces to "Intro" and the slice after it reduces to "Tail". A slice that
                // reduces to nothing adds neither text nor a separator.
                var loose = NormalizeHtmlText(Regex.Replace(raw, @"<head[\s\S]*?</head>|<![^>]*>|</?(html|body)[^>]*>", string.Empty, RegexOptions.IgnoreCase));
                if (loose.Length == 0) return;
                if (!first && inlines != null) inlines.Add(new Run("\n\n"));
                first = false;
                ParseInline(inlines, loose, onAnchorClick, host.FontSize);
            }
            foreach (Match block in matches)
            {
                // Loose text before this block is emitted first so document order is kept.
                AppendLoose(html.Substring(looseStart, block.Index - looseStart));
                looseStart = block.Index + block.Length;
                string tag = block.Groups[1].Value.ToLowerInvariant();
                string attrs = block.Groups[2].Value;
                string innerRaw = block.Groups[3].Value;
                // innerText still holds inline tags and encoded entities; only whitespace and br
                // have been normalized.
                string innerText = NormalizeHtmlText(innerRaw);

                // Разрыв между блоками, только не перед первым.
                if (!first && inlines != null)
                {
                    inlines.Add(new Run("\n\n"));
                }
                first = false;

                // Вставляем картинки <img src="...">
                InsertImages(inlines, innerRaw);

                switch (tag)
                {
                    case "h1":
                    case "h2":
                    case "h3":
                        {
                            // The id is read from the attributes in their original case and
                            // becomes a zero-size anchor in AppendHeading.
                            var headingId = ExtractId(attrs);
                            var headingColor = ExtractColorFromStyle(attrs);
                            var level = tag == "h1" ? 1 : tag == "h2" ? 2 : 3;
                            AppendHeading(inlines, innerText, level, headingId, headingColor, onAnchorClick);
                            break;
                        }

                    case "div":
                        {
                            var cls = ExtractClass(attrs);
                            // The whole class attribute is compared, so only class="text-block"
                            // (ignoring case) takes the split path.
                            bool isTextBlock = string.Equals(cls, "text-block", StringComparison.OrdinalIgnoreCase);
                            
                            if (isTextBlock && inlines != null)
                            {
                                // Делим текст по <br> внутри text-block
                                var parts = System.Text.RegularExpressions.Regex.Split(innerRaw, @"<br\s*/?>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                
                                // Последний фрагмент после <br> выводится отдельным блоком.
                                if (parts.Length >= 2)
                                {
                                    // Example: "a<br>b<br>c" splits into three parts; before is
                                    // rejoined as "a<br>b", which normalizes to "a\nb", and after
                                    // is "c".
                                    var before = string.Join("<br>", parts, 0, parts.Length - 1);
                                    var after = parts[parts.Length - 1];

                                    // Textblock alignment justify
                                    var justifiedBlock = new TextBlock
                                    {
                                        TextWrapping = TextWrapping.Wrap,
                                        TextAlignment = TextAlignment.Justify,
                                        FontSize = host.FontSize
                                    };
                                    // Everything up to the last br shares one justified TextBlock,
                                    // so it wraps and justifies as a single paragraph.
                                    ParseInline(justifiedBlock.Inlines, NormalizeHtmlText(before), onAnchorClick, host.FontSize);
                                    inlines.Add(new InlineUIContainer { Child = justifiedBlock });
                                    
                                    // Textblock alignment left
                                    var leftBlock = new TextBlock
                                    {
                                        TextWrapping = TextWrapping.Wrap,
                                        TextAlignment = TextAlignment.Left,
                                        HorizontalAlignment = HorizontalAlignment.Left,
                                        FontSize = host.FontSize
                                    };
                                    // The final fragment gets its own left-aligned TextBlock so
                                    // justification does not stretch it across the width.
                                    ParseInline(leftBlock.Inlines, NormalizeHtmlText(after), onAnchorClick, host.FontSize);
                                    var container = new InlineUIContainer { Child = leftBlock };
                                    container.BaselineAlignment = BaselineAlignment.Baseline;
                                    inlines.Add(container);
                                }
                                else
                                {
                                     // Без <br>: обычный разбор текста
                                     ParseInline(inlines, innerText, onAnchorClick, host.FontSize);
                                }
                            }
                            else
                            {
                                ParseInline(inlines, innerText, onAnchorClick, host.FontSize);
                            }
                            break;
                        }

                    case "ol":
                        AppendList(inlines, innerRaw, ordered: true, onAnchorClick: onAnchorClick, 
                                   baseFontSize: host.FontSize, startIndex: ExtractListStart(attrs));
                        break;

                    case "ul":
                        AppendList(inlines, innerRaw, ordered: false, onAnchorClick: onAnchorClick, 
                                   baseFontSize: host.FontSize, startIndex: null);
                        break;

                    // Only p reaches this case, because the other four block names have their own
                    // cases.
                    default:
                        var align = ExtractTextAlign(attrs);
                        var color = ExtractColorFromStyle(attrs);
                        
                         // Treat every <p> as a separate block with real aligning.
                        if (inlines != null)
                        {
                            // Alignment belongs to a TextBlock, not to a run, so each paragraph
                            // gets its own TextBlock inside an InlineUIContainer. Only
                            // text-align:justify changes the alignment; any other value, or none,
                            // gives left.
                            var tb = new TextBlock
                            {
                                TextWrapping = TextWrapping.Wrap,
                                TextAlignment = string.Equals(align, "justify", StringComparison.OrdinalIgnoreCase)
                                    ? TextAlignment.Justify
                                    : TextAlignment.Left,
                                FontSize = host.FontSize
                            };
                            // The paragraph's style color becomes the TextBlock default; a colored
                            // span inside still overrides its own runs.
                            if (color != null) tb.Foreground = color;

                            ParseInline(tb.Inlines, innerText, onAnchorClick, host.FontSize);
                            var paragraphContainer = new InlineUIContainer { Child = tb };
                            paragraphContainer.BaselineAlignment = BaselineAlignment.Baseline;
                            inlines.Add(paragraphContainer);
                        }
                         else
                        {
                            ParseInline(inlines, innerText, onAnchorClick, host.FontSize);
                        }
                        break;
                }
            }
            // Renders the text after the last block match, which the loop never reaches.
            AppendLoose(html.Substring(looseStart));
        }

        /// <summary>
        /// Renders each li as its own wrapped TextBlock with a marker, with line breaks between
        /// items and one after the list. With no li matches it adds nothing.
        /// </summary>
        private static void AppendList(InlineCollection? inlines, string innerRaw, bool ordered, System.Action<string> onAnchorClick, double baseFontSize, int? startIndex)
        {
            if (inlines == null) return;
            // The lazy body pairs each <li> with the nearest following </li>.
            var liPattern = new Regex(@"<li[^>]*>([\s\S]*?)</li>", RegexOptions.IgnoreCase);
            var liMatches = liPattern.Matches(innerRaw);
            // Example: start="3" with two items gives "3. " and "4. ". An ul passes null, so index
            // starts at 1 and still counts, but only bullets are shown.
            int index = startIndex ?? 1;
            bool first = true;
            foreach (Match li in liMatches)
            {
                var liContent = NormalizeHtmlText(li.Groups[1].Value);
                // Remove any nested block-level tags that may break flow
                liContent = System.Text.RegularExpressions.Regex.Replace(liContent, @"</?p[^>]*>", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // No break before the first item, since the block separator already comes before
                // the list.
                if (!first)
                {
                    inlines.Add(new LineBreak());
                }
                first = false;

                // Каждый элемент списка выносим в отдельный TextBlock
                var itemHeader = ordered ? $"{index}. " : "• ";
                
                var itemText = new TextBlock 
                { 
                    TextWrapping = TextWrapping.Wrap, 
                    TextAlignment = TextAlignment.Left,
                    FontSize = baseFontSize
                };
                // Маркер добавляем отдельным Run
                if (itemText.Inlines != null)
                {
                    // The marker is added before parsing and ParseInline starts with fresh stacks,
                    // so content tags never style the marker.
                    itemText.Inlines.Add(new Run(itemHeader));
                    ParseInline(itemText.Inlines, liContent, onAnchorClick, baseFontSize);
                }
                else
                {
                    // Fallback для простых текстовых блоков
                    itemText.Text = itemHeader + NormalizeHtmlText(liContent);
                }
                
                var container = new InlineUIContainer { Child = itemText };
                // Aligns each item container by its text bottom with the surrounding line.
                container.BaselineAlignment = BaselineAlignment.TextBottom;
                inlines.Add(container);
                index++;
            }
            // Even after the last item keep exactly one line break so the next
            // block does not collide with the list.
            if (liMatches.Count > 0)
            {
                inlines.Add(new LineBreak());
            }
        }

        /// <summary>
        /// Извлекает начальный номер из <ol start="1">.
        /// </summary>
        private static int? ExtractListStart(string attrs)
        {
            // Only a double-quoted, all-digit start is recognized. A value too large for int fails
            // TryParse, so the list starts at 1.
            if (string.IsNullOrEmpty(attrs)) return null;
            var m = Regex.Match(attrs, @"start=\""(\d+)\""", RegexOptions.IgnoreCase);
            if (m.Success && int.TryParse(m.Groups[1].Value, out var start))
            {
                return start; // Beginning index for list counting
            }
            return null;
        }

        /// <summary>
        /// HTML-нормализация: удаление лишних пробелов и переносов строк.
        /// </summary>
        private static string NormalizeHtmlText(string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            
            // Replace <br> as sentinel
            var withSentinels = Regex.Replace(input, @"<br\s*/?>", BrSentinel, RegexOptions.IgnoreCase);

            // Split by tags
            var parts = Regex.Split(withSentinels, @"(<[^>]+>)");
            var sbRaw = new System.Text.StringBuilder();
            
            // The split pattern has a capturing group, so each tag is kept as its own element and
            // passes through unchanged; only the text between tags is rewritten.
            foreach (var part in parts)
            {
                if (string.IsNullOrEmpty(part)) continue;
                if (part.StartsWith("<"))
                {
                    // tag - keep
                    sbRaw.Append(part);
                }
                else
                {
                    // text-section - сжимаем пробелы и превращаем переносы строк в пробелы
                    var processed = part.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
                    // Example: "  a\n  b<br/>c &amp; d " normalizes to "a b\nc &amp; d". The <br/>
                    // becomes the sentinel and then a newline; &amp; is left for ParseInline to
                    // decode, so escaped tags stay text.
                    processed = Regex.Replace(processed, @"[\u00A0\s]+", " ");
                    // Whitespace runs here include non-breaking spaces, so a literal U+00A0
                    // collapses with its neighbours into a single space.
                    sbRaw.Append(processed);
                }
            }
            
            // Entities (&amp; &lt; &nbsp;) stay encoded: ParseInline decodes each text run once.
            var normalized = sbRaw.ToString();
            // Replace nbsp
            normalized = Regex.Replace(normalized, "\u00A0", " ");
            // Collapse multiple spaces again
            normalized = Regex.Replace(normalized, @"[\s]+", " ");
            // Restore break-lines BR with sentinel
            normalized = normalized.Replace(BrSentinel, "\n");
            
            // The second collapse above also runs over tag text, shrinking whitespace inside
            // attributes. Sentinels become newlines only after it, so they are not collapsed. Trim
            // then drops newlines left by a br at the very start or end.
            return normalized.Trim();
        }

        /// <summary>
        /// Вставка изображений (Image): <img src="path_or_uri" alt="..." />.
        /// Путь: абсолютный, avares:// или относительно базового каталога программы.
        /// </summary>
        private static void InsertImages(InlineCollection? inlines, string htmlFragment)
        {
            if (inlines == null) return;

            // Only double-quoted src values are found; an img without one is ignored.
            var imgPattern = new Regex(@"<img[^>]*src=""([^""]+)""[^>]*>", RegexOptions.IgnoreCase);
            foreach (Match m in imgPattern.Matches(htmlFragment))
            {
                var src = m.Groups[1].Value;
                try
                {
                    var path = ResolvePath(src);
                    // ResolvePath returns a non-null string for every input, so the null-forgiving
                    // operator holds here.
                    bool asset = path!.StartsWith("avares://", StringComparison.OrdinalIgnoreCase);
                    // Missing files on disk are skipped quietly. Asset URIs are not checked
                    // beforehand, so a failing asset load falls into the catch below.
                    if (!asset && !File.Exists(path)) continue;
                    // avares URIs are opened as streams through AssetLoader; file paths are loaded
                    // directly by Bitmap.
                    var bitmap = asset ? new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri(path)))
                                       : new Avalonia.Media.Imaging.Bitmap(path);
                    // Uniform stretch keeps the image's aspect ratio whenever it is scaled.
                    var image = new Image
                    {
                        Source = bitmap,
                        Stretch = Avalonia.Media.Stretch.Uniform,
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch
                    };
                    
                    var container = new InlineUIContainer
                    {
                        Child = image
                    };
                    
                    // Line breaks before and after put the image on its own line.
                    inlines.Add(new LineBreak());
                    inlines.Add(container);
                    inlines.Add(new LineBreak());
                }
                catch
                {
                    // молча пропускаем отсутствующие картинки, чтобы не ломать текст
                }
            }
        }

        /// <summary>
        /// Example: "Assets/pic.png" becomes AppContext.BaseDirectory combined with "Assets" and
        /// "pic.png" joined by the platform separator. Rooted paths and avares URIs come back
        /// unchanged.
        /// </summary>
        private static string? ResolvePath(string src)
        {
            // 1) abs path
            if (Path.IsPathRooted(src)) return src;

            var baseDir = AppContext.BaseDirectory;
            
            // 2) avares://BioRhythmApp/Assets/...
            if (src.StartsWith("avares://", StringComparison.OrdinalIgnoreCase))
            {
                return src;
            }
            
            // 3) direct in base
            return Path.Combine(baseDir, src.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Внутренний разбор inline-HTML (bold/italic/underline/span/a). Добавляет Run/InlineUIContainer в InlineCollection.
        /// </summary>
        private static void ParseInline(InlineCollection? inlines, string htmlFragment, System.Action<string> onAnchorClick = null, double baseFontSize = 14.0)
        {
            // Регексы для inline-тегов
            var inlinePattern = new Regex(@"(<a\s+[^>]*href=\""[^\""]+\""[^>]*>|</a>|<span[^>]*>|</span>|</?(b|strong|i|em|u|br|p)[^>]*>)", RegexOptions.IgnoreCase);
            // Walks the inline tags in order, tracking open styles, pending links, span colors and
            // span classes on stacks, and hands each text run to AppendRunOrLink along with the
            // current stack state.
            var styleStack = new Stack<string>();
            var linkStack = new Stack<(string Href, string AnchorId)>();
            var colorStack = new Stack<IBrush?>();
            var specialSpanStack = new Stack<string?>();
            int lastIndex = 0;
            foreach (Match m in inlinePattern.Matches(htmlFragment))
            {
                // Текст до тегов
                if (m.Index > lastIndex)
                {
                    var text = htmlFragment.Substring(lastIndex, m.Index - lastIndex);
                    // Text is decoded only here, after tag matching, so an encoded "&lt;b&gt;" is
                    // shown as "<b>" rather than read as a tag.
                    AppendRunOrLink(inlines, WebUtility.HtmlDecode(text), styleStack, linkStack, colorStack, specialSpanStack, onAnchorClick, baseFontSize);
                }

                // Tag text is lowercased before its attributes are read, so href, class and style
                // values reach the helpers in lower case.
                var tag = m.Groups[1].Value.ToLowerInvariant();
                bool isClose = tag.StartsWith("</");
                // Example: "<a href=\"#x\">" gives "a", "</b>" gives "b", and an img tag caught by
                // the "i" alternative gives "img".
                var tagName = isClose ? tag.Trim('<', '/', '>') : tag.Trim('<', '>').Split(' ')[0];

                if (tagName == "br")
                {
                    if (inlines != null)
                    {
                        // A br that survived normalization still becomes a real line break here.
                        inlines.Add(new LineBreak());
                    }
                }
                else if (tagName == "p")
                {
                    // A paragraph inside a div starts on a new line after the text before it.
                    if (!isClose && m.Index > 0 && inlines != null) inlines.Add(new LineBreak());
                }
                else if (tagName == "a" && !isClose)
                {
                    // The href is kept with its '#', so in-page anchors can be recognized below.
                    var href = ExtractHref(tag) ?? string.Empty;
                    // Support for inner-anchor links: <a href="#ck_18">
                    string? anchorId = null;
                    if (href.StartsWith("#"))
                    {
                        // Example: "#ck_18" becomes anchorId "ck_18", which onAnchorClick receives
                        // later.
                        anchorId = href.TrimStart('#');
                    }
                    // The next non-empty text run consumes this link in AppendRunOrLink; the
                    // closing </a> itself does nothing.
                    linkStack.Push((href, anchorId));
                }
                else if (tagName == "a" && isClose)
                {
                    // closing link is handled later in AppendRunOrLink
                }
                else if (tagName == "span" && !isClose)
                {
                    // Извлекаем цвет из style у span
                    var spanColor = ExtractColorFromStyle(tag);
                    // A null color is pushed too, so every closing span pops exactly the entry its
                    // own opening span pushed.
                    colorStack.Push(spanColor);
                    
                    // Извлекаем class (например, <span class="last-sentence">)
                    var spanClass = ExtractClass(tag);
                    // The class is pushed even when absent so this stack stays in step with
                    // colorStack.
                    specialSpanStack.Push(spanClass);
                    
                    // LineBreak is applied when the sentence span is closed
                }
                else if (tagName == "span" && isClose)
                {
                    // The count check keeps an unmatched closing span from throwing.
                    if (colorStack.Count > 0)
                        colorStack.Pop();
                    
                    // Добавляем перенос строки после закрытия last-sentence
                    if (specialSpanStack.Count > 0 && string.Equals(specialSpanStack.Pop(), "last-sentence", StringComparison.OrdinalIgnoreCase))
                    {
                        if (inlines != null)
                        {
                            inlines.Add(new LineBreak());
                        }
                    }
                }
                else if (isClose)
                {
                    // close style
                    if (styleStack.Count > 0)
                        styleStack.Pop();
                }
                else if (tagName != "img")
                {
                    // open style; <img>, matched by the "i" prefix, is void and drawn by InsertImages
                    styleStack.Push(tagName);
                }

                // Moves past the tag so the next slice of text starts right after it.
                lastIndex = m.Index + m.Length;
            }

            // Хвост текста
            if (lastIndex < htmlFragment.Length)
            {
                // Text after the last tag is rendered with whatever stacks are still open.
                var tail = htmlFragment.Substring(lastIndex);
                AppendRunOrLink(inlines, WebUtility.HtmlDecode(tail), styleStack, linkStack, colorStack, specialSpanStack, onAnchorClick, baseFontSize);
            }
        }

        private static void AppendRunOrLink(InlineCollection? inlines, string text, Stack<string> styleStack, Stack<(string Href, string AnchorId)> linkStack, Stack<IBrush?> colorStack, Stack<string?> specialSpanStack, System.Action<string> onAnchorClick, double baseFontSize)
        {
            // Empty text adds nothing and also leaves any pending link on the stack.
            if (string.IsNullOrEmpty(text)) return;

            // If there is any pending link in stack, wrap the text into a clickable container
            var hasPendingLink = linkStack.Count > 0;
            Inline content;
            InlineUIContainer? linkSpan = null;
            
            if (hasPendingLink)
            {
                // Create display TextBlock, then wrap it in InlineUIContainer
                var tb = new TextBlock { Text = text, Foreground = Brushes.Blue, FontSize = baseFontSize };
                // Blue link text without additional margins/padding
                tb.Margin = new Avalonia.Thickness(0);
                tb.Padding = new Avalonia.Thickness(0);
                // The hand cursor over the link's TextBlock marks the text as clickable.
                tb.Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand);
                linkSpan = new InlineUIContainer { Child = tb };
                // Выравнивание по центру, чтобы ссылка не упиралась в край строки
                linkSpan.BaselineAlignment = BaselineAlignment.Center;
                content = linkSpan;
            }
            else
            {
                // Only the innermost span's class is consulted, so text in a nested span inside
                // last-sentence is a plain Run.
                var currentSpecialClass = specialSpanStack.Count > 0 ? specialSpanStack.Peek() : null;
                if (string.Equals(currentSpecialClass, "last-sentence", StringComparison.OrdinalIgnoreCase))
                {
                    var tb = new TextBlock
                    {
                        Text = text,
                        TextWrapping = TextWrapping.Wrap,
                        TextAlignment = TextAlignment.Justify,
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                        FontSize = baseFontSize
                    };
                    // This break plus the one added when the span closes puts the sentence on its
                    // own line.
                    if (inlines != null)
                    {
                        inlines.Add(new LineBreak());
                    }
                    var sentenceContainer = new InlineUIContainer { Child = tb };
                    sentenceContainer.BaselineAlignment = BaselineAlignment.Center; 
                    content = sentenceContainer;
                }
                else
                {
                    // Plain text becomes a Run, the only kind that gets bold, italic, underline
                    // and span color below.
                    content = new Run(text);
                }
            }

            // Determine styles of text
            var isBold = false;
            var isItalic = false;
            var isUnderline = false;

            // Every open tag is scanned, not just the top one, so b nested in i yields both bold
            // and italic.
            foreach (var tag in styleStack)
            {
                switch (tag)
                {
                    case "b":
                    case "strong":
                        isBold = true;
                        break;
                    case "i":
                    case "em":
                        isItalic = true;
                        break;
                    case "u":
                        isUnderline = true;
                        break;
                }
            }

            // Apply styles for Run
            if (content is Run r)
            {
                // SemiBold is set explicitly, so inside a heading's Bold span a b tag makes its
                // run lighter than the heading.
                if (isBold) r.FontWeight = Avalonia.Media.FontWeight.SemiBold;
                if (isItalic) r.FontStyle = Avalonia.Media.FontStyle.Italic;
                if (isUnderline) r.TextDecorations = Avalonia.Media.TextDecorations.Underline;
                
                // Применить цвет span к Run, если он задан
                if (colorStack.Count > 0 && colorStack.Peek() != null)
                {
                    r.Foreground = colorStack.Peek();
                }
            }
            else if (content is InlineUIContainer c && linkSpan != null)
            {
                // Для InlineUIContainer применить цвет к TextBlock
                if (colorStack.Count > 0 && colorStack.Peek() != null)
                {
                    if (c.Child is TextBlock tb)
                    {
                        tb.Foreground = colorStack.Peek();
                    }
                }
                
                // Apply click and hover behavior
                var (href, anchorId) = linkStack.Pop();
                if (!string.IsNullOrWhiteSpace(anchorId))
                {
                    if (c.Child is TextBlock ltb)
                    {
                        // Anchor links only report the id; scrolling or navigating is left to the
                        // caller's callback.
                        ltb.PointerPressed += (_, __) => onAnchorClick?.Invoke(anchorId);
                        // Hover underline is the only visual feedback besides the hand cursor.
                        ltb.PointerEntered += (_, __) => ltb.TextDecorations = Avalonia.Media.TextDecorations.Underline;
                        ltb.PointerExited += (_, __) => ltb.TextDecorations = null;
                    }
                }
                else if (!string.IsNullOrWhiteSpace(href))
                {
                    if (c.Child is TextBlock ltb)
                    {
                        ltb.PointerPressed += (_, __) =>
                        {
                            // Shell execution opens the href with the system's default handler;
                            // any exception is swallowed so a bad link cannot crash the UI.
                            try { Process.Start(new ProcessStartInfo { FileName = href!, UseShellExecute = true }); } catch { }
                        };
                        ltb.PointerEntered += (_, __) => ltb.TextDecorations = Avalonia.Media.TextDecorations.Underline;
                        ltb.PointerExited += (_, __) => ltb.TextDecorations = null;
                    }
                }
            }

            if (inlines != null)
            {
                // Containers and Runs are added the same way, after styling and event wiring are
                // done.
                inlines.Add(content);
            }
        }

        private static void AppendHeading(InlineCollection? inlines, string htmlFragment, int level, string? id, IBrush? color, System.Action<string> onAnchorClick)
        {
            // Example: an h2 gets 21. The caller only passes levels 1 to 3, so the final 19
            // fallback is not reached from it.
            double fontSize = level == 1 ? 23 : level == 2 ? 21 : level == 3 ? 19 : 19;
            if (!string.IsNullOrWhiteSpace(id))
            {
                // Invisible anchor marker for easy navigation
                if (inlines != null)
                {
                    // A zero-size Border carries the heading id in Tag and sits just before the
                    // heading text.
                    var anchor = new Border { Width = 0, Height = 0, Tag = id };
                    inlines.Add(new InlineUIContainer { Child = anchor, BaselineAlignment = BaselineAlignment.Top });
                }
            }

            // Links inside the heading take fontSize as their base size, because link TextBlocks
            // set their FontSize explicitly instead of inheriting from the Span.
            var span = new Span { FontSize = fontSize, FontWeight = Avalonia.Media.FontWeight.Bold };
            if (color != null) span.Foreground = color;
            ParseInline(span.Inlines, htmlFragment, onAnchorClick, fontSize);
            if (inlines != null)
            {
                inlines.Add(span);
            }
        }

        private static string? ExtractId(string attrs)
        {
            if (string.IsNullOrEmpty(attrs)) return null;
            // Only a double-quoted id is recognized.
            var m = Regex.Match(attrs, @"id=\""([^\""]+)\""", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            return m.Groups[1].Value;
        }

        private static string? ExtractHref(string aTag)
        {
            // Only a double-quoted href is recognized; without one the caller falls back to an
            // empty string and the link has no click action.
            var m = Regex.Match(aTag, @"href=\""([^\""]+)\""", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            return m.Groups[1].Value; // Возвращаем как есть, вместе с # для внутренних якорей
        }

        /// <summary>
        /// Извлекает цвет из атрибута style (например, style="color:#2d2d2d").
        /// </summary>
        private static IBrush? ExtractColorFromStyle(string tagOrAttrs)
        {
            if (string.IsNullOrEmpty(tagOrAttrs)) return null;
            
            // Ищем style="..." в тегах
            var styleMatch = Regex.Match(tagOrAttrs, @"style=\""([^\""]*)\""", RegexOptions.IgnoreCase);
            if (!styleMatch.Success) return null;
            
            var style = styleMatch.Groups[1].Value;
            // The value runs up to the first ';' or the end of the style, and is trimmed below.
            var colorMatch = Regex.Match(style, @"color\s*:\s*([^;]+)", RegexOptions.IgnoreCase);
            if (!colorMatch.Success) return null;
            
            var colorValue = colorMatch.Groups[1].Value.Trim();
            
            // Transform the color into Brushes value for Avalonia.
            try
            {
                // By hex-color
                if (colorValue.StartsWith("#"))
                {
                    var hex = colorValue.Substring(1);
                    // Example: "#2d2d2d" gives red, green and blue each 0x2d, which is 45. Three-
                    // or eight-digit hex forms fall through and return null.
                    if (hex.Length == 6)
                    {
                        var r = Convert.ToByte(hex.Substring(0, 2), 16);
                        var g = Convert.ToByte(hex.Substring(2, 2), 16);
                        var b = Convert.ToByte(hex.Substring(4, 2), 16);
                        return new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromRgb(r, g, b));
                    }
                }
                else
                {
                    // By name of color in Avalonia
                    var brush = typeof(Avalonia.Media.Brushes).GetProperty(colorValue, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase)?.GetValue(null) as Avalonia.Media.IBrush;
                    if (brush != null) return brush;
                }
            }
            catch
            {
                // Цвет не распознан, возвращаем null
            }
            
            // Also reached when Convert.ToByte throws on non-hex digits such as "#zzzzzz", since
            // the catch above swallows it.
            return null;
        }
        private static string? ExtractClass(string spanTag)
        {
            // Returns the whole attribute value, so class="a text-block" does not equal
            // "text-block" for the callers.
            var m = Regex.Match(spanTag, @"class=\""([^\""]+)\""", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            return m.Groups[1].Value;
        }
        
        private static string? ExtractTextAlign(string attrs)
        {
            if (string.IsNullOrEmpty(attrs)) return null;
            
            // Seek for style="..." in attributes
            var styleMatch = Regex.Match(attrs, @"style=\""([^\""]*)\""", RegexOptions.IgnoreCase);
            if (!styleMatch.Success) return null;
            
            var style = styleMatch.Groups[1].Value;
            var alignMatch = Regex.Match(style, @"text-align\s*:\s*([^;]+)", RegexOptions.IgnoreCase);
            if (!alignMatch.Success) return null;
            
            // Returns the raw trimmed value; the paragraph path only acts on "justify".
            return alignMatch.Groups[1].Value.Trim();
        }
    }
}
