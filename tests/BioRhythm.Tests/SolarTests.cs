/*
 * Tests the solar weather service and the solar panel against a loopback HTTP server that returns
 * canned feed bodies by request path. A module initializer picks a free port, starts the listener
 * and writes its address into both feed environment variables before the service is first used.
 * Each test installs or removes bodies with Serve, then reads through Fetch, which switches the
 * index source and drops the service cache so the new bodies are read. The collection runs without
 * parallelism because the settings and the service cache are static and shared.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using BioRhythmApp.Helpers;
using BioRhythmApp.Models;
using BioRhythmApp.Services;
using BioRhythmApp.Views;

namespace BioRhythm.Tests;

// Идёт после параллельных тестов: настройки и кэш сервиса общие
[CollectionDefinition("solar", DisableParallelization = true)]
public class SolarCollection { }

[Collection("solar")]
public class SolarTests
{
    /// <summary>
    /// Guarded by a lock because tests change it while the server task reads it.
    /// </summary>
    static readonly Dictionary<string, string> Feeds = new();

    // Ленты NOAA и XRAS отдаёт HttpListener на 127.0.0.1; адрес — в переменных окружения до первого обращения к сервису
    [ModuleInitializer]
    internal static void ServeFeeds()
    {
        // Binding to port 0 lets the OS choose a free port; the probe is stopped so HttpListener
        // can take that same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        var http = new HttpListener();
        http.Prefixes.Add(url + "/");
        http.Start();
        Environment.SetEnvironmentVariable("BIORHYTHM_NOAA_URL", url);
        Environment.SetEnvironmentVariable("BIORHYTHM_XRAS_URL", url);
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var ctx = await http.GetContextAsync();
                string? body;
                lock (Feeds) Feeds.TryGetValue(ctx.Request.Url!.AbsolutePath, out body);
                try
                {
                    ctx.Response.StatusCode = body == null ? 404 : 200;
                    await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body ?? ""));
                    ctx.Response.Close();
                }
                catch (Exception) { } // клиент ушёл раньше ответа — следующий запрос всё равно обслужим
            }
        });
    }

    /// <summary>
    /// Passing null removes the path, so the next request for it returns 404 and the service sees
    /// that source fail.
    /// </summary>
    static void Serve(string path, string? body) { lock (Feeds) { if (body == null) Feeds.Remove(path); else Feeds[path] = body; } }

    static async Task<SolarData> Fetch(SolarIndexSource source)
    {
        AppSettings.SolarIndexSource = source;
        // Without clearing the cache the service could return data fetched under an earlier source
        // or feed set.
        SolarWeatherService.InvalidateCache();
        return await SolarWeatherService.GetCurrentSolarWeatherAsync();
    }

    /// <summary>
    /// Rows are yesterday 7.00, today at midnight 5.33 and three hours later 4.67; the tests expect
    /// 5.33.
    /// </summary>
    static void ServeNoaaKp(DateTime now) => Serve("/products/noaa-planetary-k-index.json",
        $"[[\"time_tag\",\"Kp\"],[\"{now.Date.AddDays(-1):s}\",\"7.00\"],[\"{now.Date:s}\",\"5.33\"],[\"{now.Date.AddHours(3):s}\",\"4.67\"]]");

    [Fact]
    public async Task CurrentWeather_FromServedFeeds_AndImpactOfItsKp()
    {
        var now = DateTime.UtcNow;
        ServeNoaaKp(now);
        Serve("/products/solar-wind/plasma-1-day.json",
            $"[[\"time_tag\",\"density\",\"speed\",\"temperature\"],[\"{now.AddHours(-1):s}\",\"3.10\",\"420.0\",\"1\"],[\"{now:s}\",\"7.20\",\"612.4\",\"1\"]]");
        Serve("/json/goes/primary/xray-flares-latest.json",
            $"[{{\"begin_time\":\"{now.AddHours(-6):s}Z\",\"max_time\":\"{now.AddHours(-5):s}Z\",\"end_time\":\"{now.AddHours(-4):s}Z\",\"max_class\":\"M2.3\"}}]");
        // Время вспышки в UTC («…Z») не должно зависеть от часового пояса машины
        var tz = Environment.GetEnvironmentVariable("TZ");
        // New York is several hours off UTC, so if the flare's Z times were read as local time,
        // the five-hour check below would fail.
        Environment.SetEnvironmentVariable("TZ", "America/New_York");
        TimeZoneInfo.ClearCachedData();
        try
        {
            var data = await Fetch(SolarIndexSource.Noaa);
            Assert.Equal((5.33, 612.4, 7.2, "M2.3"), (data.KpIndex, data.SolarWindSpeed, data.ProtonDensity, data.LastFlare!.Class + data.LastFlare.Intensity.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            // The flare's max_time is now minus five hours, so TimeSince lands just above 5 hours.
            Assert.InRange(data.LastFlare.TimeSince.TotalHours, 5, 5.1);
            var impact = SolarWeatherService.AnalyzeBiologicalImpact(data);
            Assert.Equal(RiskCategory.Moderate, impact.RiskCategory);
            Assert.Contains("Умеренное геомагнитное воздействие", impact.Recommendations);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public async Task KpIndex_ChosenSourceFirst_OtherWhenItFails()
    {
        var now = DateTime.UtcNow;
        ServeNoaaKp(now);
        Serve("/txt/kpm_RAL5.txt", $"# date|doy|Ap|Kp sum|Kp max\n{now.AddHours(3):yyyy-MM-dd}|347|25|27.00|3.67\n");
        // With XRAS chosen and its file present, its Kp max column value 3.67 wins over NOAA's
        // 5.33.
        Assert.Equal(3.67, (await Fetch(SolarIndexSource.Xras)).KpIndex);
        Serve("/txt/kpm_RAL5.txt", null);
        // With the XRAS file gone (404), the service falls back to NOAA and returns 5.33.
        Assert.Equal(5.33, (await Fetch(SolarIndexSource.Xras)).KpIndex);
    }

    static object? Field(object? target, string name) =>
        typeof(SolarPanel).GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)!.GetValue(target);

    [AvaloniaFact]
    public async Task Panel_RetriesHistoryAfterBothSourcesFailed_AndKeepsOneTimer()
    {
        Serve("/txt/kpm_RAL5.txt", null);
        Serve("/products/noaa-planetary-k-index.json", null);
        // Clears the static history cache so data left by earlier tests cannot satisfy the retry
        // check.
        typeof(SolarPanel).GetField("_cachedKpHistory", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        var panel = new SolarPanel();
        await panel.ReloadDataAsync();
        var day = DateTime.UtcNow.Date.AddDays(-1);
        Serve("/txt/kpm_RAL5.txt", $"{day:yyyy-MM-dd}|347|25|27.00|3.67\n");
        await panel.ReloadDataAsync();
        // The second reload must refetch after the failed first one and store yesterday's 3.67
        // under its date key.
        Assert.Equal(3.67, ((Dictionary<DateTime, double>)Field(null, "_cachedKpHistory")!)[day]);

        // Таймер обновления идёт, пока панель в дереве; после повторного подключения — один
        var w = new Window { Content = panel };
        w.Show();
        var first = (DispatcherTimer)Field(panel, "_autoTimer")!;
        w.Content = null;
        // Detaching and reattaching the panel must stop the old timer and start a new one, so only
        // one runs.
        w.Content = panel;
        Assert.False(first.IsEnabled);
        Assert.True(((DispatcherTimer)Field(panel, "_autoTimer")!).IsEnabled);
        w.Close();
    }
}
