/*
 * Holds a calculation date in a date picker and tells listeners about each new date through
 * CalculationDateChanged. The picker's change event, the CalculationDate setter and the navigation
 * handlers all end in RaiseChange, which always passes a date with no time part.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace BioRhythmApp.Views
{
    public partial class DatePanel : UserControl
    {
        public event EventHandler<DateTime> CalculationDateChanged;

        public DatePanel()
        {
            InitializeComponent();
            CalcDatePicker.SelectedDate = DateTime.Today;
            // Subscribing after the first assignment keeps that assignment from reaching
            // OnPickerChanged.
            CalcDatePicker.SelectedDateChanged += OnPickerChanged;

            RaiseChange(DateTime.Today);
        }

        public DateTime CalculationDate
        {
            // A cleared picker reads as today rather than null.
            get => CalcDatePicker.SelectedDate?.Date ?? DateTime.Today;
            set
            {
                var v = value.Date;
                CalcDatePicker.SelectedDate = v;
                RaiseChange(v);
            }
        }

        private void OnPickerChanged(object sender, DatePickerSelectedValueChangedEventArgs e)
        {
            // A cleared picker raises nothing, so listeners keep the last date.
            if (CalcDatePicker.SelectedDate.HasValue)
                RaiseChange(CalcDatePicker.SelectedDate.Value.Date);
        }

        private void OnToday(object sender, RoutedEventArgs e) => CalculationDate = DateTime.Today;
        /// <summary>
        /// AddMonths clamps to the month's last day, so 31 March steps back to 28 or 29 February.
        /// </summary>
        private void OnPrevMonth(object sender, RoutedEventArgs e) => CalculationDate = CalculationDate.AddMonths(-1);
        private void OnPrevDay(object sender, RoutedEventArgs e) => CalculationDate = CalculationDate.AddDays(-1);
        private void OnNextDay(object sender, RoutedEventArgs e) => CalculationDate = CalculationDate.AddDays(1);
        private void OnNextMonth(object sender, RoutedEventArgs e) => CalculationDate = CalculationDate.AddMonths(1);

        private void RaiseChange(DateTime date) => CalculationDateChanged?.Invoke(this, date);
    }
}
