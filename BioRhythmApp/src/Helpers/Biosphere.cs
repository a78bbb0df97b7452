/*
 * Builds daily "biosphere" scores from astronomical cycles and compares them with measured data.
 * Each private driver maps one cycle for a date to roughly -1..+1: the Sun's season, lunar phase
 * and distance, a 27-day recurrence, Mercury, Venus, Mars and outer-planet elongations, and a
 * zodiac average. ComputeRawDrivers returns every driver scaled by 100 with no flips or weights.
 * ComputeSeries flips drivers by Options, sums them with Weights, subtracts a Mercury retrograde
 * penalty and clamps the result to -100..100. LoadDailyCsv and Compare read a measured daily
 * series and score a model against it by RMSE and Pearson correlation.
 */
namespace BioRhythmApp.Helpers;

public static class Biosphere
{
    /// <summary>
    /// Epoch for DaysSinceJ2000; R27Driver measures its phase from this date.
    /// </summary>
    private static readonly DateOnly J2000 = new DateOnly(2000, 1, 1);
    private const double ObliquityDeg = 23.4393; // obliquity of the ecliptic (deg)
    private const double R27PeriodDays = 27.2753; // 27-day recurrence period (days)
    /// <summary>
    /// Default phase shift for R27Driver, used by both ComputeRawDrivers and ComputeSeries.
    /// </summary>
    public const double DefaultR27PhaseDays = 24.0;
    /// <summary>
    /// Indexed by GetZodiacIndex, so entry 0 covers ecliptic longitudes 0..30°, entry 1 covers
    /// 30..60°, and so on. The values span -0.6..0.8, which fixes the divisor in
    /// ZodiacEnvironmentDriver.
    /// </summary>
    private static readonly double[] ZodiacSignEnergy = new[]
    {
        0.80, // Aries - fire (vitality, aggression, high metabolism)
       -0.20, // Taurus - earth (stability, steadiness, low activity)
        0.40, // Gemini - air (change, curiosity, moderate activity)
       -0.10, // Cancer - water (emotional, conservative, moderately low activity)
        0.70, // Leo - fire (creativity, self-expression, high vitality)
       -0.40, // Virgo - earth (efficiency, analysis, lowest activity)
        0.20, // Libra - air (harmony, sociability, moderate vitality)
       -0.60, // Scorpio - water (deep change, focus, most biologically positive)
        0.50, // Sagittarius - fire (expansion, adventure, high activity)
       -0.30, // Capricorn - earth (structure, thrift, low activity)
        0.30, // Aquarius - air (innovation, independence, moderate activity)
       -0.50  // Pisces - water (receptivity, fluidity, minimal vitality)
    };

    /// <summary>
    /// The 0.5 puts the sample at noon, so 2000-01-01 gives 0.5 and 2000-01-02 gives 1.5.
    /// </summary>
    private static double DaysSinceJ2000(DateOnly d)
        => (d.DayNumber - J2000.DayNumber) + 0.5; // noon

    /// <summary>
    /// Sine of the Sun's longitude: 0 at 0° and 180°, +1 at 90°, -1 at 270°.
    /// </summary>
    private static double SeasonDriver(DateOnly d)
    {
        // Sun geocentric ecliptic longitude (deg) via simple series (Meeus-like approx)
        var time = new DateTime(d.Year, d.Month, d.Day, 12, 0, 0, DateTimeKind.Local);
        // Local noon is converted to UTC first, so the sampled instant depends on the machine's
        // time zone.
        double lamSun = Moon.GetSunLongitudeUtcApprox(time.ToUniversalTime());
        return Math.Sin(lamSun * Math.PI / 180.0);
    }

