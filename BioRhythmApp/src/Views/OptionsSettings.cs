/*
 * Groups seven option values into one immutable positional record.
 */
using BioRhythmApp.Helpers;

#nullable enable

namespace BioRhythmApp.Views;

/// <summary>
/// Two instances are equal when all seven properties match, with the strings compared by value.
/// </summary>
public record OptionsSettings(
    bool UseTripleAverageInDayInfo,
    SolarIndexSource SolarIndexSource,
    SolarUpdatePeriod SolarUpdatePeriod,
    AppSettings.BiosphereModel BiosphereModel,
    string DefaultExportFolder,
    AppSettings.ButtonAccent ButtonAccentColor,
    string CustomAccentHex);
