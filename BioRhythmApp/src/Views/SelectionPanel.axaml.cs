/*
 * Lets the user pick a group and then a person in it, loads both lists from DatabaseService, and
 * reports the chosen person through CurrentPerson and PersonChanged. Choosing a group reloads its
 * persons, filtered by gender and minimum age if set, and selects the first one. Complete choices
 * are saved as group and person ids in a JSON file when PersistSelection is true. On construction
 * and on ReloadFromDatabase the saved ids are read back and reselected under the
 * _restoringSelection flag, and one PersonChanged is raised at the end. When groups or persons are
 * missing, hint texts appear, and clicking them opens GroupManagerWindow, after which data is
 * reloaded if it changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using BioRhythmApp.Models;
using BioRhythmApp.Services;
using System.Text.Json;
using System.IO;
using Avalonia.Input;

namespace BioRhythmApp.Views;

/// <summary>
/// Панель выбора группы и человека сверху главного окна.
/// Отдает текущую персону вверх по событию.
/// </summary>
public partial class SelectionPanel : UserControl
{
    /// <summary>
    /// Kept in the same order as GroupComboBox items, so an index found here can be used directly
    /// as SelectedIndex.
    /// </summary>
    private List<Group> _groups = new();
    /// <summary>
    /// One fixed file in the per-user local application data folder, shared by every SelectionPanel
    /// instance that persists its choice.
    /// </summary>
    private static readonly string SelectionFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "biorhythm_last_selection.json");

    /// <summary>
    /// True while code sets selections itself. The handlers then skip saving, skip resetting the
    /// person to the first item, and do not raise PersonChanged.
    /// </summary>
    private bool _restoringSelection;
    /// <summary>
    /// Null means no filter. LoadPersons compares it with Person.Gender, ignoring case.
    /// </summary>
    public string? GenderFilter { get; private set; }
    /// <summary>
    /// When false, the selection file is neither read nor written. The constructor runs before an
    /// object initializer can change this, so the initial restore uses the default true.
    /// </summary>
    public bool PersistSelection { get; set; } = true;

    // Минимальный возраст (в полных годах). Null — без ограничения
    public int? MinAgeYears { get; private set; }
    /// <summary>
    /// Not raised when a filter change reselects, or when the selection becomes empty.
    /// </summary>
    public event EventHandler<Person>? PersonChanged;
    /// <summary>
    /// Set on every non-null person selection, including during restores and filter changes. It
    /// keeps the last person when the list empties.
    /// </summary>
    public Person? CurrentPerson { get; private set; }

    public SelectionPanel()
    {
        InitializeComponent();
        // Groups must be loaded first because LoadAndApplySelection looks up the saved group id in
        // _groups.
        LoadGroups();
        LoadAndApplySelection();
        // Reached when there is no saved file, it could not be read, or persistence is off.
        if (GroupComboBox.SelectedIndex < 0 && _groups.Count > 0)
        {
            // fallback, if persist empty
            GroupComboBox.SelectedIndex = 0;
            LoadPersons(_groups[0].Id);
            if (PersonComboBox.ItemCount > 0) PersonComboBox.SelectedIndex = 0;
        }
        UpdateHintsVisibility();

        // Подсказки: по нажатию открываем менеджер групп/персон
        GroupComboBox.PointerPressed += OnGroupComboPointerPressed;
        PersonComboBox.PointerPressed += OnPersonComboPointerPressed;
        // The hint texts share the combo handlers, so clicking a hint opens the manager under the
        // same conditions.
        GroupHintText.PointerPressed += OnGroupComboPointerPressed;
        PersonHintText.PointerPressed += OnPersonComboPointerPressed;
    }

    /// <summary>
    /// Перезагрузить группы и восстановить последний сохраненный выбор.
    /// </summary>
    public void ReloadFromDatabase()
    {
        LoadGroups();
        LoadAndApplySelection();
        // As at construction, with no saved choice the first group and its first person are taken.
        if (GroupComboBox.SelectedIndex < 0 && _groups.Count > 0) GroupComboBox.SelectedIndex = 0;
    }

    private void LoadGroups()
    {
        _groups = DatabaseService.GetAllGroups()
            .OrderBy(g => g.SortOrder)
            .ThenBy(g => g.Id)
            .ToList();
        GroupComboBox.ItemsSource = _groups;
        UpdateHintsVisibility();
    }

    /// <summary>
    /// Replaces the person list but leaves the choice of selected index to the caller.
    /// </summary>
    private void LoadPersons(int groupId)
    {
        var persons = DatabaseService.GetPersonsByGroup(groupId);
        // Фильтр по полу
        if (!string.IsNullOrWhiteSpace(GenderFilter))
        {
            persons = persons.Where(p => string.Equals(p.Gender, GenderFilter, StringComparison.OrdinalIgnoreCase)).ToList();
        }
        // Фильтр по минимальному возрасту
        if (MinAgeYears.HasValue)
        {
            // Clamps negatives to 0 again, although SetMinAge already does so.
            var min = Math.Max(0, MinAgeYears.Value);
            var today = DateTime.Today;
            // A person counts only once the full years are reached. With min 18, someone whose
            // 18th birthday is later this year is excluded.
            persons = persons.Where(p => CalcAgeYears(p.BirthDate.Date, today) >= min).ToList();
        }
        PersonComboBox.ItemsSource = persons;
        UpdateHintsVisibility();
    }

    private void OnGroupSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var group = GroupComboBox?.SelectedItem as Group;
        if (group == null)
        {
            // Uses an empty list rather than null, so ItemCount is 0 and the person hint can show.
            PersonComboBox.ItemsSource = new List<Person>();
            PersonComboBox.SelectedIndex = -1;
            return;
        }
        LoadPersons(group.Id);
        // Если выбор идет восстановлением — не сбрасываем выбор персоны
        if (!_restoringSelection)
        {
            // Outside a restore, a group change always moves to the group's first person, or to
            // none.
            PersonComboBox.SelectedIndex = PersonComboBox.ItemCount > 0 ? 0 : -1;
        }
        if (!_restoringSelection)
        {
            // Runs after the first person is selected, so the new group is stored together with
            // that person.
            SaveSelectionIfComplete();
        }

        UpdateHintsVisibility();
    }

    private void OnPersonSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var person = PersonComboBox?.SelectedItem as Person;
        if (person == null)
        {
            // An empty selection leaves CurrentPerson at its previous value and raises nothing.
            return;
        }

        // В рабочей панели сохраняем последний выбор сразу при выборе персоны
        if (!_restoringSelection && PersistSelection)
        {
            SaveSelectionIfComplete();
        }

        CurrentPerson = person;
        // В промежуточной фазе восстановления выбора не шлем событие наружу
        if (!_restoringSelection)
        {
            PersonChanged?.Invoke(this, person);
        }

        UpdateHintsVisibility();
    }

    private void UpdateHintsVisibility()
    {
        try
        {
            bool groupsExist = _groups.Count > 0;

            // Подсказка в пустой группе
            GroupHintText.IsVisible = !groupsExist;
            // The text is reassigned on each call.
            GroupHintText.Text = "Название группы — нажмите, чтобы добавить в «Имя в БД»";

            if (groupsExist)
            {
                // Показываем подсказку персоны только если список пуст
                PersonHintText.IsVisible = PersonComboBox.ItemCount == 0;
                if (PersonHintText.IsVisible)
                {
                    PersonHintText.Text = "Имя персоны — нажмите, чтобы добавить в «Имя в БД»";
                }
            }
            else
            {
                PersonHintText.IsVisible = false;
            }
        }
        catch
        {
            // Игнорируем возможные ошибки доступа к контролам во время инициализации
        }
    }

    private async void OnGroupComboPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Если есть группы — не пытаемся открывать менеджер по пустой области
        if (_groups.Count > 0) return;
        // The dialog needs an owner Window. If the panel is not hosted in one, nothing opens.
        var window = TopLevel.GetTopLevel(this) as Window;
        if (window is null) return;
        var manager = new GroupManagerWindow();
        await manager.ShowDialog(window);
        // Reloading re-reads groups and restores the saved choice, which may differ from what the
        // manager edited.
        if (manager.DataChanged)
        {
            ReloadFromDatabase();
        }
    }

    private async void OnPersonComboPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Если в группе нет людей — предлагаем перейти в менеджер
        if (_groups.Count == 0) return;
        // The list can also be empty because filters removed everyone, and in that case a click
        // still opens the manager.
        if (PersonComboBox.ItemCount > 0) return;

        var window = TopLevel.GetTopLevel(this) as Window;
        if (window is null) return;
        var manager = new GroupManagerWindow();
        await manager.ShowDialog(window);
        if (manager.DataChanged)
        {
            ReloadFromDatabase();
        }
    }

    /// <summary>
    /// Writes compact JSON of the two ids. Errors are swallowed, so a failed write leaves the
    /// previous file in place.
    /// </summary>
    private void SaveSelectionIfComplete()
    {
        if (!PersistSelection)
        {
            return;
        }
        var group = GroupComboBox?.SelectedItem as Group;
        if (group == null) return;
        var person = PersonComboBox?.SelectedItem as Person;
        if (person == null) return; // требуем и группу и персону

        var last = new LastSelection { GroupId = group.Id, PersonId = person.Id };
        try
        {
            var json = JsonSerializer.Serialize(last, new JsonSerializerOptions { WriteIndented = false });
            File.WriteAllText(SelectionFilePath, json);
        }
        catch { }
    }

    private void LoadAndApplySelection()
    {
        if (!PersistSelection)
        {
            return;
        }

        if (!File.Exists(SelectionFilePath)) return;
        try
        {
            var json = File.ReadAllText(SelectionFilePath);
            var data = JsonSerializer.Deserialize<LastSelection>(json);
            if (data == null) return;

            // Set before any selection is made. The finally block clears it even if parsing or
            // selecting throws.
            _restoringSelection = true;
            // Сначала группы уже загружены (_groups). Выбираем сохраненную группу (если она существует)
            var groupIndex = _groups.FindIndex(g => g.Id == data.GroupId);
            if (groupIndex >= 0)
            {
                GroupComboBox.SelectedIndex = groupIndex;
                var group = _groups[groupIndex];
                LoadPersons(group.Id);
                // После загрузки пытаемся выбрать сохраненную персону
                var persons = (PersonComboBox.ItemsSource as IEnumerable<Person> ?? Enumerable.Empty<Person>()).ToList();
                var personIndex = persons.FindIndex(p => p.Id == data.PersonId);
                // If the saved person sits at position 2, the index becomes 2. If the person is
                // absent, it falls back to 0, or to -1 when the list is empty.
                PersonComboBox.SelectedIndex = personIndex >= 0 ? personIndex : (persons.Count > 0 ? 0 : -1);
            }
            else if (_groups.Count > 0)
            {
                // The saved group no longer exists, so the first group and its first person are
                // used.
                GroupComboBox.SelectedIndex = 0;
                LoadPersons(_groups[0].Id);
                if (PersonComboBox.ItemCount > 0) PersonComboBox.SelectedIndex = 0;
            }

            // старт: объявляем CurrentPerson для любых подписчиков
            var restoredPerson = PersonComboBox?.SelectedItem as Person;
            if (restoredPerson != null)
            {
                CurrentPerson = restoredPerson;
                // This is the single announcement for the restore, because the handler's event is
                // suppressed while the flag is set. During construction no handler can be attached
                // yet.
                PersonChanged?.Invoke(this, restoredPerson);
            }
        }
        catch { }
        finally
        {
            _restoringSelection = false;
        }
    }

    /// <summary>
    /// Whitespace-only input means no filter. " Male " after "male" counts as equal, so nothing
    /// reloads. The flag keeps the refilter from saving or raising PersonChanged, though
    /// CurrentPerson still updates.
    /// </summary>
    public void SetGenderFilter(string? gender)
    {
        var normalized = string.IsNullOrWhiteSpace(gender) ? null : gender.Trim();
        if (string.Equals(GenderFilter, normalized, StringComparison.OrdinalIgnoreCase)) return;
        GenderFilter = normalized;
        var group = GroupComboBox?.SelectedItem as Group;
        if (group != null)
        {
            var prev = PersonComboBox?.SelectedItem as Person;
            try
            {
                _restoringSelection = true;
                LoadPersons(group.Id);
                if (prev != null)
                {
                    var persons = (PersonComboBox?.ItemsSource as IEnumerable<Person>)?.ToList() ?? new List<Person>();
                    var index = persons.FindIndex(p => p.Id == prev.Id);
                    // Keeps the previous person if they still pass the filter. Otherwise it takes
                    // the first person, or none.
                    PersonComboBox.SelectedIndex = index >= 0 ? index : (persons.Count > 0 ? 0 : -1);
                }
                else
                {
                    PersonComboBox.SelectedIndex = PersonComboBox.ItemCount > 0 ? 0 : -1;
                }
            }
            finally { _restoringSelection = false; }
        }
    }

    /// <summary>
    /// Same refilter-and-reselect pattern as SetGenderFilter, driven by the age limit.
    /// </summary>
    public void SetMinAge(int? years)
    {
        // нормализуем: null — без ограничения
        int? normalized = years;
        // A negative limit such as -5 becomes 0, while null stays as "no limit".
        if (normalized.HasValue && normalized.Value < 0) normalized = 0;
        if (MinAgeYears == normalized) return;
        MinAgeYears = normalized;

        var group = GroupComboBox?.SelectedItem as Group;
        if (group != null)
        {
            var prev = PersonComboBox?.SelectedItem as Person;
            try
            {
                _restoringSelection = true;
                LoadPersons(group.Id);
                if (prev != null)
                {
                    var persons = (PersonComboBox?.ItemsSource as IEnumerable<Person>)?.ToList() ?? new List<Person>();
                    var index = persons.FindIndex(p => p.Id == prev.Id);
                    PersonComboBox.SelectedIndex = index >= 0 ? index : (persons.Count > 0 ? 0 : -1);
                }
                else
                {
                    PersonComboBox.SelectedIndex = PersonComboBox.ItemCount > 0 ? 0 : -1;
                }
            }
            finally { _restoringSelection = false; }
        }
    }

    /// <summary>
    /// Takes the year difference and subtracts one if this year's birthday is still ahead. For a
    /// leap-day birth, AddYears lands on the last day of February in common years.
    /// </summary>
    private static int CalcAgeYears(DateTime birth, DateTime today)
    {
        int years = today.Year - birth.Year;
        if (today < birth.AddYears(years)) years--;
        return years;
    }

    /// <summary>
    /// Shape of the saved JSON file. A missing property deserializes to 0, which then matches no id
    /// that the database actually holds.
    /// </summary>
    private class LastSelection
    {
        public int GroupId { get; set; }
        public int PersonId { get; set; }
    }
}
