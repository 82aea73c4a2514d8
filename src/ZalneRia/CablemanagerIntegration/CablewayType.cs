namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// A distinct tray or conduit size, exported as one row of the cableway type sheet. Sizes are
    /// in mm.
    /// </summary>
    internal class CablewayType
    {
        internal CablewayType(string name, string shape, double width, double depth, double diameter, double fillFactor, double weightFactor)
        {
            Name = name;
            Shape = shape;
            Width = width;
            Depth = depth;
            Diameter = diameter;
            FillFactor = fillFactor;
            WeightFactor = weightFactor;
        }

        internal string Name { get; }
        internal string Shape { get; }
        internal double Width { get; }
        internal double Depth { get; }
        internal double Diameter { get; }
        internal double FillFactor { get; }
        internal double WeightFactor { get; }
    }
}
