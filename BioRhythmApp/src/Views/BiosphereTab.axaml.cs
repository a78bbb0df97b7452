/*
 * Shows one month of a biosphere model as a day chart, a zodiac wheel of Sun, Earth and Moon for
 * one day, and a text summary of signs and lunar phase, and exports the same data as text, HTML
 * and PNG. The displayed month lives in _year and _month, and the series from
 * ModelEngine.BuildModelSeries is cached in _model. The shown day comes from _selectedDay, else
 * _anchorDate when it lies in that month, else today's day clamped to the month. SetAnchorDate and
 * the model combo change this state, then refresh label, model, chart, day text and scheme in that
 * order.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using BioRhythmApp.Helpers;
using BioRhythmApp.Services;

namespace BioRhythmApp.Views
{
    public partial class BiosphereTab : UserControl
    {
        /// <summary>
        /// Year and month being displayed; day numbers elsewhere are 1-based days of this month, so
        /// both must be set before RebuildModel runs.
        /// </summary>
        private int _year = DateTime.Now.Year;
        private int _month = DateTime.Now.Month;
        /// <summary>
        /// Parameter set handed unchanged to ModelEngine.BuildModelSeries; nothing in this class
        /// reassigns it, so rebuilds differ only by year and month.
        /// </summary>
        private Services.ModelEngine.ModelParams _params = new Services.ModelEngine.ModelParams(0.6, 0.6, 0.0, 0.3, 0, 2, 5, Services.ModelEngine.Smoothing.EMA, 1.0, 3.0, false, false, false, 55.75);
        /// <summary>
        /// Cached series for _year/_month; null or empty means not built, and UpdateDayInfo and
        /// DrawBiospherePlot rebuild it on demand in that case.
        /// </summary>
        private IReadOnlyList<BioRhythmApp.Models.SamplePoint> _model;
        /// <summary>
        /// Day the user is looking at; null makes every renderer fall back to the anchor day.
        /// </summary>
        private int? _selectedDay;
        private ComboBox _modelCombo;
        /// <summary>
        /// Russian culture passed explicitly to export dates and axis labels, so those strings stay
        /// Russian whatever the thread culture is.
        /// </summary>
        private readonly CultureInfo _ru = new CultureInfo("ru-RU");
        /// <summary>
        /// Date supplied through SetAnchorDate; it starts as today and serves as the default day
        /// only while its year and month match the displayed ones.
        /// </summary>
        private DateOnly _anchorDate = DateOnly.FromDateTime(DateTime.Today);

        public BiosphereTab()
        {
            InitializeComponent();
            // A failure here is swallowed so the view still loads; later ephemeris lookups then
            // decide whether the scheme and day text can be drawn.
            try { BioRhythmApp.Services.SwissEphemerisService.ConfigureEphePath(); } catch { }
            _modelCombo = this.FindControl<ComboBox>("ModelCombo");
            if (_modelCombo != null)
            {
                _modelCombo.SelectionChanged += OnModelComboChanged;
                // The handler is attached first, so this assignment already raises
                // SelectionChanged; OnModelComboChanged then writes nothing unless the combo's tag
                // disagrees with the saved model.
                _modelCombo.SelectedIndex = (int)AppSettings.BiosphereCalculationModel == 0 ? 0 : 1;
            }
            // The constructor draws before layout, while canvas bounds are zero and the scheme
            // falls back to its minimum size, so attach and resize events repaint with real
            // dimensions.
            this.AttachedToVisualTree += (_, __) => { RenderChart(); DrawScheme(); };
            this.SizeChanged += (_, __) => { RenderChart(); DrawScheme(); };
            // Month label first, then the model, because RenderChart and UpdateDayInfo read _model
            // for the current month.
            UpdateMonthLabel();
            RebuildModel();
            RenderChart();
            UpdateDayInfo(null);
            DrawScheme();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Maps the selected item's string Tag to a model: "geo" means geocentric and any other tag
        /// heliocentric; items without a string tag are ignored.
        /// </summary>
        private void OnModelComboChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_modelCombo?.SelectedItem is ComboBoxItem item && item.Tag is string tag)
            {
                var model = tag == "geo" ? AppSettings.BiosphereModel.Geocentric : AppSettings.BiosphereModel.Heliocentric;
                // This check stops a loop: RefreshModelAfterSettings sets SelectedIndex again,
                // which re-enters this handler, but by then the setting matches and nothing is
                // saved or rebuilt.
                if (AppSettings.BiosphereCalculationModel != model)
                {
                    AppSettings.BiosphereCalculationModel = model;
                    AppSettings.Save();
                    RefreshModelAfterSettings();
                }
            }
        }

        
        /// <summary>
        /// Sign names in the order the wheel labels them; index i is drawn in the 30-degree sector
        /// that starts at ecliptic longitude i*30.
        /// </summary>
        private static readonly string[] _zodiac = new[] { "Овен","Телец","Близнецы","Рак","Лев","Дева","Весы","Скорпион","Стрелец","Козерог","Водолей","Рыбы" };

        /// <summary>
        /// Replaces the cached series for the current month; any caller that changes _year or
        /// _month must call this before rendering.
        /// </summary>
        private void RebuildModel()
        {
            _model = Services.ModelEngine.BuildModelSeries(_year, _month, _params);
        }

        /// <summary>
        /// Builds one point per calendar day at value 0, then copies model values onto matching
        /// days, so days absent from the model plot at zero and entries outside 1..days are
        /// dropped.
        /// </summary>
        private void RenderChart()
        {
            var chart = this.FindControl<SimpleChart>("Chart");
            if (chart == null) return;

            int days = DateTime.DaysInMonth(_year, _month);
            var data = new List<ChartPoint>(days);
            for (int d = 1; d <= days; d++)
            {
                data.Add(new ChartPoint { Date = new DateTime(_year, _month, d), Value = 0 });
            }

            if (_model != null && _model.Count > 0)
            {
                foreach (var s in _model)
                {
                    if (s.Day >= 1 && s.Day <= days)
                        data[s.Day - 1].Value = s.Value;
                }
            }

            chart.Items = data;
            // Default selection is the anchor day when the anchor lies in the displayed month,
            // else today's day clamped, e.g. today the 31st while viewing a 30-day month gives 30.
            // Here _selectedDay itself goes to the chart without clamping.
            int todayDay = DateTime.Now.Day;
            int daysInThisMonth = DateTime.DaysInMonth(_year, _month);
            int clampedToday = Math.Min(Math.Max(todayDay, 1), daysInThisMonth);
            int anchorDay = (_anchorDate.Year == _year && _anchorDate.Month == _month) ? _anchorDate.Day : clampedToday;
            chart.SelectedDay = _selectedDay ?? anchorDay;
            chart.InvalidateVisual();
        }

        /// <summary>
        /// Resolves the day with the same fallback as RenderChart, clamping both branches into
        /// 1..days, and draws the on-screen variant of the scheme.
        /// </summary>
        private void DrawScheme()
        {
            var canvas = this.FindControl<Canvas>("SchemeHost");
            if (canvas == null) return;
            int days = DateTime.DaysInMonth(_year, _month);
            int todayDay = DateTime.Now.Day;
            int daysInThisMonth = DateTime.DaysInMonth(_year, _month);
            int clampedToday = Math.Min(Math.Max(todayDay, 1), daysInThisMonth);
            int anchorDay = (_anchorDate.Year == _year && _anchorDate.Month == _month) ? _anchorDate.Day : clampedToday;
            int selDay = _selectedDay.HasValue ? Math.Clamp(_selectedDay.Value, 1, days) : Math.Clamp(anchorDay, 1, days);
            DrawSchemeCore(canvas, selDay, forExport: false);
        }

        /// <summary>
        /// Draws the wheel for noon local time on the given day, converted to UTC for the ephemeris
        /// lookups. The canvas is cleared first, so a failed lookup leaves it empty. Every position
        /// uses screen angle 180 minus ecliptic longitude in degrees, so longitude 0 lies left of
        /// centre and longitude grows counterclockwise on screen, because canvas y points down.
        /// </summary>
        private void DrawSchemeCore(Canvas canvas, int day, bool forExport)
        {
            canvas.Children.Clear();
            var dayDate = new DateTime(_year, _month, day, 12, 0, 0, DateTimeKind.Local);
            DateTime utc = dayDate.ToUniversalTime();
            double sunLon;
            // All three longitudes are fetched before branching, so a missing value aborts drawing
            // in either layout, including the one that does not use it.
            if (!SwissEphemerisService.TryGetEclipticLongitude(utc, SwissEphemerisService.SE_SUN, out sunLon)) return;
            double moonLon;
            if (!SwissEphemerisService.TryGetEclipticLongitude(utc, SwissEphemerisService.SE_MOON, out moonLon)) return;
            double earthLon;
            if (!SwissEphemerisService.TryGetEclipticLongitudeHeliocentric(utc, SwissEphemerisService.SE_EARTH, out earthLon)) return;

            bool isHeliocentric = AppSettings.BiosphereCalculationModel == AppSettings.BiosphereModel.Heliocentric;

            // Bounds are zero before layout, so the 320 by 200 minimum keeps the wheel drawable; a
            // 400 by 300 canvas on screen gives centre (200, 150) and R = 150 - 14 = 136, leaving
            // 14 pixels outside the ring for sign labels.
            double w = Math.Max(320, (canvas.Bounds.Width));
            double h = Math.Max(200, (canvas.Bounds.Height));
            int margin = forExport ? 10 : 0;
            // In export mode the centre moves down 6 pixels and R shrinks by the 10-pixel margin;
            // R never drops below 60.
            double cx = w / 2, cy = h / 2 + (forExport ? 6 : 0);
            double R = Math.Min(w, h) / 2 - 14 - margin; if (R < 60) R = 60;
            var baseCircle = new Avalonia.Controls.Shapes.Ellipse
            {
                Width = R * 2,
                Height = R * 2,
                Stroke = Brushes.Gray,
                StrokeThickness = forExport ? 2 : 1,
                Fill = Brushes.Transparent
            };
            Canvas.SetLeft(baseCircle, cx - R);
            Canvas.SetTop(baseCircle, cy - R);
            canvas.Children.Add(baseCircle);

            // Spoke i is drawn at screen angle 150 - 30i degrees, the end of sector i under the
            // 180-minus-longitude mapping, and its label sits 15 degrees back, mid-sector, at R +
            // 14. For i = 0 the spoke is at 150 degrees and the label at 165, the middle of
            // longitudes 0 to 30.
            for (int i = 0; i < 12; i++)
            {
                double ang = (150 - i * 30) * Math.PI / 180.0;
                double x0 = cx + Math.Cos(ang) * R;
                double y0 = cy + Math.Sin(ang) * R;
                canvas.Children.Add(new Avalonia.Controls.Shapes.Line { StartPoint = new Point(cx, cy), EndPoint = new Point(x0, y0), Stroke = new SolidColorBrush(Avalonia.Media.Color.Parse("#33AAAAAA"), 1), StrokeThickness = forExport ? 2 : 1 });
                double rl = R + 14;
                double a = ang + Math.PI / 12.0;
                double x = cx + Math.Cos(a) * rl;
                double y = cy + Math.Sin(a) * rl;
                var lbl = new TextBlock
                {
                    Text = _zodiac[i],
                    Foreground = Brushes.Gray,
                    FontSize = forExport ? 14 : 11
                };
                // Fixed offsets roughly centre a short label on its point; they do not depend on
                // text length.
                Canvas.SetLeft(lbl, x - 16);
                Canvas.SetTop(lbl, y - 8);
                canvas.Children.Add(lbl);
            }

            // The centre disc stands for the Sun in the heliocentric layout and for the Earth in
            // the geocentric one; only fill, stroke and tooltip differ.
            Ellipse center;
            if (isHeliocentric)
            {
                center = new Ellipse { Width = forExport ? 24 : 18, Height = forExport ? 24 : 18, Fill = new SolidColorBrush(Avalonia.Media.Color.Parse("#FFD54F"), 1), Stroke = Brushes.Goldenrod, StrokeThickness = forExport ? 2 : 1.5 };
            }
            else
            {
                center = new Ellipse { Width = forExport ? 24 : 18, Height = forExport ? 24 : 18, Fill = new SolidColorBrush(Avalonia.Media.Color.Parse("#64B5F6"), 1), Stroke = new SolidColorBrush(Avalonia.Media.Color.Parse("#2F74B5"), 1), StrokeThickness = forExport ? 2 : 1.5 };
            }
            Canvas.SetLeft(center, cx - center.Width / 2);
            Canvas.SetTop(center, cy - center.Height / 2);
            canvas.Children.Add(center);
            var centerLabel = isHeliocentric ? "Солнце (центр, гелиоцентрическая модель)" : "Земля (центр, геоцентрическая модель)";
            ToolTip.SetTip(center, centerLabel);

            // Radius of the small lunar orbit drawn around whichever body carries the Moon.
            double markerR = 16;

            if (isHeliocentric)
            {
                // Земля на эклиптике и орбита Луны вокруг неё
                var earthFill = new SolidColorBrush(Avalonia.Media.Color.Parse("#64B5F6"), 1);
                // Earth sits on the ring 6 pixels inside R; FromLonDeg with its default offset
                // returns the same point, so the orbit circle below is centred exactly on the
                // Earth marker.
                var earthMarker = PlaceZodiacMarker(earthLon, earthFill);
                ToolTip.SetTip(earthMarker, "Земля");

                var earthPos = FromLonDeg(earthLon);
                var orbit = new Avalonia.Controls.Shapes.Ellipse { Width = markerR * 2, Height = markerR * 2, Stroke = new SolidColorBrush(Avalonia.Media.Color.Parse("#22B39DDB"), 1), StrokeThickness = forExport ? 2 : 1, Fill = Brushes.Transparent };
                Canvas.SetLeft(orbit, earthPos.x - markerR);
                Canvas.SetTop(orbit, earthPos.y - markerR);
                canvas.Children.Add(orbit);

                // The Moon uses the same angle mapping as the ring, e.g. longitude 90 gives 90
                // degrees and places the Moon 16 pixels below the Earth marker.
                var orbitAngle = (180.0 - moonLon) * Math.PI / 180.0;
                double mx = earthPos.x + Math.Cos(orbitAngle) * markerR;
                double my = earthPos.y + Math.Sin(orbitAngle) * markerR;
                var moon = new Avalonia.Controls.Shapes.Ellipse { Width = forExport ? 12 : 8, Height = forExport ? 12 : 8, Fill = new SolidColorBrush(Avalonia.Media.Color.Parse("#B39DDB"), 1), Stroke = Brushes.White, StrokeThickness = forExport ? 2 : 1 };
                Canvas.SetLeft(moon, mx - moon.Width / 2);
                Canvas.SetTop(moon, my - moon.Height / 2);
                canvas.Children.Add(moon);
                ToolTip.SetTip(moon, "Луна");
            }
            else
            {
                // Геоцентрическая: Солнце видимое (на конце лучика)
                var sunFill = new SolidColorBrush(Avalonia.Media.Color.Parse("#FFC107"), 1);
                // The Sun marker goes on the ring at its apparent geocentric longitude, while the
                // lunar orbit below is centred on the middle disc that stands for Earth.
                var sun = PlaceZodiacMarker(sunLon, sunFill);
                ToolTip.SetTip(sun, "Солнце (видимое)");
                // Орбита Луны вокруг Земли
                var orbit = new Avalonia.Controls.Shapes.Ellipse { Width = markerR * 2, Height = markerR * 2, Stroke = new SolidColorBrush(Avalonia.Media.Color.Parse("#22B39DDB"), 1), StrokeThickness = forExport ? 2 : 1, Fill = Brushes.Transparent };
                Canvas.SetLeft(orbit, cx - markerR);
                Canvas.SetTop(orbit, cy - markerR);
                canvas.Children.Add(orbit);
                // Луна на орбите по её эклиптической долготе
                var orbitAngle = (180.0 - moonLon) * Math.PI / 180.0;
                var mx = cx + Math.Cos(orbitAngle) * markerR;
                var my = cy + Math.Sin(orbitAngle) * markerR;
                var moon = new Avalonia.Controls.Shapes.Ellipse { Width = forExport ? 12 : 8, Height = forExport ? 12 : 8, Fill = new SolidColorBrush(Avalonia.Media.Color.Parse("#B39DDB"), 1), Stroke = Brushes.White, StrokeThickness = forExport ? 2 : 1 };
                Canvas.SetLeft(moon, mx - moon.Width / 2);
                Canvas.SetTop(moon, my - moon.Height / 2);
                canvas.Children.Add(moon);
                ToolTip.SetTip(moon, "Луна");
            }

            // Local function, callable above its declaration, capturing cx, cy, R, canvas and
            // forExport; it adds a dot at radius R - 6 on the given longitude, shifted by half its
            // width (5 or 7) so its centre lands on the point, and returns it for a tooltip.
            Ellipse PlaceZodiacMarker(double lonDeg, IBrush fill)
            {
                var angle = (180.0 - lonDeg) * Math.PI / 180.0; var r = R - 6.0;
                var x = cx + Math.Cos(angle) * r; var y = cy + Math.Sin(angle) * r;
                var dot = new Ellipse { Width = forExport ? 14 : 10, Height = forExport ? 14 : 10, Fill = fill, Stroke = Brushes.White, StrokeThickness = forExport ? 2 : 1 };
                Canvas.SetLeft(dot, x - (forExport ? 7 : 5)); Canvas.SetTop(dot, y - (forExport ? 7 : 5));
                canvas.Children.Add(dot);
                return dot;
            }

            (double x, double y) FromLonDeg(double lonDeg, double radiusOffset = 6.0)
            {
                // Same angle and radius as PlaceZodiacMarker, but only returns the point, so a
                // position can be reused without adding a shape.
                var angle = (180.0 - lonDeg) * Math.PI / 180.0; var r = R - radiusOffset;
                return (cx + Math.Cos(angle) * r, cy + Math.Sin(angle) * r);
            }
        }

        /// <summary>
        /// Builds the heading from the Russian month name with its first letter uppercased in that
        /// culture, plus the year of the month's first day.
        /// </summary>
        private void UpdateMonthLabel()
        {
            var label = this.FindControl<TextBlock>("MonthLabel");
            if (label == null) return;
            var ci = new CultureInfo("ru-RU");
            var dt = new DateTime(_year, _month, 1);
            var monthName = ci.DateTimeFormat.GetMonthName(_month);
            if (!string.IsNullOrEmpty(monthName)) monthName = char.ToUpper(monthName[0], ci) + monthName.Substring(1);
            label.Text = $"Состояние биосферы Земли — {monthName} {dt:yyyy}";
        }

        /// <summary>
        /// If the model is missing it is rebuilt once, and if still empty the text is cleared. The
        /// day is the explicit override, then _selectedDay, then the anchor day, clamped to
        /// 1..days.
        /// </summary>
        private void UpdateDayInfo(int? dayOverride)
        {
            var info = this.FindControl<TextBlock>("DayInfoText");
            if (info == null) return;
            if (_model == null || _model.Count == 0)
            {
                RebuildModel();
                if (_model == null || _model.Count == 0) { info.Text = ""; return; }
            }

            // Default day: anchor date if in this month, otherwise today clamped to the month
            int days = DateTime.DaysInMonth(_year, _month);
            int todayDay = DateTime.Now.Day;
            int daysInThisMonth = DateTime.DaysInMonth(_year, _month);
            int clampedToday = Math.Min(Math.Max(todayDay, 1), daysInThisMonth);
            int anchorDay = (_anchorDate.Year == _year && _anchorDate.Month == _month)
                ? _anchorDate.Day
                : clampedToday;
            int day = dayOverride ?? (_selectedDay ?? anchorDay);
            day = Math.Clamp(day, 1, days);

            // A null result means no ephemeris data for that day, and a short message replaces the
            // summary.
            var dayInfo = Services.ModelEngine.ExplainDay(_year, _month, day);
            if (dayInfo == null) { info.Text = "Недостаточно данных эфемерид."; return; }

            var dayDate = new DateTime(_year, _month, day);
            var moonInfo = Moon.GetInfo(dayDate);
            string sunInSign = dayInfo.Value.SunSign;                  // геоцентрическое видимое
            // The seasonal Earth sign is shown as the same string as the apparent Sun sign.
            string earthInSign = sunInSign;                            // сезонный знак Земли
            // The Moon sign comes from Moon.GetLunarZodiac with useExactTime false on the date's
            // midnight value; the phase comes from Moon.GetInfo on the same date.
            var lunarZodiacResult = Moon.GetLunarZodiac(dayDate, useExactTime: false);
            string moonSignStr = lunarZodiacResult.NameRu; // геоцентрический знак Луны

            var lines = new List<string>();
            // This date uses the current thread culture, while the exports pass _ru explicitly.
            lines.Add($"Дата: {new DateTime(_year, _month, day):dddd, dd MMMM yyyy}");
            lines.Add("");
            lines.Add("Знак Солнца (видимый, гео): " + dayInfo.Value.SunSign);
            lines.Add("Знак Земли (сезонный): " + earthInSign);
            lines.Add("Знак Луны (гео): " + moonSignStr);
            lines.Add("Фаза Луны: " + moonInfo.PhaseName);
            // The eclipse note appears only when EclipseBoost exceeds 1.2.
            if (dayInfo.Value.EclipseBoost > 1.2) lines.Add("Примечание: влияние затмений может усиливаться.");
            info.Text = string.Join("\n", lines);
        }

        /// <summary>
        /// Moves the view to a date: sets the anchor, switches the displayed month and selects the
        /// date's day. Model and chart are rebuilt only when year or month changed; otherwise the
        /// chart learns the new selection solely through the direct SelectedDay assignment below.
        /// </summary>
        public void SetAnchorDate(DateOnly d)
        {
            int prevY = _year, prevM = _month;
            _anchorDate = d;
            _year = d.Year; _month = d.Month;
            bool monthChanged = (prevY != _year) || (prevM != _month);
            _selectedDay = d.Day;
            UpdateMonthLabel();
            if (monthChanged) { RebuildModel(); RenderChart(); }
            var chart = this.FindControl<SimpleChart>("Chart");
            if (chart != null) chart.SelectedDay = _selectedDay;
            UpdateDayInfo(_selectedDay); DrawScheme();
        }
        /// <summary>
        /// Full refresh in dependency order: label, model, chart, day text, scheme. The combo is
        /// synced last; its SelectionChanged re-enters OnModelComboChanged, which finds the setting
        /// unchanged and stops.
        /// </summary>
        public void RefreshModelAfterSettings()
        {
            UpdateMonthLabel();
            RebuildModel();
            RenderChart();
            UpdateDayInfo(_selectedDay);
            DrawScheme();
            if (_modelCombo != null)
                _modelCombo.SelectedIndex = (int)AppSettings.BiosphereCalculationModel == 0 ? 0 : 1;
        }

        /// <summary>
        /// Plain-text export for the displayed month. Heading and summary use today's day number
        /// clamped to the month, not the selected day; today the 31st with February 2025 shown
        /// gives 28 February 2025.
        /// </summary>
        public string BuildExportText()
        {
            var sb = new StringBuilder();
            var today = new DateTime(_year, _month, Math.Min(DateTime.Now.Day, DateTime.DaysInMonth(_year, _month)));
            string modelLabel = (int)AppSettings.BiosphereCalculationModel == 0 ? "Гелиоцентрическая" : "Геоцентрическая";
            sb.AppendLine($"Заголовок: Состояние биосферы Земли ({modelLabel}) — {today.ToString("dddd, dd MMMM yyyy", _ru)}");
            sb.AppendLine();
            sb.AppendLine($"Модель расчёта: {modelLabel}");
            sb.AppendLine();
            sb.AppendLine("События:");
            try
            {
                // Every month has at least 28 days, so Math.Min always yields 15 and phases are
                // searched from noon on the 15th.
                var anchorDate = new DateTime(_year, _month, Math.Min(15, DateTime.DaysInMonth(_year, _month)), 12, 0, 0, DateTimeKind.Local);
                var phases = Moon.GetUpcomingPhasesUtc(anchorDate.ToUniversalTime());
                foreach (var ph in phases)
                {
                    var dtLocal = ph.WhenUtc.ToLocalTime();
                    // Only phases whose local time has the displayed month number are listed; the
                    // year is not compared. An exception from the lookup is swallowed below,
                    // leaving just the heading.
                    if (dtLocal.Month != _month) continue;
                    sb.AppendLine("• " + ph.Name + ": " + dtLocal.ToString("dd.MM HH:mm"));
                }
            }
            catch { }
            sb.AppendLine();
            sb.AppendLine("Сводка:");
            int rawDay = DateTime.Now.Day, daysInMonth = DateTime.DaysInMonth(_year, _month);
            int day = Math.Min(rawDay, daysInMonth);
            // Same summary content as UpdateDayInfo, with a fallback line when ExplainDay returns
            // null.
            var dayInfo = Services.ModelEngine.ExplainDay(_year, _month, day);
            if (dayInfo != null)
            {
                string sunSign = dayInfo.Value.SunSign;
                string earthZodiac = sunSign;
                var lunarZodiacResult = Moon.GetLunarZodiac(new DateTime(_year, _month, day), useExactTime: false);
                string moonZodiac = lunarZodiacResult.NameRu; // геоцентрический знак Луны
                var moonInfo = Moon.GetInfo(new DateTime(_year, _month, day));
                string phaseName = moonInfo.PhaseName;

                sb.AppendLine($"• Знак Солнца (видимый, гео): {dayInfo.Value.SunSign}");
                sb.AppendLine($"• Знак Земли (сезонный): {earthZodiac}");
                sb.AppendLine($"• Знак Луны (гео): {moonZodiac}");
                sb.AppendLine($"• Фаза Луны: {phaseName}");
                if (dayInfo.Value.EclipseBoost > 1.2) sb.AppendLine("• Примечание: влияние затмений может усиливаться.");
            }
            else
            {
                sb.AppendLine("• Недостаточно данных эфемерид для расчёта сводки.");
            }
            return sb.ToString();
        }

        /// <summary>
        /// HTML variant of BuildExportText with the same day choice, phase window and summary
        /// lines, plus one hint line.
        /// </summary>
        public string BuildExportHtml()
        {
            // WebUtility.HtmlEncode writes characters such as <, > and & in names and dates as
            // entities.
            string esc(string s) => WebUtility.HtmlEncode(s);
            var sb = new StringBuilder();
            var today = new DateTime(_year, _month, Math.Min(DateTime.Now.Day, DateTime.DaysInMonth(_year, _month)));
            sb.AppendLine("<html><head><meta charset=\"utf-8\"><title>Состояние биосферы Земли</title>" +
                          "<style>body{font-family:sans-serif;line-height:1.4} h2{margin:10px 0} ul{margin:4px 0 10px 16px}</style></head><body>");
            string modelLabel = (int)AppSettings.BiosphereCalculationModel == 0 ? "Гелиоцентрическая" : "Геоцентрическая";
            sb.AppendLine($"<h2>Состояние биосферы Земли ({esc(modelLabel)}) — {esc(today.ToString("dddd, dd MMMM yyyy", _ru))}</h2>");
            sb.AppendLine("<h3>События</h3><ul>");
            try
            {
                // Same phase window as the text export; if it throws, the list stays empty but
                // closed, since the closing ul is written after the catch.
                var anchorDate = new DateTime(_year, _month, Math.Min(15, DateTime.DaysInMonth(_year, _month)), 12, 0, 0, DateTimeKind.Local);
                var phases = Moon.GetUpcomingPhasesUtc(anchorDate.ToUniversalTime());
                foreach (var ph in phases)
                {
                    var dtLocal = ph.WhenUtc.ToLocalTime();
                    if (dtLocal.Month != _month) continue;
                    sb.AppendLine($"<li>{esc(ph.Name)}: {esc(dtLocal.ToString("dd.MM HH:mm"))}</li>");
                }
            }
            catch { }
            sb.AppendLine("</ul>");
            sb.AppendLine("<h3>Сводка</h3><ul>");
            int rawDay = DateTime.Now.Day, daysInMonth = DateTime.DaysInMonth(_year, _month);
            int day = Math.Min(rawDay, daysInMonth);
            var dayInfo = Services.ModelEngine.ExplainDay(_year, _month, day);
            if (dayInfo != null)
            {
                string sunSign = dayInfo.Value.SunSign;
                string earthZodiac = sunSign;
                var lunarZodiacResult = Moon.GetLunarZodiac(new DateTime(_year, _month, day), useExactTime: false);
                string moonZodiac = lunarZodiacResult.NameRu;
                var moonInfo = Moon.GetInfo(new DateTime(_year, _month, day));
                string phaseName = moonInfo.PhaseName;

                sb.AppendLine($"<li>Знак Солнца (видимый, гео): {esc(dayInfo.Value.SunSign)}</li>");
                sb.AppendLine($"<li>Знак Земли (сезонный): {esc(earthZodiac)}</li>");
                sb.AppendLine($"<li>Знак Луны (гео): {esc(moonZodiac)}</li>");
                sb.AppendLine($"<li>Фаза Луны: {esc(phaseName)}</li>");
                if (dayInfo.Value.EclipseBoost > 1.2) sb.AppendLine("<li>Примечание: влияние затмений может усиливаться.</li>");
                sb.AppendLine("<li>Подсказка: видимый знак Солнца всегда противоположен знаку Земли в тот же день.</li>");
            }
            else
            {
                sb.AppendLine("<li>Недостаточно данных эфемерид для расчёта сводки.</li>");
            }
            sb.AppendLine("</ul>");
            sb.AppendLine("</body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// async void because it is an event handler; the window is modal over the owning Window
        /// when the control sits in one, otherwise it opens modeless.
        /// </summary>
        private async void OnMoreInfoClick(object sender, RoutedEventArgs e)
        {
            const string infoText = "Наша планета и Космос представляют единую систему, в которой жизнь, живая материя связана в единое целое процессов, протекающих на Земле, с процессами космического происхождения.\n\nНаибольшую связь биосфера Земли с Космосом имеет через потоки излучений.\nСовременная наука не отрицает тот факт, что все излучения кроме волновой составляющей имеют и корпускулярную, то есть материальную составляющую. В соответствии с этим все излучения можно рассматривать и как потоки материи или потоки разных материй. Более того, наукой признаётся факт наличия «тёмной материи» (dark matter), потоками которой наполнена вся Вселенная.\n\nВся Вселенная наполнена потоками излучений и материи, а в силу неоднородности пространства эти потоки также имеют отличия как по количеству материи, так и по своим свойствам и качествам.\n\nПотоки космических излучений с огромной скоростью проносятся через всю Вселенную и проникают через любые физические тела. Следовательно, не только активность Солнца, но и активность других звезд и созвездий, испускающих эти потоки, также влияет на процессы земной жизни.\n\nВселенная существует потому, что вся она в целом находится в динамическом равновесии, в то время как её различные участки неоднородны.\n\nОдним из таких участков неоднородности является и Солнечная система, в которой уровень потоков, в силу опять же неоднородности пространства, постоянно меняет свои количественные и качественные показатели.\n\nСоответственно в пределах Солнечной системы протекают материально-энергетические потоки, во время которых вся земная органическая жизнь, начиная от микробов, и заканчивая человеком, отзывается на эти колебания изменениями своих физиологических свойств.\n\nЭто не мистический, а естественный процесс: изменение потоков сопровождаются соответствующими колебаниями уровня космической и солнечной радиации, электромагнитной активности, что в свою очередь вызывает изменение магнитосферы Земли, изменение  температуры окружающей среды, степени влажности воздуха, атмосферного давления и прочих физических параметров, непосредственно влияющих на живой организм. Следовательно, все эти колебания становятся причинами соответствующих колебаний в состояниях живого организма и отражаются на его общем самоощущении и поведении.\n\nОколоземное пространство и весь Космос обладают определенной статистикой колебаний своих энергетических состояний, которая показывает, что данные колебания не хаотичны, а происходят с определенной периодичностью.\n\nСоответственно, с той же периодичностью должны происходить и соответствующие колебания в состояниях земных организмов.\n\nТак, например, периодически все явления земной природы приходят в возбуждение (магнитные и электрические бури, землетрясения, смерчи, наводнения, пожары лесов и т.п.). Это также вызывает повышенную активность микробов и вирусов, из-за чего возникают болезни сельскохозяйственных растений, животных и человека, обостряются хронические заболевания, а во всех странах повышается смертность. Всё это отражается на нервной системе человека, в результате чего меняется социальное поведение людей, начинают происходить политические, экономические, социальные и другого рода изменения в обществе.";
			            var win = new BiosphereInfoWindow();
            win.SetContent(infoText);
            if (TopLevel.GetTopLevel(this) is Window parent) await win.ShowDialog(parent); else win.Show();
        }

    
        /// <summary>
        /// Draws the month plot onto a Canvas never added to the visual tree, lays it out at the
        /// requested size so shapes have positions before Render, and saves a PNG with a GUID-based
        /// name in the temp folder. Returns the path, or null on any exception; nothing here
        /// deletes the file.
        /// </summary>
        public string SavePlotPngTempOffscreen(int width, int height)
        {
            try
            {
                var target = new Canvas();
                DrawBiospherePlot(target, width, height, forExport: true);
                var sz = new Avalonia.Size(width, height);
                target.Measure(sz);
                target.Arrange(new Avalonia.Rect(sz));
                target.InvalidateVisual();
                using var rtb = new RenderTargetBitmap(new PixelSize(width, height));
                // Subpixel text smears on the bitmap's transparent background, so labels are drawn greyscale.
                RenderOptions.SetTextRenderingMode(target, TextRenderingMode.Antialias);
                rtb.Render(target);
                var tmpPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"biosphere_{Guid.NewGuid():N}.png");
                // The stream closes as the return leaves the using block, so the file is fully
                // written when the caller receives the path.
                using (var fs = File.OpenWrite(tmpPath))
                {
                    rtb.Save(fs);
                    return tmpPath;
                }
            }
            catch { return null; }
        }


        /// <summary>
        /// Draws axes, grid, day ticks, the model polyline and the selected-day marker as plain
        /// shapes. Width and height are raised to at least 360 and 200, and the plot area inside
        /// the margins to at least 240 by 120.
        /// </summary>
        private void DrawBiospherePlot(Canvas target, int width, int height, bool forExport)
        {
            target.Children.Clear();
            int days = DateTime.DaysInMonth(_year, _month);

            // ensure model is present for export
            if (_model == null || _model.Count == 0)
            {
                RebuildModel();
            }

            double w = Math.Max(width, 360);
            double h = Math.Max(200, height);
            double left = 56, right = 16, top = 8, bottom = 44;
            double plotW = Math.Max(w - left - right, 240);
            double plotH = Math.Max(h - top - bottom, 120);

            var axisBrush = new SolidColorBrush(Avalonia.Media.Color.Parse(forExport ? "#55000000" : "#33000000"), 1);
            var gridBrush = new SolidColorBrush(Avalonia.Media.Color.Parse(forExport ? "#22000000" : "#11000000"), 1);
            var lineBrush = ChartStyle.SecondaryM3Brush;

            double minY = -4.0, maxY = 4.0;
            // Day 1 sits on the left axis and the last day at the right edge; plotW 480 and 31
            // days give dayW 16, so day 6 lands at x = 56 + 80 = 136. Math.Max keeps the divisor
            // at least 1.
            double dayW = plotW / Math.Max(1, (days - 1));

            // Maps a value in -4..4 to y with +4 at the top; with top 8 and plotH 200, v = 0 gives
            // 8 + 200 - 4 * 25 = 108.
            double Yv(double v) => top + plotH - (v - minY) * (plotH / (maxY - minY));

            void Line(double x1, double y1, double x2, double y2, IBrush brush, double thickness = 1)
            {
                var l = new Avalonia.Controls.Shapes.Line { StartPoint = new Point(x1, y1), EndPoint = new Point(x2, y2), Stroke = brush, StrokeThickness = thickness };
                target.Children.Add(l);
            }

            Line(left, top + plotH, left + plotW, top + plotH, axisBrush, forExport ? 1.5 : 1);
            Line(left, top, left, top + plotH, axisBrush, forExport ? 1.5 : 1);

            // Lines every 0.2 from -4 to 4; the tolerance lets the accumulated value still reach
            // 4. Zero gets a 2-pixel black line, other whole values a darker grey line and a
            // label, fractional steps the lightest line.
            for (double t = minY; t <= maxY + 1e-9; t += 0.2)
            {
                double y = Yv(t);
                bool isZero = Math.Abs(t) < 1e-9;
                bool isInt = Math.Abs(t - Math.Round(t)) < 1e-9;
                var br = new SolidColorBrush(Avalonia.Media.Color.Parse(isZero ? (forExport ? "#000000" : "#000000") : (isInt ? "#E5E7EB" : "#F3F4F6")), 1);
                Line(left, y, left + plotW, y, br, isZero ? 2 : 1);
                if (isInt && !isZero)
                {
                    // Positive values get a plus sign: 3 prints "+3" and -2 prints "-2".
                    var lbl = new TextBlock { Text = t.ToString("+0;-0;0"), Foreground = Brushes.Gray, FontSize = forExport ? 12 : 11 };
                    Canvas.SetLeft(lbl, 6); Canvas.SetTop(lbl, y - 8);
                    target.Children.Add(lbl);
                }
            }

            
            // Ticks, labels and vertical grid lines fall on days 1, 6, 11, 16, 21, 26 and, in
            // 31-day months, 31.
            for (int d = 1; d <= days; d += 5)
            {
                double x = left + (d - 1) * dayW;
                Line(x, top + plotH, x, top + plotH + 4, axisBrush, 1);
                var lbl = new TextBlock { Text = new System.DateTime(_year, _month, d).ToString("dd.MM", _ru), Foreground = Brushes.Gray, FontSize = forExport ? 12 : 11 };
                Canvas.SetLeft(lbl, x - 18); Canvas.SetTop(lbl, top + plotH + 6);
                target.Children.Add(lbl);
                Line(x, top, x, top + plotH, gridBrush, 1);
            }

            var poly = new Avalonia.Controls.Shapes.Polyline { Stroke = lineBrush, StrokeThickness = ChartStyle.LineThickness + (forExport ? 0.5 : 0) };
            poly.Points = new AvaloniaList<Point>();
            for (int d = 1; d <= days; d++)
            {
                // Each day is looked up by a linear search of _model, so a missing day plots at 0
                // and duplicates use the first entry.
                double v = _model?.FirstOrDefault(x => x.Day == d)?.Value ?? 0.0;
                double x = left + (d - 1) * dayW;
                double y = Yv(v);
                poly.Points.Add(new Point(x, y));
            }
            target.Children.Add(poly);

            
            // The selected day uses the same fallback as the on-screen views, clamped to the
            // month, and is marked by a translucent red line and a red dot at its model value.
            int todayDay = DateTime.Now.Day;
            int daysInThisMonth = DateTime.DaysInMonth(_year, _month);
            int clampedToday = Math.Min(Math.Max(todayDay, 1), daysInThisMonth);
            int anchorDay = (_anchorDate.Year == _year && _anchorDate.Month == _month) ? _anchorDate.Day : clampedToday;
            int sel = (_selectedDay ?? anchorDay);
            sel = Math.Clamp(sel, 1, days);
            double selX = left + (sel - 1) * dayW;
            Line(selX, top, selX, top + plotH, new SolidColorBrush(Avalonia.Media.Color.Parse(forExport ? "#55FF0000" : "#33FF0000"), 1), forExport ? 1.5 : 1);

            double selVal = _model?.FirstOrDefault(p => p.Day == sel)?.Value ?? 0.0;
            double selY = Yv(selVal);
            var dot = new Ellipse { Width = forExport ? 10 : 8, Height = forExport ? 10 : 8, Fill = Brushes.Red, Stroke = Brushes.White, StrokeThickness = 1.5 };
            Canvas.SetLeft(dot, selX - dot.Width / 2); Canvas.SetTop(dot, selY - dot.Height / 2);
            target.Children.Add(dot);
        }

        
        /// <summary>
        /// Scheme counterpart of SavePlotPngTempOffscreen: resolves the day as DrawScheme does,
        /// draws the export variant of the wheel on a detached Canvas, lays it out at the requested
        /// size, renders it and writes a GUID-named PNG to the temp folder, returning null on any
        /// exception.
        /// </summary>
        public string SaveSchemePngTempOffscreen(int width, int height)
        {
            try
            {
                int days = DateTime.DaysInMonth(_year, _month);
                int todayDay = DateTime.Now.Day;
                int daysInThisMonth = DateTime.DaysInMonth(_year, _month);
                int clampedToday = Math.Min(Math.Max(todayDay, 1), daysInThisMonth);
                int anchorDay = (_anchorDate.Year == _year && _anchorDate.Month == _month) ? _anchorDate.Day : clampedToday;
                int selDay = _selectedDay.HasValue ? Math.Clamp(_selectedDay.Value, 1, days) : Math.Clamp(anchorDay, 1, days);

                var target = new Canvas();
                var sz = new Avalonia.Size(width, height);
                DrawSchemeCore(target, selDay, forExport: true);
                target.Measure(sz);
                target.Arrange(new Avalonia.Rect(sz));
                target.InvalidateVisual();
                using var rtb = new RenderTargetBitmap(new PixelSize(width, height));
                // Subpixel text smears on the bitmap's transparent background, so labels are drawn greyscale.
                RenderOptions.SetTextRenderingMode(target, TextRenderingMode.Antialias);
                rtb.Render(target);
                var tmpPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"biosphere_scheme_{System.Guid.NewGuid():N}.png");
                using (var fs = File.OpenWrite(tmpPath))
                {
                    rtb.Save(fs);
                    return tmpPath;
                }
            }
            catch { return null; }
        }
    }
}
