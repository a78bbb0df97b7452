/*
 * Dialog that shows group names in a combo box and closes with the chosen name as its result, or
 * null on cancel.
 */
using System.Collections;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace BioRhythmApp.Views;

public partial class SelectGroupWindow : Window
{
    public string? SelectedGroupName => GroupComboBox.SelectedItem?.ToString();

    public SelectGroupWindow()
    {
        InitializeComponent();
    }

    public SelectGroupWindow(IEnumerable<string> groupNames)
    {
        InitializeComponent();
        GroupComboBox.ItemsSource = groupNames;
        // Only a non-empty IList gets its first item preselected; other sequences start with no
        // selection, so OK then returns null.
        if (groupNames is IList<string> list && list.Count > 0)
            GroupComboBox.SelectedIndex = 0;
    }

    private void OnOkClick(object? sender, RoutedEventArgs e)
    {
        // The ToString of the selected item becomes the dialog result.
        Close(SelectedGroupName);
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Close(null);
    }
}
