/*
 * Loads integer influence weights per planet and sign from a comma-separated table and maps
 * ecliptic longitude to a sign name. The table is read lazily, once, on the first weight lookup,
 * using the same two-location search as the status table. Missing pairs read as 0.
 * SignNameByLongitude needs no file and works from the fixed sign list alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BioRhythmApp.Helpers;

namespace BioRhythmApp.Services
{

    public static class AstroSignWeights
    {
        private static readonly Dictionary<string, Dictionary<string, int>> _weightByPlanetBySign =
      new(StringComparer.OrdinalIgnoreCase);

       /// <summary>
       /// Order matters: index i covers longitudes from 30·i up to 30·(i+1) degrees.
       /// </summary>
       private static readonly string[] Signs = new[]
        {
            "Овен","Телец","Близнецы","Рак","Лев","Дева",
            "Весы","Скорпион","Стрелец","Козерог","Водолей","Рыбы"
        };

        /// <summary>
        /// Set after the first attempt regardless of outcome, so a missing file is never looked for
        /// again.
        /// </summary>
        private static bool _loaded;

        public static void EnsureLoaded()
        {
            if (_loaded) return;
            try
            {
                string baseDir = AppContext.BaseDirectory;
                var candidates = new[]
                {
            Path.Combine(baseDir, "Astro",  "Вес влияния в знаках.txt"),
            Path.Combine(baseDir, "Assets", "astro", "Вес влияния в знаках.txt")
        };

                foreach (var p in candidates)
                {
                    if (File.Exists(p)) { LoadWeights(p); break; }
                }
            }
            catch { /* ignore */ }
            _loaded = true;
        }

        private static void LoadWeights(string path)
        {
            var lines = File.ReadAllLines(path);
            if (lines.Length < 2) return;

            var header = SplitCsvLine(lines[0]);

            for (int i = 1; i < lines.Length; i++)
            {
                var row = SplitCsvLine(lines[i]);
                // Unlike the status loader, any text in column 0 becomes a sign key; there is no
                // check against Signs.
                if (row.Length < 2) continue;

                string sign = row[0].Trim();

                for (int c = 1; c < Math.Min(row.Length, header.Length); c++)
                {
                    string planet = header[c].Trim();

                    // A leading "+" is stripped, so "+2" reads as 2 and "-1" stays -1. Cells that
                    // still fail to parse, blanks included, add no entry.
                    if (int.TryParse(row[c].Replace("+", "").Trim(),
                                     NumberStyles.Integer, CultureInfo.InvariantCulture, out int w))
                    {
                        if (!_weightByPlanetBySign.TryGetValue(planet, out var bySign))
                        {
                            bySign = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                            _weightByPlanetBySign[planet] = bySign;
                        }
                        // A repeated sign row overwrites earlier weights for the same planet.
                        bySign[sign] = w;
                    }
                }
            }
        }

        private static string[] SplitCsvLine(string line)
            => line.Split(',').Select(s => s.Trim()).ToArray();

        public static int GetPlanetWeightBySignName(string planetName, string signName)
        {
            EnsureLoaded();
            if (_weightByPlanetBySign.TryGetValue(planetName, out var bySign) &&
                bySign.TryGetValue(signName, out var w))
                return w;
            // 0 is returned both for a missing pair and for a stored weight of 0.
            return 0;
        }

        public static int GetMoonWeightBySignName(string signName)
            => GetPlanetWeightBySignName("Луна", signName);

        public static int GetMercuryWeightBySignName(string signName)
            => GetPlanetWeightBySignName("Меркурий", signName);
    
        public static string SignNameByLongitude(double eclLonDeg)
        {
            // 95° gives 95/30 = 3.17, which floors to 3 ("Рак"), and -10° normalizes to 350°,
            // giving 11 ("Рыбы"). The "% 12" catches a tiny negative that rounds up to 360.0 and
            // would otherwise give index 12.
            int idx = (int)Math.Floor(Normalize360(eclLonDeg) / 30.0) % 12; if (idx < 0) idx += 12;
            return Signs[idx];
        }

        private static double Normalize360(double a)
        {
            // Brings any finite angle into [0, 360), for example -30 → 330.
            a %= 360.0; if (a < 0) a += 360.0; return a;
        }
    }
}
