namespace BioRhythmApp.Services
{
    /// <summary>Состав модели биосферы в ModelEngine.BuildModelSeries: сезон, Луна или оба поровну.</summary>
    public enum ModelMode { SeasonOnly, LunarOnly, SeasonPlusLunar }
}
