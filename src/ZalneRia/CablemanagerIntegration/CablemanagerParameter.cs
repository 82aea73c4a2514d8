/*
 * Lists the parameters the integration reads from elements; TagNodes passes Building to
 * CablemanagerParameters.GetGuid to read an element's building value.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;

namespace ZalneRia.CablemanagerIntegration
{
    internal enum CablemanagerParameter
    {
        /// <summary>
        /// None is the zero value, so a default CablemanagerParameter is None.
        /// </summary>
        None,
        /// <summary>
        /// Segregation members repeat in groups of four (code, width, fill factor, installation
        /// method) for slots one to five.
        /// </summary>
        SegregationCode1,
        SegregationWidth1,
        SegregationFillFactor1,
        SegregationInstallationMethod1,
        SegregationCode2,
        SegregationWidth2,
        SegregationFillFactor2,
        SegregationInstallationMethod2,
        SegregationCode3,
        SegregationWidth3,
        SegregationFillFactor3,
        SegregationInstallationMethod3,
        SegregationCode4,
        SegregationWidth4,
        SegregationFillFactor4,
        SegregationInstallationMethod4,
        SegregationCode5,
        SegregationWidth5,
        SegregationFillFactor5,
        SegregationInstallationMethod5,
        Building,
        ProjectPath
    }
}
