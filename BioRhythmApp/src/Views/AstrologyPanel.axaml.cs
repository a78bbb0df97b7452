/*
 * Code-behind for an Avalonia user control that shows an astrology profile on three sub-tabs:
 * zodiac, druid tree and sign compatibility. A profile comes in through SetPerson or through a
 * ReactiveUI subscription on the view model's SelectedPerson. Either way
 * AstrologyHelper.CalculateProfile computes it, and the result fills named text blocks, a
 * psychotype line built from inline runs, and a zodiac icon loaded from embedded assets. The
 * compatibility panel is filled at the same moment from a hard-coded table keyed by sign. Tab
 * clicks switch panel visibility and button brushes together and mirror the choice in the
 * Is*Active properties, while info buttons open separate windows whose text and image come from
 * embedded assets with fallbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using BioRhythmApp.Helpers;
using BioRhythmApp.Models;
using BioRhythmApp.ViewModels;
using ReactiveUI;

namespace BioRhythmApp.Views
{
    public partial class AstrologyPanel : UserControl
    {
        /// <summary>
        /// Holds the current SelectedPerson subscription so HookViewModel can dispose it before
        /// subscribing again. It stays null until an AstrologyViewModel is found as DataContext.
        /// </summary>
        private IDisposable? _vmSub;
        /// <summary>
        /// Birth date of the person last delivered by the view model subscription; SetPerson leaves
        /// it untouched. GetCompatibilityForCurrentZodiac falls back to it when the zodiac label
        /// yields no sign.
        /// </summary>
        private DateTime? _lastPersonBirthDate;

        /// <summary>
        /// These mirror which sub-panel is visible, and only ShowPanel writes them after
        /// construction. IsZodiacActive starts true to agree with the zodiac tab the constructor
        /// selects.
        /// </summary>
        public bool IsDruidsActive { get; private set; }
        public bool IsCompatActive { get; private set; }
        public bool IsZodiacActive { get; private set; } = true;

        public AstrologyPanel()
        {
            // Must come first, because the named controls used by every following call are
            // assigned inside it.
            InitializeComponent();

            // Start on the zodiac tab: its button is highlighted and the druid and compatibility
            // panels are hidden.
            HighlightSubTab(ZodiacTabBtn);
            ShowPanel(zodiac: true, druids: false, compat: false);
            // Resubscribe on every DataContext change so the panel always follows the view model
            // it is currently bound to.
            DataContextChanged += (_, __) => HookViewModel();
            // Hook once right away as well, covering a DataContext that is already present; the
            // handler above only reacts to later changes.
            HookViewModel();
        }

        /// <summary>
        /// Fills the panel straight from a birth date, bypassing the view model. The name argument
        /// is not read. Unlike the subscription path, everything runs synchronously on the caller's
        /// thread and _lastPersonBirthDate is not updated.
        /// </summary>
        public void SetPerson(string name, DateTime birthDate)
        {
            var prof = AstrologyHelper.CalculateProfile(birthDate);
            ApplyProfileToUi(prof);
            ApplyCompatibilityForZodiac(prof.Zodiac);
        }

        /// <summary>
        /// Replaces the SelectedPerson subscription. Disposing first keeps a previous view model
        /// from pushing its people into this panel after DataContext has moved on. If the new
        /// DataContext is not an AstrologyViewModel, null included, the panel stops listening and
        /// keeps whatever it last displayed.
        /// </summary>
        private void HookViewModel()
        {
            _vmSub?.Dispose();

            if (DataContext is not AstrologyViewModel vm)
                return;

            // WhenAnyValue emits the current SelectedPerson as soon as it is subscribed and then
            // every change. Null selections are filtered out, so clearing the selection leaves the
            // previous profile on screen rather than blanking it.
            _vmSub = vm
                .WhenAnyValue(x => x.SelectedPerson)
                .Where(p => p != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(p =>
                {
                    // The null-forgiving operator is backed by the Where filter above, which lets
                    // no null through.
                    var birth = p!.BirthDate;
                    // Stored here so GetCompatibilityForCurrentZodiac can recompute the sign later
                    // if the zodiac label is empty.
                    _lastPersonBirthDate = birth;
                    // The profile is computed before the Post, so only the control assignments are
                    // deferred to the queued callback.
                    var prof = AstrologyHelper.CalculateProfile(birth);

                    // Queues the UI writes on the dispatcher; they run after the work already
                    // queued there, even though ObserveOn has already delivered this value on the
                    // main scheduler.
                    Dispatcher.UIThread.Post(() =>
                    {
                        // From here until the compatibility call, the assignments match
                        // ApplyProfileToUi field for field. A change to how one field is displayed
                        // has to be made in both places, or SetPerson and the view model path will
                        // render differently.
                        ZodiacNameText.Text = $"Знак Зодиака: {prof.Zodiac}";

                        var tempPhrase = AstrologyHelper.GetTemperamentAccentPhrase(prof.Zodiac);
                        ZodiacTemperamentText.Text = string.IsNullOrWhiteSpace(tempPhrase)
                            ? $"Темперамент: {prof.Temperament}"
                            : $"Темперамент: {prof.Temperament} {tempPhrase}";

                        var tempNote = AstrologyHelper.GetTemperamentAccentNote(prof.Zodiac, prof.Temperament);
                        var details = new List<string>();

                        if (!string.IsNullOrWhiteSpace(tempNote))
                            details.Add(tempNote);

                        var traits = AstrologyHelper.GetZodiacTraits(prof.Zodiac);
                        if (traits != null && traits.Length > 0)
                            details.Add($"Черты: {string.Join(", ", traits)}");

                        if (!string.IsNullOrWhiteSpace(prof.FoundationNotes))
                            details.Add(prof.FoundationNotes);

                        // Joined with newlines in the fixed order note, traits, foundation notes;
                        // entries that were skipped leave no blank lines.
                        FoundationNotesText.Text = string.Join("\n", details);

                        // Rebuilds the psychotype runs; RenderPsycheInline clears the old ones
                        // first, so repeated selections do not pile up text.
                        RenderPsycheInline(prof.PsycheType);
                        FoundationDominantText.Text = string.IsNullOrWhiteSpace(prof.FoundationDominant)
                            ? ""
                            : $"Доминирует: {prof.FoundationDominant}";
                        FoundationAstralStageText.Text = string.IsNullOrWhiteSpace(prof.AstralStage)
                            ? ""
                            : $"Астральное тело: {prof.AstralStage}";
                        ZodiacDescriptionText.Text = prof.ZodiacDescription;
                        // Null when no icon asset matches the sign, so a previous icon is replaced
                        // rather than left in place.
                        ZodiacIcon.Source = TryLoadZodiacIcon(prof.Zodiac);

                        TreeNameText.Text = $"Дерево друидов: {prof.Tree}";
                        TreeDescriptionText.Text = prof.TreeDescription;

                        // Compatibility is refreshed together with the profile, so the
                        // compatibility tab is already current when the user switches to it.
                        ApplyCompatibilityForZodiac(prof.Zodiac);
                    });
                });
        }

        /// <summary>
        /// Writes every profile field into the zodiac and druid panels. Optional parts are handled
        /// field by field: a blank value yields an empty string instead of a bare label, and the
        /// details block skips missing pieces.
        /// </summary>
        private void ApplyProfileToUi(AstrologyProfile prof)
        {
            ZodiacNameText.Text = $"Знак Зодиака: {prof.Zodiac}";
            var tempPhrase = AstrologyHelper.GetTemperamentAccentPhrase(prof.Zodiac);
            // When an accent phrase exists it follows the temperament after one space. With a
            // blank phrase only the temperament value is shown, with no trailing space.
            ZodiacTemperamentText.Text = string.IsNullOrWhiteSpace(tempPhrase)
                ? $"Темперамент: {prof.Temperament}"
                : $"Темперамент: {prof.Temperament} {tempPhrase}";

            var tempNote = AstrologyHelper.GetTemperamentAccentNote(prof.Zodiac, prof.Temperament);
            // Details collect at most three entries in a fixed order: temperament note, traits
            // line, foundation notes. Blank or missing entries are skipped rather than added as
            // empty strings.
            var details = new List<string>();

            if (!string.IsNullOrWhiteSpace(tempNote))
                details.Add(tempNote);

            var traits = AstrologyHelper.GetZodiacTraits(prof.Zodiac);
            // A null or empty traits array adds nothing. Otherwise the traits are comma-separated,
            // so {"a", "b"} becomes "Черты: a, b".
            if (traits != null && traits.Length > 0)
                details.Add($"Черты: {string.Join(", ", traits)}");

            if (!string.IsNullOrWhiteSpace(prof.FoundationNotes))
                details.Add(prof.FoundationNotes);

            // Example: a note N, traits {a, b} and blank foundation notes give two lines, N then
            // "Черты: a, b". When all three are missing the text block is set to an empty string.
            FoundationNotesText.Text = string.Join("\n", details);

            // The psychotype goes through inline runs instead of Text so the label and the value
            // can carry different font styles.
            RenderPsycheInline(prof.PsycheType);
            // A blank dominant value or astral stage clears its text block, so no label is left
            // without a value.
            FoundationDominantText.Text = string.IsNullOrWhiteSpace(prof.FoundationDominant)
                ? ""
                : $"Доминирует: {prof.FoundationDominant}";
            FoundationAstralStageText.Text = string.IsNullOrWhiteSpace(prof.AstralStage)
                ? ""
                : $"Астральное тело: {prof.AstralStage}";
            ZodiacDescriptionText.Text = prof.ZodiacDescription;
            // May be null; see TryLoadZodiacIcon for when that happens.
            ZodiacIcon.Source = TryLoadZodiacIcon(prof.Zodiac);

            TreeNameText.Text = $"Дерево друидов: {prof.Tree}";
            TreeDescriptionText.Text = prof.TreeDescription;
        }

        /// <summary>
        /// Rebuilds the psychotype text block as a semi-bold label followed by an italic value.
        /// Clearing first stops repeated profile updates from appending to earlier runs. With a
        /// blank value only the label remains.
        /// </summary>
        private void RenderPsycheInline(string? value)
        {
            // If the text block exposes no inline collection, nothing is rendered and its previous
            // contents stay as they were.
            if (ZodiacPsycheText.Inlines is not { } inlines)
                return;

            inlines.Clear();
            var label = new Run("Психотип: ")
            {
                FontWeight = FontWeight.SemiBold
            };
            inlines.Add(label);

            if (!string.IsNullOrWhiteSpace(value))
            {
                var valueRun = new Run(value)
                {
                    FontStyle = FontStyle.Italic
                };
                inlines.Add(valueRun);
            }
        }

        /// <summary>
        /// Maps the Russian sign name to an English asset file name and decodes that PNG from the
        /// application's embedded resources.
        /// </summary>
        private static IImage? TryLoadZodiacIcon(string zodiacRu)
        {
            try
            {
                // Normalizing lets " Лев " and "ЛЕВ" match the same case, and ToLowerInvariant
                // also lowers Cyrillic. A null name throws here, is caught below, and gives null.
                var key = zodiacRu.Trim().ToLowerInvariant();
                var fileName = key switch
                {
                    "овен" => "aries",
                    "телец" => "taurus",
                    "близнецы" => "gemini",
                    "рак" => "cancer",
                    "лев" => "leo",
                    "дева" => "virgo",
                    "весы" => "libra",
                    "скорпион" => "scorpio",
                    "стрелец" => "sagittarius",
                    "козерог" => "capricorn",
                    "водолей" => "aquarius",
                    "рыбы" => "pisces",
                    _ => key
                };
                var uri = new Uri($"avares://BioRhythm/Assets/Zodiac/{fileName}.png");
                // The stream is disposed as soon as the Bitmap has been built from it.
                using var stream = AssetLoader.Open(uri);
                return new Bitmap(stream);
            }
            catch
            {
                // Any failure, whether the asset is missing or the image cannot be decoded, yields
                // null instead of an exception, so a profile update never breaks because of the
                // icon.
                return null;
            }
        }

        // ---------------- TABS ----------------

        private void OnZodiacSubTabClick(object sender, RoutedEventArgs e)
        {
            // Highlight and visibility change together so the button state and the visible panel
            // always agree. Each tab handler uses the same pairing with its own button and flag.
            HighlightSubTab(ZodiacTabBtn);
            ShowPanel(true, false, false);
        }

        private void OnDruidsSubTabClick(object sender, RoutedEventArgs e)
        {
            // Druid tab: highlight its button, then show only the druid panel.
            HighlightSubTab(DruidsTabBtn);
            ShowPanel(false, true, false);
        }

        private void OnCompatSubTabClick(object sender, RoutedEventArgs e)
        {
            // Compatibility tab: highlight its button, then show only the compatibility panel.
            HighlightSubTab(CompatTabBtn);
            ShowPanel(false, false, true);
        }

        private void OnNatureOfLoveClick(object? sender, RoutedEventArgs e)
        {
            // A new window is created on every click. When the top level is a Window it opens
            // modally, but the returned task is discarded, so this handler returns at once while
            // the dialog stays open.
            var window = new NatureOfLoveWindow();
            if (TopLevel.GetTopLevel(this) is Window parent)
                _ = window.ShowDialog(parent);
            else
                window.Show();
        }

        /// <summary>
        /// Sets each panel's visibility and the matching Is*Active property from the same argument,
        /// so the two cannot drift apart. Exclusivity is up to the callers; every call in this
        /// class passes exactly one true.
        /// </summary>
        private void ShowPanel(bool zodiac, bool druids, bool compat)
        {
            ZodiacPanel.IsVisible = zodiac;
            DruidsPanel.IsVisible = druids;
            CompatPanel.IsVisible = compat;
            IsZodiacActive = zodiac;
            IsDruidsActive = druids;
            IsCompatActive = compat;
        }

        /// <summary>
        /// Compares by reference. When active is one of the three buttons, exactly that one gets
        /// the active brush; any other button leaves all three inactive.
        /// </summary>
        private void HighlightSubTab(Avalonia.Controls.Button active)
        {
            SetTabButtonActive(ZodiacTabBtn, active == ZodiacTabBtn);
            SetTabButtonActive(DruidsTabBtn, active == DruidsTabBtn);
            SetTabButtonActive(CompatTabBtn, active == CompatTabBtn);
        }

        /// <summary>
        /// Internal and static so it can be called without a panel instance. A new brush is created
        /// on every call. The foreground is forced to black in both states, so only the background
        /// marks the active tab.
        /// </summary>
        internal static void SetTabButtonActive(Avalonia.Controls.Button button, bool isActive)
        {
            button.Background = isActive
                ? new SolidColorBrush(Color.Parse("#DDE8FF"))
                : new SolidColorBrush(Color.Parse("#F0F0F0"));
            button.Foreground = Brushes.Black;
        }

        /// <summary>
        /// async void because it is an event handler. Awaiting ShowDialog keeps the handler pending
        /// until the dialog closes, and any exception surfaces on the dispatcher rather than at a
        /// caller.
        /// </summary>
        private async void OnFoundationInfoClick(object sender, RoutedEventArgs e)
        {
            // Text and image are loaded before the window is created, each with its own fallback,
            // so the window always gets some text and an image or null.
            var text = LoadFoundationInfoText();
            var window = new FoundationInfoWindow();
            window.SetHeader("Фундамент сущности — подробно");
            // Header and content are set before the window is shown, so they are in place when it
            // opens.
            window.SetContent(text, TryLoadFoundationImage());

            if (TopLevel.GetTopLevel(this) is Window parent)
            {
                await window.ShowDialog(parent);
                return;
            }

            // Without a Window as top level there is no owner, so the window opens on its own.
            window.Show();
        }

        /// <summary>
        /// Same flow as OnFoundationInfoClick, with a different header and text source but the same
        /// foundation image.
        /// </summary>
        private async void OnImportantClick(object sender, RoutedEventArgs e)
        {
            var window = new FoundationInfoWindow();
            window.SetHeader("Астрология - инструмент познания себя");
            window.SetContent(GetImportantAstrologyText(), TryLoadFoundationImage());

            // Modal over the owning window when there is one; otherwise the window opens unowned
            // below.
            if (TopLevel.GetTopLevel(this) is Window parent)
            {
                await window.ShowDialog(parent);
                return;
            }

            window.Show();
        }

        /// <summary>
        /// Prefers the embedded text asset. The built-in paragraphs are used when the asset is
        /// missing, cannot be read, or holds only whitespace.
        /// </summary>
        private static string GetImportantAstrologyText()
        {
            try
            {
                var uri = new Uri("avares://BioRhythm/Assets/astro/important_note_ru.txt");
                using var stream = AssetLoader.Open(uri);
                using var reader = new StreamReader(stream);
                var text = reader.ReadToEnd();
                // Whitespace-only content counts as absent, unlike LoadFoundationInfoText, which
                // returns whatever it reads.
                if (!string.IsNullOrWhiteSpace(text))
                    return text;
            }
            catch { }

            // Fallback text: the paragraphs are joined with a blank line between each pair.
            return string.Join(
                "\n\n",
                "Есть очень важный принцип, на котором основана астрология – это единство Человека и Вселенной. Древними астрологами это единство определялось как взаимосвязь между микрокосмосом и макрокосмосом – концепция, утверждающая, что основные внутренние функции и факторы природы человека отражают универсальные процессы и принципы, действующие во всей Вселенной.",
                "Древняя астрология исходила из того, что во Вселенной существуют формирующие принципы и они влияют на человека, как извне, так и изнутри: на уровне обменных и гормональных процессов, что в свою очередь отражается на эмоциональном и психическом состоянии.",
                "В самом общем смысле можно считать, что астрология – это древняя психология. И до ХVII века астрология входила в часть знаний, получаемых в университетах.",
                "Знания древней астрологии накапливались и формировались на протяжении тысяч лет из наблюдений за природными и космическими явлениями, которые раскрывали некоторые повторяющиеся ритмические процессы в природе. Через рисунок и движение зодиакальных созвездий, планет Солнечной системы, абстрактных точек в движении некоторых небесных тел и их проекций на карту звездного неба в момент рождения человека астрология пыталась объяснить и обобщить характер человека, его особенности, физиологию, предрасположенности и склонности, способности, возможные перспективы в жизни, в супружестве и т.д.",
                "В применении к человеку в самом общем смысле можно сказать, что астрология располагает языком, описывающим структуру факторов, которые активируют человека, и которые могут описать характер, натуру каждого человека. То есть, астрологическая символическая система позволят видеть человеческий потенциал, заложенный в каждом индивидууме. Но при этом будет ли действовать человек тем или иным образом невозможно предсказать заранее, а также чем тот или иной человек будет наполнять происходящие события, как он будет их воспринимать, трактовать, действовать. Этот важный момент всегда остается в зоне неопределенности, непредсказуемости, и с этим связана сама возможность Развития Человека.",
                "И тогда нам открываются богатые возможности астрологии как прекрасного инструмента для самопознания, более полного видения связей себя и мира, понимания сущностных основ собственной индивидуальности. В то же время мы можем использовать астрологию, но не как нечто предопределяющее, тем самым блокирующее человека, а как возможность расширения поля нашего видения, понимания глубинных истоков и связей, определяющих и направляющих наше движение к Развитию.",
                "Астрология показывает наши возможности, но также и ограничения, которые в определенной мере мы можем преодолевать.",
                "Астрология оперирует астрологическими картами, но она не может показать уровень развития человека, об этом в карте даже нет никаких намеков. Две одинаковые карты могут быть как у человека с развитым сознанием, так и у человека с неразвитым сознанием. В этом случае видение и трактовка карт двух людей должна различаться.",
                "В силу этого нужно учитывать, что неопределенности поведения и реакций человека в силу сложности его психоэмоциональной организации, а также отсутствие информации об актуальном уровне развития человека, должны осмысленно учитываться для правильного понимания своих психологических особенностей, особенностей восприятия, ценностных позиций, широты или узости взглядов и т.д.",
                "Астрология дает структуру, язык, форму, символику, через которые она обретает кровь и плоть, наполняясь живыми образами.",
                "Из соединения этих материалов – универсальных астрологических символов и многотысячелетнего уникального человеческого опыта, астрология приближает человека к пониманию самого себя и своей жизни, наполняет его видение еще неизведанными смыслами, через которые человек сможет что-то объяснить себе.",
                "Астрология располагает, пожалуй, самым разработанным и наиболее полным символическим языком в поле дисциплин и практик, связанных с исследованием природы человека, особенностей его психологии и души. Мы не знаем ни одной психологической теории, которая бы располагала столь обширным и всеобъемлющим языком, который описывая уникальную комбинацию универсальных факторов помогает человеку осмысливать свою жизнь.");
        }

        /// <summary>
        /// Reads the foundation description asset. Only an exception triggers the placeholder, so
        /// an empty file produces an empty description, not the placeholder.
        /// </summary>
        private static string LoadFoundationInfoText()
        {
            try
            {
                var uri = new Uri("avares://BioRhythm/Assets/astro/foundation_info.txt");
                using var stream = AssetLoader.Open(uri);
                using var reader = new StreamReader(stream);
                return reader.ReadToEnd();
            }
            catch
            {
                return "Описание недоступно";
            }
        }

        /// <summary>
        /// Shared by both info windows and decoded again on each call. Returns null when the asset
        /// cannot be opened or decoded.
        /// </summary>
        private static IImage? TryLoadFoundationImage()
        {
            try
            {
                var uri = new Uri("avares://BioRhythm/Assets/astro/foundation.png");
                using var stream = AssetLoader.Open(uri);
                return new Bitmap(stream);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a sign's compatibility title and text into the compatibility panel. Both profile
        /// paths call it right after filling the zodiac panel.
        /// </summary>
        private void ApplyCompatibilityForZodiac(string? zodiac)
        {
            var (title, text) = BuildCompatibilityForZodiac(zodiac);
            CompatTitleText.Text = title;
            CompatDescriptionText.Text = text;
        }

        /// <summary>
        /// Looks up a hard-coded compatibility entry for each sign. Matching uses the same
        /// trim-and-lowercase normalization as the icon lookup, so "Весы" and " весы " reach the
        /// same case.
        /// </summary>
        private static (string Title, string Text) BuildCompatibilityForZodiac(string? zodiac)
        {
            // A null sign becomes the empty key, which falls through to the default case.
            var key = (zodiac ?? string.Empty).Trim().ToLowerInvariant();

            switch (key)
            {
                // Each case returns the sign's title with its date range and a text whose
                // paragraphs are mostly separated by blank lines. Case labels must equal the
                // normalized form of the Zodiac value passed in, or the lookup drops to the
                // default.
                case "скорпион":
                    return (
                        "СКОРПИОН (24 октября - 22 ноября)",
                        "Взаимоотношения знаков. Благоприятны союзы с РЫБАМИ, КОЗЕРОГОМ, ДЕВОЙ, РАКОМ.\n\n" +
                        "Союз с ВОДОЛЕЕМ, ЛЬВОМ, ОВНОМ приносит несчастье.\n\n" +
                        "Большое притяжение, существующее между СКОРПИОНОМ и ОВНОМ, недостаточно для того, чтобы избежать конфликтов из-за агрессивности обоих этих знаков.\n\n" +
                        "СКОРПИОН и ТЕЛЕЦ похожи друг на друга темпераментностью и собственническим характером. Это порождает между ними ссоры. Однако дети от этого брака обычно красивы и талантливы.\n\n" +
                        "С БЛИЗНЕЦАМИ духовная и физическая гармония, но отношения весьма затруднены собственническим характером СКОРПИОНА и непостоянством БЛИЗНЕЦОВ.\n\n" +
                        "Между РАКОМ и СКОРПИОНОМ может возникнуть длительный и счастливый союз, так как РАК умеет создать атмосферу интимности, сердечности, необходимую для СКОРПИОНА.\n\n" +
                        "Несмотря на то что знак СКОРПИОНА сильно притягивается знаком ЛЬВА и между ними существует физическая гармония, союз обречен на гибель.\n\n" +
                        "Между СКОРПИОНОМ и знаком ВЕСОВ рекомендуется сотрудничество в работе, но не брак. Легкий характер ВЕСОВ не по нраву СКОРПИОНУ, а ВЕСЫ боятся слишком страстного его характера.\n\n" +
                        "СКОРПИОН и ДЕВА могут образовать крепкий и счастливый союз, дополняя друг друга.\n\n" +
                        "Союз между СКОРПИОНОМ и ВОДОЛЕЕМ вначале часто портят ссоры, но затем, если все уладится, союз может оказаться счастливым. Впрочем, несколько холодный темперамент ВОДОЛЕЯ не очень подходит СКОРПИОНУ.\n\n" +
                        "Со знаком РЫБ союз благоприятен во всех отношениях. Надо только, чтобы СКОРПИОН не оскорблял чувство справедливости и тонкость РЫБ.\n\n" +
                        "Связь со своим знаком СКОРПИОНА очень проблематична. Оба решительны, оба собственники, ревнивцы и обладатели сильных характеров. Если они в чем-то различны, это приведет к бесконечным ссорам. Брак вряд ли будет удачным.");
                case "стрелец":
                    return (
                        "СТРЕЛЕЦ (23 ноября - 21 декабря)",
                        "Взаимоотношения знаков. Благоприятен союз с ДЕВОЙ, РЫБАМИ, БЛИЗНЕЦАМИ.\n" +
                        "С ТЕЛЬЦОМ с первого взгляда рождается любовь или симпатия. Брак гармоничен.\n\n" +
                        "СТРЕЛЕЦ испытывает сильное влечение к ОВНУ. Несмотря на то, что эти знаки имеют много общего, союз между ними неблагоприятен.\n\n" +
                        "Слишком большая любовь СТРЕЛЬЦА к независимости причиняет много горя РАКУ. Однако СТРЕЛЕЦ обладает той жизненной силой, которая притягивает и преобразует РАКА.\n\n" +
                        "Искренность, импульсивность и честность роднит знак СТРЕЛЬЦА со знаком ЛЬВА, между ними сходство темпераментов и характеров. Их союз благоприятен.\n\n" +
                        "Союз СТРЕЛЬЦА и ДЕВЫ обречен на неудачу, хотя между ними существует сильное физическое притяжение.\n\n" +
                        "Между ВЕСАМИ и СТРЕЛЬЦОМ легко возникает прочный счастливый брак.\n\n" +
                        "Взаимное уважение существует между знаками СКОРПИОНА и СТРЕЛЬЦА. Благоприятная дружба и сотрудничество в работе. С КОЗЕРОГОМ СТРЕЛЕЦ находит множество общих интересов. Серьезность КОЗЕРОГА гармонирует с живым характером СТРЕЛЬЦА. Если возникает физическое притяжение, брак обещает быть счастливым.\n\n" +
                        "ВОДОЛЕЙ и СТРЕЛЕЦ, оба живые и активные, испытывают взаимную симпатию. Браки\n" +
                        "очень гармоничны. Единственная возможная причина ссор - непостоянство СТРЕЛЬЦА.\n\n" +
                        "Между СТРЕЛЬЦОМ и РЫБАМИ существуют огромные противоречия. Эти союзы редко бывают счастливыми, несмотря на сильное физическое притяжение.\n\n" +
                        "Связь со своим знаком у СТРЕЛЬЦА сложна. Их неутомимые, вольнолюбивые натуры рано или поздно потребуют свободы друг от друга. Брак вряд ли будет удачным.");
                case "козерог":
                    return (
                        "КОЗЕРОГ (22 декабря — 20 января)",
                        "Взаимоотношения знаков: природная независимость приводит к тому, что он умеет счастливо жить лишь с себе подобным.\n\n" +
                        "Неустойчивый брак с ОВНОМ, ВЕСАМИ, РАКОМ. Напротив, с ДЕВОЙ, ТЕЛЬЦОМ, СКОРПИОНОМ и РЫБАМИ значительно гармоничнее. Со СТРЕЛЬЦОМ ритм жизни и темперамент настолько различны, что несмотря на большое физическое притяжение браки осуществимы редко. Между ТЕЛЬЦОМ и КОЗЕРОГОМ любовь и большое взаимопонимание. Часто упрямому и терпеливому КОЗЕРОГУ удаётся перевоспитать капризного и лживого ТЕЛЬЦА.\n\n" +
                        "Со знаком БЛИЗНЕЦОВ в отношения вступает с трудом, а длительный союз проблематичен, если вообще возможен. Между знаками РАКА и КОЗЕРОГА легко возникает притяжение, дружеские отношения складываются, основываясь на уважении. Тем не менее союз наступает не скоро — слишком большие расхождения во взглядах на жизнь. Однако впоследствии такой союз может стать прочным, основываясь на уважении.\n\n" +
                        "Прочный союз со ЛЬВОМ очень редок, поэтому рекомендуются лишь дружба и сотрудничество. Характер ДЕВЫ во многом напоминает характер самого КОЗЕРОГА, поэтому возможен счастливый брак. С ВЕСАМИ не только брак, но даже простые дружеские отношения крайне редки: уж очень велика разница в образе жизни и характерах.\n\n" +
                        "СКОРПИОНА и КОЗЕРОГА объединяют амбициозность, любовь к работе. Брак возможен на основе общих интересов. Союз со СТРЕЛЬЦОМ в отдельных случаях гарантируется друг другом. Очень часто СТРЕЛЬЦУ удаётся изменить педантичный характер КОЗЕРОГА.\n\n" +
                        "Со своим собственным знаком КОЗЕРОГ может образовать дружный союз.\n\n" +
                        "С ВОДОЛЕЕМ, несмотря на некоторое сходство характеров, редко возникает счастливый брак. Рекомендуется сотрудничество в работе и дружеские отношения. Брак между РЫБАМИ и КОЗЕРОГОМ мог бы быть необычайно счастливым благодаря большому душевному и интеллектуальному сходству, а также физическому притяжению. Однако иногда скрытность КОЗЕРОГА оскорбляет тонких и впечатлительных РЫБ.");
                case "водолей":
                    return (
                        "ВОДОЛЕЙ (21 января — 18 февраля)",
                        "Взаимоотношения знаков: союз с БЛИЗНЕЦАМИ, ВЕСАМИ, СТРЕЛЬЦОМ весьма благоприятен, со СКОРПИОНОМ, ТЕЛЬЦОМ, ЛЬВОМ неизбежны ссоры.\n\n" +
                        "С ВОДОЛЕЕМ может заключить союз знак ОВНА, но есть вероятность осложнений гармонии характеров. От этого знака рождаются великолепные дети.\n\n" +
                        "Со знаком БЛИЗНЕЦОВ возникает гармоничный союз, со знаком РАКА — верная дружба, брак на основе взаимного уважения. Несмотря на притяжение, существующее между знаками ВОДОЛЕЯ и ЛЬВА, они по-разному смотрят на мир. Из-за этого между ними не может возникнуть прочный союз.\n\n" +
                        "Между ДЕВОЙ и ВОДОЛЕЕМ сильное физическое притяжение, но ссоры неизбежны. ВОДОЛЕЙ притягивает ВЕСЫ. Союз между ними очень счастлив.\n\n" +
                        "Со своим собственным знаком ВОДОЛЕЙ может образовать дружный союз, но глубокие чувства не всегда возникают.");
                case "рыбы":
                    return (
                        "РЫБЫ (19 февраля — 20 марта)",
                        "Взаимоотношения знаков: гармоничны браки с ТЕЛЬЦОМ, РАКОМ, КОЗЕРОГОМ, СКОРПИОНОМ, ДЕВОЙ. Знак ОВНА сильно притягивает РЫБ, но даёт о себе знать разница характеров, поэтому союз не очень благоприятен.\n\n" +
                        "Большое расположение к БЛИЗНЕЦАМ. Союз возможен из-за большой гибкости обоих этих знаков. Со знаком РАКА — очень благоприятна дружба, сотрудничество и брак.\n\n" +
                        "Несмотря на симпатию, существующую между ЛЬВОМ и РЫБАМИ, а также сильное притяжение, брак не рекомендуется: импульсивность и страстность ЛЬВА иногда обижает РЫБ.\n\n" +
                        "РЫБЫ встречают большие трудности в своих отношениях со СТРЕЛЬЦОМ; случаи счастливых браков очень редки. Существующее между этими знаками физическое притяжение недостаточно для крепкого союза.\n\n" +
                        "Между ДЕВОЙ и РЫБАМИ существует симпатия, но физический интерес их друг к другу невелик. То же самое можно сказать о ВЕСАХ, хотя между ними существует уважение, благоприятное сотрудничество и дружба.\n\n" +
                        "Со СКОРПИОНОМ союз гармоничен и прочен. Очень многое объединяет РЫБ и КОЗЕРОГА — эти знаки тяготеют друг к другу, и брак имеет шанс на счастье.\n\n" +
                        "С ВОДОЛЕЕМ редко бывает гармоничный брак: мешает холодность его натуры. Со своим знаком у РЫБ хорошие отношения складываются редко.");
                case "овен":
                    return (
                        "ОВЕН (21 марта — 20 апреля)",
                        "Взаимоотношения знаков: благоприятный союз со ЛЬВОМ, БЛИЗНЕЦАМИ, СТРЕЛЬЦОМ. Если эти знаки своим спокойствием и любовью к философии усмиряют ОВНА. С ВОДОЛЕЕМ — большое физическое притяжение, как и с ВЕСАМИ. Физическое объединение возможно лишь временно — как связь, но брак проблематичен.\n\n" +
                        "Неблагоприятен союз с КОЗЕРОГОМ, РАКОМ, РЫБАМИ, СКОРПИОНОМ. Взаимная холодность с ДЕВОЙ, ТЕЛЬЦОМ.\n\n" +
                        "Со своим знаком у ОВНА вероятность дисгармонии. Плохой прогноз для брачных отношений.");
                case "телец":
                    return (
                        "ТЕЛЕЦ (21 апреля — 21 мая)",
                        "Взаимоотношения знаков: для ТЕЛЬЦА гармоничен союз с ДЕВОЙ, КОЗЕРОГОМ, РАКОМ, РЫБАМИ, ВЕСАМИ.\n\n" +
                        "Неблагоприятен для него союз со ЛЬВОМ, СКОРПИОНОМ, ВОДОЛЕЕМ. С ТЕЛЬЦОМ много общего, но, как и со знаком БЛИЗНЕЦОВ, часты ссоры.\n\n" +
                        "Со СТРЕЛЬЦОМ у ТЕЛЬЦА с первого взгляда рождается симпатия, но возможно недопонимание друг друга. В этом случае в судьбе брачных отношений — большая неопределённость.");
                case "близнецы":
                    return (
                        "БЛИЗНЕЦЫ (22 мая — 21 июня)",
                        "Взаимоотношения знаков: самые гармоничные союзы — с ТЕЛЬЦОМ, ВЕСАМИ, ВОДОЛЕЕМ, ЛЬВОМ.\n\n" +
                        "Самые неблагоприятные — с РЫБАМИ, ДЕВОЙ, СТРЕЛЬЦОМ, СКОРПИОНОМ.\n\n" +
                        "С ТЕЛЬЦОМ обычно рождается взаимная симпатия, с ОВНОМ — чувство притяжения, много общего.\n\n" +
                        "С КОЗЕРОГОМ возможен союз, но он потребует много усилий и компромиссов.\n\n" +
                        "Счастливый союз возможен между самими БЛИЗНЕЦАМИ.");
                case "рак":
                    return (
                        "РАК (22 июня — 22 июля)",
                        "Взаимоотношения знаков: благоприятен союз с ТЕЛЬЦОМ, СКОРПИОНОМ, ДЕВОЙ и РЫБАМИ. Неблагоприятен союз с ВЕСАМИ, КОЗЕРОГОМ.\n\n" +
                        "С ОВНОМ есть разногласия и противоречия в мировоззрении, идейное расхождение. ОВЕН слишком импульсивен для РАКА, однако может быть сильное влечение. Чтобы союз не распался, обоим важно контролировать упрямство своих характеров.\n\n" +
                        "С БЛИЗНЕЦАМИ — духовная дружба; ЛЕВ притягивает РАКА своей силой. Между ними может возникнуть сотрудничество, дружба и счастливый брак.\n\n" +
                        "КОЗЕРОГ притягивает РАКА, но они живут как бы в разных мирах. Со СКОРПИОНОМ — взаимное притяжение.\n\n" +
                        "СТРЕЛЕЦ слишком любит независимость, а это обижает РАКА. С ВОДОЛЕЕМ — дружба и уважение. С РЫБАМИ — гармоничный союз в дружбе и любви.\n\n" +
                        "Со своим собственным знаком РАК может образовать союз, но брак потребует большого взаимопонимания.");
                case "лев":
                    return (
                        "ЛЕВ (23 июля — 23 августа)",
                        "Взаимоотношения знаков: неблагоприятен союз ЛЬВА с ТЕЛЬЦОМ, ВОДОЛЕЕМ, СКОРПИОНОМ и РЫБАМИ. Благоприятен союз с БЛИЗНЕЦАМИ, ВЕСАМИ, СТРЕЛЬЦОМ.\n\n" +
                        "С ОВНОМ много общего в характере и темпераменте, быстро возникает любовь.\n\n" +
                        "С ТЕЛЬЦОМ невозможен прочный союз. Несмотря на большое физическое притяжение, упрямство ТЕЛЬЦА раздражает эксцентричного ЛЬВА.\n\n" +
                        "С ДЕВОЙ отношения осложнены её критичностью и недостатком темперамента. Со СТРЕЛЬЦОМ много общего — сложность и схожесть темпераментов; оба искренни, непосредственны.\n\n" +
                        "Союз с КОЗЕРОГОМ едва ли возможен; благоприятны лишь сотрудничество и дружба. Союз со СКОРПИОНОМ и РАКОМ весьма сомнителен.\n\n" +
                        "Со своим собственным знаком ЛЕВ может образовать союз, но счастливый брак возможен, если они найдут силы уступать друг другу.");
                case "дева":
                    return (
                        "ДЕВА (24 августа — 23 сентября)",
                        "Взаимоотношения знаков: неблагоприятен союз с ТЕЛЬЦОМ, СКОРПИОНОМ, РАКОМ, ОВНОМ, БЛИЗНЕЦАМИ, СТРЕЛЬЦОМ, РЫБАМИ.\n\n" +
                        "Много общего между РАКОМ и ДЕВОЙ, но рационализм ДЕВЫ больно ранит чувствительность РАКА.\n\n" +
                        "Легко возникает дружба между ДЕВОЙ и ЛЬВОМ; возможно и физическое притяжение. Со знаком ВЕСОВ и ВОДОЛЕЕМ — из‑за различий характеров возможны непонимание и частые конфликты.\n\n" +
                        "Со своим знаком у ДЕВЫ редко возникают взаимные симпатии и понимание.\n\n" +
                        "СКОРПИОН притягивает ДЕВУ; несмотря на различность темпераментов возможен счастливый союз, однако они слишком по‑разному смотрят на жизнь.\n\n" +
                        "С КОЗЕРОГОМ связь может оказаться довольно скучной, но брак будет крепким.\n\n" +
                        "ДЕВА сильно притягивает ВОДОЛЕЯ, но длительные связи возникают редко.");
                case "весы":
                    return (
                        "ВЕСЫ (24 сентября — 23 октября)",
                        "Взаимоотношения знаков: благоприятны союзы с БЛИЗНЕЦАМИ, ЛЬВОМ, СТРЕЛЬЦЕМ и ВОДОЛЕЕМ. С ОВНОМ — ось противоположностей: сильное притяжение и динамика; при уважении к границам отношения становятся устойчивее.\n\n" +
                        "Союз с КОЗЕРОГОМ, РАКОМ, ТЕЛЬЦОМ и ДЕВОЙ требует больше усилий; при взаимном уважении и понятных правилах быта и решений пары успешно справляются с разницей темпераментов.\n\n" +
                        "Со знаком КОЗЕРОГА благоприятно сотрудничество в работе. С РЫБАМИ — тёплая дружба.\n\n" +
                        "Со СКОРПИОНОМ — сильное притяжение и высокая насыщенность эмоциями; помогают открытость чувств и договорённости о границах.\n\n" +
                        "Со своим собственным знаком ВЕСЫ — гармоничная связь; чтобы не застревать в колебаниях, полезны чёткие договорённости и распределение ответственности за решения.");
                // Any unmatched or empty name gets a generic placeholder title and text instead of
                // an error.
                default:
                    return ("Совместимость", "Раздел в разработке.");
            }
        }

        /// <summary>
        /// Rebuilds the compatibility entry from what the panel currently shows, without needing
        /// the profile. The sign is parsed back out of the zodiac label. If that comes out blank
        /// and a person has arrived through the view model, the sign is recomputed from the stored
        /// birth date.
        /// </summary>
        public (string Title, string Text) GetCompatibilityForCurrentZodiac()
        {
            // Example: "Знак Зодиака: Лев" loses its prefix and becomes "Лев", which the lookup
            // later normalizes to "лев". A null text block or null text gives an empty string
            // through the null-conditional chain.
            var zodiac = ZodiacNameText?.Text?.Replace("Знак Зодиака:", string.Empty).Trim() ?? string.Empty;
            // SetPerson records no birth date, so this fallback only covers people delivered by
            // the view model subscription.
            if (string.IsNullOrWhiteSpace(zodiac) && _lastPersonBirthDate.HasValue)
            {
                var prof = AstrologyHelper.CalculateProfile(_lastPersonBirthDate.Value);
                zodiac = prof.Zodiac;
            }

            // Whatever text remains after the prefix is removed goes to the lookup, even text
            // matching no sign, which then ends in the default case.
            return BuildCompatibilityForZodiac(zodiac);
        }
    }
}
