/*
 * Modal message box: the constructor loads the markup and looks up two text blocks by name,
 * SetContent fills them, ShowDialogAsync opens the window over an owner, and the OK handler closes
 * it.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace BioRhythmApp.Views
{
    public partial class InfoDialogWindow : Window
    {
        private TextBlock? _title;
        private TextBlock? _message;

        public InfoDialogWindow()
        {
            InitializeComponent();
            // FindControl yields null when no control has that name, hence the nullable fields.
            _title   = this.FindControl<TextBlock>("TitleText");
            _message = this.FindControl<TextBlock>("MessageText");
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public void SetContent(string title, string message)
        {
            // A missing control is skipped silently rather than throwing.
            if (_title   != null) _title.Text   = title;
            if (_message != null) _message.Text = message;
        }

        public Task ShowDialogAsync(Window owner) => ShowDialog(owner);

        /// <summary>
        /// Closing the window completes the task returned by ShowDialogAsync.
        /// </summary>
        private void OnOkClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
            => Close();
    }
}
