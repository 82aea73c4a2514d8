using Autodesk.Revit.DB;

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// A point where cableways meet or equipment connects, exported as one row of the node sheet.
    /// </summary>
    internal class Node
    {
        internal Node(XYZ point, string name, string description, string locationCode)
        {
            Point = point;
            Name = name;
            Description = description;
            LocationCode = locationCode;
        }

        internal XYZ Point { get; }
        internal string Name { get; }
        internal string Description { get; }
        internal string LocationCode { get; }

        /// <summary>
        /// The point in metres; Revit's internal unit is the foot.
        /// </summary>
        internal double X => Point.X * 0.3048;
        internal double Y => Point.Y * 0.3048;
        internal double Z => Point.Z * 0.3048;
    }
}
