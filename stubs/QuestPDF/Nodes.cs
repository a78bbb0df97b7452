// Stand-in for QuestPDF (see Settings.cs): the layout nodes behind the fluent calls.
using System.Text.RegularExpressions;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Utils;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SixLabors.ImageSharp.PixelFormats;

namespace QuestPDF.Drawing;

internal enum Fit { Wrap, Partial, Full }

internal enum SpanKind { Text, PageNumber, TotalPages }

/// <summary>What a node takes of the space offered: nothing (Wrap), a first part, or all of it.</summary>
internal readonly record struct Size(float Width, float Height, Fit Kind)
{
    internal static readonly Size Wrap = new(0, 0, Fit.Wrap), Empty = new(0, 0, Fit.Full);
}

/// <summary>
/// Measure says how much of the rest fits in a box; Draw draws that much and moves the
/// node's progress on, so the next page continues where this one stopped.
/// </summary>
internal abstract class Node
{
    protected const float Tolerance = 1e-3f;

    protected static Context Context => Context.Current!;

    protected int Progress
    {
        get => Context.State.GetValueOrDefault(this);
        set => Context.State[this] = value;
    }

    internal Size Measure(float width, float height) => Context.Done.Contains(this) ? Size.Empty : Layout(width, height);

    internal void Draw(float x, float y, float width, float height)
    {
        if (Context.Done.Contains(this)) return;
        var size = Layout(width, height);
        if (size.Kind == Fit.Wrap) return;
        Paint(x, y, width, height, size);
        if (size.Kind == Fit.Full) Context.Done.Add(this);
    }

    protected abstract Size Layout(float width, float height);
    protected abstract void Paint(float x, float y, float width, float height, Size size);

    /// <summary>Shares a width between constant parts and relative parts (by weight).</summary>
    protected static float[] Split(List<(float Constant, float Relative)> parts, float width)
    {
        float constant = parts.Sum(p => p.Constant), relative = parts.Sum(p => p.Relative);
        return parts.Select(p => p.Relative > 0 ? Math.Max(0, width - constant) * p.Relative / relative : p.Constant).ToArray();
    }
}

/// <summary>The IContainer behind every slot: it holds one child, or stays empty.</summary>
internal class ContainerNode : Node, IContainer
{
    internal Node? Child;

    protected override Size Layout(float width, float height) => Child?.Measure(width, height) ?? Size.Empty;
    protected override void Paint(float x, float y, float width, float height, Size size) => Child?.Draw(x, y, width, height);
}

internal sealed class PaddingNode(float left, float top, float right, float bottom) : ContainerNode
{
    protected override Size Layout(float width, float height)
    {
        if (height < top + bottom) return Size.Wrap;
        var size = base.Layout(width - left - right, height - top - bottom);
        return size.Kind == Fit.Wrap ? size : new(size.Width + left + right, size.Height + top + bottom, size.Kind);
    }

    protected override void Paint(float x, float y, float width, float height, Size size) =>
        base.Paint(x + left, y + top, width - left - right, height - top - bottom, size);
}

/// <summary>A frame around the full width and the content's height; it takes no space itself.</summary>
internal sealed class BorderNode(float thickness) : ContainerNode
{
    internal string Color = "#000000";

    protected override Size Layout(float width, float height) => base.Layout(width, height) with { Width = width };

    protected override void Paint(float x, float y, float width, float height, Size size)
    {
        base.Paint(x, y, width, height, size);
        Context.Graphics.DrawRectangle(new XPen(Context.ParseColor(Color), thickness), x, y, width, size.Height);
    }
}

/// <summary>Puts the content at a fraction of the free width: 1 right, 0.5 centre.</summary>
internal sealed class AlignNode(float fraction) : ContainerNode
{
    protected override void Paint(float x, float y, float width, float height, Size size) =>
        base.Paint(x + (width - size.Width) * fraction, y, size.Width, height, size);
}

internal sealed class ShowEntireNode : ContainerNode
{
    protected override Size Layout(float width, float height)
    {
        var size = base.Layout(width, height);
        // While Context.Force is set, a partial fit is passed on, so the content splits across
        // pages. QuestPDF instead throws a layout exception when ShowEntire content cannot fit on
        // a single page.
        return size.Kind == Fit.Partial && !Context.Force ? Size.Wrap : size;
    }
}

internal sealed class HyperlinkNode(string url) : ContainerNode
{
    // PDF link targets are ASCII, so non-ASCII characters are percent-encoded.
    readonly string target = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.AbsoluteUri : url;

    protected override void Paint(float x, float y, float width, float height, Size size)
    {
        base.Paint(x, y, width, height, size);
        double pageHeight = Context.Page.Height.Point; // PDF rectangles count up from the bottom
        Context.Page.AddWebLink(new PdfRectangle(new XPoint(x, pageHeight - y - size.Height), new XPoint(x + size.Width, pageHeight - y)), target);
    }
}

