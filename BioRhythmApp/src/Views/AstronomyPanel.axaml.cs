/*
 * Hosts four astronomy sub-views (lunar, Mercury, biosphere, solar) behind a row of sub-tab
 * buttons and passes dates down to them. The constructor loads the XAML, looks up the buttons and
 * bordered panels by name, then opens the moon tab. Each click handler recolours the buttons and
 * calls ShowPanel, which shows the chosen panel, hides the rest and reports whether the solar tab
 * is showing. SetAnchorDate and SetPersonBirthDate forward values to whichever child views can be
 * found and skip any that are absent.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System;

namespace BioRhythmApp.Views
{
    public partial class AstronomyPanel : UserControl
    {
        // Видимые ссылки на контролы суб-вкладок (inner)
        private Button? _moonTabBtn;
        private Button? _mercuryTabBtn;
        private Button? _bioTabBtn;
        private Button? _solarTabBtn;
        private Border? _moonPanel;
        private Border? _mercuryPanel;
        private Border? _bioPanel;
        private Border? _solarPanel;

        /// <summary>
        /// These properties search the tree by name on every access instead of caching, and return
        /// null when the named control is not there.
        /// </summary>
        public LunarPanel? Lunar           => this.FindControl<LunarPanel>("LunarPanelControl");
        public MercuryView? Mercury        => this.FindControl<MercuryView>("MercuryPanelControl");
        public BiosphereTab? Biosphere     => this.FindControl<BiosphereTab>("BiospherePanelControl");
        public SolarPanel? Solar           => this.FindControl<SolarPanel>("SolarPanelControl");

        private DateOnly _anchorDate = DateOnly.FromDateTime(DateTime.Today);

        /// <summary>
        /// Active state is read from panel visibility, so a panel that was not found always reports
        /// false.
        /// </summary>
        public bool IsMercuryTabActive => _mercuryPanel?.IsVisible == true;
        public bool IsMoonTabActive    => _moonPanel?.IsVisible == true;
        public bool IsBioTabActive     => _bioPanel?.IsVisible == true;
        public bool IsSolarTabActive   => _solarPanel?.IsVisible == true;

        /// <summary>Вызывается когда пользователь переключает суб-вкладки</summary>
        public event Action<bool>? SolarTabActiveChanged;

        public AstronomyPanel()
        {
            // Must run before the lookups below, because FindControl only finds controls after the
            // XAML tree is loaded.
            InitializeComponent();

            _moonTabBtn    = this.FindControl<Button>("MoonTabBtn");
            _mercuryTabBtn = this.FindControl<Button>("MercuryTabBtn");
            _bioTabBtn     = this.FindControl<Button>("BioTabBtn");
            _solarTabBtn   = this.FindControl<Button>("SolarTabBtn");

            _moonPanel    = this.FindControl<Border>("MoonPanel");
            _mercuryPanel = this.FindControl<Border>("MercuryPanel");
            _bioPanel     = this.FindControl<Border>("BioPanel");
            _solarPanel   = this.FindControl<Border>("SolarPanel");

            // This raises SolarTabActiveChanged(false) inside the constructor, before any outside
            // code can subscribe.
            ShowPanel(moon: true, mercury: false, bio: false, solar: false);
            if (_moonTabBtn != null) HighlightSubTab(_moonTabBtn);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public void SetAnchorDate(DateTime date)
        {
            _anchorDate = DateOnly.FromDateTime(date);
            // Lunar gets the full DateTime through a property, Mercury and Biosphere get only its
            // date part, and Solar gets the DateTime.
            if (Lunar != null) Lunar.AnchorDate = date;
            Mercury?.SetAnchorDate(DateOnly.FromDateTime(date));
            Biosphere?.SetAnchorDate(DateOnly.FromDateTime(date));
            Solar?.SetDate(date);
        }

        /// <summary>
        /// Only Lunar, Mercury and Solar receive the birth date; Biosphere is not given one here.
        /// </summary>
        public void SetPersonBirthDate(DateTime birthDate)
        {
            if (Lunar != null) Lunar.PersonBirthDate = birthDate;
            Mercury?.SetPersonBirthDate(DateOnly.FromDateTime(birthDate));
            Solar?.SetPerson("", birthDate);
        }

        // ── Обработчики суб-вкладок ───────────────────────────────────────────
        private void OnMoonSubTabClick(object sender, RoutedEventArgs e)
        {
            // A missing button only skips the highlighting; the panel still switches.
            if (_moonTabBtn != null) HighlightSubTab(_moonTabBtn);
            ShowPanel(moon: true, mercury: false, bio: false, solar: false);
        }

        private void OnMercurySubTabClick(object sender, RoutedEventArgs e)
        {
            if (_mercuryTabBtn != null) HighlightSubTab(_mercuryTabBtn);
            ShowPanel(moon: false, mercury: true, bio: false, solar: false);
        }

        private void OnBioSubTabClick(object sender, RoutedEventArgs e)
        {
            if (_bioTabBtn != null) HighlightSubTab(_bioTabBtn);
            ShowPanel(moon: false, mercury: false, bio: true, solar: false);
        }

        private void OnSolarSubTabClick(object sender, RoutedEventArgs e)
        {
            if (_solarTabBtn != null) HighlightSubTab(_solarTabBtn);
            ShowPanel(moon: false, mercury: false, bio: false, solar: true);
        }

        private void ShowPanel(bool moon, bool mercury, bool bio, bool solar)
        {
            if (_moonPanel    != null) _moonPanel.IsVisible    = moon;
            if (_mercuryPanel != null) _mercuryPanel.IsVisible = mercury;
            if (_bioPanel     != null) _bioPanel.IsVisible     = bio;
            if (_solarPanel   != null) _solarPanel.IsVisible   = solar;
            // Fires on every switch, not only on changes, so moving from moon to Mercury sends
            // false again.
            SolarTabActiveChanged?.Invoke(solar);
        }

        private void HighlightSubTab(Button active)
        {
            // Buttons are compared by reference, so the clicked one gets the active colour and
            // each other found button the inactive one.
            if (_moonTabBtn    != null) SetSubTabActive(_moonTabBtn,    active == _moonTabBtn);
            if (_mercuryTabBtn != null) SetSubTabActive(_mercuryTabBtn, active == _mercuryTabBtn);
            if (_bioTabBtn     != null) SetSubTabActive(_bioTabBtn,     active == _bioTabBtn);
            if (_solarTabBtn   != null) SetSubTabActive(_solarTabBtn,   active == _solarTabBtn);
        }

        public void RefreshBiosphereAfterSettings()
        {
            // Delegates to the biosphere view and does nothing if it is not found.
            Biosphere?.RefreshModelAfterSettings();
        }

        internal static void SetSubTabActive(Button button, bool isActive)
        {
            // A fresh brush is parsed from hex on every call: light blue for the active tab, light
            // grey otherwise.
            button.Background = isActive
                ? new SolidColorBrush(Color.Parse("#DDE8FF"))
                : new SolidColorBrush(Color.Parse("#F0F0F0"));
            // Set to black in both states, so the text colour never depends on which tab is
            // active.
            button.Foreground = Brushes.Black;
        }
    }
}
