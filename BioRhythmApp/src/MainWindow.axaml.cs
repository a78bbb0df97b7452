/*
 * Main window of the biorhythm application. It wires the chart, date panel, the two
 * person-selection panels and the astronomy, astrology and compatibility panels together through
 * event handlers in the constructor, so that one date change or person selection reaches every
 * view that depends on it. Tab handlers switch which panels are visible, highlight the active tab
 * button and then recompute whether the save button is enabled. Other handlers open the day-info,
 * calendar, options, help and database windows, and apply changed options immediately.
 */
using System;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Animation;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using BioRhythmApp.ViewModels;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Dto;
using BioRhythmApp.Views;
using BioRhythmApp.Helpers;
using BioRhythmApp.Models;
using BioRhythmApp.Services;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;


namespace BioRhythmApp
{
    public partial class MainWindow : Window
    {
        private BiorhythmChart chart;
        private DatePanel dateCtl;
        private SelectionPanel selPanel;
        private SelectionPanel selPanel2;
        private AstronomyPanel astronomyPanel;
        private CompatibilityPanel compatibilityPanel;
        private MainWindowViewModel viewModel = new MainWindowViewModel();
        private AstrologyViewModel astrologyVM = new AstrologyViewModel();
        /// <summary>
        /// Copies of AppSettings taken when the window is created. They are shown in the options
        /// dialog and overwritten together with AppSettings when that dialog returns new settings.
        /// </summary>
        private bool _useTripleAverageByDefault = AppSettings.UseTripleAverageInDayInfo;
        private SolarIndexSource _solarIndexSource = AppSettings.SolarIndexSource;
        private SolarUpdatePeriod _solarUpdatePeriod = AppSettings.SolarUpdatePeriod;
        private Button? _calendarButton;
        private Button? _saveButton;
        private Button? _btnPrimary, _btnSecondary, _btnAdditional, _btnAstrology, _btnCompatibility;
        /// <summary>
        /// Uses the assembly's four-part version, falling back to "1.0.0" when the assembly carries
        /// no version.
        /// </summary>
        private static string AppVersion =>
            typeof(MainWindow).Assembly.GetName().Version?.ToString() ?? "1.0.0";
        /// <summary>
        /// Builds a footer line from the local time, formatted as day.month.year hours:minutes,
        /// followed by AppVersion.
        /// </summary>
        private static string FooterStamp()
            => $"Сгенерировано: {DateTime.Now:dd.MM.yyyy HH:mm}  •  Версия: {AppVersion}";

        // единая функция скрытия всех панелей
        private void HideAllPanels()
        {
            // Hides only the large content areas. The selection panels and the date panel are left
            // alone, so each tab handler sets their visibility itself after calling this.
            if (chart != null) chart.IsVisible = false;
            if (astronomyPanel != null) astronomyPanel.IsVisible = false;
            if (AstrologyPanel != null) AstrologyPanel.IsVisible = false;
            if (CompatibilityPanel != null) CompatibilityPanel.IsVisible = false;
        }

