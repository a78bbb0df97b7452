/*
 * Plain data holder for a person: identifier, name, birth date, gender text and group number.
 */
using System;

namespace BioRhythmApp.Models
{
    public class Person
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public DateTime BirthDate { get; set; }
        public string Gender { get; set; } = "";
        public int GroupId { get; set; }
    }
}
