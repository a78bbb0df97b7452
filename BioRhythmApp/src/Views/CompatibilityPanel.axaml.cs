/*
 * Loads two people's birth dates and names into the PairChart control and gives the chart today's
 * date as its anchor if it has none yet.
 */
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
        /// A null person leaves that side of the chart as it was, so passing only one person
        /// updates just that half.
        /// </summary>
        public void SetPairPersons(Person? personA, Person? personB)
        {
            if (personA != null)
            {
                // Taking .Date drops the time of day, so only the calendar day reaches the chart.
                PairChart.PersonABirthDate = personA.BirthDate.Date;
                PairChart.PersonAName = personA.Name;
            }

            if (personB != null)
            {
                PairChart.PersonBBirthDate = personB.BirthDate.Date;
                PairChart.PersonBName = personB.Name;
            }

            // An unset DateTime equals default, so an anchor that is already set survives later
            // calls.
            if (PairChart.AnchorDate == default)
            {
                PairChart.AnchorDate = DateTime.Today;
            }
        }
    }
}
