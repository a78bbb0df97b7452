// Stand-in for QuestPDF (see Settings.cs): the interfaces and small types the callers name.
using QuestPDF.Fluent;

namespace QuestPDF.Infrastructure;

public enum LicenseType { Community }

/// <summary>The only unit the callers use; one unit is one PDF point (1/72 inch).</summary>
public enum Unit { Point }

/// <summary>A slot that takes exactly one element; the fluent extensions fill it.</summary>
public interface IContainer { }

public interface IDocument { }

public interface IDocumentContainer
{
    void Page(Action<PageDescriptor> handler);
}

/// <summary>Text settings; unset values fall back to the page default, then to 12 pt black.</summary>
public sealed class TextStyle
{
    internal float? Size;
    internal string? Color;
    internal bool? Bold, Italic;

    internal TextStyle() { }

    public TextStyle FontSize(float value)
    {
        var copy = (TextStyle)MemberwiseClone();
        copy.Size = value;
        return copy;
    }
}
