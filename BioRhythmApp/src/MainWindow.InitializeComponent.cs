using System;
using Avalonia.Controls;
using BioRhythmApp.Views;

namespace BioRhythmApp
{
    public partial class MainWindow : Window
    {
        // Панели, к которым код обращается напрямую (зарегистрированы в BuildLayout)
        private AstrologyPanel AstrologyPanel;
        private CompatibilityPanel CompatibilityPanel;
        private AstronomyPanel AstronomyPanel;

        // Даты рождения пары для экспорта «Согласованность»
        private DateTime aDob, bDob;

        // Окно строится в коде (MainWindow.Layout.cs), а не из .axaml
        private void InitializeComponent()
        {
            BuildLayout();
            AstrologyPanel = this.FindControl<AstrologyPanel>("AstrologyPanel")!;
            CompatibilityPanel = this.FindControl<CompatibilityPanel>("CompatibilityPanel")!;
            AstronomyPanel = this.FindControl<AstronomyPanel>("AstronomyPanel")!;
        }
    }
}
