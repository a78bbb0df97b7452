using System;
using System.Collections.Generic;
using System.Linq;
using BioRhythmApp.Helpers;
using BioRhythmApp.Models;

namespace BioRhythmApp.Services
{
    /// <summary>
    /// Generates a smooth pseudo-biosphere signal from seasonal, lunar and planetary components.
    /// </summary>
    public static class ModelEngine
    {
        /// <summary>
        /// sin(ε)·sin(λ) gives the sine of the Sun's declination, because the Sun's ecliptic
        /// latitude is taken as 0.
        /// </summary>
        private const double ObliquityDeg = 23.439281;

        /// <summary>
        /// Computes a biosphere model series for the specified calendar month using the selected combination mode.
        /// </summary>
        /// <param name="year">Calendar year.</param>
        /// <param name="month">Calendar month (1-12).</param>
        /// <param name="mode">Model composition (season only, lunar only, or season+lunar).</param>
        /// <returns>
        /// An ordered collection of <see cref="SamplePoint"/> items for each day of the month.
        /// Returns an empty collection if both astronomical inputs are missing for any day.
        /// </returns>
        public static IReadOnlyList<SamplePoint> BuildModelSeries(int year, int month, ModelMode mode)
        {
            var list = new List<SamplePoint>();
            int dim = DateTime.DaysInMonth(year, month);

            for (int d = 1; d <= dim; d++)
            {
                // Each day is sampled at 12:00 UTC.
                var dayUtc = new DateTime(year, month, d, 12, 0, 0, DateTimeKind.Utc);

                // Fetch components (nullable); a missing term counts as 0.
                double? season = ComputeSeasonComponent(dayUtc);
                double? lunar = ComputeLunarComponent(dayUtc);

                // A single day with neither input discards the whole month, including days already
                // computed.
                if (season is null && lunar is null)
                {
                    // No inputs at all: indicate “empty” series rather than synthesizing noise.
                    return Array.Empty<SamplePoint>();
                }

                double value;
                switch (mode)
                {
                    case ModelMode.SeasonOnly:
                        value = season ?? 0.0;
                        break;
                    case ModelMode.LunarOnly:
                        value = lunar ?? 0.0;
                        break;
                    case ModelMode.SeasonPlusLunar:
                        // Both terms are weighted equally. A term that is missing on a given day
                        // counts as 0, so that day's value is halved.
                        value = (season ?? 0.0) * 0.5 + (lunar ?? 0.0) * 0.5;
                        break;
                    default:
                        // An unrecognised mode yields 0 for every day rather than throwing.
                        value = 0.0;
                        break;
                }

                list.Add(new SamplePoint { Day = d, Value = value });
            }

            return list;
        }

