/*
 * Builds Avalonia style rules in code for the NumericUpDown, ProgressBar, RadioButton and Slider
 * controls. Each control has a Populate method that appends its styles to a caller-supplied Styles
 * collection, and a Create method that does the same into a new collection and returns it.
 * Selectors are built by nesting calls from the inside out: the innermost call picks the control
 * type, and the outer calls add a pseudo-class, a template step, a child type and a name. Most
 * colors are looked up from theme resources by key.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    public partial class CompiledThemeStyles
    {
        /// <summary>
        /// Appends four styles to rootStyles, so entries already in the collection are kept ahead
        /// of them.
        /// </summary>
        public static void PopulateNumericUpDownStyles(IServiceProvider serviceProvider, Styles rootStyles)
        {
            // Matches every NumericUpDown; the later styles here narrow down to parts of its
            // template.
            var numericUpDownStyle = new Style { Selector = Selectors.OfType(null, typeof(NumericUpDown)) };
            // A Thickness of 0 on left, top, right and bottom draws no border.
            numericUpDownStyle.Add(new Setter { Property = TemplatedControl.BorderThicknessProperty, Value = new Thickness(0, 0, 0, 0) });
            // The brush is resolved by resource key at run time, so it follows whatever
            // "ThemeBorderLowBrush" holds in scope.
            numericUpDownStyle.Add(new Setter { Property = TemplatedControl.BackgroundProperty, Value = new DynamicResourceExtension("ThemeBorderLowBrush") });
            numericUpDownStyle.Add(new Setter { Property = TemplatedControl.PaddingProperty, Value = new Thickness(8, 8, 8, 8) });
            rootStyles.Add(numericUpDownStyle);

            // Reads as NumericUpDown /template/ ButtonSpinner /template/ Border: it reaches a
            // Border two template levels down, inside the spinner's own template.
            var spinnerBorderStyle = new Style
            {
                Selector = Selectors.OfType(Selectors.Template(Selectors.OfType(Selectors.Template(Selectors.OfType(null, typeof(NumericUpDown))), typeof(ButtonSpinner))), typeof(Border))
            };
            spinnerBorderStyle.Add(new Setter { Property = Border.CornerRadiusProperty, Value = new CornerRadius(5, 5, 5, 5) });
            rootStyles.Add(spinnerBorderStyle);

            // Applies to the TextBox in the NumericUpDown template only while the NumericUpDown
            // has the :pointerover pseudo-class.
            var pointerOverTextBoxStyle = new Style
            {
                Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.OfType(null, typeof(NumericUpDown)), ":pointerover")), typeof(TextBox))
            };
            // A fixed color literal rather than a resource key, so this background does not change
            // with the theme.
            pointerOverTextBoxStyle.Add(new Setter { Property = TemplatedControl.BackgroundProperty, Value = new ImmutableSolidColorBrush(16777215u) });
            rootStyles.Add(pointerOverTextBoxStyle);

            // Same as the pointer-over rule, but active while the NumericUpDown has the :pressed
            // pseudo-class.
            var pressedTextBoxStyle = new Style
            {
                Selector = Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.OfType(null, typeof(NumericUpDown)), ":pressed")), typeof(TextBox))
            };
            pressedTextBoxStyle.Add(new Setter { Property = TemplatedControl.BackgroundProperty, Value = new ImmutableSolidColorBrush(16777215u) });
            rootStyles.Add(pressedTextBoxStyle);
        }

        /// <summary>
        /// Gives callers a standalone collection holding only the NumericUpDown styles.
        /// </summary>
        public static Styles CreateNumericUpDownStyles(IServiceProvider serviceProvider)
        {
            var rootStyles = new Styles();
            PopulateNumericUpDownStyles(serviceProvider, rootStyles);
            return rootStyles;
        }

        /// <summary>
        /// Adds a single style that sets both the track brush (Background) and the fill brush
        /// (Foreground) from theme keys.
        /// </summary>
        public static void PopulateProgressBarStyles(IServiceProvider serviceProvider, Styles rootStyles)
        {
            var progressBarStyle = new Style { Selector = Selectors.OfType(null, typeof(ProgressBar)) };
            progressBarStyle.Add(new Setter { Property = TemplatedControl.BackgroundProperty, Value = new DynamicResourceExtension("ThemeBorderLowBrush") });
            progressBarStyle.Add(new Setter { Property = TemplatedControl.ForegroundProperty, Value = new DynamicResourceExtension("ThemeAccentBrush") });
            rootStyles.Add(progressBarStyle);
        }

        public static Styles CreateProgressBarStyles(IServiceProvider serviceProvider)
        {
            var rootStyles = new Styles();
            PopulateProgressBarStyles(serviceProvider, rootStyles);
            return rootStyles;
        }

        /// <summary>
        /// The first style sets the border brush on the control itself; the later ones style an
        /// Ellipse inside its template.
        /// </summary>
        public static void PopulateRadioButtonStyles(IServiceProvider serviceProvider, Styles rootStyles)
        {
            var radioButtonStyle = new Style { Selector = Selectors.OfType(null, typeof(RadioButton)) };
            radioButtonStyle.Add(new Setter { Property = TemplatedControl.BorderBrushProperty, Value = new DynamicResourceExtension("ThemeBorderLowBrush") });
            rootStyles.Add(radioButtonStyle);

            // Matches only an Ellipse named "border" in the RadioButton template; an Ellipse with
            // another name is not matched.
            var borderStyle = new Style
            {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.OfType(null, typeof(RadioButton))), typeof(Ellipse)), "border")
            };
            borderStyle.Add(new Setter { Property = Shape.FillProperty, Value = new DynamicResourceExtension("ThemeBorderLowBrush") });
            rootStyles.Add(borderStyle);

            // While hovered, Stroke and Fill both use the mid brush, so the outline and the inside
            // share one color.
            var pointerOverBorderStyle = new Style
            {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.OfType(null, typeof(RadioButton)), ":pointerover")), typeof(Ellipse)), "border")
            };
            pointerOverBorderStyle.Add(new Setter { Property = Shape.StrokeProperty, Value = new DynamicResourceExtension("ThemeBorderMidBrush") });
            pointerOverBorderStyle.Add(new Setter { Property = Shape.FillProperty, Value = new DynamicResourceExtension("ThemeBorderMidBrush") });
            rootStyles.Add(pointerOverBorderStyle);
        }

        public static Styles CreateRadioButtonStyles(IServiceProvider serviceProvider)
        {
            var rootStyles = new Styles();
            PopulateRadioButtonStyles(serviceProvider, rootStyles);
            return rootStyles;
        }

        /// <summary>
        /// Styles only the Border named "TrackBackground" inside the Slider template.
        /// </summary>
        public static void PopulateSliderStyles(IServiceProvider serviceProvider, Styles rootStyles)
        {
            var trackBackgroundStyle = new Style
            {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.OfType(null, typeof(Slider))), typeof(Border)), "TrackBackground")
            };
            trackBackgroundStyle.Add(new Setter { Property = Border.BorderBrushProperty, Value = new DynamicResourceExtension("ThemeBorderMidBrush") });
            rootStyles.Add(trackBackgroundStyle);
        }

        /// <summary>
        /// Same wrapper pattern as the other Create methods, returning a new collection.
        /// </summary>
        public static Styles CreateSliderStyles(IServiceProvider serviceProvider)
        {
            var rootStyles = new Styles();
            PopulateSliderStyles(serviceProvider, rootStyles);
            return rootStyles;
        }
    }
}