        // ============================== Конструктор ====================================
        public MainWindow()
        {
            // Must run first: the controls looked up below, and the generated AstrologyPanel and
            // CompatibilityPanel fields, exist only after the XAML is loaded.
            InitializeComponent();

            // модель представления для панели «Астрология»
            astrologyVM = new AstrologyViewModel();
            AstrologyPanel.DataContext = astrologyVM;

            // получаем элементы управления из XAML
            chart = this.FindControl<BiorhythmChart>("Chart");
            dateCtl = this.FindControl<DatePanel>("DateCtl");
            selPanel = this.FindControl<SelectionPanel>("SelPanel");
            astronomyPanel = this.FindControl<AstronomyPanel>("AstronomyPanel");
            compatibilityPanel = this.FindControl<CompatibilityPanel>("CompatibilityPanel");

            // вторая панель выбора и кнопки вкладок
            selPanel2 = this.FindControl<SelectionPanel>("SelPanel2");

            _btnPrimary = this.FindControl<Button>("PrimaryTabButton");
            _btnSecondary = this.FindControl<Button>("SecondaryTabButton");
            _btnAdditional = this.FindControl<Button>("AdditionalTabButton");
            _btnAstrology = this.FindControl<Button>("AstrologyTabButton");
            _btnCompatibility = this.FindControl<Button>("CompatibilityTabButton");
            _calendarButton = this.FindControl<Button>("CalendarButton");
            _saveButton = this.FindControl<Button>("SaveButton");

            // ▶ Скрытие панелей выбора при активной солнечной вкладке
            if (astronomyPanel != null)
            {
                // While the solar tab inside the astronomy panel is active, the person selector
                // and the date panel are hidden. They are shown again when another inner tab
                // becomes active.
                astronomyPanel.SolarTabActiveChanged += delegate(bool isSolarActive)
                {
                    try
                    {
                        if (selPanel != null)
                            selPanel.IsVisible = !isSolarActive;
                        if (dateCtl != null)
                            dateCtl.IsVisible = !isSolarActive;
                    }
                    catch { }
                };
            }

            // --- Синхронизация опорной даты астрономического графика с DatePanel -----
            if (astronomyPanel != null && dateCtl != null)
            {
                // Pushes the current date once before subscribing, so the astronomy panel has an
                // anchor even if the user never changes the date.
                astronomyPanel.SetAnchorDate(dateCtl.CalculationDate);
                dateCtl.CalculationDateChanged += delegate(object? _, DateTime d) { astronomyPanel.SetAnchorDate(d); };
            }

            // --- Синхронизация выбранной персоны с астрономическим графиком ----------
            if (astronomyPanel != null && selPanel != null)
            {
                // selPanel.PersonChanged gets several handlers in this constructor (astronomy,
                // chart, compatibility, astrology). They run in the order they are added here.
                selPanel.PersonChanged += delegate(object? _, BioRhythmApp.Models.Person p)
                {
                    astronomyPanel.SetPersonBirthDate(p.BirthDate);
                };

                if (selPanel.CurrentPerson != null)
                    astronomyPanel.SetPersonBirthDate(selPanel.CurrentPerson.BirthDate);
            }

            // --- Синхронизация DatePanel <-> BiorhythmChart -------------------------
            if (chart != null && dateCtl != null)
            {
                // The same pattern as for the astronomy panel: set the current date now, then
                // follow every later change.
                chart.AnchorDate = dateCtl.CalculationDate;
                dateCtl.CalculationDateChanged += delegate(object? _, DateTime d)
                {
                    chart.AnchorDate = d;
                };

                if (compatibilityPanel != null)
                {
                    // The pair chart sits inside the compatibility panel and is found there by
                    // name. It is only hooked up when the main chart and the date panel were both
                    // found.
                    var pair = compatibilityPanel.FindControl<PairBiorhythmChart>("PairChart");
                    if (pair != null)
                    {
                        pair.AnchorDate = dateCtl.CalculationDate;
                        dateCtl.CalculationDateChanged += delegate (object? _, DateTime d)
                        {
                            pair.AnchorDate = d;
                        };
                    }
                }
            }

            // ---------------- Синхронизация выбранной персоны с графиком ----------------
            if (chart != null && selPanel != null)
            {
                selPanel.PersonChanged += delegate(object? _, BioRhythmApp.Models.Person p)
                {
                    // The chart takes both the birth date and a display name resolved through
                    // GetPersonName.
                    chart.PersonBirthDate = p.BirthDate;
                    chart.PersonName = GetPersonName(p);
                };

                if (selPanel.CurrentPerson != null)
                {
                    chart.PersonBirthDate = selPanel.CurrentPerson.BirthDate;
                    chart.PersonName = GetPersonName(selPanel.CurrentPerson);
                }
            }

            // --- Вторая панель выбора: синхронизация для совместимости ----------------
            if (selPanel != null && selPanel2 != null)
            {
                // Первая панель отвечает за сохранение выбора в БД, вторая — просто recall в памяти.
                selPanel.PersistSelection = true;
                // Both panels raise PersonChanged, but only the first one saves the choice to the
                // database.
                selPanel2.PersistSelection = false;

                // Each panel's handler passes its own new person together with the other panel's
                // current person. Either of them may be null, so the compatibility panel always
                // receives the full pair.
                selPanel.PersonChanged += delegate (object? _, BioRhythmApp.Models.Person? p)
                {
                    // 1-я компонента: <p> и <selPanel2.CurrentPerson>
                    compatibilityPanel?.SetPairPersons(p, selPanel2.CurrentPerson);
                    // The save button on the compatibility tab needs both persons, so its state is
                    // recomputed after every change on either panel.
                    UpdateSaveButtonEnabled();
                };
                selPanel2.PersonChanged += delegate (object? _, BioRhythmApp.Models.Person? p)
                {
                    // 2-я компонента: <selPanel.CurrentPerson> и <p>
                    compatibilityPanel?.SetPairPersons(selPanel.CurrentPerson, p);
                    UpdateSaveButtonEnabled();
                };

                // Инициализация, если уже есть выбранные
                if (selPanel.CurrentPerson != null || selPanel2.CurrentPerson != null)
                    compatibilityPanel?.SetPairPersons(selPanel.CurrentPerson, selPanel2.CurrentPerson);
            }

            // --- Синхронизация выбранной персоны с панелью «Астрология» -------------
            AstrologyPanel.DataContext = astrologyVM;   // данные из базы

            // Keeps the astrology view model and the astrology panel in step with the first
            // selection panel, and updates the calendar button state.
            if (selPanel != null)
            {
                selPanel.PersonChanged += delegate (object? _, Person? p)
                {
                    // The view model receives null as well. The panel itself is only updated for a
                    // non-null person, so after a null selection it keeps showing the previous
                    // one.
                    astrologyVM.SelectedPerson = p;

                    if (AstrologyPanel != null && p != null)
                        AstrologyPanel.SetPerson(GetPersonName(p), p.BirthDate);

                    // The calendar button is enabled only while the first selection panel has a
                    // person.
                    UpdateCalendarButtonEnabled();
                };

                if (selPanel.CurrentPerson != null)
                {
                    astrologyVM.SelectedPerson = selPanel.CurrentPerson;
                    if (AstrologyPanel != null)
                        AstrologyPanel.SetPerson(GetPersonName(selPanel.CurrentPerson), selPanel.CurrentPerson.BirthDate);
                }

                // Sets the calendar button's starting state even when no person is selected yet.
                UpdateCalendarButtonEnabled();
            }

            // Подсветка активной вкладки по умолчанию
            HighlightMainTab(_btnPrimary);
            // Доступность кнопки сохранения в зависимости от вкладки и выбора
            UpdateSaveButtonEnabled();

            // --- Версия приложения в футере (из InformationalVersion) ---
            try
            {
                // Shows the assembly's informational version if it has one, otherwise its numeric
                // version. When both are missing or blank, the text block is cleared.
                var versionText = this.FindControl<TextBlock>("AppVersionText");
                if (versionText != null)
                {
                    var asm = typeof(MainWindow).Assembly;
                    var infoVersion = (asm.GetCustomAttribute(typeof(AssemblyInformationalVersionAttribute)) as AssemblyInformationalVersionAttribute)?.InformationalVersion
                                      ?? asm.GetName().Version?.ToString()
                                      ?? "";
                    versionText.Text = string.IsNullOrWhiteSpace(infoVersion) ? string.Empty : $"Версия {infoVersion}";
                }
            }
            catch { }
        }

