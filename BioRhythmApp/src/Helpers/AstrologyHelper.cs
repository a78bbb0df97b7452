/*
 * Turns a birth date into a profile of Russian-language labels and texts. A zodiac sign and a tree
 * sign come from day-and-month tables. Temperament, psyche type, element and a fixed foundation
 * tuple are then derived from the sign. Long sign descriptions are read once from JSON assets into
 * static fields, and the built-in switch texts are the fallback. BuildAnalyticalSummary searches
 * the lowercased sign description for lexicon stems to set six boolean flags, lets the analytical
 * rules asset override the base temperament and add notes, and joins the resulting lines into one
 * string. Each asset is loaded on first use, and a failed load is replaced by an empty set that is
 * not retried.
 */
using System;
using System.Text.Json;
using System.Collections.Generic;
using Avalonia.Platform;
using System.Linq;

namespace BioRhythmApp.Helpers
{
    /// <summary>
    /// Apart from three lazily filled caches the class holds no state. The string keys passed
    /// between its methods are the exact Russian names returned by GetZodiacByDate and
    /// GetDruidTreeByDate. Every switch compares them ordinally, so a sign or tree spelled
    /// differently in one place silently falls to that method's default branch.
    /// </summary>
    public static class AstrologyHelper
    {
        /// <summary>
        /// Maps a sign name to its long description read from zodiac_texts.json. Null means not yet
        /// loaded. After the first attempt it is never null again; if the asset was missing or
        /// unreadable it holds an empty dictionary, and GetZodiacDescription then falls back to its
        /// built-in texts.
        /// </summary>
        private static IReadOnlyDictionary<string, string>? _zodiacLongTexts;

        /// <summary>
        /// Each list holds substrings that are searched for in the lowercased description. A key
        /// that is present with a non-empty list replaces the built-in stems for that flag
        /// entirely; the two sets are not merged.
        /// </summary>
        private static Dictionary<string, List<string>>? _analyticalLexicon; // keys: will, emotion, mind, intro, extra, publicRole
        /// <summary>
        /// Stored as a cloned root so that it outlives the JsonDocument it was parsed from. After
        /// loading it always has a value, an empty object if the asset fails, so rule lookups
        /// simply find no properties.
        /// </summary>
        private static JsonElement? _analyticalRules; // parsed analytical_rules.json

