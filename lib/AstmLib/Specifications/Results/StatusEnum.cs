namespace AstmLib.Specifications.Results
{
    // Order status after a result is judged; the codes are those of the order status column.
    public enum StatusEnum
    {
        Rerunning = 0,
        Resulted = 1
    }
}
