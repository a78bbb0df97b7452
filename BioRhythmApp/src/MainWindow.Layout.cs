/*
 * Builds the main window's whole visual tree in code, with no XAML. BuildLayout sets the window
 * size and title and adds button styles. It then nests grids: a toolbar, a tab bar and a stacked
 * content area sit above a bottom selection strip. The small factory helpers build the buttons,
 * and their accent colours are bound to resources so they follow resource changes at runtime.
 * Every control other code needs is registered by name into one NameScope, which is attached to
 * the window and completed at the very end.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using BioRhythmApp.Views;

namespace BioRhythmApp
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A comma-separated fallback list, so each platform uses whichever colour-emoji font it
        /// has for the tab glyphs.
        /// </summary>
        private const string EmojiFontFamilies = "Apple Color Emoji, Segoe UI Emoji, Noto Color Emoji";

        /// <summary>
        /// The order matters only at the end: all RegisterNamed calls must come before
        /// nameScope.Complete, because a completed scope accepts no further names.
        /// </summary>
        private void BuildLayout()
        {
            // Collects the named controls so they can be found by name once the scope is attached
            // to the window.
            var nameScope = new NameScope();

            Width = 1100d;
            Height = 780d;
            Title = "Биоритмы";
            Background = new ImmutableSolidColorBrush(4294638330u);

            // Applies to every Button carrying the "tab-btn" class, which CreateTabButton adds.
            // The border brush uses a dynamic resource, so a change of the accent resources
            // restyles the tabs without rebuilding them.
            var tabStyle = new Style(x => x.OfType<Button>().Class("tab-btn"));
            tabStyle.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(14d, 6d, 14d, 6d)));
            tabStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(4293980400u)));
            tabStyle.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("AccentBorderBrush")));
            tabStyle.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1d)));
            tabStyle.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8d)));
            tabStyle.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 14d));
            tabStyle.Setters.Add(new Setter(Layoutable.HeightProperty, 36d));
            tabStyle.Setters.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            tabStyle.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center));
            tabStyle.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
            tabStyle.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            Styles.Add(tabStyle);

            // ":pointerover" is a pseudo-class, so this style applies only while the pointer is
            // over the tab. It is added after the base style and overrides its background and
            // border for that state.
            var tabHoverStyle = new Style(x => x.OfType<Button>().Class("tab-btn").Class(":pointerover"));
            tabHoverStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("AccentHoverBrush")));
            tabHoverStyle.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("AccentForegroundBrush")));
            tabHoverStyle.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("AccentBrush")));
            Styles.Add(tabHoverStyle);

            // Same pattern for the pressed state, added last so it wins over hover while the
            // button is held down.
            var tabPressedStyle = new Style(x => x.OfType<Button>().Class("tab-btn").Class(":pressed"));
            tabPressedStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("AccentPressedBrush")));
            tabPressedStyle.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("AccentForegroundBrush")));
            tabPressedStyle.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("AccentBorderBrush")));
            Styles.Add(tabPressedStyle);

            // Row 0 takes all remaining height for the main area; row 1 sizes to the selection
            // strip at the bottom.
            var rootGrid = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };

            // Rows are toolbar, tab bar, then content, which fills what is left.
            var mainGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") };
            Grid.SetRow(mainGrid, 0);
            rootGrid.Children.Add(mainGrid);

            var toolbar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(10d),
                Spacing = 10d
            };
            Grid.SetRow(toolbar, 0);
            mainGrid.Children.Add(toolbar);

            toolbar.Children.Add(CreateIconButton("avares://BioRhythm/Assets/person.png", "Имя в БД", OnDatabaseButtonClick));
            toolbar.Children.Add(CreateIconButton("avares://BioRhythm/Assets/day.png", "Сегодня", OnDateButtonClick));

            // RegisterNamed returns the button itself, so it can be kept in a local and adjusted
            // before it is added to the toolbar.
            var calendarButton = RegisterNamed(nameScope, "CalendarButton",
                CreateIconButton("avares://BioRhythm/Assets/prognoz.png", "Календарь", OnCalendarButtonClick));
            // The calendar button starts disabled. Nothing in this method enables it again.
            calendarButton.IsEnabled = false;
            toolbar.Children.Add(calendarButton);

            toolbar.Children.Add(CreateIconButton("avares://BioRhythm/Assets/option.png", "Настройки", OnOptionsButtonClick));
            toolbar.Children.Add(RegisterNamed(nameScope, "SaveButton",
                CreateIconButton("avares://BioRhythm/Assets/save.png", "Сохранить", OnSaveButtonClick)));
            toolbar.Children.Add(CreateIconButton("avares://BioRhythm/Assets/help.png", "Справка", OnHelpButtonClick));

            var tabBar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(10d, 0d, 10d, 2d),
                Spacing = 10d
            };
            Grid.SetRow(tabBar, 1);
            mainGrid.Children.Add(tabBar);

            // Each tab is named so its click handler or other code can locate it by name later.
            tabBar.Children.Add(RegisterNamed(nameScope, "PrimaryTabButton", CreateTabButton("⭐", "Основные", OnPrimaryTabClick)));
            tabBar.Children.Add(RegisterNamed(nameScope, "SecondaryTabButton", CreateTabButton("🌟", "Дополнительно", OnSecondaryTabClick)));
            tabBar.Children.Add(RegisterNamed(nameScope, "CompatibilityTabButton", CreateTabButton("🤝", "Согласованность", OnCompatibilityTabClick)));
            tabBar.Children.Add(RegisterNamed(nameScope, "AdditionalTabButton", CreateTabButton("✨", "Астрономия", OnAdditionalTabClick)));
            tabBar.Children.Add(RegisterNamed(nameScope, "AstrologyTabButton", CreateTabButton("🔮", "Астрология", OnAstrologyTabClick)));

            // A grid with no row or column definitions, so the chart and the three panels all
            // share one cell and overlap. Only the chart starts visible, so exactly one view shows
            // at first.
            var contentGrid = new Grid();
            Grid.SetRow(contentGrid, 2);
            mainGrid.Children.Add(contentGrid);

            var chart = RegisterNamed(nameScope, "Chart", new BiorhythmChart());
            chart.VerticalAlignment = VerticalAlignment.Stretch;
            // Left alignment makes the chart take its own width instead of stretching across the
            // cell, while it still fills the height.
            chart.HorizontalAlignment = HorizontalAlignment.Left;
            chart.IsVisible = true;
            contentGrid.Children.Add(chart);

            var astronomyPanel = RegisterNamed(nameScope, "AstronomyPanel", new AstronomyPanel());
            astronomyPanel.VerticalAlignment = VerticalAlignment.Stretch;
            astronomyPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
            astronomyPanel.IsVisible = false;
            contentGrid.Children.Add(astronomyPanel);

            var astrologyPanel = RegisterNamed(nameScope, "AstrologyPanel", new AstrologyPanel());
            astrologyPanel.VerticalAlignment = VerticalAlignment.Top;
            astrologyPanel.HorizontalAlignment = HorizontalAlignment.Left;
            astrologyPanel.IsVisible = false;
            contentGrid.Children.Add(astrologyPanel);

            var compatibilityPanel = RegisterNamed(nameScope, "CompatibilityPanel", new CompatibilityPanel());
            compatibilityPanel.VerticalAlignment = VerticalAlignment.Top;
            compatibilityPanel.HorizontalAlignment = HorizontalAlignment.Left;
            compatibilityPanel.IsVisible = false;
            contentGrid.Children.Add(compatibilityPanel);

            // Left panel, centred date control, right panel. The outer columns are Auto, so a
            // hidden panel takes no width.
            var selectionGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                Margin = new Thickness(10d)
            };
            Grid.SetRow(selectionGrid, 1);
            rootGrid.Children.Add(selectionGrid);

            var selPanel = RegisterNamed(nameScope, "SelPanel", new SelectionPanel());
            Grid.SetColumn(selPanel, 0);
            selPanel.Margin = new Thickness(0d, 0d, 20d, 0d);
            selectionGrid.Children.Add(selPanel);

            var dateCtl = RegisterNamed(nameScope, "DateCtl", new DatePanel());
            Grid.SetColumn(dateCtl, 1);
            dateCtl.HorizontalAlignment = HorizontalAlignment.Center;
            selectionGrid.Children.Add(dateCtl);

            var selPanel2 = RegisterNamed(nameScope, "SelPanel2", new SelectionPanel());
            Grid.SetColumn(selPanel2, 2);
            selPanel2.Margin = new Thickness(20d, 0d, 0d, 0d);
            // The second selection panel starts hidden, so at first only the left panel and the
            // date control take space.
            selPanel2.IsVisible = false;
            selectionGrid.Children.Add(selPanel2);

            // The version label is placed in rootGrid row 0 by default, and a row span of 2 lets
            // it run down to the bottom of the selection row. Bottom and right alignment put it in
            // the window's lower-right corner.
            var appVersionText = RegisterNamed(nameScope, "AppVersionText", new TextBlock());
            Grid.SetRowSpan(appVersionText, 2);
            appVersionText.HorizontalAlignment = HorizontalAlignment.Stretch;
            appVersionText.VerticalAlignment = VerticalAlignment.Bottom;
            appVersionText.Margin = new Thickness(0d, 0d, 8d, 6d);
            appVersionText.Opacity = 0.6;
            appVersionText.FontSize = 10d;
            appVersionText.TextAlignment = TextAlignment.Right;
            // Disabling hit testing lets clicks pass through the overlaid label to the controls
            // beneath it.
            appVersionText.IsHitTestVisible = false;
            rootGrid.Children.Add(appVersionText);

            Content = rootGrid;

            // The scope is attached before Complete, so name lookups from the window resolve
            // against it.
            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Builds a 90×90 toolbar tile: an accent-bordered, gradient-filled box with the icon
        /// scaled to fit and the caption overlaid in its lower-right corner.
        /// </summary>
        private Button CreateIconButton(string iconUri, string caption, EventHandler<RoutedEventArgs> onClick)
        {
            var button = new Button
            {
                Width = 90d,
                Height = 90d,
                Padding = new Thickness(0d),
                Background = new ImmutableSolidColorBrush(16777215u)
            };
            button.Classes.Add("icon-accent-btn");
            // Listening on both Direct and Bubble routing delivers the click whether it is raised
            // on the button itself or bubbles up to it.
            button.AddHandler(Button.ClickEvent, onClick, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            // ClipToBounds keeps the image and caption from drawing past the 7-pixel rounded
            // corners.
            var border = new Border
            {
                CornerRadius = new CornerRadius(7d),
                ClipToBounds = true,
                BorderThickness = new Thickness(2d)
            };
            BindResource(border, Border.BorderBrushProperty, "AccentBrush");

            var gradient = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0d, 0d, RelativeUnit.Relative),
                EndPoint = new RelativePoint(0d, 1d, RelativeUnit.Relative)
            };
            // Three stops run top to bottom: light at 0, base at 0.55 and dark at 1. Each stop's
            // colour is bound to a resource, so the gradient follows accent changes.
            gradient.GradientStops.Add(CreateAccentStop("AccentLightColor", 0d));
            gradient.GradientStops.Add(CreateAccentStop("AccentColor", 0.55));
            gradient.GradientStops.Add(CreateAccentStop("AccentDarkColor", 1d));
            border.Background = gradient;

            // A single-cell grid layers the caption text on top of the image, because later
            // children draw above earlier ones.
            var iconGrid = new Grid();
            iconGrid.Children.Add(new Image
            {
                Source = LoadBitmap(iconUri),
                Stretch = Stretch.Uniform
            });
            iconGrid.Children.Add(new TextBlock
            {
                Text = caption,
                Foreground = new ImmutableSolidColorBrush(uint.MaxValue),
                FontSize = 12d,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Background = new ImmutableSolidColorBrush(2147483648u),
                Padding = new Thickness(4d)
            });
            border.Child = iconGrid;

            button.Content = border;
            return button;
        }

        /// <summary>
        /// Builds a tab button: an emoji and a caption side by side. The rest of its look comes
        /// from the "tab-btn" styles added in BuildLayout.
        /// </summary>
        private Button CreateTabButton(string emoji, string caption, EventHandler<RoutedEventArgs> onClick)
        {
            var button = new Button();
            button.Classes.Add("tab-btn");
            button.AddHandler(Button.ClickEvent, onClick, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6d,
                VerticalAlignment = VerticalAlignment.Center
            };

            var emojiText = new TextBlock
            {
                Text = emoji,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily(EmojiFontFamilies)
            };
            // Font size, line height and top margin for the emoji come from resources rather than
            // fixed values.
            BindResource(emojiText, TextBlock.FontSizeProperty, "EmojiFontSize");
            BindResource(emojiText, TextBlock.LineHeightProperty, "EmojiLineHeight");
            BindResource(emojiText, Layoutable.MarginProperty, "EmojiTopMargin");
            panel.Children.Add(emojiText);

            panel.Children.Add(new TextBlock
            {
                Text = caption,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0d, 1d, 0d, 0d)
            });

            button.Content = panel;
            return button;
        }

        /// <summary>
        /// Creates a gradient stop whose colour tracks a resource key while its position stays
        /// fixed at the given offset.
        /// </summary>
        private GradientStop CreateAccentStop(string colorKey, double offset)
        {
            var stop = new GradientStop();
            BindResource(stop, GradientStop.ColorProperty, colorKey);
            stop.Offset = offset;
            return stop;
        }

        /// <summary>
        /// Binds the property to the resource as seen from this window, so the target updates
        /// whenever the resource value changes.
        /// </summary>
        private void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey)
        {
            target.Bind(property, this.GetResourceObservable(resourceKey));
        }

        /// <summary>
        /// Opens the embedded asset, decodes it into a Bitmap, and disposes the stream when the
        /// method returns. A URI that names no asset makes AssetLoader.Open throw, which would
        /// abort BuildLayout.
        /// </summary>
        private static Bitmap LoadBitmap(string uri)
        {
            using var stream = AssetLoader.Open(new Uri(uri));
            return new Bitmap(stream);
        }

        /// <summary>
        /// The generic return keeps the concrete control type, so callers can chain configuration
        /// without a cast. Names must be unique within the scope, because registering a different
        /// element under a taken name throws.
        /// </summary>
        private static T RegisterNamed<T>(NameScope nameScope, string name, T element) where T : StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }
    }
}
