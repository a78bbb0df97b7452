namespace BioRhythmApp.Helpers
{
    /// <summary>
    /// Период обновления солнечных данных (см. AppSettings.ToTimeSpan). Хранится как число и
    /// совпадает с индексами списка в OptionsWindow, поэтому порядок менять нельзя.
    /// </summary>
    public enum SolarUpdatePeriod { FifteenMinutes, ThirtyMinutes, OneHour, ThreeHours, OneDay }
}
