namespace ControlLibrary.DataGridExtensions.DataGridFilters.Filters
{
    // The condition of one column filter, as the items providers get it: which property it restricts.
    public class BasicFilterValue
    {
        public string PropertyName { get; set; }
    }
}
