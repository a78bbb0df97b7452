// Stand-in for QuestPDF (see Settings.cs): the fluent API. Each call puts a layout node from
// QuestPDF.Drawing into a container; nothing is laid out until GeneratePdf.
using QuestPDF.Drawing;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class Document : IDocument
{
    readonly Action<IDocumentContainer> compose;

    Document(Action<IDocumentContainer> handler) => compose = handler;

    /// <summary>Keeps the handler; it runs when the PDF is generated.</summary>
    public static IDocument Create(Action<IDocumentContainer> handler) => new Document(handler);

    internal List<PageDescriptor> Compose()
    {
        var pages = new Pages();
        compose(pages);
        return pages.List;
    }

    sealed class Pages : IDocumentContainer
    {
        public readonly List<PageDescriptor> List = new();

        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            List.Add(page);
        }
    }
}

/// <summary>One page set: size, margin, default text style and the three slots.</summary>
public sealed class PageDescriptor
{
    internal float Width = PageSizes.A4.Width, Height = PageSizes.A4.Height, Margins;
    internal TextStyle Style = new();
    internal readonly ContainerNode HeaderBox = new(), ContentBox = new(), FooterBox = new();

    internal PageDescriptor() { }

    public void Size(PageSize size) => (Width, Height) = (size.Width, size.Height);
    /// <summary>
    /// The unit is ignored and both numbers are taken as points. QuestPDF converts them by the unit
    /// given, though Point, the only unit in this stub, needs no conversion.
    /// </summary>
    public void Size(float width, float height, Unit unit) => (Width, Height) = (width, height);
    public void Margin(float value, Unit unit = Unit.Point) => Margins = value;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(Style);
    public IContainer Header() => HeaderBox;
    public IContainer Content() => ContentBox;
    public IContainer Footer() => FooterBox;
}

public sealed class ColumnDescriptor
{
    internal readonly ColumnNode Node = new();

    internal ColumnDescriptor() { }

    public IContainer Item() => Node.Add(new ContainerNode());
}

public sealed class RowDescriptor
{
    internal readonly RowNode Node = new();

    internal RowDescriptor() { }

    public IContainer RelativeItem(float size = 1) => Node.Add(0, size);
    public IContainer ConstantItem(float size, Unit unit = Unit.Point) => Node.Add(size, 0);
}

public sealed class TableDescriptor
{
    internal readonly TableNode Node = new();

    internal TableDescriptor() { }

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new(Node));

    /// <summary>Cells fill the columns left to right, then start the next row.</summary>
    public IContainer Cell() => Node.AddCell();
}

public sealed class TableColumnsDefinitionDescriptor
{
    readonly TableNode table;

    internal TableColumnsDefinitionDescriptor(TableNode table) => this.table = table;

    public void ConstantColumn(float size, Unit unit = Unit.Point) => table.Columns.Add((size, 0));
    public void RelativeColumn(float size = 1) => table.Columns.Add((0, size));
}

public sealed class TextDescriptor
{
    internal readonly TextNode Node = new();

    internal TextDescriptor() { }

    public TextSpanDescriptor Span(string text) => Node.Add(text, SpanKind.Text);
    public TextSpanDescriptor CurrentPageNumber() => Node.Add("", SpanKind.PageNumber);
    public TextSpanDescriptor TotalPages() => Node.Add("", SpanKind.TotalPages);
}

/// <summary>A run of text in one style; each setter changes this span and returns it.</summary>
public sealed class TextSpanDescriptor
{
    internal readonly string Text;
    internal readonly SpanKind Kind;
    internal readonly TextStyle Style = new();

    internal TextSpanDescriptor(string text, SpanKind kind) => (Text, Kind) = (text, kind);

    public TextSpanDescriptor FontSize(float value) => Set(s => s.Size = value);
    public TextSpanDescriptor FontColor(string color) => Set(s => s.Color = color);
    public TextSpanDescriptor SemiBold() => Set(s => s.Bold = true); // DejaVu has no semibold face
    public TextSpanDescriptor Bold() => Set(s => s.Bold = true);
    public TextSpanDescriptor Italic() => Set(s => s.Italic = true);

    TextSpanDescriptor Set(Action<TextStyle> change)
    {
        change(Style);
        return this;
    }
}

public sealed class ImageDescriptor
{
    readonly ImageNode image;

    internal ImageDescriptor(ImageNode image) => this.image = image;

    /// <summary>Full available width, height by aspect ratio (the default).</summary>
    public void FitWidth() => image.FitArea = false;

    /// <summary>As large as fits inside the available width and height.</summary>
    public void FitArea() => image.FitArea = true;
}

public static class ContainerExtensions
{
    /// <summary>
    /// A second element put into the same slot silently replaces the first. QuestPDF throws a
    /// compose exception when a single-child container is given a second child.
    /// </summary>
    static T Put<T>(IContainer container, T node) where T : Node
    {
        ((ContainerNode)container).Child = node;
        return node;
    }

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var column = new ColumnDescriptor();
        handler(column);
        Put(container, column.Node);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var row = new RowDescriptor();
        handler(row);
        Put(container, row.Node);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var table = new TableDescriptor();
        handler(table);
        Put(container, table.Node);
    }

    public static IContainer Padding(this IContainer container, float value) => Put(container, new PaddingNode(value, value, value, value));
    public static IContainer PaddingTop(this IContainer container, float value) => Put(container, new PaddingNode(0, value, 0, 0));
    public static IContainer PaddingBottom(this IContainer container, float value) => Put(container, new PaddingNode(0, 0, 0, value));
    public static IContainer PaddingRight(this IContainer container, float value) => Put(container, new PaddingNode(0, 0, value, 0));
    public static IContainer PaddingVertical(this IContainer container, float value) => Put(container, new PaddingNode(0, value, 0, value));
    public static IContainer Border(this IContainer container, float value) => Put(container, new BorderNode(value));

    /// <summary>Colours the border made by the Border call just before.</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        if (container is BorderNode border) border.Color = color;
        return container;
    }

    public static IContainer AlignRight(this IContainer container) => Put(container, new AlignNode(1));
    public static IContainer AlignCenter(this IContainer container) => Put(container, new AlignNode(0.5f));

    /// <summary>Moves the content to the next page instead of splitting it.</summary>
    public static IContainer ShowEntire(this IContainer container) => Put(container, new ShowEntireNode());

    public static IContainer Hyperlink(this IContainer container, string url) => Put(container, new HyperlinkNode(url));

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);
    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static TextSpanDescriptor Text(this IContainer container, string text) => Put(container, new TextNode()).Add(text ?? "", SpanKind.Text);

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var text = new TextDescriptor();
        handler(text);
        Put(container, text.Node);
    }

    /// <summary>Reads the image file at once, so a missing or broken file throws here.</summary>
    public static ImageDescriptor Image(this IContainer container, string filePath) => new(Put(container, new ImageNode(filePath)));
}

public static class DocumentExtensions
{
    /// <summary>
    /// Only documents made by Document.Create work here, because any other IDocument fails this
    /// cast. QuestPDF lays out any IDocument through its own Compose method.
    /// </summary>
    public static void GeneratePdf(this IDocument document, string filePath) => File.WriteAllBytes(filePath, Renderer.Render((Document)document));
    public static void GeneratePdf(this IDocument document, Stream stream) => stream.Write(Renderer.Render((Document)document));
}
