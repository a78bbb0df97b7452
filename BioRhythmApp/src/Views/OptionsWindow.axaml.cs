/*
 * Mirrors an OptionsSettings value onto the window's controls and reads it back when the user
 * confirms. ApplySettings selects combo items by fixed indexes, while ReadSettings maps the
 * selected items' Tag strings back to enums, so the item order in the markup and the tag strings
 * have to agree. OK applies the chosen accent through ThemeHelper and closes the window with the
 * new settings as the result; Cancel closes it with null. The window also shows or hides the
 * custom accent hex row, runs an update check with an optional download, and opens a folder
 * picker. A tunnelling pointer handler closes open dropdowns when the user clicks elsewhere.
 */
using System;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using BioRhythmApp.Helpers;
using BioRhythmApp.Services;
using System.Linq;

namespace BioRhythmApp.Views
{
    public partial class OptionsWindow : Window
    {
        /// <summary>
        /// These control references are filled in by name in the constructor, and FindControl
        /// returns null for a name the markup lacks, so every later use is null-guarded.
        /// </summary>
        private CheckBox? _primaryTripleCheck;
        private ComboBox? _solarSourceCombo;
        private ComboBox? _solarUpdateCombo;
        private ComboBox? _biosphereModelCombo;
        private TextBox? _exportFolderText;
        private ComboBox? _accentCombo;
        private TextBox? _accentHexText;
        private Grid? _accentHexRow;
        private TextBlock? _accentHexError;

