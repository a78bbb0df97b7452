/*
 * Bindable state for a solar activity panel: status, Kp index, solar wind, proton density, flare
 * and activity texts, two colour brushes, recommendation and forecast lists, and a fixed list of
 * biological effect notes. Each scalar starts with a loading or n/a placeholder until a caller
 * assigns real values. Every setter notifies only on change, posting the event to the UI
 * dispatcher.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace BioRhythmApp.Views
{
    public partial class SolarPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Placeholders like this one are what bindings show before the first update arrives.
        /// </summary>
        private string _currentStatus = "Загрузка…";
        public string CurrentStatus
        {
            get => _currentStatus;
            // String comparison is by value, so re-assigning identical text queues nothing.
            set { if (_currentStatus != value) { _currentStatus = value; OnPropertyChanged(nameof(CurrentStatus)); } }
        }

        private string _lastUpdatedText = "Обновление: …";
        public string LastUpdatedText
        {
            get => _lastUpdatedText;
            set { if (_lastUpdatedText != value) { _lastUpdatedText = value; OnPropertyChanged(nameof(LastUpdatedText)); } }
        }

        private string _kpIndexText = "n/a";
        public string KpIndexText
        {
            get => _kpIndexText;
            set { if (_kpIndexText != value) { _kpIndexText = value; OnPropertyChanged(nameof(KpIndexText)); } }
        }

        private IBrush? _kpIndexColor = Brushes.Gray;
        public IBrush KpIndexColor
        {
            // A null assignment is stored, but the getter reports Gray, so bound views never
            // receive a null brush.
            get => _kpIndexColor ?? Brushes.Gray;
            // Brushes are compared through the IBrush interface, which uses reference equality, so
            // a new brush of the same colour still raises a notification.
            set { if (_kpIndexColor != value) { _kpIndexColor = value; OnPropertyChanged(nameof(KpIndexColor)); } }
        }

        private string _solarWindText = "n/a";
        public string SolarWindText
        {
            get => _solarWindText;
            set { if (_solarWindText != value) { _solarWindText = value; OnPropertyChanged(nameof(SolarWindText)); } }
        }

        private string _protonDensityText = "n/a";
        public string ProtonDensityText
        {
            get => _protonDensityText;
            set { if (_protonDensityText != value) { _protonDensityText = value; OnPropertyChanged(nameof(ProtonDensityText)); } }
        }

        private string _lastFlareText = "n/a";
        public string LastFlareText
        {
            get => _lastFlareText;
            set { if (_lastFlareText != value) { _lastFlareText = value; OnPropertyChanged(nameof(LastFlareText)); } }
        }

        private string _sourceFooterText = "Источники данных:";
        public string SourceFooterText
        {
            get => _sourceFooterText;
            set { if (_sourceFooterText != value) { _sourceFooterText = value; OnPropertyChanged(nameof(SourceFooterText)); } }
        }

        private IBrush? _activityLevelColor = Brushes.Gray;
        public IBrush ActivityLevelColor
        {
            // Uses the same Gray fallback and reference comparison as KpIndexColor.
            get => _activityLevelColor ?? Brushes.Gray;
            set { if (_activityLevelColor != value) { _activityLevelColor = value; OnPropertyChanged(nameof(ActivityLevelColor)); } }
        }

        private string _activityLevelText = "n/a";
        public string ActivityLevelText
        {
            get => _activityLevelText;
            set { if (_activityLevelText != value) { _activityLevelText = value; OnPropertyChanged(nameof(ActivityLevelText)); } }
        }

        private string _activityDescription = "n/a";
        public string ActivityDescription
        {
            get => _activityDescription;
            set { if (_activityDescription != value) { _activityDescription = value; OnPropertyChanged(nameof(ActivityDescription)); } }
        }

        /// <summary>
        /// These two lists start empty and are get-only, so callers fill them in place and the view
        /// follows the collection's own change events.
        /// </summary>
        public ObservableCollection<string> Recommendations { get; } = new();
        public ObservableCollection<string> ForecastLines { get; } = new();

        private string _forecastSourceText = "Источник: …";
        public string ForecastSourceText
        {
            get => _forecastSourceText;
            set { if (_forecastSourceText != value) { _forecastSourceText = value; OnPropertyChanged(nameof(ForecastSourceText)); } }
        }

        // Биологический эффект солнечной активности (короткие тезисы).
        public ObservableCollection<string> BiologicalEffects { get; } =
            new ObservableCollection<string>
            {
                        "• Повышение Kp и солнечного ветра ↔ возможны изменения частоты пульса, тревожности, нарушения сна.",
                        "• Высокая активность (Kp ≥ 5–7) чаще совпадает с магнитными бурями: чувствительные люди отмечают слабость, головную боль, суточные колебания.",
                        "• У многих эффект короткий: 24–48 часов после наиболее сильных выбросов.",
                        "• Среди простуд нет выраженного пика исключительно из-за активности Солнца - комфортная температура и влажность вносят бо́льший вклад."
            };

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Posting instead of invoking means several quick assignments queue several notifications.
        /// Each one reads the property's value when it runs, not the value at assignment time.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            Dispatcher.UIThread.Post(() =>
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name))
            );
        }
    }
}
