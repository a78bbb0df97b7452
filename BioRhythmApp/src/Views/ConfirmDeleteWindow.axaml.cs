/*
 * Modal confirmation dialog: the caller fills in the title and message with SetContent, then
 * awaits ShowConfirmDialog. The task resolves to true when the OK handler closes the window and to
 * false when the Cancel handler does.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System.Threading.Tasks;

namespace BioRhythmApp.Views
{
    public partial class ConfirmDeleteWindow : Window
    {
        private TextBlock? _title;
        private TextBlock? _message;

        public ConfirmDeleteWindow()
        {
            InitializeComponent();
            // FindControl can return null when no control has that name, so both fields are
            // nullable and SetContent checks them before writing.
            _title = this.FindControl<TextBlock>("TitleText");
            _message = this.FindControl<TextBlock>("MessageText");
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public void SetContent(string title, string message)
        {
            if (_title != null) _title.Text = title;
            if (_message != null) _message.Text = message;
        }

        /// <summary>
        /// The returned task completes only when the window closes, carrying the value passed to
        /// Close.
        /// </summary>
        public Task<bool> ShowConfirmDialog(Window owner)
        {
            return this.ShowDialog<bool>(owner);
        }

        private void OnOkClick(object? sender, RoutedEventArgs e)
        {
            Close(true);
        }

        private void OnCancelClick(object? sender, RoutedEventArgs e)
        {
            Close(false);
        }
    }
}
