/*
 * Code-behind for the Mercury view, which binds to itself. It holds fixed introductory text and a
 * list of facts about the retrograde cycle. It also exposes event and influence collections and
 * two notifying properties, a caption and a retrograde flag. Change notifications are posted to
 * the UI dispatcher rather than raised inline.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Threading;
using BioRhythmApp.Helpers;

namespace BioRhythmApp.Views
{
    public partial class MercuryView : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Posting queues the notification, so a bound control updates after the setter returns and
        /// reads the value the property holds at that time.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            Dispatcher.UIThread.Post(() =>
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name))
            );
        }

        // Заголовок для блока "Влияние на человека"
        public string InfluenceTitle => "ВЛИЯНИЕ НА ЧЕЛОВЕКА";

        // Заголовок строки "КАДР"
        private string _currentCaption = string.Empty;
        public string CurrentCaption
        {
            get => _currentCaption;
            // The setter is private, so only code inside this class can change the caption. Equal
            // values raise nothing.
            private set
            {
                if (_currentCaption == value) return;
                _currentCaption = value;
                OnPropertyChanged(nameof(CurrentCaption));
            }
        }
        
        /// <summary>
        /// These collections are get-only, so bindings keep the same instance. Content changes
        /// reach the view through the collection's own notifications, not PropertyChanged.
        /// </summary>
        public ObservableCollection<string> Events { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> Influence { get; } = new ObservableCollection<string>();

        // Вводный абзац про ретроградный период (без дат - они в событиях).
        public string Intro { get; }
    = "Меркурий — самая быстрая планета: он то уходит в утренние лучи Солнца, то становится вечерней звездой. " +
      "Именно поэтому в жизни мы так часто слышим слова «сбои» и «помехи»: Меркурий управляет обменом информации — " +
      "от простых ситуаций (текст, уведомления, ключи, накладки) до речи, мыслей и настроения. Он же влияет на обменные процессы в теле: " +
      "дыхание, кровь, тканевый газообмен и выведение продуктов распада. В «зеркальный» период эти речевые, логистические и обменные процессы становятся менее предсказуемыми.";

        // Отдельные факты для отображения списком
        public ObservableCollection<string> Facts { get; }
    = new ObservableCollection<string>
      {
        "Период ретрограда состоит из 4 фаз: РЕТРОГРАД → ПОСТ-РЕТРОГРАД → ПРЕ-ТЕНЬ ВХОД → ВХОД В ЭПОХУ ТЕНИ.",
        "В верхней части страницы указаны даты входа Меркурия в ретроградный период и выхода из него по таблице МЕРКУРИЙ В ТЕНИ.",
        "Сам RETROGRADE-меркурий — короткий, 20-дневный интервал, центрированный вокруг даты входа Меркурия в ретроградный период.",
        "В рамках 21-дневного сегмента Меркурий проходит расстояние в 6 знаков зодиака, двигаясь без остановок, с разной скоростью — не быстрее мушиного жеста.",
        "Если планета на старте сегмента «теневого» периода стояла в зодиаке, например, на 15 градусов Льва, то на момент окончания «теневого» периода она будет стоять на 15 градусов Стрельца — в двух днях от Весов, куда обычно возвращается нормально двигающийся Меркурий.",
        "Таким образом, на первом и последнем днях «теневого» периода прогресс планеты достигает высшей точки. На Луне прогресс до «тени» практически отсутствует, так же как и прогресс после."
      };

        
        public MercuryView()
        {
            InitializeComponent();
            // Setting DataContext to the control itself makes bindings in its XAML resolve against
            // these properties.
            DataContext = this;
        }
        public bool IsRetrogradeNow
        {
            get => _isRetrogradeNow;
            // Notifies only on an actual change, so setting the current value again has no effect
            // on bound triggers.
            set { if (_isRetrogradeNow != value) { _isRetrogradeNow = value; OnPropertyChanged(nameof(IsRetrogradeNow)); } }
        }
        private bool _isRetrogradeNow;
    }
}
