using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace BioRhythmApp.Helpers
{
    /// <summary>
    /// Общая палитра графиков биоритмов. Цвета те же, что в календаре и окнах дня, чтобы легенды
    /// везде совпадали. Кисти неизменяемые, поэтому их можно делить между элементами.
    /// </summary>
    public static class ChartStyle
    {
        // Основные ритмы: физический, эмоциональный, интеллектуальный, интуитивный
        public static readonly IBrush PrimaryPhysBrush = Brush("#FF0000");
        public static readonly IBrush PrimaryEmoBrush = Brush("#228B22");
        public static readonly IBrush PrimaryIntelBrush = Brush("#59B8FF");
        public static readonly IBrush PrimaryIntuiBrush = Brush("#C71585");

        // Ментальные ритмы: 2-й (49), 3-й (74), 4-й (110)
        public static readonly IBrush SecondaryM2Brush = Brush("#1E90FF");
        public static readonly IBrush SecondaryM3Brush = Brush("#0000FF");
        public static readonly IBrush SecondaryM4Brush = Brush("#8A2BE2");

        // Нулевая линия
        public static readonly IBrush CenterLineBrush = Brush("#808080");
        public const double CenterLineThickness = 1.0;

        /// <summary>Толщина кривых. LunarPanel рисует на 0.5 тоньше, поэтому значение больше 0.5.</summary>
        public const double LineThickness = 2.0;

        /// <summary>Цвет точек критических дней (янтарный).</summary>
        public static readonly Color CriticalDotColor = Color.Parse("#FFC107");

        private static IBrush Brush(string hex) => new ImmutableSolidColorBrush(Color.Parse(hex));
    }
}
