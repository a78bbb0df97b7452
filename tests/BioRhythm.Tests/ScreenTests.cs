/*
 * Checks what the day, pair, calendar, options, help and astrology views show under the headless
 * platform, and works out the expected values in the test itself. Wave and Pct repeat the rhythm
 * formula, a sine of elapsed days over the period mapped to a rounded percent. Other tests walk
 * the logical or visual tree to find the controls a view created. All and Flat turn a TextBlock's
 * inlines into searchable plain text, including nested spans and text blocks inside
 * InlineUIContainer.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BioRhythmApp.Helpers;
using BioRhythmApp.Services;
using BioRhythmApp.Views;

namespace BioRhythm.Tests;

public class ScreenTests
{
    static readonly DateTime Birth = new(1990, 5, 17), Birth2 = new(1988, 11, 3), Day = new(2024, 3, 15);

    // Ритм в середине дня: t = полные дни от рождения + 0.5
    static double Wave(DateTime birth, int period) => Math.Sin(2 * Math.PI * ((Day - birth).TotalDays + 0.5) / period);
    /// <summary>
    /// Maps -1..1 onto 0..100. Math.Round sends a half to the even neighbour, so 62.5 shows as 62%
    /// and 0.3 shows as 65%.
    /// </summary>
    static string Pct(double v) => Math.Round((v + 1) / 2 * 100) + "%";
    static string Text(Control w, string name) => w.FindControl<TextBlock>(name)!.Text!;

    [AvaloniaFact]
    public void DayWindows_ShowPercentagesOfTheirRhythms()
    {
        var w = new DayInfoWindow();
        w.LoadDayInfo("Анна", Birth, Day);
        // Periods 23, 28, 33 and 38 pair in order with the four percent text blocks.
        Assert.Equal(new[] { 23, 28, 33, 38 }.Select(p => Pct(Wave(Birth, p))),
            new[] { "PhysPercent", "EmoPercent", "IntelPercent", "IntuPercent" }.Select(n => Text(w, n)));
        // Имя в HTML-экспорте — текст, а не разметка
        w.LoadDayInfo("<b>Анна</b>", Birth, Day);
        Assert.DoesNotContain("<b>", w.BuildExportHtml());

        var s = new DayInfoSecondaryWindow();
        s.Show();
        s.LoadDayInfo("Анна", Birth, Day);
        // The secondary window uses periods 49, 74 and 110 with the same formula. Unlike the day
        // window, it is shown before loading.
        Assert.Equal(new[] { 49, 74, 110 }.Select(p => Pct(Wave(Birth, p))),
            new[] { "M2Percent", "M3Percent", "M4Percent" }.Select(n => Text(s, n)));
        s.LoadDayInfo("<b>Анна</b>", Birth, Day);
        Assert.DoesNotContain("<b>", s.BuildExportHtml());
        s.Close();
    }

    [AvaloniaFact]
    public void PairDayWindow_ShowsMeanOfBothPartners()
    {
        var w = new PairDayInfoWindow();
        w.LoadDayInfo("Анна", Birth, "Иван", Birth2, Day);
        // The two sines are averaged before the mapping to percent, instead of averaging two
        // rounded percents.
        Assert.Equal(new[] { 23, 28, 33, 38 }.Select(p => ((Wave(Birth, p) + Wave(Birth2, p)) / 2 + 1) * 50).Select(v => v.ToString("0") + "%"),
            new[] { "PhysPercent", "EmoPercent", "IntelPercent", "IntuPercent" }.Select(n => Text(w, n)));
    }

    [AvaloniaFact]
    public void Calendar_BuildsMonthGridWithCriticalDays()
    {
        var w = new CalendarWindow();
        w.SetContext("Анна", Birth, new DateTime(2024, 3, 10));
        var grid = w.FindControl<Avalonia.Controls.Primitives.UniformGrid>("DaysHost")!;
        Assert.Equal(5 * 7, grid.Children.Count); // март 2024: с пятницы, 5 недель
        // Критический день: ноль синуса (k·p/2) попадает в [t, t+1)
        int expected = Enumerable.Range(0, 31).Sum(d =>
        {
            // t is the count of whole days from birth to that date.
            int t = (int)(new DateTime(2024, 3, 1 + d) - Birth).TotalDays;
            // A zero of the sine lies at k·p/2, which falls in [t, t+1) exactly when 2t or 2t+1 is
            // a multiple of p. For p = 23, t = 11 gives 2t+1 = 23, so the zero at 11.5 marks that
            // day.
            return new[] { 23, 28, 33, 38 }.Count(p => (2 * t) % p == 0 || (2 * t + 1) % p == 0);
        });
        Assert.True(expected > 0);
        // Each critical rhythm on a day must add one Ellipse to the grid, so the month total must
        // equal the count above.
        Assert.Equal(expected, grid.GetLogicalDescendants().OfType<Ellipse>().Count());
    }

    [AvaloniaFact]
    public void Options_OkReturnsWhatApplySettingsGave()
    {
        // Each field gets a value the test can recognise. The final Assert.Equal compares the
        // returned settings with these.
        var given = new OptionsSettings(true, SolarIndexSource.Xras, SolarUpdatePeriod.ThreeHours,
            AppSettings.BiosphereModel.Geocentric, "/tmp/отчёты", AppSettings.ButtonAccent.Green, "#123456");
        var owner = new Window();
        owner.Show();
        var w = new OptionsWindow();
        w.ApplySettings(given);
        // ShowDialog returns a task that completes when the dialog closes. The OK click and
        // RunJobs complete it, so reading Result does not block.
        var result = w.ShowDialog<OptionsSettings?>(owner);
        Assert.True(w.FindControl<CheckBox>("PrimaryTripleCheck")!.IsChecked);
        // The OK button is found by its content string.
        w.GetLogicalDescendants().OfType<Button>().First(b => "OK".Equals(b.Content)).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(given, result.Result);
        owner.Close();
    }

    [AvaloniaFact]
    public void Help_RendersAndContentsLinkScrollsToItsSection()
    {
        var w = new HelpWindow();
        w.Show();
        Dispatcher.UIThread.RunJobs();
        var scroll = w.FindControl<ScrollViewer>("HelpScroll")!;
        var controls = scroll.GetVisualDescendants().OfType<Control>().ToList();
        var link = controls.OfType<TextBlock>().First(t => t.Text == "Календарь");
        var anchor = controls.First(c => "btn-calendar".Equals(c.Tag));
        // A left-button press is raised directly on the link's TextBlock. After RunJobs the view
        // must have scrolled, and the anchor tagged btn-calendar must sit within a pixel of the
        // viewer's top.
        link.RaiseEvent(new PointerPressedEventArgs(link, new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, true), w, default, 0,
            new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed), KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();
        Assert.True(scroll.Offset.Y > 0);
        Assert.InRange(anchor.TranslatePoint(default, scroll)!.Value.Y, -1, 1);
        w.Close();
    }

    /// <summary>
    /// Flattens depth-first, with each container before its children. A Span's inlines and those of
    /// a TextBlock inside InlineUIContainer are expanded recursively, and a null collection gives
    /// an empty sequence.
    /// </summary>
    static IEnumerable<Inline> All(InlineCollection? inlines) => inlines == null ? [] : inlines.SelectMany(i => i switch
    {
        Span s => All(s.Inlines).Prepend(i),
        InlineUIContainer { Child: TextBlock t } => All(t.Inlines).Prepend(i),
        _ => [i]
    });

    /// <summary>
    /// Runs give their text and LineBreak gives a newline. A nested TextBlock adds its Text only
    /// when it has no inlines, so no text is counted twice.
    /// </summary>
    static string Flat(InlineCollection? inlines) => string.Concat(All(inlines).Select(i => i switch
    {
        Run r => r.Text,
        LineBreak => "\n",
        InlineUIContainer { Child: TextBlock { Inlines.Count: 0 } t } => t.Text,
        _ => ""
    }));

    [AvaloniaFact]
    public void HtmlText_KeepsEscapesLooseTextParagraphsAndImages()
    {
        var host = new TextBlock();
        // The input mixes double and single escapes, loose text, nested paragraphs and an image.
        // &amp;lt; must decode once to the literal &lt;, while &lt;i&gt; becomes <i> shown as
        // text.
        LightHtmlRenderer.RenderInto(host, "до<p>&amp;lt;b&amp;gt; и &lt;i&gt;</p>между<div><p>раз</p><p>два</p></div>" +
            "<p><img src=\"avares://BioRhythm/Assets/day.png\"/></p>после");
        var text = Flat(host.Inlines);
        Assert.Contains("&lt;b&gt; и <i>", text);
        foreach (var part in new[] { "до", "между", "раз\nдва", "после" })
            Assert.Contains(part, text);
        // No tag may leak into the text. The two sibling paragraphs inside the div are separated
        // by a line break.
        Assert.DoesNotContain("<p>", text);
        Assert.Contains(All(host.Inlines), i => i is InlineUIContainer { Child: Image });
    }

    [AvaloniaFact]
    public void Astrology_FillsZodiacTreeAndCompatibility()
    {
        var p = new AstrologyPanel();
        p.SetPerson("Анна", Birth);
        // 17 May falls in Taurus, and the panel shows the druid tree as Каштан.
        Assert.Equal("Знак Зодиака: Телец", Text(p, "ZodiacNameText"));
        Assert.Equal("Дерево друидов: Каштан", Text(p, "TreeNameText"));
        Assert.NotEmpty(Text(p, "TreeDescriptionText"));
        Assert.StartsWith("ТЕЛЕЦ", Text(p, "CompatTitleText"));
        Assert.NotEmpty(Text(p, "CompatDescriptionText"));

        // Вне окна справки открываются без владельца
        foreach (var button in new[] { "FoundationInfoBtn", "ImportantBtn" })
        {
            // Each click and dispatcher run only has to complete without throwing. Nothing else is
            // asserted.
            p.FindControl<Button>(button)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }
    }
}
