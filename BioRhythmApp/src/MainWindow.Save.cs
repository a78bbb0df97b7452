/*
 * Exports a report for whichever view is showing in the main window as PDF, HTML or plain text.
 * The save handler first picks one view by testing the astronomy tabs, astrology, pair
 * compatibility and chart mode in a fixed order, and builds a text body, an HTML body and a PDF
 * title from it. It then asks for a target file through the storage picker, renders the view's
 * plots or icons to temporary PNG files, and chooses the writer from the picked file's extension.
 * Temporary images are deleted in a finally block whatever the outcome, and a message box reports
 * success or the error text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using BioRhythmApp.Views;
using BioRhythmApp.Helpers;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Avalonia.Threading;

namespace BioRhythmApp
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs in four stages that must stay in this order: gather content, show the save picker,
        /// render temporary images, write the file. Rendering comes after the picker, so a
        /// cancelled save creates no temporary files. Each stage repeats similar panel tests to
        /// decide the content, the suggested name, the images and the PDF generator. A change to
        /// one chain of tests needs the matching change in the others.
        /// </summary>
        private async void OnSaveButtonClick(object? sender, RoutedEventArgs e)
        {
            // Without a main chart nothing is exported, even when another panel is showing,
            // because the person's name, birth date and anchor date all come from the chart.
            if (chart is null) return;

            // Сбор актуального текста/HTML
            string personName = chart.PersonName;
            DateTime birthDate = chart.PersonBirthDate;
            // The anchor date is the day every branch reports on. Astronomy panels are moved to it
            // before their export text is built.
            DateTime anchor = chart.AnchorDate;
            // Weekday and month names in the titles are Russian whatever the system culture.
            var ru = new CultureInfo("ru-RU");

            // All three are assigned in every branch of the chain below. The text goes to .txt
            // files and to most PDF reports, and the HTML goes to .html or .htm files.
            string textAll;
            string htmlAll;
            string titleForPdf;

            // The first matching test wins. Mercury is tested before Solar, and the Moon and
            // Biosphere tabs are tested only after astrology and compatibility.
            if (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsMercuryTabActive &&
                AstronomyPanel.Mercury is MercuryView mercury)
            {
                // Setting the anchor before building the export keeps the exported text on the
                // report's day. The Mercury view takes a DateOnly, so the time of day is dropped.
                mercury.SetAnchorDate(DateOnly.FromDateTime(anchor));
                textAll = mercury.BuildExportText();
                htmlAll = mercury.BuildExportHtml();
                // The Russian pattern yields the weekday, day, month name and year, with a comma
                // after the weekday. Replace strips every comma in the finished title.
                titleForPdf = $"Меркурий — {anchor.ToString("dddd, dd MMMM yyyy", ru)}".Replace(",", "");
            }
            else if (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsSolarTabActive &&
                     AstronomyPanel.Solar is SolarPanel solar)
            {
                // The Solar panel takes the full DateTime rather than a DateOnly.
                solar.SetDate(anchor);
                textAll = solar.BuildExportText();
                htmlAll = solar.BuildExportHtml();
                titleForPdf = $"Солнце — {anchor.ToString("dddd, dd MMMM yyyy", ru)}".Replace(",", "");
            }
            else if (AstrologyPanel != null && AstrologyPanel.IsVisible)
            {
                // The astrology profile is built from the chart person's birth date.
                var prof = AstrologyHelper.CalculateProfile(birthDate);

                // The zodiac tab and the compatibility tab export the same combined
                // zodiac-plus-compatibility content. Any other astrology tab falls to the druid
                // tree export.
                if (AstrologyPanel.IsZodiacActive || AstrologyPanel.IsCompatActive)
                {
                    (string compatName, string compatBody) = AstrologyPanel.GetCompatibilityForCurrentZodiac();

                    // The description is added only when it has non-blank text, trimmed and
                    // followed by a blank line. An empty description therefore leaves no stray gap
                    // before the compatibility heading.
                    textAll = "Знак Зодиака: " + prof.Zodiac + "\n\n"
                              + (string.IsNullOrWhiteSpace(prof.ZodiacDescription) ? "" : prof.ZodiacDescription.Trim() + "\n\n")
                              + "Совместимость — " + compatName + "\n\n" + compatBody;

                    // Names are HTML-encoded here, while descriptions go through HtmlParagraphs. A
                    // null description or compatibility body is passed as an empty string.
                    string zodiacHtml = "<h2>Знак Зодиака: " + System.Net.WebUtility.HtmlEncode(prof.Zodiac) + "</h2>" +
                                        HtmlParagraphs(prof.ZodiacDescription ?? string.Empty);

                    string compatHtml = "<h2>Совместимость</h2><h3>" + System.Net.WebUtility.HtmlEncode(compatName) + "</h3>" +
                                        HtmlParagraphs(compatBody ?? string.Empty);

                    htmlAll = "<html><head><meta charset=\"utf-8\"></head><body>" + zodiacHtml + compatHtml + "</body></html>";
                    titleForPdf = "Зодиак и совместимость — " + personName;
                }
                else
                {
                    // Follows the same pattern as the zodiac text: the tree description is trimmed
                    // and omitted when blank. In that case the text ends after the tree line and a
                    // blank line.
                    textAll = "Друиды — дерево: " + prof.Tree + "\n\n" + (string.IsNullOrWhiteSpace(prof.TreeDescription) ? "" : prof.TreeDescription.Trim());
                    string druidsHtml = "<h2>Друиды</h2><h3>Дерево: " + System.Net.WebUtility.HtmlEncode(prof.Tree) + "</h3>" +
                                        HtmlParagraphs(prof.TreeDescription ?? string.Empty);

                    htmlAll = "<html><head><meta charset=\"utf-8\"></head><body>" + druidsHtml + "</body></html>";
                    titleForPdf = "Друиды — " + personName;
                }
            }
            else if (CompatibilityPanel != null && CompatibilityPanel.IsVisible)
            {
                // When the pair chart is not found, both names fall back to placeholders and both
                // birth dates to DateTime.MinValue. The figures are still computed from those
                // dates.
                var pair = compatibilityPanel?.FindControl<PairBiorhythmChart>("PairChart");
                string aName = pair?.PersonAName ?? "Персона A";
                string bName = pair?.PersonBName ?? "Персона B";
                // These are stored in fields, not locals, and stay set after the export.
                // IsPairCritical below reads them with the anchor and the period.
                this.aDob = pair?.PersonABirthDate ?? DateTime.MinValue;
                this.bDob = pair?.PersonBBirthDate ?? DateTime.MinValue;

                // Each rhythm is the mean of the two partners' values. For example, 0.8 and 0.2
                // give 0.5, which becomes 75% below.
                double a23 = (CompatCycleValue(anchor, this.aDob, 23) + CompatCycleValue(anchor, this.bDob, 23)) / 2.0;
                double a28 = (CompatCycleValue(anchor, this.aDob, 28) + CompatCycleValue(anchor, this.bDob, 28)) / 2.0;
                double a33 = (CompatCycleValue(anchor, this.aDob, 33) + CompatCycleValue(anchor, this.bDob, 33)) / 2.0;
                double a38 = (CompatCycleValue(anchor, this.aDob, 38) + CompatCycleValue(anchor, this.bDob, 38)) / 2.0;
                double d23 = (CompatCycleSlope(anchor, this.aDob, 23) + CompatCycleSlope(anchor, this.bDob, 23)) / 2.0;
                double d28 = (CompatCycleSlope(anchor, this.aDob, 28) + CompatCycleSlope(anchor, this.bDob, 28)) / 2.0;
                double d33 = (CompatCycleSlope(anchor, this.aDob, 33) + CompatCycleSlope(anchor, this.bDob, 33)) / 2.0;
                double d38 = (CompatCycleSlope(anchor, this.aDob, 38) + CompatCycleSlope(anchor, this.bDob, 38)) / 2.0;

                int p23 = CompatToPercent(a23);
                int p28 = CompatToPercent(a28);
                int p33 = CompatToPercent(a33);
                int p38 = CompatToPercent(a38);
                string s23 = CompatTrendArrow(d23);
                string s28 = CompatTrendArrow(d28);
                string s33 = CompatTrendArrow(d33);
                string s38 = CompatTrendArrow(d38);

                // This averages the already rounded percentages. For example, 50 + 30 + 10 + 80 =
                // 170, and 170 / 4 = 42.5, which rounds to 42, not 43.
                int avgConsistent = (int)Math.Round((p23 + p28 + p33 + p38) / 4.0);

                // Counts the days from each birth date to the anchor, using whole dates and adding
                // half a day so the sine is taken at the middle of the anchor day. For example, a
                // birth date 46 days before the anchor gives 46.5, and sin(2π·46.5/23) is
                // sin(4.04π), about 0.14.
                double tA = (anchor.Date - this.aDob.Date).TotalDays + 0.5;
                double tB = (anchor.Date - this.bDob.Date).TotalDays + 0.5;
                // These per-partner phases are used only for the critical-transition wording, to
                // tell whether the partners sit on opposite sides of zero or far apart. The
                // percentages and arrows come from the averaged values above.
                double phA23 = Math.Sin(2 * Math.PI * tA / 23.0);
                double phB23 = Math.Sin(2 * Math.PI * tB / 23.0);
                double phA28 = Math.Sin(2 * Math.PI * tA / 28.0);
                double phB28 = Math.Sin(2 * Math.PI * tB / 28.0);
                double phA33 = Math.Sin(2 * Math.PI * tA / 33.0);
                double phB33 = Math.Sin(2 * Math.PI * tB / 33.0);
                double phA38 = Math.Sin(2 * Math.PI * tA / 38.0);
                double phB38 = Math.Sin(2 * Math.PI * tB / 38.0);

                // IsPairCritical decides which rhythms get a line in the critical-transitions
                // block. Its result only selects wording and does not change the percentages.
                bool c23 = IsPairCritical(anchor, 23, this.aDob, this.bDob);
                bool c28 = IsPairCritical(anchor, 28, this.aDob, this.bDob);
                bool c33 = IsPairCritical(anchor, 33, this.aDob, this.bDob);
                bool c38 = IsPairCritical(anchor, 38, this.aDob, this.bDob);

                // CompatibilityAdvice receives the rhythm label, three phrasings for a rise, a
                // fall and a level state, the trend arrow and the mean value. The four results are
                // joined with newlines in the order 23, 28, 33, 38 days.
                string recText =
                      CompatibilityAdvice("Физический", "подъём — можно планировать совместные активные дела.", "спад — снизьте общую нагрузку и избегайте перегрузок.", "ровно — поддерживайте умеренный совместный режим.", s23, a23) + "\n" +
                      CompatibilityAdvice("Эмоциональный", "подъём — общение и совместное творчество заходят лучше.", "спад — делайте паузы в диалоге, не обостряйте спорные темы.", "ровно — решайте рутину спокойно, обсуждая важное без спешки.", s28, a28) + "\n" +
                      CompatibilityAdvice("Интеллектуальный", "подъём — беритесь за совместный анализ и сложные задачи.", "спад — оставьте сложное на другой день, проверяйте расчёты и формулировки вдвоём.", "ровно — подойдут привычные дела и уточнения деталей.", s33, a33) + "\n" +
                      CompatibilityAdvice("Интуитивный", "подъём — полезны совместные стратегические решения и тонкие переговоры.", "спад — ориентируйтесь на факты и понятные критерии для обоих.", "ровно — держите баланс логики и чутья в совместных решениях.", s38, a38);

                // The warning block is appended only if at least one rhythm is flagged, so a day
                // with no flags exports the four advice lines alone.
                if (c23 || c28 || c33 || c38)
                {
                    recText += "\n⚠️ Критические переходы:\n";

                    if (c23)
                    {
                        // A phase of exactly zero counts as non-negative. So phases 0.0 and -0.1
                        // are a sign mismatch, while 0.0 and 0.5 are not.
                        bool signMismatch = (phA23 >= 0) != (phB23 >= 0);
                        // Catches partners on the same side of zero but far apart. For example,
                        // 0.9 and 0.2 differ by 0.7, so the diverging wording is used.
                        bool bigGap = Math.Abs(phA23 - phB23) >= 0.6;
                        // The physical rhythm has a single fallback wording; unlike the other
                        // three, it does not look at the trend arrow.
                        recText += signMismatch || bigGap
                            ? "— Физический: уровни у партнёров расходятся — согласуйте темп и вид активности, избегайте перегрузок и соревновательности.\n"
                            : "— Физический: возможна смена полупериода — планируйте осторожно совместную активность.\n";
                    }

                    if (c28)
                    {
                        bool signMismatch = (phA28 >= 0) != (phB28 >= 0);
                        bool bigGap = Math.Abs(phA28 - phB28) >= 0.6;

                        // The shorter wording is chosen by comparing with the literal "▼", so it
                        // depends on CompatTrendArrow returning exactly that glyph for a falling trend.
                        recText += signMismatch || bigGap
                            ? "— Эмоциональный: уровни у партнёров расходятся — один на подъёме, другой на спаде. Больше терпения, мягкости и пауз; важные решения — без спешки.\n"
                            : (s28 == "▼"
                                ? "— Эмоциональный: перепады — больше мягкости и пауз в диалоге.\n"
                                : "— Эмоциональный: возможны перепады настроения — говорите мягче, делайте паузы, не обостряйте спорные темы.\n");
                    }

                    if (c33)
                    {
                        bool signMismatch = (phA33 >= 0) != (phB33 >= 0);
                        bool bigGap = Math.Abs(phA33 - phB33) >= 0.6;

                        // Uses the same rule as the emotional case. Diverging partners get the
                        // long wording; otherwise a falling arrow gives the short line, and any
                        // other arrow gives the longer one.
                        recText += signMismatch || bigGap
                            ? "— Интеллектуальный: расхождение концентрации — синхронизируйте план, договоритесь о простых общих шагах и проверках.\n"
                            : (s33 == "▼"
                                ? "— Интеллектуальный: идеи могут быть «сырыми» — договоритесь о простых шагах.\n"
                                : "— Интеллектуальный: идеи могут расходиться — проверяйте расчёты и формулировки, ищите консенсус по шагам.\n");
                    }

                    if (c38)
                    {
                        bool signMismatch = (phA38 >= 0) != (phB38 >= 0);
                        bool bigGap = Math.Abs(phA38 - phB38) >= 0.6;

                        // The intuitive rhythm makes the same choice, using its own 38-day phases
                        // and the arrow s38.
                        recText += signMismatch || bigGap
                            ? "— Интуитивный: различается «чутьё» — согласуйте критерии успеха, фиксируйте договорённости и проверяйте предположения фактами.\n"
                            : (s38 == "▼"
                                ? "— Интуитивный: неопределённость — держитесь фактов и критериев.\n"
                                : "— Интуитивный: растёт неопределённость — опирайтесь на факты и прозрачные критерии, избегайте «срывов на ощущениях».\n");
                    }
                }

                // Percentages and arrows are shown per rhythm, while the states lines apply
                // SignWord to the raw averaged value, not to the rounded percentage. Birth dates
                // use dd.MM.yyyy, so a pair that was not found shows 01.01.0001.
                textAll =
                    $"Пара:\n" +
                    $"A: {aName} — {this.aDob:dd.MM.yyyy}\n" +
                    $"B: {bName} — {this.bDob:dd.MM.yyyy}\n\n" +
                    $"Краткий обзор:\nСредняя согласованность: {avgConsistent}%\n\n" +
                    $"Показатели:\nФизический (23): {p23}%   {s23}\nЭмоциональный (28): {p28}%   {s28}\nИнтеллектуальный (33): {p33}%   {s33}\nИнтуитивный (38): {p38}%   {s38}\n\n" +
                    $"Состояния:\nФизический: {SignWord(a23)}\nЭмоциональный: {SignWord(a28)}\nИнтеллектуальный: {SignWord(a33)}\nИнтуитивный: {SignWord(a38)}\n";

                // TrimEnd drops the trailing newline left by the last critical line, and one
                // newline is added back, so the text ends with exactly one line break.
                textAll += "\nРекомендации:\n" + recText.TrimEnd() + "\n";

                // Every displayed value, including the arrows and state words, is HTML-encoded.
                // The recommendations go through CompatHtmlParagraphs with the same text as the
                // plain export.
                string htmlOverview =
                    $"<h2>Пара</h2><p>{System.Net.WebUtility.HtmlEncode(aName)} — {this.aDob:dd.MM.yyyy}</p><p>{System.Net.WebUtility.HtmlEncode(bName)} — {this.bDob:dd.MM.yyyy}</p>" +
                    $"<h2>Краткий обзор</h2><p>Средняя согласованность: {avgConsistent}%</p>" +
                    $"<h2>Показатели</h2>" +
                    $"<p>Физический (23): {p23}% {System.Net.WebUtility.HtmlEncode(s23)}</p>" +
                    $"<p>Эмоциональный (28): {p28}% {System.Net.WebUtility.HtmlEncode(s28)}</p>" +
                    $"<p>Интеллектуальный (33): {p33}% {System.Net.WebUtility.HtmlEncode(s33)}</p>" +
                    $"<p>Интуитивный (38): {p38}% {System.Net.WebUtility.HtmlEncode(s38)}</p>" +
                    $"<h2>Состояния</h2>" +
                    $"<p>Физический: {System.Net.WebUtility.HtmlEncode(SignWord(a23))}</p>" +
                    $"<p>Эмоциональный: {System.Net.WebUtility.HtmlEncode(SignWord(a28))}</p>" +
                    $"<p>Интеллектуальный: {System.Net.WebUtility.HtmlEncode(SignWord(a33))}</p>" +
                    $"<p>Интуитивный: {System.Net.WebUtility.HtmlEncode(SignWord(a38))}</p>" +
                    $"<h2>Рекомендации</h2>{CompatHtmlParagraphs(recText)}";

                htmlAll = $"<html><head><meta charset=\"utf-8\"></head><body>{htmlOverview}</body></html>";
                // Here Replace applies only to the formatted date, so commas inside the partners'
                // names are kept. In the other titles the whole string is stripped.
                titleForPdf = $"Согласованность — {aName} + {bName} — " + anchor.ToString("dddd, dd MMMM yyyy", ru).Replace(",", "");
            }
            else if (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsMoonTabActive &&
                     AstronomyPanel.Lunar is LunarPanel lunar)
            {
                // This branch is reached only when no earlier test matched, so the Moon tab is
                // exported only if neither astrology nor compatibility is visible.
                lunar.SetDate(anchor);
                textAll = lunar.BuildExportText();
                htmlAll = lunar.BuildExportHtml();
                titleForPdf = $"Луна — {anchor.ToString("dddd, dd MMMM yyyy", ru)}".Replace(",", "");
            }
            else if (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsBioTabActive &&
                     AstronomyPanel.Biosphere is BiosphereTab bio)
            {
                // Like the Mercury view, the biosphere tab takes a DateOnly anchor.
                bio.SetAnchorDate(DateOnly.FromDateTime(anchor));
                textAll = bio.BuildExportText();
                htmlAll = bio.BuildExportHtml();

                // The title names the model from the current AppSettings value. The suggested file
                // name below reads the same setting but uses the words Helio or Geo.
                var modelText = (BioRhythmApp.Helpers.AppSettings.BiosphereCalculationModel == BioRhythmApp.Helpers.AppSettings.BiosphereModel.Heliocentric) ? "Гелиоцентрическая" : "Геоцентрическая";
                titleForPdf = $"Биосфера Земли ({modelText}) — {anchor.ToString("dddd, dd MMMM yyyy", ru)}".Replace(",", "");
            }
            else if (chart.Mode == BiorhythmChart.BiorhythmMode.Secondary)
            {
                // A new day-info window is constructed and loaded only to produce the export text
                // and HTML; this code never displays it.
                var dayInfo = new DayInfoSecondaryWindow();
                dayInfo.LoadDayInfo(personName, birthDate, anchor);
                textAll = dayInfo.BuildExportText();
                htmlAll = dayInfo.BuildExportHtml();
                // Replace covers the whole string here, so commas in the person's name are removed
                // too.
                titleForPdf = $"Ментальные ритмы — {anchor.ToString("dddd, dd MMMM yyyy", ru)} — {personName}".Replace(",", "");
            }
            else
            {
                // This is the default case, the primary biorhythm chart. Its PDF later goes to
                // GenerateEnhancedPdfReport with the person's data, and the title built here is
                // not passed to it.
                var dayInfo = new DayInfoWindow();
                dayInfo.LoadDayInfo(personName, birthDate, anchor);
                textAll = dayInfo.BuildExportText();
                htmlAll = dayInfo.BuildExportHtml();
                titleForPdf = $"{anchor.ToString("dddd, dd MMMM yyyy", ru)} — {personName}".Replace(",", "");
            }

            // The picker lists the choices in this order, so PDF comes first. The chosen filter
            // does not decide the format; the extension of the returned name does.
            var fileTypes = new List<FilePickerFileType>
    {
        new("PDF") { Patterns = new[] { "*.pdf" } },
        new("HTML") { Patterns = new[] { "*.html", "*.htm" } },
        new("Текст") { Patterns = new[] { "*.txt" } }
    };

            // The nested conditions test the tabs in a different order from the content chain
            // above: Mercury, Moon, Biosphere, Solar, then astrology, compatibility and chart
            // mode. The astrology case uses IsDruidsActive rather than the zodiac and
            // compatibility flags. The pair names are looked up again through FindControl with the
            // same placeholder fallbacks.
            string suggestedFileName =
                (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsMercuryTabActive)
                    ? $"Меркурий — {anchor:yyyy-MM-dd}.pdf"
                    : ((AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsMoonTabActive)
                        ? $"Луна — {anchor:yyyy-MM-dd}.pdf"
                        : ((AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsBioTabActive)
                            ? $"Биосфера Земли ({(BioRhythmApp.Helpers.AppSettings.BiosphereCalculationModel == BioRhythmApp.Helpers.AppSettings.BiosphereModel.Heliocentric ? "Helio" : "Geo")}) — {anchor:yyyy-MM-dd}.pdf"
                            : ((AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsSolarTabActive)
                                ? $"Солнце — {anchor:yyyy-MM-dd}.pdf"
                                : ((AstrologyPanel != null && AstrologyPanel.IsVisible)
                                    ? (AstrologyPanel.IsDruidsActive ? $"Друиды — {personName}.pdf" : $"Зодиак и совместимость — {personName}.pdf")
                                    : ((CompatibilityPanel != null && CompatibilityPanel.IsVisible)
                                        ? $"Согласованность — {anchor:yyyy-MM-dd} — {(compatibilityPanel?.FindControl<PairBiorhythmChart>("PairChart")?.PersonAName ?? "Персона A")} + " +
                                          $"{(compatibilityPanel?.FindControl<PairBiorhythmChart>("PairChart")?.PersonBName ?? "Персона B")}.pdf"
                                        : ((chart != null && chart.Mode == BiorhythmChart.BiorhythmMode.Secondary)
                                            ? $"Ментальные ритмы — {anchor:yyyy-MM-dd} — {personName}.pdf"
                                            : $"Биоритмы — {anchor:yyyy-MM-dd} — {personName}.pdf"))))));

            // A blank setting leaves the start folder to the picker. A path that cannot be
            // resolved, or whose lookup throws, is treated the same way.
            IStorageFolder? defaultFolder = null;
            if (!string.IsNullOrWhiteSpace(BioRhythmApp.Helpers.AppSettings.DefaultExportFolder))
            {
                try { defaultFolder = await StorageProvider.TryGetFolderFromPathAsync(BioRhythmApp.Helpers.AppSettings.DefaultExportFolder!); } catch { defaultFolder = null; }
            }

            // Only the suggested name and the start folder vary with the view; the dialog title
            // and the file-type list are the same for every export.
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Сохранить отчёт",
                FileTypeChoices = fileTypes,
                SuggestedFileName = suggestedFileName,
                SuggestedStartLocation = defaultFolder
            });
            // Cancelling ends the handler before any temporary image exists, so nothing needs
            // cleaning up.
            if (file is null) return;

            // The lower-cased extension selects the writer: .pdf first, then .html or .htm.
            // Anything else, including a name with no extension, is written as plain text.
            var ext = (Path.GetExtension(file.Name) ?? string.Empty).ToLowerInvariant();

            // mercuryPath is reused for the biosphere scheme image. Each path stays null for
            // images the current view does not make, and the PDF generators receive those nulls as
            // they are.
            string? mainPath = null, mercuryPath = null, moonPath = null, zodiacPath = null;
            // If any rendering here fails, the export continues without the images not yet made;
            // those already made stay set, so the report holds them and the finally deletes them.
            try
            {
                if (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsMercuryTabActive &&
                    AstronomyPanel.Mercury is MercuryView mercuryView)
                {
                    // The plot and the scheme are rendered offscreen at the fixed sizes passed
                    // here rather than taken from the on-screen controls.
                    mainPath = mercuryView.SavePlotPngTempOffscreen(1600, 360);
                    mercuryPath = mercuryView.SaveSchemePngTempOffscreen(1400, 280);
                }
                else if (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsMoonTabActive &&
                         AstronomyPanel.Lunar is LunarPanel lunarPanel)
                {
                    mainPath = lunarPanel.SavePlotPngTempOffscreen(1600, 360);
                    // The moon glyph is rendered as a 96 by 96 image and passed to the moon report
                    // separately as moonPath.
                    moonPath = lunarPanel.SaveGlyphPngTempOffscreen(96, 96);
                }
                else if (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsBioTabActive &&
                         AstronomyPanel.Biosphere is BiosphereTab biosphereTab)
                {
                    mainPath = biosphereTab.SavePlotPngTempOffscreen(1600, 360);
                    mercuryPath = biosphereTab.SaveSchemePngTempOffscreen(1100, 260);
                }
                else if (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsSolarTabActive &&
                         AstronomyPanel.Solar is SolarPanel solarPanel)
                {
                    mainPath = solarPanel.SaveChartPngTempOffscreen(1600, 560);
                }
                else if (AstrologyPanel != null && AstrologyPanel.IsVisible)
                {
                    {
                        // The zodiac icon is chosen from the chart person's birth date. It is
                        // rendered on every astrology tab, but only the zodiac PDF receives it.
                        zodiacPath = SaveZodiacIconPngTemp(AstrologyHelper.GetZodiacByDate(birthDate), 96);
                    }
                }
                else if (CompatibilityPanel != null && CompatibilityPanel.IsVisible)
                {
                    var pair = compatibilityPanel?.FindControl<PairBiorhythmChart>("PairChart");
                    // A missing pair chart leaves mainPath null, and the compatibility PDF is then
                    // generated without a chart image.
                    if (pair != null)
                        mainPath = pair.SaveChartPngTemp(1100, 800);
                }
                else
                {
                    // The same chart call covers both primary and secondary modes; the mode
                    // matters only when the PDF generator is chosen.
                    mainPath = chart.SaveChartPngTemp(1100, 800);
                }
            }
            catch { }

            // The outer try exists for its finally, which removes the temporary images after
            // success, after a reported error, or when a message box itself throws.
            try
            {
                try
                {
                    // Every format, PDF included, is written through the picker's stream.
                    await using var stream = await file.OpenWriteAsync();

                    // The PDF branch repeats the view tests of the image stage, so each generator
                    // receives the images rendered for its own view.
                    if (ext == ".pdf")
                    {
                        if (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsMercuryTabActive)
                        {
                            // The Mercury, Moon, Biosphere and Solar reports take the prepared
                            // title and text plus their images. The Solar report gets only the
                            // main chart.
                            GenerateMercuryPdfReport(stream, titleForPdf, textAll, mainPath, mercuryPath);
                        }
                        else if (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsMoonTabActive)
                        {
                            GenerateMoonPdfReport(stream, titleForPdf, textAll, mainPath, moonPath);
                        }
                        else if (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsBioTabActive)
                        {
                            GenerateBiospherePdfReport(stream, titleForPdf, textAll, mainPath, mercuryPath);
                        }
                        else if (AstronomyPanel != null && AstronomyPanel.IsVisible && AstronomyPanel.IsSolarTabActive)
                        {
                            GenerateSolarPdfReport(stream, titleForPdf, textAll, mainPath);
                        }
                        else if (AstrologyPanel != null && AstrologyPanel.IsVisible)
                        {
                            // The astrology PDF builds its own fields from the birth date through
                            // AstrologyHelper instead of reusing textAll or the profile built
                            // earlier.
                            string zodiacName = AstrologyHelper.GetZodiacByDate(birthDate);
                            string zodiacDesc = AstrologyHelper.GetZodiacDescription(zodiacName);

                            string baseTemperament = AstrologyHelper.GetTemperamentByZodiac(zodiacName);
                            string accent = AstrologyHelper.GetTemperamentAccentPhrase(zodiacName);
                            // The accent phrase is appended after a space only when it is not
                            // blank; otherwise the base temperament stands alone.
                            string zodiacTemperament = string.IsNullOrWhiteSpace(accent) ? baseTemperament : ($"{baseTemperament} {accent}");

                            string zodiacPsyche = AstrologyHelper.GetPsycheTypeByZodiac(zodiacName);
                            var foundation = AstrologyHelper.GetFoundationByZodiac(zodiacName);

                            // The druid report receives the tree and its description, but no image
                            // and none of the zodiac values computed above.
                            if (AstrologyPanel.IsDruidsActive)
                            {
                                string tree = AstrologyHelper.GetDruidTreeByDate(birthDate);
                                string treeDesc = AstrologyHelper.GetTreeDescription(tree);

                                GenerateAstrologyDruidsPdfReport(
                                    stream,
                                    titleForPdf,
                                    personName,
                                    birthDate,
                                    tree,
                                    treeDesc);
                            }
                            else
                            {
                                // The compatibility pair is fetched again from the panel for the
                                // PDF, as in the content stage.
                                var (compatName, compatBody) = AstrologyPanel.GetCompatibilityForCurrentZodiac();

                                GenerateAstrologyZodiacPdfReport(
                                    stream,
                                    titleForPdf,
                                    personName,
                                    birthDate,
                                    zodiacName,
                                    zodiacTemperament,
                                    zodiacPsyche,
                                    zodiacDesc,
                                    zodiacPath,
                                    foundation.dominant,
                                    foundation.stage,
                                    foundation.overrideTemperament,
                                    foundation.notes,
                                    compatName,
                                    compatBody);
                            }
                        }
                        else if (CompatibilityPanel != null && CompatibilityPanel.IsVisible)
                        {
                            // The PDF recomputes the pair figures from the chart's birth dates,
                            // held in the locals a and b, rather than reading the aDob and bDob
                            // fields set earlier.
                            var pair = compatibilityPanel?.FindControl<PairBiorhythmChart>("PairChart");
                            string aName = pair?.PersonAName ?? "Персона A";
                            string bName = pair?.PersonBName ?? "Персона B";
                            DateTime a = pair?.PersonABirthDate ?? DateTime.MinValue;
                            DateTime b = pair?.PersonBBirthDate ?? DateTime.MinValue;

                            double a23v = (CompatCycleValue(anchor, a, 23) + CompatCycleValue(anchor, b, 23)) / 2.0;
                            double a28v = (CompatCycleValue(anchor, a, 28) + CompatCycleValue(anchor, b, 28)) / 2.0;
                            double a33v = (CompatCycleValue(anchor, a, 33) + CompatCycleValue(anchor, b, 33)) / 2.0;
                            // The 38-day mean is taken from the sine of whole days since each
                            // birth date, written out inline rather than through CompatCycleValue.
                            double a38v = (Math.Sin(2 * Math.PI * (anchor.Date - a.Date).TotalDays / 38.0) + Math.Sin(2 * Math.PI * (anchor.Date - b.Date).TotalDays / 38.0)) / 2.0;

                            int p23 = CompatToPercent(a23v);
                            int p28 = CompatToPercent(a28v);
                            int p33 = CompatToPercent(a33v);
                            int p38 = CompatToPercent(a38v);
                            // Percentages are averaged after rounding, as in the content stage.
                            int avg = (int)Math.Round((p23 + p28 + p33 + p38) / 4.0);

                            string s23 = CompatTrendArrow((CompatCycleSlope(anchor, a, 23) + CompatCycleSlope(anchor, b, 23)) / 2.0);
                            string s28 = CompatTrendArrow((CompatCycleSlope(anchor, a, 28) + CompatCycleSlope(anchor, b, 28)) / 2.0);
                            string s33 = CompatTrendArrow((CompatCycleSlope(anchor, a, 33) + CompatCycleSlope(anchor, b, 33)) / 2.0);
                            string s38 = CompatTrendArrow((CompatCycleSlope(anchor, a, 38) + CompatCycleSlope(anchor, b, 38)) / 2.0);

                            GenerateCompatibilityPdfReport(
                                stream,
                                titleForPdf,
                                aName, a, bName, b, anchor,
                                p23, s23, p28, s28, p33, s33, p38, s38, avg,
                                mainPath);
                        }
                        else if (chart.Mode == BiorhythmChart.BiorhythmMode.Secondary)
                        {
                            GenerateSecondaryPdfReport(stream, titleForPdf, textAll, mainPath);
                        }
                        else
                        {
                            // The primary chart report receives the person's name and dates
                            // directly instead of titleForPdf.
                            GenerateEnhancedPdfReport(stream, personName, birthDate, anchor, textAll, mainPath);
                        }
                    }
                    else if (ext is ".html" or ".htm")
                    {
                        // A StreamWriter created without an encoding argument writes UTF-8 without
                        // a byte order mark, which matches the meta charset in the HTML. Disposing
                        // it at the end of this block flushes the text before the success message.
                        using var sw = new StreamWriter(stream);
                        await sw.WriteAsync(htmlAll);
                    }
                    else
                    {
                        using var sw = new StreamWriter(stream);
                        await sw.WriteAsync(textAll);
                    }

                    // The message shows the local path of the picked file and is reached only
                    // after the chosen writer has finished.
                    var message = new MessageBoxStandardParams
                    {
                        ContentTitle = "Готово",
                        ContentMessage = $"Файл сохранён:\n{file.Path.LocalPath}",
                        ButtonDefinitions = ButtonEnum.Ok,
                        Icon = MsBox.Avalonia.Enums.Icon.Success
                    };
                    await MessageBoxManager.GetMessageBoxStandard(message).ShowAsync();
                }
                catch (Exception ioError)
                {
                    // Any exception from opening, generating, writing or the success box ends here
                    // and shows its message. The target file is not removed.
                    var err = new MessageBoxStandardParams
                    {
                        ContentTitle = "Ошибка",
                        ContentMessage = $"Не удалось сохранить файл:\n{ioError.Message}",
                        ButtonDefinitions = ButtonEnum.Ok,
                        Icon = MsBox.Avalonia.Enums.Icon.Error
                    };
                    await MessageBoxManager.GetMessageBoxStandard(err).ShowAsync();
                }
            }
            finally
            {
                // Each temporary image is deleted on its own and deletion errors are ignored, so
                // one file that cannot be deleted does not stop removal of the others.
                if (!string.IsNullOrEmpty(mainPath) && File.Exists(mainPath)) { try { File.Delete(mainPath); } catch { } }
                if (!string.IsNullOrEmpty(mercuryPath) && File.Exists(mercuryPath)) { try { File.Delete(mercuryPath); } catch { } }
                if (!string.IsNullOrEmpty(moonPath) && File.Exists(moonPath)) { try { File.Delete(moonPath); } catch { } }
                if (!string.IsNullOrEmpty(zodiacPath) && File.Exists(zodiacPath)) { try { File.Delete(zodiacPath); } catch { } }
            }
        }
    }
}