        /// <summary>
        /// Симуляция «по новой формуле» (BIO-модель) с конфигурируемыми параметрами.
        /// Строит полный месячный ряд (с теми же окнами паддинга, что и расчётная модель).
        /// </summary>
        public static IReadOnlyList<SamplePoint> BuildModelSeries(int year, int month, ModelEngine.ModelParams p)
        {

            /// <summary>
            /// Порог «почти нуля». Используется для проверки корректности эфемерид: если все ключевые входные ряды
            /// фактически равны нулю, мы включаем резервное синтетическое поведение,
            /// чтобы переключатели SeasonMod/LunarMod оставались визуально различимыми.
            /// </summary>
            bool almostZero(double[] xs) => xs != null && xs.Length > 0 && xs.All(v => System.Math.Abs(v) < 1e-9);

            int dim = System.DateTime.DaysInMonth(year, month);
            // The floor of 1 is there because the planetary term is always lagged by one day, even
            // when Ls and Ll are 0.
            int maxLag = System.Math.Max(p.Ls, System.Math.Max(p.Ll, 1));
            int wHalf = System.Math.Max(0, p.W / 2);
            bool causal = p.Smooth == ModelEngine.Smoothing.EMA || p.Smooth == ModelEngine.Smoothing.None;
            // The left padding must cover the largest lag plus a smoothing warm-up. Causal modes
            // (EMA, None) get at least 120 days, or 3·W if larger; centred modes get W/2 on each
            // side. With the defaults (Ls=0, Ll=2, W=5, EMA), padLeft is 2 + 120 = 122 and
            // padRight is 0. With MA and W=5, padLeft is 2 + 2 = 4 and padRight is 2.
            int padLeft = maxLag + (causal ? System.Math.Max(120, System.Math.Max(1, 3 * p.W)) : wHalf);
            int padRight = causal ? 0 : wHalf;

            // Buffer index 0 is noon UTC on the first day of the month, moved back by padLeft
            // days.
            var calcStart = new System.DateTime(year, month, 1, 12, 0, 0, System.DateTimeKind.Utc).AddDays(-padLeft);
            int count = padLeft + dim + padRight;

            var season = new double[count];
            var lunarPhase = new double[count];
            var lunarNode = new double[count];
            var planetary = new double[count];

            // The Russian names are passed as the planet keys for the sign weight and status
            // lookups.
            var planets = new (string Name, PlanetId Id)[]
            {
                ("Меркурий", PlanetId.Mercury), ("Венера", PlanetId.Venus), ("Марс", PlanetId.Mars), ("Юпитер", PlanetId.Jupiter),
                ("Сатурн", PlanetId.Saturn), ("Уран", PlanetId.Uranus), ("Нептун", PlanetId.Neptune), ("Плутон", PlanetId.Pluto)
            };

            // Heliocentric mode uses the heliocentric longitude of the Earth (Sun seen from the opposite side).
            bool useHeliocentric = AppSettings.BiosphereCalculationModel == AppSettings.BiosphereModel.Heliocentric;
            for (int i = 0; i < count; i++)
            {
                var tUtc = calcStart.AddDays(i);

                // If the Sun or Moon lookup fails, every component for that padded day becomes 0
                // and the loop moves on. ExplainDay instead returns null for such a day.
                if (!SwissEphemerisService.TryGetLonLatDistance(tUtc, (int)PlanetId.Sun, out var lonSun, out var latSun, out var distSun) ||
                    !SwissEphemerisService.TryGetLonLatDistance(tUtc, (int)PlanetId.Moon, out var lonMoon, out var latMoon, out var distMoon))
                {
                    season[i] = 0;
                    lunarPhase[i] = 0;
                    lunarNode[i] = 0;
                    planetary[i] = 0;
                    continue;
                }

                double sunLonForSeason = lonSun;
                if (useHeliocentric && !SwissEphemerisService.TryGetEclipticLongitudeHeliocentric(tUtc, (int)PlanetId.Earth, out sunLonForSeason))
                {
                    season[i] = 0;
                    lunarPhase[i] = 0;
                    lunarNode[i] = 0;
                    planetary[i] = 0;
                    continue;
                }

                double eps = DegToRad(ObliquityDeg);
                // Earth's heliocentric longitude lies 180° from the Sun's geocentric longitude.
                // Since sin(λ+180°) = −sin λ, the minus sign gives the same sine of declination in
                // both modes.
                double sinDecl = useHeliocentric
                    ? -System.Math.Sin(eps) * System.Math.Sin(DegToRad(sunLonForSeason))
                    : System.Math.Sin(eps) * System.Math.Sin(DegToRad(lonSun));

                season[i] = p.UseDayLengthSeason
                    ? DayLengthAnomalyHours(System.Math.Asin(sinDecl), p.LatitudeDeg)
                    : sinDecl;

                // In heliocentric mode the sign is taken from Earth's longitude, so it is flipped
                // back to the sign opposite, the one the Sun occupies as seen from Earth.
                string sunSign = useHeliocentric
                    ? OppositeSign(AstroSignWeights.SignNameByLongitude(sunLonForSeason))
                    : AstroSignWeights.SignNameByLongitude(lonSun);

                double sunStatus = AstroSignStatus.GetSunStatusBySignName(sunSign);
                // This maps sign status linearly onto a multiplier around 1: a status of 0 gives
                // 0.8, 0.5 gives 1.0 and 1 gives 1.2.
                double sunMul = 1.0 + 0.2 * (sunStatus - 0.5) * 2.0;
                season[i] *= sunMul;

                // Лунные компоненты
                var sep = DegToRad(lonSun - lonMoon);
                // Лунная фаза
                double phase = System.Math.Cos(sep);

                // Взвешенные коэффициенты по знаку для Луны
                var moonSignCurrent = AstroSignWeights.SignNameByLongitude(lonMoon);
                int moonWeight = AstroSignWeights.GetMoonWeightBySignName(moonSignCurrent);
                // Dividing by 5 puts the integer sign weight on a fractional scale before it is
                // weighted by 0.2.
                double moonWeightNorm = moonWeight / 5.0;
                double moonStatus = AstroSignStatus.GetMoonStatusBySignName(moonSignCurrent);
                double moonStatusNorm = (moonStatus - 0.5) * 2.0; // [-1..+1]

                // Мульти-масштабирование вокруг 1.0
                double lunarMod = 1.0
                                + 0.2 * moonWeightNorm
                                + 0.2 * moonStatusNorm;

                // Близость Луны к эклиптике: ×(1 + 0.3·nodeProximity·|cos(sep)|), вблизи узла ×(1 + 0.5·|cos(sep)|)
                double nodeProximity = System.Math.Exp(-System.Math.Pow(latMoon / 1.5, 2)); // близость к эклиптике по широте [0..1]
                double absCosSep = System.Math.Abs(System.Math.Cos(sep));   // |cos(sep)|
                double eclipseBoost = 1.0 + 0.3 * nodeProximity * absCosSep;
                // Close to the ecliptic this replaces the nodeProximity formula outright with a fixed
                // 0.5 gain. At latMoon = 0 that gives up to ×1.5, where the formula would reach
                // only ×1.3.
                if (System.Math.Abs(latMoon) < 0.3)
                    eclipseBoost = 1.0 + 0.5 * absCosSep;
                lunarMod *= eclipseBoost;

                // Применяем множитель к сырью Луны
                lunarPhase[i] = phase * lunarMod;

                // Планетарные аспекты относительно Солнца
                double sumPlanets = 0.0;
                void Accum(string planetName, double lonForSignDeg, double baseAngleDeg)
                {
                    double aspect = System.Math.Cos(DegToRad(baseAngleDeg));
                    string planetSign = AstroSignWeights.SignNameByLongitude(lonForSignDeg);
                    double weightNorm = AstroSignWeights.GetPlanetWeightBySignName(planetName, planetSign) / 5.0;
                    double statusNorm = (AstroSignStatus.GetPlanetStatusBySignName(planetName, planetSign) - 0.5) * 2.0;
                    double planetMod = 1.0 + 0.2 * weightNorm + 0.2 * statusNorm;
                    sumPlanets += aspect * planetMod;
                }

                // In heliocentric mode aspects are measured from Earth's heliocentric longitude,
                // not from the Sun's.
                double refLon = useHeliocentric ? sunLonForSeason : lonSun;
                foreach (var (name, id) in planets)
                {
                    double lonPlanet;
                    bool ok = useHeliocentric
                        ? SwissEphemerisService.TryGetEclipticLongitudeHeliocentric(tUtc, (int)id, out lonPlanet)
                        : SwissEphemerisService.TryGetEclipticLongitude(tUtc, (int)id, out lonPlanet);
                    // A planet whose lookup fails adds nothing to sumPlanets, so on that day the
                    // sum covers fewer than eight planets.
                    if (ok)
                        Accum(name, lonPlanet, lonPlanet - refLon);
                }
                planetary[i] = sumPlanets;

                lunarNode[i] = 0.0;
                if (p.UsePlanetDistance)
                {
                    // Only the lunar series is rescaled, in inverse proportion to distMoon. The
                    // floor of 1e-6 avoids a division by zero.
                    double distScale = 0.00257 / System.Math.Max(1e-6, distMoon);
                    lunarPhase[i] *= distScale;
                    lunarNode[i] *= distScale;
                }

                if (p.UseZodiacMod)
                {
                    // The position inside the current 30° sign sets the factor: 0° gives ×1.0, 15°
                    // gives ×0.8 and near 30° gives ×0.6. This always uses the geocentric lonSun,
                    // in both modes.
                    double zodiacCos = System.Math.Cos(lonSun % 30.0 * System.Math.PI / 30.0);
                    season[i] *= 0.8 + 0.2 * zodiacCos;
                }
            }

            // Проверка: если компоненты практически равны нулю (например, из-за сбоя эфемерид),
            // включаем тестовый набор, чтобы ползунки SeasonMod/SolarLag продолжали влиять на изображение
            if (almostZero(season) && almostZero(lunarPhase) && almostZero(lunarNode))
            {
                for (int d = 1; d <= dim; d++)
                {
                    var dt = new System.DateTime(year, month, d);
                    int doy = dt.DayOfYear;
                    // At day-of-year 80 the angle is 0, so yearWave = 0 there and rises through the
                    // following quarter year.
                    double yearAngle = 2.0 * System.Math.PI * (doy - 80) / 365.2422; // годовой цикл от весеннего равноденствия
                    double moonAngle = 2.0 * System.Math.PI * (doy) / 29.530588;     // лунный цикл
                    double yearWave = System.Math.Sin(yearAngle);
                    double moonWave = System.Math.Cos(moonAngle);
                    int idx = padLeft + (d - 1);
                    season[idx] = yearWave;
                    lunarPhase[idx] = moonWave;
                    lunarNode[idx] = System.Math.Abs(moonWave);
                }
            }

            // 1) Малые дневные лаги (параметры UI)
            var sunLagged = ApplyLag(season, p.Ls);
            var moonLagged = ApplyLag(lunarPhase, p.Ll);
            // 2) Планетарный фактор (лаг 1 день)
            var planetLagged = ApplyLag(planetary, 1);

            // 3) Комбинация: As*Солнце + Al*Луна + Am*Планеты
            var cmb = new double[count];
            for (int i = 0; i < count; i++)
                cmb[i] = p.As * sunLagged[i] + p.Al * moonLagged[i] + p.Am * planetLagged[i];

            // 4) Сглаживание
            if (p.W > 1)
            {
                cmb = p.Smooth switch
                {
                    ModelEngine.Smoothing.MA => MovingAverage(cmb, p.W),
                    ModelEngine.Smoothing.Gaussian => GaussianSmooth(cmb, p.W),
                    ModelEngine.Smoothing.EMA => EmaSmooth(cmb, p.W),
                    _ => cmb
                };
            }

            // 5) Насыщение и усиление
            for (int i = 0; i < count; i++)
            {
                // tanh bounds the result to (−Aamp, +Aamp), and Ksat sets where the curve bends.
                // With Ksat=1 and Aamp=3, cmb=1 gives 3·0.762 ≈ 2.29.
                double t = System.Math.Tanh(p.Ksat * cmb[i]);
                cmb[i] = p.Aamp * t;
            }

            // ---------- Вырезка целевого месяца ----------
            var list = new List<SamplePoint>(dim);
            for (int d = 1; d <= dim; d++)
            {
                // Day d of the month sits after the left padding, at padLeft + d − 1.
                int idx = padLeft + (d - 1);
                list.Add(new SamplePoint { Day = d, Value = cmb[idx] });
            }
            return list;
        }

