using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BioRhythmApp.Services;

namespace BioRhythmApp.Helpers
{
    /// <summary>
    /// Меркурий: элонгация от Солнца (вид с Земли), её экстремумы, соединения и ретроградные
    /// периоды. Долготы берутся из Swiss Ephemeris на полдень UTC, а если библиотека недоступна —
    /// из упрощённой модели Planets (там даты сдвигаются на несколько дней, а элонгация
    /// не превышает ≈22.8°).
    /// </summary>
    public static class Mercury
    {
        /// <summary>Degrees: плюс — восточная элонгация (вечерняя видимость), минус — западная (утренняя).</summary>
        public readonly record struct ElongationPoint(DateOnly Date, double Degrees);

        /// <summary>IsMax: наибольшая восточная элонгация (максимум ряда); иначе наибольшая западная.</summary>
        public readonly record struct Extrema(DateOnly Date, bool IsMax);

        private static readonly CultureInfo Ru = new("ru-RU");

        // Checked once: without the native library every call would fail the same way.
        private static readonly bool SwissAvailable =
            SwissEphemerisService.TryGetEclipticLongitude(new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc), SwissEphemerisService.SE_SUN, out _);

        /// <summary>Геоцентрическая долгота Меркурия на полдень UTC, 0..360°.</summary>
        private static double MercuryLongitude(DateOnly d)
            => SwissAvailable && SwissEphemerisService.TryGetEclipticLongitude(d.ToDateTime(new TimeOnly(12, 0), DateTimeKind.Utc), SwissEphemerisService.SE_MERCURY, out var lon)
                ? lon
                : Planets.GetGeocentricLongitude(d, Planets.Planet.Mercury);

        /// <summary>
        /// Angular distance Mercury–Sun with the sign of the longitude difference (east +). With
        /// Swiss Ephemeris the ecliptic latitudes count too (2024-03-24: +18.7°, not the +18.5° of
        /// longitudes alone).
        /// </summary>
        private static double Elongation(DateOnly d)
        {
            var t = d.ToDateTime(new TimeOnly(12, 0), DateTimeKind.Utc);
            if (SwissAvailable
                && SwissEphemerisService.TryGetLonLatDistance(t, SwissEphemerisService.SE_MERCURY, out var lm, out var bm, out _)
                && SwissEphemerisService.TryGetLonLatDistance(t, SwissEphemerisService.SE_SUN, out var ls, out var bs, out _))
            {
                const double Rad = Math.PI / 180.0;
                double dl = Biosphere.Norm180(lm - ls);
                double cosE = Math.Sin(bm * Rad) * Math.Sin(bs * Rad) + Math.Cos(bm * Rad) * Math.Cos(bs * Rad) * Math.Cos(dl * Rad);
                return Math.CopySign(Math.Acos(Math.Clamp(cosE, -1, 1)) / Rad, dl);
            }
            return Biosphere.Norm180(Planets.GetGeocentricLongitude(d, Planets.Planet.Mercury) - Planets.GetSunGeocentricLongitude(d));
        }

        /// <summary>
        /// One point a day, centred on the anchor: the series starts days/2 days before it, so for
        /// days = 2 the anchor is [1] and for 116 it is [58].
        /// </summary>
        public static List<ElongationPoint> BuildElongationSeries(DateOnly anchor, int days)
        {
            var start = anchor.AddDays(-(days / 2));
            var series = new List<ElongationPoint>(Math.Max(0, days));
            for (int i = 0; i < days; i++)
            {
                var d = start.AddDays(i);
                series.Add(new ElongationPoint(d, Elongation(d)));
            }
            return series;
        }

        /// <summary>
        /// Local maxima (greatest eastern elongations) and minima (greatest western) inside the
        /// series; the first and last points are never extrema.
        /// </summary>
        public static List<Extrema> DetectExtrema(List<ElongationPoint> series)
        {
            var result = new List<Extrema>();
            for (int i = 1; i < series.Count - 1; i++)
            {
                double prev = series[i - 1].Degrees, cur = series[i].Degrees, next = series[i + 1].Degrees;
                // A flat top of two equal days counts once, at its first day.
                if (cur > prev && cur >= next && cur > 0) result.Add(new Extrema(series[i].Date, true));
                else if (cur < prev && cur <= next && cur < 0) result.Add(new Extrema(series[i].Date, false));
            }
            return result;
        }

