/*
 * Shows a window that reports download progress as a bar and byte-count text, and exposes a
 * cancellation token that the Cancel button trips before the window closes.
 */
using System;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace BioRhythmApp.Views;

public partial class DownloadProgressWindow : Window
{
    /// <summary>
    /// Callers get this through Token; only the Cancel button handler cancels it.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    public DownloadProgressWindow() { AvaloniaXamlLoader.Load(this); }

    public CancellationToken Token => _cts.Token;

    public void ReportProgress(long downloaded, long? total)
    {
        var status = this.FindControl<TextBlock>("StatusText");
        var bar = this.FindControl<ProgressBar>("Progress");
        if (status is null || bar is null) return;
        if (total is > 0)
        {
            // Integer percent of the total, e.g. 512 of 2048 bytes gives 25; clamping keeps
            // oversized counts within 0–100.
            var percent = Math.Clamp((int)(downloaded * 100 / total.Value), 0, 100);
            bar.Value = percent;
            status.Text = $"Скачано {FormatBytes(downloaded)} из {FormatBytes(total.Value)} ({percent}%)";
        }
        else
        {
            bar.IsIndeterminate = true;
            status.Text = $"Скачано {FormatBytes(downloaded)}";
        }
    }

    private static string FormatBytes(long bytes)
    {
        const string units = "Б КБ МБ ГБ";
        double value = bytes; int i = 0;
        // Divides by 1024 until the value is below 1024 or the last unit is reached, e.g. 1536
        // gives 1.5 in the second unit.
        while (value >= 1024 && i < units.Split(' ').Length - 1)
        {
            value /= 1024; i++;
        }
        return $"{value:0.##} {units.Split(' ')[i]}";
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        _cts.Cancel();
        Close();
    }
}
