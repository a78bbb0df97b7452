/*
 * Thin P/Invoke wrapper over the Swiss Ephemeris native library that returns body positions for a
 * UTC moment. The static constructor registers an import resolver that loads the platform binary
 * from Assets/ephe under the application base directory. ConfigureEphePath points the library at
 * its data files in the same folder. Each Try method converts the DateTime to a Julian day, calls
 * swe_calc_ut, and reports failure through its bool result instead of throwing, with the out
 * values left at zero.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

namespace BioRhythmApp.Services
{
    public static class SwissEphemerisService
    {
        // нативная библиотека
        private const string SweLib = "libswisseph";

        // планеты (совместимо с swephexp.h)
        public const int SE_SUN = 0, SE_MOON = 1, SE_MERCURY = 2, SE_VENUS = 3, SE_MARS = 4,
                         SE_JUPITER = 5, SE_SATURN = 6, SE_URANUS = 7, SE_NEPTUNE = 8, SE_PLUTO = 9,
                         SE_EARTH = 14;

        // флаги расчёта
        private const int SEFLG_SWIEPH = 2;
        /// <summary>
        /// SEFLG_SPEED makes the library also fill the speed slots xx[3..5], and SEFLG_HELCTR
        /// switches the result from geocentric to heliocentric.
        /// </summary>
        private const int SEFLG_SPEED = 256;  
        private const int SEFLG_HELCTR = 8; // гелиоцентрические

        [DllImport(SweLib, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr swe_version([Out] char[] serr);

        // путь к эфемеридам
        [DllImport(SweLib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void swe_set_ephe_path(string path);

        // расчёт в UT
        [DllImport(SweLib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int swe_calc_ut(double tjd_ut, int ipl, int iflag, 
                                              double[] xx, char[] serr);

        /// <summary>
        /// SetDllImportResolver accepts one resolver per assembly and throws if one is already
        /// registered; the empty catch absorbs that. The resolver runs when a DllImport in this
        /// assembly is first bound.
        /// </summary>
        static SwissEphemerisService()
        {
            try
            {
                // 1) библиотека из Assets/ephe для текущей ОС
                NativeLibrary.SetDllImportResolver(typeof(SwissEphemerisService).Assembly, (name, assembly, path) =>
                {
                    var bin = AppContext.BaseDirectory;
                    // For the name the DllImports use, the file for the current OS is tried. On
                    // Linux the three candidate names are tried in order, and the first that loads
                    // wins.
                    if (name.Equals(SweLib, StringComparison.OrdinalIgnoreCase))
                    {
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                        {
                            var p = Path.Combine(bin, "Assets", "ephe", "libswisseph.dylib");
                            if (File.Exists(p) && NativeLibrary.TryLoad(p, out var h)) return h;
                        }
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        {
                            foreach (var p in new[] {
                                Path.Combine(bin, "Assets", "ephe", "libswisseph.so"),
                                Path.Combine(bin, "Assets", "ephe", "libswe.so"),
                                Path.Combine(bin, "Assets", "ephe", "libswe.so.2")
                            }) if (File.Exists(p) && NativeLibrary.TryLoad(p, out var h)) return h;
                        }
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            var dllName = Environment.Is64BitProcess ? "swedll64.dll" : "swedll32.dll";
                            var p = Path.Combine(bin, "Assets", "ephe", dllName);
                            if (File.Exists(p) && NativeLibrary.TryLoad(p, out var h)) return h;
                        }
                    }
                    
                    // 2) запрос swedll64 (Windows)
                    if (name.Equals("swedll64", StringComparison.OrdinalIgnoreCase))
                    {
                        var p = Path.Combine(bin, "Assets", "ephe", "swedll64.dll");
                        if (File.Exists(p) && NativeLibrary.TryLoad(p, out var h)) return h;
                    }
                    // IntPtr.Zero hands the lookup back to the runtime's default probing. If that
                    // also fails, the first native call throws DllNotFoundException, which each
                    // wrapper below catches.
                    return IntPtr.Zero;
                });
            }
            catch { /* resolver, скорее всего, уже зарегистрирован */ }
        }

        // явно путь к эфемеридам в bin/Assets/ephe
        public static void ConfigureEphePath()
        {
            try {
                var ephe = Path.Combine(AppContext.BaseDirectory, "Assets", "ephe");
                // Run this before the first position calculation so the native side looks for its
                // data files in the shipped folder. If the library cannot be loaded, this is a
                // silent no-op.
                swe_set_ephe_path(ephe); // libswisseph.so/.dylib или swedll64.dll — одна и та же функция swe_set_ephe_path
            } catch { /* игнорируем */ }
        }

        // версия библиотеки (строка, если библиотека есть)
        public static string? TryGetVersion()
        {
            try {
                // The buffer receives a NUL-terminated string, and trailing NULs and whitespace
                // are trimmed. The method returns null when the library cannot be called at all.
                var buf = new char[256];
                swe_version(buf);
                var s = new string(buf).TrimEnd('\0', ' ', '\n', '\r', '\t');
                return string.IsNullOrWhiteSpace(s) ? "unknown" : s;
            } catch { return null; }
        }

        // эклиптическая долгота объекта в град (Sun=0, Mon=1, Mer=2, Ven=3, Mars=4, Jup=5, Sat=6, Ura=7, Nep=8, Plu=9)
        public static bool TryGetEclipticLongitude(DateTime utc, int body, out double lonDeg)
        {
            lonDeg = 0;
            try
            {
                double jd = ToJulianDay(utc);
                var xx = new double[6];
                var err = new char[256];
                // xx receives longitude, latitude, distance and their speeds. A negative return
                // code means the calculation failed.
                int rc = swe_calc_ut(jd, body, SEFLG_SWIEPH | SEFLG_SPEED, xx, err);
                if (rc < 0) return false;
                lonDeg = Normalize360(xx[0]);
                return true;
            }
            catch { return false; } // okay, silently fallback
        }
        
        // гелиоцентрическая долгота объекта в град. по JD(UT)
        public static bool TryGetEclipticLongitudeHeliocentric(DateTime utc, int body, out double lonDeg)
        {
            lonDeg = 0;
            try
            {
                double jd = ToJulianDay(utc);
                var xx = new double[6];
                var err = new char[256];
                // Same as TryGetEclipticLongitude, except that SEFLG_HELCTR measures the longitude
                // from the Sun.
                int iflag = SEFLG_SWIEPH | SEFLG_SPEED | SEFLG_HELCTR;
                int rc = swe_calc_ut(jd, body, iflag, xx, err);
                if (rc < 0) return false; // fallback
                lonDeg = Normalize360(xx[0]);
                return true;
            }
            catch { return false; } // okay, silently fallback
        }

        // долгота+широта+расстояние объекта в град. по JD(UT)
        public static bool TryGetLonLatDistance(DateTime utc, int body, out double lonDeg, out double latDeg, out double distanceAu)
        {
            lonDeg = 0; latDeg = 0; distanceAu = 0;
            try
            {
                double jd = ToJulianDay(utc);
                var xx = new double[6];
                var err = new char[256];
                int rc = swe_calc_ut(jd, body, SEFLG_SWIEPH | SEFLG_SPEED, xx, err);
                if (rc < 0) return false;
                // Latitude is left unnormalized and may be negative. Distance is in astronomical
                // units.
                lonDeg = Normalize360(xx[0]);
                latDeg = xx[1];
                distanceAu = xx[2];
                return true;
            }
            catch { return false; }
        }

        // элонгация Луны от Солнца
        public static bool TryGetSunMoonElongation(DateTime utc, out double elongDeg)
        {
            elongDeg = 0;
            if (!TryGetEclipticLongitude(utc, SE_SUN, out var sun)) return false;
            if (!TryGetEclipticLongitude(utc, SE_MOON, out var moon)) return false;
            // Луна − Солнце, приведение к [0,180]
            elongDeg = Math.Abs(((moon - sun) % 360 + 540) % 360 - 180);
            return true;
        }

        /// <summary>
        /// C# % keeps the sign of the dividend, hence the extra +360: -30 becomes (-30 + 360) % 360
        /// = 330.
        /// </summary>
        private static double Normalize360(double a) => (a % 360 + 360) % 360;

        private static double ToJulianDay(DateTime utc)
        {
            // юлианский день по UT
            utc = DateTime.SpecifyKind(utc, DateTimeKind.Utc);
            int y = utc.Year, m = utc.Month, d = utc.Day;
            // January and February count as months 13 and 14 of the previous year, so the leap day
            // falls at the end of the counted year.
            if (m <= 2) { y -= 1; m += 12; }
            int A = y / 100; 
            // B is the Gregorian century correction. For 2000-01-01 12:00: y=1999, m=13, A=19,
            // B=-13, floor(365.25*6715)=2452653, floor(30.6001*14)=428, so
            // 2452653+428+1-13-1524.5+0.5 = 2451545.0.
            int B = 2 - A + A / 4;
            double dayFrac = (utc.Hour + (utc.Minute + utc.Second / 60.0) / 60.0) / 24.0;
            return Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + d + B - 1524.5 + dayFrac;
        }
    }
}
