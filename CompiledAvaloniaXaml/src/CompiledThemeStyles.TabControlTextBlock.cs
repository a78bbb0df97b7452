/*
 * Builds two Avalonia style sets in code: one for tab controls and their tab items, one for text
 * blocks and text boxes. Each Populate method builds Style objects from selector chains, adds
 * setters to them and appends them to a caller-supplied Styles collection in a fixed order. That
 * order matters because when several matching styles set the same property, the one added later
 * takes effect. Each Create method fills a fresh Styles instance through its Populate counterpart.
 * Most brushes are looked up by resource key through dynamic resources, so they follow whatever
 * theme resources are in scope at runtime.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    public partial class CompiledThemeStyles
    {
        /// <summary>
        /// Appends eight styles to the given collection without clearing it, so calling it twice on
        /// the same collection adds every style twice.
        /// </summary>
        public static void PopulateTabControlStyles(IServiceProvider serviceProvider, Styles styles)
        {
            Style tabControl = new Style
            {
                Selector = Selectors.OfType(null, typeof (TabControl))
            };
            // The dynamic resource resolves the key when the style is applied and again if that
            // resource changes, so swapping theme resources recolors tab controls without
            // rebuilding this style.
            tabControl.Setters.Add(new Setter
            {
                Property = TemplatedControl.BackgroundProperty,
                Value = new DynamicResourceExtension("ThemeCardBrush")
            });
            styles.Add(tabControl);

            // Read the selector inner to outer: it matches any WrapPanel at any depth below a
            // TabControl, not only a direct child.
            Style tabControlWrapPanel = new Style
            {
                Selector = Selectors.OfType(Selectors.Descendant(Selectors.OfType(null, typeof (TabControl))),
                    typeof (WrapPanel))
            };
            tabControlWrapPanel.Setters.Add(new Setter
            {
                Property = Panel.BackgroundProperty,
                Value = new DynamicResourceExtension("ThemeAccentBrush2")
            });
            styles.Add(tabControlWrapPanel);

            // These setters target the TabItem itself, while the state styles further down target
            // the content presenter inside the TabItem's template.
            Style tabItem = new Style
            {
                Selector = Selectors.OfType(null, typeof (TabItem))
            };
            tabItem.Setters.Add(new Setter
            {
                Property = TemplatedControl.ForegroundProperty,
                Value = new DynamicResourceExtension("HighlightForegroundBrush")
            });
            tabItem.Setters.Add(new Setter
            {
                Property = TemplatedControl.FontSizeProperty,
                Value = 12.0
            });
            tabItem.Setters.Add(new Setter
            {
                Property = Layoutable.VerticalAlignmentProperty,
                Value = VerticalAlignment.Center
            });
            tabItem.Setters.Add(new Setter
            {
                Property = TemplatedControl.BackgroundProperty,
                Value = new DynamicResourceExtension("ThemeAccentBrush2")
            });
            tabItem.Setters.Add(new Setter
            {
                Property = Layoutable.MarginProperty,
                Value = new Thickness(0.0, 0.0, 0.0, 0.0)
            });
            // Thickness arguments run left, top, right, bottom, so this gives 14 units of padding
            // on each side horizontally and none vertically.
            tabItem.Setters.Add(new Setter
            {
                Property = TemplatedControl.PaddingProperty,
                Value = new Thickness(14.0, 0.0, 14.0, 0.0)
            });
            // Only the bottom edge gets a border, 2 units thick; the other three edges are zero.
            tabItem.Setters.Add(new Setter
            {
                Property = TemplatedControl.BorderThicknessProperty,
                Value = new Thickness(0.0, 0.0, 0.0, 2.0)
            });
            tabItem.Setters.Add(new Setter
            {
                Property = TemplatedControl.BorderBrushProperty,
                Value = new ImmutableSolidColorBrush(16777215u)
            });
            tabItem.Setters.Add(new Setter
            {
                Property = ContentControl.VerticalContentAlignmentProperty,
                Value = VerticalAlignment.Center
            });
            // A fixed height of 54 combined with centered vertical content keeps the tab text in
            // the middle of the strip whatever its font size.
            tabItem.Setters.Add(new Setter
            {
                Property = Layoutable.HeightProperty,
                Value = 54.0
            });
            styles.Add(tabItem);

            // Child matches only a TextBlock that is a direct child of a TabItem, so text nested
            // deeper inside an item is not reached by this style.
            Style tabItemText = new Style
            {
                Selector = Selectors.OfType(Selectors.Child(Selectors.OfType(null, typeof (TabItem))),
                    typeof (TextBlock))
            };
            tabItemText.Setters.Add(new Setter
            {
                Property = TextBlock.ForegroundProperty,
                Value = new DynamicResourceExtension("HighlightForegroundBrush")
            });
            styles.Add(tabItemText);

            // Template steps into the TabItem's control template, which ordinary selectors do not
            // reach. The chain then narrows to the ContentPresenter named PART_ContentPresenter
            // while the TabItem has the :pointerover pseudo-class.
            Style tabItemPointerOver = new Style
            {
                Selector = Selectors.Name(
                    Selectors.OfType(
                        Selectors.Template(Selectors.Class(Selectors.OfType(null, typeof (TabItem)), ":pointerover")),
                        typeof (ContentPresenter)), "PART_ContentPresenter")
            };
            tabItemPointerOver.Setters.Add(new Setter
            {
                Property = ContentPresenter.BackgroundProperty,
                Value = new DynamicResourceExtension("ThemeAccentBrush4")
            });
            styles.Add(tabItemPointerOver);

            // Added after the hover style, so for a selected tab under the pointer this
            // ThemeAccentBrush2 background would win over the hover brush if nothing followed it.
            Style tabItemSelected = new Style
            {
                Selector = Selectors.Name(
                    Selectors.OfType(
                        Selectors.Template(Selectors.Class(Selectors.OfType(null, typeof (TabItem)), ":selected")),
                        typeof (ContentPresenter)), "PART_ContentPresenter")
            };
            tabItemSelected.Setters.Add(new Setter
            {
                Property = ContentPresenter.BackgroundProperty,
                Value = new DynamicResourceExtension("ThemeAccentBrush2")
            });
            styles.Add(tabItemSelected);

            // Matches an item that is both selected and hovered and is added after the selected
            // style, so hovering the selected tab shows ThemeAccentBrush4 again. Without it, the
            // selected style would always win on the selected tab and the hover highlight would
            // disappear there.
            Style tabItemSelectedPointerOver = new Style
            {
                Selector = Selectors.Name(
                    Selectors.OfType(
                        Selectors.Template(Selectors.Class(
                            Selectors.Class(Selectors.OfType(null, typeof (TabItem)), ":selected"), ":pointerover")),
                        typeof (ContentPresenter)), "PART_ContentPresenter")
            };
            tabItemSelectedPointerOver.Setters.Add(new Setter
            {
                Property = ContentPresenter.BackgroundProperty,
                Value = new DynamicResourceExtension("ThemeAccentBrush4")
            });
            styles.Add(tabItemSelectedPointerOver);

            // Uses the same selector as the selected style above but is a separate Style that sets
            // only the border brush; the two set different properties, so their relative order
            // does not matter.
            Style tabItemSelectedBorder = new Style
            {
                Selector = Selectors.Name(
                    Selectors.OfType(
                        Selectors.Template(Selectors.Class(Selectors.OfType(null, typeof (TabItem)), ":selected")),
                        typeof (ContentPresenter)), "PART_ContentPresenter")
            };
            tabItemSelectedBorder.Setters.Add(new Setter
            {
                Property = ContentPresenter.BorderBrushProperty,
                Value = new DynamicResourceExtension("HighlightForegroundBrush")
            });
            styles.Add(tabItemSelectedBorder);
        }

        /// <summary>
        /// Returns a new collection holding only the tab styles, passing the provider through
        /// unchanged.
        /// </summary>
        public static Styles CreateTabControlStyles(IServiceProvider serviceProvider)
        {
            Styles styles = new Styles();
            PopulateTabControlStyles(serviceProvider, styles);
            return styles;
        }

        public static void PopulateTextBlockStyles(IServiceProvider serviceProvider, Styles styles)
        {
            // Base URI against which the font family is resolved from the application's avares
            // assets; the TextBlock and TextBox font setters share this one instance.
            Uri baseUri = new Uri("avares://Citrus.Avalonia/Theme/TextBlockStyles.xaml");

            Style textBlock = new Style
            {
                Selector = Selectors.OfType(null, typeof (TextBlock))
            };
            textBlock.Setters.Add(new Setter
            {
                Property = TextBlock.ForegroundProperty,
                Value = new DynamicResourceExtension("ThemeForegroundBrush")
            });
            textBlock.Setters.Add(new Setter
            {
                Property = TextBlock.FontFamilyProperty,
                Value = new FontFamily(baseUri, "Ubuntu")
            });
            textBlock.Setters.Add(new Setter
            {
                Property = TextBlock.FontSizeProperty,
                Value = 14.0
            });
            styles.Add(textBlock);

            // TextBox is a templated control, so it is styled through TemplatedControl properties;
            // it gets the same font family and size as plain text but no foreground setter here.
            Style textBox = new Style
            {
                Selector = Selectors.OfType(null, typeof (TextBox))
            };
            textBox.Setters.Add(new Setter
            {
                Property = TemplatedControl.FontFamilyProperty,
                Value = new FontFamily(baseUri, "Ubuntu")
            });
            textBox.Setters.Add(new Setter
            {
                Property = TemplatedControl.FontSizeProperty,
                Value = 14.0
            });
            styles.Add(textBox);

            // The Class step narrows the TextBlock match to elements carrying the Heading class.
            // Because this style is added after the base TextBlock style, its size of 15 replaces
            // 14 on such elements.
            Style heading = new Style
            {
                Selector = Selectors.Class(Selectors.OfType(null, typeof (TextBlock)), "Heading")
            };
            // Adds 10 units of space above a heading and 5 below, with no horizontal margin.
            heading.Setters.Add(new Setter
            {
                Property = Layoutable.MarginProperty,
                Value = new Thickness(0.0, 10.0, 0.0, 5.0)
            });
            heading.Setters.Add(new Setter
            {
                Property = TextBlock.FontWeightProperty,
                Value = FontWeight.SemiBold
            });
            heading.Setters.Add(new Setter
            {
                Property = TextBlock.ForegroundProperty,
                Value = new DynamicResourceExtension("ThemeForegroundBrush")
            });
            heading.Setters.Add(new Setter
            {
                Property = TextBlock.FontSizeProperty,
                Value = 15.0
            });
            styles.Add(heading);

            // Caption and Accent change only the foreground, so these text blocks keep the base
            // font family and size of 14 from the first style.
            Style caption = new Style
            {
                Selector = Selectors.Class(Selectors.OfType(null, typeof (TextBlock)), "Caption")
            };
            caption.Setters.Add(new Setter
            {
                Property = TextBlock.ForegroundProperty,
                Value = new DynamicResourceExtension("ThemeControlHighBrush")
            });
            styles.Add(caption);

            Style accent = new Style
            {
                Selector = Selectors.Class(Selectors.OfType(null, typeof (TextBlock)), "Accent")
            };
            accent.Setters.Add(new Setter
            {
                Property = TextBlock.ForegroundProperty,
                Value = new DynamicResourceExtension("HighlightBrush")
            });
            styles.Add(accent);
        }

        /// <summary>
        /// Returns a new collection holding only the text styles, built the same way as the tab
        /// styles.
        /// </summary>
        public static Styles CreateTextBlockStyles(IServiceProvider serviceProvider)
        {
            Styles styles = new Styles();
            PopulateTextBlockStyles(serviceProvider, styles);
            return styles;
        }
    }
}
