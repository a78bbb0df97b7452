/*
 * Turns a zodiac sign name from a binding into an avares asset path for its PNG. Russian sign
 * names are translated to English file names, and other strings pass through lowercased.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace BioRhythmApp.Converters
{
    public class ZodiacToImageConverter : IValueConverter
    {
        /// <summary>
        /// Lookup ignores case, so "Лев" and "ЛЕВ" both map to "leo". Values are file names without
        /// the extension.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> RuToEn =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["овен"] = "aries",
                ["телец"] = "taurus",
                ["близнецы"] = "gemini",
                ["рак"] = "cancer",
                ["лев"] = "leo",
                ["дева"] = "virgo",
                ["весы"] = "libra",
                ["скорпион"] = "scorpio",
                ["стрелец"] = "sagittarius",
                ["козерог"] = "capricorn",
                ["водолей"] = "aquarius",
                ["рыбы"] = "pisces",
            };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string s)
            {
                var key = s.Trim();
                // An unknown key falls back to the trimmed, lowercased input, so " Leo " also
                // gives leo.png.
                if (!RuToEn.TryGetValue(key, out var fileName))
                    fileName = key.ToLowerInvariant();

                return $"avares://BioRhythm/Assets/Zodiac/{fileName}.png";
            }
            // Non-string input, including null, leaves the bound target unchanged.
            return BindingOperations.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
