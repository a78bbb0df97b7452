
/*
 * Holds a profile of text labels and descriptions, settable only in an object initializer and
 * defaulting to empty strings, so readers never see null.
 */
namespace BioRhythmApp.Helpers
{
    public sealed class AstrologyProfile
    {
        public string Zodiac { get; init; } = "";
        public string Tree { get; init; } = "";
        public string Temperament { get; init; } = "";
        public string PsycheType { get; init; } = "";
        public string FoundationDominant { get; init; } = "";
        public string AstralStage { get; init; } = "";
        public string TemperamentByFoundation { get; init; } = "";
        public string FoundationNotes { get; init; } = "";

        /// <summary>
        /// These longer text fields follow the short labels above and also stay empty unless set.
        /// </summary>
        public string Description { get; init; } = "";
        public string ZodiacDescription { get; init; } = "";
        public string TreeDescription { get; init; } = "";
    }
}
