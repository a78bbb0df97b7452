/*
 * Dialog for entering a person's name, birth date and gender. The second constructor prefills the
 * controls, and OK or Cancel closes the window with true or false as its result. The properties
 * read the controls when called, falling back to today's date or "Мужской" when nothing is chosen.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace BioRhythmApp.Views;

public partial class NewPersonWindow : Window
{
    // Необязательные свойства, если захотите проверять/получать значения снаружи
    public string PersonName => NameTextBox.Text?.Trim() ?? string.Empty;
    public System.DateTime BirthDate
        => BirthDatePicker.SelectedDate?.DateTime ?? System.DateTime.Today;
    public string Gender => (GenderComboBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "Мужской";

    public NewPersonWindow()
    {
        InitializeComponent();
    }

    public NewPersonWindow(string name, System.DateTime birthDate, string gender) : this()
    {
        // Префилл при необходимости
        NameTextBox.Text = name;
        // A Utc birthDate gets a zero offset, any other Kind the local offset.
        BirthDatePicker.SelectedDate = new System.DateTimeOffset(birthDate);

        // Установка выбранного пола
        bool found = false;
        // Gender must equal an item's content text exactly (ordinal, case-sensitive), and the
        // first match wins.
        foreach (object entry in GenderComboBox.Items)
        {
            if (entry is ComboBoxItem item &&
                string.Equals(item.Content?.ToString(), gender, System.StringComparison.Ordinal))
            {
                GenderComboBox.SelectedItem = item;
                found = true;
                break;
            }
        }
        // With no match, the first item is selected.
        if (!found)
            GenderComboBox.SelectedIndex = System.Math.Max(0, System.Math.Min(0, GenderComboBox.ItemCount - 1));
    }

    private void OnOkClick(object? sender, RoutedEventArgs e)
    {
        Close(true); // вернуть результат OK
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Close(false); // вернуть результат Cancel
    }
}