        public enum Smoothing { None, MA, Gaussian, EMA }

        /// <summary>
        /// Параметры расчёта BIO-модели: веса компонент, лаги, сглаживание, насыщение и опции модуляции.
        /// </summary>
        public record ModelParams(
            double As = 0.6,   // вес солнца
            double Al = 0.6,   // вес луны
            double At = 0.0,
            double Am = 0.3,   // вес планет
            int Ls = 0,   // лаг солнца
            int Ll = 2,   // лаг луны
            int W = 5,   // окно сглаживания, по умолчанию 5
            ModelEngine.Smoothing Smooth = ModelEngine.Smoothing.EMA,
            double Ksat = 1.00,   // 1.00 насыщение «хвостов», по умолчанию 1
            double Aamp = 3.00,   // 3.00 final amplitude after saturation
            bool UsePlanetDistance = false,
            bool UseZodiacMod = false,
            bool UseDayLengthSeason = false,
            double LatitudeDeg = 55.75);

        /// <summary>
        /// Compute a full explainability breakdown for a given day.
        /// This method is heavy (scans month + padding) and must NOT be used in UI-driven auto-compute paths.
        /// </summary>
        public static DayBreakdown? ExplainDay(int year, int month, int day, ModelParams? pOpt = null)
        {
            var p = pOpt ?? new ModelParams();

            int dim = System.DateTime.DaysInMonth(year, month);
            // A day outside 1..DaysInMonth yields null before any ephemeris work.
            if (day < 1 || day > dim) return null;

            // same calcStart / padding / lagged arrays as ModelParams overload, then pick the target index
            int maxLag = System.Math.Max(p.Ls, System.Math.Max(p.Ll, 1));
            int wHalf = System.Math.Max(0, p.W / 2);
            bool causal = p.Smooth == ModelEngine.Smoothing.EMA || p.Smooth == ModelEngine.Smoothing.None;
            // This must match the padding in the ModelParams overload exactly, or targetIndex will
            // not address the same day as the monthly series.
            int padLeft = maxLag + (causal ? System.Math.Max(120, System.Math.Max(1, 3 * p.W)) : wHalf);
            int padRight = causal ? 0 : wHalf;

            var calcStart = new System.DateTime(year, month, 1, 12, 0, 0, System.DateTimeKind.Utc).AddDays(-padLeft);
            int count = padLeft + dim + padRight;

            var season = new double[count];
            var lunarPhase = new double[count];
            var planetary = new double[count];
            var sunMod = new double[count];
            var lunarMod = new double[count];
            var sunSignAt = new string[count];
            var moonSignAt = new string[count];
            var moonWeightAt = new int[count];
            var moonStatusAt = new double[count];
            var nodeProximity = new double[count];
            var absCosSep = new double[count];
            var eclipseBoost = new double[count];

            var planets = new (string Name, PlanetId Id)[]
            {
                ("Меркурий", PlanetId.Mercury), ("Венера", PlanetId.Venus), ("Марс", PlanetId.Mars), ("Юпитер", PlanetId.Jupiter),
                ("Сатурн", PlanetId.Saturn), ("Уран", PlanetId.Uranus), ("Нептун", PlanetId.Neptune), ("Плутон", PlanetId.Pluto)
            };

            bool useHeliocentric = AppSettings.BiosphereCalculationModel == AppSettings.BiosphereModel.Heliocentric;

            for (int i = 0; i < count; i++)
            {
                var tUtc = calcStart.AddDays(i);

                // A lookup failure on any padded day, including days outside the target month,
                // makes the whole breakdown null.
                if (!SwissEphemerisService.TryGetLonLatDistance(tUtc, (int)PlanetId.Sun, out var lonSun, out var latSun, out var distSun) ||
                    !SwissEphemerisService.TryGetLonLatDistance(tUtc, (int)PlanetId.Moon, out var lonMoon, out var latMoon, out var distMoon))
                    return null;

                double eps = DegToRad(ObliquityDeg);

                double sunLonForSeason = lonSun;
                if (useHeliocentric && !SwissEphemerisService.TryGetEclipticLongitudeHeliocentric(tUtc, (int)PlanetId.Earth, out sunLonForSeason))
                    return null;

                // Raw season (no multiplier)
                double seasonRaw;
                if (useHeliocentric)
                    seasonRaw = -System.Math.Sin(eps) * System.Math.Sin(DegToRad(sunLonForSeason));
                else
                    seasonRaw = System.Math.Sin(eps) * System.Math.Sin(DegToRad(lonSun));
                // The same options as the series: day length in place of the sine, and the position in the sign.
                if (p.UseDayLengthSeason)
                    seasonRaw = DayLengthAnomalyHours(System.Math.Asin(seasonRaw), p.LatitudeDeg);
                if (p.UseZodiacMod)
                    seasonRaw *= 0.8 + 0.2 * System.Math.Cos(lonSun % 30.0 * System.Math.PI / 30.0);

                string sunSign = useHeliocentric
                    ? OppositeSign(AstroSignWeights.SignNameByLongitude(sunLonForSeason))
                    : AstroSignWeights.SignNameByLongitude(lonSun);
                double sunStatus = AstroSignStatus.GetSunStatusBySignName(sunSign);

                // Apply as currently done elsewhere
                double sunMul = 1.0 + 0.2 * (sunStatus - 0.5) * 2.0;
                season[i] = seasonRaw * sunMul;
                sunMod[i] = sunMul;
                sunSignAt[i] = sunSign;

                // Lunar raw phase (no multiplier)
                var sep = DegToRad(lonSun - lonMoon); // elongation
                double lunarPhaseRaw = System.Math.Cos(sep);

                string moonSign = AstroSignWeights.SignNameByLongitude(lonMoon);
                int moonWeight = AstroSignWeights.GetMoonWeightBySignName(moonSign);
                double moonWeightNorm = moonWeight / 5.0;
                double moonStatus = AstroSignStatus.GetMoonStatusBySignName(moonSign);
                double moonStatusNorm = (moonStatus - 0.5) * 2.0;

                double lunarModVal = 1.0
                            + 0.2 * moonWeightNorm
                            + 0.2 * moonStatusNorm;

                // Node proximity factor: compute nodeProximity, absCosSep and eclipseBoost explicitly
                double nodeProximityVal = System.Math.Exp(-System.Math.Pow(latMoon / 1.5, 2));
                double absCosVal = System.Math.Abs(System.Math.Cos(sep));
                double boostVal = 1.0 + 0.3 * nodeProximityVal * absCosVal;
                if (System.Math.Abs(latMoon) < 0.3)
                    boostVal = 1.0 + 0.5 * absCosVal;

                lunarModVal *= boostVal;
                lunarPhase[i] = lunarPhaseRaw * lunarModVal;
                if (p.UsePlanetDistance)
                    lunarPhase[i] *= 0.00257 / System.Math.Max(1e-6, distMoon);

                lunarMod[i] = lunarModVal;
                moonSignAt[i] = moonSign;
                moonWeightAt[i] = moonWeight;
                moonStatusAt[i] = moonStatus;
                nodeProximity[i] = nodeProximityVal;
                absCosSep[i] = absCosVal;
                eclipseBoost[i] = boostVal;

                // Planetary aspects relative to the Sun
                double sumPlanets = 0.0;
                void Accum(string planetName, double lonForSignDeg, double baseAngleDeg)
                {
                    double aspect = System.Math.Cos(DegToRad(baseAngleDeg));
                    string planetSign = AstroSignWeights.SignNameByLongitude(lonForSignDeg);
                    double weightNorm = AstroSignWeights.GetPlanetWeightBySignName(planetName, planetSign) / 5.0;
                    double statusNorm = (AstroSignStatus.GetPlanetStatusBySignName(planetName, planetSign) - 0.5) * 2.0;
                    double planetMod = 1.0 + 0.2 * weightNorm + 0.2 * statusNorm;
                    sumPlanets += aspect * planetMod;
                }

                double refLon = useHeliocentric ? sunLonForSeason : lonSun;
                foreach (var (name, id) in planets)
                {
                    double lonPlanet;
                    bool ok = useHeliocentric
                        ? SwissEphemerisService.TryGetEclipticLongitudeHeliocentric(tUtc, (int)id, out lonPlanet)
                        : SwissEphemerisService.TryGetEclipticLongitude(tUtc, (int)id, out lonPlanet);
                    if (ok)
                        Accum(name, lonPlanet, lonPlanet - refLon);
                }
                planetary[i] = sumPlanets;
            }

            // Lag, select index of interest
            var sunLagged = ApplyLag(season, p.Ls);
            var moonLagged = ApplyLag(lunarPhase, p.Ll);
            var planetLagged = ApplyLag(planetary, 1);

            var cmb = new double[count];
            for (int i = 0; i < count; i++)
                cmb[i] = p.As * sunLagged[i] + p.Al * moonLagged[i] + p.Am * planetLagged[i];

            if (p.W > 1)
            {
                cmb = p.Smooth switch
                {
                    ModelEngine.Smoothing.MA => MovingAverage(cmb, p.W),
                    ModelEngine.Smoothing.Gaussian => GaussianSmooth(cmb, p.W),
                    ModelEngine.Smoothing.EMA => EmaSmooth(cmb, p.W),
                    _ => cmb
                };
            }

            // Saturation is applied only at the target index. Lags and smoothing before it still
            // run over the full padded buffer, as in the series method.
            int targetIndex = padLeft + (day - 1);
            double combinedAtTarget = cmb[targetIndex];
            double afterTanh = System.Math.Tanh(p.Ksat * combinedAtTarget);
            double finalAtTarget = p.Aamp * afterTanh;

            // Build DayBreakdown
            var dt = new System.DateTime(year, month, day);
            // Dividing by the stored multiplier recovers the season value before the sign status
            // was applied. The floor of 1e-9 avoids a division by zero.
            double seasonRawVal = season[targetIndex] / System.Math.Max(1e-9, sunMod[targetIndex]);
            string sunSignVal = sunSignAt[targetIndex];
            double seasonModVal = sunMod[targetIndex];
            // Status recovered from the applied multiplier
            double sunStatusVal = (seasonModVal - 1.0) / 0.4 + 0.5;
            // Dividing out the lunar multiplier recovers cos of the Sun–Moon separation (scaled by
            // the distance factor when UsePlanetDistance is on).
            double lunarRawVal = lunarPhase[targetIndex] / System.Math.Max(1e-9, lunarMod[targetIndex]);

            string moonSignVal = moonSignAt[targetIndex];
            int moonWeightVal = moonWeightAt[targetIndex];
            double moonStatusVal = moonStatusAt[targetIndex];
            double nodeProxVal = nodeProximity[targetIndex];
            double syzygyVal = absCosSep[targetIndex];
            double eclipseBoostVal = eclipseBoost[targetIndex];
            double lunarModAtTarget = lunarMod[targetIndex];

            double seasonLaggedVal = sunLagged[targetIndex];
            double lunarLaggedVal = moonLagged[targetIndex];

            return new DayBreakdown(
                date: dt,
                seasonRaw: seasonRawVal,
                sunSign: sunSignVal,
                sunStatus: sunStatusVal,
                seasonMod: seasonModVal,
                lunarRaw: lunarRawVal,
                moonSign: moonSignVal,
                moonWeight: moonWeightVal,
                moonStatus: moonStatusVal,
                nodeProx: nodeProxVal,
                syzygy: syzygyVal,
                eclipseBoost: eclipseBoostVal,
                lunarMod: lunarModAtTarget,
                seasonLagged: seasonLaggedVal,
                lunarLagged: lunarLaggedVal,
                combined: combinedAtTarget,
                afterTanh: afterTanh,
                final: finalAtTarget
            );
        }

