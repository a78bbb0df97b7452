/*
 * Entry point that either runs one console tool over the project's Assets folder or starts the
 * Avalonia desktop app. The digitizer turns month chart images (*.jpg) into raw and per-day CSV
 * files. The compare, fit and diagnose tools read those *_daily.csv files back and measure them
 * against the computed Biosphere series. Every tool finds Assets the same way and takes the year
 * and month from the file name through ParseMonthYear.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using System.IO;
using BioRhythmApp.Helpers;
using System.Linq;

namespace BioRhythmApp;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // CLI режим для дигитализации без UI: программа читает картинки из Assets
        if (args != null && args.Length > 0 && Array.Exists(args, static a => a == "--digitize-biosphere"))
        {
            RunDigitizer();
            return;
        }
        if (args != null && args.Length > 0 && Array.Exists(args, static a => a == "--biosphere-compare"))
        {
            RunBiosphereCompare();
            return;
        }
        if (args != null && args.Length > 0 && Array.Exists(args, static a => a == "--biosphere-fit"))
        {
            RunBiosphereFit();
            return;
        }
        // Диагностика корреляционных драйверов для биосферы
        if (args != null && args.Length > 0 && Array.Exists(args, static a => a == "--biosphere-diagnose"))
        {
            RunBiosphereDiagnose();
            return;
        }

        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args ?? Array.Empty<string>());
    }

    private static void RunDigitizer()
    {
        string appDir = AppContext.BaseDirectory;
        string projectRoot = appDir;
        // Walks up from the build output folder, at most four levels, to the first directory that
        // contains Assets. If none is found, appDir stays the output folder. GetDirectoryName
        // returns null at the filesystem root, which also ends the loop.
        for (int i = 0; i < 4 && projectRoot != null; i++)
        {
            if (Directory.Exists(Path.Combine(projectRoot, "Assets"))) { appDir = projectRoot; break; }
            projectRoot = Path.GetDirectoryName(projectRoot.TrimEnd(Path.DirectorySeparatorChar));
        }
        var assets = Path.Combine(appDir, "Assets");
        var imgs = Directory.Exists(assets)
            ? Directory.GetFiles(assets, "*.jpg")
            : System.Array.Empty<string>();
        // Each image is processed on its own. A failure is written to stderr and the loop moves on
        // to the next file.
        foreach (var imgPath in imgs)
        {
            var name = Path.GetFileName(imgPath);
            try
            {
                var values = ImageDigitizer.ExtractCurveValues(imgPath);
                var baseName = Path.GetFileNameWithoutExtension(name);
                var csvPath = Path.Combine(assets, baseName + ".csv");
                ImageDigitizer.SaveCsv(csvPath, values);

                // Рассчитать количество дней в месяце из названия
                int year, month;
                // The file name supplies the month, so the curve can be resampled to one value per
                // calendar day. For example, a name starting with "февраль" and ending in "-2024"
                // gives 29 values.
                ParseMonthYear(baseName, out year, out month);
                int days = DateTime.DaysInMonth(year, month);
                // Both the raw curve CSV and the per-day one are written next to the source image,
                // and the per-day file is the one the other tools read.
                var daily = ImageDigitizer.ResampleLinear(values, days);
                var dailyCsv = Path.Combine(assets, baseName + "_daily.csv");
                ImageDigitizer.SaveCsv(dailyCsv, daily);

                System.Console.WriteLine($"OK: {name} -> {Path.GetFileName(csvPath)} ({values.Count}) и {Path.GetFileName(dailyCsv)} ({daily.Count})");
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine("FAIL: " + name + ": " + ex.Message);
            }
        }
    }

    private static void RunBiosphereCompare()
    {
        string appDir = AppContext.BaseDirectory;
        string projectRoot = appDir;
        for (int i = 0; i < 4 && projectRoot != null; i++)
        {
            if (Directory.Exists(Path.Combine(projectRoot, "Assets"))) { appDir = projectRoot; break; }
            projectRoot = Path.GetDirectoryName(projectRoot.TrimEnd(Path.DirectorySeparatorChar));
        }
        var assets = Path.Combine(appDir, "Assets");
        // Unlike the digitizer, which simply finds no images, this tool stops with a message when
        // Assets is missing.
        if (!Directory.Exists(assets)) { Console.Error.WriteLine("Assets not found"); return; }

        foreach (var csv in Directory.GetFiles(assets, "*_daily.csv"))
        {
            ParseMonthYear(Path.GetFileNameWithoutExtension(csv).Replace("_daily", string.Empty), out int year, out int month);
            int days = DateTime.DaysInMonth(year, month);
            // Computes the model series for the whole month with the default weights and keeps
            // only its B values, in day order, to compare with the digitized curve.
            var points = Biosphere.ComputeSeries(new DateOnly(year, month, 1), days, Biosphere.Weights.Default);
            var mine = new List<double>(days);
            foreach (var p in points) mine.Add(p.B);
            var staticPoints = Biosphere.LoadDailyCsv(csv);
            var staticVals = new List<double>(days);
            for (int i = 0; i < staticPoints.Count; i++) staticVals.Add(staticPoints[i].y);
            // Returns the root-mean-square error and the correlation between the two series, which
            // are printed as one line per CSV file.
            var (rmse, corr) = Biosphere.Compare(mine, staticVals);
            Console.WriteLine($"{Path.GetFileName(csv)} => RMSE={rmse:0.0}, corr={corr:0.000}");
        }
    }

    private static void RunBiosphereFit()
    {
        string appDir = AppContext.BaseDirectory;
        string projectRoot = appDir;
        for (int i = 0; i < 4 && projectRoot != null; i++)
        {
            if (Directory.Exists(Path.Combine(projectRoot, "Assets"))) { appDir = projectRoot; break; }
            projectRoot = Path.GetDirectoryName(projectRoot.TrimEnd(Path.DirectorySeparatorChar));
        }
        var assets = Path.Combine(appDir, "Assets");
        if (!Directory.Exists(assets)) { Console.Error.WriteLine("Assets not found"); return; }

        // The fitting itself happens in BiosphereFitter. This method only prints the best average
        // absolute correlation, the R27 phase, the weights, the flip options and the per-file
        // results.
        var fit = BiosphereFitter.FitOverAssets(assets);
        Console.WriteLine($"Best Avg|corr|={fit.AvgAbsCorr:0.000}, R27 phase={fit.R27PhaseDays:0.##} days");
        Console.WriteLine($"Weights: W_S={fit.Weights.W_S:0.###}, W_L={fit.Weights.W_L:0.###}, W_R={fit.Weights.W_R:0.###}, W_M={fit.Weights.W_M:0.###}, W_D={fit.Weights.W_D:0.###}, RetroPenalty={fit.Weights.RetroPenalty:0.###}");
        // Prints 1 for a flip option unless its value is false.
        Console.WriteLine($"Flips: Global={(fit.Options.FlipGlobal!=false?1:0)}, R27={(fit.Options.FlipR27!=false?1:0)}");
        foreach (var d in fit.Details)
        {
            Console.WriteLine($"  {d.name}: corr={d.corr:0.000}, RMSE={d.rmse:0.0}");
        }
    }
    

    private static void RunBiosphereDiagnose()
    {
        string appDir = AppContext.BaseDirectory;
        string projectRoot = appDir;
        for (int i = 0; i < 4 && projectRoot != null; i++)
        {
            if (Directory.Exists(Path.Combine(projectRoot, "Assets"))) { appDir = projectRoot; break; }
            projectRoot = Path.GetDirectoryName(projectRoot.TrimEnd(Path.DirectorySeparatorChar));
        }
        var assets = Path.Combine(appDir, "Assets");
        if (!Directory.Exists(assets)) { Console.Error.WriteLine("Assets not found"); return; }

        var csvFiles = Directory.GetFiles(assets, "*_daily.csv");
        // There is nothing to diagnose without digitized daily files, so the tool stops early.
        if (csvFiles.Length == 0) { Console.WriteLine("No *_daily.csv found."); return; }

        var driverNames = new[]{"S","L","R27","M","D","Venus","Mars","Jupiter","Saturn","Uranus","Neptune","Pluto","ZodiacEnv"};

        // The output is semicolon-separated, with a header and then one row per file and driver,
        // so it can be opened as CSV.
        Console.WriteLine("Файл;Драйвер;corr;corr(flip)");
        foreach (var csvPath in csvFiles)
        {
            var name = Path.GetFileName(csvPath);
            ParseMonthYear(Path.GetFileNameWithoutExtension(csvPath).Replace("_daily",""), out int year, out int month);
            int days = DateTime.DaysInMonth(year, month);
            var first = new DateOnly(year, month, 1);
            var staticPoints = Biosphere.LoadDailyCsv(csvPath);
            var staticVals = new List<double>(days);
            // The static series is cut to the month length when the CSV holds more rows than the
            // month has days.
            for (int i = 0; i < Math.Min(days, staticPoints.Count); i++) staticVals.Add(staticPoints[i].y);

            // Computes each named driver separately over the month so that each one can be
            // correlated with the digitized curve on its own.
            var raw = Biosphere.ComputeRawDrivers(first, days);
            foreach (var driverName in driverNames)
            {
                // A driver that is absent from the result or has an empty series is skipped
                // without a row.
                if (!raw.TryGetValue(driverName, out var series) || series.Count == 0) continue;
                var result = Biosphere.Compare(series, staticVals);
                var flip = new List<double>(series.Count);
                // Negating the series gives the same correlation magnitude with the opposite sign,
                // which shows whether a driver fits better inverted.
                foreach (var v in series) flip.Add(-v);
                var flipResult = Biosphere.Compare(flip, staticVals);
                Console.WriteLine($"{name};{driverName};{result.correlation:0.000};{flipResult.correlation:0.000}");
            }
        }
    }

    /// <summary>
    /// Reads the month from the first '-'-separated token and the year from the last one. For
    /// "Март-2023", the tokens are ["Март","2023"], which gives year 2023 and month 3. A name with
    /// a single token keeps the current year, and an unrecognised month word keeps month 1.
    /// </summary>
    internal static void ParseMonthYear(string name, out int year, out int month)
    {
        year = DateTime.Now.Year;
        month = 1;
        var tokens = name.Split('-', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Год как последний токен, если 4 цифры
        if (tokens.Length >= 2 && int.TryParse(tokens[^1], out var y) && y >= 1900 && y <= 3000) year = y;
        var m = tokens[0].ToLowerInvariant();
        // Русские названия месяцев по началу слова
        month = m.StartsWith("январ") ? 1
            : m.StartsWith("феврал") ? 2
            : m.StartsWith("март") ? 3
            : m.StartsWith("апрел") ? 4
            : m.StartsWith("ма") ? 5 // май
            : m.StartsWith("июн") ? 6
            : m.StartsWith("июл") ? 7
            : m.StartsWith("август") ? 8
            : m.StartsWith("сентябр") ? 9
            : m.StartsWith("октябр") ? 10
            : m.StartsWith("ноябр") ? 11
            : m.StartsWith("декабр") ? 12
            : month;
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();
}