    private static double LunarDriver(DateOnly d)
    {
        var info = Moon.GetInfo(new DateTime(d.Year, d.Month, d.Day, 12, 0, 0, DateTimeKind.Local));
        // Illumination 0.75 gives 0.5, which the waxing flag turns into +0.5; when waning it
        // becomes -0.5.
        double phase = (info.Illumination - 0.5) * 2; // [-1,1]
        return info.IsWaxing ? Math.Abs(phase) : -Math.Abs(phase);
    }

    private static double R27Driver(DateOnly d, double phaseDays = 0.0)
    {
        // Example: 2000-01-25 gives 24.5 days since J2000, minus the default 24 equals 0.5, and
        // sin(2π·0.5/27.2753) ≈ 0.115.
        double t = DaysSinceJ2000(d) - phaseDays; // shift phase to match measured peaks
        return Math.Sin(2 * Math.PI * (t / R27PeriodDays));
    }

    private static double MercuryDriver(DateOnly d)
    {
        // Use elongation-driven cycle (deg): -28..+28 mapped to [-1..+1]
        var series = Mercury.BuildElongationSeries(d, 2);
        double e = series[1].Degrees; // central point (d)
        // Example: e = +14 gives 0.5·2-1 = 0, e = +28 gives +1, and e = -28 gives +1 before the
        // sign step turns it into -1.
        double mag = Math.Clamp(Math.Abs(e) / 28.0, 0, 1) * 2 - 1; // [-1..1]
        return (e >= 0) ? mag : -mag; // keep sign so half-cycles invert
    }

    private static double VenusDriver(DateOnly d)
    {
        // The setting is read on every call, so changing it between calls changes the results of
        // Venus, Mars and the outer planets.
        var useHelio = AppSettings.BiosphereCalculationModel == AppSettings.BiosphereModel.Heliocentric;
        double sunLon = useHelio ? Planets.GetHeliocentricLongitude(d, Planets.Planet.Earth) : Planets.GetSunGeocentricLongitude(d);
        double venusLon = useHelio ? Planets.GetHeliocentricLongitude(d, Planets.Planet.Venus) : Planets.GetGeocentricLongitude(d, Planets.Planet.Venus);
        // Norm180 keeps the Sun–Venus angle in -180..180, so its sign tells which side of the Sun
        // Venus is on.
        double delta = Norm180(venusLon - sunLon);
        // Example: delta = 23.5 gives mag 0.5 and val 0; delta = 47 gives +1; delta = -47 gives
        // -1.
        double mag = Math.Clamp(Math.Abs(delta) / 47.0, 0, 1); // 0..1
        bool isWest = delta > 0; // by convention used elsewhere
        double val = mag * 2 - 1; // -1..1
        return isWest ? val : -val;
    }

    private static double MarsDriver(DateOnly d)
    {
        // Score by elongation from the Sun: -1 at conjunction (0°), +1 at opposition (180°)
        var useHelio = AppSettings.BiosphereCalculationModel == AppSettings.BiosphereModel.Heliocentric;
        double sunLon = useHelio ? Planets.GetHeliocentricLongitude(d, Planets.Planet.Earth) : Planets.GetSunGeocentricLongitude(d);
        double marsLon = useHelio ? Planets.GetHeliocentricLongitude(d, Planets.Planet.Mars) : Planets.GetGeocentricLongitude(d, Planets.Planet.Mars);
        // Example: an elongation of 90° gives -cos(90°) = 0, halfway between conjunction and
        // opposition.
        double elongation = Math.Abs(Norm180(marsLon - sunLon)); // 0..180
        return -Math.Cos(elongation * Math.PI / 180.0); // 0 -> -1, 180 -> 1
    }

