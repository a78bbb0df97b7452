using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BioRhythmApp.Services;

/// <summary>
/// Скачивание файла обновления. Ошибки и отмена не выбрасываются: результат null, и
/// недокачанный файл не остаётся на диске.
/// </summary>
public static class DownloadService
{
    /// <summary>
    /// Downloads url to targetPath, or, when it is null, to ~/Downloads under the URL's file name
    /// (an older file of that name is replaced). Progress gets (bytes read, total or null when
    /// the server sends no length). Returns the saved path, or null.
    /// </summary>
    public static async Task<string?> DownloadAsync(string url, string? targetPath, IProgress<(long, long?)> progress, CancellationToken ct)
    {
        string? partPath = null;
        try
        {
            var uri = new Uri(url);
            var path = targetPath ?? DefaultTarget(uri);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            // Данные пишутся во временный файл и переименовываются только после полного
            // скачивания.
            partPath = path + ".part";

            using var http = new HttpClient();
            using var resp = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            resp.EnsureSuccessStatusCode();
            long? total = resp.Content.Headers.ContentLength;

            await using (var src = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
            await using (var dst = new FileStream(partPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true))
            {
                var buf = new byte[81920];
                long read = 0;
                int n;
                progress?.Report((0, total));
                while ((n = await src.ReadAsync(buf, ct).ConfigureAwait(false)) > 0)
                {
                    await dst.WriteAsync(buf.AsMemory(0, n), ct).ConfigureAwait(false);
                    read += n;
                    progress?.Report((read, total));
                }
                // A body shorter than the announced length counts as a failed download.
                if (total is long expected && read != expected) throw new IOException("Incomplete download");
            }

            File.Move(partPath, path, overwrite: true);
            return path;
        }
        catch
        {
            // Отмена, сетевая ошибка или ошибка записи: удаляем недокачанный файл.
            try { if (partPath != null && File.Exists(partPath)) File.Delete(partPath); } catch { }
            return null;
        }
    }

    private static string DefaultTarget(Uri uri)
    {
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        var name = Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath));
        if (string.IsNullOrWhiteSpace(name)) name = "BioRhythm-update";
        return Path.Combine(dir, name);
    }
}
