/*
 * Holds the date the window is bound to, starting at the current moment, and raises
 * PropertyChanged only when a different value is assigned, so re-setting the same date notifies no
 * listeners.
 */
using System;
using System.ComponentModel;
using System.Text.Json;

namespace BioRhythmApp;

public class MainWindowViewModel : INotifyPropertyChanged
{
    private DateTimeOffset? _selectedDate = DateTimeOffset.Now;
    public DateTimeOffset? SelectedDate
    {
        get => _selectedDate;
        set
        {
            if (_selectedDate != value)
            {
                _selectedDate = value;
                OnPropertyChanged(nameof(SelectedDate));
            }
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