        /// <summary>
        /// Immutable snapshot of day-level components used by ModelEngine (raw, modulation, lagged, combined, final).
        /// </summary>
        public readonly struct DayBreakdown
        {
            public readonly DateTime Date;
            public readonly double SeasonRaw;
            public readonly string SunSign;
            public readonly double SunStatus;
            public readonly double SeasonMod;
            public readonly double LunarRaw;
            public readonly string MoonSign;
            public readonly int MoonWeight;
            public readonly double MoonStatus;
            public readonly double NodeProximity;
            public readonly double Syzygy;
            public readonly double EclipseBoost;
            public readonly double LunarMod;
            public readonly double SeasonLagged;
            public readonly double LunarLagged;
            public readonly double Combined;
            public readonly double AfterTanh;
            public readonly double Final;

            public DayBreakdown(
                DateTime date,
                double seasonRaw,
                string sunSign,
                double sunStatus,
                double seasonMod,
                double lunarRaw,
                string moonSign,
                int moonWeight,
                double moonStatus,
                double nodeProx,
                double syzygy,
                double eclipseBoost,
                double lunarMod,
                double seasonLagged,
                double lunarLagged,
                double combined,
                double afterTanh,
                double final)
            {
                Date = date;
                SeasonRaw = seasonRaw;
                SunSign = sunSign;
                SunStatus = sunStatus;
                SeasonMod = seasonMod;
                LunarRaw = lunarRaw;
                MoonSign = moonSign;
                MoonWeight = moonWeight;
                MoonStatus = moonStatus;
                NodeProximity = nodeProx;
                Syzygy = syzygy;
                EclipseBoost = eclipseBoost;
                LunarMod = lunarMod;
                SeasonLagged = seasonLagged;
                LunarLagged = lunarLagged;
                Combined = combined;
                AfterTanh = afterTanh;
                Final = final;
            }
        }

