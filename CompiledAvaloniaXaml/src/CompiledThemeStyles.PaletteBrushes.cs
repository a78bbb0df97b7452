/*
 * Each nested class supplies a Build factory that returns a new SolidColorBrush whose Color is
 * bound to a dynamic theme color resource. Each brush XxxBrush follows the color key XxxColor. All
 * factories delegate to BuildPaletteBrush. Because the Color is bound rather than assigned, the
 * brushes follow changes to the resource behind their key instead of keeping the color they had
 * when built.
 */
using System;
using Avalonia;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace CompiledAvaloniaXaml {
    public partial class CompiledThemeStyles {
        /// <summary>
        /// Builds a fresh brush on every call, so no two consumers share an instance.
        /// </summary>
        private static object BuildPaletteBrush(IServiceProvider serviceProvider, string colorKey) {
            var brush = new SolidColorBrush();
            var resource = new DynamicResourceExtension(colorKey);
            // With a service provider, the extension resolves the lookup in that context. Without
            // one, the extension itself serves as the binding, since it implements IBinding.
            IBinding binding = serviceProvider != null ? resource.ProvideValue(serviceProvider) : resource;
            // Binding Color, rather than setting it once, keeps the brush tied to the resource key
            // for as long as the brush lives.
            AvaloniaObjectExtensions.Bind(brush, SolidColorBrush.ColorProperty, binding);
            return brush;
        }

        /// <summary>
        /// Each factory below differs only in the color key it passes. A new palette brush needs
        /// just one more class of this shape with its own key.
        /// </summary>
        private class ThemeBackgroundBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeBackgroundColor");
            }
        }

        private class ThemeBorderLowBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeBorderLowColor");
            }
        }

        private class ThemeBorderMidBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeBorderMidColor");
            }
        }

        private class ThemeBorderHighBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeBorderHighColor");
            }
        }

        private class ThemeControlLowBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeControlLowColor");
            }
        }

        private class ThemeControlMidBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeControlMidColor");
            }
        }

        private class ThemeControlHighBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeControlHighColor");
            }
        }

        private class ThemeControlHighlightLowBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeControlHighlightLowColor");
            }
        }

        private class ThemeControlHighlightMidBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeControlHighlightMidColor");
            }
        }

        private class ThemeControlHighlightHighBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeControlHighlightHighColor");
            }
        }

        private class ThemeForegroundBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeForegroundColor");
            }
        }

        private class ThemeForegroundLowBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeForegroundLowColor");
            }
        }

        /// <summary>
        /// The Highlight keys carry no Theme prefix, so their color resources have to be defined
        /// under exactly these names.
        /// </summary>
        private class HighlightBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "HighlightColor");
            }
        }

        private class HighlightBadgeBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "HighlightBadgeColor");
            }
        }

        private class HighlightHoverBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "HighlightHoverColor");
            }
        }

        private class HighlightForegroundBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "HighlightForegroundColor");
            }
        }

        /// <summary>
        /// This is the accent color key. The ToggleButton styles request a resource of the same
        /// name, ThemeAccentBrush, for pressed and checked Primary buttons.
        /// </summary>
        private class ThemeAccentBrush {
            public static object Build(IServiceProvider serviceProvider) {
                return BuildPaletteBrush(serviceProvider, "ThemeAccentColor");
            }
        }
    }
}
