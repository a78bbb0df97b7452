/*
 * A window that loads a bundled HTML text about temperaments and renders it into a TextBlock
 * through LightHtmlRenderer. The optional close button is wired in the constructor. Any error
 * while opening or reading the asset is shown as a message in that same TextBlock.
 */
using System;
using System.IO;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using BioRhythmApp.Helpers;

namespace BioRhythmApp.Views
{
    public partial class TemperamentInfoWindow : Window
    {
        public TemperamentInfoWindow()
        {
            InitializeComponent();

            // The button is looked up by name and wired only if the XAML defines it.
            var closeButton = this.FindControl<Button>("CloseButton");
            if (closeButton != null)
            {
                closeButton.Click += (_, __) => Close();
            }

            // Must run after InitializeComponent so HtmlHost exists to be found.
            LoadHtmlFromAssets();
        }

        private void InitializeComponent() => AvaloniaXamlLoader.Load(this);

        private void LoadHtmlFromAssets()
        {
            try
            {
                var uri = new Uri("avares://BioRhythm/Assets/astro/temperament.html");
                using var stream = Avalonia.Platform.AssetLoader.Open(uri);
                using var reader = new StreamReader(stream);
                var html = reader.ReadToEnd();

                var host = this.FindControl<TextBlock>("HtmlHost");
                if (host != null)
                    LightHtmlRenderer.RenderInto(host, html);
            }
            catch (Exception ex)
            {
                // The host is looked up again because the first lookup is out of scope here, and
                // the exception text is shown after a Russian prefix.
                var host = this.FindControl<TextBlock>("HtmlHost");
                if (host != null)
                    host.Text = "Не удалось загрузить текст: " + ex.Message;
            }
        }
    }
}
