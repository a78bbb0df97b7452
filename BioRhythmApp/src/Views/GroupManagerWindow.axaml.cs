/*
 * Edits groups and the persons in them, writing each change straight to DatabaseService. The group
 * list is bound to _groups, sorted by SortOrder then Id, and selecting a group fills the person
 * list with one text line per person. Every action that writes sets DataChanged and then reloads
 * either the whole group list or only the current group's persons. Persons are not bound as
 * objects, so edit, delete and move find one again by rebuilding the same text line for each
 * person in the group and comparing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using BioRhythmApp.Models;
using BioRhythmApp.Services;

namespace BioRhythmApp.Views
{
    public partial class GroupManagerWindow : Window
    {
        /// <summary>
        /// Groups in the order shown, so a list index maps straight to an entry here; the move
        /// handlers rely on that to find neighbours.
        /// </summary>
        private List<Group> _groups = new();
        /// <summary>
        /// Lookup by Id, rebuilt together with _groups; ToDictionary throws if two groups share an
        /// Id.
        /// </summary>
        private Dictionary<int, Group> _groupById = new();
        /// <summary>
        /// Becomes true after any write and never goes back to false, so a caller can tell whether
        /// anything was stored while the window was open.
        /// </summary>
        public bool DataChanged { get; private set; }

        /// <summary>
        /// LoadGroups runs before the selection handler is attached, so the first group's persons
        /// are loaded by LoadGroups itself and not by the event.
        /// </summary>
        public GroupManagerWindow()
        {
            InitializeComponent();

            // Первая загрузка групп
            LoadGroups();

            // Подписка на смену выбранной группы
            GroupListBox.SelectionChanged += OnGroupSelectionChanged;
        }

        /// <summary>
        /// Reloads groups from the database and picks a selection. The group with keepGroupId is
        /// selected if it still exists, otherwise the first group is; with no groups, both lists
        /// are cleared.
        /// </summary>
        private void LoadGroups(int? keepGroupId = null)
        {
            // Ties in SortOrder are broken by Id, e.g. SortOrder 1 with Ids 7 and 3 shows Id 3
            // first.
            _groups = DatabaseService.GetAllGroups().OrderBy(g => g.SortOrder).ThenBy(g => g.Id).ToList();
            _groupById = _groups.ToDictionary(g => g.Id);

            GroupListBox.ItemsSource = _groups;

            // No groups: clear the selection and show an empty person list, since there is nothing
            // to select.
            if (_groups.Count == 0)
            {
                GroupListBox.SelectedIndex = -1;
                PersonListBox.ItemsSource = new List<string>();
                return;
            }

            // A kept Id that no longer exists, such as a just-deleted group, falls back to index
            // 0.
            if (keepGroupId.HasValue && _groupById.ContainsKey(keepGroupId.Value))
                GroupListBox.SelectedItem = _groupById[keepGroupId.Value];
            else
                GroupListBox.SelectedIndex = 0;

            // Loads persons here as well, because during construction the SelectionChanged handler
            // is not attached yet.
            if (GroupListBox.SelectedItem is Group selectedGroup)
            {
                LoadPersonsForGroup(selectedGroup.Id);
            }
            else
            {
                PersonListBox.ItemsSource = new List<string>();
            }
        }

        /// <summary>
        /// Shows each person as "Name (dd.MM.yyyy, Gender)", e.g. a birth date of 5 March 1990
        /// becomes "05.03.1990". The edit, delete and move handlers rebuild exactly this format to
        /// match entries, so any change here must be made there too.
        /// </summary>
        private void LoadPersonsForGroup(int groupId)
        {
            var persons = DatabaseService.GetPersonsByGroup(groupId);
            PersonListBox.ItemsSource = persons
                .Select(p => $"{p.Name} ({p.BirthDate:dd.MM.yyyy}, {p.Gender})")
                .ToList();
        }

        /// <summary>
        /// Runs whenever the group selection changes, including selections made by LoadGroups, and
        /// shows an empty person list when nothing is selected.
        /// </summary>
        private void OnGroupSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (GroupListBox.SelectedItem is Group selectedGroup)
            {
                LoadPersonsForGroup(selectedGroup.Id);
            }
            else
            {
                PersonListBox.ItemsSource = new List<string>();
            }
        }

        // ===================== ГРУППЫ =====================

        private async void OnAddGroupClick(object? sender, RoutedEventArgs e)
        {
            var dlg = new NewGroupWindow();
            // A null, empty or whitespace name is treated as cancel and nothing is written.
            var newName = await dlg.ShowDialog<string?>(this);
            if (!string.IsNullOrWhiteSpace(newName))
            {
                DatabaseService.AddGroup(newName);
                DataChanged = true;
                // Reloads without a kept Id, so the first group ends up selected, not the new one.
                LoadGroups();
            }
        }

        private async void OnEditGroupClick(object? sender, RoutedEventArgs e)
        {
            if (GroupListBox.SelectedItem is not Group selectedGroup)
                return;

            var dlg = new EditGroupWindow(selectedGroup.Name);
            var newName = await dlg.ShowDialog<string?>(this);
            // Writes only when the name is non-blank and different from the current one.
            if (!string.IsNullOrWhiteSpace(newName) && newName != selectedGroup.Name)
            {
                DatabaseService.UpdateGroupName(selectedGroup.Id, newName);
                DataChanged = true;
                // Keeps the renamed group selected after the reload.
                LoadGroups(selectedGroup.Id);
            }
        }

        private async void OnDeleteGroupClick(object? sender, RoutedEventArgs e)
        {
            if (GroupListBox.SelectedItem is not Group selectedGroup)
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    "Удаление группы",
                    "Сначала выберите группу.\n", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Info
                ).ShowAsync();
                return;
            }

            var confirm = new ConfirmDeleteWindow();
            confirm.SetContent("Удаление группы", $"Удалить группу «{selectedGroup.Name}»?");
            // The group is deleted only when the dialog returns true; closing it any other way
            // leaves the data alone.
            var result = await confirm.ShowDialog<bool>(this);
            if (result)
            {
                DatabaseService.DeleteGroup(selectedGroup.Id);
                DataChanged = true;
                // Reloads without a kept Id, which selects the first remaining group or clears
                // both lists.
                LoadGroups();
            }
        }

        private void OnMoveGroupUpClick(object? sender, RoutedEventArgs e)
        {
            // The show calls below are not awaited, so the handler returns while the message box
            // is still open.
            int idx = GroupListBox.SelectedIndex;
            if (idx < 0)
            {
                _ = MessageBoxManager.GetMessageBoxStandard(
                    "Перемещение группы",
                    "Сначала выберите группу.\n", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Info).ShowAsync();
                return;
            }
            if (idx == 0)
            {
                _ = MessageBoxManager.GetMessageBoxStandard(
                    "Перемещение группы",
                    "Группа уже на верхней позиции.\n", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Info).ShowAsync();
                return;
            }

            var cur = _groups[idx];
            var prev = _groups[idx - 1];
            // Exchanges the two stored SortOrder values, so the groups trade places on the next
            // sorted load; e.g. SortOrder 2 at index 1 and 5 at index 2 become 5 and 2.
            DatabaseService.SwapGroupSortOrder(cur.Id, cur.SortOrder, prev.Id, prev.SortOrder);
            DataChanged = true;

            LoadGroups(keepGroupId: cur.Id);
            // After the swap the moved group is at idx - 1, so this index and the kept Id point to
            // the same group.
            GroupListBox.SelectedIndex = Math.Max(0, idx - 1);
        }

        private void OnMoveGroupDownClick(object? sender, RoutedEventArgs e)
        {
            int idx = GroupListBox.SelectedIndex;
            if (idx < 0)
            {
                _ = MessageBoxManager.GetMessageBoxStandard(
                    "Перемещение группы",
                    "Сначала выберите группу.\n", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Info).ShowAsync();
                return;
            }
            // The last index cannot move down; this also covers a list with one group.
            if (idx >= _groups.Count - 1)
            {
                _ = MessageBoxManager.GetMessageBoxStandard(
                    "Перемещение группы",
                    "Группа уже на нижней позиции.\n", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Info).ShowAsync();
                return;
            }

            var cur = _groups[idx];
            var next = _groups[idx + 1];
            DatabaseService.SwapGroupSortOrder(cur.Id, cur.SortOrder, next.Id, next.SortOrder);
            DataChanged = true;

            LoadGroups(keepGroupId: cur.Id);
            // Selects the moved group at its new index, capped at the last position.
            GroupListBox.SelectedIndex = Math.Min(_groups.Count - 1, idx + 1);
        }

        // ===================== ПЕРСОНЫ =====================

        private async void OnAddPersonClick(object? sender, RoutedEventArgs e)
        {
            // New persons always go into the selected group, so a group must be selected first.
            if (GroupListBox.SelectedItem is not Group selectedGroup)
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    "Ошибка", "Сначала выберите группу.\n", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Error
                ).ShowAsync();
                return;
            }

            var dialog = new NewPersonWindow();
            var result = await dialog.ShowDialog<bool>(this);
            if (result)
            {
                // Fields come from the dialog after it returns true; GroupId ties the person to
                // the selected group.
                var person = new Person
                {
                    Name = dialog.PersonName,
                    BirthDate = dialog.BirthDate,
                    Gender = dialog.Gender,
                    GroupId = selectedGroup.Id
                };
                DatabaseService.AddPerson(person);
                DataChanged = true;
                LoadPersonsForGroup(selectedGroup.Id);
            }
        }

        private async void OnEditPersonClick(object? sender, RoutedEventArgs e)
        {
            if (GroupListBox.SelectedItem is not Group selectedGroup)
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    "Ошибка", "Сначала выберите группу.", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Error
                ).ShowAsync();
                return;
            }

            // The list holds display strings, so the selection is a string and not a Person.
            if (PersonListBox.SelectedItem is not string selectedPersonDisplay)
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    "Редактирование персоны",
                    "Сначала выберите персону.\n", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Info
                ).ShowAsync();
                return;
            }

            var persons = DatabaseService.GetPersonsByGroup(selectedGroup.Id);
            // Re-reads the group and takes the first person whose rebuilt string matches; persons
            // with identical name, date and gender cannot be told apart.
            var selectedPerson = persons.FirstOrDefault(p =>
                $"{p.Name} ({p.BirthDate:dd.MM.yyyy}, {p.Gender})" == selectedPersonDisplay
            );
            // Returns silently if no person matches, e.g. after the data changed behind the list.
            if (selectedPerson == null)
                return;

            // Opens the same dialog as for adding, prefilled with the current values.
            var dialog = new NewPersonWindow(selectedPerson.Name, selectedPerson.BirthDate, selectedPerson.Gender);
            dialog.Title = "Редактировать персону";

            var result = await dialog.ShowDialog<bool>(this);
            if (result)
            {
                // Changes the loaded object in place so its Id and GroupId carry over into
                // UpdatePerson.
                selectedPerson.Name = dialog.PersonName;
                selectedPerson.BirthDate = dialog.BirthDate;
                selectedPerson.Gender = dialog.Gender;

                DatabaseService.UpdatePerson(selectedPerson);
                DataChanged = true;
                LoadPersonsForGroup(selectedGroup.Id);
            }
        }

        private async void OnDeletePersonClick(object? sender, RoutedEventArgs e)
        {
            if (GroupListBox.SelectedItem is not Group selectedGroup)
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    "Ошибка", "Сначала выберите группу.\n", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Error
                ).ShowAsync();
                return;
            }
            if (PersonListBox.SelectedItem is not string selectedPersonDisplay)
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    "Удаление персоны",
                    "Сначала выберите персону.\n", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Info
                ).ShowAsync();
                return;
            }

            var persons = DatabaseService.GetPersonsByGroup(selectedGroup.Id);
            // Finds the person by the same string comparison as editing.
            var selectedPerson = persons.FirstOrDefault(p =>
                $"{p.Name} ({p.BirthDate:dd.MM.yyyy}, {p.Gender})" == selectedPersonDisplay
            );
            if (selectedPerson == null) return;

            var confirm = new ConfirmDeleteWindow();
            confirm.SetContent("Удаление персоны", $"Удалить персону «{selectedPerson.Name}»?");
            var result = await confirm.ShowDialog<bool>(this);
            if (result)
            {
                // Deletes by Id and refreshes only the person list; the group list is unchanged.
                DatabaseService.DeletePerson(selectedPerson.Id);
                DataChanged = true;
                LoadPersonsForGroup(selectedGroup.Id);
            }
        }

        private async void OnMovePersonClick(object? sender, RoutedEventArgs e)
        {
            // Needs both a group and a person selected; one message covers either case missing.
            if (GroupListBox.SelectedItem is not Group sourceGroup
                || PersonListBox.SelectedItem is not string selectedPersonDisplay)
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    "Ошибка", "Выберите и группу, и персону.\n", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Error).ShowAsync();
                return;
            }

            var persons = DatabaseService.GetPersonsByGroup(sourceGroup.Id);
            var selectedPerson = persons.FirstOrDefault(p =>
                $"{p.Name} ({p.BirthDate:dd.MM.yyyy}, {p.Gender})" == selectedPersonDisplay
            );
            if (selectedPerson == null)
                return;

            // The current group is excluded so a person cannot be moved into the group they are
            // already in.
            var otherGroups = _groups.Where(g => g.Id != sourceGroup.Id).ToList();
            if (otherGroups.Count == 0)
            {
                await MessageBoxManager.GetMessageBoxStandard(
                    "Нет других групп",
                    "Невозможно переместить, других групп нет.", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Info
                ).ShowAsync();
                return;
            }

            // The dialog receives only names and returns a name, so the group is resolved by name
            // afterwards.
            var selectGroupDialog = new SelectGroupWindow(otherGroups.Select(g => g.Name).ToArray());
            var newGroupName = await selectGroupDialog.ShowDialog<string?>(this);
            if (string.IsNullOrWhiteSpace(newGroupName)) return;

            // Takes the first other group with the chosen name.
            var newGroup = otherGroups.First(g => g.Name == newGroupName);
            selectedPerson.GroupId = newGroup.Id;
            DatabaseService.UpdatePerson(selectedPerson);

            DataChanged = true;
            // Reloads the source group, so the moved person disappears from the visible list.
            LoadPersonsForGroup(sourceGroup.Id);
        }

        // ============= ОК / Отмена =============
        private void OnOkClick(object? sender, RoutedEventArgs e)
        {
            // Reloads the groups with the current selection kept before closing.
            LoadGroups((GroupListBox.SelectedItem as Group)?.Id);
            Close();
        }

        private void OnCancelClick(object? sender, RoutedEventArgs e)
        {
            // Closes without undoing anything; changes were already written, and DataChanged keeps
            // its value.
            Close();
        }
    }
}
