using System;

namespace BioRhythmApp.Models;

/// <summary>
/// All properties are init-only, so a point cannot change after construction.
/// </summary>
public sealed class SamplePoint
{
    public int Day { get; init; }          // 0…N-1
    public double Value { get; init; }     // -100…100
    public TimeSpan? TimeOfDay { get; init; } // null для дневной метрики
}
