using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// Binds every CablemanagerParameter but None as a shared parameter, so that the other
    /// commands can read and write them.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class LoadSharedParameters : IExternalCommand
    {
        private const string GroupName = "Cablemanager";

        /// <summary>
        /// The categories that carry the segment parameters.
        /// </summary>
        private static readonly BuiltInCategory[] s_cablewayCategories = [BuiltInCategory.OST_CableTray, BuiltInCategory.OST_Conduit];

        /// <summary>
        /// The categories besides the cableways whose node names the export takes Building from.
        /// </summary>
        private static readonly BuiltInCategory[] s_buildingCategories =
        [
            BuiltInCategory.OST_CableTrayFitting, BuiltInCategory.OST_ConduitFitting, BuiltInCategory.OST_ElectricalEquipment,
            BuiltInCategory.OST_ElectricalFixtures, BuiltInCategory.OST_LightingFixtures, BuiltInCategory.OST_LightingDevices,
            BuiltInCategory.OST_CommunicationDevices, BuiltInCategory.OST_DataDevices, BuiltInCategory.OST_FireAlarmDevices,
            BuiltInCategory.OST_NurseCallDevices, BuiltInCategory.OST_SecurityDevices, BuiltInCategory.OST_TelephoneDevices
        ];

        /// <summary>
        /// Makes the definitions in the add-in's own shared parameter file, with the GUIDs of
        /// CablemanagerParameters.GetGuid, and binds them in one transaction. The user's shared
        /// parameter file is set back afterwards.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            Autodesk.Revit.ApplicationServices.Application application = commandData.Application.Application;

            string userFile = application.SharedParametersFilename;
            string file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CablemanagerSharedParameters.txt");
            if (!File.Exists(file))
                File.WriteAllText(file, "");
            application.SharedParametersFilename = file;
            DefinitionFile definitionFile = application.OpenSharedParameterFile();
            DefinitionGroup group = definitionFile.Groups.get_Item(GroupName) ?? definitionFile.Groups.Create(GroupName);

            int loaded = 0;
            using (Transaction tr = new Transaction(doc))
            {
                tr.Start("Load Shared Parameters");
                foreach (CablemanagerParameter parameter in Enum.GetValues(typeof(CablemanagerParameter)))
                {
                    if (parameter == CablemanagerParameter.None)
                        continue;

                    string name = parameter.ToString();
                    ForgeTypeId dataType = name.StartsWith("SegregationWidth") ? SpecTypeId.Length
                        : name.StartsWith("SegregationFillFactor") ? SpecTypeId.Number
                        : SpecTypeId.String.Text;
                    Definition definition = group.Definitions.get_Item(name)
                        ?? group.Definitions.Create(new ExternalDefinitionCreationOptions(name, dataType) { GUID = CablemanagerParameters.GetGuid(parameter) });

                    CategorySet categories = new CategorySet();
                    foreach (BuiltInCategory category in GetCategories(parameter))
                        categories.Insert(Category.GetCategory(doc, category));

                    if (doc.ParameterBindings.Insert(definition, new InstanceBinding(categories)))
                        loaded++;
                }
                tr.Commit();
            }
            application.SharedParametersFilename = userFile;

            TaskDialog taskDialog = new TaskDialog("Cablemanager")
            {
                MainIcon = CablemanagerUtils.GetTaskDialogIcon(),
                TitleAutoPrefix = false,
                CommonButtons = TaskDialogCommonButtons.Ok,
                MainInstruction = "Shared Parameters Loaded",
                MainContent = $"Shared parameter(s) loaded: {loaded}"
            };
            taskDialog.Show();

            return Result.Succeeded;
        }

        /// <summary>
        /// ProjectPath belongs to the project information, Building also to the fittings and the
        /// equipment and devices, and the segment parameters to the cableways alone.
        /// </summary>
        private static IEnumerable<BuiltInCategory> GetCategories(CablemanagerParameter parameter)
        {
            if (parameter == CablemanagerParameter.ProjectPath)
                return [BuiltInCategory.OST_ProjectInformation];
            if (parameter == CablemanagerParameter.Building)
                return [.. s_cablewayCategories, .. s_buildingCategories];
            return s_cablewayCategories;
        }
    }
}