/// <summary>Items stacked top to bottom; a page break may fall between or inside items.</summary>
internal sealed class ColumnNode : Node
{
    readonly List<ContainerNode> items = new();

    internal ContainerNode Add(ContainerNode item)
    {
        items.Add(item);
        return item;
    }

    protected override Size Layout(float width, float height) => Run(0, 0, width, height, false);

    protected override void Paint(float x, float y, float width, float height, Size size)
    {
        Run(x, y, width, height, true);
        int next = Progress;
        while (next < items.Count && Context.Done.Contains(items[next])) next++;
        Progress = next;
    }

    Size Run(float x, float y, float width, float height, bool draw)
    {
        bool force = Context.Force, any = false;
        float used = 0, widest = 0;
        int i = Progress;
        for (; i < items.Count; i++)
        {
            var size = items[i].Measure(width, height - used);
            if (size.Kind == Fit.Wrap) break;
            if (draw) items[i].Draw(x, y + used, width, height - used);
            (used, widest, any) = (used + size.Height, Math.Max(widest, size.Width), true);
            Context.Force = false; // only the first item on a page may be forced
            if (size.Kind == Fit.Partial) break;
        }
        Context.Force = force;
        return new(widest, used, i == items.Count ? Fit.Full : any ? Fit.Partial : Fit.Wrap);
    }
}

/// <summary>Items side by side; the row ends on a page when its tallest item does.</summary>
internal sealed class RowNode : Node
{
    readonly List<(float Constant, float Relative)> widths = new();
    readonly List<ContainerNode> items = new();

    internal ContainerNode Add(float constant, float relative)
    {
        widths.Add((constant, relative));
        items.Add(new ContainerNode());
        return items[^1];
    }

    protected override Size Layout(float width, float height)
    {
        var split = Split(widths, width);
        float tallest = 0;
        var kind = Fit.Full;
        for (int i = 0; i < items.Count; i++)
        {
            var size = items[i].Measure(split[i], height);
            if (size.Kind == Fit.Wrap) return Size.Wrap;
            tallest = Math.Max(tallest, size.Height);
            if (size.Kind == Fit.Partial) kind = Fit.Partial;
        }
        return new(width, tallest, kind);
    }

    protected override void Paint(float x, float y, float width, float height, Size size)
    {
        var split = Split(widths, width);
        for (int i = 0; i < items.Count; x += split[i], i++) items[i].Draw(x, y, split[i], height);
    }
}

/// <summary>Cells fill the columns row by row; a page break falls between rows.</summary>
internal sealed class TableNode : Node
{
    internal readonly List<(float Constant, float Relative)> Columns = new();
    readonly List<ContainerNode> cells = new();

    internal ContainerNode AddCell()
    {
        cells.Add(new ContainerNode());
        return cells[^1];
    }

    protected override Size Layout(float width, float height) => Run(0, 0, width, height, false);
    protected override void Paint(float x, float y, float width, float height, Size size) => Run(x, y, width, height, true);

    Size Run(float x, float y, float width, float height, bool draw)
    {
        int count = Math.Max(1, Columns.Count), row = Progress;
        var split = Columns.Count > 0 ? Split(Columns, width) : [width];
        bool force = Context.Force, any = false;
        float used = 0;
        for (; row * count < cells.Count; row++)
        {
            var rowCells = cells.Skip(row * count).Take(count).ToList();
            var sizes = rowCells.Select((cell, c) => cell.Measure(split[c], height - used)).ToList();
            // A row stays whole unless it is the first on a page and fits on no page.
            if (sizes.Any(s => s.Kind == Fit.Wrap || s.Kind == Fit.Partial && !Context.Force)) break;
            float left = x;
            for (int c = 0; draw && c < rowCells.Count; left += split[c], c++) rowCells[c].Draw(left, y + used, split[c], height - used);
            (used, any) = (used + sizes.Max(s => s.Height), true);
            Context.Force = false;
            if (sizes.Any(s => s.Kind == Fit.Partial)) break;
        }
        Context.Force = force;
        if (draw) Progress = row;
        return new(width, used, row * count >= cells.Count ? Fit.Full : any ? Fit.Partial : Fit.Wrap);
    }
}

/// <summary>Spans wrapped on spaces into lines; a page break falls between lines.</summary>
internal sealed class TextNode : Node
{
    static readonly Regex Tokens = new(@"\n|[^\S\n]+|\S+");
    readonly List<TextSpanDescriptor> spans = new();
    (Context Owner, float Width, int Page, List<Line> Lines)? cache;

