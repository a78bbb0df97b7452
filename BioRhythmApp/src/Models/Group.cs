/*
 * Named group whose ToString returns Name, so any text rendering shows the name.
 */
namespace BioRhythmApp.Models
{
    public class Group
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public int SortOrder { get; set; }
        public override string ToString() => Name;
    }
}