    private static double OuterPlanetDriver(DateOnly d, Planets.Planet p)
    {
        // Score by elongation from the Sun: -1 at conjunction (0°), +1 at opposition (180°)
        var useHelio = AppSettings.BiosphereCalculationModel == AppSettings.BiosphereModel.Heliocentric;
        double sunLon = useHelio ? Planets.GetHeliocentricLongitude(d, Planets.Planet.Earth) : Planets.GetSunGeocentricLongitude(d);
        double lon = useHelio ? Planets.GetHeliocentricLongitude(d, p) : Planets.GetGeocentricLongitude(d, p);
        double elongation = Math.Abs(Norm180(lon - sunLon)); // 0..180
        return -Math.Cos(elongation * Math.PI / 180.0); // 0 -> -1, 180 -> 1
    }

    private static int GetZodiacIndex(double lonDeg)
    {
        // C# % keeps the sign of x, so -10 stays -10 here and becomes 350 below, index 11. A
        // longitude of 360 wraps to index 0.
        double L = lonDeg % 360;
        if (L < 0) L += 360;
        return (int)(L / 30.0); // 0..11
    }

    private static double ZodiacEnvironmentDriver(DateOnly d)
    {
        Planets.Planet[] planets = new[] {
            Planets.Planet.Mercury, Planets.Planet.Venus, Planets.Planet.Mars,
            Planets.Planet.Jupiter, Planets.Planet.Saturn,
            Planets.Planet.Uranus, Planets.Planet.Neptune, Planets.Planet.Pluto
        };
        double sum = 0;
        int count = 0;
        foreach (var p in planets)
        {
            // The geocentric longitude is used even when the Heliocentric model is selected.
            double lon = Planets.GetGeocentricLongitude(d, p);
            int idx = GetZodiacIndex(lon);
            sum += ZodiacSignEnergy[idx];
            count++;
        }
        // The list above always has eight planets, so count is 8 here.
        if (count == 0) return 0.0;
        // Normalizes the mean to about -1.0..1.0 (the inputs range over -0.6..0.8, so it is divided by 0.8)
        return (sum / count) / 0.8;
    }

    /// <summary>
    /// Example: 190 becomes -170, -190 becomes 170, and 540 becomes 180 because the upper bound is
    /// kept.
    /// </summary>
    internal static double Norm180(double x) { x %= 360; if (x > 180) x -= 360; if (x < -180) x += 360; return x; }

    private static double LunarDistanceDriver(DateOnly d)
    {
        var t = new DateTime(d.Year, d.Month, d.Day, 12, 0, 0, DateTimeKind.Local).ToUniversalTime();
        double dist = ApproxMoonDistanceKm(t); // km
        double min = 356_400; // perigee
        double max = 406_700; // apogee
        // Example: 381550 km gives (406700-381550)/50300 = 0.5, and the next line maps that to 0.
        double val = (max - dist) / (max - min); // apogee=-1 ... perigee=+1
        // Distances beyond perigee or apogee are clamped, so the result never leaves -1..1.
        return Math.Clamp(val, 0, 1) * 2 - 1; // [-1,1]
    }

    private static double ApproxMoonDistanceKm(DateTime utc)
    {
        // Meeus-level terms, from the fundamental arguments
        double Deg2Rad(double d) => d * Math.PI / 180.0;
        // Only the mean elongation D and the mean anomaly M′ are used; the five listed terms are
        // summed in km around a 385000.56 km mean.
        var (_, elong, _, mprime, _, _) = ComputeFundamentalArgs(utc);

        double dist =
              385000.56
            - 20905.355 * Math.Cos(Deg2Rad(mprime))
            - 3699.111 * Math.Cos(Deg2Rad(2 * elong - mprime))
            - 2955.968 * Math.Cos(Deg2Rad(2 * elong))
            - 569.925 * Math.Cos(Deg2Rad(2 * mprime));
        return dist; // km
    }

