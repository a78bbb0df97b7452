namespace BioRhythmApp.Models
{
    /// <summary>Категория риска для здоровья, от минимальной до критической, по возрастанию Kp.</summary>
    public enum RiskCategory { Minimal, Low, Moderate, High, Critical }
}