        private static double? ComputeSeasonComponent(DateTime utc)
        {
            if (!SwissEphemerisService.TryGetEclipticLongitude(utc, (int)PlanetId.Sun, out var lonSunDeg)) return null;

            double eps = DegToRad(ObliquityDeg);
            double lonRad = DegToRad(lonSunDeg);
            // The result is the sine of the solar declination, bounded by ±sin ε ≈ ±0.398.
            return System.Math.Sin(eps) * System.Math.Sin(lonRad);
        }


        /// <summary>
        /// Computes the lunar component (−1…+1) as the cosine of the Sun–Moon elongation angle.
        /// Returns null when the elongation cannot be obtained.
        /// </summary>
        /// <param name="utc">UTC timestamp for which to compute the lunar phase.</param>
        /// <returns>A value between −1 and +1, or null when inputs are unavailable.</returns>
        private static double? ComputeLunarComponent(DateTime utc)
        {
            if (!SwissEphemerisService.TryGetSunMoonElongation(utc, out var elongDeg)) return null;
            return System.Math.Cos(DegToRad(elongDeg));
        }

        /// <summary>
        /// Converts degrees to radians.
        /// </summary>
        /// <param name="d">Angle in degrees.</param>
        /// <returns>Angle in radians.</returns>
        private static double DegToRad(double d) => d * System.Math.PI / 180.0;