        // -------------------- Reflection helpers (no compile deps) --------------------
        private static void TryInvokeReload(object target, params string[] methodNames)
        {
            // Calls the first method in methodNames that the target has as a public instance
            // method with no parameters, then stops. Names that match nothing are skipped
            // silently, and if none match, nothing is called.
            var t = target.GetType();
            foreach (var name in methodNames)
            {
                var m = t.GetMethod(name, System.Type.EmptyTypes);
                if (m != null) { m.Invoke(target, null); break; }
            }
        }

        /// <summary>
        /// Reflection-based counterpart of the typed person-to-chart handlers. It reads
        /// CurrentPerson and its BirthDate by property name.
        /// </summary>
        private static void TryApplyCurrentPersonToChart(object? selPanel, BiorhythmChart chartControl)
        {
            if (selPanel == null || chartControl == null) return;
            var panelType = selPanel.GetType();
            var currentProperty = panelType.GetProperty("CurrentPerson");
            var current = currentProperty?.GetValue(selPanel);
            if (current == null) return;

            var personType = current.GetType();
            var birthProperty = personType.GetProperty("BirthDate");
            var birthObj = birthProperty?.GetValue(current);
            // The birth date is set only when BirthDate holds a DateTime. The name below is set in
            // any case.
            if (birthObj is DateTime birth) { chartControl.PersonBirthDate = birth; }

            chartControl.PersonName = GetPersonName(current);
        }

