/*
 * View model for editing a reagent serie's parameter values. The constructor copies each
 * SerieValue into an editable ValueOfSerie row and records the serie name, methodic name and
 * expiration date. CanSave passes only when every row is filled and has no error text, and the
 * serie name and date are set. Save then parses the rows to doubles and raises SerieEntered before
 * ValuesEntered. Close asks for confirmation before running CloseCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Rotor.Helpers;
using Rotor.Process.Analysis.View;
using Rotor.Process.Analysis.Localization;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Process.Analysis.ViewModel
{
    internal class vmSerieValuesEdit : Utilities.MVVM.MultiViewWorkspace<viewSerieValuesEdit>
    {
        #region fields

        private readonly ReagentSerie Entity;
        #endregion
        #region .ctor
        public vmSerieValuesEdit(ReagentSerie serie, IEnumerable<SerieValue> list)
        {
            Entities = new ObservableCollection<ValueOfSerie>();
            foreach (SerieValue unit in list)
            {
                // Null values become "" so every row holds a string, which CanSave then counts as
                // unfilled.
                Entities.Add(new ValueOfSerie(unit.ConfParam.Name, (string.IsNullOrEmpty(unit.Value)) ? "" : unit.Value));
            }
            Entity = serie;
            Serie = serie.Serie;
            MethodicName = serie.Methodic.Name;
            ExpirationOn = serie.ExpirationOn;
            
            // Computed once here, so changing ExpirationOn later does not update it; a serie
            // expiring today still counts as not expired.
            IsNotSerieExpired = ExpirationOn >= DateTime.Today;
            DisplayName = RegisterSerieRes.Serie;
        }
        #endregion

        #region properties
        public bool IsNotSerieExpired { get; set; }
        public string MethodicName { get; set; }
        public string Serie { get; set; }
        public DateTime ExpirationOn { get; set; }
        public ObservableCollection<ValueOfSerie> Entities { get; set; }
        public string EntityNameHeader
        {
            get { return RegisterSerieRes.Parameter; }
        }
        public string EntityValueHeader
        {
            get { return RegisterSerieRes.Value; }
        }
        #endregion

        #region events

        public event Action<IEnumerable<double>> ValuesEntered;
        public event Action<object[]> SerieEntered;
        #endregion
        #region utilites
        public bool CanSave()
        {
            if (Entity == null)
                return false;
            bool result = true;
            foreach (ValueOfSerie unit in Entities)
            {
                if (string.IsNullOrEmpty(unit.Value) || (!string.IsNullOrEmpty(unit.Error)))
                {
                    result = false;
                    break;
                }
            }
            // DateTime.MinValue is the default date, so this rejects a serie whose expiration was
            // never set.
            return result && ExpirationOn > DateTime.MinValue && !string.IsNullOrEmpty(Serie);
        }

		public void Save()
		{
		    // Nothing is parsed or raised unless ValuesEntered has a subscriber, even if
		    // SerieEntered has one.
		    if (ValuesEntered != null)
            {
                double[] array = new double[Entities.Count];
                int i = 0;
                foreach (ValueOfSerie unit in Entities)
                {
                    // The array keeps the row order of Entities, and parsing follows the current
                    // culture.
                    array[i++] = double.Parse(unit.Value);
                }
                if (SerieEntered != null)
                {
                    // Subscribers read the payload by position: index 0 is the serie string, index
                    // 1 the expiration DateTime.
                    SerieEntered(new object[] { Serie, ExpirationOn });
                }
                if (ValuesEntered != null)
                {
                    ValuesEntered(array);
                }
            }
        }

        public void Close()
        {
            // If the user declines, the workspace stays open with its edits intact.
            if (Shugar.YesNoConfirm(Properties.Resources.ConfirmCancelMessage))
            {
                CloseCommand.Execute(null);
            }
        }
        #endregion
    }
}
