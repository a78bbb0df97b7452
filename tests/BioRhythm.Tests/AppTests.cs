/*
 * Exercises the application through its services and views: the main window and its panels under
 * Avalonia's headless platform, database round trips through DatabaseService, and Mercury and Moon
 * calculations checked against known 2024 events and the Swiss Ephemeris. ModelEngine's
 * explanation of one day is compared with that day in its month series. Two further tests check
 * that custom controls draw where they are placed and redraw after being detached and attached
 * again. Each database test calls InitializeDatabase first and then works only with the ids its
 * own calls return.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using BioRhythmApp;
using BioRhythmApp.Helpers;
using BioRhythmApp.Models;
using BioRhythmApp.Services;
using BioRhythmApp.Views;

namespace BioRhythm.Tests;

public class AppTests
{
    [AvaloniaFact]
    public void MainWindow_OpensWithTabsPanelsAndPersonFromDatabase()
    {
        // InitializeDatabase comes before any other DatabaseService call. The group name gets the
        // first six hex digits of a new Guid, so every run adds a distinct group.
        DatabaseService.InitializeDatabase();
        int g = DatabaseService.AddGroup("Семья-" + Guid.NewGuid().ToString("N")[..6]);
        DatabaseService.AddPerson(new Person { Name = "Анна", BirthDate = new DateTime(1990, 5, 17), GroupId = g });

        var w = new MainWindow();
        w.Show();
        // FindControl gives null when either the name or the type does not match, and the
        // assertion turns that into a failure.
        foreach (var name in new[] { "PrimaryTabButton", "SecondaryTabButton", "CompatibilityTabButton", "AdditionalTabButton", "AstrologyTabButton", "SaveButton" })
            Assert.NotNull(w.FindControl<Button>(name));
        Assert.NotNull(w.FindControl<AstronomyPanel>("AstronomyPanel"));
        Assert.NotNull(w.FindControl<DatePanel>("DateCtl"));
        var sel = w.FindControl<SelectionPanel>("SelPanel")!;
        // The reload runs after the person is added, so the panel reads the new group. The test
        // asserts only that the reload completes and that the chart stays visible.
        sel.ReloadFromDatabase();
        var chart = w.FindControl<BiorhythmChart>("Chart")!;
        Assert.True(chart.IsVisible);
        w.Close();
    }

    [Fact]
    public void Database_RoundTrip_AddRenameReorderMoveDelete()
    {
        DatabaseService.InitializeDatabase();
        int a = DatabaseService.AddGroup("A");
        int b = DatabaseService.AddGroup("B");
        // Both groups are read back to learn the SortOrder that AddGroup assigned. B was added
        // later, so it must sort after A.
        var ga = DatabaseService.GetAllGroups().Single(x => x.Id == a);
        var gb = DatabaseService.GetAllGroups().Single(x => x.Id == b);
        Assert.True(gb.SortOrder > ga.SortOrder);

        // The new name holds a quote, a semicolon and a comment marker. It must come back
        // unchanged, and GetAllGroups must still work after the update.
        DatabaseService.UpdateGroupName(a, "A'; DROP TABLE Groups; --");
        // The swap takes both ids with their current orders. Afterwards B sorts before A among the
        // two.
        DatabaseService.SwapGroupSortOrder(a, ga.SortOrder, b, gb.SortOrder);
        var order = DatabaseService.GetAllGroups().Where(x => x.Id == a || x.Id == b).OrderBy(x => x.SortOrder).ToList();
        Assert.Equal(new[] { b, a }, order.Select(x => x.Id));
        Assert.Equal("A'; DROP TABLE Groups; --", order[1].Name);

        var p = new Person { Name = "Иван", BirthDate = new DateTime(1985, 3, 2), Gender = "М", GroupId = a };
        DatabaseService.AddPerson(p);
        // Single also checks that group A holds exactly one person. DateTime equality compares
        // ticks, so the birth date must come back with no time part.
        var stored = DatabaseService.GetPersonsByGroup(a).Single();
        Assert.Equal(new DateTime(1985, 3, 2), stored.BirthDate);
        // Changing GroupId and Name and then calling UpdatePerson moves the record: group A
        // becomes empty and group B lists the renamed person.
        stored.GroupId = b;
        stored.Name = "Иван Петров";
        DatabaseService.UpdatePerson(stored);
        Assert.Empty(DatabaseService.GetPersonsByGroup(a));
        Assert.Equal("Иван Петров", DatabaseService.GetPersonsByGroup(b).Single().Name);

        DatabaseService.AddPerson(new Person { Name = "Ольга", BirthDate = new DateTime(2000, 1, 1), GroupId = b });
        // Deleting by the stored Id removes only that person, so B still lists the one added just
        // before.
        DatabaseService.DeletePerson(stored.Id);
        Assert.Equal("Ольга", DatabaseService.GetPersonsByGroup(b).Single().Name);
        // After DeleteGroup, no person is listed under b and the group is gone from GetAllGroups.
        DatabaseService.DeleteGroup(b);
        Assert.Empty(DatabaseService.GetPersonsByGroup(b));
        Assert.DoesNotContain(DatabaseService.GetAllGroups(), x => x.Id == b);
    }

    [Fact]
    public void Mercury_RetrogradeSpansAndElongationExtremaOf2024()
    {
        // 2024 is a leap year, so 366 days covers the whole year. Exactly three spans must start
        // in 2024: one near 1–25 April (a day either way), one covering 15 August and none
        // covering 15 June.
        var spans = Mercury.GetRetrogradeSpans(new DateOnly(2024, 1, 1), 366);
        Assert.Equal(3, spans.Count(s => s.Start.Year == 2024));
        Assert.Contains(spans, s => Math.Abs(s.Start.DayNumber - new DateOnly(2024, 4, 1).DayNumber) <= 1
                                    && Math.Abs(s.End.DayNumber - new DateOnly(2024, 4, 25).DayNumber) <= 1);
        Assert.True(spans.Exists(s => s.Start <= new DateOnly(2024, 8, 15) && s.End >= new DateOnly(2024, 8, 15)));
        Assert.False(spans.Exists(s => s.Start <= new DateOnly(2024, 6, 15) && s.End >= new DateOnly(2024, 6, 15)));

        // The magnitude is read from the series point on the extremum's date. The May extremum
        // must fall on the 8th to 10th at 25.5–27.5 degrees.
        var series = Mercury.BuildElongationSeries(new DateOnly(2024, 5, 1), 120);
        var ext = Mercury.DetectExtrema(series);
        var may = ext.Single(e => e.Date.Month == 5);
        var maxAbs = series.Where(p => p.Date == may.Date).Single().Degrees;
        Assert.InRange(Math.Abs(maxAbs), 25.5, 27.5);
        Assert.InRange(may.Date.Day, 8, 10);
        Assert.Contains(ext, e => e.Date.Month == 3 && e.Date.Day is >= 23 and <= 25);
    }

    [Fact]
    public void Moon_LongitudeNearEphemerisAndEclipsesOf2024()
    {
        // The ephemeris path is set before any Swiss Ephemeris call. The version string must begin
        // with a dotted number.
        SwissEphemerisService.ConfigureEphePath();
        Assert.Matches(@"^\d+\.\d+", SwissEphemerisService.TryGetVersion());
        // A seven-hour step moves the sample time through every hour of the day over the year.
        for (var t = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc); t.Year == 2024; t = t.AddHours(7))
        {
            Assert.True(SwissEphemerisService.TryGetEclipticLongitude(t, SwissEphemerisService.SE_MOON, out var lon));
            // The difference is wrapped into -180..180 before taking its absolute value. For 359.9
            // and 0.05: 359.85 + 540 = 899.85, % 360 = 179.85, minus 180 = -0.15, so the error is
            // 0.15 rather than 359.85.
            Assert.InRange(Math.Abs((Moon.GetMoonLongitudeUtcApprox(t) - lon + 540) % 360 - 180), 0, 0.15);
        }
        // Each eclipse is formatted as date, type and subtype. The list must equal these four
        // entries exactly and in this order.
        var eclipses = Moon.GetEclipsesNear(new DateTime(2024, 6, 1, 0, 0, 0, DateTimeKind.Utc), 180)
            .Select(e => $"{e.WhenUtc:yyyy-MM-dd} {e.Type} {e.Subtype}");
        Assert.Equal(new[] { "2024-03-25 Лунное затмение полутеневое", "2024-04-08 Солнечное затмение полное",
            "2024-09-18 Лунное затмение частичное", "2024-10-02 Солнечное затмение кольцеобразное" }, eclipses);
    }

    [Fact]
    public void BiosphereModel_ExplainedDayMatchesSeriesWithEveryOption()
    {
        // Every optional term is switched on (W of 4, Gaussian smoothing, planet distance, zodiac
        // modifier, day-length season), so the breakdown is checked with all of them active.
        var p = new ModelEngine.ModelParams(W: 4, Smooth: ModelEngine.Smoothing.Gaussian,
            UsePlanetDistance: true, UseZodiacMod: true, UseDayLengthSeason: true);
        var series = ModelEngine.BuildModelSeries(2024, 3, p);
        var day = ModelEngine.ExplainDay(2024, 3, 15, p)!.Value;
        // Index 14 is taken as 15 March. The explained final value must match the series to nine
        // decimals.
        Assert.Equal(series[14].Value, day.Final, 9);
        // Turning the zodiac modifier off must change that day's value at six decimals, which
        // shows the option takes effect.
        Assert.NotEqual(ModelEngine.BuildModelSeries(2024, 3, p with { UseZodiacMod = false })[14].Value, day.Final, 6);
    }

    [AvaloniaFact]
    public void MoonGlyph_DrawsWhereItIsPlacedInItsPanel()
    {
        var glyph = new MoonGlyph { Width = 64, Height = 64 };
        // Only Left is set, so the 64-pixel disc spans x 200–264 and y 0–64 of the canvas.
        Avalonia.Controls.Canvas.SetLeft(glyph, 200);
        var w = new Window { Width = 400, Height = 100, Background = Avalonia.Media.Brushes.White, Content = new Avalonia.Controls.Canvas { Children = { glyph } } };
        w.Show();
        // Центр диска (200 + 32, 32) — не белый фон окна
        using var fb = w.CaptureRenderedFrame()!.Lock();
        // Pixels are read as 32-bit words: row 32 via RowBytes and column 232 at four bytes each.
        // Opaque white has every byte 0xFF and reads as -1, so any other value means the glyph
        // painted there.
        Assert.NotEqual(-1, System.Runtime.InteropServices.Marshal.ReadInt32(fb.Address + 32 * fb.RowBytes + 232 * 4));
        w.Close();
    }

    [AvaloniaFact]
    public void LunarPanel_RedrawsOnResizeAfterBeingAttachedAgain()
    {
        var panel = new LunarPanel();
        var w = new Window { Width = 600, Height = 500, Content = panel };
        w.Show();
        w.Content = null;
        w.Content = panel;
        // RunJobs lets the queued layout and redraw work finish before the plot is inspected.
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        var plot = panel.FindControl<Avalonia.Controls.Canvas>("PlotHost")!;
        // Returns the rightmost point of any polyline in the plot. Max throws if nothing has been
        // drawn.
        double Right() => plot.Children.OfType<Avalonia.Controls.Shapes.Polyline>().Max(l => l.Points.Max(pt => pt.X));
        var before = Right();
        w.Width = 1000;
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        // Widening the window by 400 must push the curves more than 100 further right. The failure
        // message shows both values.
        Assert.True(Right() > before + 100, $"{before} -> {Right()}");
        w.Close();
    }
}
