namespace BioRhythmApp.Views
{
    public partial class BiorhythmChart
    {
        /// <summary>
        /// Тень столбцов: Black (по умолчанию) — чёрная полупрозрачная, BySign — зелёная/красная по
        /// знаку среднего значения.
        /// </summary>
        public enum ShadowStyle { Black, BySign }
    }
}
