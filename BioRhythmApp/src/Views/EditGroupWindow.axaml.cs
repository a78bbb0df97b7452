/*
 * Dialog for renaming a group: it prefills the text box with the current name, and closes with the
 * trimmed text on OK or with null on Cancel as its result.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace BioRhythmApp.Views
{
    public partial class EditGroupWindow : Window
    {
        public string? UpdatedName { get; private set; }

        public EditGroupWindow()
        {
            InitializeComponent();
        }

        public EditGroupWindow(string currentName)
        {
            InitializeComponent();
            GroupNameTextBox.Text = currentName;
            GroupNameTextBox.Focus();
            // The caret goes to the end so typing adds to the name.
            GroupNameTextBox.CaretIndex = currentName.Length;
        }

        private void OnOkClick(object? sender, RoutedEventArgs e)
        {
            // Whitespace-only input gives an empty string, not null.
            UpdatedName = GroupNameTextBox.Text?.Trim();
            Close(UpdatedName);
        }

        private void OnCancelClick(object? sender, RoutedEventArgs e)
        {
            Close(null);
        }
    }
}