        /// <summary>
        /// Only names spelled as here, compared without regard to case, are recognised by
        /// SignIndexByName.
        /// </summary>
        private static readonly string[] Zodiac = { "Овен", "Телец", "Близнецы", "Рак", "Лев", "Дева", "Весы", "Скорпион", "Стрелец", "Козерог", "Водолей", "Рыбы" };

        // Zodiac index by sign name (Russian labels)
        private static int SignIndexByName(string sign)
        {
            for (int i = 0; i < Zodiac.Length; i++)
                if (string.Equals(Zodiac[i], sign, StringComparison.OrdinalIgnoreCase))
                    return i;
            // A name that is not in Zodiac falls back to index 0, so OppositeSign then returns
            // Zodiac[6].
            return 0;
        }

        private static string OppositeSign(string sign)
        {
            int idx = SignIndexByName(sign);
            // Adding 6 modulo 12 selects the sign 180° away. This relies on Zodiac holding 12
            // names in ecliptic order.
            return Zodiac[(idx + 6) % 12];
        }

        // Day length anomaly from solar declination and observer latitude, normalised to [-1..+1] around 12 h.
        private static double DayLengthAnomalyHours(double deltaRad, double latDeg)
        {
            // The default LatitudeDeg of 55.75 feeds this through ModelParams. Poleward latitudes
            // reach the clamped branches sooner.
            double tanPhi = System.Math.Tan(DegToRad(latDeg));
            double arg = -tanPhi * System.Math.Tan(deltaRad);
            // Arguments outside [−1, 1] mean the Sun never sets (+1) or never rises (−1) on that
            // day at that latitude.
            if (arg <= -1.0) return 1.0;
            if (arg >= 1.0) return -1.0;
            double H = System.Math.Acos(arg); // radians, hour angle at sunrise/sunset
            // A declination of 0 gives arg 0 and H = π/2, so the day is 12 h long and the
            // normalised value is 0.
            double hours = 24.0 / System.Math.PI * H; // day length: 2·H·(12/π)
            double norm = (hours - 12.0) / 12.0; // centre 12h, scale ±
            if (norm > 1.0) norm = 1.0;
            if (norm < -1.0) norm = -1.0;
            return norm;
        }

