/*
 * Fetches space-weather readings over HTTP and reduces them to one SolarData snapshot, then turns
 * its Kp value into health-style advice. GetCurrentSolarWeatherAsync is the entry point. It serves
 * a static in-memory cache while that cache is fresh; otherwise it runs the Kp, solar-wind, flare
 * and forecast loaders in that order on one shared SolarData, and each loader writes its own
 * fields. The Kp and forecast loaders try sources in an order set by AppSettings.SolarIndexSource,
 * falling back from one feed to the other and finally to fixed or estimated values.
 * AnalyzeBiologicalImpact is separate: it reads KpIndex from a snapshot and maps it through fixed
 * thresholds to scores, a risk category, multipliers, recommendations and symptoms. Times from the
 * XRAS feeds are read as Moscow local time and converted to UTC.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Text.Json;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BioRhythmApp.Models;
using BioRhythmApp.Helpers;

namespace BioRhythmApp.Services
{
    /// <summary>
    /// All members are static, so the HTTP client, the cache and the time zone are shared by every
    /// caller in the process.
    /// </summary>
    public class SolarWeatherService
    {
        /// <summary>
        /// One client is reused for every request; its timeout and User-Agent are set once in the
        /// static constructor, which runs before any request.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Last successful snapshot; null means nothing is cached, which forces a fetch.
        /// </summary>
        private static SolarData _cachedData = null;
        /// <summary>
        /// UTC time of the last successful fetch; MinValue makes any cache age exceed the update
        /// period.
        /// </summary>
        private static DateTime _lastUpdate = DateTime.MinValue;
        /// <summary>
        /// Base address for the NOAA feeds, taken from an environment variable when it is set. The
        /// trailing slash is trimmed because each request appends a path that starts with one.
        /// </summary>
        internal static readonly string NoaaBase = Environment.GetEnvironmentVariable("BIORHYTHM_NOAA_URL")?.TrimEnd('/') ?? "https://services.swpc.noaa.gov";
        /// <summary>
        /// Base address for the XRAS text and HTML feeds, overridable and trimmed the same way as
        /// NoaaBase.
        /// </summary>
        internal static readonly string XrasBase = Environment.GetEnvironmentVariable("BIORHYTHM_XRAS_URL")?.TrimEnd('/') ?? "https://xras.ru";
        
        // Московский часовой пояс (UTC+3)
        private static readonly TimeZoneInfo MoscowTz;
        
        static SolarWeatherService()
        {
            // Настройка HttpClient
            _httpClient.Timeout = TimeSpan.FromSeconds(30);
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "BioRhythm/1.0");

            // Tries the IANA id first, then the Windows id, so the lookup works with either
            // platform's zone database. If both lookups fail the field stays null, and the
            // conversions below use a fixed three-hour offset.
            MoscowTz = TryGetTimeZone("Europe/Moscow") ?? TryGetTimeZone("Russian Standard Time");
        }

        /// <summary>
        /// Returns null instead of throwing when the id is unknown or zone data is unavailable,
        /// which lets the constructor chain two lookups with ??.
        /// </summary>
        private static TimeZoneInfo? TryGetTimeZone(string id)
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a UTC instant to Moscow wall-clock time. The Kind is forced to Utc because
        /// ConvertTimeFromUtc rejects a Local value. Example: 21:30 UTC gives 00:30 on the next
        /// day, so the Moscow date moves forward.
        /// </summary>
        private static DateTime UtcToMoscow(DateTime utc)
        {
            if (MoscowTz == null)
                return utc.AddHours(3);
            return TimeZoneInfo.ConvertTimeFromUtc(
                DateTime.SpecifyKind(utc, DateTimeKind.Utc),
                MoscowTz);
        }

        /// <summary>
        /// Inverse of UtcToMoscow, for a wall-clock time read from a Moscow-based source. The Kind
        /// is cleared to Unspecified because ConvertTimeToUtc with an explicit zone throws when the
        /// Kind disagrees with that zone. Example: 12:00 in Moscow gives 09:00 UTC.
        /// </summary>
        private static DateTime MoscowToUtc(DateTime moscowLocal)
        {
            var unspecified = DateTime.SpecifyKind(moscowLocal, DateTimeKind.Unspecified);
            if (MoscowTz == null)
                return moscowLocal.AddHours(-3);
            return TimeZoneInfo.ConvertTimeToUtc(unspecified, MoscowTz);
        }
        
        /// <summary>
        /// Returns the cached snapshot while it is younger than the configured update period,
        /// otherwise builds a new one. The loaders run one after another because each writes into
        /// the same SolarData. The heuristic forecast reads KpIndex, so LoadKpIndexAsync must
        /// finish before LoadForecastAsync. If an exception escapes the loaders, a fixed
        /// quiet-conditions snapshot is returned and is not cached, so the next call tries the
        /// network again.
        /// </summary>
        public static async Task<SolarData> GetCurrentSolarWeatherAsync()
        {
            // Возвращаем кэш если он свежий (настройки → кэш в памяти)
            TimeSpan cacheDuration = AppSettings.ToTimeSpan(AppSettings.SolarUpdatePeriod);
            // The period is read from settings on every call, so a changed setting takes effect
            // without clearing the cache. Example: with a period of 30 minutes and a fetch 31
            // minutes ago, the age exceeds the period and a new fetch runs.
            if (_cachedData != null && DateTime.UtcNow - _lastUpdate < cacheDuration)
            {
                return _cachedData;
            }
                
            try
            {
                var solarData = new SolarData();
                
                await LoadKpIndexAsync(solarData);
                await LoadSolarWindAsync(solarData);
                await LoadSolarFlaresAsync(solarData);
                await LoadForecastAsync(solarData);
                
                // LastUpdated and _lastUpdate are both taken after the last loader finishes, so
                // the cache age counts from when the data was complete.
                solarData.LastUpdated = DateTime.UtcNow;
                _cachedData = solarData;
                _lastUpdate = DateTime.UtcNow;
                
                return solarData;
            }
            catch (Exception)
            {
                // Возвращаем статические данные вместо ошибок
                return new SolarData
                {
                    KpIndex = 2.0,
                    SolarWindSpeed = 400,
                    ProtonDensity = 5.0,
                    GeomagneticCondition = "Спокойный",
                    LastUpdated = DateTime.UtcNow
                };
            }
        }
        
        /// <summary>
        /// Fills KpIndex and GeomagneticCondition from the preferred source, then from the other
        /// one. A source counts as used only when its Try method returns true. If both fail, a calm
        /// default of 2.0 is written, so later steps always have a Kp to read.
        /// </summary>
        private static async Task LoadKpIndexAsync(SolarData data)
        {
            bool ok = false;
            if (AppSettings.SolarIndexSource == SolarIndexSource.Xras)
            {
                ok = await TryLoadKpIndexFromXrasAsync(data);
                if (!ok)
                    ok = await TryLoadKpIndexFromNoaaAsync(data);
            }
            else
            {
                ok = await TryLoadKpIndexFromNoaaAsync(data);
                if (!ok)
                    ok = await TryLoadKpIndexFromXrasAsync(data);
            }
            if (!ok)
            {
                data.KpIndex = 2.0;
                data.GeomagneticCondition = "Спокойный";
            }
        }

        /// <summary>
        /// Reads the NOAA planetary K-index table, a JSON array of arrays whose first row is
        /// skipped as the header. It prefers the highest Kp among rows dated today in UTC and falls
        /// back to the last row's Kp when none match. Example: today's rows 2.33, 4.0 and 3.67 give
        /// 4.0. Any network or JSON exception is swallowed and reported as false, so the caller can
        /// try XRAS.
        /// </summary>
        private static async Task<bool> TryLoadKpIndexFromNoaaAsync(SolarData data)
        {
            try
            {
                var kpResponse = await _httpClient.GetStringAsync($"{NoaaBase}/products/noaa-planetary-k-index.json");
                using var doc = JsonDocument.Parse(kpResponse);
                // Skip is lazy, so all is enumerated twice: once in the loop and again by
                // LastOrDefault below.
                var all = doc.RootElement.EnumerateArray().Skip(1);
                var today = DateTime.UtcNow.Date;
                double maxKpToday = 0;
                bool foundToday = false;
                foreach (var element in all)
                {
                    // Rows with fewer than two cells are ignored; cell 0 holds the time stamp and
                    // cell 1 the Kp text.
                    var arr = element.EnumerateArray().ToArray();
                    if (arr.Length >= 2)
                    {
                        string timeStr = arr[0].GetString();
                        string kpStr = arr[1].GetString();
                        if (DateTime.TryParse(timeStr, out var time) &&
                            double.TryParse(kpStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var kp) &&
                            time.Date == today)
                        {
                            foundToday = true;
                            maxKpToday = Math.Max(maxKpToday, kp);
                        }
                    }
                }
                if (foundToday)
                {
                    // Clamped to the Kp scale of 0 to 9, so an out-of-range feed value cannot push
                    // the label or the impact scores past that scale.
                    maxKpToday = Math.Clamp(maxKpToday, 0, 9);
                    data.KpIndex = maxKpToday;
                    data.GeomagneticCondition = GetGeomagneticCondition(maxKpToday);
                    return true;
                }
                // A default JsonElement has ValueKind Undefined, which is how a table holding only
                // the header is detected.
                var last = all.LastOrDefault();
                if (last.ValueKind == JsonValueKind.Undefined) return false;
                var arrLast = last.EnumerateArray().ToArray();
                if (arrLast.Length >= 2 && double.TryParse(arrLast[1].GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var kpLast))
                {
                    kpLast = Math.Clamp(kpLast, 0, 9);
                    data.KpIndex = kpLast;
                    data.GeomagneticCondition = GetGeomagneticCondition(kpLast);
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Reads the XRAS pipe-separated Kp text file and looks for the row dated today in Moscow.
        /// It scans from the end, so the latest matching row wins. Column 0 holds the date and
        /// column 4 the value used as Kp; a comma decimal separator is accepted. Comment lines and
        /// rows with fewer than five columns are skipped. Returns false on any failure or when no
        /// row for today exists.
        /// </summary>
        private static async Task<bool> TryLoadKpIndexFromXrasAsync(SolarData data)
        {
            try
            {
                var txtResponse = await _httpClient.GetStringAsync($"{XrasBase}/txt/kpm_RAL5.txt");
                var lines = txtResponse.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (lines.Length == 0) return false;
                // The rows are matched against the Moscow day, so today is taken in Moscow: at
                // 22:00 UTC it is already the next day there.
                var todayMoscow = UtcToMoscow(DateTime.UtcNow).Date;
                for (int i = lines.Length - 1; i >= 0; i--)
                {
                    var line = lines[i];
                    if (line.StartsWith("#")) continue;
                    var parts = line.Split('|');
                    if (parts.Length < 5) continue;
                    var dateStr = parts[0].Trim();
                    var kpAvgStr = parts[4].Trim();
                    if (DateTime.TryParseExact(dateStr, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date) &&
                        double.TryParse(kpAvgStr.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var kp) &&
                        date.Date == todayMoscow)
                    {
                        kp = Math.Clamp(kp, 0, 9);
                        data.KpIndex = kp;
                        data.GeomagneticCondition = GetGeomagneticCondition(kp);
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
        
        /// <summary>
        /// Takes the newest row of the one-day plasma table, with cell 1 as proton density and cell
        /// 2 as solar wind speed. Each value is written only if it parses, clamped to 200–1000 for
        /// speed and 0.1–50 for density; a cell that does not parse leaves its field unchanged. On
        /// an exception, the defaults 400 and 5.0 are written only to fields still at zero or
        /// below, so a value parsed before the failure is kept.
        /// </summary>
        private static async Task LoadSolarWindAsync(SolarData data)
        {
            try
            {
                var plasmaResponse = await _httpClient.GetStringAsync($"{NoaaBase}/products/solar-wind/plasma-1-day.json");
                using var plasmaDoc = JsonDocument.Parse(plasmaResponse);
                // Пропускаем заголовок: На первой строке название столбцов
                var lastPlasmaRecord = plasmaDoc.RootElement.EnumerateArray().Skip(1).LastOrDefault();
                
                // LastOrDefault yields an Undefined element when the table holds only the header,
                // and this check filters that case out.
                if (lastPlasmaRecord.ValueKind == JsonValueKind.Array)
                {
                    var plasmaArray = lastPlasmaRecord.EnumerateArray().ToArray();
                    if (plasmaArray.Length >= 4)
                    {
                        var densityStr = plasmaArray[1].GetString(); // proton_density
                        if (double.TryParse(plasmaArray[2].GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double speed))
                            data.SolarWindSpeed = Math.Clamp(speed, 200, 1000);
                        
                        if (double.TryParse(densityStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double density))
                            data.ProtonDensity = Math.Clamp(density, 0.1, 50);
                    }
                }
            }
            catch
            {
                // Используем значения по умолчанию
                if (data.SolarWindSpeed <= 0) data.SolarWindSpeed = 400;
                if (data.ProtonDensity <= 0) data.ProtonDensity = 5.0;
            }
        }
        
        /// <summary>
        /// Walks the latest X-ray flare list and stores the first entry whose times parse and whose
        /// class has a numeric part, then stops. The class text is split after its first character:
        /// "M1.5" gives class "M" and intensity 1.5. If an entry lacks one of the four properties,
        /// GetProperty throws, and the catch sets LastFlare to null.
        /// </summary>
        private static async Task LoadSolarFlaresAsync(SolarData data)
        {
            try
            {
                var flareResponse = await _httpClient.GetStringAsync($"{NoaaBase}/json/goes/primary/xray-flares-latest.json");
                using var flareDoc = JsonDocument.Parse(flareResponse);
                var flares = flareDoc.RootElement.EnumerateArray();
                
                foreach (var flareElement in flares)
                {
                    var flareClass = flareElement.GetProperty("max_class").GetString();
                    var startTime = flareElement.GetProperty("begin_time").GetString();
                    var peakTime = flareElement.GetProperty("max_time").GetString();
                    var endTime = flareElement.GetProperty("end_time").GetString();
                    
                    if (DateTime.TryParse(startTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime start) &&
                        DateTime.TryParse(peakTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime peak) &&
                        DateTime.TryParse(endTime, out DateTime end) &&
                        !string.IsNullOrEmpty(flareClass))
                    {
                        // A one-character class such as "X" leaves an empty intensity string,
                        // which fails to parse, so that entry is passed over.
                        string mainClass = flareClass.Substring(0, 1);
                        string intensityStr = flareClass.Substring(1);
                        
                        if (double.TryParse(intensityStr, CultureInfo.InvariantCulture, out double intensity))
                        {
                            data.LastFlare = new SolarFlare
                            {
                                Class = mainClass,
                                Intensity = intensity,
                                StartTime = start,
                                PeakTime = peak
                            };
                            break; // Берем первую (самую свежую) вспышку
                        }
                    }
                }
            }
            catch (Exception)
            {
                data.LastFlare = null; // Нет вспышек
            }
        }
        
        /// <summary>
        /// Clears the forecast, then fills it from a chain of sources. With XRAS preferred, the
        /// order is the XRAS text forecast, then the XRAS page (only if the text failed), then NOAA
        /// Wing Kp, then the heuristic. Otherwise Wing Kp comes first, followed by the XRAS text,
        /// the XRAS page and the heuristic. A source that succeeds but leaves the list empty still
        /// counts as a miss. BuildHeuristicForecast clears and rewrites the list and its source
        /// label.
        /// </summary>
        private static async Task LoadForecastAsync(SolarData data)
        {
            data.Forecast.Clear();
            data.ForecastSource = null;

            if (AppSettings.SolarIndexSource == SolarIndexSource.Xras)
            {
                bool loadedXrasTxt = await TryLoadXrasKpfForecastAsync(data);
                // The || short-circuits: when the text forecast loaded, the HTML page is not
                // requested, and the Count check alone decides whether to fall back further.
                if ((!loadedXrasTxt && !await TryLoadXrasForecastAsync(data)) || data.Forecast.Count == 0)
                {
                    if (!await TryLoadWingKpForecastAsync(data) || data.Forecast.Count == 0)
                        BuildHeuristicForecast(data);
                }
            }
            else
            {
                if (!await TryLoadWingKpForecastAsync(data) || data.Forecast.Count == 0)
                {
                    bool loadedXrasTxt = await TryLoadXrasKpfForecastAsync(data);
                    // The page is fetched only when the text forecast failed; even on success, an
                    // empty list still drops through to the heuristic.
                    bool loadedXrasHtml = loadedXrasTxt || await TryLoadXrasForecastAsync(data);
                    if ((!loadedXrasTxt && !loadedXrasHtml) || data.Forecast.Count == 0)
                        BuildHeuristicForecast(data);
                }
            }
        }

        /// <summary>
        /// Parses the XRAS forecast text into a per-date table, then samples it every three hours
        /// over the next 24 hours. Each line needs at least 16 pipe-separated columns. Column 0 is
        /// the date, column 3 the daily Kp, and columns 4 to 11 the eight three-hour slots at
        /// Moscow hours 0, 3, and so on up to 21. A later line for the same date replaces an
        /// earlier one.
        /// </summary>
        private static async Task<bool> TryLoadXrasKpfForecastAsync(SolarData data)
        {
            try
            {
                var text = await _httpClient.GetStringAsync($"{XrasBase}/txt/kpf_RAL5.txt");
                var byDate = new Dictionary<DateTime, (double dailyKp, Dictionary<int, double> slots)>();
                var lines = text.Split('\n', StringSplitOptions.None);
                foreach (var raw in lines)
                {
                    var line = raw.Trim();
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;
                    var parts = line.Split('|');
                    if (parts.Length < 16) continue;
                    var dateStr = parts[0].Trim();
                    if (!DateTime.TryParseExact(dateStr, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d))
                        continue;

                    // ParseKpValue returns NaN for empty or unparsable cells. A missing slot is
                    // therefore left out of the dictionary, and the daily value stands in for it
                    // below.
                    double dailyKp = ParseKpValue(parts[3]);
                    var slots = new Dictionary<int, double>();
                    int[] idx = { 4, 5, 6, 7, 8, 9, 10, 11 };
                    int[] hours = { 0, 3, 6, 9, 12, 15, 18, 21 };
                    for (int k = 0; k < idx.Length; k++)
                    {
                        var v = ParseKpValue(parts[idx[k]]);
                        if (!double.IsNaN(v)) slots[hours[k]] = v;
                    }
                    byDate[d.Date] = (dailyKp, slots);
                }
                if (byDate.Count == 0) return false;

                // UTC-часовые отметки на 24 ч вперёд
                var nowUtc = DateTime.UtcNow;
                var endUtc = nowUtc.AddHours(24);
                var list = new List<SolarForecast>();
                // Starts at the next whole multiple of three hours in UTC and keeps the current
                // minutes. Example: at 13:20 UTC, 13 % 3 is 1, so two hours are added. Sampling
                // then runs 15:20, 18:20 and onward to 12:20 the next day, which gives eight
                // points.
                for (var t = nowUtc.AddHours(nowUtc.Hour % 3 == 0 ? 0 : 3 - (nowUtc.Hour % 3));
                     t <= endUtc;
                     t = t.AddHours(3))
                {
                    // Each UTC point is looked up by its Moscow date and hour. Example: 15:20 UTC
                    // is 18:20 in Moscow, so the 18 slot (column 10) of that Moscow date is used.
                    // Points whose date is not in the file are skipped.
                    var moscowLocal = UtcToMoscow(t);
                    var moscowDate = moscowLocal.Date;
                    int moscowHour = moscowLocal.Hour;
                    if (!byDate.TryGetValue(moscowDate, out var day))
                        continue;
                    if (!day.slots.TryGetValue(moscowHour, out var k) || double.IsNaN(k))
                        k = day.dailyKp;
                    if (double.IsNaN(k)) continue;
                    k = Math.Max(0, Math.Min(9, k));
                    // Storm probability rises by 18 points per Kp unit above 4: Kp 6 gives 36 and
                    // Kp 9 gives 90.
                    list.Add(new SolarForecast
                    {
                        DateTime = t,
                        PredictedKp = Math.Round(k, 1),
                        StormProbability = (int)(k > 4 ? (k - 4) * 18 : 0),
                        Description = GetGeomagneticCondition(k)
                    });
                }
                if (list.Count > 0)
                {
                    data.Forecast.Clear();
                    // The sort and Take(24) only order and bound the list, since three-hour
                    // sampling over one day yields at most nine points.
                    data.Forecast.AddRange(list.OrderBy(p => p.DateTime).Take(24));
                    data.ForecastSource = "XRAS (ИКИ РАН и ИСЗФ СО РАН)";
                    return true;
                }
            }
            catch
            {
                // игнорируем ошибки — перейдём к следующему источнику
            }
            return false;
        }
        /// <summary>
        /// Fallback that scrapes Kp values from the XRAS HTML forecast page with regular
        /// expressions. Each time found is read as Moscow wall-clock time on today's UTC date and
        /// converted to UTC; it is moved one day ahead if it is not in the future. Returns true
        /// once any pair is found, after appending up to 16 points that fall within the next 24
        /// hours.
        /// </summary>
        private static async Task<bool> TryLoadXrasForecastAsync(SolarData data)
        {
            try
            {
                var html = await _httpClient.GetStringAsync($"{XrasBase}/forecast_activity.html");

                // Простейший парсинг времени и Kp из HTML-таблицы.
                // Предполагается формат вида <td>12:00</td> ... <td>3</td> и т.п.
                var times = new List<(DateTime time, double kp)>();
                // Matches a time such as "12:00" or "12.00" followed within 80 characters on the
                // same line by "Kp", an optional ":" or "=", and a number with at most one
                // decimal, as in "15:00 ... Kp: 4,3".
                var regex = new System.Text.RegularExpressions.Regex(
                    @"(?<time>\b\d{1,2}[:\.]\d{2})[^\n\r]{0,80}?Kp\s*[:=]?\s*(?<kp>\d+(?:[\.,]\d)?)",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                var matches = regex.Matches(html);
                foreach (System.Text.RegularExpressions.Match m in matches)
                {
                    if (!m.Success) continue;
                    var timeRaw = m.Groups["time"].Value.Replace('.', ':');
                    var kpRaw = m.Groups["kp"].Value.Replace(',', '.');
                    if (TimeSpan.TryParse(timeRaw, out var ts) &&
                        double.TryParse(kpRaw, NumberStyles.Float, CultureInfo.InvariantCulture, out var kp))
                    {
                        var local = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, ts.Hours, ts.Minutes, 0, DateTimeKind.Unspecified);
                        // Страница показывает время по Москве (UTC+3) — переводим в UTC для сравнения с DateTime.UtcNow
                        var utcTime = MoscowToUtc(local);
                        // Example: at 10:00 UTC, a page time of 12:00 Moscow is 09:00 UTC and
                        // already past, so it becomes 09:00 UTC tomorrow and stays inside the
                        // 24-hour window.
                        if (utcTime <= DateTime.UtcNow) utcTime = utcTime.AddDays(1); // если планируем следующий интервал
                        times.Add((utcTime, Math.Max(0, Math.Min(9, kp))));
                    }
                }

                // Если не нашли времени, fallback — ищем последовательности времени (12:00,15:00...) и Kp.
                if (times.Count == 0)
                {
                    var timeRegex = new System.Text.RegularExpressions.Regex(
                        @"\b(?<time>\d{1,2}[:\.]\d{2})\b");
                    var kpRegex = new System.Text.RegularExpressions.Regex(
                        @"Kp\s*[:=]?\s*(?<kp>\d+(?:[\.,]\d)?)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    var timeMatches = timeRegex.Matches(html).Cast<System.Text.RegularExpressions.Match>().ToList();
                    var kpMatches = kpRegex.Matches(html).Cast<System.Text.RegularExpressions.Match>().ToList();
                    // Pairs the i-th time on the page with the i-th Kp value by position; leftover
                    // matches of either kind are dropped.
                    var count = Math.Min(timeMatches.Count, kpMatches.Count);
                    for (int i = 0; i < count; i++)
                    {
                        var timeRaw = timeMatches[i].Groups["time"].Value.Replace('.', ':');
                        var kpRaw = kpMatches[i].Groups["kp"].Value.Replace(',', '.');
                        if (TimeSpan.TryParse(timeRaw, out var ts) &&
                            double.TryParse(kpRaw, NumberStyles.Float, CultureInfo.InvariantCulture, out var kp))
                        {
                            // Страница показывает время по Москве (UTC+3) — переводим в UTC для сравнения с DateTime.UtcNow
                            var local = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, ts.Hours, ts.Minutes, 0, DateTimeKind.Unspecified);
                            var utcTime = MoscowToUtc(local);
                            if (utcTime <= DateTime.UtcNow) utcTime = utcTime.AddDays(1);
                            times.Add((utcTime, Math.Max(0, Math.Min(9, kp))));
                        }
                    }
                }

                // Every stored time is already in the future, so only the 24-hour upper bound
                // filters here. Sorting before Take(16) keeps the earliest sixteen points.
                if (times.Count > 0)
                {
                    // Убираем прошлое и оставляем всё, что мы смогли найти, с разумным размером.
                    foreach (var (t, kp) in times
                        .OrderBy(p => p.time)
                        .Where(p => p.time <= DateTime.UtcNow.AddHours(24))
                        .ToList()
                        .Take(16))
                    {
                        // Storm probability here uses 20 points per Kp unit above 4, so Kp 6 gives
                        // 40, against 36 from the XRAS text forecast.
                        data.Forecast.Add(new SolarForecast
                        {
                            DateTime = t,
                            PredictedKp = Math.Round(kp, 1),
                            StormProbability = (int)(kp > 4 ? (kp - 4) * 20 : 0),
                            Description = GetGeomagneticCondition(kp)
                        });
                    }
                    data.ForecastSource = "XRAS (ИКИ РАН и ИСЗФ СО РАН)";
                    return true;
                }
            }
            catch
            {
                // игнорируем ошибки — перейдём к следующему источнику
            }
            return false;
        }

        /// <summary>
        /// Reads NOAA Wing Kp JSON from up to two endpoints in order and uses the first that yields
        /// any point strictly after now and no later than 24 hours ahead. Field names differ
        /// between feeds, so the time and Kp are taken from the first key present in each candidate
        /// list. The items are sorted, capped at 16 and appended to the existing forecast list.
        /// </summary>
        private static async Task<bool> TryLoadWingKpForecastAsync(SolarData data)
        {
            try
            {
                // SWPC Wing Kp forecast (JSON). Пример endpoint может меняться, поэтому пробуем несколько.
                var endpoints = new[]
                {
                    $"{NoaaBase}/json/wingkp/wingkp_latest.json",
                    $"{NoaaBase}/json/wingkp/wingkp_1m.json"
                };
                var nowUtc = DateTime.UtcNow;

                foreach (var endpoint in endpoints)
                {
                    string json;
                    // A failed endpoint moves on to the next one.
                    try { json = await _httpClient.GetStringAsync(endpoint); } catch { continue; }
                    using var doc = JsonDocument.Parse(json);
                    var root = doc.RootElement;
                    if (root.ValueKind != JsonValueKind.Array)
                        continue;

                    var items = new List<SolarForecast>();
                    foreach (var item in root.EnumerateArray())
                    {
                        if (item.ValueKind != JsonValueKind.Object)
                            continue;
                        // Items lacking a usable time or Kp under every listed key are skipped
                        // rather than failing the whole feed.
                        var t = TryGetDateTime(item, "time_tag", "time_tag_f", "time_tag_predicted", "timestamp", "time", "issue_time");
                        var k = TryGetDouble(item, "kp", "kp_pred", "predicted_kp", "kp_est", "kp_forecast", "kp1", "kp_1");
                        if (!t.HasValue || !k.HasValue) continue;
                        // Только будущий интервал (24 ч вперёд), без прошлого
                        if (t.Value <= nowUtc || t.Value > nowUtc.AddHours(24)) continue;
                        var kp = Math.Max(0, Math.Min(9, k.Value));
                        items.Add(new SolarForecast
                        {
                            DateTime = t.Value,
                            PredictedKp = Math.Round(kp, 1),
                            StormProbability = (int)(kp > 4 ? (kp - 4) * 20 : 0),
                            Description = GetGeomagneticCondition(kp)
                        });
                    }

                    items = items.OrderBy(p => p.DateTime).Take(16).ToList();
                    if (items.Count > 0)
                    {
                        data.Forecast.AddRange(items);
                        data.ForecastSource = "NOAA SWPC Wing Kp";
                        return true;
                    }
                }
            }
            catch
            {
                // игнорируем и откатимся на эвристику
            }
            return false;
        }

        /// <summary>
        /// Builds eight points at 3, 6, and so on up to 24 hours ahead from the current KpIndex,
        /// rising linearly from Kp − 0.1875 to Kp + 0.25. Example: with Kp 3.0, the offset at 12
        /// hours is 0.25 − 0.25 = 0, so that point is 3.0, and the 24-hour point is 3.25 before
        /// rounding. The list is cleared first, so any partial entries from earlier sources are
        /// replaced.
        /// </summary>
        private static void BuildHeuristicForecast(SolarData data)
        {
            var baseKp = data.KpIndex;
            data.Forecast.Clear();
            for (int i = 3; i <= 24; i += 3)
            {
                // плавное изменение в пределах ±0.25
                var delta = ((i / 24.0) * 0.5);
                var kpFloat = Math.Max(0, Math.Min(9, (baseKp + delta - 0.25)));
                data.Forecast.Add(new SolarForecast
                {
                    DateTime = DateTime.UtcNow.AddHours(i),
                    PredictedKp = Math.Round(kpFloat, 1),
                    StormProbability = (int)(kpFloat > 4 ? (kpFloat - 4) * 20 : 0),
                    Description = GetGeomagneticCondition(kpFloat)
                });
            }
            data.ForecastSource = "Оценка по текущему Kp";
        }

        /// <summary>
        /// Returns the date from the first listed key whose value is a string that parses as one,
        /// reading it as UTC when it carries no offset. Keys with other kinds or bad text are
        /// passed over.
        /// </summary>
        private static DateTime? TryGetDateTime(JsonElement element, params string[] keys)
        {
            foreach (var key in keys)
            {
                if (!element.TryGetProperty(key, out var v)) continue;
                if (v.ValueKind == JsonValueKind.String && DateTime.TryParse(v.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var dt))
                    return dt;
            }
            return null;
        }

        /// <summary>
        /// Accepts either a JSON number or a numeric string in invariant format for each key in
        /// turn and returns the first that works, so "3.67" and 3.67 are treated alike. Returns
        /// null if no key works.
        /// </summary>
        private static double? TryGetDouble(JsonElement element, params string[] keys)
        {
            foreach (var key in keys)
            {
                if (!element.TryGetProperty(key, out var v)) continue;
                if (v.ValueKind == JsonValueKind.Number && v.TryGetDouble(out var d))
                    return d;
                if (v.ValueKind == JsonValueKind.String && double.TryParse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var ds))
                    return ds;
            }
            return null;
        }
        
        /// <summary>
        /// Maps Kp to one of three labels: below 4, from 4 up to but not including 5, and 5 or
        /// above. Example: 4.0 gets the middle label and 5.0 the storm label.
        /// </summary>
        private static string GetGeomagneticCondition(double kp)
        {
            return kp < 4 ? "Спокойный" : kp < 5 ? "Возбуждённый" : "Магнитная буря";
        }
        
        /// <summary>
        /// Clears the shared cache, so the next GetCurrentSolarWeatherAsync call fetches fresh data
        /// whatever the update period.
        /// </summary>
        public static void InvalidateCache()
        {
            _cachedData = null;
            _lastUpdate = DateTime.MinValue;
        }
        
        /// <summary>
        /// Derives every score from KpIndex alone using fixed thresholds; the wind, density and
        /// flare fields of the snapshot do not enter the numbers. Example for Kp 6: overall 7.2,
        /// sleep 4.5, stress 4, cardiovascular 2.5, nervous system 5.4, 35 percent affected, and
        /// Moderate risk. Personal sensitivity is set only when a birth date is given.
        /// Recommendations and symptoms are appended to the impact's own lists.
        /// </summary>
        public static BiologicalImpact AnalyzeBiologicalImpact(SolarData solarData, DateTime? birthDate = null)
        {
            var impact = new BiologicalImpact
            {
                AnalysisDate = DateTime.UtcNow
            };
            
            // Анализ общего геомагнитного воздействия
            double kpIndex = solarData.KpIndex;
            // Capped at 10, since Kp 9 would otherwise give 10.8.
            impact.OverallImpactLevel = Math.Min(10, kpIndex * 1.2);
            
            // Влияние на качество сна
            impact.SleepQualityImpact = kpIndex > 3 ? (kpIndex - 3) * 1.5 : 0;
            
            // Уровень стресса
            impact.StressLevel = kpIndex > 4 ? (kpIndex - 4) * 2 : 0;
            
            // Влияние на сердечно-сосудистую систему
            impact.CardiovascularImpact = kpIndex > 5 ? (kpIndex - 5) * 2.5 : 0;
            
            // Влияние на нервную систему
            impact.NervousSystemImpact = kpIndex > 3 ? (kpIndex - 3) * 1.8 : 0;
            
            // Процент подверженных влиянию населения
            impact.AffectedPopulationPercent = kpIndex <= 2 ? 5 :
                                              kpIndex <= 4 ? 15 :
                                              kpIndex <= 6 ? 35 :
                                              kpIndex <= 7 ? 60 : 85;
            
            // Категория риска
            impact.RiskCategory = kpIndex <= 2 ? RiskCategory.Minimal :
                                 kpIndex <= 4 ? RiskCategory.Low :
                                 kpIndex <= 6 ? RiskCategory.Moderate :
                                 kpIndex <= 7 ? RiskCategory.High : RiskCategory.Critical;
            
            // Персональная чувствительность (если указана дата рождения)
            if (birthDate.HasValue)
            {
                impact.PersonalSensitivity = CalculatePersonalSensitivity(birthDate.Value);
            }
            
            // Корректировки биоритмов
            var corrections = impact.BiorhythmCorrection;
            // Multipliers change only above Kp 4; otherwise they keep whatever BiologicalImpact
            // starts them at. The factor falls by 0.1 per Kp unit, and each multiplier is floored
            // at 0.5. Kp 6 gives a factor of 0.8, so physical 0.8, emotional 0.72, intellectual
            // 0.88 and intuitive 0.64. Kp 9 gives 0.5, 0.5, 0.55 and 0.5.
            if (kpIndex > 4)
            {
                double factor = 1.0 - (kpIndex - 4) * 0.1;
                corrections.PhysicalMultiplier = Math.Max(0.5, factor);
                corrections.EmotionalMultiplier = Math.Max(0.5, factor * 0.9);
                corrections.IntellectualMultiplier = Math.Max(0.5, factor * 1.1);
                corrections.IntuitiveMultiplier = Math.Max(0.5, factor * 0.8);
            }
            
            // Рекомендации для пользователя
            GenerateRecommendations(impact, solarData);
            
            // Потенциальные симптомы
            GenerateSymptoms(impact, solarData);
            
            return impact;
        }
        
        /// <summary>
        /// Starts at 1.0. It multiplies by 1.2 when the birth year's remainder in an 11-year cycle
        /// counted from 1755 is 0–2 or 9–10, and by 1.1 for a birth month of March–May or
        /// September–November. Example: April 1986 gives (1986 − 1755) % 11 = 0, so 1.0 × 1.2 × 1.1
        /// = 1.32. The result is capped at 2.0.
        /// </summary>
        private static double CalculatePersonalSensitivity(DateTime birthDate)
        {
            // Базовая чувствительность на основе различных факторов
            double sensitivity = 1.0;
            
            // Влияние года рождения (цикл 11 лет)
            int solarCycle = (birthDate.Year - 1755) % 11;
            if (solarCycle <= 2 || solarCycle >= 9)
                sensitivity *= 1.2; // Максимум или минимум цикла
            
            // Влияние сезона рождения
            int month = birthDate.Month;
            if ((month >= 3 && month <= 5) || (month >= 9 && month <= 11))
                sensitivity *= 1.1; // Весна и осень - повышенная чувствительность
            
            return Math.Min(2.0, sensitivity);
        }
        
        /// <summary>
        /// Appends three or four fixed messages chosen by Kp band: below 4, 4 to below 5, 5 to
        /// below 7, and 7 or above. The bands use strict less-than, so Kp 5.0 already falls in the
        /// third band.
        /// </summary>
        private static void GenerateRecommendations(BiologicalImpact impact, SolarData solarData)
        {
            var recommendations = impact.Recommendations;
            
            double kpIndex = solarData.KpIndex;
            
            if (kpIndex < 4)
            {
                // Спокойные и слабо возмущённые условия
                recommendations.Add("Геомагнитная обстановка спокойная");
                recommendations.Add("Воздействие магнитосферы минимальное");
                recommendations.Add("Хорошее время для планирования и активности");
            }
            else if (kpIndex < 5)
            {
                // Повышенная геомагнитная активность
                recommendations.Add("Повышенное геомагнитное воздействие");
                recommendations.Add("Учитывайте свои основные биоритмы");
                recommendations.Add("При недомогании делайте больше коротких пауз");
            }
            else if (kpIndex < 7)
            {
                recommendations.Add("Умеренное геомагнитное воздействие");
                recommendations.Add("Биоритмы могут работать не так точно");
                recommendations.Add("Избегайте важных решений в плохом самочувствии");
                recommendations.Add("Больше внимания своему состоянию");
            }
            else
            {
                recommendations.Add("Сильное геомагнитное воздействие");
                recommendations.Add("Ориентируйтесь больше на самочувствие, чем на биоритмы");
                recommendations.Add("При плохом самочувствии снизьте активность");
                recommendations.Add("Людям с хроническими болезнями - больше внимания здоровью");
            }
        }
        
        /// <summary>
        /// Adds symptom groups cumulatively: each threshold passed (above 3, 4, 5 and 6) appends
        /// its items on top of the lower groups. Example: Kp 5.5 passes three thresholds and yields
        /// eight entries, while exactly 4.0 yields only the first two.
        /// </summary>
        private static void GenerateSymptoms(BiologicalImpact impact, SolarData solarData)
        {
            var symptoms = impact.PotentialSymptoms;
            
            double kpIndex = solarData.KpIndex;
            
            if (kpIndex > 3)
            {
                symptoms.Add("Нарушения сна, бессонница");
                symptoms.Add("Повышенная утомляемость");
            }
            
            if (kpIndex > 4)
            {
                symptoms.Add("Головные боли");
                symptoms.Add("Раздражительность");
                symptoms.Add("Снижение концентрации внимания");
            }
            
            if (kpIndex > 5)
            {
                symptoms.Add("Учащённое сердцебиение");
                symptoms.Add("Перепады настроения");
                symptoms.Add("Обострение хронических заболеваний");
            }
            
            if (kpIndex > 6)
            {
                symptoms.Add("Повышение артериального давления");
                symptoms.Add("Тревожность");
                symptoms.Add("Депрессивные состояния");
            }
        }

        /// <summary>
        /// Turns a feed cell into a number and accepts a comma decimal separator, so " 3,33 " gives
        /// 3.33. Empty or unparsable text returns NaN instead of throwing, and callers check for it
        /// with double.IsNaN.
        /// </summary>
        internal static double ParseKpValue(string s)
        {
            s = s.Trim();
            if (string.IsNullOrEmpty(s))
                return double.NaN;
            s = s.Replace(',', '.');
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return double.NaN;
            return value;
        }
    }
}