        public OptionsWindow()
        {
            // The XAML has to be loaded before the FindControl lookups below, because the named
            // controls exist only after loading.
            InitializeComponent();
            _primaryTripleCheck = this.FindControl<CheckBox>("PrimaryTripleCheck");
            _solarSourceCombo   = this.FindControl<ComboBox>("SolarSourceCombo");
            _solarUpdateCombo   = this.FindControl<ComboBox>("SolarUpdateCombo");
            _biosphereModelCombo = this.FindControl<ComboBox>("BiosphereModelCombo");
            _exportFolderText   = this.FindControl<TextBox>("ExportFolderText");
            _accentCombo        = this.FindControl<ComboBox>("AccentCombo");
            _accentHexText      = this.FindControl<TextBox>("AccentHexText");
            _accentHexRow       = this.FindControl<Grid>("AccentHexRow");
            _accentHexError     = this.FindControl<TextBlock>("AccentHexError");

            if (_accentCombo != null)
            {
                _accentCombo.SelectionChanged += OnAccentSelectionChanged;
            }
            if (_accentHexText != null)
            {
                // PropertyChanged fires for every TextBox property, so the handler filters down to
                // TextProperty.
                _accentHexText.PropertyChanged += OnAccentHexChanged;
            }

            // Tunnel routing lets the window see each press on its way down, before the clicked
            // child control handles it, so outside clicks can close the dropdowns.
            this.AddHandler(InputElement.PointerPressedEvent, OnWindowPointerPressed, RoutingStrategies.Tunnel);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Converts each setting to a combo index. These indexes must match the order of items in
        /// the markup, whose Tags ReadSettings later reads.
        /// </summary>
        public void ApplySettings(OptionsSettings settings)
        {
            if (_primaryTripleCheck != null)
                _primaryTripleCheck.IsChecked = settings.UseTripleAverageInDayInfo;

            if (_solarSourceCombo != null)
            {
                // Xras selects index 1, and any other source selects index 0.
                _solarSourceCombo.SelectedIndex = settings.SolarIndexSource == SolarIndexSource.Xras ? 1 : 0;
            }

            if (_solarUpdateCombo != null)
            {
                // An unrecognised period falls back to index 2, one hour, which is the same
                // default ReadSettings uses.
                _solarUpdateCombo.SelectedIndex = settings.SolarUpdatePeriod switch
                {
                    SolarUpdatePeriod.FifteenMinutes => 0,
                    SolarUpdatePeriod.ThirtyMinutes => 1,
                    SolarUpdatePeriod.OneHour => 2,
                    SolarUpdatePeriod.ThreeHours => 3,
                    SolarUpdatePeriod.OneDay => 4,
                    _ => 2
                };
            }

            if (_biosphereModelCombo != null)
            {
                _biosphereModelCombo.SelectedIndex = settings.BiosphereModel == AppSettings.BiosphereModel.Geocentric ? 1 : 0;
            }

            if (_exportFolderText != null)
            {
                // An empty folder is shown as a placeholder text, and ReadSettings turns that
                // placeholder back into null.
                _exportFolderText.Text = string.IsNullOrWhiteSpace(settings.DefaultExportFolder) ? "(не выбрана)" : settings.DefaultExportFolder;
            }
            if (_accentCombo != null)
            {
                _accentCombo.SelectedIndex = settings.ButtonAccentColor switch
                {
                    AppSettings.ButtonAccent.Blue => 1,
                    AppSettings.ButtonAccent.Green => 2,
                    AppSettings.ButtonAccent.Orange => 3,
                    AppSettings.ButtonAccent.CustomHex => 4,
                    _ => 0
                };
                // Shows or hides the hex row to match the accent index just chosen.
                UpdateHexVisibility();
            }

            if (_accentHexText != null)
            {
                _accentHexText.Text = settings.CustomAccentHex ?? string.Empty;
                ValidateHex(_accentHexText.Text);
            }
        }

        /// <summary>
        /// Reads each combo's selected item Tag without regard to case. When a combo is missing,
        /// has no selection or carries an unknown tag, the result falls back to Noaa, OneHour,
        /// Heliocentric or Purple.
        /// </summary>
        private OptionsSettings ReadSettings()
        {
            bool useTriple = _primaryTripleCheck?.IsChecked == true;

            var sourceItem = _solarSourceCombo?.SelectedItem as ComboBoxItem;
            var solarSource = SolarIndexSource.Noaa;
            // For example, a tag "xras" becomes "XRAS" and selects Xras; any other tag keeps Noaa.
            if (sourceItem?.Tag is string sourceTag && sourceTag.ToUpperInvariant() == "XRAS") solarSource = SolarIndexSource.Xras;

            var periodItem = _solarUpdateCombo?.SelectedItem as ComboBoxItem;
            var solarPeriod = SolarUpdatePeriod.OneHour;
            if (periodItem?.Tag is string periodTag)
            {
                solarPeriod = periodTag.ToLowerInvariant() switch
                {
                    "15m" => SolarUpdatePeriod.FifteenMinutes,
                    "30m" => SolarUpdatePeriod.ThirtyMinutes,
                    "1h" => SolarUpdatePeriod.OneHour,
                    "3h" => SolarUpdatePeriod.ThreeHours,
                    "1d" => SolarUpdatePeriod.OneDay,
                    _ => SolarUpdatePeriod.OneHour
                };
            }

            var modelItem = _biosphereModelCombo?.SelectedItem as ComboBoxItem;
            var biosphereModel = AppSettings.BiosphereModel.Heliocentric;
            if (modelItem?.Tag is string modelTag)
            {
                biosphereModel = modelTag.ToLowerInvariant() == "geo" ? AppSettings.BiosphereModel.Geocentric : AppSettings.BiosphereModel.Heliocentric;
            }

            string? exportFolder = null;
            // The placeholder text and blank text both give a null folder. A real path is trimmed
            // before use.
            if (_exportFolderText != null && !string.IsNullOrWhiteSpace(_exportFolderText.Text) && _exportFolderText.Text != "(не выбрана)")
            {
                exportFolder = _exportFolderText.Text.Trim();
            }
            var accentItem = _accentCombo?.SelectedItem as ComboBoxItem;
            var accent = AppSettings.ButtonAccent.Purple;
            if (accentItem?.Tag is string accentTag)
            {
                accent = accentTag.ToLowerInvariant() switch
                {
                    "blue" => AppSettings.ButtonAccent.Blue,
                    "green" => AppSettings.ButtonAccent.Green,
                    "orange" => AppSettings.ButtonAccent.Orange,
                    "custom" => AppSettings.ButtonAccent.CustomHex,
                    _ => AppSettings.ButtonAccent.Purple
                };
            }

            // The hex text is passed on exactly as typed, whichever accent is selected.
            var customHex = _accentHexText?.Text;

            return new OptionsSettings(useTriple, solarSource, solarPeriod, biosphereModel, exportFolder, accent, customHex);
        }
        private void OnAccentSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            UpdateHexVisibility();
        }