        /// <summary>
        /// Retrograde spans overlapping [from, from + days), each with its true first and last day
        /// even when it begins before from or ends after the window. A day is retrograde when the
        /// longitude falls towards the next day or from the previous one, so both station days are
        /// included (2024: 01.04–25.04, 05.08–28.08, 26.11–15.12).
        /// </summary>
        public static List<(DateOnly Start, DateOnly End)> GetRetrogradeSpans(DateOnly from, int days)
        {
            // A retrograde loop lasts about 24 days, so 30 days either side completes edge spans.
            const int Pad = 30;
            var spans = new List<(DateOnly Start, DateOnly End)>();
            if (days <= 0) return spans;
            var first = from.AddDays(-Pad);
            int n = days + 2 * Pad;
            double prevLon = MercuryLongitude(first);
            DateOnly? runStart = null;
            for (int i = 0; i < n; i++)
            {
                var d = first.AddDays(i);
                double lon = MercuryLongitude(d.AddDays(1));
                bool back = Biosphere.Norm180(lon - prevLon) < 0; // step d → d+1
                prevLon = lon;
                if (back) runStart ??= d;
                else if (runStart is DateOnly s)
                {
                    AddSpan(spans, s, d, from, days); // last backward step ends on d
                    runStart = null;
                }
            }
            if (runStart is DateOnly open) AddSpan(spans, open, first.AddDays(n), from, days);
            return spans;
        }

        private static void AddSpan(List<(DateOnly, DateOnly)> spans, DateOnly start, DateOnly end, DateOnly from, int days)
        {
            if (end >= from && start < from.AddDays(days)) spans.Add((start, end));
        }

        /// <summary>Строки «Сегодня / Скоро / Недавно» в стиле Moon.BuildEvents, события по возрастанию дат.</summary>
        public static List<string> BuildEvents(DateOnly anchor, List<ElongationPoint> series, List<Extrema> extrema)
        {
            var events = new List<string>();
            if (series.Count == 0) return events;

            double now = DegreesAt(series, anchor);
            events.Add($"Сегодня: элонгация {FormatDeg(now)} — {VisibilityText(now)}.");

            var spans = GetRetrogradeSpans(anchor, 200);
            var cur = spans.FirstOrDefault(s => anchor >= s.Start && anchor <= s.End);
            if (cur != default)
                events.Add($"Движение: ретроградное, с {cur.Start.ToString("dd.MM.yyyy", Ru)} по {cur.End.ToString("dd.MM.yyyy", Ru)}.");
            else
                events.Add("Движение: прямое.");
            var next = spans.FirstOrDefault(s => s.Start > anchor);
            if (next != default)
                events.Add($"Следующая ретроградность: {next.Start.ToString("dd.MM.yyyy", Ru)} — {next.End.ToString("dd.MM.yyyy", Ru)}.");

            var dated = new List<(DateOnly Date, string Text)>();
            foreach (var ex in extrema)
            {
                string what = ex.IsMax ? "наибольшая восточная элонгация" : "наибольшая западная элонгация";
                dated.Add((ex.Date, $"{what} — {ex.Date.ToString("dd.MM.yyyy", Ru)} ({FormatDeg(DegreesAt(series, ex.Date))})"));
            }
            // Смена знака элонгации — соединение с Солнцем: «+ → −» нижнее (Меркурий между
            // Землёй и Солнцем), «− → +» верхнее (за Солнцем).
            for (int i = 1; i < series.Count; i++)
            {
                var a = series[i - 1]; var b = series[i];
                if (Math.Sign(a.Degrees) == Math.Sign(b.Degrees) || a.Degrees == 0) continue;
                var day = Math.Abs(a.Degrees) < Math.Abs(b.Degrees) ? a.Date : b.Date;
                string what = a.Degrees > 0 ? "нижнее соединение с Солнцем" : "верхнее соединение с Солнцем";
                dated.Add((day, $"{what} — {day.ToString("dd.MM.yyyy", Ru)}"));
            }
            foreach (var (date, text) in dated.OrderBy(x => x.Date))
            {
                string rel = date == anchor ? "Сегодня" : date > anchor ? "Скоро" : "Недавно";
                events.Add($"{rel}: {text}.");
            }
            return events;
        }

