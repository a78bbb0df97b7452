/*
 * Fills a Styles collection with the look of ToggleButton. Plain styles set a zero border, 14
 * padding, a 5 corner radius, and themed background and foreground. State styles then recolor the
 * ContentPresenter inside the control's template on pointer-over, press and check. The same set
 * repeats for buttons with the Primary class, whose pressed and checked states use
 * ThemeAccentBrush instead of HighlightBrush. Colors come from DynamicResourceExtension lookups
 * resolved through one shared context, and every style and setter pushed onto its parent stack is
 * popped again.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    public partial class CompiledThemeStyles
    {
        /// <summary>
        /// Adds to the given collection instead of replacing it, so any styles already there stay
        /// ahead of these in order.
        /// </summary>
        public static void PopulateToggleButtonStyles(IServiceProvider serviceProvider, Styles styles)
        {
            // The context serves as the service provider for every ProvideValue call below.
            // RootObject and IntermediateRoot both point at the collection being filled.
            var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { ToggleButtonStylesHolder.Singleton }, "avares://Citrus.Avalonia/Theme/ToggleButtonStyles.xaml");
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            // The collection stays at the bottom of the parent stack until the final PopParent, so
            // each lookup sees it beneath the style and setter being built.
            context.PushParent(styles);
            var baseStyle = new Style();
            context.PushParent(baseStyle);
            // A null previous selector makes this match every ToggleButton, whatever its classes
            // or state.
            baseStyle.Selector = Selectors.OfType(null, typeof(ToggleButton));
            baseStyle.Add(new Setter {
                Property = TemplatedControl.BorderThicknessProperty,
                Value = new Thickness(0D, 0D, 0D, 0D)
            });
            // Padding is 14 on all four sides, and the border thickness above is zeroed so no
            // border shows around the background.
            baseStyle.Add(new Setter {
                Property = TemplatedControl.PaddingProperty,
                Value = new Thickness(14, 14, 14, 14)
            });
            var backgroundSetter = new Setter();
            context.PushParent(backgroundSetter);
            backgroundSetter.Property = TemplatedControl.BackgroundProperty;
            var backgroundResource = new DynamicResourceExtension("ThemeBorderHighBrush");
            // The target-property provider is set only around ProvideValue and reset to null right
            // after, so the next lookup cannot pick up a stale target.
            context.ProvideTargetProperty = XamlIlHelpers.TargetPropertyProvider();
            IBinding backgroundBinding = backgroundResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            backgroundSetter.Value = backgroundBinding;
            // Pops the setter. The PopParent after the Add removes the style, leaving only the
            // collection on the stack.
            context.PopParent();
            baseStyle.Add(backgroundSetter);
            context.PopParent();
            styles.Add(baseStyle);
            // Foreground is set in its own style with the same ToggleButton selector, so it
            // matches the same buttons as the base style.
            var foregroundStyle = new Style();
            context.PushParent(foregroundStyle);
            foregroundStyle.Selector = Selectors.OfType(null, typeof(ToggleButton));
            var foregroundSetter = new Setter();
            context.PushParent(foregroundSetter);
            foregroundSetter.Property = TemplatedControl.ForegroundProperty;
            var foregroundResource = new DynamicResourceExtension("HighlightForegroundBrush");
            context.ProvideTargetProperty = XamlIlHelpers.TargetPropertyProvider();
            IBinding foregroundBinding = foregroundResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            foregroundSetter.Value = foregroundBinding;
            context.PopParent();
            foregroundStyle.Add(foregroundSetter);
            context.PopParent();
            styles.Add(foregroundStyle);
            var cornerStyle = new Style();
            // This style has no resource lookup, so it is never pushed onto the parent stack. Only
            // styles holding a DynamicResource setter are pushed.
            cornerStyle.Selector = Selectors.OfType(null, typeof(ToggleButton));
            cornerStyle.Add(new Setter {
                Property = TemplatedControl.CornerRadiusProperty,
                Value = new CornerRadius(5, 5, 5, 5)
            });
            styles.Add(cornerStyle);
            var hoverStyle = new Style();
            context.PushParent(hoverStyle);
            // Reads as ToggleButton:pointerover /template/ ContentPresenter. The Background goes
            // to the presenter inside the template, not to the button, and applies only while the
            // pointer is over it.
            hoverStyle.Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.OfType(null, typeof(ToggleButton)), ":pointerover")), typeof(ContentPresenter));
            var hoverSetter = new Setter();
            context.PushParent(hoverSetter);
            hoverSetter.Property = ContentPresenter.BackgroundProperty;
            // Hover resolves to the same ThemeBorderHighBrush as the base background.
            var hoverResource = new DynamicResourceExtension("ThemeBorderHighBrush");
            context.ProvideTargetProperty = XamlIlHelpers.TargetPropertyProvider();
            IBinding hoverBinding = hoverResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            hoverSetter.Value = hoverBinding;
            context.PopParent();
            hoverStyle.Add(hoverSetter);
            context.PopParent();
            styles.Add(hoverStyle);
            var pressedStyle = new Style();
            context.PushParent(pressedStyle);
            pressedStyle.Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.OfType(null, typeof(ToggleButton)), ":pressed")), typeof(ContentPresenter));
            var pressedSetter = new Setter();
            context.PushParent(pressedSetter);
            pressedSetter.Property = ContentPresenter.BackgroundProperty;
            // Pressed and checked both resolve to HighlightBrush, so a checked button shows the
            // same background as a pressed one.
            var pressedResource = new DynamicResourceExtension("HighlightBrush");
            context.ProvideTargetProperty = XamlIlHelpers.TargetPropertyProvider();
            IBinding pressedBinding = pressedResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            pressedSetter.Value = pressedBinding;
            context.PopParent();
            pressedStyle.Add(pressedSetter);
            context.PopParent();
            styles.Add(pressedStyle);
            var checkedStyle = new Style();
            context.PushParent(checkedStyle);
            // Selector ToggleButton:checked /template/ ContentPresenter keeps the highlight after
            // release for as long as the button is checked.
            checkedStyle.Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.OfType(null, typeof(ToggleButton)), ":checked")), typeof(ContentPresenter));
            var checkedSetter = new Setter();
            context.PushParent(checkedSetter);
            checkedSetter.Property = ContentPresenter.BackgroundProperty;
            var checkedResource = new DynamicResourceExtension("HighlightBrush");
            context.ProvideTargetProperty = XamlIlHelpers.TargetPropertyProvider();
            IBinding checkedBinding = checkedResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            checkedSetter.Value = checkedBinding;
            context.PopParent();
            checkedStyle.Add(checkedSetter);
            context.PopParent();
            styles.Add(checkedStyle);
            var primaryStyle = new Style();
            context.PushParent(primaryStyle);
            // Matches only ToggleButtons whose Classes contain Primary. Those buttons also match
            // every plain ToggleButton style above.
            primaryStyle.Selector = Selectors.Class(Selectors.OfType(null, typeof(ToggleButton)), "Primary");
            var primarySetter = new Setter();
            context.PushParent(primarySetter);
            primarySetter.Property = TemplatedControl.BackgroundProperty;
            var primaryResource = new DynamicResourceExtension("ThemeBorderHighBrush");
            context.ProvideTargetProperty = XamlIlHelpers.TargetPropertyProvider();
            IBinding primaryBinding = primaryResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            primarySetter.Value = primaryBinding;
            context.PopParent();
            primaryStyle.Add(primarySetter);
            context.PopParent();
            styles.Add(primaryStyle);
            var primaryForegroundStyle = new Style();
            context.PushParent(primaryForegroundStyle);
            primaryForegroundStyle.Selector = Selectors.Class(Selectors.OfType(null, typeof(ToggleButton)), "Primary");
            var primaryForegroundSetter = new Setter();
            context.PushParent(primaryForegroundSetter);
            primaryForegroundSetter.Property = TemplatedControl.ForegroundProperty;
            var primaryForegroundResource = new DynamicResourceExtension("HighlightForegroundBrush");
            context.ProvideTargetProperty = XamlIlHelpers.TargetPropertyProvider();
            IBinding primaryForegroundBinding = primaryForegroundResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            primaryForegroundSetter.Value = primaryForegroundBinding;
            context.PopParent();
            primaryForegroundStyle.Add(primaryForegroundSetter);
            context.PopParent();
            styles.Add(primaryForegroundStyle);
            var primaryCornerStyle = new Style();
            primaryCornerStyle.Selector = Selectors.Class(Selectors.OfType(null, typeof(ToggleButton)), "Primary");
            primaryCornerStyle.Add(new Setter {
                Property = TemplatedControl.CornerRadiusProperty,
                Value = new CornerRadius(5, 5, 5, 5)
            });
            styles.Add(primaryCornerStyle);
            var primaryHoverStyle = new Style();
            context.PushParent(primaryHoverStyle);
            // Nesting two Class calls gives ToggleButton.Primary:pointerover /template/
            // ContentPresenter, so both the class and the state must be present.
            primaryHoverStyle.Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.Class(Selectors.OfType(null, typeof(ToggleButton)), "Primary"), ":pointerover")), typeof(ContentPresenter));
            var primaryHoverSetter = new Setter();
            context.PushParent(primaryHoverSetter);
            primaryHoverSetter.Property = ContentPresenter.BackgroundProperty;
            var primaryHoverResource = new DynamicResourceExtension("ThemeBorderHighBrush");
            context.ProvideTargetProperty = XamlIlHelpers.TargetPropertyProvider();
            IBinding primaryHoverBinding = primaryHoverResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            primaryHoverSetter.Value = primaryHoverBinding;
            context.PopParent();
            primaryHoverStyle.Add(primaryHoverSetter);
            context.PopParent();
            styles.Add(primaryHoverStyle);
            var primaryPressedStyle = new Style();
            context.PushParent(primaryPressedStyle);
            primaryPressedStyle.Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.Class(Selectors.OfType(null, typeof(ToggleButton)), "Primary"), ":pressed")), typeof(ContentPresenter));
            var primaryPressedSetter = new Setter();
            context.PushParent(primaryPressedSetter);
            primaryPressedSetter.Property = ContentPresenter.BackgroundProperty;
            // Primary buttons differ from plain ones only here and in the checked style below,
            // where ThemeAccentBrush replaces HighlightBrush.
            var primaryPressedResource = new DynamicResourceExtension("ThemeAccentBrush");
            context.ProvideTargetProperty = XamlIlHelpers.TargetPropertyProvider();
            IBinding primaryPressedBinding = primaryPressedResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            primaryPressedSetter.Value = primaryPressedBinding;
            context.PopParent();
            primaryPressedStyle.Add(primaryPressedSetter);
            context.PopParent();
            styles.Add(primaryPressedStyle);
            var primaryCheckedStyle = new Style();
            context.PushParent(primaryCheckedStyle);
            primaryCheckedStyle.Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.Class(Selectors.OfType(null, typeof(ToggleButton)), "Primary"), ":checked")), typeof(ContentPresenter));
            var primaryCheckedSetter = new Setter();
            context.PushParent(primaryCheckedSetter);
            primaryCheckedSetter.Property = ContentPresenter.BackgroundProperty;
            var primaryCheckedResource = new DynamicResourceExtension("ThemeAccentBrush");
            context.ProvideTargetProperty = XamlIlHelpers.TargetPropertyProvider();
            IBinding primaryCheckedBinding = primaryCheckedResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            primaryCheckedSetter.Value = primaryCheckedBinding;
            context.PopParent();
            primaryCheckedStyle.Add(primaryCheckedSetter);
            context.PopParent();
            styles.Add(primaryCheckedStyle);
            // Pops the collection pushed by PushParent(styles) at the start, balancing the stack.
            context.PopParent();
            // The cast through object lets the type test compile. The name scope is attached only
            // when the collection is a StyledElement.
            if ((object)styles is StyledElement element)
            {
                NameScope.SetNameScope(element, context.AvaloniaNameScope);
            }
            // Complete runs whether or not a scope was attached, closing the name scope once all
            // styles are registered.
            context.AvaloniaNameScope.Complete();
        }
        /// <summary>
        /// Returns a new collection holding only these styles, for callers that have no existing
        /// Styles to fill.
        /// </summary>
        public static Styles CreateToggleButtonStyles(IServiceProvider serviceProvider)
        {
            var styles = new Styles();
            PopulateToggleButtonStyles(serviceProvider, styles);
            return styles;
        }
    }
}
