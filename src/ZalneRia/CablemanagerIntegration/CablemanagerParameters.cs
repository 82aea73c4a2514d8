using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// Reads and writes the shared parameters of CablemanagerParameter. Widths are in mm.
    /// </summary>
    internal static class CablemanagerParameters
    {
        /// <summary>
        /// Each member's fixed GUID ends in its number.
        /// </summary>
        internal static Guid GetGuid(CablemanagerParameter parameter)
        {
            return new Guid($"7c2f4a9e-3b51-4d8a-9e06-{(int)parameter:x12}");
        }

        /// <summary>
        /// True when the element has the code, width, fill factor and installation method of
        /// segments 1 to 5.
        /// </summary>
        internal static bool IsValidated(Element element)
        {
            return Enumerable.Range((int)CablemanagerParameter.SegregationCode1, 20)
                .All(i => element.get_Parameter(GetGuid((CablemanagerParameter)i)) != null);
        }

        internal static string GetSegregationCode(Element element, int segment) => Get(element, "SegregationCode", segment)?.AsString() ?? "";

        internal static double GetSegmentWidth(Element element, int segment) => CablemanagerUtils.ConvertValueToMM(Get(element, "SegregationWidth", segment)?.AsDouble() ?? 0);

        internal static double GetSegmentFillFactor(Element element, int segment) => Get(element, "SegregationFillFactor", segment)?.AsDouble() ?? 0;

        internal static string GetSegmentInstallationMethod(Element element, int segment) => Get(element, "SegregationInstallationMethod", segment)?.AsString() ?? "";

        internal static void SetSegregationCode(string value, Element element, int segment) => Get(element, "SegregationCode", segment)?.Set(value);

        /// <summary>
        /// Sets the width from a value in mm; text that is not a number is ignored.
        /// </summary>
        internal static void SetSegmentWidth(string value, Element element, int segment)
        {
            if (double.TryParse(value, out double width))
                Get(element, "SegregationWidth", segment)?.Set(CablemanagerUtils.ConvertMMToInternalUnits(width));
        }

        /// <summary>
        /// Text that is not a number is ignored.
        /// </summary>
        internal static void SetSegmentFillFactor(string value, Element element, int segment)
        {
            if (double.TryParse(value, out double fillFactor))
                Get(element, "SegregationFillFactor", segment)?.Set(fillFactor);
        }

        internal static void SetSegmentInstallationMethod(string value, Element element, int segment) => Get(element, "SegregationInstallationMethod", segment)?.Set(value);

        private static Parameter Get(Element element, string name, int segment)
        {
            var parameter = (CablemanagerParameter)Enum.Parse(typeof(CablemanagerParameter), $"{name}{segment}");
            return element.get_Parameter(GetGuid(parameter));
        }
    }
}