        /// <summary>
        /// Рекомендации на дату anchor. birthDate (если задана) добавляет строку о Меркурии при
        /// рождении; retroSpans можно передать готовыми, иначе они считаются здесь.
        /// </summary>
        public static List<string> BuildInfluence(DateOnly anchor, List<ElongationPoint> series, List<Extrema> extrema,
            DateOnly? birthDate, List<(DateOnly Start, DateOnly End)>? retroSpans)
        {
            var bullets = new List<string>();
            retroSpans ??= GetRetrogradeSpans(anchor, 200);
            double now = series.Count > 0 ? DegreesAt(series, anchor) : Elongation(anchor);

            bool retro = retroSpans.Exists(s => anchor >= s.Start && anchor <= s.End);
            var upcoming = retroSpans.Where(s => s.Start > anchor).Select(s => s.Start).DefaultIfEmpty().Min();
            var lastEnd = retroSpans.Where(s => s.End < anchor).Select(s => s.End).DefaultIfEmpty().Max();

            if (retro)
            {
                bullets.Add("Ретроградный Меркурий: перепроверяйте документы, переписку и договорённости.");
                bullets.Add("Крупные покупки техники и подписание важных договоров лучше отложить.");
                bullets.Add("Хорошее время вернуться к старым делам, доработать и пересмотреть планы.");
            }
            else if (upcoming != default && upcoming.DayNumber - anchor.DayNumber <= 7)
            {
                bullets.Add($"Скоро ретроградный Меркурий (с {upcoming.ToString("dd.MM", Ru)}): завершите важные переговоры заранее.");
            }
            else if (lastEnd != default && anchor.DayNumber - lastEnd.DayNumber <= 14)
            {
                bullets.Add("Выход из ретроградности: темп восстанавливается постепенно, не спешите с запуском нового.");
            }

            if (extrema.Exists(e => Math.Abs(e.Date.DayNumber - anchor.DayNumber) <= 3))
                bullets.Add("Меркурий у наибольшей элонгации: удачны ясные разговоры, учёба и наблюдение планеты.");

            if (Math.Abs(now) < 5)
                bullets.Add("Меркурий рядом с Солнцем: мысли и решения требуют паузы, не перегружайте график.");
            else if (now > 0)
                bullets.Add("Вечерний Меркурий: хороши обсуждения, переписка и подведение итогов дня.");
            else
                bullets.Add("Утренний Меркурий: интеллектуальные задачи и планирование лучше ставить на утро.");

            if (birthDate is DateOnly b)
            {
                double natal = Elongation(b);
                string when = Math.Abs(natal) < 5 ? "рядом с Солнцем" : natal > 0 ? "вечерним" : "утренним";
                bool natalRetro = GetRetrogradeSpans(b, 1).Count > 0;
                bullets.Add($"При рождении Меркурий был {when} ({FormatDeg(natal)})" +
                            (natalRetro ? " и ретроградным — ретроградные периоды обычно переносятся легче." : "."));
            }

            // This closing bullet is added for every date, as in Moon.BuildInfluence.
            bullets.Add("Учитывайте свои основные биоритмы, особенно интеллектуальный.");
            return bullets;
        }

        private static double DegreesAt(List<ElongationPoint> series, DateOnly d)
        {
            foreach (var p in series) if (p.Date == d) return p.Degrees;
            return Elongation(d);
        }

        private static string FormatDeg(double deg) => deg.ToString("+0.0;-0.0;0.0", Ru) + "°";

        private static string VisibilityText(double deg)
            => Math.Abs(deg) < 5 ? "Меркурий рядом с Солнцем и не виден"
             : deg > 0 ? "восточная, видимость вечером"
             : "западная, видимость утром";
    }
}