        /// <summary>
        /// Tries the properties FullName, Name, DisplayName and Title in that order, and returns
        /// the first string that is not null or whitespace. For example, a person with a blank
        /// FullName and Name "Anna" returns "Anna". When none of them has a value, the object's
        /// ToString result is used.
        /// </summary>
        private static string GetPersonName(object person)
        {
            var personType = person.GetType();
            string? fullName = personType.GetProperty("FullName")?.GetValue(person) as string;
            if (!string.IsNullOrWhiteSpace(fullName)) return fullName!;

            string? name = personType.GetProperty("Name")?.GetValue(person) as string;
            if (!string.IsNullOrWhiteSpace(name)) return name!;

            string? display = personType.GetProperty("DisplayName")?.GetValue(person) as string;
            if (!string.IsNullOrWhiteSpace(display)) return display!;

            string? title = personType.GetProperty("Title")?.GetValue(person) as string;
            if (!string.IsNullOrWhiteSpace(title)) return title!;

            return person.ToString() ?? "Выбранная персона";
        }

        // ------------------------------ Обработчики событий ------------------------------
        private void OnDateButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Needs both the chart and a selected person; otherwise the click does nothing.
                if (chart == null || selPanel?.CurrentPerson == null) return;

                var person = selPanel.CurrentPerson;
                string name = chart.PersonName ?? GetPersonName(person);
                // DateTime.MinValue marks a chart birth date that was never set; the selected
                // person's date is used then.
                DateTime birth = chart.PersonBirthDate != DateTime.MinValue
                    ? chart.PersonBirthDate
                    : person.BirthDate;

                // ВАЖНО: инфо-панель всегда за СЕГОДНЯ — независимо от даты на графике
                var today = DateTime.Today;

