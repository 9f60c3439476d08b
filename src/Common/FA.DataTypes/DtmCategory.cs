namespace FA.DataTypes.HelperClasses
{
    /// <summary>
    /// Category of a DTM in the catalog.
    /// </summary>
    public enum DtmCategory
    {
        Device,
        Gateway,
        Communication
    }
}
