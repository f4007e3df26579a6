/*
 * Each mutation override checks whether it runs under the SynchronizationContext captured at
 * construction; when another context or none is current, it runs the base change on the captured
 * one through Send, blocking until done, and otherwise runs it directly.
 */
using System.Collections.ObjectModel;
using System.Threading;

namespace Utilities.SpecialCollections
{
    /// <summary>
    /// An ObservableCollection whose changes made on other threads run on the thread that created it
    /// (its SynchronizationContext, the UI dispatcher in the program), so bound views get their notifications there.
    /// </summary>
    public class SafeNotifiedCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Taken on the constructing thread; when that thread has none, this stays null and every
        /// change runs on the calling thread.
        /// </summary>
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        private bool OnOtherThread
        {
            get { return context != null && SynchronizationContext.Current != context; }
        }

        protected override void InsertItem(int index, T item)
        {
            if (OnOtherThread)
                context.Send(o => base.InsertItem(index, item), null);
            else
                base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (OnOtherThread)
                context.Send(o => base.RemoveItem(index), null);
            else
                base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            if (OnOtherThread)
                context.Send(o => base.SetItem(index, item), null);
            else
                base.SetItem(index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (OnOtherThread)
                context.Send(o => base.MoveItem(oldIndex, newIndex), null);
            else
                base.MoveItem(oldIndex, newIndex);
        }

        protected override void ClearItems()
        {
            if (OnOtherThread)
                context.Send(o => base.ClearItems(), null);
            else
                base.ClearItems();
        }
    }
}
