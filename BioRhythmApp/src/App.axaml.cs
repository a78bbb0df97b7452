/*
 * Starts the desktop application. It loads user settings, applies the button accent colour,
 * prepares the database and sets emoji sizing resources for the current OS. Only then does it
 * create the main window and give it the app icon. Two handlers are attached to the window's
 * Opened event. One reports a failed Swiss Ephemeris self-check together with the files found next
 * to the app. The other checks for a newer version and can download its installer with a progress
 * window. Failures in the self-check, the update check and icon loading are caught and skipped, so
 * startup carries on.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using BioRhythmApp.Helpers;
using BioRhythmApp.Views;
using BioRhythmApp.Services;

namespace BioRhythmApp
{
    public partial class App : Application
    {
        /// <summary>
        /// Loads the XAML half of this partial class; resources defined there are later overwritten
        /// or extended by the emoji keys set in OnFrameworkInitializationCompleted.
        /// </summary>
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Settings load first because the accent call reads AppSettings values. The emoji
        /// resources are set before MainWindow is constructed, so they are already in the
        /// application resources when it is built.
        /// </summary>
        public override void OnFrameworkInitializationCompleted()
        {
            // Загружаем пользовательские настройки перед созданием интерфейса
            AppSettings.Load();
            // Применяем пользовательский цвет кнопок
            ThemeHelper.ApplyAccent(AppSettings.ButtonAccentColor, AppSettings.CustomAccentHex);
            // Инициализируем БД и схему
            BioRhythmApp.Services.DatabaseService.InitializeDatabase();

            // Подбираем размер эмодзи под ОС
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // На Windows увеличиваем высоту строки эмодзи и отступ сверху
                Resources["EmojiFontSize"] = 16.0;
                // Only Windows gets a taller emoji line (28 instead of 22) and a larger top margin
                // (4 instead of 2); the font size is 16 on every platform.
                Resources["EmojiLineHeight"] = 28.0;
                Resources["EmojiTopMargin"] = new Avalonia.Thickness(0, 4, 0, 0);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // The macOS branch and the fallback branch set identical values.
                Resources["EmojiFontSize"] = 16.0;
                Resources["EmojiLineHeight"] = 22.0;
                Resources["EmojiTopMargin"] = new Avalonia.Thickness(0, 2, 0, 0);
            }
            else
            {
                Resources["EmojiFontSize"] = 16.0;
                Resources["EmojiLineHeight"] = 22.0;
                Resources["EmojiTopMargin"] = new Avalonia.Thickness(0, 2, 0, 0);
            }

            // Основное окно
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Window creation and both Opened handlers run only under the classic desktop
                // lifetime; under any other lifetime the method goes straight to the base call.
                desktop.MainWindow = new MainWindow();
                // Устанавливаем иконку приложения для окна
                TryApplyWindowIcon(desktop.MainWindow);
                // Проверка инициализации Swiss Ephemeris при запуске: информационное окно при сбое
                try
                {
                    // Настраиваем переменную окружения EPHE, чтобы библиотека нашла свои .se1
                    SwissEphemerisService.ConfigureEphePath();
                    // A probe call at the current UTC time with 0 as its second argument; the
                    // computed value is discarded and only the success flag matters. If anything
                    // in this block throws, the catch below swallows it and no dialog is ever
                    // shown.
                    bool swissOk = SwissEphemerisService.TryGetEclipticLongitude(DateTime.UtcNow, 0, out _);
                    // The version is read whether or not the probe succeeded; a null result is
                    // shown in the dialog as not determined.
                    var ver = SwissEphemerisService.TryGetVersion();
                    if (!swissOk)
                    {
                        // File presence is checked here, at startup, and captured by the closure,
                        // so the dialog reports what existed when the probe failed.
                        var baseDir = AppContext.BaseDirectory;
                        var ephe = System.IO.Path.Combine(baseDir, "Assets", "ephe");
                        bool hasDylib = File.Exists(System.IO.Path.Combine(ephe, "libswisseph.dylib"));
                        bool hasSo = File.Exists(System.IO.Path.Combine(ephe, "libswe.so"));
                        bool hasSo2 = File.Exists(System.IO.Path.Combine(ephe, "libswe.so.2"));
                        bool hasSo20 = File.Exists(System.IO.Path.Combine(ephe, "libswe.so.2.0"));
                        bool hasSwedll32 = File.Exists(System.IO.Path.Combine(ephe, "swedll32.dll"));
                        bool hasSwedll64 = File.Exists(System.IO.Path.Combine(ephe, "swedll64.dll"));
                        bool hasSeas = File.Exists(System.IO.Path.Combine(ephe, "seas_18.se1"));
                        bool hasSemo = File.Exists(System.IO.Path.Combine(ephe, "semo_18.se1"));
                        bool hasSepl = File.Exists(System.IO.Path.Combine(ephe, "sepl_18.se1"));
                        bool hasLeap = File.Exists(System.IO.Path.Combine(ephe, "seleapsec.txt"));
                        // The dialog is deferred until Opened so it has a visible owner. This
                        // handler is subscribed before the update check, so it starts first, but
                        // it yields at its await, so the update check is not held back until this
                        // dialog closes.
                        desktop.MainWindow!.Opened += async (_, __) =>
                        {
                            var dlg = new InfoDialogWindow();
                            // Checks run in the order macOS, Windows, Linux; any other OS is
                            // labelled Unknown.
                            var platform = RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "macOS" : RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows" : RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "Linux" : "Unknown";
                            // Only the native library names for the running OS are listed; on an
                            // unrecognised OS this part is empty.
                            string filesLine = RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? $"\n  libswisseph.dylib: {(hasDylib ? "OK" : "нет")}" :
                                               RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? $"\n  libswe.so: {(hasSo ? "OK" : "нет")}\n  libswe.so.2: {(hasSo2 ? "OK" : "нет")}\n  libswe.so.2.0: {(hasSo20 ? "OK" : "нет")}" :
                                               RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? $"\n  swedll32.dll: {(hasSwedll32 ? "OK" : "нет")}\n  swedll64.dll: {(hasSwedll64 ? "OK" : "нет")}" : string.Empty;
                            // The four data files are reported on every platform, while the
                            // quarantine-removal hint is appended only on macOS.
                            string msg = "Не удалось инициализировать астроданные (Swiss Ephemeris)." +
                                         $"\nOS: {platform}, версия библиотеки: {ver ?? "не определена"}\nПуть к эфемеридам: {ephe}\nФайлы:" + filesLine +
                                         "\n  seas_18.se1: " + (hasSeas ? "OK" : "нет") +
                                         "\n  semo_18.se1: " + (hasSemo ? "OK" : "нет") +
                                         "\n  sepl_18.se1: " + (hasSepl ? "OK" : "нет") +
                                         "\n  seleapsec.txt: " + (hasLeap ? "OK" : "нет") +
                                         (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "\n\nПодсказка macOS: если запуск из архива блокировался, выполните команду:\n xattr -dr com.apple.quarantine BioRhythmApp.app" : string.Empty);
                            dlg.SetContent("Эфемериды не инициализированы", msg);
                            await dlg.ShowDialogAsync(desktop.MainWindow!);
                        };
                    }
                }
                catch { /* если проверка не прошла — просто продолжаем работу */ }

                // Фоновая проверка обновлений при запуске
                desktop.MainWindow!.Opened += async (_, __) =>
                {
                    // Any failure in the version lookup, network check, dialogs or download ends
                    // this handler silently.
                    try
                    {
                        var asm = System.Reflection.Assembly.GetExecutingAssembly();
                        var infoAttr = (System.Reflection.AssemblyInformationalVersionAttribute?)Attribute.GetCustomAttribute(asm, typeof(System.Reflection.AssemblyInformationalVersionAttribute));
                        var currentVersion = new Version(asm.GetName().Version?.ToString() ?? "0.0.0.0");
                        if (!string.IsNullOrWhiteSpace(infoAttr?.InformationalVersion))
                        {
                            var infoVer = UpdateService.TryParseVersionForUi(infoAttr!.InformationalVersion);
                            if (infoVer is not null) currentVersion = infoVer;
                        }
                        var info = await UpdateService.CheckAsync(currentVersion);
                        if (info.IsUpdateAvailable)
                        {
                            // The confirm dialog is reused with relabelled buttons; controls are
                            // looked up by name, and any that are not found keep their original
                            // text.
                            var dlgConfirm = new ConfirmDeleteWindow();
                            string versionText = info.LatestVersion?.ToString() ?? string.Empty;
                            string notes = string.IsNullOrWhiteSpace(info.ReleaseNotes) ? string.Empty : ("\n\nЧто нового:\n" + info.ReleaseNotes);
                            dlgConfirm.SetContent(
                                "Доступно обновление",
                                $"Доступна новая версия: {versionText}.\nТекущая версия: {currentVersion}.{notes}\n\nНажмите \"Скачать\", чтобы загрузить установочный файл, или \"Напомнить позже\" для пропуска."
                            );
                            var okBtn = dlgConfirm.FindControl<Button>("OkBtn");
                            var cancelBtn = dlgConfirm.FindControl<Button>("CancelBtn");
                            if (okBtn is not null) okBtn.Content = "Скачать";
                            if (cancelBtn is not null) cancelBtn.Content = "Напомнить позже";
                            // Only a true result, meaning the confirm button was chosen, leads to
                            // a download; declining does nothing further.
                            if (await dlgConfirm.ShowConfirmDialog(desktop.MainWindow!))
                            {
                                // With a blank download URL the flow stops here without any
                                // message.
                                if (!string.IsNullOrWhiteSpace(info.DownloadUrl))
                                {
                                    // окно прогресса для скачивания
                                    var progressWin = new DownloadProgressWindow();
                                    // The progress window is shown non-modally so it stays live
                                    // while the download runs, and its Token is handed to the
                                    // download so the window can cancel it.
                                    progressWin.Show(desktop.MainWindow!);

                                    // Progress<T> captures the current synchronization context, so
                                    // reports are raised there rather than on the download's
                                    // thread.
                                    var progress = new Progress<(long, long?)>(p => progressWin.ReportProgress(p.Item1, p.Item2));
                                    var savePath = await DownloadService.DownloadAsync(info.DownloadUrl!, null, progress, progressWin.Token);

                                    // Closing is wrapped so an exception from Close, such as the
                                    // window already being closed, cannot skip the result dialog.
                                    try { progressWin.Close(); } catch { }

                                    var done = new InfoDialogWindow();
                                    // A null, empty or whitespace save path is treated as a failed
                                    // download.
                                    if (!string.IsNullOrWhiteSpace(savePath))
                                    {
                                        done.SetContent("Скачивание завершено", "Файл сохранён: " + savePath + "\nОткройте файл, чтобы начать установку.");
                                    }
                                    else
                                    {
                                        done.SetContent("Ошибка", "Не удалось скачать файл обновления.");
                                    }
                                    await done.ShowDialogAsync(desktop.MainWindow!);
                                }
                            }
                        }
                    }
                    catch { /* молча игнорируем ошибки проверки обновлений */ }
                };
            }

            // The base call comes last, after the window and handlers are in place.
            base.OnFrameworkInitializationCompleted();
        }

        /// <summary>
        /// Sets the window icon and the macOS dock icon from one bundled PNG; any loading error
        /// leaves the default icon.
        /// </summary>
        private static void TryApplyWindowIcon(Window window)
        {
            try
            {
                using var asset = Avalonia.Platform.AssetLoader.Open(new Uri("avares://BioRhythm/Assets/Icon/base.png"));
                // Создаем свою копию потока на случай нескольких использований (например, Dock icon)
                using var ms = new MemoryStream();
                asset.CopyTo(ms);
                // The asset is copied into a byte array because the bytes are used twice: a fresh
                // MemoryStream for the window icon and the raw array for the dock icon.
                var bytes = ms.ToArray();
                window.Icon = new Avalonia.Controls.WindowIcon(new MemoryStream(bytes));
                BioRhythmApp.Helpers.MacDockIcon.TrySetDockIcon(bytes);
            }
            catch { /* игнорируем ошибки загрузки иконки */ }
        }
    }
}
