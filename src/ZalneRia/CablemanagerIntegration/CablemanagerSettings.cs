using Autodesk.Revit.DB;
using System.IO;

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// Export defaults for the session and the project's export folder.
    /// </summary>
    internal static class CablemanagerSettings
    {
        private static Document s_document;
        private static double s_defaultFillFactor = 1;
        private static double s_defaultWeightFactor = 1;
        private static string s_defaultSegregationCode = "";
        private static string s_defaultInstallationMethod = "";

        internal static bool UseBuildingInNaming { get; set; }

        /// <summary>
        /// Remembers the document whose project information holds the export folder.
        /// </summary>
        internal static void Initialize(Document document)
        {
            s_document = document;
        }

        internal static double GetDefaultFillFactor() => s_defaultFillFactor;

        internal static void SetDefaultFillFactor(double fillFactor) => s_defaultFillFactor = fillFactor;

        internal static double GetDefaultWeightFactor() => s_defaultWeightFactor;

        internal static void SetDefaultWeightFactor(double weightFactor) => s_defaultWeightFactor = weightFactor;

        internal static string GetDefaultSegregationCode() => s_defaultSegregationCode;

        internal static void SetDefaultSegregationCode(string segregationCode) => s_defaultSegregationCode = segregationCode;

        internal static string GetDefaultInstallationMethod() => s_defaultInstallationMethod;

        internal static void SetDefaultInstallationMethod(string installationMethod) => s_defaultInstallationMethod = installationMethod;

        /// <summary>
        /// The reference installation methods of IEC 60364-5-52.
        /// </summary>
        internal static string[] GetInstallationMethods()
        {
            return ["A1", "A2", "B1", "B2", "C", "D1", "D2", "E", "F", "G"];
        }

        /// <summary>
        /// The ProjectPath parameter of the project information, or the folder of the document's
        /// file where it is missing or empty.
        /// </summary>
        internal static string GetProjectPath()
        {
            string path = s_document.ProjectInformation.get_Parameter(CablemanagerParameters.GetGuid(CablemanagerParameter.ProjectPath))?.AsString();
            return string.IsNullOrEmpty(path) ? Path.GetDirectoryName(s_document.PathName) : path;
        }

        /// <summary>
        /// Stores the export folder in its own transaction; without the ProjectPath parameter it is
        /// not kept.
        /// </summary>
        internal static void SetProjectPath(string path)
        {
            Parameter parameter = s_document.ProjectInformation.get_Parameter(CablemanagerParameters.GetGuid(CablemanagerParameter.ProjectPath));
            if (parameter == null)
                return;

            using (Transaction transaction = new Transaction(s_document))
            {
                transaction.Start("Set Project Path");
                parameter.Set(path);
                transaction.Commit();
            }
        }
    }
}