                // The chart's current mode decides which window opens: the secondary-biorhythm day
                // window or the primary one.
                if (chart.Mode == BiorhythmChart.BiorhythmMode.Secondary)
                {
                    // Вторичный биоритм профиль
                    var w = new DayInfoSecondaryWindow();
                    w.LoadDayInfo(name, birth, today);
                    w.Show();
                }
                else
                {
                    // Первичный биоритм профиль
                    var w = new DayInfoWindow();
                    w.LoadDayInfo(name, birth, today);
                    w.Show();
                }
            }
            catch
            {
                /* no-op */
            }
        }

        // ------------------------------ Обработчики событий ------------------------------
        private async void OnCalendarButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a selected person the calendar does not open.
                if (selPanel == null || selPanel.CurrentPerson == null) return;

                // Name and birth date come from the chart rather than from the person. If the
                // chart is missing, they fall back to an empty name and DateTime.MinValue.
                string name = chart?.PersonName ?? string.Empty;
                DateTime birth = chart?.PersonBirthDate ?? DateTime.MinValue;
                // The calendar is centred on the date panel's calculation date, or on today if
                // there is no date panel.
                DateTime anchor = dateCtl?.CalculationDate ?? DateTime.Today;

                var win = new CalendarWindow();
                win.SetContext(name, birth, anchor);
                
                // Modal: the handler waits here until the calendar window closes.
                await win.ShowDialog(this);
            }
            catch
            {
                /* no-op */
            }
        }

        private async void OnOptionsButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new OptionsWindow();
                // The dialog starts from this window's cached solar and triple-average values plus
                // the remaining values read straight from AppSettings.
                win.ApplySettings(new OptionsSettings(_useTripleAverageByDefault, _solarIndexSource, _solarUpdatePeriod, 
                    AppSettings.BiosphereCalculationModel, AppSettings.DefaultExportFolder,
                    AppSettings.ButtonAccentColor, AppSettings.CustomAccentHex));
                // A null result means the dialog was closed without confirming, and then nothing
                // is changed.
                var result = await win.ShowDialog<OptionsSettings?>(this);
                if (result != null)
                {
                    // Сохраняем старые значения для сравнения
                    var oldSolarSource = _solarIndexSource;
                    var oldSolarPeriod = _solarUpdatePeriod;
                    var oldBiosphereModel = AppSettings.BiosphereCalculationModel;
                    var oldAccent = AppSettings.ButtonAccentColor;
                    var oldCustom = AppSettings.CustomAccentHex;
                    var oldExportFolder = AppSettings.DefaultExportFolder;
                    
                    // Проверяем, изменились ли настройки солнечной активности
                    bool solarSettingsChanged = (oldSolarSource != result.SolarIndexSource) || 
                                              (oldSolarPeriod != result.SolarUpdatePeriod);
                    bool biosphereChanged = oldBiosphereModel != result.BiosphereModel;
                    bool accentChanged = oldAccent != result.ButtonAccentColor || oldCustom != result.CustomAccentHex;
                    bool folderChanged = oldExportFolder != result.DefaultExportFolder;
                    
                    // Применяем новые настройки
                    _useTripleAverageByDefault = result.UseTripleAverageInDayInfo;
                    _solarIndexSource = result.SolarIndexSource;
                    _solarUpdatePeriod = result.SolarUpdatePeriod;
                    
                    // Writes all values to AppSettings and saves them before any refresh runs, so
                    // the refreshes below read the new settings.
                    AppSettings.UseTripleAverageInDayInfo = _useTripleAverageByDefault;
                    AppSettings.SolarIndexSource = _solarIndexSource;
                    AppSettings.SolarUpdatePeriod = _solarUpdatePeriod;
                    AppSettings.BiosphereCalculationModel = result.BiosphereModel;
                    AppSettings.DefaultExportFolder = result.DefaultExportFolder;
                    AppSettings.ButtonAccentColor = result.ButtonAccentColor;
                    AppSettings.CustomAccentHex = result.CustomAccentHex;
                    AppSettings.Save();
                    
                    // Если настройки солнечной активности изменились, обновляем их немедленно
                    if (solarSettingsChanged)
                    {
                        // Принудительно очищаем кэш при изменении настроек
                        SolarWeatherService.InvalidateCache();

                        // Немедленно обновляем астрономический график БЕЗ перезапуска приложения
                        if (astronomyPanel?.Solar != null)
                        {
                            try
                            {
                                // Обновляем настройки (автообновление и интервал)
                                astronomyPanel.Solar.UpdateAutoRefreshSettings();

                                // Перезагружаем данные
                                await astronomyPanel.Solar.ReloadDataAsync();
                            }
                            catch { }
                        }
                    }

                    // Если изменилась модель расчёта биосферы — обновляем сразу
                    if (biosphereChanged)
                    {
                        // The biosphere is refreshed only if the astronomy panel has one.
                        if (astronomyPanel?.Biosphere != null)
                        {
                            astronomyPanel.RefreshBiosphereAfterSettings();
                        }
                    }

                    // Если изменилась папка вывода — ничего не трогаем, сохранение произойдёт с новой папкой по умолчанию
                    
                    // Если изменился акцент кнопок — применяем сразу
                    if (accentChanged)
                    {
                        // Uses the accent values that were just written to AppSettings.
                        ThemeHelper.ApplyAccent(AppSettings.ButtonAccentColor, AppSettings.CustomAccentHex);
                    }
                }
            }
            catch { }
        }

        // Открытие окна справки
        private void OnHelpButtonClick(object sender, RoutedEventArgs e)
        {
            // Help opens as a non-modal window, so the main window stays usable.
            var helpWindow = new HelpWindow();
            helpWindow.Show();
        }

        // Open database window (modal)
        private async void OnDatabaseButtonClick(object sender, RoutedEventArgs e)
        {
            var win = new BioRhythmApp.Views.GroupManagerWindow();
            // Modal: DataChanged is read only after the database window has closed.
            await win.ShowDialog(this);

            if (win.DataChanged)
            {
                // Both selection panels reload, because either of them may show people that were
                // edited. The calendar button state is then recomputed for the reloaded selection.
                selPanel?.ReloadFromDatabase();
                selPanel2?.ReloadFromDatabase();
                UpdateCalendarButtonEnabled();
            }
        }

        // ------------------------------ Вкладки и панелей ------------------------------

        private void OnPrimaryTabClick(object sender, RoutedEventArgs e)
        {
            HideAllPanels();

            if (chart != null)
            {
                // Switching the mode on the shared chart control changes what it plots; the same
                // chart serves the secondary tab too.
                chart.Mode = BiorhythmChart.BiorhythmMode.Primary;
                chart.IsVisible = true;
            }
            if (selPanel != null) selPanel.IsVisible = true;
            if (dateCtl != null) dateCtl.IsVisible = true;
            // The second selection panel is only for the compatibility tab, so it is hidden here.
            if (selPanel2 != null) selPanel2.IsVisible = false;

            HighlightMainTab(_btnPrimary);
            // Called after the visibility changes, because UpdateSaveButtonEnabled decides from
            // which panels are visible.
            UpdateSaveButtonEnabled();
        }

        private void OnSecondaryTabClick(object sender, RoutedEventArgs e)
        {
            HideAllPanels();

            if (chart != null)
            {
                chart.Mode = BiorhythmChart.BiorhythmMode.Secondary;
                chart.IsVisible = true;
                // Re-applies the calculation date when switching to the secondary mode, or today's
                // date if there is no date panel.
                chart.AnchorDate = dateCtl?.CalculationDate ?? DateTime.Today;
            }
            if (selPanel != null) selPanel.IsVisible = true;
            if (dateCtl != null) dateCtl.IsVisible = true;
            if (selPanel2 != null) selPanel2.IsVisible = false;

            HighlightMainTab(_btnSecondary);
            UpdateSaveButtonEnabled();
        }

        private void OnAdditionalTabClick(object sender, RoutedEventArgs e)
        {
            // Unlike the other tabs, this one does not touch the first selection panel or the date
            // panel. Their visibility is left to the astronomy panel's SolarTabActiveChanged
            // handler or to the previous tab.
            HideAllPanels();
            if (astronomyPanel != null) astronomyPanel.IsVisible = true;

            if (selPanel2 != null) selPanel2.IsVisible = false;

            HighlightMainTab(_btnAdditional);
            UpdateSaveButtonEnabled();
        }

        private void OnAstrologyTabClick(object sender, RoutedEventArgs e)
        {
            HideAllPanels();

            // Astrology uses the first selection panel and the date panel, but not the second
            // selection panel.
            if (AstrologyPanel != null) AstrologyPanel.IsVisible = true;

            if (selPanel != null) selPanel.IsVisible = true;
            if (dateCtl != null) dateCtl.IsVisible = true;
            if (selPanel2 != null) selPanel2.IsVisible = false;

            HighlightMainTab(_btnAstrology);
            UpdateSaveButtonEnabled();
        }

        // Подсветка активной вкладки
        private void HighlightMainTab(Button? active)
        {
            // Matches by reference: the active button is highlighted and all others are cleared.
            SetTabButtonState(_btnPrimary, active == _btnPrimary);
            SetTabButtonState(_btnSecondary, active == _btnSecondary);
            SetTabButtonState(_btnAdditional, active == _btnAdditional);
            SetTabButtonState(_btnAstrology, active == _btnAstrology);
            SetTabButtonState(_btnCompatibility, active == _btnCompatibility);
        }

        private void UpdateCalendarButtonEnabled()
        {
            try
            {
                // Checks only the first selection panel; the second one plays no part here.
                var enabled = selPanel?.CurrentPerson != null;
                if (_calendarButton != null) _calendarButton.IsEnabled = enabled;
            }
            catch { }
        }

        // Доступность кнопки сохранения зависит от активной вкладки и выбранных персон
        private void UpdateSaveButtonEnabled()
        {
            try
            {
                // The checks run in a fixed order: the astronomy panel first, then compatibility,
                // then every other tab.
                if (_saveButton == null) return;
                bool enabled;
                
                // Проверяем, какая вкладка активна
                if (astronomyPanel != null && astronomyPanel.IsVisible)
                {
                    // Астрономическая панель - кнопка всегда активна
                    enabled = true;
                }
                else if (CompatibilityPanel != null && CompatibilityPanel.IsVisible)
                {
                    // Вкладка "Совместимость" - кнопка должна быть активна только если выбраны два человека
                    bool hasPerson1 = selPanel?.CurrentPerson != null;
                    // Compatibility needs a person in each selection panel. For example, with only
                    // the first one chosen, the button stays disabled.
                    bool hasPerson2 = selPanel2?.CurrentPerson != null;
                    enabled = hasPerson1 && hasPerson2;
                }
                else
                {
                    // Остальные вкладки - кнопка должна быть активна только если выбран человек
                    enabled = selPanel?.CurrentPerson != null;
                }
                
                _saveButton.IsEnabled = enabled;
            }
            catch { }
        }

        /// <summary>
        /// Compares case-insensitively after trimming only the first string. The second string is
        /// used exactly as passed.
        /// </summary>
        static bool SameAs(string a, string b)
            => string.Equals(a?.Trim(), b, StringComparison.OrdinalIgnoreCase);

        private void OnCompatibilityTabClick(object sender, RoutedEventArgs e)
        {
            HideAllPanels();

            if (CompatibilityPanel != null) CompatibilityPanel.IsVisible = true;

            // Compatibility is the only tab that shows both selection panels, one for each person
            // of the pair.
            if (selPanel2 != null) selPanel2.IsVisible = true;
            if(selPanel != null) selPanel.IsVisible = true;
            if (dateCtl != null) dateCtl.IsVisible = true;

            HighlightMainTab(_btnCompatibility);
            // After switching, the save button state is recomputed, so it needs both persons
            // selected.
            UpdateSaveButtonEnabled();
        }


        // Пример обработки нажатия кнопки расчёта
        private async void OnCalculateClick(object sender, RoutedEventArgs e)
        {
            // Shows the view model's selected date, formatted day.month.year, in an informational
            // box with a single OK button.
            var d = viewModel.SelectedDate;
            var box = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = "Расчёт",
                ContentMessage = $"Вы выбрали дату: {d:dd.MM.yyyy}",
                ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.Ok,
                Icon = MsBox.Avalonia.Enums.Icon.Info
            });
            await box.ShowAsync();
        }
    }
}
