/*
 * A user control that shows the zodiac sign image and a tooltip for a birth date. Setting
 * BirthDate computes the sign from month and day, loads the matching PNG asset and sets the
 * tooltip text. PersonName is only read during that update, so it must be assigned before
 * BirthDate to appear in the tooltip.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace BioRhythmApp.Views.Controls
{
    public partial class ZodiacIcon : UserControl
    {
        /// <summary>
        /// MinValue means "no date yet", and UpdateIcon skips all work in that state.
        /// </summary>
        private DateTime _birthDate = DateTime.MinValue;

        public DateTime BirthDate
        {
            get => _birthDate;
            set
            {
                // The time of day is dropped before the sign is computed.
                _birthDate = value.Date;
                UpdateIcon();
            }
        }

        public string? PersonName { get; set; }

        public ZodiacIcon()
        {
            this.InitializeComponent();
        }

        private void UpdateIcon()
        {
            if (_birthDate == DateTime.MinValue) return;

            string id = GetZodiacId(_birthDate);
            // Asset file names must match the ids returned by GetZodiacId; a missing asset makes
            // AssetLoader.Open throw out of the BirthDate setter.
            using var stream = AssetLoader.Open(new Uri($"avares://BioRhythm/Assets/Zodiac/{id}.png"));
            Img.Source = new Bitmap(stream);

            string ruName = GetZodiacRuName(id);
            ToolTip.SetTip(this, string.IsNullOrWhiteSpace(PersonName) ? ruName : $"{PersonName}: {ruName}");
        }

        
        /// <summary>
        /// Start days are inclusive and end days exclusive, so March 21 is "aries" and April 20 is
        /// "taurus".
        /// </summary>
        private static string GetZodiacId(DateTime d)
        {
            int m = d.Month, day = d.Day;

            bool Ge(int mm, int dd) => (m == mm && day >= dd) || (m > mm);
            bool Lt(int mm, int dd) => (m == mm && day < dd) || (m < mm);

            if (Ge(3, 21) && Lt(4, 20)) return "aries";       
            if (Ge(4, 20) && Lt(5, 21)) return "taurus";      
            if (Ge(5, 21) && Lt(6, 21)) return "gemini";      
            if (Ge(6, 21) && Lt(7, 23)) return "cancer";      
            if (Ge(7, 23) && Lt(8, 23)) return "leo";         
            if (Ge(8, 23) && Lt(9, 23)) return "virgo";       
            if (Ge(9, 23) && Lt(10, 23)) return "libra";      
            if (Ge(10, 23) && Lt(11, 22)) return "scorpio";   
            if (Ge(11, 22) && Lt(12, 22)) return "sagittarius";
            // Capricorn spans the year end, so it uses OR: December 25 matches Ge(12, 22), and
            // January 5 matches Lt(1, 20).
            if (Ge(12, 22) || Lt(1, 20)) return "capricorn";  
            if (Ge(1, 20) && Lt(2, 19)) return "aquarius";  
            // Only February 19 through March 20 reach this line.
            return "pisces";                                  
        }

        /// <summary>
        /// The default branch covers "pisces" and any unknown id.
        /// </summary>
        private static string GetZodiacRuName(string id) => id switch
        {
            "aries" => "♈ Овен",
            "taurus" => "♉ Телец",
            "gemini" => "♊ Близнецы",
            "cancer" => "♋ Рак",
            "leo" => "♌ Лев",
            "virgo" => "♍ Дева",
            "libra" => "♎ Весы",
            "scorpio" => "♏ Скорпион",
            "sagittarius" => "♐ Стрелец",
            "capricorn" => "♑ Козерог",
            "aquarius" => "♒ Водолей",
            _ => "♓ Рыбы"
        };
    }
}
