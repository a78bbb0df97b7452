namespace BioRhythmApp.Services
{
    /// <summary>
    /// Тела Swiss Ephemeris: значения равны номерам SE_* из SwissEphemerisService, поэтому
    /// (int)PlanetId можно передавать прямо в swe_calc_ut.
    /// </summary>
    public enum PlanetId
    {
        Sun = SwissEphemerisService.SE_SUN,
        Moon = SwissEphemerisService.SE_MOON,
        Mercury = SwissEphemerisService.SE_MERCURY,
        Venus = SwissEphemerisService.SE_VENUS,
        Mars = SwissEphemerisService.SE_MARS,
        Jupiter = SwissEphemerisService.SE_JUPITER,
        Saturn = SwissEphemerisService.SE_SATURN,
        Uranus = SwissEphemerisService.SE_URANUS,
        Neptune = SwissEphemerisService.SE_NEPTUNE,
        Pluto = SwissEphemerisService.SE_PLUTO,
        Earth = SwissEphemerisService.SE_EARTH
    }
}
