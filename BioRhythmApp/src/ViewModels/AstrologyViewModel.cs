/*
 * Derives a zodiac sign and a tree sign, each with description text, from the selected person's
 * birth date. Assigning SelectedPerson raises its change notification and then recomputes all four
 * bound strings through AstrologyHelper. Each string setter raises a notification only when its
 * value actually changes.
 */
using System;
using ReactiveUI;
using BioRhythmApp.Helpers;
using BioRhythmApp.Models;

namespace BioRhythmApp.ViewModels;

public class AstrologyViewModel : ReactiveObject
{
    private Person? _selectedPerson;
    public Person? SelectedPerson
    {
        get => _selectedPerson;
        // The profile is recomputed even when the same person is assigned again, so a changed
        // BirthDate shows up on reassignment. Assigning null keeps the previous strings.
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedPerson, value);
            if (value is not null)
                UpdateProfile(value.BirthDate);
        }
    }

    private string _zodiac = string.Empty;
    public string Zodiac { get => _zodiac; set => this.RaiseAndSetIfChanged(ref _zodiac, value); }

    private string _zodiacDescription = string.Empty;
    public string ZodiacDescription
    {
        get => _zodiacDescription;
        set => this.RaiseAndSetIfChanged(ref _zodiacDescription, value);
    }

    private string _tree = string.Empty;
    public string Tree { get => _tree; set => this.RaiseAndSetIfChanged(ref _tree, value); }

    private string _treeDescription = string.Empty;
    public string TreeDescription
    {
        get => _treeDescription;
        set => this.RaiseAndSetIfChanged(ref _treeDescription, value);
    }

    private void UpdateProfile(DateTime birthDate)
    {
        // DateTime.MinValue is treated as an unset birth date and clears every field without
        // calling the helper.
        if (birthDate == DateTime.MinValue)
        {
            Zodiac = "";
            Tree = "";
            ZodiacDescription = "";
            TreeDescription = "";
            return;
        }

        var profile = AstrologyHelper.CalculateProfile(birthDate);
        Zodiac = profile.Zodiac;
        Tree = profile.Tree;
        ZodiacDescription = AstrologyHelper.GetZodiacDescription(profile.Zodiac);
        TreeDescription = AstrologyHelper.GetTreeDescription(profile.Tree);
    }
}
