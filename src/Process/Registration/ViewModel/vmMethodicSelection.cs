/*
 * Lets the user pick methodics and reports the choice through SelectionComplete. The chosen items
 * accumulate in SelectedMethodicList. Commit hands that same collection to the event, emptied
 * first when cancelling, and then closes the workspace. CanCommit allows completion only when at
 * least one methodic is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Rotor.Process.Registration.View;
using Rotor.Process.Registration.ViewModel;
using DataAccess.Entities;
using Utilities.MVVM;
using System.Windows;
using Rotor.Process.Registration.Localization;

namespace Rotor.Process.Registration.ViewModel
{
    /// <summary>
    /// Класс WPF-элемента для работы со списком назначений методик
    /// </summary>
    class vmMethodicSelection : MultiViewWorkspace<viewMethodicSelection>
    {
        #region События
        /// <summary>
        /// Событие завершения выбора методик
        /// </summary>
        public event Action<ICollection<Methodic>> SelectionComplete = (a) => {};
        #endregion

        /// <summary>
        /// Collapsed by default; code using this view model sets it to show the header.
        /// </summary>
        public Visibility HeaderVisibility { get; set; }

        #region Конструкторы
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public vmMethodicSelection()
        {
            HeaderVisibility = Visibility.Collapsed;
            DisplayName = MethodicSelectionRes.SelectMethodicsText;
            SelectedMethodicList = new ObservableCollection<Methodic>();
        }
        #endregion

        #region Свойства
        public void ActivateFilterStyle()
        {
            MainContent.ActivateFilterStyle();
        }

        /// <summary>
        /// Набор (коллекция) выделенных методик
        /// </summary>
        public ObservableCollection<Methodic> SelectedMethodicList { get; set; }
        #endregion

        #region Методы

        public void OnUpdateProperty(string property)
        {
            // Lets outside code raise PropertyChanged for any property name on this view model.
            OnPropertyChanged(property);
        }

        #region команда SelectionComplete
        public bool CanCommit()
        {
            return (SelectedMethodicList.Count > 0);
        }

        /// <summary>
        /// Обработка нажатия на кнопку готово
        /// </summary>
        public void Commit(bool cancel)
        {
            if (cancel)
            {
                // Clearing the shared collection makes a cancel report an empty selection, and the
                // items are gone for anyone holding the list.
                SelectedMethodicList.Clear();
            }
            // The event starts with an empty handler, so raising it needs no null check; handlers
            // run before the workspace closes.
            SelectionComplete(SelectedMethodicList);
            CloseCommand.Execute(null);
        }
        #endregion
        #endregion
    }
}
