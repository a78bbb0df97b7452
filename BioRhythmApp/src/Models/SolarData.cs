/*
 * Data holders for space-weather readings: current values, the latest flare, forecasts and
 * history. Only ActivityLevel, FullName and TimeSince are computed, each on every read from the
 * stored fields. The rest is plain state, with non-null list defaults.
 */
using System;
using System.Collections.Generic;

namespace BioRhythmApp.Models
{
    public class SolarData
    {
        public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
        public double KpIndex { get; set; }
        public double SolarWindSpeed { get; set; }
        public double ProtonDensity { get; set; }
        public SolarFlare? LastFlare { get; set; }
        public string? ForecastSource { get; set; }
        public SolarActivityLevel ActivityLevel => GetActivityLevel();
        public string GeomagneticCondition { get; set; } = "Спокойные";

        public List<SolarForecast> Forecast { get; set; } = new List<SolarForecast>();
        public List<HistoricalSolarPoint> HistoricalData { get; set; } = new List<HistoricalSolarPoint>();

        private SolarActivityLevel GetActivityLevel()
        {
            // Kp below 4 is Quiet, 4 up to but not including 5 is Moderate, and 5 and above is
            // Storm; for example, 4.7 gives Moderate. NaN matches neither comparison and lands in
            // Storm.
            return KpIndex switch
            {
                < 4 => SolarActivityLevel.Quiet,
                < 5 => SolarActivityLevel.Moderate,
                _ => SolarActivityLevel.Storm
            };
        }
    }

    public class SolarFlare
    {
        /// <summary> M/X класс/интенсивность.</summary>
        public string Class { get; set; } = "";
        public double Intensity { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Formats with one decimal: class "X" with intensity 2.34 gives "X2.3".
        /// </summary>
        public string FullName => $"{Class}{Intensity:F1}";
        public DateTime PeakTime { get; set; }
        /// <summary>
        /// Measured against UtcNow, so PeakTime must hold UTC for the span to be right. A peak in
        /// the future gives a negative span.
        /// </summary>
        public TimeSpan TimeSince => DateTime.UtcNow - PeakTime;
    }

    public class SolarForecast
    {
        public DateTime DateTime { get; set; }
        public double PredictedKp { get; set; }
        public int StormProbability { get; set; }
        public string Description { get; set; } = "";
    }

    public class HistoricalSolarPoint
    {
        public DateTime DateTime { get; set; }
        public double KpIndex { get; set; }
        public double SolarWindSpeed { get; set; }
        public bool HasFlares { get; set; }
        public string? MaxFlareClass { get; set; }
    }
}
