using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using BioRhythmApp.Models;
using System;

namespace BioRhythmApp.Views
{
    public partial class CompatibilityPanel : UserControl
    {
        public CompatibilityPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null person leaves that side of the chart showing its earlier values.
        /// </summary>
        public void SetPairPersons(Person? a, Person? b)
        {
            if (a != null)
            {
                PairChart.PersonABirthDate = a.BirthDate.Date;
                PairChart.PersonAName = a.Name;
            }

            if (b != null)
            {
                PairChart.PersonBBirthDate = b.BirthDate.Date;
                PairChart.PersonBName = b.Name;
            }

            // Sets today only while no date is set, so a date chosen earlier survives later calls.
            if (PairChart.AnchorDate == default)
            {
                PairChart.AnchorDate = DateTime.Today;
            }
        }
    }
}
