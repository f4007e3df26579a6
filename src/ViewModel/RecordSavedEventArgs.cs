/*
 * Event arguments carrying one saved record of any type, set once in the constructor and read-only
 * to handlers.
 */
using System;

namespace Rotor.ViewModel
{
    /// <summary>
    /// Event arguments carrying a saved record
    /// </summary>
    public class RecordSavedEventArgs<RecordType> : EventArgs
    {
        #region Свойства

        public RecordType SavedRecord { get; private set; }

        #endregion Свойства

        #region Конструкторы

        public RecordSavedEventArgs(RecordType savedRecord)
        {
            SavedRecord = savedRecord;
        }

        #endregion Конструкторы
    }
}
