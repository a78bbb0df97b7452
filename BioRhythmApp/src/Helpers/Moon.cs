/*
 * Computes the Moon's phase, age, illumination, tropical zodiac sign, upcoming phases and
 * eclipses, and turns them into Russian text lists for display. Two models run side by side. In
 * the linear model, age is the days elapsed from a fixed epoch modulo the synodic month; it feeds
 * Info, phase names, illumination and the text builders. Truncated series for lunar and solar
 * longitude, latitude and distance feed the zodiac sign, syzygy refinement and eclipse
 * classification. Upcoming new and full moons come from the linear model and are then refined by
 * Newton iteration on the Sun–Moon longitude difference. All members are static and share only
 * read-only constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BioRhythmApp.Helpers
{
    /// <summary>
    /// Where a method converts a DateTime to UTC, it keeps Utc values unchanged and passes others
    /// through ToUniversalTime, which treats Unspecified values as local time.
    /// </summary>
    public static class Moon
    {
        // Beta thresholds (degrees) used for quick classification.
        // Solar: if |β| is below this at new moon → central/partial.
        public const double SolarCentralBetaDeg  = 0.5;
        /// <summary>
        /// Between the two thresholds (0.5 ≤ |β| &lt; 1.6) a new moon is reported as a partial
        /// solar eclipse. At 1.6° or more, no solar eclipse is reported. Both comparisons are
        /// strict.
        /// </summary>
        public const double SolarPartialBetaDeg  = 1.6;

        /// <summary>
        /// Serves both as the modulus of the linear age model and as the spacing of the syzygy
        /// grid. The quarter phases sit at 0.25, 0.5 and 0.75 of it, about 7.38, 14.77 and 22.15
        /// days.
        /// </summary>
        public const double SynodicDays = 29.530588853; // synodic month in days
        /// <summary>
        /// Instant of age zero for the linear model. An age is the UTC days elapsed since it, plus
        /// a calibration offset, reduced modulo SynodicDays.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(2000, 1, 6, 18, 14, 0, DateTimeKind.Utc);
        /// <summary>
        /// Snapshot returned by GetInfo. Illumination lies in 0..1 and AgeDays in [0, SynodicDays);
        /// PhaseName and IsWaxing both come from PhaseName(age).
        /// </summary>
        public record Info(string PhaseName, double Illumination, double AgeDays, bool IsWaxing);

        // Phase calibration (days after noon baseline)
        private const double PhaseCalibrationDaysNoon  = 1.07; // use noon-baseline + +1.07 days
        /// <summary>
        /// Each offset is added to the elapsed days before the modulo, so it shifts every age of
        /// its mode by the same amount. The noon offset applies in GetAgeDays(DateTime); the exact
        /// offset applies when useExactTime is true.
        /// </summary>
        private const double PhaseCalibrationDaysExact = 0.65; // use exact UTC + +0.65 days

        // --- Science-grade ephemeris utils (approximate VSOP/ELP via Meeus-like formulas) ---
        private static double ToJulianDayUtc(DateTime utc)
        {
            // Meeus JD from UTC
            int Y = utc.Year;
            int M = utc.Month;
            // Fractional day built from hours, minutes and seconds; milliseconds are ignored. For
            // example, 18:00:00 adds 0.75 to the day.
            double D = utc.Day + (utc.Hour + (utc.Minute + utc.Second / 60.0) / 60.0) / 24.0;

            // January and February are counted as months 13 and 14 of the previous year, so the
            // leap day falls at the end of the counting year, which the 30.6001 month term relies
            // on.
            if (M <= 2)
            {
                Y -= 1;
                M += 12;
            }

            int A = Y / 100;
            // B is the Gregorian calendar correction. For example, A = 20 gives B = 2 − 20 + 5 =
            // −13.
            int B = 2 - A + A / 4;
            return Math.Floor(365.25 * (Y + 4716)) + Math.Floor(30.6001 * (M + 1)) + D + B - 1524.5;
        }

        private static double NormalizeDegrees(double x)
        {
            // C# % keeps the sign of the dividend, so −30 stays −30 here and the next line turns
            // it into 330; 725 becomes 5.
            x %= 360.0;
            if (x < 0) x += 360.0;
            return x;
        }

        private static double DegToRad(double d) => d * Math.PI / 180.0;
        private static double RadToDeg(double r) => r * 180.0 / Math.PI;

        // Approx Sun longitude (geocentric) in degrees
        public static double GetSunLongitudeUtcApprox(DateTime utc)
        {
            if (utc.Kind != DateTimeKind.Utc) utc = utc.ToUniversalTime();
            double JD = ToJulianDayUtc(utc);
            // T is Julian centuries counted from JD 2451545.0; the series below are polynomials in
            // T.
            double T = (JD - 2451545.0) / 36525.0;
            double L0 = NormalizeDegrees(280.46646 + 36000.76983 * T + 0.0003032 * T * T);
            // The Sun's mean anomaly is converted to radians because Math.Sin takes radians, while
            // L0 stays in degrees.
            double M  = DegToRad(NormalizeDegrees(357.52911 + 35999.05029 * T - 0.0001537 * T * T));
            // The equation of centre, at most about 1.9°, is added to the mean longitude to give
            // the true longitude.
            double C  = (1.914602 - 0.004817 * T - 0.000014 * T * T) * Math.Sin(M)
                      + (0.019993 - 0.000101 * T) * Math.Sin(2 * M)
                      + 0.000289 * Math.Sin(3 * M);
            return NormalizeDegrees(L0 + C);
        }

        // --- Genuine syzygy times: new/full by longitudes ---
        private static DateTime RefineSyzygy(DateTime guessUtc, bool isNew)
        {
            if (guessUtc.Kind != DateTimeKind.Utc) guessUtc = guessUtc.ToUniversalTime();
            // Newton-Raphson on f(t) = Δlon(t) - target where target=0 for new, 180 for full
            for (int i = 0; i < 8; i++)
            {
                // Each iteration measures the elongation error at the current guess; the target is
                // 0° for a new moon and 180° for a full moon.
                double lm = GetMoonLongitudeUtcApprox(guessUtc);
                double ls = GetSunLongitudeUtcApprox(guessUtc);
                double target = isNew ? 0.0 : 180.0;
                // Wrapping the difference into [−180, 180] gives a small negative error when the
                // Moon is just short of the target (for example, 359° becomes −1°), so the step
                // points the right way.
                double dl = NormalizeDegrees(lm - ls - target);
                // Map to [-180,180]
                if (dl > 180.0) dl -= 360.0;
                double dlRad = DegToRad(dl);

                // Numerical derivative via +30 min
                TimeSpan h = TimeSpan.FromMinutes(30);
                // A forward difference over 30 minutes gives the elongation rate in radians per
                // second, roughly 12.2° per day.
                double ElongationRate()
                {
                    double lm1 = GetMoonLongitudeUtcApprox(guessUtc + h);
                    double ls1 = GetSunLongitudeUtcApprox(guessUtc + h);
                    double dl1 = NormalizeDegrees(lm1 - ls1 - target);
                    if (dl1 > 180.0) dl1 -= 360.0;
                    return (DegToRad(dl1) - dlRad) / h.TotalSeconds;
                }
                double d = ElongationRate();
                // Stops before dividing by a near-zero rate.
                if (Math.Abs(d) < 1e-12) break;
                // Newton step. With an error of +2° and a rate near 12.2°/day, delta ≈ −0.164 day,
                // about −3.9 hours.
                double delta = -dlRad / d; // seconds
                // Each step moves at most six hours, so a guess one day away needs at least four
                // steps. Over eight iterations, the total correction is at most 48 hours.
                delta = Math.Clamp(delta, -21600, 21600); // max ±6h per step
                guessUtc = guessUtc.AddSeconds(delta);
                // The test uses the error measured before this step, so the loop exits after
                // applying the step that followed an error below 0.0001°.
                if (Math.Abs(dlRad) < DegToRad(1e-4)) break;
            }
            // Returns the last guess even when eight iterations did not reach the tolerance.
            return guessUtc;
        }

        // --- Moon longitude (largest terms, Meeus ch. 47 simplified) ---
        private static (double L0, double D, double M, double Mp, double F, double T) GetLunarArgs(DateTime utc)
        {
            if (utc.Kind != DateTimeKind.Utc) utc = utc.ToUniversalTime();
            double JD = ToJulianDayUtc(utc);
            double T = (JD - 2451545.0) / 36525.0;
            // L0 is the Moon's mean longitude. D, M, Mp and F are the mean elongation, the Sun's
            // mean anomaly, the Moon's mean anomaly and the argument of latitude. All are in
            // degrees within [0, 360).
            double L0 = NormalizeDegrees(218.3164477 + 481267.88123421 * T
                        - 0.0015786 * T * T + T * T * T / 538841.0 - T * T * T * T / 65194000.0);
            double D  = NormalizeDegrees(297.8501921 + 445267.1114034 * T - 0.0018819 * T * T + T * T * T / 545868.0 - T * T * T * T / 113065000.0);
            double M  = NormalizeDegrees(357.5291092 + 35999.0502909 * T - 0.0001536 * T * T + T * T * T / 24490000.0);
            double Mp = NormalizeDegrees(134.9633964 + 477198.8675055 * T + 0.0087414 * T * T + T * T * T / 69699.0 - T * T * T * T / 14712000.0);
            double F  = NormalizeDegrees(93.2720950 + 483202.0175233 * T - 0.0036539 * T * T - T * T * T / 3526000.0 + T * T * T * T / 863310000.0);
            return (L0, D, M, Mp, F, T);
        }

        public static double GetMoonLongitudeUtcApprox(DateTime utc)
        {
            var (L0, D, M, Mp, F, T) = GetLunarArgs(utc);
            // Eleven largest periodic terms. They add up to under about 10°, so the sum can leave [0,
            // 360) and is normalised afterward.
            double lambda = L0 +
                   6.289 * Math.Sin(DegToRad(Mp)) +
                   1.274 * Math.Sin(DegToRad(2 * D - Mp)) +
                   0.658 * Math.Sin(DegToRad(2 * D)) +
                   0.214 * Math.Sin(DegToRad(2 * Mp)) -
                   0.186 * Math.Sin(DegToRad(M)) -
                   0.114 * Math.Sin(DegToRad(2 * F)) +
                   0.059 * Math.Sin(DegToRad(2 * D - 2 * Mp)) +
                   0.057 * Math.Sin(DegToRad(2 * D - M - Mp)) +
                   0.053 * Math.Sin(DegToRad(2 * D + Mp)) +
                   0.046 * Math.Sin(DegToRad(2 * D - M)) -
                   0.041 * Math.Sin(DegToRad(M - Mp));
            return NormalizeDegrees(lambda);
        }

        // Lunar distance (km) — approximate Meeus ch.47
        private static double GetMoonDistanceKmApprox(DateTime utc)
        {
            var (L0, D, M, Mp, F, T) = GetLunarArgs(utc);
            // Uses only four cosine terms. Their amplitudes sum to about 28,130 km, so r stays
            // between roughly 356,900 and 413,100 km.
            double r = 385000.56
                     - 20905.355 * Math.Cos(DegToRad(Mp))
                     - 3699.111  * Math.Cos(DegToRad(2 * D - Mp))
                     - 2955.968  * Math.Cos(DegToRad(2 * D))
                     - 569.925   * Math.Cos(DegToRad(2 * Mp));
            return r;
        }

        // Sun distance (AU) simple
        private static double GetSunDistanceAuApprox(DateTime utc)
        {
            // Only M, the Sun's mean anomaly, is used. The resulting distance ranges from about
            // 0.983 AU at M = 0 to 1.017 AU at M = 180°.
            var (L0, D, M, Mp, F, T) = GetLunarArgs(utc);
            double Ms = DegToRad(M);
            return 1.00014 - 0.0167116 * Math.Cos(Ms) - 0.00014 * Math.Cos(2 * Ms);
        }

        // Semidiameters (degrees) approximate
        private static double GetSunSemiDiameterDegApprox(DateTime utc)
        {
            // For example, at 0.983 AU this gives 0.2666 / 0.983 ≈ 0.2712°.
            return 0.2666 / GetSunDistanceAuApprox(utc); // at 1 AU ~0.2666°
        }
        private static double GetMoonSemiDiameterDegApprox(DateTime utc)
        {
            // Scales inversely with distance. At 360,000 km this gives 0.2725 × 1.069 ≈ 0.2914°,
            // larger than the Sun, which later selects a total rather than an annular solar
            // eclipse.
            return 0.2725 * (385000.0 / GetMoonDistanceKmApprox(utc));
        }

        // β Moon latitude approx
        private static double GetMoonBetaDegreesApprox(DateTime utc)
        {
            var (L0, D, M, Mp, F, T) = GetLunarArgs(utc);
            // Latitude from four terms. It is near zero when F is near 0° or 180°, and its
            // amplitudes allow up to about ±5.86°.
            double beta = 0.0
                        + 5.128 * Math.Sin(DegToRad(F))
                        + 0.280 * Math.Sin(DegToRad(Mp + F))
                        + 0.277 * Math.Sin(DegToRad(Mp - F))
                        + 0.173 * Math.Sin(DegToRad(2 * D - F));
            return beta;
        }

        // Find upcoming solar/lunar eclipses near specified UTC date
        public static IReadOnlyList<(string Type, string Subtype, DateTime WhenUtc)> GetUpcomingEclipsesUtc(DateTime fromUtc, int limit = 4)
        {
            var eclipses = new List<(string, string, DateTime)>();
            // GetUpcomingPhasesUtc returns one cycle of four phases, so only one new moon and one
            // full moon are examined here. At most two eclipses can be found, whatever limit is.
            foreach (var phase in GetUpcomingPhasesUtc(fromUtc).ToList())
            {
                // New and full moons are recognised by their Russian names; quarters are skipped
                // by the continue below.
                bool isNew  = phase.Name.Contains("Новолуние", StringComparison.OrdinalIgnoreCase);
                bool isFull = phase.Name.Contains("Полнолуние", StringComparison.OrdinalIgnoreCase);
                if (!isNew && !isFull) continue;
                // The linear estimate is replaced by the refined syzygy time before latitude and
                // sizes are evaluated.
                var t = RefineSyzygy(phase.WhenUtc, isNew);

                double beta = Math.Abs(GetMoonBetaDegreesApprox(t));
                if (isNew)
                {
                    // Solar eclipse checks
                    // central if |β| small; partial if moderate
                    if (beta < SolarCentralBetaDeg)
                    {
                        // Total vs annular by comparing apparent sizes
                        double rm = GetMoonSemiDiameterDegApprox(t);
                        double rs = GetSunSemiDiameterDegApprox(t);
                        // Total when the Moon's disk is at least as large as the Sun's, otherwise
                        // annular.
                        string sub = (rm >= rs) ? "полное" : "кольцеобразное";
                        eclipses.Add(("Солнечное затмение", sub, t));
                    }
                    else if (beta < SolarPartialBetaDeg)
                    {
                        eclipses.Add(("Солнечное затмение", "частичное", t));
                    }
                }
                else if (isFull)
                {
                    // Lunar eclipse checks: shadow angular radius ~ difference of semidiameters with umbra/penumbra
                    double rm = GetMoonSemiDiameterDegApprox(t);
                    double rs = GetSunSemiDiameterDegApprox(t);
                    // Horizontal parallax from Earth's equatorial radius over the Moon's distance.
                    // At 385,000 km this is asin(0.01657) ≈ 0.949°.
                    double parallaxDeg = RadToDeg(Math.Asin(6378.14 / GetMoonDistanceKmApprox(t))); // Moon horizontal parallax ~ sin π ≈ a_e / r
                    // The umbra radius is parallax minus the Sun's semidiameter, floored at zero;
                    // the penumbra radius is parallax plus it. With 0.949° and 0.2666°, they are
                    // 0.683° and 1.216°.
                    double umbra = Math.Max(0.0, parallaxDeg - rs);
                    double penumbra = parallaxDeg + rs;

                    // Tests |β| against shadow radius ± Moon radius. With rm = 0.2725, the limits
                    // in the example are 0.410° for total, 0.955° for partial and 1.488° for
                    // penumbral; beyond that nothing is added.
                    if (beta <= umbra - rm)
                        eclipses.Add(("Лунное затмение", "полное", t));
                    else if (beta <= umbra + rm)
                        eclipses.Add(("Лунное затмение", "частичное", t));
                    else if (beta <= penumbra + rm)
                        eclipses.Add(("Лунное затмение", "полутеневое", t));
                }

                if (eclipses.Count >= limit) break;
            }
            return eclipses;
        }

        // Search eclipses within ±window around UTC center by scanning syzygies
        public static IReadOnlyList<(string Type, string Subtype, DateTime WhenUtc)> GetEclipsesNear(DateTime centerUtc, double windowDays = 60)
        {
            if (centerUtc.Kind != DateTimeKind.Utc) centerUtc = centerUtc.ToUniversalTime();

            // Find the nearest new/full by synodic grid around centerUtc
            double ageDays = GetAgeDays(centerUtc, true);
            DateTime anchorWhen = centerUtc.AddDays(-ageDays); // rough new moon time UTC

            var eclipses = new List<(string, string, DateTime)>();
            // Both window ends are inclusive, so the default spans 120 days in total.
            DateTime from = centerUtc.AddDays(-windowDays);
            DateTime to = centerUtc.AddDays(windowDays);

            // Helper to check a syzygy
            void Probe(DateTime whenUtc, bool isNew)
            {
                // Grid guesses outside the window are dropped before refinement. The refined time
                // is checked again because refinement can move it across a boundary by several
                // hours.
                if (whenUtc < from || whenUtc > to) return;
                var t = RefineSyzygy(whenUtc, isNew);
                if (t < from || t > to) return;
                double beta = Math.Abs(GetMoonBetaDegreesApprox(t));
                if (isNew)
                {
                    if (beta < SolarCentralBetaDeg)
                    {
                        double rm = GetMoonSemiDiameterDegApprox(t);
                        double rs = GetSunSemiDiameterDegApprox(t);
                        string sub = rm >= rs ? "полное" : "кольцеобразное";
                        eclipses.Add(("Солнечное затмение", sub, t));
                    }
                    else if (beta < SolarPartialBetaDeg)
                    {
                        eclipses.Add(("Солнечное затмение", "частичное", t));
                    }
                }
                else
                {
                    double rm = GetMoonSemiDiameterDegApprox(t);
                    double rs = GetSunSemiDiameterDegApprox(t);
                    double parallaxDeg = RadToDeg(Math.Asin(6378.14 / GetMoonDistanceKmApprox(t)));
                    double umbra = Math.Max(0.0, parallaxDeg - rs);
                    double penumbra = parallaxDeg + rs;
                    if (beta <= umbra - rm)
                        eclipses.Add(("Лунное затмение", "полное", t));
                    else if (beta <= umbra + rm)
                        eclipses.Add(("Лунное затмение", "частичное", t));
                    else if (beta <= penumbra + rm)
                        eclipses.Add(("Лунное затмение", "полутеневое", t));
                }
            }

            // scan syzygies on a synodic grid around the anchor new moon
            for (int k = -4; k <= 6; k++)
            {
                // k from −4 to 6 places new moons from about 118 days before the anchor to 177
                // days after it, and full moons up to about 192 days after. The default ±60-day
                // window therefore lies inside the grid.
                DateTime newGuess = anchorWhen.AddDays(k * SynodicDays);
                DateTime fullGuess = newGuess.AddDays(SynodicDays * 0.5);
                Probe(newGuess, true);
                Probe(fullGuess, false);
            }

            // sort by time
            eclipses.Sort((a, b) => a.Item3.CompareTo(b.Item3));
            // Sorted by time. The list is empty when no syzygy in the window passes the latitude
            // tests.
            return eclipses;
        }

        // Classical lunar zodiac sign (tropical, Moon's ecliptic longitude) approx using Meeus-based longitude
        public static (string Symbol, string NameRu, int Index0) GetLunarZodiacUtc(DateTime utc)
        {
            double lambda = GetMoonLongitudeUtcApprox(utc); // 0..360 tropical
            // lambda is already in [0, 360), so floor(lambda / 30) gives 0..11; for example, 95°
            // gives index 3. The % 12 and the negative check only guard the edges.
            int idx = (int)Math.Floor(lambda / 30.0) % 12;
            if (idx < 0) idx += 12;
            return (ZodiacSymbols[idx], ZodiacNamesRu[idx], idx);
        }

        /// <summary>
        /// Both arrays run from 0° longitude in 30° steps, and GetLunarZodiacUtc indexes them in
        /// parallel.
        /// </summary>
        private static readonly string[] ZodiacSymbols = new[]
        {
            "♈","♉","♊","♋","♌","♍","♎","♏","♐","♑","♒","♓"
        };
        private static readonly string[] ZodiacNamesRu = new[]
        {
            "Овен","Телец","Близнецы","Рак","Лев","Дева","Весы","Скорпион","Стрелец","Козерог","Водолей","Рыбы"
        };

        public static (string Symbol, string NameRu) GetLunarZodiac(DateTime dateLocal, bool useExactTime)
        {
            // With useExactTime, the date argument is ignored and the current instant is used.
            // Otherwise a Utc value keeps its own time, while other kinds are moved to noon of
            // their date before conversion.
            DateTime whenUtc = useExactTime
                ? DateTime.UtcNow
                : (dateLocal.Kind == DateTimeKind.Utc ? dateLocal : dateLocal.Date.AddHours(12).ToUniversalTime());

            var (symbol, nameRu, _) = GetLunarZodiacUtc(whenUtc);
            return (symbol, nameRu);
        }
        public static Info GetInfo(DateTime dateLocal)
        {
            // Noon-based age, so any time within the same local day yields the same Info.
            double age = GetAgeDays(dateLocal);
            double illum = Illumination(age);
            var (name, waxing) = PhaseName(age);
            return new Info(name, illum, age, waxing);
        }
        public static Info GetInfo(DateTime dateLocal, bool useExactTime)
        {
            double age = GetAgeDays(dateLocal, useExactTime);
            double illum = Illumination(age);
            var (name, waxing) = PhaseName(age);
            return new Info(name, illum, age, waxing);
        }
        public static string FormatAgeDHm(double ageDays)
        {
            // Splits the age into whole days, hours and rounded minutes; a rounded 60 carries into
            // hours and then into days. For example, 3.9999 days is 23 h 59.86 m, which rounds to
            // 60 and is shown as "4 д 0 ч 0 м".
            int d = (int)Math.Floor(ageDays);
            double hoursTotal = (ageDays - d) * 24.0;
            int h = (int)Math.Floor(hoursTotal);
            int m = (int)Math.Round((hoursTotal - h) * 60.0);
            if (m == 60) { h += 1; m = 0; }
            if (h == 24) { d += 1; h = 0; }
            return $"{d} д {h} ч {m} м";
        }
        public static string FormatSignedIllumination(Info info)
        {
            // Zero percent is shown without a sign. Otherwise IsWaxing picks the sign; for
            // example, 0.374 while waning gives "-37%".
            int pct = (int)Math.Round(info.Illumination * 100.0);
            if (pct == 0) return "0%";
            return (info.IsWaxing ? "+" : "-") + pct + "%";
        }
        public static string FormatIlluminationPercent(Info info)
        {
            int pct = (int)Math.Round(info.Illumination * 100.0);
            return pct + "%";
        }
        public static double GetAgeDays(DateTime dateLocal)
        {
            // fix phase by local noon anchor so it matches the baseline 2025-08-01 12:00 local
            DateTime anchor;
            // A Utc value is first moved to the machine's local calendar date; other kinds use
            // their own date as local. Either way, the time of day is replaced by 12:00.
            if (dateLocal.Kind == DateTimeKind.Utc)
            {
                var local = dateLocal.ToLocalTime().Date;
                anchor = local.AddHours(12);
            }
            else
            {
                var local = dateLocal.Date; // already local semantics
                anchor = local.AddHours(12);
            }

            // Elapsed days from Epoch to that local noon, taken in UTC, plus the noon calibration
            // offset.
            double days = (anchor.ToUniversalTime() - Epoch).TotalDays + PhaseCalibrationDaysNoon;
            double mod = days % SynodicDays;
            // % keeps the dividend's sign, so instants before Epoch give negative remainders.
            // Adding one period maps, for example, −3 to 26.53, keeping ages in [0, SynodicDays).
            if (mod < 0) mod += SynodicDays;
            return mod;
        }
        // Variant that respects an optional exact-time mode (UTC)
        public static double GetAgeDays(DateTime dateLocal, bool useExactTime)
        {
            if (!useExactTime)
            {
                return GetAgeDays(dateLocal); // noon-based logic
            }
            else
            {
                // exact time in UTC, with tiny calibration to match noon-based unit
                double days = (((dateLocal.Kind == DateTimeKind.Utc ? dateLocal : dateLocal.ToUniversalTime()) - Epoch).TotalDays + PhaseCalibrationDaysExact) % SynodicDays;
                if (days < 0) days += SynodicDays;
                return days;
            }
        }
        public static double Illumination(double ageDays)
        {
            // Cosine of an angle linear in age: age 0 gives 0, a quarter period gives 0.5 and half
            // a period gives 1.
            double theta = 2.0 * Math.PI * ageDays / SynodicDays;
            return 0.5 * (1.0 - Math.Cos(theta));
        }
        public static (string, bool) PhaseName(double ageDays)
        {
            double firstQ = SynodicDays * 0.25;
            double full = SynodicDays * 0.5;
            double lastQ = SynodicDays * 0.75;

            // Tolerance in days around each principal phase, so each named phase covers about 1.6
            // days around its centre.
            double tol = 0.8;
            bool IsNear(double v, double c) => Math.Abs(v - c) <= tol;

            // Named phases are tested before the in-between ranges. For example, age 7.0 (0.38
            // days from the first quarter at 7.38) gives "Первая четверть", while 5.0 falls into
            // "Растущий месяц".
            if (IsNear(ageDays, 0.0)) return ("Новолуние", true);
            if (IsNear(ageDays, firstQ)) return ("Первая четверть", true);
            if (IsNear(ageDays, full)) return ("Полнолуние", false);
            if (IsNear(ageDays, lastQ)) return ("Последняя четверть", false);

            if (ageDays > 0.0 && ageDays < firstQ) return ("Растущий месяц", true);
            if (ageDays > firstQ && ageDays < full) return ("Растущая луна", true);
            if (ageDays > full && ageDays < lastQ) return ("Убывающая луна", false);
            // Everything not matched above lands here as waning, including ages from lastQ + 0.8
            // to the end of the cycle.
            return ("Старая луна", false);
        }

        /// <summary>
        /// The same test as the local helper in PhaseName, with the window passed in. BuildEvents
        /// calls it with the same 0.8 days, so its headline agrees with PhaseName.
        /// </summary>
        private static bool IsNear(double value, double center, double window)
        {
            return Math.Abs(value - center) <= window;
        }

        public static IReadOnlyList<(string Name, DateTime WhenUtc)> GetUpcomingPhasesUtc(DateTime fromUtc)
        {
            // Exact-mode age, so the upcoming times count from the given instant itself.
            double age0 = GetAgeDays(fromUtc, true);
            var targets = new (string Name, double Days)[]
            {
                ("Новолуние", 0.0),
                ("Первая четверть", SynodicDays * 0.25),
                ("Полнолуние", SynodicDays * 0.5),
                ("Последняя четверть", SynodicDays * 0.75)
            };
            var next = new List<(string, DateTime)>(targets.Length);
            foreach (var t in targets)
            {
                // Days until each target. A target at or before the current age moves to the next
                // cycle, so every result lies in (0, SynodicDays] days ahead. For example, age 10
                // gives a full moon in 4.77 days and a new moon in 19.53 days.
                double d = t.Days - age0;
                if (d <= 0) d += SynodicDays;
                // Marked Utc whatever fromUtc's Kind is. The four entries are then sorted
                // chronologically.
                var when = DateTime.SpecifyKind(fromUtc.AddDays(d), DateTimeKind.Utc);
                next.Add((t.Name, when));
            }
            return next.OrderBy(x => x.Item2).ToList();
        }
        /// <summary>
        /// Iterator that yields the tips for the first matching phase name, followed by at most one
        /// illumination tip.
        /// </summary>
        public static IEnumerable<string> BuildTips(Info info)
        {
            if (info.PhaseName.Contains("Новолуние"))
            {
                yield return "День перезагрузки: больше отдыха, меньше перегрузок.";
                yield return "Не принимай поспешных решений — планируй на неделю вперёд.";
            }
            else if (info.PhaseName.Contains("Первая четверть"))
            {
                yield return "Хорошее окно для стартов и активных задач.";
                yield return "Лёгкая физнагрузка пойдёт на пользу.";
            }
            else if (info.PhaseName.Contains("Полнолуние"))
            {
                yield return "Повышен эмоциональный фон — избегай конфликтов.";
                yield return "Сделай ставку на творческие и интуитивные задачи.";
            }
            else if (info.PhaseName.Contains("Последняя четверть"))
            {
                yield return "Заверши начатое, освободи расписание от лишнего.";
                yield return "Наладь сон, снизь стимуляторы (кофе/сахар).";
            }
            else
            {
                yield return info.IsWaxing
                    ? "Растущая Луна — добавь инициативы, начинай малые дела."
                    : "Убывающая Луна — упор на завершение и уборку дел.";
            }

            // Under the cosine model, above 0.95 means within about 2.1 days of full moon, and
            // below 0.05 means within about 2.1 days of new moon.
            if (info.Illumination > 0.95)
                yield return "Пик освещённости: возможна бессонница — режим тишины за час до сна.";
            else if (info.Illumination < 0.05)
                yield return "Минимум освещённости: мягкий режим, не распыляйся.";
        }
        public static List<string> BuildEvents(DateTime anchorDate)
        {
            var ru = new System.Globalization.CultureInfo("ru-RU");
            var events = new List<string>();

            // "Today" is decided by the local calendar date. Only then is the current instant used
            // in exact mode; other dates use the noon baseline.
            bool isToday = anchorDate.Date == DateTime.Today;
            // Keep current time only for the "Today" summary; use the noon baseline for other dates
            var info = GetInfo(isToday ? DateTime.UtcNow : anchorDate, isToday);

            double firstQ = Moon.SynodicDays * 0.25;
            double full   = Moon.SynodicDays * 0.50;
            double lastQ  = Moon.SynodicDays * 0.75;
            double tol    = 0.8;

            // Same tolerance as PhaseName, so a named headline matches the phase name; otherwise
            // the in-between name is used.
            bool isNew  = IsNear(info.AgeDays, 0.0,   tol);
            bool isFirst= IsNear(info.AgeDays, firstQ,tol);
            bool isFull = IsNear(info.AgeDays, full,  tol);
            bool isLast = IsNear(info.AgeDays, lastQ, tol);

            if (isNew)      events.Add("Сегодня: Новолуние.");
            else if (isFirst) events.Add("Сегодня: Первая четверть.");
            else if (isFull)  events.Add("Сегодня: Полнолуние.");
            else if (isLast)  events.Add("Сегодня: Последняя четверть.");
            else            events.Add("Сегодня: " + info.PhaseName + ".");

            events.Add("Освещённость: " + FormatIlluminationPercent(info) + ".");
            events.Add("Возраст Луны: " + FormatAgeDHm(info.AgeDays) + ".");

            // Лунный знак
            var lunarSign = Moon.GetLunarZodiac(anchorDate, isToday);
            // The sign comes from GetLunarZodiac with the same exact-time choice as the phase
            // info.
            events.Add($"Лунный знак сегодня: {lunarSign.Symbol} {lunarSign.NameRu}.");

            // Ближайшие фазы
            foreach (var phase in Moon.GetUpcomingPhasesUtc(DateTime.UtcNow))
            {
                // Upcoming phases are counted from the current moment, not from anchorDate.
                var name = phase.Name;
                var whenUtcApprox = phase.WhenUtc;

                bool isNewPhase = name.Contains("Новолуние", System.StringComparison.OrdinalIgnoreCase);
                bool isFullPhase = name.Contains("Полнолуние", System.StringComparison.OrdinalIgnoreCase);
                // Only new and full moons are refined against longitudes; quarter times keep the
                // linear estimate.
                var refinedWhenUtc = (isNewPhase || isFullPhase) ? Moon.RefineSyzygy(whenUtcApprox, isNewPhase) : whenUtcApprox;

                // The UTC time is formatted with Russian culture, without conversion to local
                // time.
                events.Add("Скоро: " + name + " — " + refinedWhenUtc.ToString("dd.MM.yyyy HH:mm", ru));
            }

            // +-60-дневные затмения
            var center = isToday
                ? DateTime.UtcNow
                : (anchorDate.Kind == DateTimeKind.Utc ? anchorDate : anchorDate.Date.AddHours(12).ToUniversalTime());
            // center follows the same instant rules as GetLunarZodiac. The window spans 60 days on
            // each side of it.
            foreach (var eclipse in Moon.GetEclipsesNear(center, 60.0))
            {
                // An eclipse at exactly center counts as upcoming.
                string rel = eclipse.WhenUtc >= center ? "Скоро" : "Недавно";
                events.Add($"{rel}: {eclipse.Type} ({eclipse.Subtype}) — {eclipse.WhenUtc.ToString("dd.MM.yyyy HH:mm", ru)}");
            }

            // Order: phase headline, illumination, age, lunar sign, four upcoming phases, then
            // eclipses in time order.
            return events;
        }

        public static List<string> BuildInfluence(DateTime anchorDate)
        {
            var bullets = new List<string>();

            // Same today and exact-time rule as BuildEvents.
            bool isToday = anchorDate.Date == DateTime.Today;
            var info = GetInfo(isToday ? DateTime.UtcNow : anchorDate, isToday);

            // This local helper is a substring test on the phase name.
            bool PhaseContains(string key) => info.PhaseName.Contains(key, StringComparison.OrdinalIgnoreCase);

            // Only the first matching phase name adds bullets; in-between phases go to the waxing
            // or waning branch.
            if (PhaseContains("Новолуние"))
            {
                bullets.Add("День перезагрузки: бережный режим, поменьше перегрузок.");
                bullets.Add("Планируйте на неделю вперёд; крупные решения — не спешите.");
            }
            else if (PhaseContains("Первая четверть"))
            {
                bullets.Add("Хорошее окно для стартов и договорённостей.");
                bullets.Add("Подходят активные задачи и короткие встречи.");
            }
            else if (PhaseContains("Полнолуние"))
            {
                bullets.Add("Фон эмоций выше обычного — избегайте конфликтов.");
                bullets.Add("Полезны творческие и интуитивные задачи.");
                bullets.Add("Гигиена сна: меньше экрана вечером, тише режим.");
            }
            else if (PhaseContains("Последняя четверть"))
            {
                bullets.Add("Лучше идёт завершение дел, корректировка и пересмотр приоритетов задач в календаре.");
                bullets.Add("Проверьте договорённости и подведите итоги.");
            }
            else
            {
                if (info.IsWaxing)
                {
                    bullets.Add("Растущая Луна — добавьте инициативы, начинайте малые дела.");
                    bullets.Add("Хороши короткие подходы и обмен опытом.");
                }
                else
                {
                    bullets.Add("Убывающая Луна — фокус на завершении и порядке.");
                    bullets.Add("Пересмотр планов и наведение порядка.");
                }
            }

            // Same illumination bands as BuildTips.
            if (info.Illumination > 0.95)
            {
                bullets.Add("Пик освещённости: бережный режим сна, поменьше стимуляторов.");
            }
            else if (info.Illumination < 0.05)
            {
                bullets.Add("Минимум освещённости: не распыляйтесь, сделайте главное.");
            }

            // Appended last for every date, so the list always holds at least three entries.
            bullets.Add("Учитывайте свои основные биоритмы — темп и отдых.");
            return bullets;
        }
    }
}
