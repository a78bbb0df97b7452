/*
 * Applies a button accent theme. It picks eight colour strings for the chosen accent and writes
 * them into the application resources as solid brushes, plus five Color resources. Two of those
 * colours are derived by lightening main and darkening pressed. A custom accent is accepted only
 * as a strict #RRGGBB string, and otherwise falls back to the purple main colour. Each write is
 * skipped when there is no current Application.
 */
using Avalonia;
using Avalonia.Media;
using BioRhythmApp;

namespace BioRhythmApp.Helpers
{
    public static class ThemeHelper
    {
        public static void ApplyAccent(AppSettings.ButtonAccent accent, string? customHex = null)
        {
            string main;
            string hover;
            string pressed;
            string border;
            string fg;
            string disabled;
            string disabledFg;
            string disabledBorder;

            switch (accent)
            {
                case AppSettings.ButtonAccent.Blue:
                    main = "#2563EB"; hover = "#3B82F6"; pressed = "#1D4ED8"; border = "#1D4ED8";
                    fg = "White"; disabled = "#BFDBFE"; disabledFg = "#60A5FA"; disabledBorder = "#93C5FD";
                    break;
                case AppSettings.ButtonAccent.Green:
                    main = "#16A34A"; hover = "#22C55E"; pressed = "#15803D"; border = "#15803D";
                    fg = "White"; disabled = "#BBF7D0"; disabledFg = "#86EFAC"; disabledBorder = "#A7F3D0";
                    break;
                case AppSettings.ButtonAccent.Orange:
                    main = "#F97316"; hover = "#FB923C"; pressed = "#EA580C"; border = "#EA580C";
                    fg = "White"; disabled = "#FED7AA"; disabledFg = "#FDBA74"; disabledBorder = "#FECACA";
                    break;
                case AppSettings.ButtonAccent.CustomHex:
                    // Invalid or missing input such as "#abc" or "7C3AED" gives the purple main
                    // colour. Hover, pressed and border reuse the same hex, so a custom accent
                    // shows no hover or pressed shade change.
                    var hex = ValidateHex(customHex) ?? "#7C3AED";
                    main = hex;
                    hover = hex;
                    pressed = hex;
                    border = hex;
                    fg = "White";
                    disabled = "#E5E7EB";
                    disabledFg = "#9CA3AF";
                    disabledBorder = "#D1D5DB";
                    break;
                // Purple and any unlisted enum value share this branch.
                case AppSettings.ButtonAccent.Purple:
                default:
                    // Фиолетовый акцент по умолчанию
                    main = "#7C3AED"; hover = "#8B5CF6"; pressed = "#6D28D9"; border = "#6D28D9";
                    fg = "White"; disabled = "#E9D5FF"; disabledFg = "#8B5CF6"; disabledBorder = "#D8B4FE";
                    break;
            }

            // Кисти для быстрого доступа
            SetBrush("AccentBrush", main);
            SetBrush("AccentHoverBrush", hover);
            SetBrush("AccentPressedBrush", pressed);
            SetBrush("AccentBorderBrush", border);
            SetBrush("AccentForegroundBrush", fg);
            SetBrush("AccentDisabledBrush", disabled);
            SetBrush("AccentDisabledForegroundBrush", disabledFg);
            SetBrush("AccentDisabledBorderBrush", disabledBorder);

            // Также обновляем цвета, если где-то используется Color (например, иконки)
            SetColor("AccentColor", main);
            SetColor("AccentHoverColor", hover);
            SetColor("AccentPressedColor", pressed);
            // These are derived after the switch, so they follow whichever accent was chosen. With
            // purple, main #7C3AED lightens to #8F57EF and pressed #6D28D9 darkens to #5720AD.
            SetColor("AccentLightColor", Lighten(main));
            SetColor("AccentDarkColor", Darken(pressed));
        }

        private static void SetBrush(string key, string hex)
        {
            if (Application.Current == null) return;
            // Assigning by key adds or replaces the entry, so repeated calls overwrite the
            // previous accent.
            Application.Current.Resources[key] = new SolidColorBrush(Color.Parse(hex));
        }

        private static void SetColor(string key, string hex)
        {
            if (Application.Current == null) return;
            Application.Current.Resources[key] = Color.Parse(hex);
        }

        private static string Lighten(string hex)
        {
            // очень простая осветляющая/затемняющая функция по RGB
            var c = Color.Parse(hex);
            // Moves each channel 15% toward 255 and truncates. R 0x7C=124 becomes
            // 124+131*0.15=143.65, stored as 143 (0x8F). The result stays within 255, so the byte
            // cast cannot wrap.
            var r = (byte)(c.R + (255 - c.R) * 0.15);
            var g = (byte)(c.G + (255 - c.G) * 0.15);
            var b = (byte)(c.B + (255 - c.B) * 0.15);
            // The output has no alpha and is six hex digits, which Color.Parse reads back as
            // opaque.
            return $"#{r:X2}{g:X2}{b:X2}";
        }

        private static string Darken(string hex)
        {
            var c = Color.Parse(hex);
            // Scales each channel to 80% with truncation: 0xD9=217 gives 173.6, stored as 173
            // (0xAD).
            var r = (byte)(c.R * 0.8);
            var g = (byte)(c.G * 0.8);
            var b = (byte)(c.B * 0.8);
            return $"#{r:X2}{g:X2}{b:X2}";
        }

        private static string? ValidateHex(string? hex)
        {
            if (string.IsNullOrWhiteSpace(hex)) return null;
            // Trimming comes first, so " #16a34a " passes and is returned trimmed. Any other
            // length or a non-hex character returns null.
            hex = hex.Trim();
            if (!hex.StartsWith("#")) return null;
            if (hex.Length != 7) return null;
            for (var i = 1; i < 7; i++)
            {
                var ch = hex[i];
                if (!((ch >= '0' && ch <= '9') ||
                      (ch >= 'a' && ch <= 'f') ||
                      (ch >= 'A' && ch <= 'F')))
                    return null;
            }
            return hex;
        }
    }

}
