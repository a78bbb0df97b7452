/*
 * Runs Program.Main with its command-line switches and checks the console text and files it
 * produces. Each test writes its input into Assets, then deletes its own files in a finally block,
 * even when an assertion fails. The shared collection name keeps these tests from running in
 * parallel with each other, because they share the folder and redirect Console.Out.
 */
using BioRhythmApp;
using BioRhythmApp.Helpers;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace BioRhythm.Tests;

// Режимы командной строки работают с папкой Assets рядом с программой
[Collection("cli")]
public class CliTests
{
    static string Assets => Path.Combine(AppContext.BaseDirectory, "Assets");

    static string RunMain(params string[] args)
    {
        // Console.Out is swapped for a StringWriter and restored in finally, even if Main throws,
        // so later tests print normally.
        var old = Console.Out;
        var sw = new StringWriter();
        Console.SetOut(sw);
        try { Program.Main(args); } finally { Console.SetOut(old); }
        return sw.ToString();
    }

    [Fact]
    public void DigitizeBiosphere_WritesCurveAndDailyCsv()
    {
        // Красная линия: в левой половине вверху (y=10), в правой — внизу (y=90) на белом фоне 200×100
        var jpg = Path.Combine(Assets, "март-2024.jpg");
        using (var img = new Image<Rgb24>(200, 100, new Rgb24(255, 255, 255)))
        {
            for (int x = 0; x < 200; x++)
                for (int dy = -1; dy <= 1; dy++)
                    img[x, (x < 100 ? 10 : 90) + dy] = new Rgb24(220, 0, 0);
            img.SaveAsJpeg(jpg);
        }
        try
        {
            // The switch processes images found in Assets. The OK line names the picture written
            // above.
            var output = RunMain("--digitize-biosphere");
            Assert.Contains("OK: март-2024.jpg", output);
            var daily = Biosphere.LoadDailyCsv(Path.Combine(Assets, "март-2024_daily.csv"));
            Assert.Equal(31, daily.Count);
            // Thirty-one rows give one value per day of March. The first day must read above 50
            // and the last below -50, matching a line high on the left and low on the right.
            Assert.True(daily[0].y > 50 && daily[30].y < -50, $"{daily[0].y} {daily[30].y}");
            Assert.StartsWith("x;y", File.ReadAllText(Path.Combine(Assets, "март-2024.csv")));
        }
        finally
        {
            foreach (var f in new[] { jpg, "март-2024.csv", "март-2024_daily.csv" }) File.Delete(Path.Combine(Assets, f));
        }
    }

    [Fact]
    public void BiosphereCompare_ReportsPerfectCorrelationForTheModelsOwnSeries()
    {
        var first = new DateOnly(2024, 4, 1);
        var model = Biosphere.ComputeSeries(first, 30, Biosphere.Weights.Default);
        var csv = Path.Combine(Assets, "апрель-2024_daily.csv");
        // The model's own B values for 30 days from 1 April become the daily CSV, so comparing
        // them with the model must give zero error and correlation 1.
        ImageDigitizer.SaveCsv(csv, model.Select(p => p.B).ToList());
        try
        {
            var output = RunMain("--biosphere-compare");
            Assert.Contains("апрель-2024_daily.csv => RMSE=0.0, corr=1.000", output);
        }
        finally { File.Delete(csv); }
    }
}
