/*
 * Builds two Avalonia style sets in code, one for list boxes and one for menus, either into a
 * caller-supplied Styles collection or into a new one returned by the Create methods. Each
 * Populate method sets up a XAML context whose parent stack follows the nesting of the objects
 * being built: it pushes the root collection first and pops it last, just before completing the
 * name scope. Static values go straight into setters. Resource-backed values go through
 * CreateDynamicResourceSetter, which relies on the context's parent stack and target-property
 * provider at the moment it runs. CreateItemPresenterStyle builds the template-part styles shared
 * by the list item states.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class CompiledThemeStyles
    {
        /// <summary>
        /// Fills the given collection instead of allocating one, so the context's root object and
        /// intermediate root are the caller's instance; the URI string becomes the context's base
        /// URI.
        /// </summary>
        public static void PopulateListBoxStyles(IServiceProvider serviceProvider, Styles styles)
        {
            var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { ListBoxStylesHolder.Singleton }, "avares://Citrus.Avalonia/Theme/ListBoxStyles.xaml");
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            // The root collection stays on the parent stack for the whole method. Every push below
            // is paired with a pop, so the stack is back to this single entry before the final
            // pop.
            context.PushParent(styles);

            // Built with an initializer and no push because all its setters are static values;
            // only styles whose setters go through CreateDynamicResourceSetter are pushed while
            // those setters are made.
            var listBox = new Style { Selector = Selectors.OfType(null, typeof(ListBox)) };
            // 0x00FFFFFF is an ARGB value with zero alpha, so this brush is fully transparent
            // white.
            listBox.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            listBox.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)));
            listBox.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0d, 0d, 0d, 0d)));
            styles.Add(listBox);

            var listBoxItem = new Style();
            context.PushParent(listBoxItem);
            listBoxItem.Selector = Selectors.OfType(null, typeof(ListBoxItem));
            listBoxItem.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            // Only the left edge gets a 10-unit border, painted with the resource brush set on the
            // next line.
            listBoxItem.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(10d, 0d, 0d, 0d)));
            listBoxItem.Setters.Add(CreateDynamicResourceSetter(context, TemplatedControl.BorderBrushProperty, "ThemeBackgroundBrush"));
            listBoxItem.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(10d, 0d, 10d, 0d)));
            listBoxItem.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0d, 5d, 0d, 5d)));
            context.PopParent();
            styles.Add(listBoxItem);

            // Each state style targets the ContentPresenter inside the item's template and differs
            // only in selector and border brush key. Pointer-over alone uses the highlight key,
            // and the selected states use the accent key.
            styles.Add(CreateItemPresenterStyle(context,
                Selectors.Class(Selectors.OfType(null, typeof(ListBoxItem)), ":pointerover"),
                "HighlightBrush"));

            styles.Add(CreateItemPresenterStyle(context,
                Selectors.Class(Selectors.OfType(null, typeof(ListBoxItem)), ":selected"),
                "ThemeAccentBrush"));

            styles.Add(CreateItemPresenterStyle(context,
                Selectors.Class(Selectors.Class(Selectors.OfType(null, typeof(ListBoxItem)), ":selected"), ":focus"),
                "ThemeAccentBrush"));

            styles.Add(CreateItemPresenterStyle(context,
                Selectors.Class(Selectors.Class(Selectors.OfType(null, typeof(ListBoxItem)), ":selected"), ":pointerover"),
                "ThemeAccentBrush"));

            // The combination with the most classes, selected plus focus plus pointer-over,
            // switches back to the highlight key.
            styles.Add(CreateItemPresenterStyle(context,
                Selectors.Class(Selectors.Class(Selectors.Class(Selectors.OfType(null, typeof(ListBoxItem)), ":selected"), ":focus"), ":pointerover"),
                "HighlightBrush"));

            // Pops the collection pushed at the start. The name scope is completed only after all
            // styles have been added.
            context.PopParent();
            context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Creates an empty collection, fills it through PopulateListBoxStyles and returns it.
        /// </summary>
        public static Styles CreateListBoxStyles(IServiceProvider serviceProvider)
        {
            var styles = new Styles();
            PopulateListBoxStyles(serviceProvider, styles);
            return styles;
        }

        public static void PopulateMenuStyles(IServiceProvider serviceProvider, Styles styles)
        {
            var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { MenuStylesHolder.Singleton }, "avares://Citrus.Avalonia/Theme/MenuStyles.xaml");
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            context.PushParent(styles);

            var menu = new Style();
            context.PushParent(menu);
            menu.Selector = Selectors.OfType(null, typeof(Menu));
            menu.Setters.Add(CreateDynamicResourceSetter(context, TemplatedControl.ForegroundProperty, "ThemeForegroundBrush"));
            menu.Setters.Add(CreateDynamicResourceSetter(context, TemplatedControl.BackgroundProperty, "ThemeCardBrush"));
            context.PopParent();
            styles.Add(menu);

            var menuItem = new Style();
            context.PushParent(menuItem);
            menuItem.Selector = Selectors.OfType(null, typeof(MenuItem));
            menuItem.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 14d));
            // The font family is built with the context's base URI, so the family name is resolved
            // relative to the theme resource.
            menuItem.Setters.Add(new Setter(TemplatedControl.FontFamilyProperty, new FontFamily(((IUriContext)context).BaseUri, "Ubuntu")));
            menuItem.Setters.Add(CreateDynamicResourceSetter(context, TemplatedControl.BackgroundProperty, "ThemeCardBrush"));
            context.PopParent();
            styles.Add(menuItem);

            var menuItemPointerOver = new Style();
            context.PushParent(menuItemPointerOver);
            menuItemPointerOver.Selector = Selectors.Class(Selectors.OfType(null, typeof(MenuItem)), ":pointerover");
            menuItemPointerOver.Setters.Add(CreateDynamicResourceSetter(context, TemplatedControl.ForegroundProperty, "HighlightForegroundBrush"));
            context.PopParent();
            styles.Add(menuItemPointerOver);

            var menuItemSelected = new Style();
            context.PushParent(menuItemSelected);
            menuItemSelected.Selector = Selectors.Class(Selectors.OfType(null, typeof(MenuItem)), ":selected");
            menuItemSelected.Setters.Add(CreateDynamicResourceSetter(context, TemplatedControl.ForegroundProperty, "HighlightForegroundBrush"));
            context.PopParent();
            styles.Add(menuItemSelected);

            var subMenuItem = new Style();
            context.PushParent(subMenuItem);
            // Matches a MenuItem that is a direct child of another MenuItem, giving nested entries
            // the normal foreground and card background.
            subMenuItem.Selector = Selectors.OfType(Selectors.Child(Selectors.OfType(null, typeof(MenuItem))), typeof(MenuItem));
            subMenuItem.Setters.Add(CreateDynamicResourceSetter(context, TemplatedControl.ForegroundProperty, "ThemeForegroundBrush"));
            subMenuItem.Setters.Add(CreateDynamicResourceSetter(context, TemplatedControl.BackgroundProperty, "ThemeCardBrush"));
            context.PopParent();
            styles.Add(subMenuItem);

            // A second plain MenuItem style holding only the static border thickness, so it needs
            // no push.
            var menuItemBorder = new Style { Selector = Selectors.OfType(null, typeof(MenuItem)) };
            menuItemBorder.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)));
            styles.Add(menuItemBorder);

            // Uses the same selector as the earlier selected style but sets the background instead
            // of the foreground, so a selected item gets both.
            var menuItemSelectedBackground = new Style();
            context.PushParent(menuItemSelectedBackground);
            menuItemSelectedBackground.Selector = Selectors.Class(Selectors.OfType(null, typeof(MenuItem)), ":selected");
            menuItemSelectedBackground.Setters.Add(CreateDynamicResourceSetter(context, TemplatedControl.BackgroundProperty, "ThemeAccentBrush"));
            context.PopParent();
            styles.Add(menuItemSelectedBackground);

            // Targets the ContentPresenter named PART_HeaderPresenter inside a MenuItem's template
            // and pads the header by 5 on every side.
            var headerPresenter = new Style
            {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.OfType(null, typeof(MenuItem))), typeof(ContentPresenter)), "PART_HeaderPresenter")
            };
            headerPresenter.Setters.Add(new Setter(ContentPresenter.PaddingProperty, new Thickness(5d, 5d, 5d, 5d)));
            styles.Add(headerPresenter);

            context.PopParent();
            context.AvaloniaNameScope.Complete();
        }

        public static Styles CreateMenuStyles(IServiceProvider serviceProvider)
        {
            var styles = new Styles();
            PopulateMenuStyles(serviceProvider, styles);
            return styles;
        }

        /// <summary>
        /// Builds one list item state style by wrapping the item selector so it reaches the
        /// ContentPresenter in that item's template. It makes the presenter background transparent
        /// and binds the border brush to the named resource. The style is pushed while its dynamic
        /// setter is created and popped before it is returned, leaving the stack as the caller had
        /// it.
        /// </summary>
        private static Style CreateItemPresenterStyle(XamlIlContext.Context<Styles> context, Selector itemSelector, string borderBrushKey)
        {
            var style = new Style();
            context.PushParent(style);
            style.Selector = Selectors.OfType(Selectors.Template(itemSelector), typeof(ContentPresenter));
            style.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            style.Setters.Add(CreateDynamicResourceSetter(context, ContentPresenter.BorderBrushProperty, borderBrushKey));
            context.PopParent();
            return style;
        }

        /// <summary>
        /// Creates a setter whose value comes from DynamicResourceExtension. The setter is pushed
        /// so it is the current parent during ProvideValue. ProvideTargetProperty is set only
        /// around that call and cleared afterwards, so no provider carries over into later calls on
        /// the same context. For example, (BorderBrushProperty, "ThemeAccentBrush") yields a setter
        /// for BorderBrush holding whatever ProvideValue returns for that key.
        /// </summary>
        private static Setter CreateDynamicResourceSetter(XamlIlContext.Context<Styles> context, AvaloniaProperty property, string resourceKey)
        {
            var setter = new Setter();
            context.PushParent(setter);
            setter.Property = property;
            var extension = new DynamicResourceExtension(resourceKey);
            context.ProvideTargetProperty = XamlIlHelpers.TargetPropertyProvider();
            var value = extension.ProvideValue(context);
            context.ProvideTargetProperty = null;
            setter.Value = value;
            context.PopParent();
            return setter;
        }
    }
}