        /// <summary>
        /// Applies a whole-day lag by copying values from the previous day in the extended buffer.
        /// If the destination index is negative, the nearest available value is used.
        /// This function is used for small lags (for example, 1 day) applied after computing raw components.
        /// </summary>
        /// <param name="src">Source series (double values).</param>
        /// <param name="lag">Integer number of days to lag by (0 for no lag).</param>
        /// <returns>Lagged series of the same length as <paramref name="src"/>.</returns>
        private static double[] ApplyLag(double[] src, int lag)
        {
            // With lag ≤ 0 the input array itself is returned, not a copy. Writing to the result
            // writes to src.
            if (lag <= 0) return src;
            var res = new double[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                int j = i - lag;
                // Indices before the start of the buffer repeat src[0]. Because padLeft ≥ lag,
                // days inside the target month never read this clamped value.
                res[i] = j >= 0 ? src[j] : src[0];
            }
            return res;
        }

        private static double[] MovingAverage(double[] src, int window)
        {
            int n = src.Length;
            var res = new double[n];
            // The span is 2·half + 1. W=5 averages 5 days, and W=4 also averages 5. Near the
            // buffer edges fewer samples are averaged.
            int half = System.Math.Max(1, window) / 2;
            for (int i = 0; i < n; i++)
            {
                int lo = System.Math.Max(0, i - half);
                int hi = System.Math.Min(n - 1, i + half);
                double sum = 0; int cnt = 0;
                for (int k = lo; k <= hi; k++) { sum += src[k]; cnt++; }
                res[i] = cnt > 0 ? sum / cnt : src[i];
            }
            return res;
        }

