/*
 * Shows a two-person biorhythm view for a single day, built from four sine cycles of 23, 28, 33
 * and 38 days, each averaged across both partners. LoadDayInfo first stores both birth dates and
 * the day in fields, and every helper reads them from there, so those fields must be set before
 * any helper runs. From the fields it fills the title, a summary sentence, a percentage, trend
 * arrow and critical-day marker per cycle, a sign word per cycle, and a block of advice. The
 * previous/next-day handlers call LoadDayInfo again with the same pair shifted by one day.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using BioRhythmApp.Helpers;
using System;
using System.Globalization;

namespace BioRhythmApp.Views
{
    public partial class PairDayInfoWindow : Window
    {
        /// <summary>
        /// Inputs of the last LoadDayInfo call, kept so the day-navigation handlers can rebuild the
        /// view without the caller; _date always holds a midnight value.
        /// </summary>
        private DateTime _dobA, _dobB, _date;
        private string _personA = "", _personB = "";
        private TextBlock _title, _overallPercent, _overallArrow;
        private TextBlock _physPercent, _emoPercent, _intelPercent, _intuiPercent;
        private TextBlock _physArrow, _emoArrow, _intelArrow, _intuiArrow;
        private TextBlock _physCrit, _emoCrit, _intelCrit, _intuiCrit;
        private TextBox _overview, _states, _tips;

        public PairDayInfoWindow()
        {
            // InitializeComponent must run before the lookups, because the named controls exist
            // only once the markup is loaded.
            InitializeComponent();
            // The null-forgiving lookups depend on each name matching a control in the markup; a
            // renamed control leaves a null field that fails on first use in LoadDayInfo.
            _title = this.FindControl<TextBlock>("TitleText")!;
            _overview = this.FindControl<TextBox>("OverviewText")!;
            _physPercent = this.FindControl<TextBlock>("PhysPercent")!;
            _emoPercent = this.FindControl<TextBlock>("EmoPercent")!;
            _intelPercent = this.FindControl<TextBlock>("IntelPercent")!;
            _intuiPercent = this.FindControl<TextBlock>("IntuPercent")!;
            _overallPercent = this.FindControl<TextBlock>("OverallPercentPair")!;
            _overallArrow = this.FindControl<TextBlock>("OverallArrowPair")!;
            _physArrow = this.FindControl<TextBlock>("PhysArrow")!;
            _emoArrow = this.FindControl<TextBlock>("EmoArrow")!;
            _intelArrow = this.FindControl<TextBlock>("IntelArrow")!;
            _intuiArrow = this.FindControl<TextBlock>("IntuArrow")!;
            _physCrit = this.FindControl<TextBlock>("PhysCrit")!;
            _emoCrit = this.FindControl<TextBlock>("EmoCrit")!;
            _intelCrit = this.FindControl<TextBlock>("IntelCrit")!;
            _intuiCrit = this.FindControl<TextBlock>("IntuCrit")!;
            _states = this.FindControl<TextBox>("StatesBox")!;
            _tips = this.FindControl<TextBox>("TipsText")!;
        }

        public void LoadDayInfo(string personA, DateTime dobA, string personB, DateTime dobB, DateTime date)
        {
            _personA = personA; _dobA = dobA;
            _personB = personB; _dobB = dobB;
            // Dropping the time part keeps every day count a whole number, so the same calendar
            // day always gives the same values whatever time the caller passed.
            _date = date.Date;

            // The Russian culture makes the "MMMM" format below produce a Russian month name to
            // match the rest of the text.
            var culture = new CultureInfo("ru-RU");
            // Показываем знаки зодиака партнёров в заголовке
            string zodiacA = AstrologyHelper.GetZodiacByDate(dobA);
            string zodiacB = AstrologyHelper.GetZodiacByDate(dobB);
            _title.Text = $"Совместимость: {personA} ({zodiacA}) + {personB} ({zodiacB}) — {_date.ToString("d MMMM yyyy", culture)}";

            // Вычисляем значения для каждого ритма
            double v23 = Value(_date, 23.0);
            double v28 = Value(_date, 28.0);
            double v33 = Value(_date, 33.0);
            double v38 = Value(_date, 38.0);

            // Считаем фазы каждого партнёра
            double daysA = (_date.Date - _dobA.Date).TotalDays + 0.5;
            double daysB = (_date.Date - _dobB.Date).TotalDays + 0.5;

            double a23 = Math.Sin(2 * Math.PI * daysA / 23.0);
            double b23 = Math.Sin(2 * Math.PI * daysB / 23.0);
            double a28 = Math.Sin(2 * Math.PI * daysA / 28.0);
            double b28 = Math.Sin(2 * Math.PI * daysB / 28.0);
            double a33 = Math.Sin(2 * Math.PI * daysA / 33.0);
            double b33 = Math.Sin(2 * Math.PI * daysB / 33.0);
            double a38 = Math.Sin(2 * Math.PI * daysA / 38.0);
            double b38 = Math.Sin(2 * Math.PI * daysB / 38.0);

            // Отмечаем критические переходы
            bool crit23 = IsCriticalDay(_date, 23.0);
            bool crit28 = IsCriticalDay(_date, 28.0);
            bool crit33 = IsCriticalDay(_date, 33.0);
            bool crit38 = IsCriticalDay(_date, 38.0);

            // BuildOverviewText reads _date and both birth dates, so it must come after the fields
            // are assigned above.
            _overview.Text = BuildOverviewText();

            UpdateRow(v23, 23.0, _physPercent, _physArrow, _physCrit);
            UpdateRow(v28, 28.0, _emoPercent, _emoArrow, _emoCrit);
            UpdateRow(v33, 33.0, _intelPercent, _intelArrow, _intelCrit);
            UpdateRow(v38, 38.0, _intuiPercent, _intuiArrow, _intuiCrit);

            // Mean of the four pair values, each within [-1, 1], so the overall figure stays
            // within [-1, 1] as well and ToPercentString maps it into 0–100%.
            double overall = (v23 + v28 + v33 + v38) / 4.0;
            _overallPercent.Text = ToPercentString(overall);
            double nextOverall = (Value(_date.AddDays(1), 23.0) + Value(_date.AddDays(1), 28.0) + Value(_date.AddDays(1), 33.0) + Value(_date.AddDays(1), 38.0)) / 4.0;
            // Same rule as ArrowFor but applied to the four-cycle average: a change under 1e-6
            // counts as flat, otherwise the sign of the change picks up or down.
            string overallArrow = Math.Abs(nextOverall - overall) < 1e-6 ? "↔" : (nextOverall > overall ? "▲" : "▼");
            _overallArrow.Text = overallArrow;
            _overallArrow.Foreground = new SolidColorBrush(overallArrow == "▲" ? Colors.ForestGreen : overallArrow == "▼" ? Colors.IndianRed : Colors.Gray);

            _states.Text =
              $"Физическое: {StateWord(v23)}\n" +
              $"Эмоциональное: {StateWord(v28)}\n" +
              $"Интеллектуальное: {StateWord(v33)}\n" +
              $"Интуитивное: {StateWord(v38)}";

            string trend23 = ArrowFor(_date, 23.0);
            string trend28 = ArrowFor(_date, 28.0);
            string trend33 = ArrowFor(_date, 33.0);
            string trend38 = ArrowFor(_date, 38.0);

            // Each AddTrend call returns one line ending in a newline, so the four parts join into
            // one line per cycle in fixed order.
            string tips =
              AddTrend("Физический", "подъём — можно планировать совместные активные дела.",
                       "спад — снизьте общую нагрузку и избегайте перегрузок.",
                       "ровно — поддерживайте умеренный совместный режим.", 23.0, v23) +
              AddTrend("Эмоциональный", "подъём — общение и совместное творчество заходят лучше.",
                       "спад — делайте паузы в диалоге, не обостряйте спорные темы.",
                       "ровно — решайте рутину спокойно, обсуждая важное без спешки.", 28.0, v28) +
              AddTrend("Интеллектуальный", "подъём — беритесь за совместный анализ и сложные задачи.",
                       "спад — оставьте сложное на другой день, проверяйте расчёты и формулировки вдвоём.",
                       "ровно — подойдут привычные дела и уточнения деталей.", 33.0, v33) +
              AddTrend("Интуитивный", "подъём — полезны совместные стратегические решения и тонкие переговоры.",
                       "спад — ориентируйтесь на факты и понятные критерии для обоих.",
                       "ровно — держите баланс логики и чутья в совместных решениях.", 38.0, v38);

            // The critical-transition section is appended only when at least one cycle is critical
            // today; otherwise the advice ends with the four trend lines.
            if (crit23 || crit28 || crit33 || crit38)
            {
                tips += "\n⚠️ Критические переходы:\n";

                if (crit23)
                {
                    // Because >= binds tighter than ==, this compares the two sign tests; for
                    // example a23 = 0.3 and b23 = -0.1 give different signs, so sign23 is true.
                    bool sign23 = !(a23 >= 0 == (b23 >= 0)); // разные знаки фаз = ниже нуля у одного, выше у другого
                    // Example: a23 = 0.9 and b23 = 0.2 differ by 0.7, so far23 is true even though
                    // both are positive.
                    bool far23 = Math.Abs(a23 - b23) >= 0.6; // большой зазор по уровню — заметная асинхронность
                    tips += (sign23 || far23)
                        ? "— Физический: уровни у партнёров расходятся — согласуйте темп и вид активности, избегайте перегрузок и соревновательности.\n"
                        : "— Физический: возможна смена полупериода — планируйте осторожно совместную активность.\n";
                }
                if (crit28)
                {
                    bool sign28 = !(a28 >= 0 == (b28 >= 0));
                    bool far28 = Math.Abs(a28 - b28) >= 0.6;

                    if (sign28 || far28)
                    {
                        tips += "— Эмоциональный: уровни у партнёров расходятся — один на подъёме, другой на спаде. Больше терпения, мягкости и пауз; важные решения — без спешки.\n";
                    }
                    else
                    {
                        // When the partners are in step, a falling trend picks the shorter text; a
                        // rising or flat trend picks the longer one.
                        tips += trend28 == "▼" ? "— Эмоциональный: перепады — больше мягкости и пауз в диалоге.\n" :
                                              "— Эмоциональный: возможны перепады настроения — говорите мягче, делайте паузы, не обостряйте спорные темы.\n";
                    }
                }

                if (crit33)
                {
                    bool sign33 = !(a33 >= 0 == (b33 >= 0));
                    bool far33 = Math.Abs(a33 - b33) >= 0.6;

                    if (sign33 || far33)
                    {
                        tips += "— Интеллектуальный: расхождение концентрации — синхронизируйте план, договоритесь о простых общих шагах и проверках.\n";
                    }
                    else
                    {
                        tips += trend33 == "▼" ? "— Интеллектуальный: идеи могут быть «сырыми» — договоритесь о простых шагах.\n" :
                                              "— Интеллектуальный: идеи могут расходиться — проверяйте расчёты и формулировки, ищите консенсус по шагам.\n";
                    }
                }

                if (crit38)
                {
                    bool sign38 = !(a38 >= 0 == (b38 >= 0));
                    bool far38 = Math.Abs(a38 - b38) >= 0.6;

                    if (sign38 || far38)
                    {
                        tips += "— Интуитивный: различается «чутьё» — согласуйте критерии успеха, фиксируйте договорённости и проверяйте предположения фактами.\n";
                    }
                    else
                    {
                        tips += trend38 == "▼" ? "— Интуитивный: неопределённость — держитесь фактов и критериев.\n" :
                                              "— Интуитивный: растёт неопределённость — опирайтесь на факты и прозрачные критерии, избегайте «срывов на ощущениях».\n";
                    }
                }
            }
            // Removes the newline left after the last appended line.
            _tips.Text = tips.TrimEnd();
        }

        // Среднее значение ритма пары
        private double Value(DateTime d, double period)
        {
            // The +0.5 samples the middle of the day. On the birth date itself with period 23, daysA
            // = 0.5 and sin(2π·0.5/23) ≈ 0.136.
            double daysA = (d.Date - _dobA.Date).TotalDays + 0.5;    // фаза партнёра A
            // Both sines stay within [-1, 1], so their average is within [-1, 1]; partners born on
            // the same day always get an average equal to either single value.
            double daysB = (d.Date - _dobB.Date).TotalDays + 0.5;    // фаза партнёра B
            double valueA = Math.Sin(2 * Math.PI * daysA / period);
            double valueB = Math.Sin(2 * Math.PI * daysB / period);
            return (valueA + valueB) / 2.0;
        }
        // преобразует значение ритма в процент (0-100%)
        internal static string ToPercentString(double v) => $"{((v + 1) / 2.0) * 100:0}%";

        // Направление изменения ритма пары к следующему дню
        private string ArrowFor(DateTime d, double period)
        {
            // Compares today with tomorrow rather than using a derivative, so the arrow shows the
            // direction over the next whole day.
            double y = Value(d, period);
            double yNext = Value(d.AddDays(1), period);
            if (Math.Abs(yNext - y) < 1e-6) return "↔";
            return yNext > y ? "▲" : "▼";
        }

        private string BuildOverviewText()
        {
            // Repeats the same average that LoadDayInfo computes, so both places report matching
            // figures for the same fields.
            double overall = (Value(_date, 23.0) + Value(_date, 28.0) + Value(_date, 33.0) + Value(_date, 38.0)) / 4.0;

            bool hasCrit = IsCriticalDay(_date, 23.0) || IsCriticalDay(_date, 28.0) || IsCriticalDay(_date, 33.0) || IsCriticalDay(_date, 38.0);

            double nextOverall = (Value(_date.AddDays(1), 23.0) + Value(_date.AddDays(1), 28.0) + Value(_date.AddDays(1), 33.0) + Value(_date.AddDays(1), 38.0)) / 4.0;
            double diff = Math.Abs(nextOverall - overall);

            // The thresholds are asymmetric: an average of 0.1 falls between -0.2 and 0.4 and
            // yields the neutral text, and any critical cycle switches to the warning variants.
            if (hasCrit)
            {
                if (overall > 0.4) return "Средний фон положительный. Внимание: критические переходы — действуйте согласованно и бережно.";
                if (overall < -0.2) return "Фон сниженный. Внимание: критические переходы — больше пауз и точности.";
                return "Нейтральный фон. Возможны критические переходы — учитывайте индивидуальные ритмы.";
            }

            if (overall > 0.4) return "Хорошая совместимость: средние значения благоприятны.";
            if (overall < -0.2) return "Снижение согласованности: бережный режим и ясные договорённости.";
            return "Нейтральная совместимость: ориентируйтесь на средние значения пары и индивидуальные ритмы.";
        }
        // Функция определения, является ли день критическим переходом: значение около нуля сегодня или смена знака между этим и следующим днём.
        private bool IsCriticalDay(DateTime day, double period)
        {
            // Значения в начале дня, в середине дня и на следующий день.
            double vStart = CombinedValueAtDate(day, period, _dobA, _dobB);
            // CombinedValueAtDate uses only the date part, so this midday sample lands on the same
            // date as vStart and has the same value; it matters only in the all-near-zero check below.
            double vNoon = CombinedValueAtDate(day.AddHours(12), period, _dobA, _dobB);
            double vNext = CombinedValueAtDate(day.AddDays(1), period, _dobA, _dobB);

            // Если все значения около нуля, переходом не считаем.
            if (Math.Abs(vStart) < 0.001 && Math.Abs(vNoon) < 0.001 && Math.Abs(vNext) < 0.001) return false;

            // Если сегодня значение близко к нулю, считаем день критическим.
            if (Math.Abs(vStart) < 0.001) return true;
            // A zero reached tomorrow is left for tomorrow's check, so the same crossing is not
            // reported on two days in a row.
            if (Math.Abs(vNext) < 0.001) return false;

            // Смена знака между сегодняшним и следующим днём — критический день.
            return (vStart * vNext) < 0;
        }
        // рассчитывает значение для одного цикла (23/28/33/38) для пары, с учётом того, что синусоида начинается с "0" (в начале цикла)
        internal static double CombinedValueAtDate(DateTime d, double period, DateTime birthA, DateTime birthB)
        {
            // Example: partners born on the same day and a date 7 days later with period 28 give
            // sin(2π·7/28) = sin(π/2) = 1 for both, so the pair value is 1.
            double daysA = (d.Date - birthA.Date).TotalDays;    // начало каждого цикла = 0, без сдвига +0.5
            double daysB = (d.Date - birthB.Date).TotalDays;
            double valueA = Math.Sin(2 * Math.PI * daysA / period);
            double valueB = Math.Sin(2 * Math.PI * daysB / period);
            return (valueA + valueB) / 2.0;
        }

        private void UpdateRow(double v, double period, TextBlock percent, TextBlock arrow, TextBlock critDot)
        {
            percent.Text = ToPercentString(v);
            string trend = ArrowFor(_date, period);
            arrow.Text = trend;
            arrow.Foreground = new SolidColorBrush(trend == "▲" ? Colors.ForestGreen : trend == "▼" ? Colors.IndianRed : Colors.Gray);
            // For the four periods used here this equals IsCriticalDay(_date, period); any other
            // period leaves the marker hidden.
            critDot.IsVisible = (period == 23.0 && IsCriticalDay(_date, 23.0))
                     || (period == 28.0 && IsCriticalDay(_date, 28.0))
                     || (period == 33.0 && IsCriticalDay(_date, 33.0))
                     || (period == 38.0 && IsCriticalDay(_date, 38.0));
        }

        /// <summary>
        /// Zero counts as positive, so a value of exactly 0 is shown with the positive word.
        /// </summary>
        internal static string StateWord(double v) => v >= 0 ? "положительное" : "отрицательное";

        /// <summary>
        /// The trend picks the branch and the level refines it: falling at 0.9 gives the "high
        /// level" line, falling at 0.7 the "moderate" line, falling at 0.3 the supplied tDown text;
        /// rising at 0.3 gives the gentle-start line, rising at 0.5 gives tUp, and flat always
        /// gives tFlat.
        /// </summary>
        private string AddTrend(string title, string tUp, string tDown, string tFlat, double period, double level)
        {
            string trend = ArrowFor(_date, period);
            if (trend == "▼")
            {
                if (level >= 0.85) return $"{title}: уровень пары высокий — планируйте совместную активность в поддерживающем режиме, без перегрузок.\n";
                if (level >= 0.6) return $"{title}: умеренно — сохраняйте темп вдвоём, избегая резких нагрузок и соревновательности.\n";
                return $"{title}: {tDown}\n";
            }
            if (trend == "▲")
            {
                if (level <= 0.4) return $"{title}: подъём — начинайте с лёгких совместных задач и плавно наращивайте активность.\n";
                return $"{title}: {tUp}\n";
            }
            return $"{title}: {tFlat}\n";
        }

        /// <summary>
        /// Each handler shifts the stored day by one and rebuilds every value and text through
        /// LoadDayInfo, using the names and birth dates kept in the fields.
        /// </summary>
        private void OnPrevDay(object sender, RoutedEventArgs e) => LoadDayInfo(_personA, _dobA, _personB, _dobB, _date.AddDays(-1));
        private void OnNextDay(object sender, RoutedEventArgs e) => LoadDayInfo(_personA, _dobA, _personB, _dobB, _date.AddDays(1));
        private void OnOkClick(object sender, RoutedEventArgs e) => Close();
    }
}