    internal static (double LPrime, double D, double M, double MPrime, double F, double T) ComputeFundamentalArgs(DateTime t)
    {
        // The calendar arithmetic below reads the date fields, so they must be in UTC.
        if (t.Kind != DateTimeKind.Utc) t = t.ToUniversalTime();
        int y = t.Year;
        int m = t.Month;
        // The time of day is folded into a fractional day, for example 18:00 adds 0.75.
        double day = t.Day + (t.Hour + (t.Minute + t.Second / 60.0) / 60.0) / 24.0;
        // January and February count as months 13 and 14 of the previous year, so the month term
        // stays continuous across the leap day.
        if (m <= 2)
        {
            y--;
            m += 12;
        }
        int a = y / 100;
        // Gregorian calendar correction from the century number, for example a = 20 gives b = -13.
        int b = 2 - a + a / 4;
        // Julian date minus 2451545.0 (J2000.0), divided by 36525, gives Julian centuries T from
        // that epoch.
        double T = (Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + day + b - 1524.5 - 2451545.0) / 36525.0;

        // Moon mean longitude, mean elongation and mean anomaly (deg)
        double lprime = Norm360(218.3164477 + 481267.88123421 * T - 0.0015786 * T * T + T * T * T / 538841.0 - T * T * T * T / 65194000.0);
        double elong = Norm360(297.8501921 + 445267.1114034 * T - 0.0018819 * T * T + T * T * T / 545868.0 - T * T * T * T / 113065000.0);
        double mprime = Norm360(134.9633964 + 477198.8675055 * T + 0.0087414 * T * T + T * T * T / 69699.0 - T * T * T * T / 14712000.0);
        // The M and F slots are returned as 0.0; callers read only the other values.
        return (lprime, elong, 0.0, mprime, 0.0, T);
    }

    /// <summary>
    /// Wraps any angle into 0..360, for example -30 becomes 330.
    /// </summary>
    internal static double Norm360(double x)
    {
        x %= 360;
        if (x < 0) x += 360;
        return x;
    }

    /// <summary>
    /// S, L, R27, M and D hold driver values after flips, scaled by 100 and unclamped; B holds the
    /// clamped weighted biosphere score.
    /// </summary>
    public readonly record struct DailyPoint(DateOnly Date, double S, double L, double R27, double M, double D, double B);

    public sealed record Options(
        bool FlipGlobal = false,
        bool FlipS = false,
        bool FlipL = false,
        bool FlipR27 = false,
        bool FlipM = false,
        bool FlipV = false,
        bool FlipMars = false,
        bool FlipJupiter = false,
        bool FlipSaturn = false,
        bool FlipUranus = false,
        bool FlipNeptune = false,
        bool FlipPluto = false,
        bool FlipZodiac = false
    )
    {
        /// <summary>
        /// Only R27 is inverted by default; a null opt in ComputeSeries gets this value.
        /// </summary>
        public static Options Default => new(FlipR27: true);
    }

    public sealed record Weights(
        double W_S = 0.5,
        double W_L = 0.0,
        double W_R = -0.2,
        double W_M = 0.0,
        double W_D = -0.1,
        double W_Venus = 0.0,
        double W_Mars = 0.0,
        double W_Jupiter = 0.0,
        double W_Saturn = 0.0,
        double W_Uranus = 0.0,
        double W_Neptune = 0.0,
        double W_Pluto = 0.0,
        double W_ZodiacEnv = 0.0,
        double RetroPenalty = 0.0
    )
    {
        /// <summary>
        /// Only S, R27 and D carry weight by default; every other term and the retrograde penalty
        /// are zero.
        /// </summary>
        public static Weights Default => new();
    }

