/*
 * Asks for a group name in a dialog and closes with the typed text on OK, or with null on Cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace BioRhythmApp.Views
{
    public partial class NewGroupWindow : Window
    {
        public NewGroupWindow()
        {
            InitializeComponent();
        }

        public NewGroupWindow(string initialName)
        {
            InitializeComponent();
            // Must run after InitializeComponent, which creates the text box being filled.
            GroupNameTextBox.Text = initialName;
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // The text is returned unchecked, so it may be empty.
            Close(GroupNameTextBox.Text);
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close(null);
        }
    }
}
