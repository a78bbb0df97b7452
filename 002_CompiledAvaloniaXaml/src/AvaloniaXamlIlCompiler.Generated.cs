namespace CompiledAvaloniaXaml {
    public partial class CompiledThemeStyles {
        /// <summary>
        /// Builds a new brush on every call, so no two consumers share one instance; the key must
        /// name a colour resource, and until that resource resolves the brush keeps its default
        /// colour.
        /// </summary>
        private static object BuildPaletteBrush(global::System.IServiceProvider sp, string colorKey) {
            var brush = new global::Avalonia.Media.SolidColorBrush();
            var resource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(colorKey);
            // With a service provider, the extension resolves against that context before binding;
            // without one, the extension itself is bound and looks the key up from the brush's own
            // resource scope.
            global::Avalonia.Data.IBinding binding = sp != null ? resource.ProvideValue(sp) : resource;
            // Binding ColorProperty rather than setting a colour once is what makes the brush
            // follow later changes to the named resource, so restyling the theme recolours it
            // without rebuilding the brush.
            global::Avalonia.AvaloniaObjectExtensions.Bind(brush, global::Avalonia.Media.SolidColorBrush.ColorProperty, binding);
            return brush;
        }

        /// <summary>
        /// Each nested class only maps one palette brush to its colour key; a new palette entry
        /// needs a matching colour resource under the exact key given here, or the brush never
        /// picks up a colour.
        /// </summary>
        private class ThemeBackgroundBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeBackgroundColor");
            }
        }

        private class ThemeBorderLowBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeBorderLowColor");
            }
        }

        private class ThemeBorderMidBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeBorderMidColor");
            }
        }

        private class ThemeBorderHighBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeBorderHighColor");
            }
        }

        private class ThemeControlLowBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeControlLowColor");
            }
        }

        private class ThemeControlMidBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeControlMidColor");
            }
        }

        private class ThemeControlHighBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeControlHighColor");
            }
        }

        private class ThemeControlHighlightLowBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeControlHighlightLowColor");
            }
        }

        private class ThemeControlHighlightMidBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeControlHighlightMidColor");
            }
        }

        private class ThemeControlHighlightHighBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeControlHighlightHighColor");
            }
        }

        private class ThemeForegroundBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeForegroundColor");
            }
        }

        private class ThemeForegroundLowBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeForegroundLowColor");
            }
        }

        private class HighlightBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "HighlightColor");
            }
        }

        private class HighlightBadgeBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "HighlightBadgeColor");
            }
        }

        private class HighlightHoverBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "HighlightHoverColor");
            }
        }

        private class HighlightForegroundBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "HighlightForegroundColor");
            }
        }

        private class ThemeAccentBrush {
            public static object Build(global::System.IServiceProvider sp) {
                return BuildPaletteBrush(sp, "ThemeAccentColor");
            }
        }
    }
}
