/*
 * Draws one month of biorhythm data as a Monday-first calendar grid and saves that month as a
 * picture-based PDF, HTML or PNG file, or as a short text note. SetContext stores the person, the
 * birth date and the first day of the month, then RenderMonth rebuilds the day cells and
 * RenderPreview points the chart control at the same month; the previous and next handlers shift
 * the stored month and run the same two steps. Each day cell derives four sine values from the
 * days since birth (periods 23, 28, 33 and 38), shows them as bars, turns their average into a
 * weather emoji and adds a yellow dot for each period that passes a half-period boundary before
 * the next day. A birth date equal to DateTime.MinValue means "no data" throughout. Saving builds
 * a separate, larger layout off screen, renders it to a temporary PNG, writes the format chosen by
 * the file extension and deletes the temporary file after saving, on cancel and on error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Net;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Input;
using Avalonia.Controls.Primitives;
using QuestPDF.Fluent;
using QuestPDF.Helpers;

namespace BioRhythmApp.Views
{
    public partial class CalendarWindow : Window
    {
        /// <summary>
        /// Header text control looked up from the markup; RenderMonth writes "Month year — name,
        /// birth date" into it.
        /// </summary>
        private TextBlock? _title;
        /// <summary>
        /// Chart control for the whole month; RenderPreview hands it the birth date and the month
        /// start and asks for a redraw.
        /// </summary>
        private MonthChartPreview? _chartPreview;
        private string _personName = string.Empty;
        /// <summary>
        /// DateTime.MinValue means no birth date is known yet: the bars become a "no data" label,
        /// the emoji stays empty and no critical dots are drawn.
        /// </summary>
        private DateTime _birthDate = DateTime.MinValue;
        /// <summary>
        /// Month being shown. SetContext truncates it to day 1 and the month handlers move it with
        /// AddMonths; drawing reads only its Year and Month.
        /// </summary>
        private DateTime _monthAnchor = DateTime.Today;
        
        /// <summary>
        /// Seven-column grid that receives one cell per calendar position; its Rows is reset on
        /// each redraw.
        /// </summary>
        private UniformGrid? _daysHost;
        private DockPanel? _rootPanel;

        /// <summary>
        /// Controls are resolved by name after the markup is loaded, so the lookups must follow
        /// InitializeComponent; a name missing from the markup leaves its field null.
        /// </summary>
        public CalendarWindow()
        {
            InitializeComponent();
            
            _title = this.FindControl<TextBlock>("TitleText");
            _chartPreview = this.FindControl<MonthChartPreview>("ChartPreview");
            _daysHost = this.FindControl<UniformGrid>("DaysHost");
            _rootPanel = this.FindControl<DockPanel>("RootPanel");
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Entry point that fills the window. Example: anchorDate 2024-03-17 stores 2024-03-01, so
        /// navigation then steps between first days of months. A null name becomes empty, which
        /// hides the name suffix in both titles.
        /// </summary>
        public void SetContext(string personName, DateTime birthDate, DateTime anchorDate)
        {
            _personName = personName ?? string.Empty;
            _birthDate = birthDate;
            _monthAnchor = new DateTime(anchorDate.Year, anchorDate.Month, 1);
            // Grid first, then chart, so both show the month just stored.
            RenderMonth();
            RenderPreview();
        }

        private void RenderPreview()
        {
            // Without the chart control the call does nothing; the grid is unaffected.
            if (_chartPreview == null) return;
            _chartPreview.BirthDate = _birthDate;
            _chartPreview.MonthStart = new DateTime(_monthAnchor.Year, _monthAnchor.Month, 1);
            // After the properties are set, an explicit redraw request makes the chart repaint
            // with the new month.
            _chartPreview.InvalidateVisual();
        }

        /// <summary>
        /// Rebuilds the whole grid from scratch for _monthAnchor. It updates the header text and
        /// the window title, lays out blank cells, then replaces the cells that cover the month's
        /// days with day cells.
        /// </summary>
        private void RenderMonth()
        {
            if (_daysHost == null) return;
            // Old cells must go; otherwise the new month's cells would be appended after the
            // previous month's.
            _daysHost.Children.Clear();

            var ru = new CultureInfo("ru-RU");

            // Month names come from the Russian culture in lower case, e.g. "март 2024"; this
            // upper-cases only the first letter to give "Март 2024". Empty input is returned
            // unchanged.
            static string CapFirst(string s)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    char cap = char.ToUpper(s[0], new CultureInfo("ru-RU"));
                    return cap + s[1..];
                }
                return s;
            }

            var monthName = CapFirst(_monthAnchor.ToString("MMMM yyyy", ru));

            // The suffix appears only when a name is set; the birth date is formatted
            // day-month-year with dashes.
            var suffix = string.IsNullOrWhiteSpace(_personName)
                ? string.Empty
                : $" — {_personName}, {_birthDate:dd-MM-yyyy}";

            _title!.Text = $"{monthName}{suffix}";
            // The window title repeats the month and the name but not the birth date.
            Title = "Календарь биоритмов — " + monthName +
                    (string.IsNullOrWhiteSpace(_personName) ? string.Empty : " — " + _personName);

            // Определяем количество дней в месяце
            var daysInMonth = DateTime.DaysInMonth(_monthAnchor.Year, _monthAnchor.Month);
            
            // Определяем день недели для 1-го числа (0=Пн, 6=Вс)
            var firstDay = new DateTime(_monthAnchor.Year, _monthAnchor.Month, 1);
            // DayOfWeek counts Sunday as 0; adding 6 modulo 7 makes Monday 0 and Sunday 6.
            // Example: 1 March 2024 is a Friday (5), giving (5 + 6) % 7 = 4, the fifth column.
            var firstDayOfWeek = ((int)firstDay.DayOfWeek + 6) % 7; // Преобразуем к формату Пн=0

            // Integer ceiling of the used cells over seven. Example: March 2024 gives (4 + 31 + 6)
            // / 7 = 5 rows; February 2021, which starts on a Monday, gives (0 + 28 + 6) / 7 = 4,
            // and the next line raises that to 5.
            int rows = (firstDayOfWeek + daysInMonth + 6) / 7;
            // Минимум 5 строк, потому что пусть будет
            if (rows < 5) rows = 5;
            _daysHost.Rows = rows;

            // Every position gets a child, so the grid is always a full rectangle of rows × 7
            // cells.
            int totalCells = rows * 7;

            // Создаем пустые ячейки для всех позиций
            for (int i = 0; i < totalCells; i++)
            {
                // Blanks are added first so that each day can later replace the placeholder at its
                // index instead of depending on insertion order.
                _daysHost.Children.Add(BuildEmptyCell());
            }

            // Заполняем ячейки для дней текущего месяца
            for (int day = 1; day <= daysInMonth; day++)
            {
                // Day 1 lands in the column of its weekday and later days follow row by row.
                // Example: with firstDayOfWeek 4, day 10 goes to position 13, which is row 2,
                // column 7 (Sunday).
                int position = firstDayOfWeek + (day - 1);
                if (position >= 0 && position < totalCells)
                {
                    var cellDate = new DateTime(_monthAnchor.Year, _monthAnchor.Month, day);
                    // Replacing by index keeps the child count equal to totalCells.
                    _daysHost.Children[position] = BuildDayCell(cellDate);
                }
            }
        }

        /// <summary>
        /// Placeholder for positions before the first and after the last day of the month; the
        /// "Cell" class lets styles from the markup treat it like a day cell.
        /// </summary>
        private Control BuildEmptyCell()
        {
            var container = new Border
            {
                Background = Brushes.White
            };
            container.Child = new StackPanel(); // пустой столбик
            container.Classes.Add("Cell");
            return container;
        }

        /// <summary>
        /// Builds one on-screen day: a header row with the day number, the weather emoji and
        /// optional critical-day dots, placed above the four rhythm bars inside a border.
        /// </summary>
        private Control BuildDayCell(DateTime date)
        {
            // Compared with today's date at build time, so the highlight moves only when the month
            // is rebuilt.
            bool isToday = date.Date == DateTime.Today;
            bool isWeekend = date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;

            var dayNum = new TextBlock
            {
                Text = date.Day.ToString(),
                FontWeight = isToday ? FontWeight.Bold : FontWeight.Normal,
                Foreground = isWeekend ? new SolidColorBrush(Color.Parse("#B91C1C")) : Brushes.Black,
                HorizontalAlignment = HorizontalAlignment.Left,
                TextAlignment = TextAlignment.Left,
                Margin = new Thickness(6, 0, 0, 0)
            };

            var icon = BuildWeatherIcon(date);
            var minis = BuildMiniBars(date);

            // строка: номер слева, иконка справа
            // Грид с колонками: Номер | (иконка) | (точки)
            var headerRow = new Grid();

            // Номер слева (всегда)
            headerRow.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            // Иконка состояния
            headerRow.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            // The star column takes the spare width and pushes the emoji to the right edge; the
            // auto column fits the emoji.
            Grid.SetColumn(dayNum, 0);
            Grid.SetColumn(icon, 1);
            headerRow.Children.Add(dayNum);
            headerRow.Children.Add(icon);

            // Точки критических дней (если есть) всегда до конца строки
            var dotsInline = BuildCriticalDotsInline(date);
            // A third column is added only when at least one rhythm is critical, so days without
            // dots keep two columns.
            if (dotsInline != null)
            {
                // Третья колонка: точки всегда справа, даже если это единственный элемент
                headerRow.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                Grid.SetColumn(dotsInline, 2);
                headerRow.Children.Add(dotsInline);
            }

            // ячейка: серая рамка, сегодня — акцент
            var border = new Border
            {
                BorderBrush = new SolidColorBrush(Color.Parse(isToday ? "#4F46E5" : "#E0E0E0")),
                BorderThickness = new Thickness(isToday ? 2 : 1)
            };

            // Spacing separates the header row from the bar canvas.
            var stack = new StackPanel { Spacing = 4 };
            stack.Children.Add(headerRow);
            stack.Children.Add(minis);
            border.Child = stack;
            border.Classes.Add("Cell");

            return border;
        }

        /// <summary>
        /// Draws four vertical bars, one per rhythm. Each bar's height shows the rhythm value
        /// mapped from -1…1 to 0…1, and each bar has a hover text with the rhythm name, its
        /// percent, the raw value and the day in the cycle.
        /// </summary>
        private Control BuildMiniBars(DateTime date)
        {
            // With no birth date, a grey label replaces the bars.
            if (_birthDate == DateTime.MinValue)
            {
                return new TextBlock
                {
                    Text = "Нет данных",
                    FontSize = 10,
                    Foreground = new SolidColorBrush(Color.Parse("#888"))
                };
            }

            // All four values come from the same days-since-birth count that the emoji and the
            // critical dots use.
            var (physical, emotional, intellectual, intuitive) = Compute(date, _birthDate);

            //empty area vertical parameters
            double maxH = 44, left = 2, barW = 12, gap = 8;

            // Bar x positions are 2, 22, 42 and 62 with width 12, so the last bar ends at 74 and
            // fits the 120-wide canvas; bars stand on y = 50 and reach up to y = 6.
            var canvas = new Canvas { Width = 120, Height = 56 };

            // Трубка/зазор — фон ячейки (без рамки)
            canvas.Background = Brushes.Transparent;

            // Базовая линия и позиции первого и второго столбика в пикселях
            double bottom = 50;

            // Maps -1 → 0, 0 → 0.5 and 1 → 1.
            static double Normalize(double v) => (v + 1.0) / 2.0;

            static int PeriodOf(int idx) => idx switch
            {
                0 => 23,
                1 => 28,
                2 => 33,
                3 => 38,
                _ => 0
            };

            // C# % keeps the sign of the dividend, so adding the period and taking % again maps
            // negative differences into 0…period-1; +1 gives a 1-based day. Example: period 23,
            // date 5 days before birth: -5 % 23 = -5, +23 = 18, % 23 = 18, result 19. On the birth
            // date the result is 1.
            int DayInCycle(DateTime d, int period)
            {
                if (period <= 0) return 0;
                return (int)((((d.Date - _birthDate.Date).TotalDays % period) + period) % period) + 1;
            }

            static string RhythmName(int idx) => idx switch
            {
                0 => "Физический",
                1 => "Эмоциональный",
                2 => "Интеллектуальный",
                3 => "Интуитивный",
                _ => ""
            };

            void AddBar(int index, double val, string hex)
            {
                // Clamp keeps t within 0…1 even if a value falls slightly outside -1…1.
                double t = Math.Clamp(Normalize(val), 0.0, 1.0);
                // A 2-pixel floor keeps a value of -1 visible. Example: val 0.5 gives t 0.75 and h
                // 33, so the bar top is at 50 - 33 = 17.
                double h = Math.Max(2.0, t * maxH);
                double x = left + index * (barW + gap);
                double y = bottom - h;

                var rect = new Rectangle
                {
                    Width = barW,
                    Height = h,
                    Fill = new SolidColorBrush(Color.Parse(hex))
                };
                rect.IsHitTestVisible = true;
                rect.Cursor = new Cursor(StandardCursorType.Hand);

                // Indexes 0 to 3 map to positive periods, so the four bars always get the cycle
                // text; an index beyond 3 would drop it.
                int period = PeriodOf(index);
                int dayInCycle = period > 0 ? DayInCycle(date, period) : 0;
                string cycle = period > 0 ? $", день {dayInCycle}/{period}" : string.Empty;
                // Example hover text for val 0.5 on cycle day 3 of 23: "Физический: 75% (v=0.50),
                // день 3/23".
                AttachHover(rect, $"{RhythmName(index)}: {Math.Round(t * 100)}% (v={val:0.00}){cycle}");

                Canvas.SetLeft(rect, x);
                Canvas.SetTop(rect, y);
                canvas.Children.Add(rect);
            }

            // Столбики
            AddBar(0, physical, "#FF0000");
            // These colors match the export legend, so the screen and the saved files read the
            // same way.
            AddBar(1, emotional, "#228B22");
            AddBar(2, intellectual, "#59B8FF");
            AddBar(3, intuitive, "#C71585");

            return canvas;
        }

        // Используем утилиты из MonthChartPreview, чтобы контекст и палитра полностью совпадали
        private static IBrush GetBarBrush(double v)
        {
            // Эквивалент GetBarBrush из MonthChartPreview (без доступа к приватным методам)
            static Color Darken(Color c, double f)
            {
                // Multiplies each color channel by f and keeps alpha; f = 1 returns the color
                // unchanged.
                byte r = (byte)(c.R * f);
                byte g = (byte)(c.G * f);
                byte b = (byte)(c.B * f);
                return Color.FromArgb(c.A, r, g, b);
            }

            double a = Math.Abs(v);
            // Only magnitudes above 0.9 darken the deepest shade further, by 15%.
            double extraDarken = a > 0.9 ? 0.85 : 1.0;

            // The sign picks green or red, and the magnitude picks one of three shades with
            // thresholds 0.75 and 0.5. Example: v = -0.95 gives a = 0.95, so dark red #8B0000 is
            // multiplied by 0.85 and its red channel goes from 139 to 118.
            if (v >= 0)
            {
                if (a >= 0.75) return new SolidColorBrush(Darken(Color.Parse("#009900"), extraDarken));
                if (a >= 0.5) return new SolidColorBrush(Color.Parse("#00CC00"));
                return new SolidColorBrush(Color.Parse("#66E066"));
            }
            else
            {
                if (a >= 0.75) return new SolidColorBrush(Darken(Color.Parse("#8B0000"), extraDarken));
                if (a >= 0.5) return new SolidColorBrush(Color.Parse("#FF0000"));
                return new SolidColorBrush(Color.Parse("#FF6666"));
            }
        }


        private Control? BuildCriticalDotsInline(DateTime date)
        {
            // Returning null tells the cell builders to skip the third header column.
            if (_birthDate == DateTime.MinValue) return null;

            // Определение непосредственно через diff/ceil
            int[] periods = new[] { 23, 28, 33, 38 };
            // Holds the periods that are critical on this date, in the order 23, 28, 33, 38; it is
            // used for both the dot count and the tooltip.
            var criticalList = new System.Collections.Generic.List<int>();
            foreach (var period in periods)
            {
                if (IsCriticalByHalfPeriods(date, _birthDate, period))
                    criticalList.Add(period);
            }
            // If no rhythm is critical, no panel is returned.
            if (criticalList.Count == 0) return null;

            // Контейнер в строку для точек, разместится в колонке движка
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 0, 0)
            };
            panel.Cursor = new Cursor(StandardCursorType.Hand);
            // One amber dot per critical period, so at most four dots.
            for (int i = 0; i < criticalList.Count; i++)
            {
                panel.Children.Add(new Ellipse
                {
                    Width = 6,
                    Height = 6,
                    Fill = new SolidColorBrush(Color.Parse("#FFC107"))
                });
            }

            // Example: if periods 23 and 33 are critical, the hover reads "Критический день: 23,
            // 33".
            AttachHover(panel, $"Критический день: {string.Join(", ", criticalList)}");

            return panel;
        }

        /// <summary>
        /// Days since birth use only the date parts, so the count is a whole number; each value is
        /// sin(2π·days/period) in -1…1. Example: 7 days after birth the 28-day value is sin(π/2) =
        /// 1, and on the birth date all four values are 0.
        /// </summary>
        private static (double physical, double emotional, double intellectual, double intuitive)
            Compute(DateTime date, DateTime birth)
        {
            double days = (date.Date - birth.Date).TotalDays;
            double phys = Math.Sin(2 * Math.PI * days / 23.0);
            double emo = Math.Sin(2 * Math.PI * days / 28.0);
            double intel = Math.Sin(2 * Math.PI * days / 33.0);
            double intu = Math.Sin(2 * Math.PI * days / 38.0);
            return (phys, emo, intel, intu);
        }

        /// <summary>
        /// Returns the cosine of the same phase, which has the sign of the rhythm's slope; the
        /// 2π/period factor of the true derivative is left out.
        /// </summary>
        private static double Derivative(DateTime date, DateTime birth, int period)
        {
            double days = (date.Date - birth.Date).TotalDays;
            return Math.Cos(2 * Math.PI * days / period);
        }

        /// <summary>
        /// Picks one of four weather emoji from the average of the four rhythms and attaches a
        /// hover text with the average percent. Font size, line height and margin differ between
        /// Windows and other platforms.
        /// </summary>
        private Control BuildWeatherIcon(DateTime date)
        {
            bool isWin = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

            // Windows gets a smaller emoji font size; the next lines adjust the line height and
            // add a top margin to match.
            double iconFontSize = isWin ? 28 : 32;

            var icon = new TextBlock
            {
                FontSize = iconFontSize,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            // На Windows увеличиваем межстрочный интервал и добавляем отступ сверху
            icon.LineHeight = (isWin ? iconFontSize + 14 : iconFontSize + 8);
            if (isWin)
            {
                icon.Margin = new Thickness(0, 6, 0, 0);
            }
            icon.Cursor = new Cursor(StandardCursorType.Hand);

            // The empty TextBlock is still returned so the header grid keeps its icon column.
            if (_birthDate == DateTime.MinValue)
            {
                icon.Text = string.Empty;
                return icon;
            }

            var (phys, emo, intel, intu) = Compute(date, _birthDate);
            // среднее по четырём ритмам, нормализация t = (avg + 1) / 2, в процентах
            int combined = (int)Math.Round(((phys + emo + intel + intu) / 4.0 + 1.0) / 2.0 * 100.0);

            string emoji;
            string tooltip;

            // The bands are 0–24, 25–49, 50–74 and 75–100; the example value 60 falls in the third
            // band and shows "Облачно".
            if (combined < 25)
            {
                emoji = "🌧"; // 🌧
                tooltip = "Ненастно";
            }
            else if (combined < 50)
            {
                emoji = "☁"; // ☁
                tooltip = "Пасмурно";
            }
            else if (combined < 75)
            {
                emoji = "⛅"; // ⛅ (sun behind cloud)
                tooltip = "Облачно";
            }
            else
            {
                emoji = "☀"; // ☀
                tooltip = "Ясно";
            }

            // Явно выбираем цветной эмодзи-шрифт для Windows/Avalonia
            try
            {
                // Lists several color emoji families as fallbacks for different platforms; any
                // exception from creating the family is swallowed and the default font stays.
                icon.FontFamily = new FontFamily("Apple Color Emoji, Segoe UI Emoji, Noto Color Emoji");
            }
            catch { }

            icon.Text = emoji;

            AttachHover(icon, $"Состояние: {tooltip} (ср. {combined}% по 4 ритмам)");
            return icon;
        }


        // Однотипный вспомогательный хелпер — проверка критического дня
        // Использует точное условие: halvesToday = ceil(days/(P/2)), halvesTomorrow = ceil((days+1)/(P/2)); warning = halvesTomorrow > halvesToday
        private static bool IsCriticalByHalfPeriods(DateTime day, DateTime birth, int period)
        {
            // Marks a day when a multiple of half the period lies in (days, days + 1], meaning the
            // sine reaches zero before the next day. Example for period 23 (half 11.5): day 11
            // gives ceil(11/11.5) = 1 and ceil(12/11.5) = 2, so it is critical; day 10 gives 1 and
            // 1, so it is not. Day 0 gives 0 and 1, so the birth date is flagged for all four
            // periods.
            double daysToday = (day.Date - birth.Date).TotalDays;
            double daysTomorrow = daysToday + 1.0;
            double half = period / 2.0; // 11.5 / 14 / 16.5 / 19
            // Math.Ceiling rounds toward positive infinity, so dates before birth go through the
            // same test.
            long halvesToday = (long)Math.Ceiling(daysToday / half);
            long halvesTomorrow = (long)Math.Ceiling(daysTomorrow / half);
            return halvesTomorrow > halvesToday;
        }

        /// <summary>
        /// Moves back one month and redraws the grid and the chart; once SetContext has set the
        /// anchor to day 1, AddMonths keeps it on day 1.
        /// </summary>
        private void OnPrevMonth(object? sender, RoutedEventArgs e)
        {
            _monthAnchor = _monthAnchor.AddMonths(-1);
            RenderMonth();
            RenderPreview();
        }
        /// <summary>
        /// Same as the previous handler, one month forward.
        /// </summary>
        private void OnNextMonth(object? sender, RoutedEventArgs e)
        {
            _monthAnchor = _monthAnchor.AddMonths(1);
            RenderMonth();
            RenderPreview();
        }

        /// <summary>
        /// Adds a hover popup to a control. The popup is created on the first pointer entry and
        /// kept in the closure, so each control gets its own popup, which is reused on later
        /// entries and closed when the pointer leaves. A null target is ignored.
        /// </summary>
        private static void AttachHover(Control? target, string content)
        {
            if (target == null) return;

            Popup? popup = null;

            target.PointerEntered += (_, __) =>
            {
                if (popup == null)
                {
                    var border = new Border
                    {
                        Background = new SolidColorBrush(Color.Parse("#CC333333")),
                        Padding = new Thickness(6),
                        CornerRadius = new CornerRadius(4),
                        Child = new TextBlock
                        {
                            Text = content,
                            Foreground = Brushes.White,
                            FontSize = 12
                        }
                    };
                    // Both the border and the popup ignore hit testing, so the pointer passes
                    // through the hover text.
                    border.IsHitTestVisible = false;

                    // The popup sits 10 units to the right of the hovered control.
                    popup = new Popup
                    {
                        PlacementTarget = target,
                        Placement = PlacementMode.Right,
                        HorizontalOffset = 10,
                        VerticalOffset = 0,
                        Child = border,
                        IsHitTestVisible = false
                    };

                    // (не сохраняем хендлер, отписка фактически не нужна)
                }

                // Sets the text from the captured content again on every entry.
                if (popup.Child is Border b &&
                    b.Child is TextBlock tb)
                {
                    tb.Text = content;
                }

                popup.IsOpen = true;
            };

            target.PointerExited += (_, __) =>
            {
                // Closes only a popup that exists; an exit before any entry does nothing.
                if (popup != null)
                    popup.IsOpen = false;
            };
        }

        // Сохранение календаря в PDF / HTML / TXT / PNG
        private async void OnSaveClick(object? sender, RoutedEventArgs e)
        {
            // Turns the person's name into part of a file name: a blank name gives "Без_имени",
            // characters that are invalid in file names become '_', surrounding spaces are trimmed
            // and the result is cut to 40 characters.
            static string SanitizeFileName(string raw)
            {
                if (string.IsNullOrWhiteSpace(raw))
                    return "Без_имени";

                var invalid = System.IO.Path.GetInvalidFileNameChars();
                var builder = new StringBuilder(raw.Length);
                foreach (var ch in raw.Trim())
                {
                    builder.Append(Array.IndexOf(invalid, ch) >= 0 ? '_' : ch);
                }

                var result = builder.ToString();
                if (result.Length > 40)
                    result = result.Substring(0, 40);
                return result;
            }

            // Declared outside the try so the error handler can delete the temporary image too.
            // The image is rendered before the dialog opens, whatever format is chosen later; a
            // failed render leaves it null.
            string? pngTemp = null;
            try
            {
                var ru = new CultureInfo("ru-RU");
                var monthLabel = _monthAnchor.ToString("MMMM yyyy", ru);
                // Uses the on-screen header text when it is available.
                var displayTitle = _title?.Text ?? $"Календарь — {monthLabel}";

                // Готовим PNG воспроизведения календаря (миниатюрка)
                pngTemp = await RenderFullCalendarToPngTempAsync(1800);

                // Диалог выбора пути: PDF / HTML / TXT / PNG
                var choices = new List<FilePickerFileType>
                {
                    new("PDF")     { Patterns = new[] { "*.pdf" } },
                    new("HTML")    { Patterns = new[] { "*.html", "*.htm" } },
                    new("Текст")  { Patterns = new[] { "*.txt" } },
                    new("PNG")     { Patterns = new[] { "*.png" } }
                };

                // The suggested name always ends in .pdf; the user can change the extension or
                // pick another type.
                var safeName = string.IsNullOrWhiteSpace(_personName) ? string.Empty : SanitizeFileName(_personName);
                var suggested = string.IsNullOrWhiteSpace(safeName)
                    ? $"Календарь — {monthLabel}.pdf"
                    : $"Календарь {safeName} — {monthLabel}.pdf";

                // The picker returns null when the dialog is cancelled.
                var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = "Сохранить календарь",
                    SuggestedFileName = suggested,
                    FileTypeChoices = choices
                });

                // On cancel, the temporary image is removed and nothing is written.
                if (file == null)
                {
                    // Чистим временный PNG при отмене
                    if (pngTemp != null && File.Exists(pngTemp))
                        File.Delete(pngTemp);
                    return;
                }

                // The format is chosen from the lower-cased extension of the chosen name, so
                // ".PNG" counts as ".png"; any other extension falls into the text branch.
                var ext = System.IO.Path.GetExtension(file.Name).ToLowerInvariant();

                if (ext == ".png")
                {
                    // Сохраняем готовый PNG как есть
                    if (pngTemp == null || !File.Exists(pngTemp))
                        throw new InvalidOperationException("Не удалось подготовить изображение календаря.");

                    // A failed render has already thrown above, and the handler below reports it;
                    // otherwise the image bytes are copied unchanged.
                    await using var outStream = await file.OpenWriteAsync();
                    await using var inStream = File.OpenRead(pngTemp);
                    await inStream.CopyToAsync(outStream);
                }
                else if (ext == ".pdf")
                {
                    // The QuestPDF license has to be set before the document is generated.
                    await using var outStream = await file.OpenWriteAsync();
                    
                    // QuestPDF требует указать лицензию (Community для некоммерческого или физлица)
                    QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;

                    QuestPDF.Fluent.Document.Create(doc =>
                    {
                        doc.Page(page =>
                        {
                            // Альбомная ориентация, чтобы уместить месяц по ширине
                            var baseSize = PageSizes.A4;
                            // Passing the height as the width and the width as the height turns A4
                            // into landscape.
                            page.Size(baseSize.Height, baseSize.Width, QuestPDF.Infrastructure.Unit.Point);
                            page.Margin(20, QuestPDF.Infrastructure.Unit.Point);
                            page.DefaultTextStyle(x => x.FontSize(11));

                            page.Content().Column(col =>
                            {
                                // The image is scaled to the page width; without the image, a grey
                                // note is printed instead.
                                if (pngTemp != null && File.Exists(pngTemp))
                                {
                                    col.Item().Image(pngTemp).FitWidth();
                                }
                                else
                                {
                                    col.Item().Text("Изображение календаря недоступно.").FontColor(QuestPDF.Helpers.Colors.Grey.Darken2);
                                }
                            });

                            // The footer prints "Стр. N / M" in 9-point text.
                            page.Footer().AlignRight().Text(t =>
                            {
                                t.Span("Стр. ").FontSize(9);
                                t.CurrentPageNumber().FontSize(9);
                                t.Span(" / ").FontSize(9);
                                t.TotalPages().FontSize(9);
                            });
                        });
                    }).GeneratePdf(outStream);
                }
                else if (ext == ".html" || ext == ".htm")
                {
                    await using var outStream = await file.OpenWriteAsync();
                    var sb = new StringBuilder();
                    // The title is HTML-encoded so that characters such as < or & in the name
                    // don't break the markup.
                    sb.Append("<html><head><meta charset=\"utf-8\"><title>")
                      .Append(WebUtility.HtmlEncode(displayTitle))
                      .Append("</title>")
                      .Append("<style>body{font-family:sans-serif;line-height:1.55} main{max-width:1280px;margin:0 auto;padding:10px} h2{text-align:center} img{max-width:100%;height:auto;border:1px solid #e0e0e0;border-radius:6px}</style>")
                      .Append("</head><body><main>");

                    if (pngTemp != null && File.Exists(pngTemp))
                    {
                        // Embedding the PNG as a base64 data URI keeps the page a single
                        // self-contained file.
                        var bytes = await File.ReadAllBytesAsync(pngTemp);
                        var b64 = Convert.ToBase64String(bytes);
                        sb.Append("<img alt=\"Календарь\" src=\"data:image/png;base64,")
                          .Append(b64)
                          .Append("\"/>");
                    }
                    else
                    {
                        sb.Append("<p><em>Изображение календаря недоступно.</em></p>");
                    }

                    sb.Append("</main></body></html>");
                    // leaveOpen keeps outStream open when the writer is disposed; the writer is
                    // disposed first, which flushes the text, and outStream after it.
                    await using var writer = new StreamWriter(outStream, Encoding.UTF8, leaveOpen: true);
                    await writer.WriteAsync(sb.ToString());
                }
                else // .txt и всё остальное по умолчанию в текст
                {
                    // The text file holds only the title, the month and the person, not the image.
                    await using var outStream = await file.OpenWriteAsync();
                    using var writer = new StreamWriter(outStream, Encoding.UTF8, leaveOpen: true);

                    await writer.WriteLineAsync(displayTitle);
                    // The underline matches the title length, up to 80 dashes.
                    await writer.WriteLineAsync(new string('-', Math.Min(80, displayTitle.Length)));
                    await writer.WriteLineAsync($"Месяц: {monthLabel}");
                    if (!string.IsNullOrWhiteSpace(_personName))
                        await writer.WriteLineAsync($"Персона: {_personName} ({_birthDate:dd.MM.yyyy})");
                    await writer.WriteLineAsync();

                    // Для TXT мы не встраиваем картинку — даём сообщение
                    await writer.WriteLineAsync("Визуальный календарь сохранён в виде изображения в PDF/HTML/PNG. В TXT изображение не встраивается.");
                }

                // Очищаем временный PNG
                if (pngTemp != null && File.Exists(pngTemp))
                    File.Delete(pngTemp);

            }
            catch (Exception ex)
            {
                // Any failure in this async void handler ends here and is shown to the user
                // instead of escaping the event. The temporary image is removed first.
                if (pngTemp != null && File.Exists(pngTemp))
                    File.Delete(pngTemp);
                // Shows the error message in a modal dialog owned by this window; the handler
                // waits until the dialog is closed.
                var info = new InfoDialogWindow();
                info.SetContent("Ошибка", "Не удалось сохранить файл: " + ex.Message);
                await info.ShowDialog(this);
            }
        }

        // Рендер полного содержимого календаря в PNG (временный файл)
        private async Task<string?> RenderFullCalendarToPngTempAsync(int targetWidth)
        {
            // Any failure while building, laying out, rendering or writing returns null instead of
            // an exception; callers then show a placeholder or report an error.
            try
            {
                // A fresh control tree, separate from the window's own grid, lets the export use
                // larger sizes.
                var visual = BuildExportVisual();

                // Предварительный layout под нужную ширину
                visual.Width = targetWidth;
                // The width is fixed and the height unlimited, so the measured height follows the
                // content.
                visual.Measure(new Size(targetWidth, double.PositiveInfinity));
                var desired = visual.DesiredSize;
                // Falls back to the target width when measuring gives no usable width.
                if (double.IsNaN(desired.Width) || double.IsInfinity(desired.Width) || desired.Width <= 0)
                    desired = new Size(targetWidth, desired.Height);

                // The tree is never attached to a window, so layout is run by hand here before
                // rendering.
                visual.Arrange(new Rect(0, 0, desired.Width, desired.Height));
                visual.UpdateLayout();

                // Rounded up to whole pixels, with minimums of 600 × 400. Example: 1800 × 1234.4
                // becomes 1800 × 1235.
                int w = (int)Math.Ceiling(desired.Width);
                int h = (int)Math.Ceiling(desired.Height);
                if (w < 600) w = 600;
                if (h < 400) h = 400;

                // At 96 DPI, one device-independent unit equals one pixel.
                using var rtb = new RenderTargetBitmap(new PixelSize(w, h), new Avalonia.Vector(96, 96));
                // Subpixel text smears on the bitmap's transparent background, so labels are drawn greyscale.
                RenderOptions.SetTextRenderingMode(visual, TextRenderingMode.Antialias);
                rtb.Render(visual);

                // A new GUID in N format makes each temporary name unique, so repeated saves don't
                // overwrite each other's files.
                var tmpPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"calendar-{Guid.NewGuid():N}.png");
                // The file is closed before the path is returned, so the save branches can open it
                // again.
                await using (var fs = File.Open(tmpPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    rtb.Save(fs);
                }

                return tmpPath;
            }
            catch
            {
                return null;
            }
        }

        // Визуальный макет календаря для экспорта (заголовок + график + легенда + сетка дней)
        private Control BuildExportVisual()
        {
            var ru = new CultureInfo("ru-RU");

            // Same capitalisation as in RenderMonth, using the culture captured above.
            string CapFirst(string s)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    var cap = char.ToUpper(s[0], ru);
                    return cap + s[1..];
                }
                return s;
            }

            var monthName = CapFirst(_monthAnchor.ToString("MMMM yyyy", ru));
            var suffix = string.IsNullOrWhiteSpace(_personName)
                ? string.Empty
                : $" — {_personName}, {_birthDate:dd-MM-yyyy}";

            var root = new StackPanel { Spacing = 8, Margin = new Thickness(10) };

            // Заголовок
            root.Children.Add(new TextBlock
            {
                Text = monthName + suffix,
                FontSize = 20,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center
            });

            // График: фиксированная высота
            var chartContainer = new Border
            {
                CornerRadius = new CornerRadius(6),
                Background = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.Parse("#E0E0E0")),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(6)
            };

            // A separate chart instance with the same birth date and month start as the on-screen
            // chart.
            var exportChart = new MonthChartPreview
            {
                Height = 200,
                BirthDate = _birthDate,
                MonthStart = new DateTime(_monthAnchor.Year, _monthAnchor.Month, 1)
            };

            chartContainer.Child = exportChart;
            root.Children.Add(chartContainer);

            // Ритмы (крупнее легенда)
            var legend = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, VerticalAlignment = VerticalAlignment.Center };
            legend.Children.Add(new TextBlock { Text = "Ритмы:", VerticalAlignment = VerticalAlignment.Center });
            // Adds a 12-unit swatch and a label; ellipse selects a round swatch instead of a
            // square one.
            void AddLegend(string colorHex, string text, bool ellipse = false)
            {
                var sp = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
                if (!ellipse)
                {
                    sp.Children.Add(new Rectangle { Width = 12, Height = 12, Fill = new SolidColorBrush(Color.Parse(colorHex)) });
                }
                else
                {
                    sp.Children.Add(new Ellipse { Width = 12, Height = 12, Fill = new SolidColorBrush(Color.Parse(colorHex)) });
                }
                sp.Children.Add(new TextBlock { Text = text });
                legend.Children.Add(sp);
            }
            // These colors match the ones the bars use.
            AddLegend("#FF0000", "Физический");
            AddLegend("#228B22", "Эмоциональный");
            AddLegend("#59B8FF", "Интеллектуальный");
            AddLegend("#C71585", "Интуитивный");
            // Критические дни — желтая точка в легенде
            var critLegendDot = new Ellipse { Width = 12, Height = 12, Fill = new SolidColorBrush(Color.Parse("#FFC107")) };
            // The left margin sets the critical-day entry apart from the rhythm entries; its amber
            // matches the dots.
            legend.Children.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(20, 0, 0, 0),
                Children =
                {
                    critLegendDot,
                    new TextBlock { Text = "Критические дни" }
                }
            });
            root.Children.Add(legend);

            // Сетка календаря: шапка дней недели + общий UniformGrid 7x(rows)
            const int columns = 7;
            // Seven equal star columns line up with the seven columns of the day grid below.
            var week = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*,*,*"),
            };

            // Takes an optional hex color; weekend headings use the same red as weekend day
            // numbers.
            void AddWeekHeader(int col, string text, string? color = null)
            {
                var tb = new TextBlock
                {
                    Text = text,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center
                };
                if (!string.IsNullOrEmpty(color))
                    tb.Foreground = new SolidColorBrush(Color.Parse(color!));
                Grid.SetColumn(tb, col);
                week.Children.Add(tb);
            }

            // Пн ... Вс
            AddWeekHeader(0, "Пн");
            AddWeekHeader(1, "Вт");
            AddWeekHeader(2, "Ср");
            AddWeekHeader(3, "Чт");
            AddWeekHeader(4, "Пт");
            AddWeekHeader(5, "Сб", color: "#B91C1C");
            AddWeekHeader(6, "Вс", color: "#B91C1C");
            root.Children.Add(week);

            // Общий грид с днями
            var gridHost = new UniformGrid { Columns = columns };

            // Same row and position math as RenderMonth, so the export grid matches the screen
            // layout.
            int daysInMonth = DateTime.DaysInMonth(_monthAnchor.Year, _monthAnchor.Month);
            var firstDay = new DateTime(_monthAnchor.Year, _monthAnchor.Month, 1);
            int firstDayOfWeek = ((int)firstDay.DayOfWeek + 6) % 7; // Пн=0
            int rows = (firstDayOfWeek + daysInMonth + 6) / 7;
            if (rows < 5) rows = 5;
            gridHost.Rows = rows;

            int totalCells = rows * columns;
            for (int i = 0; i < totalCells; i++)
            {
                gridHost.Children.Add(BuildEmptyCell());
            }

            for (int day = 1; day <= daysInMonth; day++)
            {
                int position = firstDayOfWeek + (day - 1);
                if (position >= 0 && position < totalCells)
                {
                    var cellDate = new DateTime(_monthAnchor.Year, _monthAnchor.Month, day);
                    // Export cells replace the blank placeholders, as on screen.
                    gridHost.Children[position] = BuildDayCellExport(cellDate);
                }
            }

            root.Children.Add(gridHost);

            return root;
        }

        // Ячейка дня для экспорта: крупнее номер, экспортные столбики, внутренний отступ
        private Control BuildDayCellExport(DateTime date)
        {
            bool isToday = date.Date == DateTime.Today;
            bool isWeekend = date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;

            // Номер дня крупнее
            var dayNum = new TextBlock
            {
                Text = date.Day.ToString(),
                FontWeight = isToday ? FontWeight.Bold : FontWeight.Normal,
                Foreground = isWeekend ? new SolidColorBrush(Color.Parse("#B91C1C")) : Brushes.Black,
                HorizontalAlignment = HorizontalAlignment.Left,
                TextAlignment = TextAlignment.Left,
                FontSize = 14,
                Margin = new Thickness(6, 0, 0, 0)
            };

            // The emoji builder is shared with the screen, so its size follows the platform here
            // too.
            var icon = BuildWeatherIcon(date);
            var minis = BuildMiniBarsExport(date);

            var headerRow = new Grid();
            headerRow.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            headerRow.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            Grid.SetColumn(dayNum, 0);
            Grid.SetColumn(icon, 1);
            headerRow.Children.Add(dayNum);
            headerRow.Children.Add(icon);

            var dotsInline = BuildCriticalDotsInline(date);
            if (dotsInline != null)
            {
                headerRow.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                Grid.SetColumn(dotsInline, 2);
                headerRow.Children.Add(dotsInline);
            }

            var border = new Border
            {
                BorderBrush = new SolidColorBrush(Color.Parse(isToday ? "#4F46E5" : "#E0E0E0")),
                BorderThickness = new Thickness(isToday ? 2 : 1)
            };

            var stack = new StackPanel { Spacing = 6 };
            stack.Children.Add(headerRow);
            stack.Children.Add(minis);
            border.Child = stack;
            // Минимальная обводка для печати
            border.Padding = new Thickness(4);
            border.Classes.Add("Cell");

            return border;
        }

        // Построитель строки с ритмами для экспорта (крупнее столбики)
        private Control BuildMiniBarsExport(DateTime date)
        {
            // Same "no data" label as on screen, one point larger.
            if (_birthDate == DateTime.MinValue)
            {
                return new TextBlock
                {
                    Text = "Нет данных",
                    FontSize = 11,
                    Foreground = new SolidColorBrush(Color.Parse("#888"))
                };
            }

            var (physical, emotional, intellectual, intuitive) = Compute(date, _birthDate);

            // Размеры столбиков для экспорта
            double maxH = 60, left = 4, barW = 18, gap = 10;

            // Bar x positions are 4, 32, 60 and 88 with width 18, so the last bar ends at 106
            // inside the 150-wide canvas; bars stand on y = 72 and reach up to y = 12.
            var canvas = new Canvas { Width = 150, Height = 80 }; // +размер для экспорта
            canvas.Background = Brushes.Transparent;

            double bottom = 72; // больше внизу

            static double Normalize(double v) => (v + 1.0) / 2.0;

            static int PeriodOf(int idx) => idx switch
            {
                0 => 23,
                1 => 28,
                2 => 33,
                3 => 38,
                _ => 0
            };

            int DayInCycle(DateTime d, int period)
            {
                if (period <= 0) return 0;
                // Same wrap-around as on screen: negative differences are shifted into 1…period.
                return (int)((((d.Date - _birthDate.Date).TotalDays % period) + period) % period) + 1;
            }

            static string RhythmName(int idx) => idx switch
            {
                0 => "Физический",
                1 => "Эмоциональный",
                2 => "Интеллектуальный",
                3 => "Интуитивный",
                _ => ""
            };

            void AddBarExport(int index, double val, string hex)
            {
                double t = Math.Clamp(Normalize(val), 0.0, 1.0);
                // Uses a 3-unit floor. Example: val -1 gives t 0 and a 3-unit bar at y 69; val 1
                // gives a 60-unit bar at y 12.
                double h = Math.Max(3.0, t * maxH);
                double x = left + index * (barW + gap);
                double y = bottom - h;

                var rect = new Rectangle
                {
                    Width = barW,
                    Height = h,
                    Fill = new SolidColorBrush(Color.Parse(hex))
                };
                rect.IsHitTestVisible = true;
                rect.Cursor = new Cursor(StandardCursorType.Hand);

                int period = PeriodOf(index);
                int dayInCycle = period > 0 ? DayInCycle(date, period) : 0;
                string cycle = period > 0 ? $", день {dayInCycle}/{period}" : string.Empty;
                // Same hover text format as the on-screen bars.
                AttachHover(rect, $"{RhythmName(index)}: {Math.Round(t * 100)}% (v={val:0.00}){cycle}");

                Canvas.SetLeft(rect, x);
                Canvas.SetTop(rect, y);
                canvas.Children.Add(rect);
            }

            AddBarExport(0, physical, "#FF0000");          // красный
            AddBarExport(1, emotional, "#228B22");         // зеленый
            AddBarExport(2, intellectual, "#59B8FF");      // голубой
            AddBarExport(3, intuitive, "#C71585");         // розовый

            return canvas;
        }
    }
}
