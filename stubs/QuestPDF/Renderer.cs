// Stand-in for QuestPDF (see Settings.cs): the page loop, the layout state and the fonts.
using System.Reflection;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Drawing;

/// <summary>
/// Lays the pages out twice: the first pass counts them so TotalPages is known, the second
/// writes the PDF that is returned.
/// </summary>
internal static class Renderer
{
    static Renderer() => GlobalFontSettings.FontResolver = new DejaVuFonts();

    internal static byte[] Render(Document document)
    {
        var pageSets = document.Compose();
        int total = 0;
        try
        {
            for (int pass = 0; ; pass++)
            {
                var pdf = new PdfDocument();
                var context = Context.Current = new Context { Total = total };
                foreach (var pageSet in pageSets) RenderPages(pdf, pageSet, context);
                total = context.PageNumber;
                if (pass == 0) continue;
                CompleteGlyphClosure(pdf);
                using var output = new MemoryStream();
                pdf.Save(output, false);
                return output.ToArray();
            }
        }
        finally
        {
            Context.Current = null;
        }
    }

    static void RenderPages(PdfDocument pdf, PageDescriptor set, Context context)
    {
        context.Style = set.Style;
        float m = set.Margins, width = set.Width - 2 * m, height = set.Height - 2 * m;
        do
        {
            var page = pdf.AddPage();
            page.Width = XUnit.FromPoint(set.Width);
            page.Height = XUnit.FromPoint(set.Height);
            using var graphics = XGraphics.FromPdfPage(page);
            (context.Graphics, context.Page) = (graphics, page);
            if (++context.PageNumber > 10000) throw new InvalidOperationException("The document does not stop growing.");

            float header = Repeat(set.HeaderBox, m, m, width, height, false);
            float footer = Repeat(set.FooterBox, m, m + header, width, height - header, true);
            float top = m + header, space = height - header - footer;
            if (set.ContentBox.Measure(width, space).Kind == Fit.Wrap)
            {
                // Nothing fits on an empty page: let images shrink and ShowEntire split.
                context.Force = true;
                if (set.ContentBox.Measure(width, space).Kind == Fit.Wrap)
                    throw new InvalidOperationException($"Content does not fit on page {context.PageNumber}.");
            }
            set.ContentBox.Draw(m, top, width, space);
            context.Force = false;
        }
        while (!context.Done.Contains(set.ContentBox));
    }

    /// <summary>
    /// PdfSharpCore's font subset takes the parts of composite glyphs one level deep, but DejaVu
    /// builds Ё and ё from Е and е, themselves built from Latin E and e: one more level is added
    /// here, or Ё shows only its dots where no Е is drawn.
    /// </summary>
    static void CompleteGlyphClosure(PdfDocument pdf)
    {
        const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static object Get(object o, string name) =>
            o.GetType().GetField(name, any)?.GetValue(o) ?? o.GetType().GetProperty(name, any)!.GetValue(o)!;
        foreach (var font in ((System.Collections.IDictionary)Get(Get(pdf, "FontTable"), "_fonts")).Values)
        {
            var glyf = Get(Get(Get(Get(font!, "FontDescriptor"), "_descriptor"), "FontFace"), "glyf");
            glyf.GetType().GetMethod("CompleteGlyphClosure")!.Invoke(glyf, [Get(Get(font!, "_cmapInfo"), "GlyphIndices")]);
        }
    }

    /// <summary>Draws a header or footer in full, with its own fresh layout state.</summary>
    static float Repeat(ContainerNode slot, float x, float y, float width, float height, bool bottom)
    {
        var context = Context.Current!;
        var (state, done) = (context.State, context.Done);
        (context.State, context.Done, context.Force) = (new(), new(), true);
        var size = slot.Measure(width, height);
        slot.Draw(x, bottom ? y + height - size.Height : y, width, height);
        (context.State, context.Done, context.Force) = (state, done, false);
        return size.Height;
    }
}

/// <summary>Layout state of one rendering pass, shared by the nodes through Current.</summary>
internal sealed class Context
{
    [ThreadStatic] internal static Context? Current;

    internal XGraphics Graphics = null!;
    internal PdfPage Page = null!;
    internal int PageNumber, Total;
    internal TextStyle Style = new();

    /// <summary>Set when the content starts an empty page and would not fit otherwise.</summary>
    internal bool Force;

    /// <summary>Progress of partly drawn nodes (next item, row or line) and fully drawn nodes.</summary>
    internal Dictionary<Node, int> State = new();
    internal HashSet<Node> Done = new();

    readonly Dictionary<(float, XFontStyle), XFont> fonts = new();
    readonly Dictionary<(string, XFont), float> widths = new();

    internal (XFont Font, XBrush Brush) Resolve(TextStyle span)
    {
        float size = span.Size ?? Style.Size ?? 12;
        var style = (XFontStyle)((span.Bold ?? Style.Bold ?? false ? 1 : 0) | (span.Italic ?? Style.Italic ?? false ? 2 : 0));
        if (!fonts.TryGetValue((size, style), out var font))
            fonts[(size, style)] = font = new XFont(DejaVuFonts.Family, size, style, new XPdfFontOptions(PdfFontEncoding.Unicode));
        return (font, new XSolidBrush(ParseColor(span.Color ?? Style.Color ?? "#000000")));
    }

    internal float Width(string text, XFont font)
    {
        if (!widths.TryGetValue((text, font), out var width))
            widths[(text, font)] = width = (float)Graphics.MeasureString(text, font).Width;
        return width;
    }

    /// <summary>Reads "#RGB", "#RRGGBB" or "#AARRGGBB".</summary>
    internal static XColor ParseColor(string hex)
    {
        var digits = hex.TrimStart('#');
        if (digits.Length == 3) digits = string.Concat(digits.Select(c => new string(c, 2)));
        uint value = Convert.ToUInt32(digits, 16);
        return XColor.FromArgb(digits.Length == 6 ? value | 0xFF000000 : value);
    }
}

/// <summary>DejaVu Sans from Debian's fonts-dejavu-core, which has Cyrillic glyphs.</summary>
internal sealed class DejaVuFonts : IFontResolver
{
    internal const string Family = "DejaVu Sans";
    const string Folder = "/usr/share/fonts/truetype/dejavu/";

    public string DefaultFontName => Family;

    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
        new("DejaVuSans" + (isBold || isItalic ? "-" : "") + (isBold ? "Bold" : "") + (isItalic ? "Oblique" : ""));

    public byte[] GetFont(string faceName) => File.ReadAllBytes(Folder + faceName + ".ttf");
}
