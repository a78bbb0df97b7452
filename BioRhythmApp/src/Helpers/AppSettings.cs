/*
 * Process-wide settings live in static properties, with defaults set in their initializers. Load
 * reads a JSON file from the user's local application data folder into a private DTO and copies
 * its fields over the properties. Save does the reverse. Both swallow every exception, so a
 * missing, unreadable or malformed file leaves the current values in place, and a failed write is
 * silent.
 */
using System;
using System.IO;
using System.Text.Json;

namespace BioRhythmApp.Helpers
{
    public static class AppSettings
    {
        // биосфера — расчётная модель (гелио/гео)
        public enum BiosphereModel { Heliocentric, Geocentric }
        public static BiosphereModel BiosphereCalculationModel { get; set; } = BiosphereModel.Heliocentric;
        
        /// <summary>
        /// Both the chosen accent and CustomAccentHex are persisted, so a CustomHex choice keeps
        /// its colour string across runs.
        /// </summary>
        public enum ButtonAccent { Purple, Blue, Green, Orange, CustomHex }
        public static bool UseTripleAverageInDayInfo { get; set; }
        public static string? DefaultExportFolder { get; set; }
        public static SolarIndexSource SolarIndexSource { get; set; } = SolarIndexSource.Noaa;
        public static SolarUpdatePeriod SolarUpdatePeriod { get; set; } = SolarUpdatePeriod.OneHour;

        // accent button
        public static ButtonAccent ButtonAccentColor { get; set; } = ButtonAccent.Purple;
        public static string? CustomAccentHex { get; set; }

        /// <summary>
        /// Recomputed on every access from Environment.SpecialFolder.LocalApplicationData, so each
        /// OS user gets a separate file.
        /// </summary>
        private static string SettingsFilePath
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "biorhythm-settings.json");

        /// <summary>
        /// Call this before reading the properties. Until then, or if the file is absent or
        /// deserializes to null, the initializer defaults stay in effect.
        /// </summary>
        public static void Load()
        {
            try
            {
                var path = SettingsFilePath;
                if (!File.Exists(path))
                    return;

                var json = File.ReadAllText(path);
                var dto = JsonSerializer.Deserialize<SettingsDto>(json);
                if (dto is null)
                    return;

                // Fields are copied only after deserialization has succeeded, so a parse failure
                // cannot leave half-applied settings. A property missing from the JSON takes the
                // DTO's default rather than the static initializer's: an absent
                // BiosphereCalculationModel becomes Heliocentric and an absent ButtonAccentColor
                // becomes Purple, the first enum members.
                UseTripleAverageInDayInfo = dto.UseTripleAverageInDayInfo;
                SolarIndexSource = dto.SolarIndexSource;
                SolarUpdatePeriod = dto.SolarUpdatePeriod;
                BiosphereCalculationModel = dto.BiosphereCalculationModel;
                DefaultExportFolder = dto.DefaultExportFolder;
                ButtonAccentColor = dto.ButtonAccentColor;
                CustomAccentHex = dto.CustomAccentHex;
            }
            catch
            {
                // ignore broken settings file; defaults apply
            }
        }

        /// <summary>
        /// Snapshots every property into the DTO and overwrites the whole file. Any exception from
        /// serializing, creating the folder or writing is discarded, so callers get no signal that
        /// nothing was saved.
        /// </summary>
        public static void Save()
        {
            try
            {
                var dto = new SettingsDto
                {
                    UseTripleAverageInDayInfo = UseTripleAverageInDayInfo,
                    SolarIndexSource = SolarIndexSource,
                    SolarUpdatePeriod = SolarUpdatePeriod,
                    BiosphereCalculationModel = BiosphereCalculationModel,
                    DefaultExportFolder = DefaultExportFolder,
                    // save accent
                    ButtonAccentColor = ButtonAccentColor,
                    CustomAccentHex = CustomAccentHex
                };
                var json = JsonSerializer.Serialize(dto, new JsonSerializerOptions { WriteIndented = true });
                var path = SettingsFilePath;
                var dir = Path.GetDirectoryName(path);
                // File.WriteAllText does not create directories, so the parent folder is created
                // first when it does not exist yet.
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(path, json);
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Maps the update period to a polling interval. Any value outside the five named cases,
        /// such as an arbitrary number read from the file, falls back to one hour.
        /// </summary>
        public static TimeSpan ToTimeSpan(this SolarUpdatePeriod p) => p switch
        {
            SolarUpdatePeriod.FifteenMinutes => TimeSpan.FromMinutes(15),
            SolarUpdatePeriod.ThirtyMinutes => TimeSpan.FromMinutes(30),
            SolarUpdatePeriod.OneHour => TimeSpan.FromHours(1),
            SolarUpdatePeriod.ThreeHours => TimeSpan.FromHours(3),
            SolarUpdatePeriod.OneDay => TimeSpan.FromDays(1),
            _ => TimeSpan.FromHours(1)
        };

        /// <summary>
        /// Without a converter, System.Text.Json writes these enums as their numeric values.
        /// Reordering or inserting members of BiosphereModel, ButtonAccent or the solar enums
        /// therefore changes what existing files mean.
        /// </summary>
        private class SettingsDto
        {
            public bool UseTripleAverageInDayInfo { get; set; }
            public SolarIndexSource SolarIndexSource { get; set; }
            public SolarUpdatePeriod SolarUpdatePeriod { get; set; }
            public BiosphereModel BiosphereCalculationModel { get; set; }
            public string? DefaultExportFolder { get; set; }

            public ButtonAccent ButtonAccentColor { get; set; }
            public string? CustomAccentHex { get; set; }
        }
    }
}
