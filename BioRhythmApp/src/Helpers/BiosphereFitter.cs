/*
 * Fits the biosphere model's weights, R27 phase and sign flips to digitized daily month curves by
 * maximizing the mean absolute correlation. FitOverAssets loads each CSV once and caches its
 * drivers, retrograde flags and the R27 series for every phase in a Month record. It then runs
 * Descend for each flip pair and phase. Descend scores each trial through Score, which rebuilds
 * the model in memory from those cached lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BioRhythmApp.Helpers
{
    /// <summary>
    /// Подбор весов модели биосферы (режим --biosphere-fit) под оцифрованные месяцы *_daily.csv.
    /// </summary>
    public static class BiosphereFitter
    {
        /// <summary>
        /// AvgAbsCorr is the mean |r| over months, counting a NaN correlation as 0; Details holds
        /// one (file name, r, RMSE) entry per loaded month, in date order.
        /// </summary>
        public sealed record FitResult(
            double AvgAbsCorr,
            double R27PhaseDays,
            Biosphere.Weights Weights,
            Biosphere.Options Options,
            List<(string name, double corr, double rmse)> Details);

        /// <summary>
        /// Per-month cache: S, L, M, D and Retro are indexed by day 0…Days−1, and R27ByPhase[k]
        /// holds R27 for a phase of k × PhaseStep days.
        /// </summary>
        private sealed record Month(string Name, DateOnly Start, int Days, List<double> Target,
            List<double> S, List<double> L, List<double> M, List<double> D, bool[] Retro, List<List<double>> R27ByPhase);

        private const double PhaseStep = 0.5;
        private const double PhaseMax = 27.0; // R27 period ≈ 27.3 days

        /// <summary>
        /// Searches W_S, W_L, W_R, W_M, W_D, RetroPenalty (coordinate descent from
        /// Weights.Default, steps 0.2 → 0.025, weights in [−1, 1], penalty in [0, 1]), the R27
        /// phase (0…27 days by 0.5) and FlipGlobal/FlipR27 for the highest mean |corr| between
        /// Biosphere.ComputeSeries and each "&lt;месяц&gt;-&lt;год&gt;_daily.csv". Other weights
        /// stay 0. The result and Details are recomputed with Biosphere.ComputeSeries itself. With
        /// no files, AvgAbsCorr is NaN and the defaults come back.
        /// </summary>
        public static FitResult FitOverAssets(string assetsDir)
        {
            var months = new List<Month>();
            // 54 steps plus the end point give 55 phases: 0, 0.5, …, 27.0.
            int phases = (int)(PhaseMax / PhaseStep) + 1;
            foreach (var csv in Directory.GetFiles(assetsDir, "*_daily.csv"))
            {
                var name = Path.GetFileName(csv);
                // The file name, stripped of its extension and the _daily suffix, is the
                // month-year text; a February of a leap year then gives days = 29.
                Program.ParseMonthYear(Path.GetFileNameWithoutExtension(csv).Replace("_daily", string.Empty), out int year, out int month);
                var start = new DateOnly(year, month, 1);
                int days = DateTime.DaysInMonth(year, month);
                var target = Biosphere.LoadDailyCsv(csv).Take(days).Select(p => p.y).ToList();
                // A month with fewer than two points can't be correlated, so it is skipped and
                // adds nothing to any average.
                if (target.Count < 2) continue;

                // Unflipped, unweighted drivers (×100); only R27 depends on the phase.
                var raw = Biosphere.ComputeRawDrivers(start, days);
                var r27 = new List<List<double>>(phases);
                // Because all 55 R27 series are computed here, the search only indexes R27ByPhase
                // and never calls the drivers again.
                for (int k = 0; k < phases; k++) r27.Add(Biosphere.ComputeRawDrivers(start, days, k * PhaseStep)["R27"]);
                // Same window as ComputeSeries uses for its retrograde penalty.
                var spans = Mercury.GetRetrogradeSpans(start, Math.Max(200, days + 120));
                // Day i is flagged when its date falls inside any span, with both ends inclusive.
                var retro = Enumerable.Range(0, days).Select(i => spans.Exists(s => start.AddDays(i) >= s.Start && start.AddDays(i) <= s.End)).ToArray();
                months.Add(new Month(name, start, days, target, raw["S"], raw["L"], raw["M"], raw["D"], retro, r27));
            }
            months.Sort((a, b) => a.Start.CompareTo(b.Start));
            if (months.Count == 0)
                return new FitResult(double.NaN, Biosphere.DefaultR27PhaseDays, Biosphere.Weights.Default, Biosphere.Options.Default, new());

            double bestScore = double.NegativeInfinity;
            var bestW = Biosphere.Weights.Default;
            var bestOpt = Biosphere.Options.Default;
            double bestPhase = Biosphere.DefaultR27PhaseDays;
            // The defaults (FlipGlobal off, FlipR27 on) come first, so ties keep them.
            foreach (var (flipG, flipR) in new[] { (false, true), (false, false), (true, true), (true, false) })
            {
                for (int k = 0; k < phases; k++)
                {
                    var w = Descend(months, k, flipG, flipR, out double score);
                    // Only a gain of more than 1e-9 replaces the best, so among equal scores the
                    // earlier flip pair and the lower phase win.
                    if (score > bestScore + 1e-9)
                    {
                        bestScore = score; bestW = w; bestPhase = k * PhaseStep;
                        bestOpt = Biosphere.Options.Default with { FlipGlobal = flipG, FlipR27 = flipR };
                    }
                }
            }

            // Итог и детали — по настоящей модели.
            var details = new List<(string name, double corr, double rmse)>();
            foreach (var m in months)
            {
                var model = Biosphere.ComputeSeries(m.Start, m.Days, bestW, bestPhase, bestOpt).Select(p => p.B).ToList();
                var (rmse, corr) = Biosphere.Compare(model, m.Target);
                details.Add((m.Name, corr, rmse));
            }
            double avg = details.Average(d => double.IsNaN(d.corr) ? 0 : Math.Abs(d.corr));
            return new FitResult(avg, bestPhase, bestW, bestOpt, details);
        }

        /// <summary>
        /// Each call restarts from Weights.Default, so every flip pair and phase is searched
        /// independently; best returns the score of the weights it returns.
        /// </summary>
        private static Biosphere.Weights Descend(List<Month> months, int phase, bool flipG, bool flipR, out double best)
        {
            // W_S, W_L, W_R, W_M, W_D, RetroPenalty
            var d = Biosphere.Weights.Default;
            var x = new[] { d.W_S, d.W_L, d.W_R, d.W_M, d.W_D, d.RetroPenalty };
            best = Score(months, x, phase, flipG, flipR);
            foreach (var step in new[] { 0.2, 0.1, 0.05, 0.025 })
            {
                // Sweeps all six coordinates at this step until a full sweep accepts nothing, then
                // moves to the next finer step.
                for (bool improved = true; improved;)
                {
                    improved = false;
                    for (int i = 0; i < x.Length; i++)
                    {
                        foreach (var dir in new[] { step, -step })
                        {
                            double old = x[i];
                            // Rounding keeps values on a 0.0001 grid, so repeated steps don't
                            // drift past the bound test below.
                            double v = Math.Round(old + dir, 4);
                            // Index 5 (RetroPenalty) stays in [0, 1] and the rest in [−1, 1]; for
                            // example, 0.95 + 0.1 = 1.05 is skipped.
                            if (v > 1 || v < (i == 5 ? 0 : -1)) continue;
                            x[i] = v;
                            double s = Score(months, x, phase, flipG, flipR);
                            // A rejected move is undone. After an accepted +step, the −step only
                            // returns to the old value and is therefore rejected.
                            if (s > best + 1e-9) { best = s; improved = true; }
                            else x[i] = old;
                        }
                    }
                }
            }
            return Biosphere.Weights.Default with { W_S = x[0], W_L = x[1], W_R = x[2], W_M = x[3], W_D = x[4], RetroPenalty = x[5] };
        }

        /// <summary>Mean |Pearson r| of the in-memory model, the same formula as ComputeSeries.</summary>
        private static double Score(List<Month> months, double[] x, int phase, bool flipG, bool flipR)
        {
            double sum = 0;
            var model = new List<double>(31);
            foreach (var m in months)
            {
                model.Clear();
                var r27 = m.R27ByPhase[phase];
                for (int i = 0; i < m.Days; i++)
                {
                    double b = x[0] * m.S[i] + x[1] * m.L[i] + x[2] * (flipR ? -r27[i] : r27[i]) + x[3] * m.M[i] + x[4] * m.D[i];
                    // Retrograde days lose RetroPenalty × 100 before the global flip and the
                    // clamp; for example, b = 40 with a penalty of 0.3 becomes 10.
                    if (m.Retro[i]) b -= x[5] * 100.0;
                    if (flipG) b = -b;
                    model.Add(Math.Clamp(b, -100, 100));
                }
                double r = Biosphere.Compare(model, m.Target).correlation;
                // A NaN r adds 0, but the month still counts in the divisor.
                sum += double.IsNaN(r) ? 0 : Math.Abs(r);
            }
            return sum / months.Count;
        }
    }
}
