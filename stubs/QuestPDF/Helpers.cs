// Stand-in for QuestPDF (see Settings.cs): page sizes and the palette colours the callers use.
namespace QuestPDF.Helpers;

public sealed class PageSize
{
    public float Width { get; }
    public float Height { get; }

    internal PageSize(float width, float height) => (Width, Height) = (width, height);
}

public static class PageSizes
{
    /// <summary>210 × 297 mm in points.</summary>
    public static PageSize A4 => new(595.28f, 841.89f);
}

/// <summary>Colours as "#RRGGBB" strings, the form FontColor and BorderColor take.</summary>
public static class Colors
{
    public static class Grey
    {
        public const string Darken1 = "#757575", Darken2 = "#616161", Lighten2 = "#E0E0E0";
    }

    public static class Blue
    {
        public const string Medium = "#2196F3";
    }
}