    /// <summary>
    /// Computes the raw drivers (no outside influence: the plain output of the generating algorithm)
    /// </summary>
    /// <param name="start">Start date</param>
    /// <param name="days">Number of days</param>
    /// <param name="r27PhaseDays">Phase calibration (days)</param>
    /// <returns>Each driver's daily series (×100): season, moon phase, R27, Mercury, Moon distance, Venus, Mars, Jupiter, Saturn, Uranus, Neptune, Pluto, zodiac</returns>
    public static Dictionary<string, List<double>> ComputeRawDrivers(
        DateOnly start, int days, double r27PhaseDays = DefaultR27PhaseDays)
    {
        var drivers = new Dictionary<string, List<double>>
        {
            ["S"] = new List<double>(),
            ["L"] = new List<double>(),
            ["R27"] = new List<double>(),
            ["M"] = new List<double>(),
            ["D"] = new List<double>(),
            ["Venus"] = new List<double>(),
            ["Mars"] = new List<double>(),
            ["Jupiter"] = new List<double>(),
            ["Saturn"] = new List<double>(),
            ["Uranus"] = new List<double>(),
            ["Neptune"] = new List<double>(),
            ["Pluto"] = new List<double>(),
            ["ZodiacEnv"] = new List<double>()
        };

        // Each list gets exactly days entries in date order; zero or negative days leave all
        // thirteen lists empty.
        for (int i = 0; i < days; i++)
        {
            var d = start.AddDays(i);
            double S = SeasonDriver(d);
            double L = LunarDriver(d);
            double R27 = R27Driver(d, r27PhaseDays);
            double M = MercuryDriver(d);
            double D = LunarDistanceDriver(d);
            double Venus = VenusDriver(d);
            double Mars = MarsDriver(d);
            double Jupiter = OuterPlanetDriver(d, Planets.Planet.Jupiter);
            double Saturn = OuterPlanetDriver(d, Planets.Planet.Saturn);
            double Uranus = OuterPlanetDriver(d, Planets.Planet.Uranus);
            double Neptune = OuterPlanetDriver(d, Planets.Planet.Neptune);
            double Pluto = OuterPlanetDriver(d, Planets.Planet.Pluto);
            double ZodiacEnv = ZodiacEnvironmentDriver(d);

            drivers["S"].Add(S * 100);
            drivers["L"].Add(L * 100);
            drivers["R27"].Add(R27 * 100);
            drivers["M"].Add(M * 100);
            drivers["D"].Add(D * 100);
            drivers["Venus"].Add(Venus * 100);
            drivers["Mars"].Add(Mars * 100);
            drivers["Jupiter"].Add(Jupiter * 100);
            drivers["Saturn"].Add(Saturn * 100);
            drivers["Uranus"].Add(Uranus * 100);
            drivers["Neptune"].Add(Neptune * 100);
            drivers["Pluto"].Add(Pluto * 100);
            drivers["ZodiacEnv"].Add(ZodiacEnv * 100);
        }
        return drivers;
    }

