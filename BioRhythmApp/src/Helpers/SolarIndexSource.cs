namespace BioRhythmApp.Helpers
{
    /// <summary>
    /// Источник индексов солнечной активности. AppSettings хранит значение как число, а индексы
    /// совпадают с пунктами списка в OptionsWindow, поэтому порядок менять нельзя.
    /// </summary>
    public enum SolarIndexSource { Noaa, Xras }
}
