/*
 * Checks a JSON manifest over HTTP for a newer release. CheckAsync downloads the manifest at
 * ManifestUrl and reads its version, its notes, and the asset URL stored under the platform
 * identifier that GetRid builds. It reports an update only when the parsed version is greater than
 * the caller's and this platform has a non-blank URL. Any failure yields a result with no update.
 */
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BioRhythmApp.Services;

public static class UpdateService
{
    /// <summary>
    /// The BIORHYTHM_UPDATE_URL environment variable, read once at type initialization, overrides
    /// the built-in address. The setter can change it at run time.
    /// </summary>
    public static string ManifestUrl { get; set; } = Environment.GetEnvironmentVariable("BIORHYTHM_UPDATE_URL") ?? "https://updates.example/updates/latest.json";

    public class UpdateInfo
    {
        public bool IsUpdateAvailable { get; init; }
        public Version CurrentVersion { get; init; } = new();
        public Version? LatestVersion { get; init; }
        public string? DownloadUrl { get; init; }
        public string? ReleaseNotes { get; init; }
    }

    /// <summary>
    /// A new HttpClient is created and disposed on each call. Expected manifest shape: a version
    /// string, an optional notes string, and an assets object that maps platform identifiers to
    /// download URLs.
    /// </summary>
    public static async Task<UpdateInfo> CheckAsync(Version current, CancellationToken ct = default)
    {
        try
        {
            using var http = new HttpClient();
            using var resp = await http.GetAsync(ManifestUrl, ct).ConfigureAwait(false);
            resp.EnsureSuccessStatusCode();
            await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: ct).ConfigureAwait(false);
            var root = doc.RootElement;

            var latestStr = root.TryGetProperty("version", out var v) ? v.GetString() : null;
            var latest = TryParseVersion(latestStr);
            var notes = root.TryGetProperty("notes", out var n) ? n.GetString() : null;

            // assets: per-RID URL
            var rid = GetRid();
            string? url = null;
            // The key lookup is exact and case-sensitive, for example "win-x64" on 64-bit Windows.
            // A non-object assets value or a missing key leaves url null.
            if (root.TryGetProperty("assets", out var assets) && assets.ValueKind == JsonValueKind.Object &&
                assets.TryGetProperty(rid, out var el))
                url = el.GetString();

            // Version comparison counts unspecified components as lower, so 1.2.0 is newer than
            // 1.2. A manifest version of 1.1.16-beta.1 against a current 1.1.15 counts as an
            // update.
            bool hasUpdate = latest is not null && latest > current && !string.IsNullOrWhiteSpace(url);
            return new UpdateInfo
            {
                IsUpdateAvailable = hasUpdate,
                CurrentVersion = current,
                LatestVersion = latest,
                DownloadUrl = url,
                ReleaseNotes = notes
            };
        }
        catch
        {
            // Network errors, a non-success status, malformed JSON, a non-string version or notes,
            // and cancellation all end here. Callers cannot tell them apart from "no update".
            return new UpdateInfo { IsUpdateAvailable = false, CurrentVersion = current };
        }
    }

    private static Version? TryParseVersion(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        // strip any pre-release/metadata like 1.1.16-beta.1 or 1.1.16+build
        var core = s.Split(new[] { '-', '+' })[0];
        return Version.TryParse(core, out var v) ? v : null;
    }

    public static Version? TryParseVersionForUi(string? s) => TryParseVersion(s);

    private static string GetRid()
    {
        var isMac = OperatingSystem.IsMacOS();
        var isWin = OperatingSystem.IsWindows();
        var isLinux = OperatingSystem.IsLinux();
        // The architecture enum name is lowercased, so X64 gives "x64" and Arm64 gives "arm64". On
        // an OS other than the three checked, the result is "unknown".
        var arch = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
        if (arch == "arm64") arch = "arm64"; else if (arch == "x64") arch = "x64"; // fallback
        if (isMac) return $"macos-{arch}";
        if (isWin) return $"win-{arch}";
        if (isLinux) return $"linux-{arch}";
        return "unknown";
    }
}
