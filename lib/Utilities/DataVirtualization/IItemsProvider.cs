using System.Collections.Generic;

namespace Utilities.DataVirtualization
{
    /// <summary>
    /// A source of items read page by page: the number of items, and the items of one range (in list order).
    /// </summary>
    public interface IItemsProvider<T>
    {
        int FetchCount();

        IList<T> FetchRange(int startIndex, int count);
    }

    public interface IRefreshableVirtualizingCollection
    {
        void Refresh();
    }
}
