namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// One segregated part of a cableway, exported as one row of the cableway segment sheet.
    /// </summary>
    internal class Segment
    {
        internal Segment(string name, double width, SegregationCode segregationCode, string installationMethod, double fillFactor)
        {
            Name = name;
            Width = width;
            SegregationCode = segregationCode;
            InstallationMethod = installationMethod;
            FillFactor = fillFactor;
        }

        internal string Name { get; }
        /// <summary>
        /// Width in mm.
        /// </summary>
        internal double Width { get; }
        internal SegregationCode SegregationCode { get; }
        internal string InstallationMethod { get; }
        internal double FillFactor { get; }
    }
}
