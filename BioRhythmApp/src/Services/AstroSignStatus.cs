/*
 * Loads a comma-separated table of per-planet, per-sign status scores and serves them as values in
 * 0..1. The first public lookup calls EnsureLoaded, which tries two file locations once and fills
 * the shared planet→sign→value dictionary. After that first attempt nothing is reloaded, whether
 * or not a file was found. The header row supplies planet names by column, and the first column of
 * each later row supplies the sign. Lookups for a planet or sign with no entry return a neutral
 * 0.5.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BioRhythmApp.Helpers;

namespace BioRhythmApp.Services
{
    public static class AstroSignStatus
    {
        /// <summary>
        /// Outer key is the planet name from the header cell; inner key is the sign name from
        /// column 0. Both compare case-insensitively, so "солнце" and "Солнце" hit the same entry.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, double>> _statusByPlanetBySign =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only used as a filter, so rows whose first cell is not one of these twelve names are
        /// dropped.
        /// </summary>
        private static readonly string[] Signs = new[]
        {
            "Овен","Телец","Близнецы","Рак","Лев","Дева",
            "Весы","Скорпион","Стрелец","Козерог","Водолей","Рыбы"
        };

        /// <summary>
        /// Set after the first load attempt even when no file exists or reading throws, so later
        /// calls go straight to the dictionary.
        /// </summary>
        private static bool _loaded;

        public static void EnsureLoaded()
        {
            if (_loaded) return;
            try
            {
                string baseDir = AppContext.BaseDirectory;
                // Tried in order, and the first path that exists is the only one loaded.
                var candidates = new[]
                {
                    Path.Combine(baseDir, "Astro", "Статус планеты в знаках.txt"),
                    Path.Combine(baseDir, "Assets", "astro", "Статус планеты в знаках.txt")
                };

                foreach (var p in candidates)
                {
                    if (File.Exists(p)) { LoadStatuses(p); break; }
                }
            }
            catch { }
            // If reading throws partway, any rows already added stay, and missing entries fall
            // back to 0.5.
            _loaded = true;
        }

        private static void LoadStatuses(string path)
        {
            var lines = File.ReadAllLines(path);
            // A header plus at least one data row is needed; otherwise the table stays empty.
            if (lines.Length < 2) return;

            var header = SplitCsvLine(lines[0]);

            for (int i = 1; i < lines.Length; i++)
            {
                var row = SplitCsvLine(lines[i]);
                if (row.Length < 2) continue;
                string sign = row[0].Trim();
                if (!Signs.Contains(sign, StringComparer.OrdinalIgnoreCase)) continue;

                // Extra cells beyond the header's width, or header columns beyond a short row, are
                // ignored.
                for (int c = 1; c < Math.Min(row.Length, header.Length); c++)
                {
                    string planet = header[c].Trim();
                    string cell = row[c].Trim();
                    // A blank cell adds no entry, so that planet/sign pair later reads as 0.5.
                    if (string.IsNullOrWhiteSpace(cell)) continue;

                    double raw = ParseValue(cell);
                    // Raw scores are treated as a 0..6 scale: 4.5 becomes 0.75, 9 clamps to 1.0,
                    // and -2 clamps to 0.0.
                    double val = Math.Clamp(raw / 6.0, 0.0, 1.0);

                    if (!_statusByPlanetBySign.TryGetValue(planet, out var bySign))
                    {
                        bySign = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                        _statusByPlanetBySign[planet] = bySign;
                    }
                    // If a sign appears on several rows, the last row wins.
                    bySign[sign] = val;
                }
            }
        }

        /// <summary>
        /// Plain comma split with no quote handling, so a comma inside a cell shifts all later
        /// columns.
        /// </summary>
        private static string[] SplitCsvLine(string line)
                   => line.Split(',').Select(s => s.Trim()).ToArray();

        private static double ParseValue(string cell)
        {
            // A cell like "4/5" is averaged to 4.5 (0.75 after scaling). If either half fails to
            // parse, the whole-cell parse below also fails because of the slash, giving 3.0.
            if (cell.Contains('/'))
            {
                var parts = cell.Split('/');
                if (parts.Length == 2 &&
                    double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var a) &&
                    double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var b))
                    return (a + b) / 2.0;
            }
            if (double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return v;
            // An unparseable cell yields the midpoint 3.0, which scales to the same 0.5 as a
            // missing entry.
            return 3.0;
        }
        /// <summary>
        /// Same lookup as GetPlanetStatusBySignName with the planet key fixed to the Sun column.
        /// </summary>
        public static double GetSunStatusBySignName(string signName)
        {
            EnsureLoaded();
            if (_statusByPlanetBySign.TryGetValue("Солнце", out var bySign) &&
                bySign.TryGetValue(signName, out var v))
            {
                return v;            // уже в [0..1]
            }
            return 0.5;              // нейтрально, если чего-то нет
        }
        /// <summary>
        /// Same lookup as GetPlanetStatusBySignName with the planet key fixed to the Moon column.
        /// </summary>
        public static double GetMoonStatusBySignName(string signName)
        {
            EnsureLoaded();
            if (_statusByPlanetBySign.TryGetValue("Луна", out var bySign) &&
                bySign.TryGetValue(signName, out var v))
            {
                return v;            // уже в [0..1]
            }
            return 0.5;              // нейтрально, если чего-то нет
        }

        /// <summary>
        /// The planetName must match a header cell, ignoring case.
        /// </summary>
        public static double GetPlanetStatusBySignName(string planetName, string signName)
        {
            EnsureLoaded();
            if (_statusByPlanetBySign.TryGetValue(planetName, out var bySign) &&
                bySign.TryGetValue(signName, out var v))
            {
                return v;            // уже в [0..1]
            }
            return 0.5;              // нейтрально, если чего-то нет
        }

        public static double GetMercuryStatusBySignName(string signName)
        {
            return GetPlanetStatusBySignName("Меркурий", signName);
        }


    }
}
