/*
 * Clicks the save buttons of the main window, its tabs and the calendar window under the headless
 * platform, then checks the text, PDF and HTML files written. The window's storage provider is
 * replaced through reflection with a DispatchProxy that answers the save dialog at once with the
 * file at Picked. Save then polls that file until its size stops changing. Tab switches a view and
 * sets the chart's person, birth date and anchor day, so every export is built from the same fixed
 * day. The tests compare printed percentages, page counts and the number of XObjects on the first
 * page.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using BioRhythmApp;
using BioRhythmApp.Models;
using BioRhythmApp.Views;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace BioRhythm.Tests;

// Сохранение через кнопки «Сохранить»: диалог подменён и сразу отдаёт файл Picked
public class ExportTests
{
    /// <summary>
    /// A fixed birth date and day keep the expected percentages in the reports the same on every
    /// run.
    /// </summary>
    static readonly DateTime Anna = new(1990, 5, 17), Day = new(2026, 12, 13);
    /// <summary>
    /// The field is static, so all tests write into one temporary folder, created when the class is
    /// first used.
    /// </summary>
    static readonly string Dir = Directory.CreateTempSubdirectory("biorhythm-exports-").FullName;
    /// <summary>
    /// Save sets this before every click, and the proxy reads it to answer the dialog.
    /// </summary>
    static string Picked = "";

    public class Picker : DispatchProxy
    {
        /// <summary>
        /// Answers by member name. The save picker returns another proxy that acts as the chosen
        /// file, and that file's name, path and write stream all come from Picked. The stream
        /// creates or truncates the file. Any other member returns null.
        /// </summary>
        protected override object? Invoke(MethodInfo? m, object?[]? args) => m!.Name switch
        {
            "SaveFilePickerAsync" => Task.FromResult<IStorageFile?>(Create<IStorageFile, Picker>()),
            "get_Name" => Path.GetFileName(Picked),
            "get_Path" => new Uri(Picked),
            "OpenWriteAsync" => Task.FromResult<Stream>(new FileStream(Picked, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)),
            _ => null
        };
    }

    static string Save(Window w, string name, string button = "SaveButton")
    {
        // Sets TopLevel's private _storageProvider field so the window's dialogs reach the proxy.
        // This must happen before the click.
        typeof(TopLevel).GetField("_storageProvider", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(w, DispatchProxy.Create<IStorageProvider, Picker>());
        Picked = Path.Combine(Dir, name);
        w.FindControl<Button>(button)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // Запись может идти и после await: ждём, пока файл перестанет расти
        for (int i = 0, stable = 0; i < 400 && stable < 4; i++)
        {
            long size = File.Exists(Picked) ? new FileInfo(Picked).Length : 0;
            // Окну «Готово» нужен настольный lifetime, которого у headless-приложения нет
            try { Dispatcher.UIThread.RunJobs(); } catch (NotSupportedException) { }
            Thread.Sleep(25);
            // A poll counts as stable only when the file is non-empty and its length equals the
            // one read before RunJobs and the sleep. Four stable polls in a row end the wait, and
            // 400 polls of 25 ms cap it at about ten seconds.
            stable = size > 0 && size == (File.Exists(Picked) ? new FileInfo(Picked).Length : 0) ? stable + 1 : 0;
        }
        return Picked;
    }

    static string Text(Window w, string name) => File.ReadAllText(Save(w, name));

    /// <summary>
    /// Import mode is enough to read the page count and page resources.
    /// </summary>
    static PdfDocument Pdf(Window w, string name, string button = "SaveButton") => PdfReader.Open(Save(w, name, button), PdfDocumentOpenMode.Import);

    /// <summary>
    /// Counts the entries under /XObject in the first page's /Resources, where a PDF lists its
    /// image and form objects. A page without that dictionary counts as zero.
    /// </summary>
    static int Images(PdfDocument pdf) => pdf.Pages[0].Elements.GetDictionary("/Resources")!.Elements.GetDictionary("/XObject")?.Elements.Count ?? 0;

    static MainWindow Open()
    {
        var w = new MainWindow();
        w.Show();
        return w;
    }

    // Вкладка, затем персона и день на графике, от которых строится экспорт
    static void Tab(MainWindow w, string button, Control? inside = null)
    {
        (inside ?? w).FindControl<Button>(button)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // The person and day are set after the tab click, overriding anything the tab loaded.
        // RunJobs lets the change settle before the save.
        var chart = w.FindControl<BiorhythmChart>("Chart")!;
        (chart.PersonName, chart.PersonBirthDate, chart.AnchorDate) = ("Анна", Anna, Day);
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public void BiorhythmReports_TextHoldsTheDaysPercents_PdfOpens()
    {
        var w = Open();
        Tab(w, "PrimaryTabButton");
        var text = Text(w, "primary.txt");
        Assert.StartsWith("воскресенье 13 декабря 2026 — Анна", text);
        // Column padding is part of each expected line, so changing the report's alignment breaks
        // these checks.
        foreach (var line in new[] { "Физический:       9%", "Эмоциональный:    85%", "Интеллектуальный: 7%", "Интуитивный:      30%" })
            Assert.Contains(line, text);
        Assert.Equal(1, Pdf(w, "primary.pdf").PageCount);

        Tab(w, "SecondaryTabButton");
        text = Text(w, "secondary.txt");
        foreach (var line in new[] { "2-й ментальный: 11%", "3-й ментальный: 39%", "4-й ментальный: 65%" })
            Assert.Contains(line, text);
        Assert.Equal(1, Pdf(w, "secondary.pdf").PageCount);

        Tab(w, "CompatibilityTabButton");
        // The pair is set directly on the compatibility panel. Its PDF must have one page holding
        // one XObject.
        w.FindControl<CompatibilityPanel>("CompatibilityPanel")!.SetPairPersons(
            new Person { Name = "Анна", BirthDate = Anna }, new Person { Name = "Пётр", BirthDate = new DateTime(1985, 3, 2) });
        text = Text(w, "compat.txt");
        foreach (var line in new[] { "Средняя согласованность: 39%", "Физический (23): 24%", "Эмоциональный (28): 71%", "Интеллектуальный (33): 34%", "Интуитивный (38): 27%" })
            Assert.Contains(line, text);
        var pdf = Pdf(w, "compat.pdf");
        Assert.Equal((1, 1), (pdf.PageCount, Images(pdf)));
    }

    [AvaloniaFact]
    public void AstronomyReports_PdfHoldsTheirPictures()
    {
        var w = Open();
        Tab(w, "AdditionalTabButton");
        var panel = w.FindControl<AstronomyPanel>("AstronomyPanel")!;
        // Each sub-tab button is looked up inside the astronomy panel. Its PDF must be one page
        // with the listed number of XObjects.
        foreach (var (tab, pictures) in new[] { ("MoonTabBtn", 2), ("MercuryTabBtn", 2), ("BioTabBtn", 2), ("SolarTabBtn", 1) })
        {
            Tab(w, tab, panel);
            var pdf = Pdf(w, tab + ".pdf");
            Assert.Equal((1, pictures), (pdf.PageCount, Images(pdf)));
        }
    }

    [AvaloniaFact]
    public void AstrologyReports_PdfOpens()
    {
        var w = Open();
        Tab(w, "AstrologyTabButton");
        var panel = w.FindControl<AstrologyPanel>("AstrologyPanel")!;
        Tab(w, "ZodiacTabBtn", panel);
        Assert.Equal(1, Pdf(w, "zodiac.pdf").PageCount);
        Tab(w, "DruidsTabBtn", panel);
        Assert.Equal(1, Pdf(w, "druids.pdf").PageCount);
    }

    [AvaloniaFact]
    public void Calendar_SavesLandscapePdfAndHtmlWithItsPicture()
    {
        var cal = new CalendarWindow();
        // The calendar takes the person and day directly. Its HTML must then name December 2026,
        // the month of Day.
        cal.SetContext("Анна", Anna, Day);
        cal.Show();
        var page = Pdf(cal, "calendar.pdf", "SaveBtn").Pages[0];
        // The first page is landscape when its width exceeds its height.
        Assert.True(page.Width > page.Height);
        var html = File.ReadAllText(Save(cal, "calendar.html", "SaveBtn"));
        // The picture must be embedded as a base64 PNG data URI, not linked as a separate file.
        Assert.Contains("data:image/png;base64,", html);
        Assert.Contains("Декабрь 2026", html);
    }
}
