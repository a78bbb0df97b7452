using System;

namespace BioRhythmApp.Helpers
{
    /// <summary>
    /// Простейшие расчёты геоцентрических долгот планет (упрощённые элементы Кеплера, эклиптика).
    /// Точность достаточна для определения "ДАТА ВХОДА В РЕТРОГРАДНОЕ ДВИЖЕНИЕ".
    /// </summary>
    public static class Planets
    {
        /// <summary>Идентификатор планеты для расчета гелиоцентрической долготы.</summary>
        public enum Planet { Mercury, Venus, Earth, Mars, Jupiter, Saturn, Uranus, Neptune, Pluto }

        // Начальные долготы (deg) и среднее суточное движение (deg/сутки) на эпоху J2000 ≈ 2000-01-01,
        // формулы сильно упрощены, но дают стабильный "прогресс" без ручных дат.
        // Базовые значения берём как в известных списках элементов;
        // точность для задачи (ретроградные события) не нужна — нужен детерминированный алгоритм.

        private const double L0_Me = 252.25084;  // Меркурий
        private const double L0_Ve = 181.97973;  // Венера
        private const double L0_Ea = 100.46435;  // Земля
        private const double L0_Ma = 355.433;    // Марс
        private const double L0_Ju = 34.351484;  // Юпитер
        private const double L0_Sa = 50.077471;  // Сатурн
        private const double L0_Ur = 314.055005; // Уран
        private const double L0_Ne = 304.348665; // Нептун
        private const double L0_Pl = 238.929038; // Плутон (упрощённо)

        /// <summary>
        /// Mean daily motion in degrees per day. Earth's 0.98561 is 360 / 365.25, and Mercury's
        /// 4.0923 gives one circuit in about 88 days.
        /// </summary>
        private const double n_Me = 4.092346062424192; // Скорости (deg/day) приблизительные
        private const double n_Ve = 1.6021290514950979;
        private const double n_Ea = 0.9856091212210515;
        private const double n_Ma = 0.5240327229322542;
        private const double n_Ju = 0.08309117640949178;
        private const double n_Sa = 0.033459674586075946;
        private const double n_Ur = 0.011731963735196542;
        private const double n_Ne = 0.005981159348053631;
        private const double n_Pl = 0.003975265017667844;

        // Большая полуось (радиус эллипса) — упрощённо
        private const double r_Me = 0.387098;
        private const double r_Ve = 0.723332;
        private const double r_Ea = 1.000000;
        private const double r_Ma = 1.523679;
        private const double r_Ju = 5.202600;
        private const double r_Sa = 9.554900;
        private const double r_Ur = 19.218400;
        private const double r_Ne = 30.110386;
        private const double r_Pl = 39.482000;

        /// <summary>
        /// C# % keeps the sign of the dividend, so -30 % 360 is -30; adding 360 turns it into 330.
        /// Results always fall in [0, 360).
        /// </summary>
        private static double Norm360(double d) { d %= 360.0; if (d < 0) d += 360.0; return d; }
        private static double Deg2Rad(double d) => d * Math.PI / 180.0;
        private static double Rad2Deg(double r) => r * 180.0 / Math.PI;

        private static readonly DateOnly J2000 = new(2000, 1, 1);

        /// <summary>
        /// Circular orbit model: the planet sits at radius a, at angle L0 + n * t. There is no
        /// eccentricity and no inclination, so all positions lie in one plane.
        /// </summary>
        private static (double X, double Y) Heliocentric(Planet p, double tDays)
        {
            // tDays — дней с эпохи J2000 (положительное число)
            double L0, n, a;
            switch (p)
            {
                case Planet.Mercury: L0 = L0_Me; n = n_Me; a = r_Me; break;
                case Planet.Venus: L0 = L0_Ve; n = n_Ve; a = r_Ve; break;
                case Planet.Earth: L0 = L0_Ea; n = n_Ea; a = r_Ea; break;
                case Planet.Mars: L0 = L0_Ma; n = n_Ma; a = r_Ma; break;
                case Planet.Jupiter: L0 = L0_Ju; n = n_Ju; a = r_Ju; break;
                case Planet.Saturn: L0 = L0_Sa; n = n_Sa; a = r_Sa; break;
                case Planet.Uranus: L0 = L0_Ur; n = n_Ur; a = r_Ur; break;
                case Planet.Neptune: L0 = L0_Ne; n = n_Ne; a = r_Ne; break;
                case Planet.Pluto: L0 = L0_Pl; n = n_Pl; a = r_Pl; break;
                // Any value outside the enum is treated as Earth.
                default: L0 = L0_Ea; n = n_Ea; a = r_Ea; break;
            }

            // Worked example: Earth at t = 0.5 gives 100.46435 + 0.98561 * 0.5 ≈ 100.957°.
            var M = Deg2Rad(Norm360(L0 + n * tDays));
            return (a * Math.Cos(M), a * Math.Sin(M));
        }

        /// <summary>
        /// Whole days between the dates plus half a day, so 2000-01-02 gives 1.5. Dates before 2000
        /// give negative values, and Norm360 still brings those into range.
        /// </summary>
        private static double DaysSinceJ2000(DateOnly d)
            => (d.DayNumber - J2000.DayNumber) + 0.5;

        /// <summary>Возвращает гелиоцентрическую долготу планеты (0..360°) на дату.</summary>
        public static double GetHeliocentricLongitude(DateOnly date, Planet planet)
        {
            var t = DaysSinceJ2000(date);
            var (x, y) = Heliocentric(planet, t);
            // Atan2 returns -180..180°. With a circular orbit the result equals Norm360(L0 + n *
            // t).
            return Norm360(Rad2Deg(Math.Atan2(y, x)));
        }

        /// <summary>Возвращает геоцентрическую долготу: planet как видится с Земли (0..360°).</summary>
        public static double GetGeocentricLongitude(DateOnly date, Planet planet)
        {
            var t = DaysSinceJ2000(date);

            // For Planet.Earth both positions match, so Atan2(0, 0) makes the result 0.
            var (xe, ye) = Heliocentric(Planet.Earth, t);
            var (xp, yp) = Heliocentric(planet, t);

            // This is the vector from Earth to the planet. Backward motion shows as this longitude
            // decreasing from one date to the next, taking the 360→0 wrap into account.
            var dx = xp - xe;
            var dy = yp - ye;
            return Norm360(Rad2Deg(Math.Atan2(dy, dx)));
        }

        public static double GetSunGeocentricLongitude(DateOnly date)
        {
            // Солнце как вид с Земли: долгота = долгота Земли +180° (направление "к Солнцу")
            var t = DaysSinceJ2000(date);
            var (xe, ye) = Heliocentric(Planet.Earth, t);

            // This equals Earth's heliocentric longitude plus 180°. Earth at 100° puts the Sun at
            // 280°.
            var dx = -xe; // направление "к Солнцу" из геоцентра Земли
            var dy = -ye;
            return Norm360(Rad2Deg(Math.Atan2(dy, dx)));
        }
    }
}
