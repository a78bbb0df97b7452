/*
 * Data holders for an analysed biological effect and its biorhythm correction factors. The lists
 * and the nested correction start non-null and empty, the multipliers and PersonalSensitivity
 * start at 1.0, and AnalysisDate is stamped in UTC at construction, so an untouched instance is
 * neutral.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;

namespace BioRhythmApp.Models
{
    public class BiologicalImpact
    {
        public double OverallImpactLevel { get; set; }
        public double SleepQualityImpact { get; set; }
        public double StressLevel { get; set; }
        public double CardiovascularImpact { get; set; }
        public double NervousSystemImpact { get; set; }

        public List<string> Recommendations { get; set; } = new();
        public List<string> PotentialSymptoms { get; set; } = new();
        public List<TimeSpan> FavorablePeriods { get; set; } = new();

        public BiorhythmCorrection BiorhythmCorrection { get; set; } = new();

        public int AffectedPopulationPercent { get; set; }
        public RiskCategory RiskCategory { get; set; }
        public DateTime AnalysisDate { get; set; } = DateTime.UtcNow;
        public double PersonalSensitivity { get; set; } = 1.0;
   
    }

    /// <summary>
    /// Each multiplier defaults to 1.0, which leaves a value unchanged when applied by
    /// multiplication.
    /// </summary>
    public class BiorhythmCorrection
    {
        public double PhysicalMultiplier { get; set; } = 1.0;
        public double EmotionalMultiplier { get; set; } = 1.0;
        public double IntellectualMultiplier { get; set; } = 1.0;
        public double IntuitiveMultiplier { get; set; } = 1.0;
    }
}
