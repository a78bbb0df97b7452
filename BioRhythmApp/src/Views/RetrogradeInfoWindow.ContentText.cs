/*
 * Part of the retrograde info window that exposes ContentText for XAML binding, raising its change
 * notification through the UI dispatcher.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Threading;

namespace BioRhythmApp.Views
{
    public partial class RetrogradeInfoWindow : Window, INotifyPropertyChanged
    {

        // Текст, который подставляется в XAML через {Binding ContentText}
        public string ContentText
                {
            get => _contentText;
            set
            {
                // Equal text is ignored. A changed value is posted as a notification, so the
                // window updates after the setter returns.
                if (_contentText != value)
                {
                    _contentText = value;
                    OnPropertyChanged(nameof(ContentText));
                }
            }
        }
        private string _contentText = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            Dispatcher.UIThread.Post(() =>
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name))
            );
        }
    }
}
