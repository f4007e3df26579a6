/*
 * Backs a statistics filter dialog where the user narrows results by date range, device model,
 * device, methodic, series and operator. A shared Parameter object holds the chosen items.
 * vmStatisticParameters fills each candidate list with a DISTINCT query over statisticsbyposition,
 * limited by the date range and the selection one level up, and leaves out items already chosen. A
 * change to a selected collection refreshes the lists below it, and removing a parent also removes
 * its selected children, which cascades further down. Save raises OnStatisticParametersSet so
 * listeners can read the parameter, then closes the workspace.
 */
using DataAccess.Entities;
using SubSonic.Query;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Runtime.CompilerServices;
using Rotor.Process.Processing.View;
using Rotor.Process.Processing.Localization;

namespace Rotor.Process.Processing.ViewModel {
    /// <summary>
    /// Статистические параметры для вычисления результатов в целом
    /// </summary>
    public class Parameter {
        public DateTime FilterFromDate { get; set; }
        public DateTime FilterToDate { get; set; }
        /// <summary>
        /// Each Selected collection holds the picks for one filter level. vmStatisticParameters
        /// watches the model, device, methodic and series collections to prune and refresh the
        /// lists below them.
        /// </summary>
        public ObservableCollection<DeviceModelNames> SelectedModels { get; set; }
        public ObservableCollection<DeviceNames> SelectedDevices { get; set; }
        public ObservableCollection<MethodicNames> SelectedMethodics { get; set; }
        public ObservableCollection<Serie> SelectedSeries { get; set; }
        public ObservableCollection<CreatedBy> SelectedCreatedBy { get; set; }

        public Parameter() {
            SelectedModels = new ObservableCollection<DeviceModelNames>();
            SelectedDevices = new ObservableCollection<DeviceNames>();
            SelectedMethodics = new ObservableCollection<MethodicNames>();
            SelectedSeries = new ObservableCollection<Serie>();
            SelectedCreatedBy = new ObservableCollection<CreatedBy>();

            // The upper bound is tomorrow, and addDateParametes adds one more day, so with the
            // defaults the query runs from 30 days ago to two days ahead.
            FilterToDate = DateTime.Today.AddDays(1);
            FilterFromDate = DateTime.Today.AddDays(-30); // разумное ограничение для столь непростых запросов
        }
    }

    /// <summary>
    /// Параметр запроса строкового типа
    /// </summary>
    public abstract class StringParam : IName {
        #region abstract members
        public abstract string Name { get; set; }
        #endregion
        public override string ToString() {
            // The value is bound as a query parameter (vmStatisticsReport.BuildIn), so it is not quoted.
            return Name;
        }
    }

    /// <summary>
    /// Параметр запроса численного типа
    /// </summary>
    public abstract class IdParam : IId {
        #region abstract members
        public abstract long Id { get; set; }
        #endregion
        /// <summary>
        /// Yields the Id as text, for example 42 becomes "42".
        /// </summary>
        public override string ToString() {
            return Id.ToString();
        }
    }

    /// <summary>
    /// Модель прибора
    /// </summary>
    public class DeviceModelNames : IdParam, IName {
        // Id -->  statisticsbyposition.ModelID
        // name --> statisticsbyposition.ModelName 

        public override long Id { get; set; }
        /// <summary>
        /// Filled by refreshModels, whose Select aliases ModelId and ModelName onto Id and name.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Прибор
    /// </summary>
    public class DeviceNames : IdParam, IParent, IName {
        // Id -->  statisticsbyposition.DeviceID
        // IdParent -->  statisticsbyposition.ModelID
        // name --> statisticsbyposition.DeviceName 

        public override long Id { get; set; }
        /// <summary>
        /// Holds the model Id; removeSelected compares it with removed models to drop this device
        /// from the selection.
        /// </summary>
        public long IdParent { get; set; }
        public string Name { get; set; }
    }


    /// <summary>
    /// Методика
    /// </summary>
    public class MethodicNames : IdParam, IParent, IName {
        // Id -->  dbo.statisticsbyposition.MethodicID
        // IdParent -->  dbo.statisticsbyposition.DeviceID
        // name --> dbo.statisticsbyposition.MethodicshortName 

        public override long Id { get; set; }
        /// <summary>
        /// Holds the device Id, used by removeSelected when a device is deselected.
        /// </summary>
        public long IdParent { get; set; }

