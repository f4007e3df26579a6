/*
 * Checks, against a counting fake provider holding the values 100 to 124, that the paging list
 * asks for the count once, loads each 10-item page once, and after Refresh rereads the count and
 * raises one Reset.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Utilities.DataVirtualization;
using Xunit;

namespace Rotor.Tests
{
    public class VirtualizationTests
    {
        private class Provider : IItemsProvider<int>
        {
            public List<int> Items = Enumerable.Range(100, 25).ToList();
            public int Counts;
            /// <summary>
            /// Start index of each FetchRange call, in call order, so the test can see which pages
            /// were loaded.
            /// </summary>
            public List<int> Starts = new List<int>();

            public int FetchCount()
            {
                Counts++;
                return Items.Count;
            }

            public IList<int> FetchRange(int startIndex, int count)
            {
                Starts.Add(startIndex);
                return Items.Skip(startIndex).Take(count).ToList();
            }
        }

        // The lists page through a provider (the samples list uses pages of 30): each page is fetched
        // once, IndexOf searches beyond the loaded pages, Refresh asks the provider again.
        [Fact]
        public void PagesAreFetchedOnceUntilRefresh()
        {
            var provider = new Provider();
            var list = new VirtualizingCollection<int>(provider, 10);
            var resets = 0;
            list.CollectionChanged += (s, e) => resets += e.Action == NotifyCollectionChangedAction.Reset ? 1 : 0;

            Assert.Equal(25, list.Count);
            // Index 12 falls in the page starting at 10, so this loads that page; index 13 reuses
            // it without a fetch.
            Assert.Equal(112, list[12]);
            Assert.Equal(113, list[13]);
            Assert.Equal(22, list.IndexOf(122));
            Assert.Equal(-1, list.IndexOf(5));
            // IndexOf(122) loaded pages 0 and 20 but not page 10 again; IndexOf(5) fetched
            // nothing, since all three pages were already loaded.
            Assert.Equal(new[] { 10, 0, 20 }, provider.Starts);
            Assert.Equal(1, provider.Counts);

            // Leaves 120 to 124, so the refreshed count is 5.
            provider.Items.RemoveRange(0, 20);
            list.Refresh();

            Assert.Equal(1, resets);
            Assert.Equal(new[] { 120, 121, 122, 123, 124 }, list.ToArray());
            Assert.Equal(2, provider.Counts);
        }
    }
}