        /// <summary>
        /// The hex row is visible only while the selected item's tag is "custom". The error is
        /// shown only in that case, and only when the current text fails ValidateHex.
        /// </summary>
        private void UpdateHexVisibility()
        {
            bool isCustom = false;
            var accentItem = _accentCombo?.SelectedItem as ComboBoxItem;
            if (accentItem?.Tag is string accentTag)
            {
                isCustom = accentTag.ToLowerInvariant() == "custom";
            }
            if (_accentHexRow != null) _accentHexRow.IsVisible = isCustom;
            if (_accentHexError != null)
            {
                var text = _accentHexText?.Text ?? string.Empty;
                _accentHexError.IsVisible = isCustom && !ValidateHex(text);
            }
        }

        private void OnAccentHexChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property == TextBox.TextProperty)
            {
                // Row visibility stands in for "custom accent selected", so the error stays hidden
                // while the row is hidden.
                var ok = ValidateHex(_accentHexText?.Text ?? string.Empty);
                if (_accentHexError != null)
                    _accentHexError.IsVisible = (_accentHexRow?.IsVisible ?? false) && !ok;
            }
        }

        /// <summary>
        /// Accepts exactly '#' followed by six hex digits in either case. "#1a2B3c" passes. "#abc"
        /// fails on length, and "1a2b3c4" fails because it has no leading '#'.
        /// </summary>
        private static bool ValidateHex(string? text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;
            if (text.Length != 7) return false;
            if (text[0] != '#') return false;
            for (int i = 1; i < 7; i++)
            {
                var c = text[i];
                bool ok = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
                if (!ok) return false;
            }
            return true;
        }
        private void OnOkClick(object? sender, RoutedEventArgs e)
        {
            var settings = ReadSettings();
            // The accent is applied before the window closes, so the theme changes even if the
            // caller ignores the result. Close(settings) hands the settings back as the dialog
            // result.
            ThemeHelper.ApplyAccent(settings.ButtonAccentColor, settings.CustomAccentHex);
            Close(settings);
        }

        private void OnCancelClick(object? sender, RoutedEventArgs e)
        {
            Close(null);
        }

        private async void OnCheckUpdatesClick(object? sender, RoutedEventArgs e)
        {
            var asm = Assembly.GetExecutingAssembly();
            var attr = Attribute.GetCustomAttribute(asm, typeof(AssemblyInformationalVersionAttribute)) as AssemblyInformationalVersionAttribute;
            var currentVersion = new Version(asm.GetName().Version?.ToString() ?? "0.0.0.0");
            if (!string.IsNullOrWhiteSpace(attr?.InformationalVersion))
            {
                var parsed = UpdateService.TryParseVersionForUi(attr.InformationalVersion);
                if (parsed != null) currentVersion = parsed;
            }

            var owner = this;
            var result = await UpdateService.CheckAsync(currentVersion);
            // When no update is available, the window shows an info dialog and stops there.
            if (!result.IsUpdateAvailable)
            {
                var noDlg = new InfoDialogWindow();
                noDlg.SetContent("Обновления", $"Установлена актуальная версия: {currentVersion}.");
                await noDlg.ShowDialogAsync(owner);
                return;
            }

            var newVersion = result.LatestVersion?.ToString() ?? "";
            var notes = string.IsNullOrWhiteSpace(result.ReleaseNotes) ? "" : ("\n\nЧто нового:\n" + result.ReleaseNotes);
            var confirmDlg = new ConfirmDeleteWindow();
            confirmDlg.SetContent("Доступно обновление", $"Доступна новая версия: {newVersion}.\nТекущая версия: {currentVersion}.{notes}\n\nНажмите \"Скачать\", чтобы загрузить установочный файл, или \"Напомнить позже\" для пропуска.");
            // The confirm dialog's buttons are relabelled for download and remind-later. If either
            // button is not found, its label is left unchanged.
            var okBtn = confirmDlg.FindControl<Button>("OkBtn");
            var cancelBtn = confirmDlg.FindControl<Button>("CancelBtn");
            if (okBtn != null) okBtn.Content = "Скачать";
            if (cancelBtn != null) cancelBtn.Content = "Напомнить позже";
            var confirmed = await confirmDlg.ShowConfirmDialog(owner);
            // The download starts only after the user confirms and a download URL is present.
            // Otherwise the method ends without another dialog.
            if (confirmed && !string.IsNullOrWhiteSpace(result.DownloadUrl))
            {
                var progressWin = new DownloadProgressWindow();
                progressWin.Show(owner);
                // Progress<T> posts reports to the synchronization context it was created on, here
                // the UI thread, so the progress window can be updated directly.
                var progress = new Progress<(long Downloaded, long? Total)>(p => progressWin.ReportProgress(p.Downloaded, p.Total));
                // A blank returned path is treated below as a failed download.
                var path = await DownloadService.DownloadAsync(result.DownloadUrl, null, progress, progressWin.Token);
                // Any exception from closing the progress window is swallowed, so the result
                // dialog still appears.
                try { progressWin.Close(); } catch { }
                var resultDlg = new InfoDialogWindow();
                if (!string.IsNullOrWhiteSpace(path))
                {
                    resultDlg.SetContent("Скачивание завершено", "Файл сохранён: " + path + "\nОткройте файл, чтобы начать установку.");
                }
                else
                {
                    resultDlg.SetContent("Ошибка", "Не удалось скачать файл обновления.");
                }
                await resultDlg.ShowDialogAsync(owner);
            }
        }
        /// <summary>
        /// Only the first picked folder is used, and its local path goes into the export text box.
        /// An empty result leaves the box unchanged, and so does any exception, which is swallowed.
        /// </summary>
        private async void OnChooseExportFolderClick(object? sender, RoutedEventArgs e)
        {
            try
            {
                var options = new Avalonia.Platform.Storage.FolderPickerOpenOptions
                {
                    Title = "Выбор папки для сохранения отчётов",
                    AllowMultiple = false
                };
                var result = await StorageProvider.OpenFolderPickerAsync(options);
                if (result != null && result.Count > 0)
                {
                    var folder = result[0].Path.LocalPath;
                    if (_exportFolderText != null)
                    {
                        _exportFolderText.Text = folder;
                    }
                }
            }
            catch
            {
            }
        }

        private void OnWindowPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Presses inside a combo or its popup are ignored, so a dropdown does not close while
            // the user is selecting from it.
            if (IsInsideComboOrPopup(e.Source))
                return;

            // A press anywhere else closes all four dropdowns.
            CloseIfOpen(_accentCombo);
            CloseIfOpen(_biosphereModelCombo);
            CloseIfOpen(_solarSourceCombo);
            CloseIfOpen(_solarUpdateCombo);
        }

        private static void CloseIfOpen(ComboBox? combo)
        {
            if (combo is { IsDropDownOpen: true })
                combo.IsDropDownOpen = false;
        }

        /// <summary>
        /// Walks up the Parent chain from the pressed element. It returns true on a ComboBox or on
        /// any control whose type name contains "Popup". The walk stops when a parent is not a
        /// Control.
        /// </summary>
        private static bool IsInsideComboOrPopup(object? source)
        {
            var current = source as Control;
            while (current != null)
            {
                if (current is ComboBox)
                    return true;
                var typeName = current.GetType().Name;
                if (typeName.Contains("PopupRoot") || typeName.Contains("Popup"))
                    return true;
                current = current.Parent as Control;
            }
            return false;
        }
    }
}