        /// <summary>
        /// Filled from MethodicGroupName and MethodicName by the Select in refreshMethodis.
        /// </summary>
        public string GroupName { get; set; }
        public string ParentName { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Серия
    /// </summary>
    public class Serie : IdParam, IParent, IName {
        // Id -->  dbo.statisticsbyposition.SerieID
        // IdParent -->  dbo.statisticsbyposition.MethodicID
        // name -->  dbo.statisticsbyposition.Serie 

        public override long Id { get; set; }
        /// <summary>
        /// Holds the methodic Id; ParentName is filled from MethodicshortName in refreshSeries.
        /// </summary>
        public long IdParent { get; set; }
        public string ParentName { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Оператор
    /// </summary>
    public class CreatedBy : StringParam {
        // name -->  dbo.statisticsbypositions.CreatedBy

        public override string Name { get; set; }
    }

    /// <summary>
    /// Модель выбора параметров для статистики
    /// </summary>
    public class vmStatisticParameters : Utilities.MVVM.MultiViewWorkspace<viewStatisticParameters> {

        /// <summary>
        /// Параметры фильтрации результатов
        /// </summary>
        public Parameter parameter { get; private set; }

        /// <summary>
        /// Candidate lists for selection. Each refresh method replaces the whole instance and then
        /// raises a property change, so bindings must follow the property rather than keep the old
        /// collection.
        /// </summary>
        public ObservableCollection<DeviceModelNames> Models { get; set; }
        public ObservableCollection<DeviceNames> Devices { get; set; }
        public ObservableCollection<MethodicNames> Methodics { get; set; }
        public ObservableCollection<Serie> Series { get; set; }
        public ObservableCollection<CreatedBy> CreatedByList { get; set; }

        /// <summary>
        /// Событие выбора параметров Статистики
        /// </summary>
        public event Action OnStatisticParametersSet;

        /// <summary>
        /// Handlers are attached before the first refreshes, and those refreshes already read any
        /// selection present in param, so a reused Parameter starts with filtered lists.
        /// SelectedCreatedBy gets no handler, so picking operators changes no other list.
        /// </summary>
        public vmStatisticParameters(Parameter param) {
            DisplayName = StatisticParametersRes.FilteringParameters;

            parameter = param;

            parameter.SelectedModels.CollectionChanged += SelectedModels_CollectionChanged;
            parameter.SelectedDevices.CollectionChanged += SelectedDevices_CollectionChanged;
            parameter.SelectedMethodics.CollectionChanged += SelectedMethodics_CollectionChanged;
            parameter.SelectedSeries.CollectionChanged += SelectedSeries_CollectionChanged;

            refreshModels();
            refreshDevices();
            refreshMethodis();
            refreshSeries();
            refreshUsers();
        }

        #region Support methodes
        private void addDateParametes(SqlQuery q) {
            // This must be the first filter on every query, because it opens the WHERE clause with
            // Where while the other helpers append with And. The extra day keeps rows created
            // during the FilterToDate day itself: a FilterToDate of the 10th lets CreatedOn run up
            // to the 11th.
            q.Where(DatabaseInfo.cschema.statisticsbypositionsDef.CreatedOn).IsBetweenAnd(parameter.FilterFromDate, parameter.FilterToDate.AddDays(1));
        }

        private void addModelParametes(SqlQuery q) {
            // Copies the selected model Ids. An empty selection adds no condition, so every model
            // in the date range passes.
            var ids = new long[parameter.SelectedModels.Count];
            int i = 0;
            foreach (var item in parameter.SelectedModels)
                ids[i++] = item.Id;
            if (ids.Length > 0)
                q.And(statisticsbypositionsTable.ModelIdColumnQualifiedName).In(ids);
        }

        /// <summary>
        /// Works like addModelParametes but returns whether a condition was added, so callers can
        /// stop at the most specific level that has a selection.
        /// </summary>
        private bool addDeviceParametes(SqlQuery q) {
            var ids = new long[parameter.SelectedDevices.Count];
            int i = 0;
            foreach (var item in parameter.SelectedDevices)
                ids[i++] = item.Id;
            if (ids.Length > 0) {
                q.And(statisticsbypositionsTable.DeviceIdColumnQualifiedName).In(ids);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when at least one methodic is selected and its IN filter was added.
        /// </summary>
        private bool addSelectedMethodicsParametes(SqlQuery q) {
            var ids = new long[parameter.SelectedMethodics.Count];
            int i = 0;
            foreach (var item in parameter.SelectedMethodics)
                ids[i++] = item.Id;
            if (ids.Length > 0) {
                q.And(statisticsbypositionsTable.MethodicIdColumnQualifiedName).In(ids);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when at least one series is selected and its IN filter was added.
        /// </summary>
        private bool addSelectedSeriesParametes(SqlQuery q) {
            var ids = new long[parameter.SelectedSeries.Count];
            int i = 0;
            foreach (var item in parameter.SelectedSeries)
                ids[i++] = item.Id;

            if (ids.Length > 0) {
                q.And(statisticsbypositionsTable.SerieIdColumnQualifiedName).In(ids);
                return true;
            }
            return false;
        }

        void refreshUsers() {
            var q = new Select(ROTOR_DB_dboDB.dbo, "DISTINCT CreatedBy as name").From<statisticsbyposition>();
            addDateParametes(q);

            // Only the deepest level with a selection is applied, in the order series, methodics,
            // devices, models. For example, with no series and two methodics chosen, the methodic
            // IN filter is added and the && chain stops, so device and model selections add
            // nothing.
            if (!addSelectedSeriesParametes(q) && !addSelectedMethodicsParametes(q) && !addDeviceParametes(q))
                addModelParametes(q);

            // Operators already picked are excluded, so the list offers only new choices.
            if (parameter.SelectedCreatedBy.Count > 0) {
                var exceptList = new List<string>();
                foreach (var item in parameter.SelectedCreatedBy)
                    exceptList.Add(item.Name);
                q.And(statisticsbypositionsTable.CreatedByColumnQualifiedName).NotIn(exceptList);
            }

            // A new instance is built, and the property change below tells bindings to switch to
            // it.
            CreatedByList = new ObservableCollection<CreatedBy>();
            foreach (CreatedBy item in q.ExecuteTypedList<CreatedBy>())
                CreatedByList.Add(item);

            OnPropertyChanged<vmStatisticParameters>(o => o.CreatedByList);
        }

        void refreshSeries() {
            Series = new ObservableCollection<Serie>();

            var q = new Select(ROTOR_DB_dboDB.dbo, "DISTINCT SerieId as Id, MethodicId as IdParent, MethodicshortName as ParentName, Serie as Name").From<statisticsbyposition>();
            addDateParametes(q);

            // Narrows by methodics if any are chosen, otherwise by devices, otherwise by models.
            if (!addSelectedMethodicsParametes(q) && !addDeviceParametes(q))
                addModelParametes(q);

            // Already selected series are left out so they cannot be picked twice.
            if (parameter.SelectedSeries.Count > 0)
                q.And(statisticsbypositionsTable.SerieIdColumnQualifiedName).NotIn(getSelectedIds(parameter.SelectedSeries));
            foreach (Serie item in q.ExecuteTypedList<Serie>())
                Series.Add(item);

            OnPropertyChanged<vmStatisticParameters>(o => o.Series);
        }

        /// <summary>
        /// Collects the Ids of the given items into a list for the NotIn conditions.
        /// </summary>
        private static IEnumerable<long> getSelectedIds<T>(IEnumerable<T> items) where T : IId {
            var idsList = new List<long>();
            foreach (var item in items)
                idsList.Add(item.Id);

            return idsList;
        }

        void refreshMethodis() {

            Methodics = new ObservableCollection<MethodicNames>();

            var q = new Select(ROTOR_DB_dboDB.dbo, "DISTINCT MethodicId as Id, DeviceId as IdParent, MethodicName as ParentName, MethodicGroupName as GroupName, MethodicshortName as Name").From<statisticsbyposition>();
            addDateParametes(q);

            // Narrows by devices if any are chosen, otherwise by models.
            if (!addDeviceParametes(q))
                addModelParametes(q);

            if (parameter.SelectedMethodics.Count > 0)
                q.And(statisticsbypositionsTable.MethodicIdColumnQualifiedName).NotIn(getSelectedIds(parameter.SelectedMethodics));
            foreach (MethodicNames item in q.ExecuteTypedList<MethodicNames>())
                Methodics.Add(item);

            OnPropertyChanged<vmStatisticParameters>(o => o.Methodics);
        }

        void refreshModels() {

            Models = new ObservableCollection<DeviceModelNames>();
            // Models are filtered only by date and their own selection, so this list never depends
            // on the other levels.
            var q = new Select(ROTOR_DB_dboDB.dbo, "DISTINCT ModelId as Id, ModelName as name").From<statisticsbyposition>();
            addDateParametes(q);

            if (parameter.SelectedModels.Count > 0)
                q.And(statisticsbypositionsTable.ModelIdColumnQualifiedName).NotIn(getSelectedIds(parameter.SelectedModels));
            foreach (DeviceModelNames item in q.ExecuteTypedList<DeviceModelNames>())
                Models.Add(item);

            OnPropertyChanged<vmStatisticParameters>(o => o.Models);
        }

        void refreshDevices() {

            Devices = new ObservableCollection<DeviceNames>();
            var q = new Select(ROTOR_DB_dboDB.dbo, "DISTINCT DeviceId as Id, ModelId as IdParent, DeviceName as name").From<statisticsbyposition>();
            addDateParametes(q);
            // Always applied; with no model selected it adds nothing and every device in the date
            // range is listed.
            addModelParametes(q);

            if (parameter.SelectedDevices.Count > 0)
                q.And(statisticsbypositionsTable.DeviceIdColumnQualifiedName).NotIn(getSelectedIds(parameter.SelectedDevices));

            foreach (DeviceNames item in q.ExecuteTypedList<DeviceNames>())
                Devices.Add(item);

            OnPropertyChanged<vmStatisticParameters>(o => o.Devices);
        }

        /// <summary>
        /// Drops from selected every child whose IdParent equals the Id of any removed parent.
        /// Matches go into a separate list first because removing items while enumerating selected
        /// would fail. Each Remove raises that collection's own CollectionChanged, so removing a
        /// model drops its devices, that handler drops their methodics, and the next one drops
        /// their series.
        /// </summary>
        private static void removeSelected<TChild>(System.Collections.ICollection oldItems, ICollection<TChild> selected) where TChild : IParent {
            var ids = new long[oldItems.Count];
            int i = 0;
            foreach (IId item in oldItems)
                ids[i++] = item.Id;

            var removed = new List<TChild>();
            foreach (var item in selected)
                if (ids.Contains(item.IdParent))
                    removed.Add(item);
            foreach (var item in removed)
                selected.Remove(item);
        }

        private void SelectedSeries_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // Only Add and Remove trigger work here; other actions, such as the Reset raised by
            // Clear, refresh nothing. Series are the last level above operators, so only the user
            // list is refreshed.
            switch (e.Action) {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    refreshUsers();
                    break;
            }
        }

        private void SelectedMethodics_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // A new methodic narrows the series list and, when no series is selected, the
                    // operator list.
                    refreshSeries();
                    refreshUsers();
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // Pruning runs before the refresh so the query sees the final selection.
                    // The user list is refreshed here too, as it is filtered by the methodics
                    // when no series is selected.
                    removeSelected(e.OldItems, parameter.SelectedSeries);
                    refreshSeries();
                    refreshUsers();
                    break;
            }
        }

        private void SelectedDevices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Only the methodic list is refreshed; the series and operator lists keep
                    // their contents until a methodic selection changes.
                    refreshMethodis();
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // Pruning methodics raises their Remove handler, which in turn prunes series
                    // and refreshes the series and operator lists.
                    removeSelected(e.OldItems, parameter.SelectedMethodics);
                    refreshMethodis();
                    break;
            }
        }

        private void SelectedModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Only the device list is refreshed when a model is added.
                    refreshDevices();
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // Pruning devices cascades through the device handler to methodics and then
                    // series before the device list is rebuilt.
                    removeSelected(e.OldItems, parameter.SelectedDevices);
                    refreshDevices();
                    break;
            }
        }
        #endregion

        #region Command members

        /// <summary>
        /// Уведомление подписчиков о выборе параметров статистики и закрытие рабочего пространства
        /// </summary>
        public void Save() {
            // отсюда все устанавливают свои параметры

            if (OnStatisticParametersSet != null)
                OnStatisticParametersSet();

            // Subscribers run before this close, so they can still read parameter while the
            // workspace is open.
            CloseCommand.Execute(null); // закрываем текущее рабочее пространство
        }
        #endregion
    }
}