    internal TextSpanDescriptor Add(string text, SpanKind kind)
    {
        spans.Add(new TextSpanDescriptor(text, kind));
        return spans[^1];
    }

    protected override Size Layout(float width, float height)
    {
        var lines = Lines(width);
        float used = 0, widest = 0;
        int i = Progress;
        for (; i < lines.Count && used + lines[i].Height <= height + Tolerance; i++)
            (used, widest) = (used + lines[i].Height, Math.Max(widest, lines[i].Width));
        return new(widest, used, i == lines.Count ? Fit.Full : i > Progress ? Fit.Partial : Fit.Wrap);
    }

    protected override void Paint(float x, float y, float width, float height, Size size)
    {
        var lines = Lines(width);
        int i = Progress;
        for (float used = 0; used < size.Height - Tolerance; used += lines[i++].Height)
            foreach (var run in lines[i].Runs.Where(r => !r.Space))
                Context.Graphics.DrawString(run.Text, run.Font, run.Brush, x + run.X, y + used + lines[i].Ascent);
        Progress = i;
    }

    List<Line> Lines(float width)
    {
        if (cache is { } c && c.Owner == Context && c.Width == width && c.Page == Context.PageNumber) return c.Lines;
        var lines = new List<Line>();
        var line = new Line();
        var (font, brush) = Context.Resolve(spans.Count > 0 ? spans[0].Style : new());

        void Add(string text, bool space)
        {
            line.Runs.Add((text, font, brush, line.End, space));
            line.End += Context.Width(text, font);
            if (!space) (line.Width, line.HasWords) = (line.End, true);
        }

        void Break()
        {
            foreach (var f in line.Runs.Select(r => r.Font).DefaultIfEmpty(font))
            {
                float ascent = (float)(f.Size * f.Metrics.Ascent / f.Metrics.UnitsPerEm);
                (line.Ascent, line.Height) = (Math.Max(line.Ascent, ascent), Math.Max(line.Height, (float)f.GetHeight() - ascent));
            }
            line.Height += line.Ascent;
            lines.Add(line);
            line = new Line();
        }

        bool Overflows(string text) => line.End + Context.Width(text, font) > width + Tolerance;

        foreach (var span in spans)
        {
            (font, brush) = Context.Resolve(span.Style);
            var text = span.Kind switch
            {
                SpanKind.PageNumber => $"{Context.PageNumber}",
                SpanKind.TotalPages => $"{Context.Total}",
                _ => span.Text.Replace("\uFE0F", ""), // emoji selector: no glyph in DejaVu
            };
            foreach (Match match in Tokens.Matches(text))
            {
                var token = match.Value;
                if (token == "\n") Break();
                else if (char.IsWhiteSpace(token[0])) Add(token, true);
                else
                {
                    if (line.HasWords && line.Runs[^1].Space && Overflows(token)) Break();
                    while (!line.HasWords && token.Length > 1 && Overflows(token))
                    {
                        // A word wider than the line is cut at the longest start that fits.
                        int n = token.Length - 1;
                        while (n > 1 && Overflows(token[..n])) n--;
                        Add(token[..n], false);
                        Break();
                        token = token[n..];
                    }
                    Add(token, false);
                }
            }
        }
        if (line.Runs.Count > 0 || lines.Count == 0) Break();
        cache = (Context, width, Context.PageNumber, lines);
        return lines;
    }

    internal sealed class Line
    {
        internal readonly List<(string Text, XFont Font, XBrush Brush, float X, bool Space)> Runs = new();

        /// <summary>Width up to the last word; End also counts trailing spaces.</summary>
        internal float Width, End, Ascent, Height;
        internal bool HasWords;
    }
}

/// <summary>A picture that keeps its aspect ratio.</summary>
internal sealed class ImageNode(string filePath) : Node
{
    readonly XImage image = Load(filePath);
    internal bool FitArea;

    static XImage Load(string filePath)
    {
        var picture = SixLabors.ImageSharp.Image.Load<Rgba32>(filePath, out var format);
        return XImage.FromImageSource(ImageSharpImageSource<Rgba32>.FromImageSharpImage(picture, format));
    }

    protected override Size Layout(float width, float height)
    {
        float ratio = (float)image.PixelHeight / image.PixelWidth, w = width, h = width * ratio;
        if (h <= height + Tolerance) return new(w, h, Fit.Full);
        // Too tall: FitWidth moves to the next page, FitArea (or an empty page) shrinks it.
        if (!(FitArea || Context.Force) || height <= 0) return Size.Wrap;
        return new(height / ratio, height, Fit.Full);
    }

    protected override void Paint(float x, float y, float width, float height, Size size) =>
        Context.Graphics.DrawImage(image, x, y, size.Width, size.Height);
}
