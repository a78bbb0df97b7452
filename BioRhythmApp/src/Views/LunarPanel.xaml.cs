/*
 * Code-behind for a moon panel that is its own binding source, exposing phase, illumination, age,
 * influence and event texts. After construction it shows placeholders, fetches the current moon
 * phase, applies it, then builds events for today. Any failure replaces everything with n/a and
 * error texts. Scalar properties post change notifications through the UI dispatcher, while the
 * two collections are changed directly by the calling code.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Threading;
using BioRhythmApp.Helpers;
using BioRhythmApp.Services;

namespace BioRhythmApp.Views
{
    public partial class LunarPanel : UserControl, INotifyPropertyChanged
    {
        // Заголовок фазы (на основе текущего состояния Луны)
        private string _phaseTitle = string.Empty;
        public string PhaseTitle
        {
            get => _phaseTitle;
            set
            {
                // Setters skip equal values, so assigning the same text queues no notification.
                if (_phaseTitle == value) return;
                _phaseTitle = value;
                OnPropertyChanged(nameof(PhaseTitle));
            }
        }

        // Строка освещённости
        private string _illumLine = string.Empty;
        public string IllumLine
        {
            get => _illumLine;
            set
            {
                if (_illumLine == value) return;
                _illumLine = value;
                OnPropertyChanged(nameof(IllumLine));
            }
        }

        // Строка возраста
        private string _ageLine = string.Empty;
        public string AgeLine
        {
            get => _ageLine;
            set
            {
                if (_ageLine == value) return;
                _ageLine = value;
                OnPropertyChanged(nameof(AgeLine));
            }
        }

        // Заголовок блока событий
        private string _eventsHeader = "СОБЫТИЯ (±30 ДНЕЙ)";
        public string EventsHeader
        {
            get => _eventsHeader;
            set
            {
                if (_eventsHeader == value) return;
                _eventsHeader = value;
                OnPropertyChanged(nameof(EventsHeader));
            }
        }

        // Динамический список событий для выбранной даты
        public ObservableCollection<string> Events { get; } = new();

        // Влияние Луны на человека (динамический список)
        public ObservableCollection<string> Influence { get; } = new();

        // Заголовок строки "КАДР"
        private string _currentCaption = string.Empty;
        public string CurrentCaption
        {
            get => _currentCaption;
            set
            {
                if (_currentCaption == value) return;
                _currentCaption = value;
                OnPropertyChanged(nameof(CurrentCaption));
            }
        }

        public LunarPanel()
        {
            InitializeComponent();
            DataContext = this;
            // The load task is discarded rather than awaited, so the constructor returns before
            // any data is loaded.
            _ = LoadPlaceholdersAsync();
        }

        /// <summary>
        /// Загружает заглушки так же, как и другие панели Луны/События, задержкой
        /// для стабильности и корректной прокрутки.
        /// </summary>
        private async System.Threading.Tasks.Task LoadPlaceholdersAsync()
        {
            PhaseTitle = "ЗАГРУЗКА...";
            CurrentCaption = "КАДР";
            IllumLine = "Освещённость: …";
            AgeLine = "Возраст: …";
            Influence.Clear();
            Influence.Add("Влияние: …");

            // Animator stays disabled for the whole load and is re-enabled in finally, whether the
            // fetch succeeded or failed.
            Animator.IsEnabled = false;

            try
            {
                await System.Threading.Tasks.Task.Delay(120);

                // An exception from the delay, the phase fetch, applying it or building events
                // lands in the catch below.
                var result = await LunarPhaseService.GetCurrentMoonPhaseAsync();
                ApplyLunarResult(result);

                // события (по умолчанию сегодня)
                await UpdateEventsAsync(DateOnly.FromDateTime(DateTime.Today));
            }
            catch
            {
                PhaseTitle = "ОШИБКА";
                CurrentCaption = "КАДР";
                IllumLine = "Освещённость: n/a";
                AgeLine = "Возраст: n/a";
                Influence.Clear();
                Influence.Add("Влияние: n/a");

                Events.Clear();
                Events.Add("Ошибка загрузки событий");
            }
            finally
            {
                Animator.IsEnabled = true;
            }
        }

        private void ApplyLunarResult(LunarPhaseResult result)
        {
            PhaseTitle = result.PhaseEmoji + " " + result.PhaseTitle;
            // The "0.0" format uses the current culture, so the decimal separator follows the
            // user's locale, e.g. 57.3 or 57,3.
            IllumLine = "Освещённость: " + result.Illumination.ToString("0.0") + "%";

            // Rounds half up: an age of 3.5 gives 4, and 3.49 gives 3.
            var ageRounded = (int)Math.Floor(result.Age + 0.5);
            AgeLine = "Возраст: " + ageRounded + " дня(ей)";

            // Influence is replaced rather than appended to, so the placeholder line is removed.
            Influence.Clear();
            foreach (var line in result.Influence)
                Influence.Add(line);
        }

        /// <summary>
        /// Public so callers can rebuild events for another date. It shows a loading line and
        /// yields for 50 ms. It then replaces that line with the built list, or with a single "not
        /// found" line when the list is empty.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateEventsAsync(DateOnly date)
        {
            Events.Clear();
            Events.Add("Загрузка событий…");

            await System.Threading.Tasks.Task.Delay(50); // даём UI перерисоваться

            var list = LunarEventsService.BuildEvents(date);

            Events.Clear();
            if (list.Count == 0)
            {
                Events.Add("Событий не найдено");
                return;
            }

            foreach (var line in list)
                Events.Add(line);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            // Posting defers the event to a later UI-thread pass, so listeners run after the
            // setter returns, even when it is called on the UI thread.
            Dispatcher.UIThread.Post(() =>
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name))
            );
        }
    }
}
