using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Interactivity;
using System.IO;
using BioRhythmApp.Helpers;

namespace BioRhythmApp.Views
{
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();
            // Must run after InitializeComponent, since FindControl needs the named controls to
            // exist.
            LoadContent();
        }

        private void LoadContent()
        {
            try
            {
                // Загружаем HTML без внешнего движка
                string baseDir = AppContext.BaseDirectory;
                var htmlPath = Path.Combine(baseDir, "Assets", "Text", "Help.html");
                
                if (File.Exists(htmlPath))
                {
                    string html = File.ReadAllText(htmlPath);
                    
                    // Исправляем пути к изображениям для Avalonia
                    // Заменяем абсолютные пути на относительные
                    string baseDirPath = baseDir.TrimEnd(Path.DirectorySeparatorChar).Replace("\\", "/");
                    // baseDir is trimmed of its trailing separator and given forward slashes, so
                    // for a base of C:\App\ the value src="C:/App/Assets/a.png" becomes
                    // src="Assets/a.png".
                    html = html.Replace($"src=\"{baseDirPath}/", "src=\"");
                    
                    // Также исправляем пути, если они были заменены на avares://BioRhythm/Assets/
                    // На правильные относительные пути Assets/
                    html = System.Text.RegularExpressions.Regex.Replace(
                        html, 
                        @"src=""[^""]*/Assets/", 
                        "src=\"Assets/");
                    
                    var helpText = this.FindControl<TextBlock>("HelpText");
                    if (helpText != null)
                    {
                        // Парсим и отображаем HTML с интерактивными ссылками
                        LightHtmlRenderer.RenderInto(helpText, html, OnAnchorClick);
                    }
                }
                else
                {
                    // Попытка загрузить из ресурсов, если файла на диске нет
                    try
                    {
                        // The embedded copy is rendered as stored, without the src rewriting
                        // applied to the disk file.
                        using var stream = Avalonia.Platform.AssetLoader.Open(new Uri("avares://BioRhythm/Assets/Text/Help.html"));
                        using var reader = new StreamReader(stream);
                        string html = reader.ReadToEnd();
                        var helpText = this.FindControl<TextBlock>("HelpText");
                        if (helpText != null)
                        {
                            LightHtmlRenderer.RenderInto(helpText, html, OnAnchorClick);
                        }
                        // Any exception in this block, including one thrown while rendering, ends
                        // in the not-found message rather than the outer error message.
                        return;
                    }
                    catch 
                    { 
                        var helpText = this.FindControl<TextBlock>("HelpText");
                        if (helpText != null)
                            helpText.Text = "Файл справки не найден. Убедитесь, что Assets/Text/Help.html включён в сборку."; 
                    }
                }
            }
            catch (Exception ex)
            {
                var helpText = this.FindControl<TextBlock>("HelpText");
                if (helpText != null)
                    helpText.Text = $"Не удалось загрузить справку: {ex.Message}";
            }
        }

        private void OnCloseClick(object? sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnAnchorClick(string id)
        {
            try
            {
                var scroller = this.FindControl<ScrollViewer>("HelpScroll");
                if (scroller == null) return;
                // Ищем элемент, у которого Tag == id
                var target = FindByTag(scroller, id);
                // An unknown id does nothing, and the catch keeps a failing link from closing the
                // window. A viewport-high rect below the anchor puts the anchor at the top.
                target?.BringIntoView(new Rect(0, 0, 0, scroller.Viewport.Height));
            }
            catch { }
        }

        /// <summary>
        /// Depth-first search where the first match wins. Only Panel children, ContentControl
        /// content, Decorator children and TextBlock inline containers are descended into. Tags
        /// match by their ToString text.
        /// </summary>
        private static Control? FindByTag(Control root, string tag)
        {
            if (root != null && root.Tag != null && root.Tag.ToString() == tag) return root;
            switch (root)
            {
                case Panel p:
                    foreach (var child in p.Children)
                    {
                        if (child is Control c)
                        {
                            var match = FindByTag(c, tag);
                            if (match != null) return match;
                        }
                    }
                    break;
                case ContentControl cc when cc.Content is Control childC:
                    var inner = FindByTag(childC, tag);
                    if (inner != null) return inner;
                    break;
                case Decorator dec when dec.Child is Control childD:
                    var found = FindByTag(childD, tag);
                    if (found != null) return found;
                    break;
                case TextBlock tb when tb.Inlines != null:
                    foreach (var inline in tb.Inlines)
                        if (inline is InlineUIContainer { Child: Control ui } && FindByTag(ui, tag) is { } hit) return hit;
                    break;
            }
            return null;
        }
    }
}
