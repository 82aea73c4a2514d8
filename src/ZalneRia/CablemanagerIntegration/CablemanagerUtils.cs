using Autodesk.Revit.UI;
using System;

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// Unit conversions between Revit's internal feet and mm, and the shared dialog icon.
    /// </summary>
    internal static class CablemanagerUtils
    {
        private const double MillimetresPerFoot = 304.8;

        /// <summary>
        /// Converts feet to mm, rounded to the given number of decimals.
        /// </summary>
        internal static double ConvertValueToMM(double value, int decimals = 2)
        {
            return Math.Round(value * MillimetresPerFoot, decimals);
        }

        internal static double ConvertMMToInternalUnits(double value)
        {
            return value / MillimetresPerFoot;
        }

        internal static TaskDialogIcon GetTaskDialogIcon()
        {
            return TaskDialogIcon.TaskDialogIconInformation;
        }
    }
}
