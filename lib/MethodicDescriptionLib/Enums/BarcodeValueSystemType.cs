namespace MethodicDescriptionLib.Enums
{
    // What one field read from a reagent lot barcode is.
    public enum BarcodeValueSystemType
    {
        MethodicId,
        ReagentDate,
        SerieValue,
        SerieParameter
    }
}
