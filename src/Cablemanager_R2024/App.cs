/*
 * Builds the add-in's ribbon UI when Revit starts. OnStartup makes sure a tab exists and adds one
 * panel to it. The panel holds a pulldown with two segment-editing commands, plus four push
 * buttons split into groups by separators. Each push button names a command class that Revit loads
 * from this same assembly. Icons come from embedded resources through GetEmbeddedImage. OnShutdown
 * does nothing and reports success.
 */
using System.Reflection;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace Cablemanager_R2024
{
    internal class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            string tabName = "TORTANO";
            // CreateRibbonTab throws if a tab with this name already exists, as when another
            // add-in made it; the panel then goes on that tab.
            try
            {
                application.CreateRibbonTab(tabName);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException) { }

            string panelName = "Cablemanager";
            // The panel goes on the tab by name, so it lands on this add-in's tab whether that tab
            // was just created or already existed.
            RibbonPanel panel = application.CreateRibbonPanel(tabName, panelName);

            // Every PushButtonData gets this path together with a full class name, and Revit loads
            // that class from this assembly file when the button is clicked, so each command class
            // has to be compiled into this same assembly.
            string path = Assembly.GetExecutingAssembly().Location;
            // Manifest resource names are the assembly's resource namespace plus the file name, so
            // an icon is found only if its file sits under this prefix with exactly the name used
            // below.
            string resourceName = "Cablemanager_R2024.Resources";

            // The pulldown has no assembly or class of its own; it only groups the two edit
            // commands attached to it further down.
            PulldownButtonData btnDataPulldown = new PulldownButtonData("EditSegments", "Edit\nSegments")
            {
                Image = GetEmbeddedImage($"{resourceName}.EditSegments_16x16.png"),
                LargeImage = GetEmbeddedImage($"{resourceName}.EditSegments.png"),
                ToolTip = "Edit segments on cable trays or conduits"
            };

            // The two commands inside the pulldown set only LargeImage and no 16x16 Image.
            PushButtonData btnDataEditCableTraySegments = new PushButtonData("EditCableTraySegments", "Edit Cable Tray Segments", path, "ZalneRia.CablemanagerIntegration.EditCableTraySegments")
            {
                LargeImage = GetEmbeddedImage($"{resourceName}.EditCableTraySegments.png"),
                ToolTip = "Edit segments on cable trays"
            };

            PushButtonData btnDataEditConduitSegment = new PushButtonData("EditConduitSegment", "Edit Conduit Segment", path, "ZalneRia.CablemanagerIntegration.EditConduitSegment")
            {
                LargeImage = GetEmbeddedImage($"{resourceName}.EditConduitSegment.png"),
                ToolTip = "Edit segments on conduits"
            };

            PushButtonData btnDataTagNodes = new PushButtonData("TagNodes", "Place\nNode Id", path, "ZalneRia.CablemanagerIntegration.TagNodes")
            {
                Image = GetEmbeddedImage($"{resourceName}.TagNodes_16x16.png"),
                LargeImage = GetEmbeddedImage($"{resourceName}.TagNodes.png"),
                ToolTip = "Place node id on cable trays, conduits and fittings"
            };

            PushButtonData btnDataExportCablemanager = new PushButtonData("ExportToCablemanager", "Export to\nCablemanager", path, "ZalneRia.CablemanagerIntegration.ExportToCablemanager")
            {
                Image = GetEmbeddedImage($"{resourceName}.ExportToCablemanager_16x16.png"),
                LargeImage = GetEmbeddedImage($"{resourceName}.ExportToCablemanager.png"),
                ToolTip = "Export data from Revit to Cablemanager"
            };

            PushButtonData btnDataImportCablemanager = new PushButtonData("ImportFromCablemanager", "Import from\nCablemanager", path, "ZalneRia.CablemanagerIntegration.ImportFromCablemanager")
            {
                Image = GetEmbeddedImage($"{resourceName}.ImportFromCablemanager_16x16.png"),
                LargeImage = GetEmbeddedImage($"{resourceName}.ImportFromCablemanager.png"),
                ToolTip = "Import data from Cablemanager to Revit"
            };

            PushButtonData btnDataSharedParameters = new PushButtonData("LoadSharedParameters", "Load Shared\nParameters", path, "ZalneRia.CablemanagerIntegration.LoadSharedParameters")
            {
                Image = GetEmbeddedImage($"{resourceName}.LoadSharedParameters_16x16.png"),
                LargeImage = GetEmbeddedImage($"{resourceName}.LoadSharedParameters.png"),
                ToolTip = "Load shared parameters used for segments on cable trays"
            };

            // AddItem returns a RibbonItem, and the cast gives back the pulldown; push buttons can
            // be attached to it only after it has been placed on the panel.
            PulldownButton pullDownButton = panel.AddItem(btnDataPulldown) as PulldownButton;
            pullDownButton.AddPushButton(btnDataEditCableTraySegments);
            pullDownButton.AddPushButton(btnDataEditConduitSegment);

            // The order of AddItem and AddSeparator calls sets the layout from left to right:
            // pulldown and node tagging, then export and import, then shared parameters.
            panel.AddItem(btnDataTagNodes);
            panel.AddSeparator();
            panel.AddItem(btnDataExportCablemanager);
            panel.AddItem(btnDataImportCablemanager);
            panel.AddSeparator();
            panel.AddItem(btnDataSharedParameters);

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// Returns the decoded image, or null when anything fails (for example a resource name with
        /// no match, which leaves a null stream). Any exception is swallowed, so a missing icon
        /// leaves a button without an image instead of stopping OnStartup.
        /// </summary>
        private static BitmapSource GetEmbeddedImage(string name)
        {
            try
            {
                return BitmapFrame.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(name));
            }
            catch { }
            return null;
        }
    }
}
