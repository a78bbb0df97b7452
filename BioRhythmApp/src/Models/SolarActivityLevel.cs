namespace BioRhythmApp.Models
{
    /// <summary>Уровень солнечной активности по Kp (см. SolarData.ActivityLevel).</summary>
    public enum SolarActivityLevel { Quiet, Moderate, Storm }
}
