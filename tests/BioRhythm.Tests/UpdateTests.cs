/*
 * Tests update checking and downloading against a loopback HTTP server started per test from a
 * path-to-bytes dictionary. Each test points UpdateService.ManifestUrl at the served manifest,
 * whose assets are keyed by the runtime id built in Rid, then checks version comparison and, for a
 * newer version, the downloaded file and its progress reports.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json;
using BioRhythmApp.Services;

namespace BioRhythm.Tests;

// Проверка и скачивание обновления у локального сервера на 127.0.0.1
public class UpdateTests
{
    /// <summary>
    /// Produces keys such as linux-x64 from the OS and the lowercased process architecture.
    /// </summary>
    static readonly string Rid = (OperatingSystem.IsWindows() ? "win" : OperatingSystem.IsMacOS() ? "macos" : "linux")
                                 + "-" + RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();

    // Отдаёт files[путь]; остальное — 404. Возвращает адрес сервера.
    static string Serve(Dictionary<string, byte[]> files)
    {
        // Port 0 gives a free port; the probe is stopped so HttpListener can bind it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)l.LocalEndpoint).Port}/";
        l.Stop();
        var http = new HttpListener();
        http.Prefixes.Add(url);
        http.Start();
        _ = Task.Run(async () =>
        {
            while (http.IsListening)
            {
                var ctx = await http.GetContextAsync();
                if (files.TryGetValue(ctx.Request.Url!.AbsolutePath, out var body))
                {
                    // Setting the length lets the client know the total, which the final progress
                    // report is expected to carry.
                    ctx.Response.ContentLength64 = body.Length;
                    await ctx.Response.OutputStream.WriteAsync(body);
                }
                else ctx.Response.StatusCode = 404;
                ctx.Response.Close();
            }
        });
        return url;
    }

    static Dictionary<string, byte[]> Manifest(string version, string assetUrl) => new()
    {
        ["/latest.json"] = JsonSerializer.SerializeToUtf8Bytes(new { version, notes = "Новое", assets = new Dictionary<string, string> { [Rid] = assetUrl } })
    };

    class Recorder : IProgress<(long, long?)>
    {
        public readonly List<(long Read, long? Total)> Reports = new();
        public void Report((long, long?) p) => Reports.Add(p);
    }

    [Fact]
    public async Task NewerVersion_IsFoundAndItsFileDownloadedWithProgress()
    {
        var payload = new byte[300_000];
        new Random(5).NextBytes(payload);
        var files = new Dictionary<string, byte[]>();
        var url = Serve(files);
        // The server is started first because the asset URL needs its port; the dictionary is read
        // on each request, so entries added now are served.
        files["/latest.json"] = Manifest("1.1.0", url + "1.1.0/app.tar.gz")["/latest.json"];
        files["/1.1.0/app.tar.gz"] = payload;
        UpdateService.ManifestUrl = url + "latest.json";

        var info = await UpdateService.CheckAsync(new Version(1, 0, 0), TestContext.Current.CancellationToken);
        Assert.True(info.IsUpdateAvailable);
        Assert.Equal(new Version(1, 1, 0), info.LatestVersion);
        Assert.Equal("Новое", info.ReleaseNotes);

        var target = Path.Combine(Path.GetTempPath(), "upd-" + Guid.NewGuid().ToString("N"), "app.tar.gz");
        var progress = new Recorder();
        Assert.Equal(target, await DownloadService.DownloadAsync(info.DownloadUrl!, target, progress, TestContext.Current.CancellationToken));
        Assert.Equal(payload, File.ReadAllBytes(target));
        Assert.False(File.Exists(target + ".part"));
        // A 300,000-byte body must arrive in several chunks, giving more than two progress
        // reports.
        Assert.True(progress.Reports.Count > 2);
        Assert.Equal((payload.Length, (long?)payload.Length), progress.Reports[^1]);

        // Файла нет на сервере — ошибка, ничего не сохранено
        Assert.Null(await DownloadService.DownloadAsync(url + "missing.tar.gz", target + "2", progress, TestContext.Current.CancellationToken));
        Assert.False(File.Exists(target + "2"));
    }

    [Theory]
    [InlineData("1.0.0")]
    [InlineData("0.9.5")]
    public async Task SameOrOlderVersion_IsNoUpdate(string version)
    {
        // The asset URL on port 1 is never fetched, since no update is found.
        var url = Serve(Manifest(version, "http://127.0.0.1:1/app.tar.gz"));
        UpdateService.ManifestUrl = url + "latest.json";
        var info = await UpdateService.CheckAsync(new Version(1, 0, 0), TestContext.Current.CancellationToken);
        Assert.False(info.IsUpdateAvailable);
        // LatestVersion still reports the manifest version when it is not newer.
        Assert.Equal(Version.Parse(version), info.LatestVersion);
    }
}