    public static List<DailyPoint> ComputeSeries(DateOnly start, int days,
        Weights? w = null,
        double r27PhaseDays = DefaultR27PhaseDays,
        Options? opt = null)
    {
        // Null arguments fall back to the defaults, so a call with only start and days uses the S,
        // R27 and D weights and the R27 flip.
        w ??= Weights.Default;
        opt ??= Options.Default;

        var points = new List<DailyPoint>(days);

        // Retrograde spans are fetched once and cover at least 200 days or days+120, whichever is
        // larger, before the daily loop.
        var retroSpans = Mercury.GetRetrogradeSpans(start, Math.Max(200, days + 120));

        for (int i = 0; i < days; i++)
        {
            var d = start.AddDays(i);
            double S = SeasonDriver(d) * (opt.FlipS ? -1 : 1);
            double L = LunarDriver(d) * (opt.FlipL ? -1 : 1);
            double R27 = R27Driver(d, r27PhaseDays) * (opt.FlipR27 ? -1 : 1);
            double M = MercuryDriver(d) * (opt.FlipM ? -1 : 1);
            // The lunar distance driver has no flip option.
            double D = LunarDistanceDriver(d);
            double Venus = VenusDriver(d) * (opt.FlipV ? -1 : 1);
            double Mars = MarsDriver(d) * (opt.FlipMars ? -1 : 1);
            double Jupiter = OuterPlanetDriver(d, Planets.Planet.Jupiter) * (opt.FlipJupiter ? -1 : 1);
            double Saturn = OuterPlanetDriver(d, Planets.Planet.Saturn) * (opt.FlipSaturn ? -1 : 1);
            double Uranus = OuterPlanetDriver(d, Planets.Planet.Uranus) * (opt.FlipUranus ? -1 : 1);
            double Neptune = OuterPlanetDriver(d, Planets.Planet.Neptune) * (opt.FlipNeptune ? -1 : 1);
            double Pluto = OuterPlanetDriver(d, Planets.Planet.Pluto) * (opt.FlipPluto ? -1 : 1);

            double ZodiacEnv = ZodiacEnvironmentDriver(d) * (opt.FlipZodiac ? -1 : 1);

            // Example with the defaults: S = 1, flipped R27 = 0.5 and D = -1 give 0.5 - 0.1 + 0.1
            // = 0.5, stored as 50.
            double biosphere = w.W_S * S + w.W_L * L + w.W_R * R27 + w.W_M * M + w.W_D * D + w.W_Venus * Venus + w.W_Mars * Mars + w.W_Jupiter * Jupiter + w.W_Saturn * Saturn + w.W_Uranus * Uranus + w.W_Neptune * Neptune + w.W_Pluto * Pluto;
            biosphere += w.W_ZodiacEnv * ZodiacEnv;

            // A day on a span's Start or End date counts as inside the span.
            if (retroSpans.Exists(span => d >= span.Start && d <= span.End))
            {
                biosphere -= w.RetroPenalty;
            }
            // The global flip comes after the penalty, so a flipped series turns the penalty into
            // a bonus.
            if (opt.FlipGlobal) biosphere = -biosphere;

            // Only the combined score is clamped; the per-driver values stored beside it are not.
            double value = Math.Clamp(biosphere * 100.0, -100, 100);

            points.Add(new DailyPoint(d, S * 100, L * 100, R27 * 100, M * 100, D * 100, value));
        }

        return points;
    }

    /// <summary>
    /// Reads daily values from a CSV (x;y) file
    /// </summary>
    public static List<(int x, double y)> LoadDailyCsv(string path)
    {
        var result = new List<(int, double)>();
        foreach (var line in File.ReadLines(path))
        {
            // Blank lines and a header that begins with "x;" are skipped.
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith("x;")) continue;
            var parts = line.Split(';');
            int x;
            double y;

            // Lines that fail to parse are dropped silently and extra columns are ignored; y is
            // parsed with the invariant culture, so its decimal mark must be a dot.
            if (parts.Length >= 2 && int.TryParse(parts[0], out x) && double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y))
            {
                result.Add((x, y));
            }
        }
        return result;
    }

    public static (double rmse, double correlation) Compare(List<double> model, List<double> target)
    {
        // Only the overlapping prefix of the two lists is compared; longer tails are ignored.
        int count = Math.Min(model.Count, target.Count);
        if (count == 0) return (double.NaN, double.NaN);
        double sse = 0;
        double meanM = 0, meanT = 0;
        for (int i = 0; i < count; i++)
        {
            meanM += model[i];
            meanT += target[i];
        }
        meanM /= count;
        meanT /= count;

        // Compute RMSE and Pearson r
        double cov = 0, varM = 0, varT = 0;
        for (int i = 0; i < count; i++)
        {
            double em = model[i] - target[i];
            sse += em * em;
            double dm = model[i] - meanM;
            double dt = target[i] - meanT;
            cov += dm * dt;
            varM += dm * dm;
            varT += dt * dt;
        }
        double rmse = Math.Sqrt(sse / count);
        // A constant series has zero variance, so r is NaN rather than a division by zero; RMSE is
        // still returned.
        double r = (varM == 0 || varT == 0) ? double.NaN : cov / Math.Sqrt(varM * varT);
        return (rmse, r);
    }
}
