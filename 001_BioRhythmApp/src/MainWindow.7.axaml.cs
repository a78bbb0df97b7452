using Avalonia.Controls;

namespace BioRhythmApp
{
    public partial class MainWindow : Window
    {
    }
}
