/*
 * Displays the moon's state for one anchor date and exports it. RefreshAll fills the bound text
 * properties and string collections through the Moon helper, then resets DataContext so that
 * bindings re-read them. DrawMoonPlot rebuilds a canvas plot of illumination over one lunar cycle
 * before and after the anchor, with new- and full-moon bands, eclipse markers, an anchor line and
 * a dot. The same drawing routine serves the live PlotHost and offscreen PNG export, with thicker
 * strokes and stronger colours for export. Attaching to the visual tree starts size tracking and
 * the glyph pulse timer, and detaching stops both.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia;
using System;
using System.Collections.ObjectModel;
using Avalonia.Interactivity;
using Avalonia.Threading;
using BioRhythmApp.Helpers;

namespace BioRhythmApp.Views
{
    public partial class LunarPanel : UserControl
    {
        public DateTime PersonBirthDate { get; set; }

        /// <summary>
        /// Stores the person and builds a caption from AnchorDate and the name. RefreshAll later
        /// replaces CurrentCaption with its date-only caption, so this caption lasts only until the
        /// next refresh.
        /// </summary>
        public void SetPerson(string name, DateTime birthDate)
        {
            PersonName = name;
            PersonBirthDate = birthDate;
            CurrentCaption = $"{AnchorDate:dddd, dd MMMM yyyy} — {PersonName}";
            // The properties are plain auto-properties with no change notification, so clearing
            // and restoring DataContext is what makes the bindings read the new values.
            var ctx = DataContext;
            DataContext = null;
            DataContext = ctx;
        }

        public string PersonName { get; set; } = string.Empty;

        /// <summary>
        /// The text properties below are filled by RefreshAll and are read back by the export
        /// methods, so exports reflect the last refresh.
        /// </summary>
        public string CurrentCaption { get; set; } = "";  // заголовок графика
        public string PhaseTitle { get; set; } = "";
        public string PhaseLine { get; set; } = "";
        public string IllumLine { get; set; } = "";
        public string AgeLine { get; set; } = "";
        public string EventsHeader { get; set; } = "События";


        /// <summary>
        /// Observable collections, so bound lists follow the Clear and Add calls in RefreshAll
        /// without a DataContext reset.
        /// </summary>
        public ObservableCollection<string> UpcomingLines { get; } = new();

        public ObservableCollection<string> Tips { get; } = new();
        public ObservableCollection<string> Events { get; } = new();
        public ObservableCollection<string> Influence { get; } = new();
        private DateTime _anchorDate = DateTime.Today;
        public DateTime AnchorDate
        {
            get => _anchorDate;
            set
            {
                // Only the calendar date is kept, so any time of day on the same date counts as no
                // change and returns early without refreshing.
                var newVal = value.Date;
                if (newVal == _anchorDate) return;
                _anchorDate = newVal;

                // обновляем «Фаза/Освещённость/Возраст» и список для выбранной даты
                RefreshAll();   // ← ВАЖНО: пересчитать инфо по _anchorDate

                // перерисовать график/глиф
                Redraw();
                UpdateMoonGlyph();


            }
        }
        /// <summary>
        /// PlotHost canvas and MoonIcon glyph found by name in the XAML, and the two subscriptions
        /// that exist only while the control is in the visual tree.
        /// </summary>
        private Canvas? _plotHost;
        private MoonGlyph? _moonGlyph;
        private IDisposable? _pulseTimer;
        private IDisposable? _boundsSub;

        public LunarPanel()
        {
            InitializeComponent();
            _plotHost = this.FindControl<Canvas>("PlotHost");
            _moonGlyph = this.FindControl<MoonGlyph>("MoonIcon");
            DataContext = this;

            // наблюдаем появление/изменение размеров и рисуем graph
            AttachedToVisualTree += (_, __) =>
            {   
                // The size subscription is made on every attach, since detaching disposes it.
                if (_plotHost is not null)
                {
                    // Each change in the canvas size posts a Redraw, so the plot is rebuilt for
                    // the new bounds on a later dispatcher turn rather than inside the
                    // notification.
                    _boundsSub = _plotHost.GetObservable(Visual.BoundsProperty)
                                          .Subscribe(_ =>
                                          {
                                              // пересчитать и перерисовать
                                              Dispatcher.UIThread.Post(Redraw);
                                          });
                }
                // The first refresh and draw happen here, when the control is attached, and not in
                // the constructor.
                RefreshAll();   // ← показать текущую дату/фазу
                Redraw();
                StartPulseTimer();
            };

            DetachedFromVisualTree += (_, __) =>
            {
                // Releasing the size subscription and the timer on detach stops redraws and glyph
                // ticks for a control that is no longer shown.
                _boundsSub?.Dispose(); _boundsSub = null;
                StopPulseTimer();
            };
        }


        /// <summary>
        /// The setter returns early when the date is unchanged, so the explicit RefreshAll and
        /// Redraw here still refresh today's details, which depend on the current UTC moment.
        /// </summary>
        public void SetDate(DateTime d)
        {
            AnchorDate = d;  
            RefreshAll();    
            Redraw();        

        }

        /// <summary>
        /// Recomputes every displayed line and list. Details and tips use the current UTC moment
        /// when the anchor is today and the anchor date otherwise. Upcoming phases always start
        /// from now. Events and influence use the anchor date.
        /// </summary>
        private void RefreshAll()
        {
            bool isToday = AnchorDate.Date == DateTime.Today;

            // источник для деталей — сегодня берём UTC-момент
            var info = isToday
                ? BioRhythmApp.Helpers.Moon.GetInfo(DateTime.UtcNow, true) // ← текущий момент
                : BioRhythmApp.Helpers.Moon.GetInfo(AnchorDate);

            // Детали — по info
            PhaseTitle = info.PhaseName;
            PhaseLine = "Фаза: " + info.PhaseName;
            IllumLine = "Освещённость: " + Moon.FormatIlluminationPercent(info);
            AgeLine = "Возраст Луны: " + Moon.FormatAgeDHm(info.AgeDays);


            // Заголовок — всегда по выбранной дате
            var culture = new System.Globalization.CultureInfo("ru-RU");
            var dateStr = AnchorDate.ToString("dd MMMM yyyy", culture);
            CurrentCaption = "Состояние Луны на " + dateStr;

            // Ближайшие фазы — от «сейчас»
            UpcomingLines.Clear();
            // Each entry is a phase name with its UTC moment, shown as day.month.year
            // hours:minutes and then the name.
            foreach (var (name, whenUtc) in BioRhythmApp.Helpers.Moon.GetUpcomingPhasesUtc(DateTime.UtcNow))
                UpcomingLines.Add($"{whenUtc:dd.MM.yyyy HH:mm} — {name}");

            // Рекомендации — от текущей информации
            Tips.Clear();
            foreach (var tip in BioRhythmApp.Helpers.Moon.BuildTips(info))
                Tips.Add(tip);

            // Оповещения/Влияние — по выбранной дате
            Events.Clear();
            foreach (var e in BioRhythmApp.Helpers.Moon.BuildEvents(AnchorDate))
                Events.Add(e);

            Influence.Clear();
            foreach (var inf in BioRhythmApp.Helpers.Moon.BuildInfluence(AnchorDate))
                Influence.Add(inf);

            // Only today's header shows the UTC time of this refresh, because only today's data is
            // tied to the current moment.
            EventsHeader = isToday
                ? $"События (UTC {DateTime.UtcNow:HH:mm})"
                : "События";

            var ctx = DataContext; DataContext = null; DataContext = ctx;

            // The glyph takes its angle from the anchor date directly, even when the text details
            // came from the current moment.
            UpdateMoonGlyph();
        }


        private void Redraw()
        {
            // Canvas children may only be changed on the UI thread, so a call from another thread
            // re-posts itself there.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(Redraw);
                return;
            }
            if (_plotHost is null) return;

            // Sizes smaller than 360 by 180 are raised to that minimum, so a control that has not
            // been measured yet, with zero bounds, still gets a full plot.
            int w = (int)Math.Max(_plotHost.Bounds.Width, 360);
            int h = (int)Math.Max(_plotHost.Bounds.Height, 180);

            DrawMoonPlot(_plotHost, w, h, includeTooltips: true);
        }

        private void DrawMoonPlot(Canvas target, int width, int height, bool includeTooltips)
        {
            // Each call clears the target and rebuilds every shape, so repeated redraws do not
            // stack up.
            target.Children.Clear();

            double W = Math.Max(width, 360);
            double H = Math.Max(height, 180);

            // Fixed margins reserve room for level labels on the left and date labels below. For
            // example, with a 600 by 300 area the plot is 530 wide and 252 high.
            double left = 56, right = 14, top = 6, bottom = 42;
            double plotW = Math.Max(W - left - right, 240);
            double plotH = Math.Max(H - top - bottom, 110);

            // --- локальные хелперы (лямбды) без re-entrancy ---
            bool forExport = !includeTooltips; // → PNG для RTF/PDF/HTML — делаем толще
            // AddPhaseRect reads these two through its closure, and they are assigned only when
            // the date scale is computed, so phase bands must be drawn after that point.
            DateTime startDate = default;
            double kx = 0;

            // Turns a rough day spacing into a round tick step. The caller never passes less than
            // 5, so the first branch covers only 5 and 6, and anything above 21 becomes 28.
            int ChooseNiceStep(int days)
            {
                if (days <= 6) return 5;
                if (days <= 9) return 7;
                if (days <= 12) return 10;
                if (days <= 16) return 14;
                if (days <= 21) return 20;
                return 28;
            }

            // Export drawing uses 1.25 strokes instead of 1.0 so that lines stay visible in the
            // PNG.
            void AddLine(double x1, double y1, double x2, double y2, IBrush brush)
            {
                var line = new Avalonia.Controls.Shapes.Line
                {
                    StartPoint = new Avalonia.Point(x1, y1),
                    EndPoint = new Avalonia.Point(x2, y2),
                    Stroke = brush,
                    StrokeThickness = forExport ? 1.25 : 1.0
                };
                target.Children.Add(line);
            }


            void AddLabel(string text, double x, double y)
            {
                var lbl = new TextBlock
                {
                    Text = text,
                    Foreground = Brushes.Gray,
                    FontSize = forExport ? 12 : 11
                };
                Canvas.SetLeft(lbl, x); Canvas.SetTop(lbl, y);
                target.Children.Add(lbl);

            }

            // ---- Подсветка лунной фазы (±1 сутки) ----
            void AddPhaseRect(DateTime center, IBrush fill)
            {
                double win = 1.0; // ровно 1 сутки
                double x1 = left + (center.AddDays(-win) - startDate).TotalDays * kx;
                double x2 = left + (center.AddDays(+win) - startDate).TotalDays * kx;

                // clip к видимой области по X
                double rx = Math.Max(left, Math.Min(left + plotW, Math.Min(x1, x2)));
                double rw = Math.Max(left, Math.Min(left + plotW, Math.Max(x1, x2))) - rx;
                if (rw <= 0) return;

                var rect = new Avalonia.Controls.Shapes.Rectangle
                {
                    Fill = fill,
                    Width = rw,
                    Height = plotH
                };
                Canvas.SetLeft(rect, rx);
                Canvas.SetTop(rect, top);
                target.Children.Add(rect);
            }

            // ---------- Сетка/оси ----------
            var axisBrush = new SolidColorBrush(Color.Parse(forExport ? "#55FFFFFF" : "#33FFFFFF"), 1);
            var gridBrush = new SolidColorBrush(Color.Parse(forExport ? "#22FFFFFF" : "#11FFFFFF"), 1);

            // Levels +1 and -1 sit at 48% of the plot height above and below the middle. With a
            // plot height of 252, midY is 132 and halfY is about 121.
            double midY = top + plotH * 0.5;
            double halfY = plotH * 0.48;

            // возраст Луны на якоре → для лёгкой лунной подсветки по дням
            // phase0 is the moon's age at the anchor in days, the same unit as synodic and tt.
            double phase0 = BioRhythmApp.Helpers.Moon.GetAgeDays(AnchorDate);
            const double LunarCycle = Moon.SynodicDays;
            // One curve sample per horizontal unit of the full width, and never fewer than 100.
            int N = (int)Math.Max(100, W);

            // яркостная «огибающая» по ступенькам: -1, 0, +1
            double rng = 2.0 * LunarCycle; // окно ±2 лунных цикла вокруг якоря

            AddLine(left, top + plotH, left + plotW, top + plotH, axisBrush);
            AddLine(left, top, left, top + plotH, axisBrush);

            // горизонтальные сетки уровней: 1, 0, -1
            double y1 = midY - 1 * halfY; // уровень 1
            double y0 = midY - 0 * halfY; // уровень 0
            double ym1 = midY - -1 * halfY; // уровень -1
            AddLine(left, y1, left + plotW, y1, gridBrush);
            AddLine(left, ym1, left + plotW, ym1, gridBrush);
            AddLine(left, y0, left + plotW, y0, gridBrush);

            // подписи уровней
            AddLabel("1", 6, y1 - 8);
            AddLabel("0", 6, ym1 - 2);

            // ---------- Шкала дат шагом 5–7 дней ----------
            var culture = new System.Globalization.CultureInfo("ru-RU");
            // The axis covers one cycle before and after the anchor, and kx converts days into x
            // units across the plot width.
            startDate = AnchorDate.AddDays(-LunarCycle);
            var endDate = AnchorDate.AddDays(+LunarCycle);
            int totalDays = (int)Math.Round((endDate - startDate).TotalDays);
            kx = plotW / Math.Max(1, totalDays);

            // About one tick per 120 units of width, clamped to 5 to 9 ticks. For example, with a
            // plot width of 530 and a span of 59 days, targetTicks is 5, rough is 11 and the step
            // is 10.
            int targetTicks = (int)Math.Clamp(plotW / 120.0, 5, 9);
            int rough = Math.Max(5, totalDays / Math.Max(1, targetTicks));
            int step = ChooseNiceStep(rough);

            // Each tick draws a short mark below the axis, a day.month label centred by the
            // 18-unit offset, and a faint vertical grid line.
            for (var d = startDate.Date; d <= endDate.Date; d = d.AddDays(step))
            {
                double x = left + (d - startDate).TotalDays * kx;

                AddLine(x, top + plotH, x, top + plotH + 4, axisBrush);

                var lbl = new TextBlock
                {
                    Text = d.ToString("dd.MM", culture),
                    Foreground = Brushes.Gray,
                    FontSize = forExport ? 12 : 11
                };
                Canvas.SetLeft(lbl, x - 18);
                Canvas.SetTop(lbl, top + plotH + 6);
                target.Children.Add(lbl);

                AddLine(x, top, x, top + plotH, gridBrush);
            }

            // ---------- Полупрозрачные полосы вокруг НОВОЛУНИЙ (лёгкий акцент) ----------
            var fillNew = new SolidColorBrush(Color.Parse(forExport ? "#22FF9800" : "#11FF9800"), 1);
            var fillFull = new SolidColorBrush(Color.Parse(forExport ? "#223FA9FF" : "#113FA9FF"), 1);
            // консистентная сетка луны: сидим на якоре
            double ageAnchor = Moon.GetInfo(AnchorDate).AgeDays;
            const double synodic = Moon.SynodicDays;

            DateTime phaseSeed = AnchorDate.AddDays(-ageAnchor);
            while (phaseSeed > startDate) phaseSeed = phaseSeed.AddDays(-synodic);
            // One new-moon band per cycle, plus a full-moon band half a cycle later. The loop runs
            // one cycle past the end, and AddPhaseRect skips bands outside the plot.
            for (DateTime d = phaseSeed; d <= endDate.AddDays(synodic); d = d.AddDays(synodic))
            {
                AddPhaseRect(d, fillNew);
                AddPhaseRect(d.AddDays(synodic * 0.5), fillFull);
            }

            // ---------- Затмения (розовые/серые маркеры у якоря) ----------  
            var evAnchor = (AnchorDate.Date == DateTime.Today)
    ? DateTime.UtcNow                       // сегодня — «сейчас»
    : AnchorDate.Date.AddHours(12).ToUniversalTime();  // прошлое/будущее — середина дня
            var ecls = BioRhythmApp.Helpers.Moon.GetEclipsesNear(evAnchor);

            foreach (var e in ecls)
            {

                // Solar and total eclipses are told apart by matching the Russian text of Type and
                // Subtype. Solar eclipses get pink and lunar ones grey, with a stronger alpha for
                // total eclipses and for export.
                bool isSolar = e.Type.StartsWith("Солнеч", System.StringComparison.OrdinalIgnoreCase);
                bool isTotal = e.Subtype.Contains("полное", System.StringComparison.OrdinalIgnoreCase);

                var fill = new SolidColorBrush(Color.Parse(
                    isSolar
                        ? (isTotal ? (forExport ? "#66FF66CC" : "#55FF66CC") : (forExport ? "#44FF66CC" : "#33FF66CC")) // розовый
                        : (isTotal ? (forExport ? "#66555555" : "#55444444") : (forExport ? "#44555555" : "#33444444"))  // серый
                ));

                // ширина маркера — ±12 часов
                double ex1 = left + (e.WhenUtc.AddHours(-12) - startDate).TotalDays * kx;
                double ex2 = left + (e.WhenUtc.AddHours(12) - startDate).TotalDays * kx;

                // clip к видимой области по X
                double ex = Math.Max(left, Math.Min(left + plotW, Math.Min(ex1, ex2)));
                double ew = Math.Max(left, Math.Min(left + plotW, Math.Max(ex1, ex2))) - ex;
                if (ew <= 0) continue;

                var rect = new Avalonia.Controls.Shapes.Rectangle
                {
                    Fill = fill,
                    Width = ew,
                    Height = plotH
                };

                // Tooltips and the hand cursor are added only for the interactive plot, because a
                // PNG cannot show them.
                if (includeTooltips)
                {
                    var tooltip = new ToolTip
                    {
                        Content = $"{e.Type} ({e.Subtype}) — {e.WhenUtc:dd.MM.yyyy HH:mm} UTC"
                    };
                    ToolTip.SetTip(rect, tooltip);
                    rect.Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand);
                }

                Canvas.SetLeft(rect, ex);
                Canvas.SetTop(rect, top);
                target.Children.Add(rect);
            }



            // ---------- Кривая (у каждого пикселя своё t) ----------
            var curve = new Avalonia.Controls.Shapes.Polyline
            {
                // фиолетовая серия как в остальных графиках
                Stroke = ChartStyle.SecondaryM2Brush,
                StrokeThickness = forExport ? ChartStyle.LineThickness : ChartStyle.LineThickness - 0.5,
                Points = new Avalonia.Collections.AvaloniaList<Avalonia.Point>()
            };

            for (int px = 0; px < N; px++)
            {
                double tt = (px / (double)(N - 1) - 0.5) * rng;   // t: -rng..+rng
                // The age is wrapped into the range 0 to one cycle. C# % keeps the sign of the
                // dividend, so a negative remainder is lifted by one cycle.
                double ph = (phase0 + tt) % synodic;              // фаза в днях
                if (ph < 0) ph += synodic;

                double illum = BioRhythmApp.Helpers.Moon.Illumination(ph);

                double x2 = left + px * (plotW / (N - 1));
                // Illumination 1 maps to midY - halfY, the top level, and 0 maps to midY + halfY,
                // the bottom level.
                double y2 = midY - ((illum * 2 - 1) * halfY);
                curve.Points.Add(new Avalonia.Point(x2, y2));
            }
            target.Children.Add(curve);

            // A red vertical line marks the anchor date on the axis, and the dot is placed on it
            // at the anchor's illumination.
            double anchorX = left + (AnchorDate - startDate).TotalDays * kx;
            AddLine(anchorX, top, anchorX, top + plotH, new SolidColorBrush(Color.Parse(forExport ? "#55FF0000" : "#33FF0000"), 1));

            // ---------- Текущая фаза ----------
            var illumNow = BioRhythmApp.Helpers.Moon.Illumination(phase0);
            var yNow = midY - ((illumNow * 2 - 1) * halfY);
            var dot = new Avalonia.Controls.Shapes.Ellipse
            {
                Width = 8,
                Height = 8,
                Fill = ChartStyle.PrimaryPhysBrush,
                Stroke = Brushes.White,
                StrokeThickness = forExport ? 1.25 : 1.0
            };


            // Offsetting by half the 8-unit size centres the dot on the point.
            Canvas.SetLeft(dot, anchorX - 4);
            Canvas.SetTop(dot, yNow - 4);
            target.Children.Add(dot);
        }

        // --- Лунный glyph ---
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// The glyph angle is the fraction of the cycle elapsed since new moon, times 2π. For
        /// example, an age of half a cycle gives π.
        /// </summary>
        private void UpdateMoonGlyph()
        {
            if (_moonGlyph is null) return;

            var info = BioRhythmApp.Helpers.Moon.GetInfo(AnchorDate);
            const double synodic = Moon.SynodicDays;
            double angleRad = 2.0 * Math.PI * (info.AgeDays / synodic);

            _moonGlyph.PhaseAngle = angleRad;
        }



        private void StartPulseTimer()
        {
            // The guard keeps a repeated attach from starting a second timer while one is running.
            if (_pulseTimer != null) return;

            double t = 0.0; // фаза времени
            var timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(40) // ~25 fps, достаточно плавно
            };

            timer.Tick += (_, __) =>
            {
                // With 0.04 added every 40 ms, t grows by one radian per second, so the pulse
                // repeats about every 6.3 seconds, and p moves between 0 and 1.
                t += 0.04;               // скорость дыхания
                var p = 0.5 + 0.5 * Math.Sin(t);  // 0..1
                if (_moonGlyph is not null)
                    _moonGlyph.Pulse = p;
            };

            timer.Start();
            // The wrapper lets StopPulseTimer stop the timer through the same IDisposable field as
            // the size subscription.
            _pulseTimer = new AnonymousDisposable(() => timer.Stop());
        }

        private void StopPulseTimer()
        {
            _pulseTimer?.Dispose();
            _pulseTimer = null;
        }

        /// <summary>
        /// Runs the given action on every Dispose call, with no guard against running it twice.
        /// </summary>
        private sealed class AnonymousDisposable : IDisposable
        {
            private readonly Action _onDispose;
            public AnonymousDisposable(Action onDispose) => _onDispose = onDispose;
            public void Dispose() => _onDispose();
        }



        // --- Экспорт ---
        public string BuildExportText()
        {
            var culture = new System.Globalization.CultureInfo("ru-RU");
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"Заголовок: Луна — {AnchorDate.ToString("dddd, dd MMMM yyyy", culture)}");
            sb.AppendLine();
            sb.AppendLine("События:");
            foreach (var e in Events) sb.AppendLine("• " + e);
            sb.AppendLine();
            sb.AppendLine("Влияние и рекомендации:");
            foreach (var inf in Influence) sb.AppendLine("• " + inf);

            sb.AppendLine();
            sb.AppendLine("Факты:");
            if (!string.IsNullOrWhiteSpace(PhaseTitle)) sb.AppendLine("• Фаза: " + PhaseTitle);
            if (!string.IsNullOrWhiteSpace(IllumLine)) sb.AppendLine("• " + IllumLine);
            if (!string.IsNullOrWhiteSpace(AgeLine)) sb.AppendLine("• " + AgeLine);

            return sb.ToString();
        }

        public string BuildExportHtml()
        {
            // Every inserted string goes through HtmlEncode, including list items and the date
            // heading, so the text cannot break the markup.
            string esc(string t) => System.Net.WebUtility.HtmlEncode(t);
            var culture = new System.Globalization.CultureInfo("ru-RU");

            var sb = new System.Text.StringBuilder();

            // Writes one heading and a bullet list. An empty collection still produces the heading
            // and an empty list.
            void list(string title, ObservableCollection<string> coll)
            {
                sb.AppendLine($"<h3>{esc(title)}</h3><ul>");
                foreach (var c in coll) sb.AppendLine($"<li>{esc(c)}</li>");
                sb.AppendLine("</ul>");
            }

            sb.AppendLine("<html><head><meta charset=\"utf-8\"><title>Луна</title>" +
                          "<style>body{font-family:sans-serif;line-height:1.4} h2{margin:10px 0} ul{margin:4px 0 10px 16px}</style></head><body>");

            sb.AppendLine($"<h2>Луна — {esc(AnchorDate.ToString("dddd, dd MMMM yyyy", culture))}</h2>");

            list("События", Events);
            list("Влияние и рекомендации", Influence);

            sb.AppendLine("<h3>Факты</h3><ul>");
            if (!string.IsNullOrWhiteSpace(PhaseTitle)) sb.AppendLine($"<li>{esc("Фаза: " + PhaseTitle)}</li>");
            if (!string.IsNullOrWhiteSpace(IllumLine)) sb.AppendLine($"<li>{esc(IllumLine)}</li>");
            if (!string.IsNullOrWhiteSpace(AgeLine)) sb.AppendLine($"<li>{esc(AgeLine)}</li>");
            sb.AppendLine("</ul>");

            sb.AppendLine("</body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// Renders the live PlotHost, including any tooltips and its current layout, into a bitmap
        /// of the requested pixel size. Any failure, or a missing host, returns null instead of
        /// throwing.
        /// </summary>
        public string? SavePlotPngTemp(int width, int height)
        {
            if (_plotHost is null) return null;
            try
            {
                using var bmp = new RenderTargetBitmap(new PixelSize(width, height));
                bmp.Render(_plotHost);

                // The GUID in N format makes a unique file name in the temp directory, so repeated
                // exports do not overwrite each other.
                var path = System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(),
                    $"moon_{Guid.NewGuid():N}.png"
                );

                using var fs = System.IO.File.OpenWrite(path);
                bmp.Save(fs);
                return path;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Draws a separate canvas in export style, so the on-screen plot is left as it is and no
        /// tooltips are created.
        /// </summary>
        public string? SavePlotPngTempOffscreen(int width, int height)
        {
            try
            {
                // 1) Рисуем Canvas с кривой (без тултипов)
                var canvas = new Canvas();
                DrawMoonPlot(canvas, width, height, includeTooltips: false);

                // 2) Жёстко measure/arrange
                var size = new Avalonia.Size(width, height);
                // The canvas is not in a visual tree, so it gets no layout pass. Without this
                // Measure and Arrange it would render at zero size.
                canvas.Measure(size);
                canvas.Arrange(new Avalonia.Rect(size));
                canvas.InvalidateVisual();

                // 3) Рендерим
                using var bmp = new RenderTargetBitmap(new PixelSize(width, height));
                // Subpixel text smears on the bitmap's transparent background, so labels are drawn greyscale.
                RenderOptions.SetTextRenderingMode(canvas, TextRenderingMode.Antialias);
                bmp.Render(canvas);

                var path = System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(),
                    $"moon_{Guid.NewGuid():N}.png"
                );

                using (var fs = System.IO.File.OpenWrite(path))
                    bmp.Save(fs);

                return path;
            }
            catch
            {
                return null;
            }
        }
        public string? SaveGlyphPngTempOffscreen(int width, int height)
        {
            try
            {
                // A new glyph, sized and arranged by hand like the offscreen plot, gets the same
                // age-based angle as UpdateMoonGlyph. Its Pulse is not set, so it renders with the
                // control's initial pulse value.
                var glyph = new BioRhythmApp.Views.MoonGlyph();

                // задаём фазу (угол от новолуния)
                var info = BioRhythmApp.Helpers.Moon.GetInfo(AnchorDate);
                const double synodic = Moon.SynodicDays;
                double frac = info.AgeDays / synodic;
                double angleRad = 2.0 * Math.PI * frac;
                glyph.PhaseAngle = angleRad;

                // фиксируем размер
                var size = new Avalonia.Size(width, height);
                glyph.Measure(size);
                glyph.Arrange(new Avalonia.Rect(size));
                glyph.InvalidateVisual();

                // рендер в PNG
                using var bmp = new Avalonia.Media.Imaging.RenderTargetBitmap(new Avalonia.PixelSize(width, height));
                bmp.Render(glyph);

                var path = System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(),
                    $"moonglyph_{Guid.NewGuid():N}.png"
                );

                using (var fs = System.IO.File.OpenWrite(path))
                    bmp.Save(fs);

                return path;
            }
            catch
            {
                return null;
            }
        }



    }
}
