/*
 * Shows solar and geomagnetic conditions for a chosen date. It fetches the current reading and its
 * biological-impact analysis from SolarWeatherService, turns them into bindable text properties
 * and lists, and draws a month-long bar chart of daily Kp values on a canvas. RefreshDataAsync
 * fills _currentData, _currentImpact and a static Kp history cache that is reloaded once per UTC
 * day. RefreshAll formats those fields and then resets DataContext so the view re-reads them,
 * while Redraw paints the chart. A DispatcherTimer, created when the panel is attached, reloads
 * data at the interval set in AppSettings. The text, HTML and PNG exports reuse what RefreshAll
 * already formatted, and the PNG exports draw the chart onto a canvas that is not in the visual
 * tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using BioRhythmApp.Models;
using BioRhythmApp.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Globalization;
using System.Threading;
using System.Text.Json;
using BioRhythmApp.Helpers;
using System.Diagnostics;

namespace BioRhythmApp.Views
{
    public partial class SolarPanel : UserControl
    {
        /// <summary>
        /// Canvas from the XAML named "PlotHost". If it is not found, Redraw does nothing.
        /// </summary>
        private Canvas? _plotHost;
        /// <summary>
        /// Latest reading. Together with _currentImpact it must be non-null before RefreshAll or
        /// the exports produce content.
        /// </summary>
        private SolarData? _currentData;
        private BiologicalImpact? _currentImpact;
        /// <summary>
        /// A new timer is created on each attach to the visual tree, and the previous one is
        /// stopped on detach.
        /// </summary>
        private DispatcherTimer? _autoTimer;
        /// <summary>
        /// Static, so every SolarPanel instance shares it. It maps UTC calendar days to a daily Kp
        /// value, and _cacheDate holds the UTC day it was loaded so the first refresh after UTC
        /// midnight reloads it.
        /// </summary>
        private static Dictionary<DateTime, double>? _cachedKpHistory;
        private static DateTime _cacheDate = DateTime.MinValue;

        /// <summary>
        /// DateTime.MinValue means no birth date, and RefreshDataAsync then passes null to the
        /// impact analysis.
        /// </summary>
        public DateTime PersonBirthDate { get; set; }
        /// <summary>
        /// Only re-formats the text from the impact already fetched. The new birth date affects the
        /// analysis at the next RefreshDataAsync, and the chart is not redrawn here.
        /// </summary>
        public void SetPerson(string name, DateTime birthDate)
        {
            PersonName = name;
            PersonBirthDate = birthDate;
            RefreshAll();
        }
        /// <summary>
        /// The chart shows the whole calendar month that contains this date.
        /// </summary>
        public DateTime AnchorDate
        {
            get => _anchorDate;
            set
            {
                // Only the date part is kept, so setting 14:30 on the current anchor day is a
                // no-op and triggers no refresh.
                var d = value.Date;
                if (d == _anchorDate) return;
                _anchorDate = d;
                RefreshAll();
                Redraw();
            }
        }
        public string PersonName { get; set; } = string.Empty;
        private DateTime _anchorDate = DateTime.Today;

        /// <summary>
        /// These are plain auto-properties that raise no change notifications. The view sees new
        /// values only because RefreshAll re-assigns DataContext.
        /// </summary>
        public string CurrentStatus { get; set; } = "Солнечная активность";
        public string KpIndexText { get; set; } = "";
        public string SolarWindText { get; set; } = "";
        public string ProtonDensityText { get; set; } = "";
        public string LastFlareText { get; set; } = "";
        public string ActivityLevelText { get; set; } = "";
        public string ActivityDescription { get; set; } = "";
        public IBrush KpIndexColor { get; set; } = Brushes.Black;
        public string ForecastSourceText { get; set; } = "";
        public string LastUpdatedText { get; set; } = "";
        
        public string SourceFooterText { get; private set; } = "";
        
        public IBrush ActivityLevelColor { get; set; } = Brushes.Gray;

        /// <summary>
        /// These are cleared and refilled in place by RefreshAll, and the exports read them back,
        /// so they hold whatever the last refresh produced.
        /// </summary>
        public ObservableCollection<string> BiologicalEffects { get; } = new();
        public ObservableCollection<string> Recommendations { get; } = new();
        public ObservableCollection<string> ForecastLines { get; } = new();

        public SolarPanel()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against the panel's own properties.
            DataContext = this;
            
            _plotHost = this.FindControl<Canvas>("PlotHost");
            
            // The first fetch runs on a thread-pool thread. Formatting is then marshalled to the
            // UI thread. The Redraw is posted 100 ms later so a layout pass can give PlotHost real
            // bounds; before that, Redraw would fall back to 400×250.
            _ = Task.Run(async () =>
            {
                await RefreshDataAsync();
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    RefreshAll();
                    _ = Task.Delay(100).ContinueWith(_ =>
                    {
                        Dispatcher.UIThread.Post(() => Redraw());
                    });
                });
            });
            
            // Before the first fetch completes this redraw returns early, because _currentData is
            // still null. The constructor's own delayed redraw covers that case.
            this.AttachedToVisualTree += (_, __) => 
            {
                _ = Task.Delay(50).ContinueWith(_ => 
                {
                    Dispatcher.UIThread.Post(() => Redraw());
                });
                SetupAutoRefreshTimer();
            };
            // The timer runs only while the panel is in the tree; the next attach starts a new one.
            this.DetachedFromVisualTree += (_, __) => _autoTimer?.Stop();
            // Every resize clears the canvas and redraws it from the new bounds.
            this.SizeChanged += (_, __) => Redraw();
            // A change of IsVisible to either value reapplies the interval from settings and
            // starts the timer if it is stopped.
            this.PropertyChanged += (_, args) =>
            {
                if (args.Property == IsVisibleProperty)
                {
                    UpdateAutoRefreshSettings();
                }
            };
        }
        
        /// <summary>
        /// Opens a fixed web page through the OS shell. If launching fails, a small window shows
        /// the address and the exception message, and any failure of that window is ignored.
        /// </summary>
        private void OnMoreBioEffectsClick(object? sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute makes the OS pass the address to its default handler, which is
                // how a URL is opened rather than run as a program.
                var psi = new ProcessStartInfo
                {
                    FileName = "https://wakeupnow.info/ru/one-menu-facts/2350-magnitnaya-chuvstvitelnost-zhivykh-sistem",
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                try
                {
                    var win = new Avalonia.Controls.Window
                    {
                        Width = 520,
                        Height = 160,
                        Title = "Открытие ссылки",
                        Content = new Avalonia.Controls.TextBlock
                        {
                            Text = "Не удалось открыть ссылку:\nhttps://wakeupnow.info/ru/one-menu-facts/2350-magnitnaya-chuvstvitelnost-zhivykh-sistem\n\n" + ex.Message,
                            Margin = new Avalonia.Thickness(16)
                        }
                    };
                    win.Show();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Must run before FindControl in the constructor, otherwise PlotHost is not yet loaded.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Goes through AnchorDate, so the same-day check and the refresh and redraw rules apply.
        /// </summary>
        public void SetDate(DateTime d)
        {
            AnchorDate = d;
        }

        /// <summary>
        /// The fetch may resume on any thread. Formatting and drawing are sent to the UI thread
        /// because they touch controls and the bound collections.
        /// </summary>
        public async Task ReloadDataAsync()
        {
            await RefreshDataAsync();
            await Dispatcher.UIThread.InvokeAsync(() => { RefreshAll(); Redraw(); });
        }
        
        /// <summary>
        /// The interval is set and the timer started before the Tick handler is attached. That is
        /// fine because the first tick cannot fire until the dispatcher runs again, after this
        /// method returns.
        /// </summary>
        private void SetupAutoRefreshTimer()
        {
            _autoTimer = new DispatcherTimer();
            UpdateAutoRefreshSettings();
            
            _autoTimer.Tick += async (_, __) => await ReloadDataAsync();
        }
        
        /// <summary>
        /// Public so a settings change can apply a new period. Before the first attach there is no
        /// timer and this does nothing.
        /// </summary>
        public void UpdateAutoRefreshSettings()
        {
            var interval = AppSettings.ToTimeSpan(AppSettings.SolarUpdatePeriod);
            if (_autoTimer != null)
            {
                _autoTimer.Interval = interval;
                if (!_autoTimer.IsEnabled)
                {
                    _autoTimer.Start();
                }
            }
        }

        /// <summary>
        /// Any exception from the fetch or the analysis replaces the data with fixed calm
        /// placeholder values and an empty impact, so RefreshAll always has something to format.
        /// </summary>
        private async Task RefreshDataAsync()
        {
            try
            {
                _currentData = await SolarWeatherService.GetCurrentSolarWeatherAsync();
                _currentImpact = SolarWeatherService.AnalyzeBiologicalImpact(_currentData, PersonBirthDate == DateTime.MinValue ? null : PersonBirthDate);
                
                // Example: a history loaded on a given UTC day is reused by every refresh until
                // UTC midnight, and the first refresh after that reloads it.
                if (_cachedKpHistory == null || DateTime.UtcNow.Date != _cacheDate)
                {
                    try
                    {
                        _cachedKpHistory = await GetRealKpHistoryAsync();
                        _cacheDate = DateTime.UtcNow.Date;
                    }
                    catch (Exception)
                    {
                        // _cacheDate is not advanced here. The empty map therefore fails the date
                        // check on the next refresh and the load is retried.
                        _cachedKpHistory = new Dictionary<DateTime, double>();
                    }
                }
            }
            catch
            {
                // LastUpdated is set to now, so the panel shows an update time even for this
                // placeholder.
                _currentData = new SolarData
                {
                    KpIndex = 1.5,
                    SolarWindSpeed = 380,
                    ProtonDensity = 4.2,
                    GeomagneticCondition = "Спокойное",
                    LastUpdated = DateTime.UtcNow
                };
                _currentImpact = new BiologicalImpact();
                
                // An existing history is kept, so a failed current reading does not erase the
                // chart's past days.
                if (_cachedKpHistory == null)
                {
                    _cachedKpHistory = new Dictionary<DateTime, double>();
                }
            }
        }

        /// <summary>
        /// Returns early until the first fetch has filled both fields. CurrentStatus and
        /// LastUpdatedText are formatted with the current culture, while the forecast lines use
        /// ru-RU explicitly.
        /// </summary>
        private void RefreshAll()
        {
            if (_currentData == null || _currentImpact == null) return;

            var ru = new CultureInfo("ru-RU");
            var data = _currentData;
            var impact = _currentImpact;
            
            CurrentStatus = string.IsNullOrWhiteSpace(PersonName) ? $"Солнечная активность — {AnchorDate:dddd, dd MMMM yyyy}" : $"Солнечная активность — {AnchorDate:dddd, dd MMMM yyyy} — {PersonName}";
            // default(DateTime) means the source gave no time, and a dash is shown instead.
            if (data.LastUpdated != default)
            {
                // A DateTime whose Kind is Unspecified is treated as UTC by ToLocalTime.
                var lt = data.LastUpdated.ToLocalTime();
                LastUpdatedText = $"Обновлено: {lt:HH:mm}, {lt:dd.MM.yyyy}";
            }
            else
            {
                LastUpdatedText = "Обновлено: —";
            }
            KpIndexText = $"{data.KpIndex:F1}";
            SourceFooterText = BuildSourceFooterText();
            SolarWindText = $"{data.SolarWindSpeed:F0} км/с";
            ProtonDensityText = $"{data.ProtonDensity:F1} p/см³";
            LastFlareText = data.LastFlare?.FullName ?? "Нет данных";
            if (data.LastFlare != null)
            {
                // Under 24 hours the age is given in hours, otherwise in days. Example: 36 hours
                // shows as "1.5" days.
                var hours = data.LastFlare.TimeSince.TotalHours;
                if (hours < 24)
                    LastFlareText += $" ({hours:F1} ч. назад)";
                else
                    LastFlareText += $" ({data.LastFlare.TimeSince.TotalDays:F1} дн. назад)";
            }

            KpIndexColor = GetKpIndexColor(data.KpIndex);
            ActivityLevelColor = GetActivityLevelColor(data.ActivityLevel);
            ActivityLevelText = GetActivityLevelText(data.ActivityLevel);
            ActivityDescription = GetActivityDescription(data.ActivityLevel, data.KpIndex);

            BiologicalEffects.Clear();
            // Sub-scores are listed only when positive. With no overall impact, two fixed lines
            // are shown instead.
            if (impact.OverallImpactLevel > 0)
            {
                BiologicalEffects.Add($"Общее воздействие: {impact.OverallImpactLevel:F1}/10");
                if (impact.SleepQualityImpact > 0) BiologicalEffects.Add($"Влияние на сон: {impact.SleepQualityImpact:F1}/10");
                if (impact.StressLevel > 0) BiologicalEffects.Add($"Уровень стресса: {impact.StressLevel:F1}/10");
                if (impact.AffectedPopulationPercent > 0) BiologicalEffects.Add($"Затронуто населения: {impact.AffectedPopulationPercent}%");
            }
            else
            {
                BiologicalEffects.Add("Минимальное воздействие на организм");
                BiologicalEffects.Add("Благоприятные условия для активности");
            }

            Recommendations.Clear();
            foreach (var r in impact.Recommendations) Recommendations.Add(r);

            ForecastLines.Clear();
            // Only the first eight forecast entries are shown. Each is converted to local time and
            // formatted with ru-RU, so Kp uses a decimal comma, for example "2,7".
            foreach (var f in data.Forecast.Take(8))
            {
                var t = f.DateTime.ToLocalTime().ToString("HH:mm", ru);
                var k = f.PredictedKp.ToString("F1", ru);
                ForecastLines.Add($"{t}: Kp {k} — {f.Description}");
            }
            var uni = GetUnifiedSourceLabel();
            ForecastSourceText = string.IsNullOrWhiteSpace(uni) ? "Источник: —" : "Источник: " + uni;

            // Setting DataContext to null and back forces every binding to re-read the
            // notification-less properties. Without this, the new text would not appear. The
            // observable collections update on their own.
            var ctx = DataContext;
            DataContext = null;
            DataContext = ctx;
        }

        private void Redraw()
        {
            // Before layout the bounds are zero, so 400×250 is used. DrawSolarActivityPlot then
            // enlarges this to at least 600×350 in any case.
            if (_plotHost == null || _currentData == null) return;

            var width = _plotHost.Bounds.Width > 0 ? (int)_plotHost.Bounds.Width : 400;
            var height = _plotHost.Bounds.Height > 0 ? (int)_plotHost.Bounds.Height : 250;

            DrawSolarActivityPlot(_plotHost, width, height, includeTooltips: true);
        }
        
        /// <summary>
        /// Empty when the configured source has no label, so the footer then shows nothing.
        /// </summary>
        private string BuildSourceFooterText()
        {
            var uni = GetUnifiedSourceLabel();
            return string.IsNullOrWhiteSpace(uni) ? "" : "Источник: " + uni;
        }
        
        /// <summary>
        /// Maps the configured source to a display label. Any other value gives an empty string.
        /// </summary>
        private string GetSelectedSourceLabel()
        {
            return AppSettings.SolarIndexSource switch
            {
                Helpers.SolarIndexSource.Noaa => "NOAA SWPC",
                Helpers.SolarIndexSource.Xras => "XRAS (ИКИ и ИСЗФ СО, РАН РФ)",
                _ => ""
            };
        }

        /// <summary>
        /// Feeds both the footer and the forecast source line. An empty result becomes a dash or an
        /// empty footer at the caller.
        /// </summary>
        private string GetUnifiedSourceLabel()
        {
            return AppSettings.SolarIndexSource switch
            {
                Helpers.SolarIndexSource.Noaa => "NOAA SWPC",
                Helpers.SolarIndexSource.Xras => "XRAS (ИКИ и ИСЗФ СО, РАН РФ)",
                _ => ""
            };
        }

        /// <summary>
        /// Clears the target and draws, in child order, the title, Kp axis and grid, one bar per
        /// day of AnchorDate's month, translucent zone bands, and a legend. The drawing size is at
        /// least 600×350, with a plot area of at least 400×80. Example: 800×400 gives plotWidth
        /// 800−60−30 = 710 and plotHeight 400−35−80 = 285. Children are placed absolutely, so they
        /// can extend past a smaller canvas.
        /// </summary>
        private void DrawSolarActivityPlot(Canvas target, int width, int height, bool includeTooltips)
        {
            target.Children.Clear();
            if (_currentData == null) return;

            double totalWidth = Math.Max(width, 600);
            double totalHeight = Math.Max(height, 350);

            const double marginLeft = 60, marginRight = 30, marginTop = 35, marginBottom = 80;
            var plotWidth = Math.Max(totalWidth - marginLeft - marginRight, 400);
            var plotHeight = Math.Max(totalHeight - marginTop - marginBottom, 80);

            var grayColor = new SolidColorBrush(Color.Parse("#666666"));
            var gridColor = new SolidColorBrush(Color.Parse("#E0E0E0"));
            var textColor = new SolidColorBrush(Color.Parse("#333333"));
            // Exports pass includeTooltips false and get text 1.2 times larger. The on-screen
            // chart uses scale 1.
            var fontScale = includeTooltips ? 1.0 : 1.2;

            // For centered text, the left edge is shifted by an estimate of half the text width:
            // 0.3 × the scaled font size per character. Example: 10 characters at size 11 shifts
            // left by 33. Every caller in this method passes centered false.
            void AddText(string text, double x, double y, double fontSize = 11, IBrush? brush = null, bool bold = false, bool centered = false)
            {
                var textBlock = new Avalonia.Controls.TextBlock
                {
                    Text = text,
                    Foreground = brush ?? textColor,
                    FontSize = fontSize * fontScale,
                    FontFamily = new FontFamily("Segoe UI, Arial, sans-serif"),
                    FontWeight = bold ? FontWeight.Bold : FontWeight.Normal
                };

                if (centered)
                    Avalonia.Controls.Canvas.SetLeft(textBlock, x - (text.Length * fontSize * fontScale * 0.3));
                else
                    Avalonia.Controls.Canvas.SetLeft(textBlock, x);

                Avalonia.Controls.Canvas.SetTop(textBlock, y);
                target.Children.Add(textBlock);
            }

            void AddLine(double x1, double y1, double x2, double y2, IBrush brush, double thickness = 1)
            {
                var line = new Line
                {
                    StartPoint = new Point(x1, y1),
                    EndPoint = new Point(x2, y2),
                    Stroke = brush,
                    StrokeThickness = thickness
                };
                target.Children.Add(line);
            }

            var titleBrush = new SolidColorBrush(Color.Parse("#2c5282"));
            // The title is offset a fixed 120 units left of the plot's center rather than being
            // measured.
            AddText("Геомагнитная активность (Kp-индекс)", marginLeft + plotWidth/2 - 120, 5, 16, titleBrush, bold: true, centered: false);

            var plotLeft = marginLeft;
            var plotRight = marginLeft + plotWidth;
            var plotTop = marginTop;
            var plotBottom = marginTop + plotHeight;
            
            AddLine(plotLeft, plotTop, plotLeft, plotBottom, grayColor, 2);
            
            var ySteps = 9;
            // Draws ten levels, 0 to 9. Level 0 is the thick baseline, levels 1 to 8 are thin grid
            // lines, and level 9 gets only a label and a tick. Each Kp unit is plotHeight/9, for
            // example 285/9 ≈ 31.7 units.
            for (int i = 0; i <= ySteps; i++)
            {
                var y = plotBottom - (i / (double)ySteps) * plotHeight;
                if (i == 0)
                {
                    AddLine(plotLeft, y, plotRight, y, grayColor, 2);
                }
                else if (i > 0 && i < ySteps)
                {
                    AddLine(plotLeft, y, plotRight, y, gridColor, 0.5);
                }
                AddText(i.ToString(), plotLeft - 25, y - 6, 10, grayColor, centered: false);
                AddLine(plotLeft - 5, y, plotLeft, y, grayColor, 1);
            }
            
            AddText("Kp", plotLeft - 45, plotTop - 15, 12, grayColor, bold: true, centered: false);
            
            AddLine(plotLeft, plotBottom, plotRight, plotBottom, grayColor, 2);
            
            // Before any history has loaded, an empty map is used, so only today's bar can appear.
            var realKpData = _cachedKpHistory ?? new Dictionary<DateTime, double>();
            // Today is the UTC date, so around local midnight the highlighted day follows UTC,
            // matching the UTC keys of the history.
            var today = DateTime.UtcNow.Date;
            var startDate = new DateTime(AnchorDate.Year, AnchorDate.Month, 1);
            // Number of days in the anchor month, for example 29 for a leap-year February. The
            // chart never spans two months.
            var daysToShow = (int)(new DateTime(AnchorDate.Year, AnchorDate.Month, DateTime.DaysInMonth(AnchorDate.Year, AnchorDate.Month)) - startDate).TotalDays + 1;
            
            // Each day gets an equal slot, and the bar fills 80% of it so there are gaps between
            // bars. Example: 710/31 ≈ 22.9 per slot, giving a bar of about 18.3.
            var slotWidth = plotWidth / Math.Max(daysToShow, 1);
            var barWidth = slotWidth * 0.8;
            
            var currentKp = _currentData.KpIndex;
            
            for (int i = 0; i < daysToShow; i++)
            {
                var currentDate = startDate.AddDays(i);
                var isToday = currentDate.Date == today;
                // x is the center of the day's slot, and both the bar and its labels are
                // positioned from it.
                var x = plotLeft + (i + 0.5) * slotWidth;
                
                double kp;
                // Today uses the live reading rather than the history. Other days without a
                // history entry get NaN, which means no bar and no value label.
                if (isToday)
                {
                    kp = currentKp;
                }
                else if (realKpData.ContainsKey(currentDate))
                {
                    // The history's keys are UTC-kind dates and currentDate is Unspecified.
                    // DateTime equality compares only ticks, so the lookup still matches.
                    kp = realKpData[currentDate];
                }
                else
                {
                    kp = double.NaN;
                }
                
                Avalonia.Media.Color barColor;
                if (!double.IsNaN(kp))
                {
                    // Below 4 is green, 4 to below 5 is orange, and 5 and above is red. These
                    // thresholds match the zone bands and the legend.
                    barColor = kp < 4.0 ? Avalonia.Media.Color.Parse("#4CAF50") :
                               kp < 5.0 ? Avalonia.Media.Color.Parse("#FF9800") :
                               Avalonia.Media.Color.Parse("#F44336");
                }
                else
                {
                    barColor = Avalonia.Media.Color.Parse("#CCCCCC");
                }
                
                // Kp is clamped to 0–9 and scaled linearly. Example: Kp 3.3 with plotHeight 285
                // gives 3.3/9 × 285 ≈ 104.5.
                var kpClamped = double.IsNaN(kp) ? 0 : Math.Min(Math.Max(kp, 0), 9);
                var barHeight = (kpClamped / 9.0) * plotHeight;
                
                // Enforces minimum visible heights: a clamped Kp above 0.5 gets at least 3, and a
                // Kp in (0, 0.1] gets 1. A Kp of exactly 0 keeps height 0 but its value label is
                // still drawn.
                if (!double.IsNaN(kp) && kpClamped > 0.5 && barHeight < 3)
                    barHeight = 3;
                else if (!double.IsNaN(kp) && kpClamped <= 0.1 && kpClamped > 0)
                    barHeight = 1;
                
                var y = plotBottom - barHeight;
                
                if (!double.IsNaN(kp))
                {
                    var bar = new Avalonia.Controls.Shapes.Rectangle
                    {
                        Width = barWidth,
                        Height = barHeight,
                        Fill = new SolidColorBrush(barColor),
                        Stroke = new SolidColorBrush(Color.Parse("#999999")),
                        StrokeThickness = 0.5
                    };
                    Avalonia.Controls.Canvas.SetLeft(bar, x - barWidth / 2);
                    Avalonia.Controls.Canvas.SetTop(bar, y);
                    target.Children.Add(bar);

                    // The value sits 18 above the bar top and is shifted 8 left as a rough
                    // centering.
                    AddText(kp.ToString("F1"), x - 8, y - 18, 9, textColor, bold: true, centered: false);
                }
                
                // Months have 28–31 days, so the 1-day spacing is never used. Months of 30 days or
                // fewer label every third day, and 31-day months label every fifth: the 1st, 6th,
                // 11th, 16th, 21st, 26th and 31st. Today is always labelled, with a second line
                // below the date.
                var xInterval = daysToShow <= 18 ? 1 : daysToShow <= 30 ? 3 : 5;
                if (isToday || i % xInterval == 0)
                {
                    var label = currentDate.ToString("dd.MM");
                    if (isToday) label += "\n(сегодня)";
                    AddText(label, x - 15, plotBottom + 8, 9, isToday ? new SolidColorBrush(Color.Parse("#2c5282")) : textColor, isToday, centered: false);
                }
                
                if (i % 3 == 0)
                {
                    AddLine(x, plotTop, x, plotBottom, gridColor, 0.3);
                }
            }
            
            // Added after the bars, so the bands lie over them. At 0.2 opacity they tint the bars
            // rather than hide them. The 4 and 5 boundaries match the bar colours.
            var zones = new[]
            {
                (0.0, 4.0, Color.Parse("#E8F5E8"), "Спокойная магнитосфера"),
                (4.0, 5.0, Color.Parse("#FFE4B5"), "Возбуждённая магнитосфера"), 
                (5.0, 9.0, Color.Parse("#FFE4E1"), "Магнитная буря")
            };
            
            foreach (var (minKp, maxKp, color, _) in zones)
            {
                // Example with plotHeight 285: the 4–5 band runs from 158.3 to 126.7 above the
                // baseline, so it is 31.7 tall.
                var topY = plotBottom - (maxKp / 9.0) * plotHeight;
                var bottomY = plotBottom - (minKp / 9.0) * plotHeight;
                var rectHeight = bottomY - topY;
                
                var zoneRect = new Avalonia.Controls.Shapes.Rectangle
                {
                    Width = plotWidth,
                    Height = rectHeight,
                    Fill = new SolidColorBrush(color),
                    Opacity = 0.2
                };
                Avalonia.Controls.Canvas.SetLeft(zoneRect, plotLeft);
                Avalonia.Controls.Canvas.SetTop(zoneRect, topY);
                target.Children.Add(zoneRect);
            }
            
            // Placed 30 below the baseline so it clears the date labels, which start 8 below it.
            var legendY = plotBottom + 30;
            AddText("Магнитосфера", plotLeft, legendY + 1, 11, textColor, bold: true, centered: false);
            
            var legendItems = new[]
            {
                (Color.Parse("#4CAF50"), "Спокойная"),
                (Color.Parse("#FF9800"), "Возбуждённая"),
                (Color.Parse("#F44336"), "Магнитная буря")
            };
            
            // The three swatches are a third of the plot width apart. They start 90 to the right
            // of the plot's left edge, leaving room for the legend heading.
            var legendSpacing = plotWidth / 3;
            var startX = plotLeft + 90;
            
            for (int i = 0; i < legendItems.Length; i++)
            {
                var legendX = startX + i * legendSpacing;
                var square = new Avalonia.Controls.Shapes.Rectangle
                {
                    Width = 12,
                    Height = 12,
                    Fill = new SolidColorBrush(legendItems[i].Item1),
                    Stroke = new SolidColorBrush(Color.Parse("#999999")),
                    StrokeThickness = 1
                };
            Avalonia.Controls.Canvas.SetLeft(square, legendX);
            Avalonia.Controls.Canvas.SetTop(square, legendY);
                target.Children.Add(square);
            AddText(legendItems[i].Item2, legendX + 18, legendY + 1, 10, textColor, centered: false);
            }
        }

        /// <summary>
        /// XRAS is tried first. NOAA is queried only if the XRAS request or parse throws, so a
        /// successful but empty XRAS reply yields an empty history. A NOAA error after some rows
        /// keeps that partial map; one with no rows throws, so the caller does not cache a failure.
        /// </summary>
        private async Task<Dictionary<DateTime, double>> GetRealKpHistoryAsync()
        {
            Exception? xrasEx = null;
            var history = new Dictionary<DateTime, double>();
            try
            {
                // A new client is created for each call, and a 10-second timeout bounds how long a
                // refresh can wait on this request.
                using var http = new HttpClient();
                http.Timeout = TimeSpan.FromSeconds(10);
                var txt = await http.GetStringAsync($"{SolarWeatherService.XrasBase}/txt/kpm_RAL5.txt");
                // Lines keep any trailing '\r' after the split on '\n'. Only fields 0 and 4 are
                // read, and both are trimmed, so a stray '\r' does not break parsing.
                var lines = txt.Split('\n');
                foreach (var line in lines)
                {
                    // Lines starting with '#' and blank lines are skipped. A row needs at least
                    // five '|'-separated fields, with a yyyy-MM-dd date in the first and a Kp
                    // value between 0 and 9 in the fifth. A later row for the same day overwrites
                    // an earlier one.
                    if (line.StartsWith("#") || string.IsNullOrWhiteSpace(line)) continue;
                    var parts = line.Split('|');
                    if (parts.Length < 5) continue;
                    var dateText = parts[0].Trim();
                    var kpText = parts[4].Trim();
                    // AssumeUniversal together with AdjustToUniversal gives midnight with Kind
                    // Utc, matching the UTC-day keys used by the chart.
                    if (DateTime.TryParseExact(dateText, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var day) &&
                        double.TryParse(kpText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var kp) && kp >= 0 && kp <= 9)
                    {
                        history[day.Date] = kp;
                    }
                }
            }
            catch (Exception ex)
            {
                xrasEx = ex;
            }

        // Rows parsed before the XRAS exception stay in history. NOAA values are merged into them.
        if (xrasEx != null)
        {
            try
            {
                using var http = new HttpClient();
                http.Timeout = TimeSpan.FromSeconds(10);
                var json = await http.GetStringAsync($"{SolarWeatherService.NoaaBase}/products/noaa-planetary-k-index.json");
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;
                
                // The first array element is skipped as the header row. Each remaining row is read
                // as [time, kp, ...], where kp may be a JSON number or a numeric string.
                foreach (var row in root.EnumerateArray().Skip(1))
                {
                    var items = row.EnumerateArray().ToArray();
                    if (items.Length >= 2)
                    {
                        var timeStr = items[0].GetString();
                        double? kpVal = null;
                        if (items[1].ValueKind == JsonValueKind.Number)
                        {
                            if (items[1].TryGetDouble(out var kpNumber)) kpVal = kpNumber;
                        }
                        else if (double.TryParse(items[1].GetString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var kpParsed)) kpVal = kpParsed;
                        if (DateTime.TryParse(timeStr, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var timestamp) && kpVal.HasValue)
                        {
                            var kpValue = kpVal.Value;
                            if (kpValue < 0 || kpValue > 9) continue;
                            var date = timestamp.Date;
                            // Keeps the largest value for each UTC day, including any value
                            // already taken from XRAS. Example: values 2.33, 4.0 and 3.67 on one
                            // day store 4.0.
                            if (!history.ContainsKey(date) || history[date] < kpValue) history[date] = kpValue;
                        }
                    }
                }
            }
            catch (Exception) { if (history.Count == 0) throw; }
        }

        return history;
    }

        /// <summary>
        /// Uses the same 4 and 5 thresholds as the chart bars. Example: Kp 4.0 falls in the middle
        /// band.
        /// </summary>
        private static IBrush GetKpIndexColor(double kp)
        {
            return kp switch
            {
                < 4 => new SolidColorBrush(Color.Parse("#22C55E")),
                < 5 => new SolidColorBrush(Color.Parse("#EAB308")),
                _ => new SolidColorBrush(Color.Parse("#EF4444"))
            };
        }

        /// <summary>
        /// Every level other than Quiet and Moderate gets the third colour.
        /// </summary>
        private static IBrush GetActivityLevelColor(SolarActivityLevel level)
        {
            return level switch
            {
                SolarActivityLevel.Quiet => new SolidColorBrush(Color.Parse("#22C55E")),
                SolarActivityLevel.Moderate => new SolidColorBrush(Color.Parse("#EAB308")),
                _ => new SolidColorBrush(Color.Parse("#EF4444"))
            };
        }

        private static string GetActivityLevelText(SolarActivityLevel level)
        {
            return level switch
            {
                SolarActivityLevel.Quiet => "СПОКОЙНО",
                SolarActivityLevel.Moderate => "ВОЗБУЖДЁННО",
                _ => "МАГНИТНАЯ БУРЯ"
            };
        }

        /// <summary>
        /// Storm has its own text. Any other level falls back to showing the numeric Kp.
        /// </summary>
        private static string GetActivityDescription(SolarActivityLevel level, double kp)
        {
            return level switch
            {
                SolarActivityLevel.Quiet => "Спокойные геомагнитные условия. Минимальное влияние на организм.",
                SolarActivityLevel.Moderate => "Возбуждённые геомагнитные условия. Возможны нарушения сна у чувствительных людей.",
                SolarActivityLevel.Storm => "Геомагнитная буря! Возможны серьёзные нарушения самочувствия. Избегайте стрессов и физических нагрузок.",
                _ => $"Kp-индекс: {kp:F1}"
            };
        }

        // ЭКСПОРТ: только текст
        public string BuildExportText()
        {
            // Builds the text from the properties and lists that RefreshAll already filled, so it
            // reflects the last refresh rather than a new fetch. Unlike the panel, the flare age
            // is always given in hours. The forecast section appears only when there are forecast
            // lines.
            if (_currentData == null || _currentImpact == null) return "Данные о солнечной активности недоступны";
            var ru = new CultureInfo("ru-RU");
            var sb = new StringBuilder();
            var data = _currentData;
            var impact = _currentImpact;

            // The date is formatted with ru-RU here, whereas the panel's status line uses the
            // current culture.
            sb.AppendLine($"Заголовок: Солнечная активность — {AnchorDate.ToString("dddd, dd MMMM yyyy", ru)}");
            sb.AppendLine();
            sb.AppendLine("Текущие показатели:");
            sb.AppendLine($"• Kp-индекс: {data.KpIndex:F1} ({data.GeomagneticCondition})");
            sb.AppendLine($"• Солнечный ветер: {data.SolarWindSpeed:F0} км/с");
            sb.AppendLine($"• Плотность протонов: {data.ProtonDensity:F1} частиц/см³");
            if (data.LastFlare != null) sb.AppendLine($"• Последняя вспышка: {data.LastFlare.FullName} ({data.LastFlare.TimeSince.TotalHours:F1} ч. назад)");
            if (!string.IsNullOrWhiteSpace(ActivityLevelText)) sb.AppendLine($"• Уровень активности: {ActivityLevelText}");
            sb.AppendLine();
            sb.AppendLine("Влияние на организм:");
            foreach (var e in BiologicalEffects) sb.AppendLine($"• {e}");
            sb.AppendLine();
            sb.AppendLine("Рекомендации:");
            foreach (var r in Recommendations) sb.AppendLine($"• {r}");
            sb.AppendLine();
            if (ForecastLines.Count > 0)
            {
                sb.AppendLine("Прогноз:");
                foreach (var f in ForecastLines) sb.AppendLine($"• {f}");
                if (!string.IsNullOrWhiteSpace(ForecastSourceText)) sb.AppendLine(ForecastSourceText);
            }
            return sb.ToString();
        }

        // ЭКСПОРТ: только HTML (без графика)
        public string BuildExportHtml()
        {
            // Every piece of variable text passes through HtmlEncode before it is written. Numbers
            // use the current culture. This HTML has no forecast section and no chart.
            if (_currentData == null || _currentImpact == null) return "<html><body><h2>Данные о солнечной активности недоступны</h2></body></html>";

            string esc(string t) => WebUtility.HtmlEncode(t);

            var ru = new CultureInfo("ru-RU");
            var sb = new StringBuilder();
            // Writes a heading and one encoded list item per entry, appending to the shared
            // StringBuilder.
            void list(string title, ObservableCollection<string> coll)
            {
                sb.AppendLine($"<h3>{esc(title)}</h3><ul>");
                foreach (var x in coll) sb.AppendLine($"<li>{esc(x)}</li>");
                sb.AppendLine("</ul>");
            }

            var data = _currentData;

            sb.AppendLine("<html><head><meta charset=\"utf-8\"><title>Солнечная активность</title>");
            sb.AppendLine("<style>body{font-family:sans-serif;line-height:1.4} h2{margin:10px 0} ul{margin:4px 0 10px 16px} .kp-high{color:#EF4444;font-weight:bold}</style></head><body>");
            sb.AppendLine($"<h2>Солнечная активность — {esc(AnchorDate.ToString("dddd, dd MMMM yyyy", ru))}</h2>");
            sb.AppendLine("<h3>Текущие показатели</h3><ul>");
            // Only Kp strictly above 5 gets the highlight class, so exactly 5.0 stays unstyled
            // even though it is red on the chart.
            var cls = data.KpIndex > 5 ? " class=\"kp-high\"" : "";
            sb.AppendLine($"<li{cls}>Kp-индекс: {data.KpIndex:F1} ({esc(data.GeomagneticCondition)})</li>");
            sb.AppendLine($"<li>Солнечный ветер: {data.SolarWindSpeed:F0} км/с</li>");
            sb.AppendLine($"<li>Плотность протонов: {data.ProtonDensity:F1} частиц/см³</li>");
            if (data.LastFlare != null) sb.AppendLine($"<li>Последняя вспышка: {esc(data.LastFlare.FullName)}</li>");
            if (!string.IsNullOrWhiteSpace(ActivityLevelText)) sb.AppendLine($"<li>Уровень активности: {esc(ActivityLevelText)}</li>");
            sb.AppendLine("</ul>");

            list("Влияние на организм", BiologicalEffects);
            list("Рекомендации", Recommendations);

            sb.AppendLine("</body></html>");
            return sb.ToString();
        }

        // График для HTML: возвращает путь к временному PNG
        public string? SaveChartPngTemp(int width, int height)
        {
            // Draws onto a new canvas outside the visual tree and lays it out manually at the
            // requested size. It renders that canvas into a bitmap of the same pixel size and
            // saves it as a PNG under a unique name in the temp folder. Any exception returns
            // null. Because the drawing is at least 600×350, a smaller bitmap crops the right and
            // bottom parts.
            try
            {
                var size = new Size(width, height);

                var canvas = new Canvas();
                DrawSolarActivityPlot(canvas, width, height, includeTooltips: false);

                // Measure and Arrange must run before Render. Without them a canvas that is not in
                // any tree has no layout.
                canvas.Measure(size);
                canvas.Arrange(new Rect(size));
                canvas.InvalidateVisual();

                using var renderTarget = new Avalonia.Media.Imaging.RenderTargetBitmap(new PixelSize(width, height));
                renderTarget.Render(canvas);

                // The "N" format gives 32 hex digits without hyphens, so each export gets its own
                // file. The caller is responsible for the file afterwards.
                var tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"solar_chart_{Guid.NewGuid():N}.png");
                using (var fs = File.OpenWrite(tempFileName))
                {
                    renderTarget.Save(fs);
                    // Returning inside the using block still closes the stream, so the PNG is
                    // complete on disk before the caller receives the path.
                    return tempFileName;
                }
            }
            catch
            {
                return null;
            }
        }

        // Автономный рендер (без визуального дерева)
        public string? SaveChartPngTempOffscreen(int width, int height)
        {
            // Follows the same steps as SaveChartPngTemp, including returning null on any
            // exception. The one difference is the text rendering mode set just before Render.
            try
            {
                var size = new Size(width, height);
            
            var canvas = new Canvas();
                DrawSolarActivityPlot(canvas, width, height, includeTooltips: false);
                
                canvas.Measure(size);
                canvas.Arrange(new Rect(size));
                canvas.InvalidateVisual();
                
                using var renderTarget = new Avalonia.Media.Imaging.RenderTargetBitmap(new PixelSize(width, height));
                // Subpixel text smears on the bitmap's transparent background, so labels are drawn greyscale.
                RenderOptions.SetTextRenderingMode(canvas, TextRenderingMode.Antialias);
                renderTarget.Render(canvas);
                
                var tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"solar_chart_{Guid.NewGuid():N}.png");
                using (var fs = File.OpenWrite(tempFileName))
                {
                    renderTarget.Save(fs);
                                    return tempFileName;
            }
            }
            catch
            {
                return null;
            }
        }
    }
}
