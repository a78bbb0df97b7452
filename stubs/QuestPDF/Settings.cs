// Stand-in for QuestPDF, which the package registry here does not serve. It has only what the
// BioRhythm exports call; QuestPDF.Drawing lays the elements out and writes them with PdfSharpCore.
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    /// <summary>Library-wide settings. The stand-in only records the chosen license.</summary>
    public static class Settings
    {
        public static LicenseType? License { get; set; }
    }
}