        private static double[] GaussianSmooth(double[] src, int window)
        {
            int n = src.Length;
            var res = new double[n];
            int w = System.Math.Max(1, window);
            int half = w / 2;
            // For W=5, half is 2 and sigma is 1.0. The 0.8 floor keeps small windows from
            // collapsing to a single dominant weight.
            double sigma = System.Math.Max(0.8, half / 2.0);
            // weights
            var kernel = new double[2 * half + 1];
            double sum = 0;
            int idx = 0;
            for (int k = -half; k <= half; k++) { double weight = System.Math.Exp(-(k * k) / (2.0 * sigma * sigma)); kernel[idx] = weight; sum += weight; idx++; }
            for (int i = 0; i < kernel.Length; i++) kernel[i] /= sum;
            for (int i = 0; i < n; i++)
            {
                double acc = 0; double accw = 0;
                int k = -half; int t = 0;
                while (k <= half)
                {
                    int j = i + k;
                    // Samples beyond the ends repeat the edge value, so the kernel keeps its full
                    // width at the borders.
                    if (j < 0) j = 0; else if (j >= n) j = n - 1;
                    double wt = kernel[t];
                    acc += src[j] * wt; accw += wt;
                    k++; t++;
                }
                res[i] = accw > 0 ? acc / accw : src[i];
            }
            return res;
        }

        private static double[] EmaSmooth(double[] src, int window)
        {
            int n = src.Length;
            var res = new double[n];
            if (n == 0) return res;
            int w = System.Math.Max(1, window);
            // W=5 gives alpha = 1/3. Over the at least 120 padding days the seed's weight decays
            // by (2/3)^120, which is negligible by the first day of the month.
            double alpha = 2.0 / (w + 1.0);
            // SMA-seeded EMA init to avoid cold start.
            int seedCount = System.Math.Min(n, w);
            // The state is seeded with the mean of the first min(n, w) samples rather than 0, so
            // the first outputs are not pulled toward zero.
            double seed = 0; for (int i = 0; i < seedCount; i++) seed += src[i]; seed /= System.Math.Max(1, seedCount);
            double prev = seed;
            for (int i = 0; i < n; i++) { prev = alpha * src[i] + (1.0 - alpha) * prev; res[i] = prev; }

            return res;
        }
    }
}
