/*
 * Avalonia window with two actions: one closes it, and the other opens a full-text HTML file from
 * the application's Assets/Text folder with the system's default handler. When the file is
 * missing, or the launch throws, it shows an InfoDialogWindow with a message instead.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace BioRhythmApp.Views
{
    public partial class LoveDetailsWindow : Window
    {
        public LoveDetailsWindow()
        {
            InitializeComponent();
        }

        private void OnCloseClick(object? sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnReadMoreClick(object? sender, RoutedEventArgs e)
        {
            // Any exception from the launch is caught and reported in a dialog, so it does not
            // escape the click handler.
            try
            {
                // Путь к файлу с полным текстом
                string htmlPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Text", "Любовь.html");
                
                // If the file is removed after this check, the launch fails and the catch block
                // reports it.
                if (System.IO.File.Exists(htmlPath))
                {
                    // Открываем файл в браузере или текстовом редакторе
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = htmlPath,
                        UseShellExecute = true
                    });
                }
                else
                {
                    var infoDialog = new InfoDialogWindow();
                    infoDialog.SetContent("Файл не найден", "Полный текст недоступен. Файл Любовь.html не найден в папке Assets/Text.");
                    // ShowDialog is not awaited, so the handler returns at once while the dialog
                    // stays modal to this window.
                    infoDialog.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                var infoDialog = new InfoDialogWindow();
                infoDialog.SetContent("Ошибка", $"Не удалось открыть файл: {ex.Message}");
                infoDialog.ShowDialog(this);
            }
        }
    }
}
