using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace BioRhythmApp.Helpers
{
    /// <summary>
    /// Оцифровка графика биосферы с картинки (режим --digitize-biosphere): кривая по столбцам,
    /// CSV «x;y» для Biosphere.LoadDailyCsv и растяжение до одного значения на день.
    /// </summary>
    public static class ImageDigitizer
    {
        /// <summary>
        /// Returns one value per pixel column from the first to the last column where the curve is
        /// found: the curve's height against the image's middle row, scaled so the top edge is
        /// +100 and the bottom edge −100. Curve pixels are the coloured (saturated) ones; a chart
        /// with no colour at all falls back to dark pixels. Where a column holds several runs of
        /// such pixels (legend, labels), the run nearest the previous column wins. Columns without
        /// curve pixels inside that range are filled linearly. Throws when no curve is found.
        /// </summary>
        public static List<double> ExtractCurveValues(string path)
        {
            using var img = Image.Load<Rgb24>(path);
            int w = img.Width, h = img.Height;

            static bool Colored(Rgb24 p) => Math.Max(p.R, Math.Max(p.G, p.B)) - Math.Min(p.R, Math.Min(p.G, p.B)) >= 60;
            static bool Dark(Rgb24 p) => p.R + p.G + p.B < 3 * 96;

            bool anyColored = false;
            for (int y = 0; y < h && !anyColored; y++)
                for (int x = 0; x < w && !anyColored; x++)
                    anyColored = Colored(img[x, y]);
            Func<Rgb24, bool> isCurve = anyColored ? Colored : Dark;

            var ys = new double?[w];
            double? last = null;
            for (int x = 0; x < w; x++)
            {
                double? best = null;
                double bestScore = double.MaxValue;
                int runStart = -1;
                for (int y = 0; y <= h; y++)
                {
                    bool on = y < h && isCurve(img[x, y]);
                    if (on && runStart < 0) runStart = y;
                    if (!on && runStart >= 0)
                    {
                        double mid = (runStart + y - 1) / 2.0;
                        // Ближайший к предыдущему столбцу отрезок, а в начале — самый длинный.
                        double score = last is double l ? Math.Abs(mid - l) : -(y - runStart);
                        if (score < bestScore) { bestScore = score; best = mid; }
                        runStart = -1;
                    }
                }
                ys[x] = best;
                if (best is not null) last = best;
            }

            int first = Array.FindIndex(ys, v => v.HasValue), lastX = Array.FindLastIndex(ys, v => v.HasValue);
            if (first < 0) throw new InvalidOperationException("Кривая на изображении не найдена");

            double half = (h - 1) / 2.0;
            var values = new List<double>(lastX - first + 1);
            int prevX = first;
            for (int x = first; x <= lastX; x++)
            {
                if (ys[x] is double y) { values.Add(y); prevX = x; continue; }
                int nextX = Array.FindIndex(ys, x, v => v.HasValue);
                double t = (double)(x - prevX) / (nextX - prevX);
                values.Add(ys[prevX]!.Value + (ys[nextX]!.Value - ys[prevX]!.Value) * t);
            }
            for (int i = 0; i < values.Count; i++) values[i] = (half - values[i]) / half * 100.0;
            return values;
        }

        /// <summary>
        /// Writes the "x;y" header and one "x;y" row per value, x counted from 1 (the day for a
        /// daily series), y in invariant culture.
        /// </summary>
        public static void SaveCsv(string path, IReadOnlyList<double> values)
        {
            var sb = new StringBuilder("x;y\n");
            for (int i = 0; i < values.Count; i++)
                sb.Append((i + 1).ToString(CultureInfo.InvariantCulture)).Append(';')
                  .Append(values[i].ToString("0.###", CultureInfo.InvariantCulture)).Append('\n');
            File.WriteAllText(path, sb.ToString());
        }

        /// <summary>
        /// Stretches or shrinks the series to n values by linear interpolation; the first and last
        /// values are kept. An empty input gives an empty list.
        /// </summary>
        public static List<double> ResampleLinear(IReadOnlyList<double> values, int n)
        {
            var result = new List<double>(Math.Max(0, n));
            if (values.Count == 0 || n <= 0) return result;
            for (int i = 0; i < n; i++)
            {
                double pos = n == 1 ? 0 : (double)i * (values.Count - 1) / (n - 1);
                int i0 = (int)Math.Floor(pos);
                int i1 = Math.Min(i0 + 1, values.Count - 1);
                result.Add(values[i0] + (values[i1] - values[i0]) * (pos - i0));
            }
            return result;
        }
    }
}
