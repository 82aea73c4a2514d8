namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// A distinct segregation code, exported as one row of the segregation code sheet.
    /// </summary>
    internal class SegregationCode
    {
        internal SegregationCode(string name, string description, int sortOrder)
        {
            Name = name;
            Description = description;
            SortOrder = sortOrder;
        }

        internal string Name { get; }
        internal string Description { get; }
        internal int SortOrder { get; }
    }
}
