/*
 * Sets up the headless Avalonia test application with Skia and keeps app data out of the user's
 * profile by pointing HOME and the XDG folders at a temp directory at module load.
 */
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using BioRhythmApp;

[assembly: AvaloniaTestApplication(typeof(BioRhythm.Tests.TestAppBuilder))]

namespace BioRhythm.Tests;

public static class TestAppBuilder
{
    // Данные приложения (БД, настройки) — во временной папке, не в профиле пользователя
    [ModuleInitializer]
    internal static void IsolateUserData()
    {
        // The process id in the name keeps concurrent test runs apart.
        var dir = Path.Combine(Path.GetTempPath(), "biorhythm-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        Environment.SetEnvironmentVariable("HOME", dir);
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
