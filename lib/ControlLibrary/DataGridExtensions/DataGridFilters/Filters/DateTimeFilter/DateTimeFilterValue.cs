using System;

namespace ControlLibrary.DataGridExtensions.DataGridFilters.Filters.DateTimeFilter
{
    // A date range on PropertyName: from MinValue on, up to and including the day of MaxValue; a null bound is open.
    public class DateTimeFilterValue : BasicFilterValue
    {
        public DateTime? MinValue { get; set; }

        public DateTime? MaxValue { get; set; }
    }
}
