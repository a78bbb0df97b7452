namespace CompiledAvaloniaXaml {
    using System;
    public partial class CompiledThemeStyles
    {
        /// <summary>
        /// Fills the given Styles collection with the toggle button theme: base look, then hover,
        /// pressed and checked states, then a parallel set for the "Primary" class. Styles are
        /// added in a fixed order, and when two matching styles set the same property with equal
        /// selector weight, the one added later wins, so reordering the blocks changes which brush
        /// shows.
        /// </summary>
        public static void Populate(global::System.IServiceProvider serviceProvider, global::Avalonia.Styling.Styles styles)
        {
            // The context carries the service provider, the service root and the resource URI;
            // dynamic resource lookups and the name scope below both go through it, so it must
            // exist before any setter is built.
            XamlIlContext.Context<global::Avalonia.Styling.Styles> context = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(serviceProvider, new object[] {
                ((object)(CompiledThemeStyles.ServiceRoot.Singleton)),
            }, "avares://Citrus.Avalonia/Theme/ToggleButtonStyles.xaml");
            // The caller's collection is both root and intermediate root, so every style lands
            // directly in it rather than in a fresh object.
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            global::Avalonia.Styling.Styles root = styles;
            global::Avalonia.Styling.Styles parent = root;
            // Every PushParent in this method is matched by a PopParent, keeping the parent stack
            // balanced; a markup extension sees the innermost pushed object as its owner while
            // ProvideValue runs.
            context.PushParent(parent);
            global::Avalonia.Styling.Styles target = parent;
            global::Avalonia.Styling.Styles baseTarget = parent;
            global::Avalonia.Styling.Style baseStyle = new global::Avalonia.Styling.Style();
            global::Avalonia.Styling.Style style = baseStyle;
            context.PushParent(style);
            // Plain type selector: matches every ToggleButton, with no class or pseudo-class, so
            // these are the lowest-priority values in this set.
            style.Selector = global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Primitives.ToggleButton));
            global::Avalonia.Styling.Style baseOwner = style;
            ((global::Avalonia.Styling.StyleBase)style).Add(((global::Avalonia.Styling.SetterBase)new global::Avalonia.Styling.Setter() {
                // Zero border on all four sides; the look relies on background and rounded corners
                // instead of an outline.
                Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty,
                Value = new global::Avalonia.Thickness(0D, 0D, 0D, 0D)
            }));
            ((global::Avalonia.Styling.StyleBase)baseOwner).Add((global::Avalonia.Styling.SetterBase)new global::Avalonia.Styling.Setter() {
                // Uniform 14 padding, for example a 20-high text line yields a 48-high button
                // before any extra margins.
                Property = global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty,
                Value = new global::Avalonia.Thickness(14, 14, 14, 14)
            });
            global::Avalonia.Styling.Setter backgroundSetter = new global::Avalonia.Styling.Setter();
            global::Avalonia.Styling.Setter setter = backgroundSetter;
            // The setter is pushed so the dynamic resource extension can find it as its target
            // while it builds the binding.
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty;
            global::Avalonia.Styling.Setter backgroundTarget = setter;
            global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension backgroundResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ThemeBorderHighBrush");
            XamlIlContext.Context<global::Avalonia.Styling.Styles> backgroundProvider = context;
            // The target property is set only for the duration of ProvideValue and cleared right
            // after, so it never leaks into the next lookup.
            context.ProvideTargetProperty = XamlIlHelpers.ai();
            // A dynamic resource gives a binding, not a brush; the setter follows the resource, so
            // swapping theme dictionaries at run time repaints the button.
            global::Avalonia.Data.IBinding backgroundBinding = backgroundResource.ProvideValue(backgroundProvider);
            context.ProvideTargetProperty = null;
            backgroundTarget.Value = backgroundBinding;
            context.PopParent();
            ((global::Avalonia.Styling.StyleBase)baseOwner).Add((global::Avalonia.Styling.SetterBase)backgroundSetter);
            context.PopParent();
            baseTarget.Add((global::Avalonia.Styling.IStyle)baseStyle);
            global::Avalonia.Styling.Styles foregroundTarget = target;
            global::Avalonia.Styling.Style foregroundStyle = new global::Avalonia.Styling.Style();
            style = foregroundStyle;
            context.PushParent(style);
            // Same selector as the first style but kept as a separate style; it only adds the
            // foreground, so it combines with the first rather than replacing it.
            style.Selector = global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Primitives.ToggleButton));
            global::Avalonia.Styling.Style foregroundOwner = style;
            global::Avalonia.Styling.Setter foregroundSetter = new global::Avalonia.Styling.Setter();
            setter = foregroundSetter;
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty;
            global::Avalonia.Styling.Setter foregroundSetterTarget = setter;
            global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension foregroundResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("HighlightForegroundBrush");
            XamlIlContext.Context<global::Avalonia.Styling.Styles> foregroundProvider = context;
            context.ProvideTargetProperty = XamlIlHelpers.ai();
            global::Avalonia.Data.IBinding foregroundBinding = foregroundResource.ProvideValue(foregroundProvider);
            context.ProvideTargetProperty = null;
            foregroundSetterTarget.Value = foregroundBinding;
            context.PopParent();
            ((global::Avalonia.Styling.StyleBase)foregroundOwner).Add((global::Avalonia.Styling.SetterBase)foregroundSetter);
            context.PopParent();
            foregroundTarget.Add((global::Avalonia.Styling.IStyle)foregroundStyle);
            global::Avalonia.Styling.Styles cornerTarget = target;
            global::Avalonia.Styling.Style cornerStyle = new global::Avalonia.Styling.Style();
            // This style has no dynamic resource, so no parent push is needed around its setter.
            cornerStyle.Selector = global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Primitives.ToggleButton));
            ((global::Avalonia.Styling.StyleBase)cornerStyle).Add((global::Avalonia.Styling.SetterBase)new global::Avalonia.Styling.Setter() {
                // A corner radius of 5 on every corner applies to all toggle buttons, Primary
                // included.
                Property = global::Avalonia.Controls.Primitives.TemplatedControl.CornerRadiusProperty,
                Value = new global::Avalonia.CornerRadius(5, 5, 5, 5)
            });
            cornerTarget.Add((global::Avalonia.Styling.IStyle)cornerStyle);
            global::Avalonia.Styling.Styles hoverTarget = target;
            global::Avalonia.Styling.Style hoverStyle = new global::Avalonia.Styling.Style();
            style = hoverStyle;
            context.PushParent(style);
            // Targets the ContentPresenter inside the template of a ToggleButton under the
            // pointer, not the button itself; the hover colour therefore paints the presenter, and
            // setting Background on the button alone would not override it.
            style.Selector = global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Primitives.ToggleButton)), ":pointerover")), typeof(global::Avalonia.Controls.Presenters.ContentPresenter));
            global::Avalonia.Styling.Style hoverOwner = style;
            global::Avalonia.Styling.Setter hoverSetter = new global::Avalonia.Styling.Setter();
            setter = hoverSetter;
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
            global::Avalonia.Styling.Setter hoverSetterTarget = setter;
            global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension hoverResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ThemeBorderHighBrush");
            XamlIlContext.Context<global::Avalonia.Styling.Styles> hoverProvider = context;
            context.ProvideTargetProperty = XamlIlHelpers.ai();
            global::Avalonia.Data.IBinding hoverBinding = hoverResource.ProvideValue(hoverProvider);
            context.ProvideTargetProperty = null;
            hoverSetterTarget.Value = hoverBinding;
            context.PopParent();
            ((global::Avalonia.Styling.StyleBase)hoverOwner).Add((global::Avalonia.Styling.SetterBase)hoverSetter);
            context.PopParent();
            hoverTarget.Add((global::Avalonia.Styling.IStyle)hoverStyle);
            global::Avalonia.Styling.Styles pressedTarget = target;
            global::Avalonia.Styling.Style pressedStyle = new global::Avalonia.Styling.Style();
            style = pressedStyle;
            context.PushParent(style);
            // Pressed is added after hover, so while both pseudo-classes hold, the pressed brush
            // wins on the presenter.
            style.Selector = global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Primitives.ToggleButton)), ":pressed")), typeof(global::Avalonia.Controls.Presenters.ContentPresenter));
            global::Avalonia.Styling.Style pressedOwner = style;
            global::Avalonia.Styling.Setter pressedSetter = new global::Avalonia.Styling.Setter();
            setter = pressedSetter;
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
            global::Avalonia.Styling.Setter pressedSetterTarget = setter;
            // Pressed and checked share the same highlight brush, so a checked button looks like
            // one held down.
            global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension pressedResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("HighlightBrush");
            XamlIlContext.Context<global::Avalonia.Styling.Styles> pressedProvider = context;
            context.ProvideTargetProperty = XamlIlHelpers.ai();
            global::Avalonia.Data.IBinding pressedBinding = pressedResource.ProvideValue(pressedProvider);
            context.ProvideTargetProperty = null;
            pressedSetterTarget.Value = pressedBinding;
            context.PopParent();
            ((global::Avalonia.Styling.StyleBase)pressedOwner).Add((global::Avalonia.Styling.SetterBase)pressedSetter);
            context.PopParent();
            pressedTarget.Add((global::Avalonia.Styling.IStyle)pressedStyle);
            global::Avalonia.Styling.Styles checkedTarget = target;
            global::Avalonia.Styling.Style checkedStyle = new global::Avalonia.Styling.Style();
            style = checkedStyle;
            context.PushParent(style);
            // Added after pressed, so a checked button keeps this brush even while hovered or
            // pressed where the properties coincide.
            style.Selector = global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Primitives.ToggleButton)), ":checked")), typeof(global::Avalonia.Controls.Presenters.ContentPresenter));
            global::Avalonia.Styling.Style checkedOwner = style;
            global::Avalonia.Styling.Setter checkedSetter = new global::Avalonia.Styling.Setter();
            setter = checkedSetter;
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
            global::Avalonia.Styling.Setter checkedSetterTarget = setter;
            global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension checkedResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("HighlightBrush");
            XamlIlContext.Context<global::Avalonia.Styling.Styles> checkedProvider = context;
            context.ProvideTargetProperty = XamlIlHelpers.ai();
            global::Avalonia.Data.IBinding checkedBinding = checkedResource.ProvideValue(checkedProvider);
            context.ProvideTargetProperty = null;
            checkedSetterTarget.Value = checkedBinding;
            context.PopParent();
            ((global::Avalonia.Styling.StyleBase)checkedOwner).Add((global::Avalonia.Styling.SetterBase)checkedSetter);
            context.PopParent();
            checkedTarget.Add((global::Avalonia.Styling.IStyle)checkedStyle);
            global::Avalonia.Styling.Styles primaryTarget = target;
            global::Avalonia.Styling.Style primaryStyle = new global::Avalonia.Styling.Style();
            style = primaryStyle;
            context.PushParent(style);
            // The Primary class adds weight over the bare type selector, so these values beat the
            // base ones for buttons carrying that class regardless of order.
            style.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Primitives.ToggleButton)), "Primary");
            global::Avalonia.Styling.Style primaryOwner = style;
            global::Avalonia.Styling.Setter primarySetter = new global::Avalonia.Styling.Setter();
            setter = primarySetter;
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty;
            global::Avalonia.Styling.Setter primarySetterTarget = setter;
            // Currently resolves to the same resource key as the base background; the Primary look
            // differs only in its pressed and checked brushes.
            global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension primaryResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ThemeBorderHighBrush");
            XamlIlContext.Context<global::Avalonia.Styling.Styles> primaryProvider = context;
            context.ProvideTargetProperty = XamlIlHelpers.ai();
            global::Avalonia.Data.IBinding primaryBinding = primaryResource.ProvideValue(primaryProvider);
            context.ProvideTargetProperty = null;
            primarySetterTarget.Value = primaryBinding;
            context.PopParent();
            ((global::Avalonia.Styling.StyleBase)primaryOwner).Add((global::Avalonia.Styling.SetterBase)primarySetter);
            context.PopParent();
            primaryTarget.Add((global::Avalonia.Styling.IStyle)primaryStyle);
            global::Avalonia.Styling.Styles primaryForegroundTarget = target;
            global::Avalonia.Styling.Style primaryForegroundStyle = new global::Avalonia.Styling.Style();
            style = primaryForegroundStyle;
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Primitives.ToggleButton)), "Primary");
            global::Avalonia.Styling.Style primaryForegroundOwner = style;
            global::Avalonia.Styling.Setter primaryForegroundSetter = new global::Avalonia.Styling.Setter();
            setter = primaryForegroundSetter;
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty;
            global::Avalonia.Styling.Setter primaryForegroundSetterTarget = setter;
            global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension primaryForegroundResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("HighlightForegroundBrush");
            XamlIlContext.Context<global::Avalonia.Styling.Styles> primaryForegroundProvider = context;
            context.ProvideTargetProperty = XamlIlHelpers.ai();
            global::Avalonia.Data.IBinding primaryForegroundBinding = primaryForegroundResource.ProvideValue(primaryForegroundProvider);
            context.ProvideTargetProperty = null;
            primaryForegroundSetterTarget.Value = primaryForegroundBinding;
            context.PopParent();
            ((global::Avalonia.Styling.StyleBase)primaryForegroundOwner).Add((global::Avalonia.Styling.SetterBase)primaryForegroundSetter);
            context.PopParent();
            primaryForegroundTarget.Add((global::Avalonia.Styling.IStyle)primaryForegroundStyle);
            global::Avalonia.Styling.Styles primaryCornerTarget = target;
            global::Avalonia.Styling.Style primaryCornerStyle = new global::Avalonia.Styling.Style();
            // Repeats the base corner radius for Primary buttons; changing one without the other
            // makes the two variants differ.
            primaryCornerStyle.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Primitives.ToggleButton)), "Primary");
            ((global::Avalonia.Styling.StyleBase)primaryCornerStyle).Add((global::Avalonia.Styling.SetterBase)new global::Avalonia.Styling.Setter() {
                Property = global::Avalonia.Controls.Primitives.TemplatedControl.CornerRadiusProperty,
                Value = new global::Avalonia.CornerRadius(5, 5, 5, 5)
            });
            primaryCornerTarget.Add((global::Avalonia.Styling.IStyle)primaryCornerStyle);
            global::Avalonia.Styling.Styles primaryHoverTarget = target;
            global::Avalonia.Styling.Style primaryHoverStyle = new global::Avalonia.Styling.Style();
            style = primaryHoverStyle;
            context.PushParent(style);
            // Class then pseudo-class: matches a Primary ToggleButton under the pointer and,
            // through its template, its ContentPresenter.
            style.Selector = global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Primitives.ToggleButton)), "Primary"), ":pointerover")), typeof(global::Avalonia.Controls.Presenters.ContentPresenter));
            global::Avalonia.Styling.Style primaryHoverOwner = style;
            global::Avalonia.Styling.Setter primaryHoverSetter = new global::Avalonia.Styling.Setter();
            setter = primaryHoverSetter;
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
            global::Avalonia.Styling.Setter primaryHoverSetterTarget = setter;
            global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension primaryHoverResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ThemeBorderHighBrush");
            XamlIlContext.Context<global::Avalonia.Styling.Styles> primaryHoverProvider = context;
            context.ProvideTargetProperty = XamlIlHelpers.ai();
            global::Avalonia.Data.IBinding primaryHoverBinding = primaryHoverResource.ProvideValue(primaryHoverProvider);
            context.ProvideTargetProperty = null;
            primaryHoverSetterTarget.Value = primaryHoverBinding;
            context.PopParent();
            ((global::Avalonia.Styling.StyleBase)primaryHoverOwner).Add((global::Avalonia.Styling.SetterBase)primaryHoverSetter);
            context.PopParent();
            primaryHoverTarget.Add((global::Avalonia.Styling.IStyle)primaryHoverStyle);
            global::Avalonia.Styling.Styles primaryPressedTarget = target;
            global::Avalonia.Styling.Style primaryPressedStyle = new global::Avalonia.Styling.Style();
            style = primaryPressedStyle;
            context.PushParent(style);
            // Primary pressed uses the accent brush instead of the highlight brush used by plain
            // toggle buttons.
            style.Selector = global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Primitives.ToggleButton)), "Primary"), ":pressed")), typeof(global::Avalonia.Controls.Presenters.ContentPresenter));
            global::Avalonia.Styling.Style primaryPressedOwner = style;
            global::Avalonia.Styling.Setter primaryPressedSetter = new global::Avalonia.Styling.Setter();
            setter = primaryPressedSetter;
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
            global::Avalonia.Styling.Setter primaryPressedSetterTarget = setter;
            global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension primaryPressedResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ThemeAccentBrush");
            XamlIlContext.Context<global::Avalonia.Styling.Styles> primaryPressedProvider = context;
            context.ProvideTargetProperty = XamlIlHelpers.ai();
            global::Avalonia.Data.IBinding primaryPressedBinding = primaryPressedResource.ProvideValue(primaryPressedProvider);
            context.ProvideTargetProperty = null;
            primaryPressedSetterTarget.Value = primaryPressedBinding;
            context.PopParent();
            ((global::Avalonia.Styling.StyleBase)primaryPressedOwner).Add((global::Avalonia.Styling.SetterBase)primaryPressedSetter);
            context.PopParent();
            primaryPressedTarget.Add((global::Avalonia.Styling.IStyle)primaryPressedStyle);
            // Unlike the earlier blocks this one keeps no separate target alias but adds straight
            // to the same collection, so the order is unchanged.
            global::Avalonia.Styling.Style primaryCheckedStyle = new global::Avalonia.Styling.Style();
            style = primaryCheckedStyle;
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.OfType(global::Avalonia.Styling.Selectors.Template(global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Primitives.ToggleButton)), "Primary"), ":checked")), typeof(global::Avalonia.Controls.Presenters.ContentPresenter));
            global::Avalonia.Styling.Style primaryCheckedOwner = style;
            global::Avalonia.Styling.Setter primaryCheckedSetter = new global::Avalonia.Styling.Setter();
            setter = primaryCheckedSetter;
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
            global::Avalonia.Styling.Setter primaryCheckedSetterTarget = setter;
            // Primary checked matches Primary pressed, both using the accent brush.
            global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension primaryCheckedResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ThemeAccentBrush");
            XamlIlContext.Context<global::Avalonia.Styling.Styles> primaryCheckedProvider = context;
            context.ProvideTargetProperty = XamlIlHelpers.ai();
            global::Avalonia.Data.IBinding primaryCheckedBinding = primaryCheckedResource.ProvideValue(primaryCheckedProvider);
            context.ProvideTargetProperty = null;
            primaryCheckedSetterTarget.Value = primaryCheckedBinding;
            context.PopParent();
            ((global::Avalonia.Styling.StyleBase)primaryCheckedOwner).Add((global::Avalonia.Styling.SetterBase)primaryCheckedSetter);
            context.PopParent();
            target.Add((global::Avalonia.Styling.IStyle)primaryCheckedStyle);
            // Pops the root Styles pushed at the start, leaving the parent stack empty.
            context.PopParent();
            {
                global::Avalonia.StyledElement element;
                // A Styles collection is normally not a StyledElement, so this branch is usually
                // skipped; it only attaches the name scope when the root can hold one.
                if ((((object)root)) is global::Avalonia.StyledElement)
                {
                    global::Avalonia.Controls.NameScope.SetNameScope((element = ((global::Avalonia.StyledElement)(root))), context.AvaloniaNameScope);
                }
            }
            // Completing the name scope marks that no more names will be registered; it runs
            // whether or not the scope was attached.
            context.AvaloniaNameScope.Complete();
        }
        /// <summary>
        /// Builds a new, empty Styles and fills it, for callers that have no existing collection to
        /// populate.
        /// </summary>
        public static global::Avalonia.Styling.Styles Create(global::System.IServiceProvider serviceProvider)
        {
            global::Avalonia.Styling.Styles styles = new global::Avalonia.Styling.Styles();
            CompiledThemeStyles.Populate(serviceProvider, styles);
            return styles;
        }
    }
}