        /// <summary>
        /// Loads the zodiac texts at most once. The null check at the top short-circuits every
        /// later call, including calls after a failed load, because failure also leaves a non-null
        /// dictionary.
        /// </summary>
        private static void EnsureZodiacTextsLoaded()
        {
            if (_zodiacLongTexts != null) return;
            try
            {
                // The avares URI addresses an Avalonia resource embedded under the BioRhythm
                // assembly name. The stream is disposed at the end of the try block, after
                // deserialisation has read it.
                using var stream = AssetLoader.Open(new Uri("avares://BioRhythm/Assets/astro/zodiac_texts.json"));
                // Deserialize returns null when the JSON is the literal null. The ?? keeps the
                // field non-null so that the load is not repeated.
                _zodiacLongTexts = JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? new Dictionary<string, string>();
            }
            catch
            {
                // Any failure, such as a missing asset, malformed JSON or a non-string value in
                // the object, leaves an empty dictionary. Callers then see no asset texts instead
                // of an exception.
                _zodiacLongTexts = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Loads the lexicon and the rules independently. Each has its own null check and its own
        /// catch, so a broken rules file still leaves a usable lexicon, and the reverse also holds.
        /// </summary>
        private static void EnsureAnalyticalConfigLoaded()
        {
            if (_analyticalLexicon == null)
            {
                try
                {
                    using var stream = AssetLoader.Open(new Uri("avares://BioRhythm/Assets/astro/analytical_lexicon.json"));
                    // A literal null in the asset gives an empty lexicon. LexiconStems then finds
                    // no keys, and every flag uses its built-in stems.
                    _analyticalLexicon = JsonSerializer.Deserialize<Dictionary<string, List<string>>>(stream)
                        ?? new Dictionary<string, List<string>>();
                }
                catch { _analyticalLexicon = new Dictionary<string, List<string>>(); }
            }
            if (_analyticalRules == null)
            {
                try
                {
                    using var stream = AssetLoader.Open(new Uri("avares://BioRhythm/Assets/astro/analytical_rules.json"));
                    // The document is disposed when this block ends, so the root is cloned into a
                    // standalone element before it is kept in the static field.
                    using var doc = JsonDocument.Parse(stream);
                    _analyticalRules = doc.RootElement.Clone();
                }
                catch { _analyticalRules = JsonDocument.Parse("{ }").RootElement.Clone(); }
            }
        }

        /// <summary>
        /// Looks a sign up in the asset texts, first by exact key and then by a case-insensitive
        /// scan. A key whose value is empty or whitespace counts as absent, so the built-in
        /// description is used instead. Returns false with text empty when the table is empty, when
        /// nothing matches, or when any exception occurs.
        /// </summary>
        private static bool TryGetZodiacTextFromAssets(string sign, out string text)
        {
            // Set first so that text is empty on every false return, including the one from the
            // catch.
            text = string.Empty;
            try
            {
                EnsureZodiacTextsLoaded();
                // An empty table means the asset gave nothing usable. Returning false here skips
                // the linear scan below.
                if (_zodiacLongTexts == null || _zodiacLongTexts.Count == 0) return false;
                if (_zodiacLongTexts.TryGetValue(sign, out var value) && !string.IsNullOrWhiteSpace(value))
                {
                    text = value;
                    return true;
                }
                // Fallback: case-insensitive key match
                foreach (var kv in _zodiacLongTexts)
                {
                    // Reached only when the exact lookup failed or found a blank value. The first
                    // entry in the dictionary's enumeration order that matches without regard to
                    // case wins; for example, a request for "овен" can return the text stored
                    // under "Овен".
                    if (string.Equals(kv.Key, sign, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(kv.Value))
                    {
                        text = kv.Value;
                        return true;
                    }
                }
                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// Builds the whole profile from the day and month of birthDate; the year and time of day
        /// play no part. Temperament and foundation are both derived from the sign. In
        /// GetFoundationByZodiac the override temperament always equals the plain one and the notes
        /// are always empty, so TemperamentByFoundation matches Temperament and FoundationNotes is
        /// empty.
        /// </summary>
        public static AstrologyProfile CalculateProfile(DateTime birthDate)
        {
            // GetZodiacByDate covers every day of the year, so the sign here is always one of the
            // twelve names that the other switches recognise.
            string zodiac = GetZodiacByDate(birthDate);
            string tree = GetDruidTreeByDate(birthDate);
            string temperament = GetTemperamentByZodiac(zodiac);
            string psycheType = GetPsycheTypeByZodiac(zodiac);
            var foundation = GetFoundationByZodiac(zodiac);
            return new AstrologyProfile
            {
                Zodiac = zodiac,
                Tree = tree,
                Temperament = temperament,
                PsycheType = psycheType,
                FoundationDominant = foundation.dominant,
                AstralStage = foundation.stage,
                TemperamentByFoundation = foundation.overrideTemperament,
                FoundationNotes = foundation.notes,
                ZodiacDescription = GetZodiacDescription(zodiac),
                TreeDescription = GetTreeDescription(tree)
            };
        }

        /// <summary>
        /// Produces a multi-line summary for a sign name. It loads the lexicon and rules, computes
        /// the foundation, sets six flags by stem search in the sign's description, picks a base
        /// temperament, applies per-sign override rules and chooses an accent. It then derives the
        /// volition and intellect lines and assembles the paragraphs. The flags depend on whatever
        /// text GetZodiacDescription returns, so editing the asset or the built-in descriptions
        /// changes the result for that sign.
        /// </summary>
        public static string BuildAnalyticalSummary(string zodiac)
        {
            // Returns the lexicon list for key when it exists and is non-empty; otherwise it
            // returns a fresh list of the built-in stems. An empty list in the asset therefore
            // falls back to the defaults instead of switching the flag off.
            List<string> LexiconStems(string key, string[] fallback)
            {
                if (_analyticalLexicon != null && _analyticalLexicon.TryGetValue(key, out var list) && list != null && list.Count > 0)
                    return list;
                return new List<string>(fallback);
            }

            // An ordinal, case-sensitive substring test that stops at the first hit. The
            // description is lowercased but the stems are not, so a lexicon stem that contains
            // capital letters never matches.
            bool ContainsAny(string src, IEnumerable<string> subs)
            {
                foreach (var s in subs)
                    if (src.Contains(s, StringComparison.Ordinal)) return true;
                return false;
            }

            // This has to run before the first call to LexiconStems below. Otherwise LexiconStems sees a null lexicon
            // and every flag uses the built-in stems.
            EnsureAnalyticalConfigLoaded();

            // Collects the addNote texts from matched override rules. They are appended after all
            // other paragraphs, and a note identical to the communication line stops that line
            // from being added on its own.
            var notes = new List<string>();
            // base
            var (dominant, stage, _, foundationNotes) = GetFoundationByZodiac(zodiac);
            // Lowercased once so that the all-lowercase built-in stems can be matched ordinally.
            // The text may come from zodiac_texts.json or from the built-in switch.
            var desc = GetZodiacDescription(zodiac).ToLowerInvariant();
            // Each flag is true when the description contains at least one stem for its key. The
            // flags feed the override conditions, the accent choice, the volition rule, the
            // intellect line and the public-role line.
            bool hasWill = ContainsAny(desc, LexiconStems("will", new[] { "вынослив", "терпени", "дисциплин", "упорств", "цель", "шаг за шагом", "ответствен", "воля" }));
            bool hasEmotion = ContainsAny(desc, LexiconStems("emotion", new[] { "чувствител", "эмоцион", "обидчив", "радост", "страсть", "пережив" }));
            // The "ум " stem carries a trailing space. It matches "ум" followed by a space, as in
            // the built-in Козерог text "Ум развитый", which is lowercased to "ум развитый". It
            // does not match "ума", "умом", or "ум" before a comma or at the end of the text, but
            // it does match any word ending in "ум" before a space.
            bool hasMind = ContainsAny(desc, LexiconStems("mind", new[] { "ум ", "интеллект", "логик", "структур", "планир", "стратег", "рационал" }));
            bool hasIntro = ContainsAny(desc, LexiconStems("intro", new[] { "замкнут", "сдержан", "уединен", "интроверт", "скрытн" }));
            bool hasExtra = ContainsAny(desc, LexiconStems("extra", new[] { "впечатлен", "общител", "экстраверт", "ярк", "креатив", "коммуник" }));
            // This flag only decides whether a communication line is added when the paragraphs are
            // assembled.
            bool hasPublicRole = ContainsAny(desc, LexiconStems("publicRole", new[] { "государствен", "политик", "администратор", "управлен", "деятель", "госслуж", "официальн" }));

            // Maps the foundation back to a temperament. G without GF and astral gives Меланхолик,
            // GF and astral gives Холерик, GF and ether gives Сангвиник, and any remaining G with
            // ether gives Флегматик. The !GF test is needed because "Полное (GF)" also contains
            // "G". Every stage from GetFoundationByZodiac contains "G" and every dominant is one
            // of the two bodies, so the final GetTemperamentByZodiac branch is not reached. A
            // known sign gets back its own temperament; an unknown one (Смешанный, ether, G) ends
            // as Флегматик.
            string baseTemperament = stage.Contains("G") && !stage.Contains("GF") && string.Equals(dominant, "Астральное тело", StringComparison.Ordinal) ? "Меланхолик" : stage.Contains("GF") && string.Equals(dominant, "Астральное тело", StringComparison.Ordinal) ? "Холерик" : stage.Contains("GF") && string.Equals(dominant, "Эфирное тело", StringComparison.Ordinal) ? "Сангвиник" : stage.Contains("G") && string.Equals(dominant, "Эфирное тело", StringComparison.Ordinal) ? "Флегматик" : GetTemperamentByZodiac(zodiac);

            // By-sign lexicon-derived notes/overrides
            try
            {
                // Applies rules.bySign[zodiac].overrideBaseTypeWhen, an array of items whose allOf
                // lists flag names. Every item is evaluated in order, and several can match. Each
                // match can replace baseTemperament, so the last one wins, and can also append a
                // note. Any exception, such as a non-object item or a non-string condition, is
                // swallowed; it stops the remaining items but keeps whatever earlier items
                // changed.
                if (_analyticalRules.HasValue)
                {
                    var root = _analyticalRules.Value;
                    // The sign name is used as a JSON property name and matched exactly and
                    // case-sensitively, so rule keys must spell the sign as GetZodiacByDate
                    // returns it.
                    if (root.TryGetProperty("bySign", out var bySign) && bySign.ValueKind == JsonValueKind.Object && bySign.TryGetProperty(zodiac, out var signRule) && signRule.ValueKind == JsonValueKind.Object)
                    {
                        if (signRule.TryGetProperty("overrideBaseTypeWhen", out var overrides) && overrides.ValueKind == JsonValueKind.Array)
                        {
                            foreach (var item in overrides.EnumerateArray())
                            {
                                // An item without an allOf array is unconditional: ok stays true,
                                // and its setBase and addNote both apply.
                                bool ok = true;
                                if (item.TryGetProperty("allOf", out var allOf) && allOf.ValueKind == JsonValueKind.Array)
                                {
                                    foreach (var cond in allOf.EnumerateArray())
                                    {
                                        var key = cond.GetString();
                                        // Null or empty condition names are skipped and leave ok
                                        // unchanged.
                                        if (string.IsNullOrEmpty(key)) continue;
                                        // ANDs in the named flag. An unknown name maps to ok
                                        // itself, so it neither fails nor satisfies the item. For
                                        // example, allOf ["will", "typo"] with hasWill true still
                                        // matches.
                                        ok &= key switch
                                        {
                                            "will" => hasWill,
                                            "emotion" => hasEmotion,
                                            "mind" => hasMind,
                                            "intro" => hasIntro,
                                            "extra" => hasExtra,
                                            "publicRole" => hasPublicRole,
                                            _ => ok
                                        };
                                        // Stops at the first false condition; the conditions after
                                        // it are not read.
                                        if (!ok) break;
                                    }
                                }
                                // setBase may be any string. A value outside the four temperament
                                // names is printed as it is, and no accent is chosen for it below.
                                if (ok && item.TryGetProperty("setBase", out var setBase) && setBase.ValueKind == JsonValueKind.String)
                                    baseTemperament = setBase.GetString() ?? baseTemperament;
                                // Notes are added in rule order and may repeat here. Repeats are
                                // removed only when the paragraphs are assembled.
                                if (ok && item.TryGetProperty("addNote", out var addNote) && addNote.ValueKind == JsonValueKind.String)
                                    notes.Add(addNote.GetString() ?? string.Empty);
                            }
                        }
                    }
                }
            }
            catch { }

            // Natural accent by base temperament
            string? accent = null;
            // Uses baseTemperament after rule overrides. The chosen word is placed between "с" and
            // "акцентом" in the first paragraph; without an accent the shorter form is used.
            if (string.Equals(baseTemperament, "Меланхолик", StringComparison.Ordinal))
            {
                // Will takes priority over extra. With both flags set the accent is
                // флегматическому, giving "Обобщённо: Меланхолик с флегматическому акцентом.";
                // with only extra it is сангвиническому; with neither there is no accent.
                if (hasWill) accent = "флегматическому"; else if (hasExtra) accent = "сангвиническому";
            }
            else if (string.Equals(baseTemperament, "Сангвиник", StringComparison.Ordinal))
            {
                // A Сангвиник base derived from the foundation always has an ether dominant. The
                // холерическому branch therefore fires only when a setBase rule turned an astral
                // GF sign, one of the Холерик signs, into Сангвиник and the mind-without-extra
                // test failed.
                if (hasMind && !hasExtra) accent = "флегматическому"; else if (stage.Contains("GF") && string.Equals(dominant, "Астральное тело", StringComparison.Ordinal)) accent = "холерическому";
            }
            else if (string.Equals(baseTemperament, "Флегматик", StringComparison.Ordinal))
            {
                // A Флегматик base derived from the foundation has stage G. The сангвиническому
                // branch therefore needs a setBase override on a GF sign whose description lacks
                // the emotion flag.
                if (hasEmotion) accent = "меланхолическому"; else if (stage.Contains("GF")) accent = "сангвиническому";
            }
            else if (string.Equals(baseTemperament, "Холерик", StringComparison.Ordinal))
            {
                // Will takes priority here as well: a Холерик with both will and mind gets
                // флегматическому, with only mind сангвиническому, and with neither no accent. Any
                // other base value, including a custom setBase string, leaves accent null.
                if (hasWill) accent = "флегматическому"; else if (hasMind) accent = "сангвиническому";
            }

            // Supporting analytical signals via rules
            string volitionLine = string.Empty;
            // With the current GetFoundationByZodiac, an ether dominant means a Сангвиник or
            // Флегматик sign or an unknown name, and GF means a Сангвиник or Холерик sign.
            bool foundationEther = string.Equals(dominant, "Эфирное тело", StringComparison.Ordinal);
            bool foundationAstral = string.Equals(dominant, "Астральное тело", StringComparison.Ordinal);
            bool foundationHasGF = stage.Contains("GF", System.StringComparison.Ordinal);
            bool applyVolition = false;
            // Reads rules.global.volitionDominatesWhen. Each of its three parts is optional, and a
            // missing or non-array list counts as passing. Any exception, for example a number
            // inside the foundation list, is caught and leaves the rule unapplied.
            try
            {
                if (_analyticalRules.HasValue)
                {
                    var root = _analyticalRules.Value;
                    if (root.TryGetProperty("global", out var globalRules) && globalRules.ValueKind == JsonValueKind.Object &&
                        globalRules.TryGetProperty("volitionDominatesWhen", out var rule) && rule.ValueKind == JsonValueKind.Object)
                    {
                        // Passes when no foundation array is given. Otherwise it passes only when
                        // an entry equals the dominant body name exactly, so an empty array never
                        // passes.
                        bool foundationOk = !rule.TryGetProperty("foundation", out var foundationList) || foundationList.ValueKind != JsonValueKind.Array || foundationList.EnumerateArray().Any(e => string.Equals(e.GetString(), dominant, StringComparison.Ordinal));
                        // Only the entries "will" and "mind" can succeed, each one only when its
                        // flag is set. Any other entry is ignored, and an empty array fails.
                        bool textOk = !rule.TryGetProperty("textFlags", out var textFlagList) || textFlagList.ValueKind != JsonValueKind.Array || textFlagList.EnumerateArray().Any(e =>
                        {
                            // GetString returns null for a JSON null entry, which matches neither
                            // name. A number or object entry throws, and the catch below handles
                            // it.
                            var s = e.GetString();
                            return (s == "will" && hasWill) || (s == "mind" && hasMind);
                        });
                        // The forbid flag counts only when it is the JSON literal true. It blocks
                        // on the GF stage alone, whichever body is dominant.
                        bool blockOnGF = rule.TryGetProperty("forbidWhenAstralGF", out var forbidFlag) && forbidFlag.ValueKind == JsonValueKind.True;
                        // All three conditions must hold. Even when the rule does not apply, the
                        // will line can still come from the other two tests below.
                        if (foundationOk && textOk && !(blockOnGF && foundationHasGF)) applyVolition = true;
                    }
                }
            }
            catch { applyVolition = false; }

            // Picks the volition line in priority order. Because foundationEther alone is enough,
            // every Сангвиник or Флегматик sign gets the will line whatever its flags are.
            // Example: a Холерик sign (astral, GF) with no applicable global rule fails the first
            // test, because GF cancels hasWill, and then meets the second test through GF, giving
            // "Эмоции преобладают.".
            if (applyVolition || (foundationEther) || (hasWill && !foundationHasGF))
            {
                volitionLine = "Воля преобладает над эмоциями.";
            }
            else if (foundationAstral && (foundationHasGF || (hasEmotion && !hasWill)))
            {
                volitionLine = "Эмоции преобладают.";
            }
            else
            {
                // Reached only for an astral G foundation, one of the Меланхолик signs, when the
                // global rule did not apply and neither the will nor the emotion flag is set.
                volitionLine = "Баланс воли и эмоций.";
            }
            string intellectLine = string.Empty;
            // Contains("F") is ordinal. For the two stage strings in GetFoundationByZodiac it is
            // true exactly when the stage is GF, because the Cyrillic letters of the G stage hold
            // no Latin F. The line therefore appears for every GF sign and for any sign whose
            // description sets the mind flag.
            if (hasMind || stage.Contains("F") || foundationHasGF)
            {
                intellectLine = "Интеллектуальный профиль: структурный, стратегический";
            }

            // Paragraph order is fixed: formula, volition, intellect, foundation notes,
            // communication, then rule notes. The list is also used for duplicate checks in the
            // last step, and the result is joined with a space followed by a newline, without
            // headings.
            var paragraphs = new List<string>();
            // 1) Basic formula (single-line)
            paragraphs.Add(accent != null ? $"Обобщённо: {baseTemperament} с {accent} акцентом." : $"Обобщённо: {baseTemperament}.");

            // 2) Then concise lines
            if (!string.IsNullOrWhiteSpace(volitionLine)) paragraphs.Add(volitionLine);
            // volitionLine is always one of three non-empty strings, so the check above always
            // passes. intellectLine stays empty unless it was set above, and its text has no full
            // stop of its own, so "." is appended here.
            if (!string.IsNullOrWhiteSpace(intellectLine)) paragraphs.Add(intellectLine + ".");
            // With the current GetFoundationByZodiac, foundationNotes is always empty, so this
            // paragraph is not added.
            if (!string.IsNullOrWhiteSpace(foundationNotes)) paragraphs.Add(foundationNotes);

            // 3) Public role accent
            if (hasPublicRole)
            {
                // The intro flag selects the longer variant, which adds a clause about inner
                // restraint.
                var communicationLine = hasIntro ? "Коммуникация: высокая (официальная), при внутренней сдержанности." : "Коммуникация: высокая (официальная).";
                // Skipped when a rule note has exactly the same text. That note then supplies the
                // line in the final step, so it appears once, in note order.
                if (!notes.Contains(communicationLine)) paragraphs.Add(communicationLine);
            }

            // 4) Add any remaining notes from overrides
            if (notes.Count > 0)
            {
                foreach (var n in notes)
                {
                    // Blank notes, and any note equal to an existing paragraph, are dropped. Each
                    // note that is added joins paragraphs, so a note produced by two rules appears
                    // only once.
                    if (!string.IsNullOrWhiteSpace(n) && !paragraphs.Contains(n)) paragraphs.Add(n);
                }
                notes.Clear();
            }

            // Single string with separators only, no labels/titles
            return string.Join(" \n", paragraphs);
        }

        /// <summary>
        /// Maps a sign to a foundation through its temperament, so signs that share a temperament
        /// share a tuple. Сангвиник gives ether and GF, Флегматик gives ether and G, Меланхолик
        /// gives astral and G, and Холерик gives astral and GF. The returned override temperament
        /// is always the input temperament, and notes is always empty. BuildAnalyticalSummary tests
        /// these stage strings with Contains("G"), Contains("GF") and Contains("F"), so changing
        /// their Latin markers changes its results.
        /// </summary>
        public static (string dominant, string stage, string overrideTemperament, string notes) GetFoundationByZodiac(string zodiac)
        {
            // Per methodology: force matrix by TEMPERAMENT (not raw zodiac)
            var temperament = GetTemperamentByZodiac(zodiac);
            string dominant;
            string stage;
            string overrideTemp;     // one of: Холерик, Сангвиник, Меланхолик, Флегматик
            string notes = string.Empty;
            switch (temperament)
            {
                // Example: Близнецы maps to Сангвиник, which gives ether and Полное (GF);
                // BuildAnalyticalSummary then recovers Сангвиник from GF with ether.
                case "Сангвиник": dominant = "Эфирное тело"; stage = "Полное (GF)"; overrideTemp = "Сангвиник"; break;
                case "Флегматик": dominant = "Эфирное тело"; stage = "Нижнеастральное (G)"; overrideTemp = "Флегматик"; break;
                case "Меланхолик": dominant = "Астральное тело"; stage = "Нижнеастральное (G)"; overrideTemp = "Меланхолик"; break;
                case "Холерик": dominant = "Астральное тело"; stage = "Полное (GF)"; overrideTemp = "Холерик"; break;
                // An unknown sign arrives here as Смешанный. It gets ether and G and keeps
                // Смешанный as its override temperament.
                default: dominant = "Эфирное тело"; stage = "Нижнеастральное (G)"; overrideTemp = temperament; break;
            }
            return (dominant, stage, overrideTemp, notes);
        }

        /// <summary>
        /// Uses only the day and month. The twelve ranges are tested in order and together cover
        /// every day of every month, including 29 February (Рыбы), so the Не определён fallback is
        /// not reached for a valid DateTime. The boundaries must stay aligned with
        /// GetZodiacDateRange. Example: 22 June fails the Близнецы test (day &lt;= 21) and matches
        /// Рак.
        /// </summary>
        public static string GetZodiacByDate(DateTime birthDate)
        {
            int day = birthDate.Day;
            int month = birthDate.Month;
            if ((month == 3 && day >= 21) || (month == 4 && day <= 20)) return "Овен";
            if ((month == 4 && day >= 21) || (month == 5 && day <= 20)) return "Телец";
            if ((month == 5 && day >= 21) || (month == 6 && day <= 21)) return "Близнецы";
            if ((month == 6 && day >= 22) || (month == 7 && day <= 22)) return "Рак";
            if ((month == 7 && day >= 23) || (month == 8 && day <= 23)) return "Лев";
            if ((month == 8 && day >= 24) || (month == 9 && day <= 23)) return "Дева";
            if ((month == 9 && day >= 24) || (month == 10 && day <= 23)) return "Весы";
            if ((month == 10 && day >= 24) || (month == 11 && day <= 22)) return "Скорпион";
            if ((month == 11 && day >= 23) || (month == 12 && day <= 21)) return "Стрелец";
            // The only range that wraps the year end: 22–31 December together with 1–20 January.
            if ((month == 12 && day >= 22) || (month == 1 && day <= 20)) return "Козерог";
            if ((month == 1 && day >= 21) || (month == 2 && day <= 19)) return "Водолей";
            if ((month == 2 && day >= 20) || (month == 3 && day <= 20)) return "Рыбы";
            return "Не определён";
        }

        /// <summary>
        /// Exact, case-sensitive match on the twelve names; anything else, including a lowercase
        /// name, yields Смешанный. Козерог maps to Сангвиник, while Телец and Дева, the other earth
        /// signs in GetZodiacElement, map to Флегматик. GetFoundationByZodiac and
        /// BuildAnalyticalSummary both build on this mapping.
        /// </summary>
        public static string GetTemperamentByZodiac(string zodiac)
        {
            return zodiac switch
            {
                "Овен" => "Холерик",
                "Телец" => "Флегматик",
                "Близнецы" => "Сангвиник",
                "Рак" => "Меланхолик",
                "Лев" => "Холерик",
                "Дева" => "Флегматик",
                "Весы" => "Сангвиник",
                "Скорпион" => "Холерик",
                "Стрелец" => "Сангвиник",
                "Козерог" => "Сангвиник",
                "Водолей" => "Сангвиник",
                "Рыбы" => "Меланхолик",
                _ => "Смешанный" // should not normally be hit
            };
        }

        /// <summary>
        /// Returns a fixed phrase for each sign that does not depend on the accent
        /// BuildAnalyticalSummary computes. Unknown names give an empty string.
        /// </summary>
        public static string GetTemperamentAccentPhrase(string zodiac)
        {
            // Natural accent by zodiac
            return zodiac switch
            {
                "Овен" => "с сангвиническими чертами",
                "Телец" => "с сангвиническими чертами",
                "Близнецы" => "с меланхолическими чертами",
                "Рак" => "с флегматическими чертами",
                "Лев" => "с сангвиническими чертами",
                "Дева" => "с меланхолическими чертами",
                "Весы" => "с флегматическими чертами",
                "Скорпион" => "с меланхолическими чертами",
                "Стрелец" => "с холерическими чертами",
                "Козерог" => "с флегматическими чертами",
                "Водолей" => "с меланхолическими чертами",
                "Рыбы" => "с сангвиническими чертами",
                _ => string.Empty
            };
        }

        /// <summary>
        /// The Козерог check is case-insensitive and runs before the element lookup, which would
        /// otherwise return the earth type. Every other sign goes through GetZodiacElement, whose
        /// match is case-sensitive, so "овен" yields Смешанный профиль while "козерог" still gets
        /// the special text.
        /// </summary>
        public static string GetPsycheTypeByZodiac(string zodiac)
        {
            if (string.Equals(zodiac, "Козерог", StringComparison.OrdinalIgnoreCase))
                return "Волевой, стратегический, целеустремлённый";
            var element = GetZodiacElement(zodiac);
            return element switch
            {
                "Огонь" => "Экстраверт, интуитивно-волевой",
                "Воздух" => "Экстраверт, интеллектуально-коммуникативный",
                "Земля" => "Интроверт, сенсорно-практический",
                "Вода" => "Интроверт, эмоционально-интуитивный",
                _ => "Смешанный профиль"
            };
        }

        // Helpers for UI
        public static string GetZodiacElement(string zodiac)
        {
            // Each sign belongs to exactly one of four triads. Unrecognised names give Неизвестно,
            // which GetPsycheTypeByZodiac turns into its mixed-profile text.
            return zodiac switch
            {
                "Овен" or "Лев" or "Стрелец" => "Огонь",
                "Весы" or "Водолей" or "Близнецы" => "Воздух",
                "Дева" or "Козерог" or "Телец" => "Земля",
                "Рыбы" or "Рак" or "Скорпион" => "Вода",
                _ => "Неизвестно"
            };
        }

        /// <summary>
        /// Both arguments are ignored, and every call returns the empty string.
        /// </summary>
        public static string GetTemperamentAccentNote(string zodiac, string baseTemperament)
        {
            // No explanatory note is produced.
            return string.Empty;
        }

        // Helpers for UI descriptions (optional use in UI)
        public static string GetZodiacDateRange(string zodiac)
        {
            // Display strings whose boundaries are the same as the day-and-month tests in
            // GetZodiacByDate. An unknown name gives an empty string.
            return zodiac switch
            {
                "Овен" => "21 марта — 20 апреля",
                "Телец" => "21 апреля — 20 мая",
                "Близнецы" => "21 мая — 21 июня",
                "Рак" => "22 июня — 22 июля",
                "Лев" => "23 июля — 23 августа",
                "Дева" => "24 августа — 23 сентября",
                "Весы" => "24 сентября — 23 октября",
                "Скорпион" => "24 октября — 22 ноября",
                "Стрелец" => "23 ноября — 21 декабря",
                "Козерог" => "22 декабря — 20 января",
                "Водолей" => "21 января — 19 февраля",
                "Рыбы" => "20 февраля — 20 марта",
                _ => ""
            };
        }

        /// <summary>
        /// A known sign gets a newly allocated array on each call, so changes a caller makes are
        /// not seen by later calls. An unknown name gets the shared zero-length array. The lists
        /// hold four to six traits.
        /// </summary>
        public static string[] GetZodiacTraits(string zodiac)
        {
            return zodiac switch
            {
                "Овен" => new[] { "Энергичность", "Инициативность", "Лидерство", "Решительность" },
                "Телец" => new[] { "Устойчивость", "Прагматичность", "Надёжность", "Верность", "Выдержка" },
                "Близнецы" => new[] { "Коммуникабельность", "Любознательность", "Гибкость", "Остроумие", "Предприимчивость" },
                "Рак" => new[] { "Чувствительность", "Заботливость", "Интуиция", "Деликатность", "Душевная теплота" },
                "Лев" => new[] { "Уверенность", "Щедрость", "Творческое самовыражение", "Благородство" },
                "Дева" => new[] { "Аналитичность", "Порядок", "Служение делу", "Тактичность", "Самоограничение" },
                "Весы" => new[] { "Дипломатичность", "Стремление к балансу", "Эстетичность", "Бескорыстие", "Любезность" },
                "Скорпион" => new[] { "Глубина", "Страсть", "Проницательность", "Ответственность", "Последовательность" },
                "Стрелец" => new[] { "Оптимизм", "Свобода", "Философичность", "Чувство справедливости", "Доброжелательность" },
                "Козерог" => new[] { "Амбициозность", "Ответственность", "Дисциплина", "Стратегичность", "Выносливость", "Основательность" },
                "Водолей" => new[] { "Оригинальность", "Независимость", "Идеи будущего", "Дружелюбие", "Исполнительность" },
                "Рыбы" => new[] { "Мечтательность", "Сочувствие", "Вдохновение", "Сострадание", "Сердечность" },
                _ => Array.Empty<string>()
            };
        }

        /// <summary>
        /// Uses the day and month only. The four single-day or two-day trees are checked first, and
        /// each fills the gap between two neighbouring ranges; for example, 21 March lies between
        /// Липа, ending 20 March, and Орешник, starting 22 March. Every other tree has two periods
        /// about six months apart, such as Пихта on 2–11 January and 5–14 July. Every day of the
        /// year is covered, so the final Яблоня return is not reached for a valid date.
        /// </summary>
        public static string GetDruidTreeByDate(DateTime birthDate)
        {
            int day = birthDate.Day;
            int month = birthDate.Month;
            if (month == 3 && day == 21) return "Дуб";
            if (month == 6 && day == 24) return "Берёза";
            if (month == 9 && day == 23) return "Маслина";
            // Covers 21 and 22 December, between Инжир, which ends on 20 December, and Яблоня,
            // which starts on 23 December.
            if (month == 12 && day >= 21 && day <= 22) return "Бук";
            // Wraps the year end: 23 December to 1 January, plus 25 June to 4 July.
            if ((month == 12 && day >= 23) || (month == 1 && day <= 1) || (month == 6 && day >= 25) || (month == 7 && day <= 4)) return "Яблоня";
            if ((month == 1 && day >= 2 && day <= 11) || (month == 7 && day >= 5 && day <= 14)) return "Пихта";
            if ((month == 1 && day >= 12 && day <= 24) || (month == 7 && day >= 15 && day <= 25)) return "Вяз";
            if ((month == 1 && day >= 25) || (month == 2 && day <= 3) || (month == 7 && day >= 26) || (month == 8 && day <= 4)) return "Кипарис";
            if ((month == 2 && day >= 4 && day <= 8) || (month == 8 && day >= 5 && day <= 13)) return "Тополь";
            if ((month == 2 && day >= 9 && day <= 18) || (month == 8 && day >= 14 && day <= 23)) return "Каркас";
            // The February test is open-ended (day >= 19), so 29 February in a leap year is Сосна.
            if ((month == 2 && day >= 19) || (month == 8 && day >= 24) || (month == 9 && day <= 2)) return "Сосна";
            if ((month == 3 && day >= 1 && day <= 10) || (month == 9 && day >= 3 && day <= 12)) return "Ива";
            if ((month == 3 && day >= 11 && day <= 20) || (month == 9 && day >= 13 && day <= 22)) return "Липа";
            if ((month == 3 && day >= 22 && day <= 31) || (month == 9 && day >= 24 && day <= 30) || (month == 10 && day <= 3)) return "Орешник";
            if ((month == 4 && day >= 1 && day <= 10) || (month == 10 && day >= 4 && day <= 13)) return "Рябина";
            if ((month == 4 && day >= 11 && day <= 20) || (month == 10 && day >= 14 && day <= 23)) return "Клён";
            if ((month == 4 && day >= 21 && day <= 30) || (month == 10 && day >= 24 && day <= 31) || (month == 11 && day <= 2)) return "Орех";
            if ((month == 5 && day >= 1 && day <= 14) || (month == 11 && day >= 3 && day <= 11)) return "Жасмин";
            if ((month == 5 && day >= 15 && day <= 24) || (month == 11 && day >= 12 && day <= 21)) return "Каштан";
            // Both periods cross a month boundary: 25 May to 3 June and 22 November to 1 December.
            if ((month == 5 && day >= 25) || (month == 6 && day <= 3) || (month == 11 && day >= 22) || (month == 12 && day <= 1)) return "Ясень";
            if ((month == 6 && day >= 4 && day <= 13) || (month == 12 && day >= 2 && day <= 11)) return "Граб";
            if ((month == 6 && day >= 14 && day <= 23) || (month == 12 && day >= 12 && day <= 20)) return "Инжир";
            return "Яблоня";
        }

        /// <summary>
        /// Prefers the asset text for the sign. The built-in switch is used when the asset failed
        /// to load or has no non-blank entry for the sign under any casing. Unknown signs end at
        /// Описание недоступно. BuildAnalyticalSummary searches this text for stems, so its wording
        /// decides the flags.
        /// </summary>
        public static string GetZodiacDescription(string sign)
        {
            if (TryGetZodiacTextFromAssets(sign, out var txt)) return txt;
            // The built-in texts are one-line sketches, except Козерог, which carries a long
            // multi-paragraph text with its own heading and date range.
            return sign switch
            {
                "Овен" => "Овен — энергичный, инициативный, стремится к лидерству. День благоприятен для активных действий.",
                "Телец" => "Телец — устойчивый, ценит комфорт и стабильность. День для укрепления позиций.",
                "Близнецы" => "Близнецы — общительные, любознательные, легко переключаются. День для общения и новых идей.",
                "Рак" => "Рак — чувствительный, заботливый, склонен к самоанализу. День для внутренней гармонии.",
                "Лев" => "Лев — уверенный, яркий, любит быть в центре внимания. День для проявления лидерства.",
                "Дева" => "Дева — аналитичная, практичная, стремится к порядку. День для планирования и анализа.",
                "Весы" => "Весы — дипломатичные, стремятся к балансу. День для гармонии и эстетики.",
                "Скорпион" => "Скорпион — глубокий, интуитивный, страстный. День для трансформации и прозрения.",
                "Стрелец" => "Стрелец — оптимистичный, философский, любит свободу. День для обучения и путешествий.",
                "Козерог" => "КОЗЕРОГ\n(22 декабря — 20 января)\nЗНАК ЗЕМЛИ. Под покровительством Сатурна. Характер упрямый. Ум развитый, КОЗЕРОГ — самый выносливый и стойкий из всех знаков Зодиака как физически, так и морально. Скрытый, втайне честолюбивый, он живёт реальной действительностью, умеет и любит работать. Успех манит его с необычайной силой. Шаг за шагом, ступенька за ступенькой он идёт к цели, преодолевая все препятствия с огромным терпением и невероятным упорством. Ничто не может обескуражить КОЗЕРОГА и заставить его свернуть с пути.\n\nКОЗЕРОГ ещё в юности ставит перед собой цель и готов всю жизнь следовать ей. То же самое и в работе — КОЗЕРОГ автоматизирует её заранее, намечает схему, разрабатывает детали, наводит порядок, чтобы потом не тратить время на мелочи. Это великолепный работник во всех областях промышленности, талантливый государственный деятель.\n\nРождённые под этим знаком почти всегда окружены уважением, но с ними трудно по-настоящему сблизиться, ибо они замкнуты, их невозможно вызвать на откровенность. КОЗЕРОГ любит традицию, респектабельность, стабильность. Он не принимает решений без определённой цели, ему несвойственны импульсивность и риск. Несмотря на кажущееся высокомерие, в душе он страдает от своей изоляции и хотел бы завоевать симпатии окружающих. Часто по характеру он чувствителен и застенчив, но старательно это скрывает. Его гордость становится для него источником откровенного страдания.\n\nКОЗЕРОГ обладает блестящим умом и великолепной памятью, но ему угрожает опасность консерватизма и педантизма. Он может быть хорошим администратором, инженером, учёным, политиком, экономистом.\n\nВторая половина его жизни обычно благоприятнее первой. Женится он, как правило, поздно, если вообще решается вступить в брак. Этот знак порождает большинство холостяков.\n\nЖЕНЩИНА-КОЗЕРОГ, рождённая под этим знаком, обладает характерной чертой: её красота и обаяние с годами не уменьшаются, а возрастают, и в возрасте 35 лет она нравится больше, чем в 18. Но ухаживать за ней нелегко, она всегда воздвигает барьер между собой и поклонниками. Это тип женщины, очень любящей свою независимость. Они хорошие секретари, директора, учителя, врачи. Подобно мужчине-КОЗЕРОГУ, женщины этого знака серьёзны и не прощают обиду и измену.",
                "Водолей" => "Водолей — оригинальный, независимый, мыслит нестандартно. День для креативных решений.",
                "Рыбы" => "Рыбы — мечтательные, интуитивные, эмоциональные. День для вдохновения и творчества.",
                _ => "Описание недоступно"
            };
        }

        /// <summary>
        /// Exact, case-sensitive lookup by tree name. Every name GetDruidTreeByDate returns has an
        /// entry, including the ё spellings "Берёза" and "Клён", and any other name gives Описание
        /// недоступно. The long texts start with an uppercase heading and the tree's dates in
        /// parentheses, and end with a line listing the sign's traits.
        /// </summary>
        public static string GetTreeDescription(string tree)
        {
            return tree switch
            {
                "Берёза" => "БЕРЁЗА\n(24.06)\n\nГибкая и аристократичная, лёгкая, милая в совместной жизни.\nПользуясь успехом, никогда не злоупотребляет ничьей любезностью и умеет быть деликатной и сдержанной, не навязывает своих симпатий и настроения, не требует ничего и ничего не желает.\n\nСкромна до пуританства, но всегда элегантна, без всякого морализирования. Полна чувства меры и терпимости, не выносит одного — вульгарности. Роскошь и любая показуха ей чужды. Нет в ней и тени снобизма. Охотнее всего жила бы в деревне, но может привыкнуть к любому месту, только бы иметь возможность спокойно работать. Несмотря на изящную внешность, БЕРЁЗА вырастает в труде и любит трудиться.\n\nЕё скромный и деликатный характер определяет её склонность к любви со спокойным течением. Сентиментальна, не боится чувств слишком страстных. Бывает лояльна и верна, умеет создать дома атмосферу уюта и домашнего счастья. Случается, что в супружеские связи вступает несколько опрометчиво, но никогда не жалеет о своём выборе.\nЧерта, наиболее отличительная для БЕРЁЗЫ, — интеллигентность. Сила её воображения и изобретательность поистине не имеют границ. Работу всегда воспринимает творчески. Умение творчески мыслить и претворить свою мысль в жизнь, соединённое с её работоспособностью, открывает перед ней все двери.\n\nНесмотря на то что может заниматься любым видом деятельности, наибольших успехов добивается в области искусства. Малообщительна, и это её единственный недостаток. Светская жизнь, контакты с влиятельными людьми не привлекают её внимания. БЕРЁЗА часто бывает счастлива. Она так мало требует от жизни — достаточно ей близкого сердца и хорошей библиотеки.\n\nЧерты рождённых под знаком БЕРЁЗЫ: мягкость характера, синтез, интуиция, фантазия.",
                "Дуб" => "ДУБ\n(21.03)\n\nПолон жизни, силы и красоты, не имеющей в себе ничего хрупкого. Движения величественны и полны достоинства, будят в людях уважение своим солидным видом. Абсолютно здоров, что в его случае очень важно, так как не переносит слабости и болезней, а вид крови может привести его к обмороку.\n\nОчень важен, но его смелость происходит не столько от его духовных качеств, сколько от чрезмерной гордости. Не хочет, чтобы его считали трусом и, предупреждая острые обстоятельства, реагирует резче, чем требуется. Выдержанный и волевой, не имеет привычки отходить от ранее принятого решения и, как правило, всегда добивается поставленной цели. Но его неуступчивость имеет также плохие стороны: ДУБ не умеет быть гибким, и его непримиримость доставляет ему хлопоты.\n\nДобился бы многого, если бы смог хоть немного быть дипломатом. Сам он более чем независим. Не переносит никаких ограничений, и его действия часто граничат с произволом. Тем не менее он уважает мнение и независимость других. Приветлив и гостеприимен, верен в дружбе, но не всегда бывает таким в любви. Представляет собой существо непостоянное, жертву очередных увлечений, уверенного, что «теперь это уже навсегда». В браке может со временем остепениться.\n\nПрочно стоящий на ногах, как бы вросший в своё окружение, продолжает и развивает сложившиеся ситуации. Не стремится к переменам и с недовольством принимает изменения, вызванные действиями других.\n\nОн консерватор. Несмотря на то что время от времени способен на бескорыстные поступки, всегда помнит о своей выгоде и всё внимание концентрирует на личных проблемах. Чужая жизнь его не интересует.\n\nПоглощают его конкретные дела, мыслит ясно и по-деловому, является человеком действия, не лишён интуиции. Относится к числу людей, которые независимо от обстоятельств всегда «остаются при своих интересах». Обычно своим близким он обеспечивает жизнь в полном достатке.\n\nЧерты рожденных под знаком ДУБА: решительность, точность в поступках, практический ум, реализм, наблюдательность, организаторские способности.",
                "Ива" => "ИВА\n(01.03-10.03; 03.09-12.09)\n\nСо своей песенной меланхолической красотой ИВА весьма привлекательна и своеобразна. Даже если только видимость определяет основу ее прелести (особенно если ИВА — женщина), ощущаешь в ней нечто таинственное. Она полна неясных мыслей, неосознанных желаний, которые порой и сама не может определить.\n\nОчень чувствительна, любит солнечное тепло, пребывание у воды. Реагирует на все запахи и вкусы. Как никто другой, может использовать минутные радости и не отказывает себе ни в одной из них. Не следует верить внешней кротости ИВЫ. Вопреки ей, она деловита и решительна, хорошо знает, чего хочет. Никогда никому ничего не навязывает, поскольку в ней развито чувство уважения к другим и нет желания командовать.\n\nИмеется в ней нечто от поэта. Ее меланхоличные сентенции по поводу приближающейся осени и быстротекущей жизни не следует принимать слишком серьезно и считать проявлением пессимизма. ИВА бывает весьма трудным партнером, так как не обладает способностью к быстрой адаптации и не любит компромиссов.\n\nЕе беззащитность и беспомощность — зачастую только тактика. Временами для развлечения, а иногда и для личной выгоды она блестяще умеет разыгрывать из себя слабое существо. Вообще же в жизни умеет себя великолепно защитить.\n\nВ чувствах скорее романтична, чем сентиментальна. Любит чувственные удовольствия, вносит в них поэтическую окраску. ИВА не любит чувств будничных, бесцветных. Она обладает артистическими способностями, интуицией и богатым воображением. Иногда бывает неплохим психологом, что при определенной проницательности позволяет ей угадывать чужие мысли и желания. Ее жизнь могла бы протекать совершенно спокойно, если бы не чрезмерное влечение к любовным страданиям. Однако не следует принимать всерьез ее жалобы: чувства, не прикрашенные страданиями, не ценятся ею.\n\nЧерты рожденных под знаком ИВЫ: интуиция, богатое воображение.",
                "Орех" => "ОРЕХ\n(21.04-30.04; 24.10-02.11)\n\nЕстественность в его глазах не является достоинством. Он заботится о стиле, тонких и изысканных манерах, в действительности же он просто робок. ОРЕХ часто состоит из противоречий, бывает капризным, агрессивным, эгоистичным. Но он также гостеприимен, вежлив, смел в замыслах.\n\nОн может быть как лояльным и верным, так и непостоянным. Никогда не известно, как он поступит в том или ином случае и как с ним обращаться. Без всяких оснований дарит и лишает своей дружбы и любви. Иногда сам любит страдать и с удовольствием заставляет страдать других. Ему надо обязательно усложнять ситуацию. Мучимый потребностью проявления своей исключительности, ревнивый и привередливый, ОРЕХ не отличается уравновешенностью. Если любишь его или состоишь с ним в дружеских отношениях, будешь постоянно подвержен неожиданностям. Займись им, если чувствуешь, что сможешь противостоять его влиянию, в противном случае он целиком подчинит тебя своей воле.\n\nВ жизни умеет быть великолепным стратегом. Хорошо оценивает последствия своих намерений, решается на весьма коварные действия, не позволяет сдерживать себя излишним угрызениям совести.\n\nЧасто покоряет окружающих быстротой действий. Однако встречаются и ОРЕХИ-тихони.\n\nСтремится, чтобы его жизнь не была обыденной. Не боится риска, не старается нравиться, не признает компромиссов, не ходит протоптанными дорожками. У ОРЕХА бывает много друзей, а равно и много врагов. Считает, что рассчитывать может только на себя самого. Заботится о сохранении собственной независимости и обособленности. Иногда бывает особой, которую нельзя не заметить и с которой приходится считаться.\n\nЧерты рожденных под знаком ОРЕХА: решительность, наблюдательность, организаторские способности.",
                "Рябина" => "РЯБИНА\n(01.04-10.04; 04.10-13.10)\n\nЗа хрупкой внешностью скрывается необычайно стойкая натура. Мила и обаятельна, а по легкой походке можно узнать ее издалека. Улыбка почти не покидает ее лица не столько из-за внутренней веселости, сколько благодаря самоконтролю. Умеет подчеркнуть собственные достоинства, любит хорошо одеваться. Обладает хорошим вкусом.\n\nБыстро привыкает к изменениям обстановки. Любит доставлять ближним радость, даже в ущерб себе. Не эгоистична, но несколько эгоцентрична. Самостоятельна, но иногда позволяет поставить себя в зависимое положение. Стремится, однако, жить самостоятельной жизнью. Большое чувство ответственности заставляет ее чувствовать себя виновной за все происходящее (комплекс вины). Контакты с ней трудны, а взаимоотношения сложны. Ей недостает простоты.\n\nЕе отличают чувствительность к внешним воздействиям, любовь к прекрасному, лояльность и приветливость. На нее всегда можно положиться. Иногда бывает наивна и позволяет себя эксплуатировать. В любви дает много, но и требует многого. Постоянно проверяет чувство. Ее нельзя обманывать.\n\nРЯБИНА не продаст. Ее личная жизнь очень богата. Полна забот о завтрашнем дне. Предусмотрительна, что часто наводит на мысль о супружеских связях с ней. Очень умна и часто весьма эффектна. Случается, что некоторые свои планы не реализует, погрязнув в будничных делах.\n\nЧерты рожденных под знаком РЯБИНЫ: чуткость, ум, фантазия, склонность к синтезу, интуиция, воображение.",
                "Клён" => "КЛЕН\n(11.04-20.04; 14.10-23.10)\n\nАккуратный, ухоженный, иногда даже малость кокетливый. Часто бывает там, где наиболее интересно. Следит за модой. Не принадлежит к числу заурядных личностей. Полон энергии и бодрости, неутомим КЛЕН, как говорят, всегда на высоте положения. Его можно причислить к индивидуалистам. Хотя по своей природе КЛЕН сдержан и несмел, он может принимать самые рискованные решения, в основе которых лежит не столько материальный фактор, сколько жизненный интерес.\n\nНе любит засиживаться дома, охотно узнает новых людей. Имеет дар вызывать людей на откровенность. Но не следует опасаться, если что-то ему поведал — он никогда не осуждает чужих поступков и не болтает о чужих секретах.\n\nОбычно бывает полон планов, зачастую необычных, экстравагантных. Любит всевозможные новинки, с энтузиазмом защищает всякие новые идеи, но сам редко реализует собственные проекты. Это, однако, не мешает ему получать удовлетворение от своих широких горизонтов.\n\nЕсть в нем и капля цинизма. Он не любит и не боится общественного мнения. Напротив, ему нравится, чтобы о нем говорили.\n\nВ любви он сложен. Идет удивительными и непредвиденными дорогами. Но это не означает, что он не сможет найти счастья, если встретит партнера с аналогичным мышлением и вкусом. Ум имеет ясный и проницательный. Несмотря на то, что полон проблем, не лишен ни воображения, ни интуиции. Одним словом, характер многосторонний.\n\nЧерты рожденных под знаком КЛЕНА: живой характер, чувство юмора, способность к дедукции, аналитический склад ума.",
                "Яблоня" => "ЯБЛОНЯ\n(23.12-01.01; 25.06-04.07)\n\nРедко бывает высокой, радует глаз, много в ней симпатичного, хорошо сложена, много обаяния и сердечности. Внушает мысль о любви даже тогда, когда о ней сама и не думает (что случается редко).\n\nЯБЛОНЯ - дерево очень сентиментальное, чувствительное. Любовь интересует ее как теоретически, так, безусловно, и практически. Зачастую решается на замужество, не испытывая к партнеру больших чувств (ЯБЛОНЯ - дерево весьма разностороннее), однако это не означает окончательного отказа от любви и чувств.\n\nЕсли она случайно встретит партнера, соответствующего ее духу и вкусу, то их супружество будет блаженством, ЯБЛОНЯ всегда верна в любви (как в свободной, так и в супружеской) до позднего возраста.\n\nБескорыстна, нерасчетлива, легко поддается на обман. Отдала бы собственную рубашку, поделилась бы последним куском хлеба. При всем этом, однако ЯБЛОНЯ не простушка. Не думая о завтрашнем дне, она живет со дня на день, временами делает долги и забывает о них, что вообще для нее естественно.\n\nОна полный фантазии философ, радующийся жизни и не желающий никого ни удивлять, ни убеждать.\n\nНе принимайте ее, однако, за существо легкомысленное. Интеллигентная, вдумчивая и логичная, ЯБЛОНЯ имеет склонность к науке.\n\nЧитает все, что относится к интересующей ее области. Сумма ее знаний на удивление велика, но она не старается никого изумить, просто читает все для того, чтобы удовлетворить свою любознательность. Научные теории, как видно, интересуют ее в такой же степени, как и хорошая кухня. Предпочитает удовольствия этого мира блаженству в мире ином.\n\nЛюбит разнообразие в эмоциональной сфере. Монотонное счастье без изъяна навевает скуку. Следует знать, что эта непосредственная девушка или симпатичный парень любит время от времени что-то усложнять в своей жизни.\n\nЧерты родившихся под знаком ЯБЛОНИ: сердечность, интеллектуальность, задумчивость, логика, аналитический ум.",
                "Пихта" => "ПИХТА\n(02.01-11.01; 05.07-14.07)\n\nКрасивая скорее холодной, строгой красотой, любит старинные украшения, а также пригашенные лампы, запах духов, старые вещи и полные величия праздники. Капризна и не всегда легка в общении и совместной жизни. Развито чувство обособленности, поэтому часто ощущает себя одинокой, даже в большом коллективе. Мало поддается постороннему влиянию, однако редко высказывает свое мнение, не отличается большой разговорчивостью и веселостью. Очень горда, настойчива в достижении поставленных целей.\n\nВ любви редко удовлетворена. Требовательна и несговорчива.\n\nВсегда хочет много получать от жизни, так как знает о своих достоинствах, и ей обычно это удается. Случается ей также влюбляться без памяти, и тогда весь ее мир терпит крушение. Ее любовь может быть безграничной.\n\nИсключительно умна, обладает аналитическими способностями, научными наклонностями, но не всегда достигает успеха. Случается, что работает в области, не имеющей ничего общего с её наклонностями и специальностью. К работе относится серьезно и достигает определенных высот добросовестностью и скрупулезностью.\n\nПоставленная перед выбором, среди различных решений избирает обычно самое трудное. Создание трудных ситуаций для себя и других — вот, собственно, её призвание.\n\nБлагородна, что бы ни случилось — можно положиться на нее целиком. В любой ситуации умеет не терять присутствия духа, надежду и веру. ПИХТА выше мелочей, она разборчива и мелким удовольствиям предпочитает удовлетворение в большом.\n\nЧерты рожденных под знаком ПИХТЫ: интеллектуальность, склонность к анализу, логика, аскетизм.",
                "Сосна" => "СОСНА\n(19.02-28/29.02; 24.08-02.09)\n\nИзысканный силуэт, красивая, декоративная. Умеет подчеркнуть свои достоинства. Любит дом, ценные предметы, красивый интерьер. Часто тот милый дом, без которого она не могла бы развиваться, создает себе сама. Говорят, что она знает, чего хочет, что не дает себя нести по воле волн, что недостаточно ей того, что жизнь дает сама. Нет в ней ничего покорного, способна планировать и подчинять условия своим потребностям.\n\nОтважна, сопротивление встречает с поднятой головой и не позволяет невезению одолеть себя. Благодаря смелости и способности рисковать всегда идет впереди. В работе способна иметь успех, независимо от рода деятельности, который избирает.\n\nСосну отличает упорство, с которым она идет по избранному пути и с которого ее трудно сбить. Умеет выйти из самой сложной ситуации. Очень быстра и точна в действии.\n\nНесмотря на приветливость в обращении и умение быть милым приятелем, в ней не бывает излишней усложненности и щедрости. Собственное благополучие и удобства — прежде всего. Неудачи других не прогоняют сон с её век, хотя случается, она упоминает о них с сочувствием в товарищеских беседах. Только в одном проявляет слабость — в любви. Чувственна и импульсивна — легко увлекается, а потом бывает уже поздно.\n\nПри всем этом имеет ум проникновенный и мышление упорядоченное, бывает хорошим организатором. Умеет приложить необходимые усилия для достижений поставленных целей и, как правило, достигает их. Из любых, даже из любовных, неприятностей умеет выйти с честью. Знак СОСНЫ чрезвычайно благоприятен для женщин.\n\nЧерты рожденных под знаком СОСНЫ: эстетический ум, организаторские способности, склонность к анализу.",
                "Кедр" => "Кедр — благородство, достоинство, внутренняя уверенность.",
                "Шелковица" => "Шелковица — чувствительность, интуиция, склонность к созерцанию.",
                "Ель" => "Ель — сдержанность, глубина, стремление к стабильности.",
                "Вяз" => "ВЯЗ\n(12.01-24.01; 15.07-25.07)\n\nБольшой, стройный, красивый. Весьма привлекателен для окружающих, но имеет в себе что-то сдерживающее. Не слишком, однако, следит за собой, одевается с некоторой простотой, часто не может расстаться со старым любимым свитером.\n\nВЯЗ не притязателен и не любит усложнять себе жизнь. Характеризуют его покой и уравновешенность. Наиболее заметный недостаток — медлительность. Склонность к морализированию — самая несносная черта.\n\nПрямолинеен и открыт, разоружает щедростью. Верит в людскую доброту. Дело, которое защищает, всегда благородно, и он верит, что рано или поздно добьется признания. Сильней, чем другие, переживает неудачи. Умеет многое сделать для пользы своих близких, обладает развитым чувством ответственности.\n\nВ чувствах страстен, может быть даже пылким. Если выбор его будет удачным, то он сумеет создать условия, чтобы любовь в его доме пережила бриллиантовую свадьбу.\n\nЛюбит руководить и значительно в меньшей мере — подчиняться. Оказывает влияние на других и нередко пользуется своим влиянием.\n\nИскусен в управлении людьми. Его требования также велики, как и любовь, которую дает сам.\n\nОтнесись к нему терпеливо, он стоит этого. Умеет быть очень преданным. Имеет здравый рассудок и искусные руки. Отличается живым умом, конкретным и практичным. Обладает чувством юмора и часто это чувство спасает его в моменты разочарований.\n\nЕго жизнь будет приятной и без всяких потрясений, то есть, такой, какую он себе желает.\n\nЧерты рожденных под знаком ВЯЗА: наблюдательность, организаторские способности, реализм.",
                "Кипарис" => "КИПАРИС\n(25.01-03.02; 26.07-04.08)\n\nСтройный, крепкий, с точеным сильным силуэтом и простыми правильными чертами. Не лишен изысканности, однако есть в нем нечто от неиспорченного цивилизацией человека. Удовлетворяется малым и приспосабливается к ситуации. Может жить в любых условиях и быть при этом счастливым. Быстро достигает зрелости и самостоятельности.\n\nНе придает значения успеху в жизни, не гонится за славой, за деньгами. Единственное, чего он желает, — быть счастливым. Избегает всего, что ставило бы перед ним проблемы. Любит летние прогулки, животных и охоту. Это его можно увидеть в лодке, задумавшегося над удочкой.\n\nИ несмотря на это он не любит одиночества. Старается устроить свою жизнь так, чтобы находиться среди многочисленной семьи или (смолоду) в постоянном обществе приятелей. Не сентиментален. Чаще всего несколько грубоватый, но не лишенный душевного тепла человек — суровый, но одновременно и спокойный. Приятен в обществе. Его присутствие действует успокаивающе.\n\nКИПАРИС любит мечтать и, скорее, дает себя нести течением жизни, чем организует ее. Погружен в мечты, мыслями всегда где-то в ином месте. Избегает острых дискуссий независимо от предмета спора. Собственно, эластичность его характера — то, что ищут в нем. Недосягаем в своей верности. Бывает верен своей любви, дружбе, воспоминаниям, и если кого одарит чувством, то, не колеблясь, можно обращаться к нему за помощью.\n\nЕго интеллигентность носит умозрительный характер. Любимое занятие — рассуждения на любую тему. Суждения продуманы и толковы.\n\nЖизнь его чаще всего течет спокойно и ровно среди тех, кого он любит.\n\nЧерты рожденных под знаком КИПАРИСА: постоянство чувства, лояльность, рефлексивность, интеллигентность, аналитический ум.",
                "Тополь" => "ТОПОЛЬ\n(04.02-08.02; 05.08-13.08)\n\nДекоративность, стройность и красота в ранней молодости. С годами, однако, сам создает себе проблемы. Очень чувствителен к течению времени, слишком рано начинает бояться старости, от этого страха еще больше стареет. Только хорошее влияние окружающих может оказать помощь, поэтому необходимо внимательно выбирать людей, с которыми приходится общаться.\n\nНеобходимо проявлять также осторожность при перемене места пребывания: не всякая среда благоприятствует развитию тополя.\n\nТОПОЛЬ чувствует себя плохо в тесноте, но не любит, однако, жить обособленно. Чувствует потребность в товарищах, но мучается от окружения особ, не выбранных им самим. Очень чувствителен к ущемлению свободы и легко впадает в пессимизм. Старается не показывать этого, но никого не может длительное время вводить в заблуждение.\n\nЕго любовь чувствительна к малейшей неприятности, и даже мелочи могут вывести его из равновесия. Временами умиляется сам собой, но чаще удается ему это скрыть, и в этом умалчивании находит своеобразное удовольствие.\n\nОтвага и гордость помогают ему одолеть самые сложные задачи, и на его лице редко можно заметить беспокойство. Те, кто знают его мало, часто принимают его за особу веселую и спокойную.\n\nОн не является материалистом, имеет склонность к альтруизму.\n\nПри этом великолепно организован и не забывает о будущем. В супружестве — трудное счастье, слишком бывает чувствителен и излишне независим. Его оружием в супружеских стычках является безразличие, дополненное улыбкой и шуткой. Если не сможет поступить иначе, имеет склонность держаться по отношению к партнеру неприязненно.\n\nИмеет тонкий врожденный ум, который совершенно не стареет. Его проницательность и критический склад ума могут даже иногда оказывать влияние на его амбицию. Много ТОПОЛЕЙ встречается среди медиков.\n\nЧерты рожденных под знаком ТОПОЛЯ: потребность в независимости, склонность к неврастении, мечтательности и синтезу, интуиции и фантазии.",
                "Липа" => "ЛИПА\n(11.03-20.03; 13.09-22.09)\n\nНеслыханно обаятельна и умеет своим обаянием пользоваться.\n\nМожет каждому вскружить голову. Мечтает о стабильной, обеспеченной, полной удобств жизни и зачастую не отдает себе отчета, что все это не имеет для нее большого значения. Она легко приспосабливается к любым условиям. Ей достаточно иметь палатку, чтобы создать атмосферу домашнего удобства.\n\nСпокойная с виду и даже несколько безвольная, молчаливая, пугливая, при этом безмятежная и пессимистичная. Зачастую ЛИПА проходит через всю жизнь с чувством скуки. Это ее основной враг.\n\nБывает неустойчива, особенно чувствительна к лести. Полная противоречий, очень трудна для расшифровки. Одно в ней несомненно: она очень симпатична. Общаться с ней весьма приятно и легко, остается ощущение психического комфорта. ЛИПА терпеливо выслушивает собеседника, уважительно относится к своим ближним, не стремится повелевать ими. Ее все очень любят даже тогда, когда на нее не очень можно положиться.\n\nОбладает практическим складом ума, склонностями к технике, находчива и точна. Если встретит на жизненном пути родственную душу, супружеская любовь может вернуть ей равновесие, избавить от противоречий. При этом обладает сильно развитым чувством собственного достоинства. Бывает ревнива, зачастую без повода.\n\nЧерты рожденных под знаком ЛИПЫ: наблюдательность, реализм, организаторские способности.",
                "Орешник" => "ОРЕШНИК\n(22.03-31.03; 24.09-03.10)\n\nЧасто слаб, невзрачен. Не накладывает своего \"Я\" на мнение других. Но если ближе познакомиться с ним, то невозможно не поддаться обаянию, которое он излучает, не увидеть его оригинального ума.\n\nОРЕШНИК довольствуется малым, приспосабливается ко всевозможным условиям жизни и все понимает. Его внешность производит почти магическое действие. Если хочет, то может понравиться, умеет заставить любить себя. Умеет быть добрым, мудрым, терпеливым, но может быть и опасным, злым, вредным. Все в нем колдовство — белое или черное, в зависимости от его минутного настроения или собственного каприза. Без остатка добр или изощренно зол — таков ОРЕШНИК, и не без причины людей, родившихся под этим знаком, в средние века часто обвиняли в колдовстве. Привязавшись к кому-нибудь, он сделает все, чтобы облегчить ему жизнь. Но будь осторожен, если не завоюешь его симпатии.\n\nНесмотря на скромность и сдержанность, никогда не проходит незамеченным. Крайне оригинальный, непохожий ни на кого, жизнь трактует иначе, чем все, и порой — «наперекор».\n\nДаже когда его любят, он будит чувство беспокойства. Способен отгадывать самые сокровенные мысли, выступать с неожиданными предложениями, поступает так, что можно ожидать от него всего. Весьма неуравновешен, может быть весьма инициативен, а может все оставить и плыть по течению. Отдает себе в этом отчет, даже если выдает себя за особу очень расчетливую.\n\nВ любви может быть самым любимым или самым мучительным партнером. Подвержен быстрым изменениям настроения. Займись им, если не боишься риска. Если совместная жизнь с ним и не принесет покоя, то будет весьма захватывающей.\n\nОбладает разносторонними знаниями, учится и постигает все необычайно быстро и легко. Но только от его доброй воли зависит, применит ли он свои знания с пользой и полностью.\n\nЧерты рожденных под знаком ОРЕШНИКА: склонность к синтезу, интуиция, фантазия.",
                "Каштан" => "КАШТАН\n(15.05-24.05; 12.11-21.11)\n\nКАШТАН очень красив, даже декоративен, но не старается покорить окружающих своей привлекательностью. Нуждается в просторе, полон живости и силы. Обладает врожденным чувством справедливости, любое нарушение ее будет для него стимулом к непроизвольному протесту. Он готов отстаивать свою правоту любыми средствами, невзирая на последствия. Неприязненно относится к расчетливости, ко всяким тактическим и дипломатическим уловкам, чем часто неумышленно восстанавливает против себя людей. Отсутствие гибкости в общении с другими приводит к тому, что он меняет много занятий и испытывает много разочарований, которые помнит долго, так как весьма впечатлителен и чувствителен.\n\nНесмотря на настойчивость и выдержку, не бывает упрям. Умеет быть осмотрительным и предусмотрительным, благодаря чему обычно не имеет материальных проблем. Большое значение придает правилам морали и склонен зачастую к пуританству, несмотря на определённую чувствительность. Неожиданным в нем является влечение к жизненным удобствам. Иногда производит впечатление не приспособленного к жизни, но это только следствие неприязни и отсутствия доверия к себе и другим.\n\nКАШТАН слишком несговорчив, чтобы найти взаимопонимание, и часто пользуется славой человека недобросовестного. Возможно, это связано с его пристрастием шокировать других. Требует много любви, но сам может любить по-настоящему только один раз и потому ему трудно найти счастье. Потребность в любви и одновременно боязнь, что его могут не полюбить, усложняет его отношения с партнером. Его комплексы проявляются в вызывающем поведении и часто непонятны для окружающих.\n\nУмственная жизнь — живая и конкретная, основывающаяся на наблюдательности. Даровит, быстр и точен, но имеет склонность к мечтательности и философским раздумьям. В его жизни многое зависит от окружения. Полное развитие способностей получает только тогда, когда находит у своих близких сочувствие и понимание.\n\nЧерты рожденных под знаком КАШТАНА: отвага, реализм, наблюдательность и проницательность, организаторские способности.",
                "Ясень" => "ЯСЕНЬ\n(25.05—03.06; 22.11—01.12)\n\nЭто прекрасное мощное дерево. Приятно выглядит, имеет стройный силуэт, элегантен и свободен в движениях. Нравится себе. Однако постоянно жить с ним нелегко. Имеет живой характер и весьма требователен. Стремится к тому, чтобы о нём заботились, думали и жили так, как ему больше всего нравится, делать только то, что ему хочется. А поскольку имеет тяготение к самостоятельной и независимой жизни — не все хорошо переносят это.\n\nСмеётся над жизненными трудностями, что создаёт впечатление безответственности и безволия. Но это только видимость. ЯСЕНЬ очень хорошо знает, чего хочет, и ещё лучше — чего он не хочет. Самолюбив во всём, что касается собственного успеха и благополучия.\n\nВ стремлении к собственному счастью настолько эгоистичен, что может растоптать всё мешающее ему на пути к цели. Эгоист, но не скупец. Щедр, делится всем.\n\nЭта капризная натура в области любви проявляет совершенно иные черты: бывает осмотрителен, постоянен, предусмотрителен. Собственно, в этой области ЯСЕНЬ имеет наибольшие успехи и умеет хорошо выбирать, взвешивать все «за» и «против». Его брак по любви одновременно бывает и браком по рассудку. Редко ошибается и прилагает много усилий, чтобы организовать семейную жизнь, и это ему часто удаётся. Его ум основывается, в первую очередь, на интуиции. Оригинален и полон фантазии. Так же, как РЯБИНА, ИВА и ОРЕХ, ЯСЕНЬ имеет необыкновенный дар проницательности. Нередко любит забавляться игрой в пророка и, когда исполняются его предсказания, то слава его уму и проницательности ещё более укрепляется.\n\nЯСЕНЬ всегда немного играет с судьбой. Но это дерево надёжное, не бойтесь укрыться в его тени.\n\nЧерты рожденных под знаком ЯСЕНЯ: интеллигентность, стремление к синтезу, интуиция, фантазия.",
                "Граб" => "ГРАБ\n(02.12-11.12; 04.06-13.06)\n\nКрасивое дерево, но без особого обаяния. Смолоду часто бывает очень красив, но с течением времени теряет это качество. ГРАБ относится к окружающему его миру со снисхождением. Это тип эстета.\n\nЕго внимание привлекает скорее форма, нежели содержание. В личной жизни его прежде всего интересует собственное превосходство.\n\nИмеет выраженную склонность к дисциплине и повиновению. Любит отличия, мечтает о наградах и почестях, тоскует по восхищению со стороны других. Больше всего ему нравится подчиняться установленному порядку и поэтому редко проявляет инициативу. Принятие решений сопровождается у него страхом совершить ошибку. При этом обладает чувством ответственности и справедливости. Не любит отступлений от общепринятых правил, неохотно сходит с прямой, протоптанной и проверенной дороги. А к новым идеям относится с осторожностью, одновременно являясь противником установки: \"а, все равно\".\n\nВ любви отличается большой порядочностью. Чувства рассматривает как дело ответственное. Из него получается милый и приятный партнер. Но если жизнь предложит ему выбор между любовью и долгом, как правило, выбирает второе.\n\nЧерты рожденных под знаком ГРАБА: интеллектуальность, интуиция, фантазия, склонность к артистизму.",
                "Маслина" => "ОЛИВКОВОЕ ДЕРЕВО (МАСЛИНА)\n(23.09)\n\nНевелико, иногда на границе красивого и безобразного, но не лишено прелести. Часто ему докучает ревматизм, поэтому очень любит солнце и страдает от его отсутствия. Уравновешенно, спокойно, в нём нет ничего агрессивного, и всё это благодаря нежеланию усложнять себе жизнь. Умеет быть терпимым, хотя имеет собственные взгляды на жизнь. Допускает возможность иметь собственное суждение также и другим. Никогда не вмешивается в чужие дела.\n\nМАСЛИНА настолько деликатна, что её легко обвинить в безразличии, но она совсем не безразлична. Напротив, в случае необходимости к ней любой может обращаться за помощью.\n\nВ любой ситуации не расстаётся с улыбкой, отчасти благодаря умению владеть собой, но прежде всего потому, что считает бессмысленным расстраивать нервную систему. Обладает способностью передавать своё состояние покоя и безмятежности окружающим.\nХотя МАСЛИНА добра и сердечна, она обладает достаточной долей ума и здравого смысла, чтобы не позволить эксплуатировать свою доброту. Отличается врождённым чувством справедливости. Всё понимает, умеет войти в чужое положение, и присущая ей беспристрастность заставляет её забывать о себе самой. Она знает об этом и заранее с этим мирится. Поэтому её любят и ценят, хотя сама она ничего не делает для того, чтобы произвести впечатление на других. В общении с ними сдержанна.\n\nВ любви МАСЛИНА старается не быть ревнивой, уважает независимость партнёра, даже если приходится из-за этого молчаливо страдать. Случается, что идёт на далеко идущие уступки, вплоть до отречения от собственной любви. Но это вовсе не говорит о её слабости и покорности. Просто важнейшим для МАСЛИНЫ является покой.\n\nОтличается большой интеллигентностью, много времени посвящает размышлениям, любит читать, учиться и расширять свой кругозор. Хотя и не стремится к этому, всегда привлекает к себе внимание и иногда становится знаменитой. Принадлежит к числу людей, приносящих окружающим покой и счастье, оставляющих после себя добрую память.\n\nЧерты родившихся под знаком МАСЛИНЫ: верность суждений, аналитический ум, способность к дедукции и рефлексии.",
                "Бук" => "БУК\n(21-22.12)\n\nСтройный и красивый. Относится к тем, кто доживает до глубокой старости, сохраняя все качества, присущие молодости. Ему удаётся сохранить хорошую форму, статный силуэт, ловкость и гибкость движений. Всегда ухожен, не чуждается некоторого кокетства.\n\nЕсли попадает в благоприятные условия, то ему удаётся достичь успеха в любой области. Проявляет ловкость и находчивость во всякой ситуации. Полон различных планов, которые умеет успешно реализовывать. Не даёт сбить себя с пути. Умеет неплохо организовать свою жизнь.\n\nСлучаются с ним припадки щедрости, хотя обычно он расчётлив и безошибочно организует свой бюджет. Не очень любит делиться своей собственностью, расходует её экономно.\n\nБУК — существо порядочное, обладает многими солидными качествами, всегда взвешивает все «за» и «против», никогда не полагается на волю случая. В любви ему не хватает фантазии. Идеальный муж (или жена). Стремится иметь детей, примерно организовать свой дом, хорошо провести отпуск. В зрелом возрасте с ним может случиться одно или два приключения, да и то больше из стремления доказать себе и другим, что он остался молодым, привлекательным и добрым.\n\nИнтеллигентен, обладает организаторскими способностями и здравым рассудком. Выраженный материалист. Прежде всего хочет быть богатым, а потом, если можно, — счастливым.\n\nЧерты рожденных под знаком БУКА: вдумчивость, точность, организаторские способности, реализм.",
                "Инжир" => "ФИГОВОЕ ДЕРЕВО (ИНЖИР)\n(14.06-23.06; 12.12-20.12)\n\nЭто дерево деликатное, с выразительными чертами. Не обладает красотой, но не остается незамеченным. ФИГОВОЕ дерево несколько впечатлительно и с некоторыми комплексами, не всегда и не везде чувствует себя хорошо. Требует жизненного пространства и тепла. Увядает в неблагоприятных условиях. Плохо переносит трудности. Становясь печальным, переполненным горечью, сохнет. В таких условиях его охранная система слабеет, и необходимо быть очень внимательным, чтобы дерево не погубить.\n\nОбладает сильно развитыми семейными чувствами. Чувствует необходимость постоянного контакта со своими близкими, даже если они не в состоянии это оценить и оправдать его надежды. Оно имеет потребность в стабильности, несмотря на то, что само не очень постоянно во многом.\n\nХарактер эмоциональный и снисходительный. Расплачивается порой за это душевным спокойствием и радостями жизни, тем более что проявляет сопротивление соблазнам. Хотя и непостоянен (чаще в мыслях), но старается четко выполнять ежедневные обязанности. На него можно положиться. Работает прилежно, хотя в глубине души ленив. Импульсивен и полон добрых намерений, но жизнь проходит в постоянной борьбе с собственными слабостями.\n\nИНЖИР — реалист и всегда бывает деловитым и предприимчивым. Это дерево является настоящим кладом для своих близких. Оно приносит хорошие плоды. Посади его в своем саду и хорошо ухаживай за ним — не пожалеешь. Оно относится к числу тех, с которыми стоит вступить в брак. Но не жди от него чудес, он не принадлежит к числу романтических любовников. Простые чувства ценит выше, чем \"какие-то фантазии\". Любое дерево без комплексов, понявшее его, хорошо с ним сочетается. Но внимание: ФИГОВОЕ ДЕРЕВО очень обидчиво!\n\nЧерты рожденных под знаком ИНЖИРА: импульсивность, практичный ум, наблюдательность, реализм, организаторские способности.",
                "Жасмин" => "ЖАСМИН\n(01.05-14.05; 03.11-11.11)\n\nПодвижный, живой и общительный, притягивает к себе свободной и умелой беседой, помимо своего желания становится центром внимания.\n\nОбычно именно от него ожидают создания непринуждённой обстановки в обществе. Всем представляется уравновешенным, веселым и без жизненных проблем. Только самые близкие знают, как он, в сущности, чувствителен и способен разочаровываться. Поэтому как ни старается ЖАСМИН это скрыть, он от рождения пессимист.\n\nТо, что у других является недоверчивостью, у него превращается в рассудительность и приводит к действиям осторожным и дальновидным. То, что у других является подозрительностью, у него — только глубоко скрытый резерв. Он, как никто другой, понимает преимущество дипломатии и умения организации гармоничных отношений с другими. К сожалению, эти достоинства реже проявляются в его собственном доме. Здесь он ищет удовлетворения потребностей в независимости. Не любит чувствовать себя связанным, не любит ограничений, обязанности удручают его, несмотря на то что никогда не уклоняется от выполнения своего долга.\n\nЕму не чуждо чувство ответственности, однако оно не всегда вызывает в нём лучшее настроение. Жизнь в браке с ЖАСМИНОМ нелегка. Тем более что он быстро разочаровывается и набирается предубеждений. Любит детей и хорошо чувствует себя с ними. Не ожидая много от жизни, с детьми он связывает большие надежды. Наиболее сложные вопросы умеет объяснить им просто и ясно, делает это старательно и рассудительно. Дети приносят ему в жизни наибольшую радость и удовлетворение.\n\nЖАСМИН не является материалистом, но часто неплохо зарабатывает. Не боится работы, его интеллигентность и живость мысли высоко ценятся начальством.\n\nЧерты рожденных под знаком ЖАСМИНА: критический ум, интеллигентность, соединенная с фантазией, интуиция.",
                "Каркас" => "КАРКАС ЮЖНЫЙ\n(09.02-18.02; 14.08-23.08)\n\nРаскидистый, мощный и, хотя не очень стройный, производит впечатление солидного и красивого растения. Без труда приспосабливается ко всяким условиям. Правда, он тоже мечтает об удобствах, но в случае необходимости может переночевать под открытым небом. Обладает хорошим здоровьем. Всюду он чувствует себя как дома и не знает, что такое робость. Динамичный, уверенный, заставляет считаться с собой, одновременно весьма чувствителен к шуткам по поводу своей особы и не очень понимает их.\n\nЛюбит поразить, захватить врасплох, быть центром всеобщего внимания, готов на любые жертвы, чтобы этого достичь. Считает, что именно он должен принимать решения и произносить решающее слово.\n\nС блеском разрешает самые сложные вопросы. Не ведает опасности, непредусмотрителен и обладает даром впутываться в непредвиденные ситуации. К счастью, однако, умеет легко из них выходить. Горд, самолюбив, прямолинеен, при этом неисправимый оптимист, что приводит зачастую к неосторожным поступкам как в деловой, так и в личной жизни. Имеет натуру, склонную к эксцессам. При видимой самостоятельности склонен поддаваться постороннему влиянию. Бывает, что, направляемый опытной рукой, становится оружием чужой воли. Среди КАРКАСОВ есть много героев, но много и мучеников.\n\nПодверженный чужим влияниям, сам также обладает способностью оказывать влияние на других. Оказывает на окружающих побуждающее воздействие.\n\nВесьма настойчив и принадлежит к числу тех, кто всегда прав.\n\nЧувствителен, восприимчив и сентиментален — может привязаться навсегда и эту любовь воспринимает с большой буквы. Остальное воспринимает как приятный и лишенный большого значения способ проведения времени.\n\nИнтеллигентен и обладает способностью к синтезированному восприятию проблем. Поразительна скорость, с которой обдумывает и принимает решения. Часто обнаруживает склонность к артистизму, преимущественно в области музыки. Во всяком случае, его отличает большое чувство ритма. Рождён для приключений, ведет обычно подвижную и разнообразную трудовую жизнь.\n\nЧерты рожденных под знаком КАРКАСА: импульсивность, оптимизм, интеллигентность, способность к дедукции.",
                _ => "Описание недоступно"
            };
        }
    }
}
