/*
 * Collects cable trays, conduits, their fittings and several electrical device categories from a
 * Revit model, feeds them to the static Cablemanager, and writes what Cablemanager then holds to a
 * five-sheet Excel workbook. Execute first clears Cablemanager's lists and initializes its
 * settings, then shows the form and applies the defaults typed there. It builds cableways before
 * their fittings and adds equipment nodes after them. It then reads segregation codes, cableway
 * types, locations, nodes and cableway segments back from Cablemanager, one sheet each, and saves
 * the workbook. GetAllElementsOfCategory picks project or active-view scope, CreateHeaders styles
 * each sheet's first row, and ShowTaskDialog reports the outcome.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// Manual mode means Revit opens no transaction around Execute; none is started here either,
    /// because the command only reads the model.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class ExportToCablemanager : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The command works on whichever document is active in the Revit UI when it is run.
            var document = commandData.Application.ActiveUIDocument.Document;

            // Cablemanager is used only through static calls, so whatever it holds outlives one
            // run; clearing it first keeps a previous export's data out of this workbook.
            Cablemanager.ClearAllLists();
            // Initialize runs before any of the Set calls below, so defaults entered in the form
            // overwrite what Initialize set rather than the reverse.
            CablemanagerSettings.Initialize(document);

            // Show dialog
            using var form = new ExportToCablemanagerForm();
            // ShowDialog is modal: nothing below runs until the user closes the form.
            DialogResult dialogResult = form.ShowDialog();
            if (dialogResult == DialogResult.OK)
            {
                // Handle defaults
                if (double.TryParse(form.MaxFillFactorTextBox.Text, out double defaultFillFactor))
                {
                    CablemanagerSettings.SetDefaultFillFactor(defaultFillFactor);
                }
                
                // Same rule as the fill factor: text that does not parse as a double leaves the
                // weight factor unchanged.
                if (double.TryParse(form.MaxWeightFactorTextBox.Text, out double defaultWeightFactor))
                {
                    CablemanagerSettings.SetDefaultWeightFactor(defaultWeightFactor);
                }

                // Only null or empty text is skipped; a value of spaces is still passed on as the
                // segregation code.
                if (!string.IsNullOrEmpty(form.SegregationCodeTextBox.Text))
                {
                    CablemanagerSettings.SetDefaultSegregationCode(form.SegregationCodeTextBox.Text);
                }

                // Text is whatever the combo box shows, so it may be a listed item or text the
                // user typed.
                if (!string.IsNullOrEmpty(form.ReferenceInstallationMethodComboBox.Text))
                {
                    CablemanagerSettings.SetDefaultInstallationMethod(form.ReferenceInstallationMethodComboBox.Text);
                }

                // Handle building checkbox
                CablemanagerSettings.UseBuildingInNaming = form.BuildingCheckBox.Checked;

                // Handle project/view
                bool selectAllInProject = form.ProjectRadioButton.Checked;

                // Handle cable trays
                if (form.CableTraysCheckBox.Checked)
                {
                    // Every tray is turned into a cableway before any tray fitting is processed,
                    // so all tray cableways exist by the time ConnectCablewayNodes is first
                    // called.
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_CableTray))
                    {
                        Cablemanager.CreateCableway(element);
                    }

                    // Fittings are read in a second pass over the same scope; this loop must stay
                    // after the CreateCableway loop above to keep that order.
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_CableTrayFitting))
                    {
                        // The pattern test skips any fitting element that is not a FamilyInstance,
                        // since ConnectCablewayNodes takes only that type.
                        if (element is FamilyInstance familyInstance)
                        {
                            Cablemanager.ConnectCablewayNodes(familyInstance);
                        }
                    }

                }

                // Conduits follow the same two-pass order as trays, and run after them, so tray
                // cableways already exist when conduit fittings are connected.
                if (form.ConduitsCheckBox.Checked)
                {
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_Conduit))
                    {
                        Cablemanager.CreateCableway(element);
                    }

                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_ConduitFitting))
                    {
                        if (element is FamilyInstance familyInstance)
                        {
                            Cablemanager.ConnectCablewayNodes(familyInstance);
                        }
                    }
                }

                // Handle electrical equipment
                if (form.ElectricalEquipmentCheckBox.Checked)
                {
                    // Each device category below is handled identically; the order of these blocks
                    // only sets the order in which CreateEquipmentNodes is called.
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_ElectricalEquipment))
                    {
                        if (element is FamilyInstance familyInstance)
                        {
                            // Only FamilyInstance elements can become equipment nodes; any other
                            // element in the category is ignored.
                            Cablemanager.CreateEquipmentNodes(familyInstance);
                        }
                    }
                }

                // Handle electrical fixtures
                if (form.ElectricalFixturesCheckBox.Checked)
                {
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_ElectricalFixtures))
                    {
                        if (element is FamilyInstance familyInstance)
                        {
                            Cablemanager.CreateEquipmentNodes(familyInstance);
                        }
                    }
                }
                
                // Handle lighting fixtures
                if (form.LightingFixturesCheckBox.Checked)
                {
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_LightingFixtures))
                    {
                        if (element is FamilyInstance familyInstance)
                        {
                            Cablemanager.CreateEquipmentNodes(familyInstance);
                        }
                    }
                }

                // Handle lighting devices
                if (form.LightingDevicesCheckBox.Checked)
                {
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_LightingDevices))
                    {
                        if (element is FamilyInstance familyInstance)
                        {
                            Cablemanager.CreateEquipmentNodes(familyInstance);
                        }
                    }
                }

                // Handle communication devices
                if (form.CommunicationDevicesCheckBox.Checked)
                {
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_CommunicationDevices))
                    {
                        if (element is FamilyInstance familyInstance)
                        {
                            Cablemanager.CreateEquipmentNodes(familyInstance);
                        }
                    }
                }

                // Handle data devices
                if (form.DataDevicesCheckBox.Checked)
                {
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_DataDevices))
                    {
                        if (element is FamilyInstance familyInstance)
                        {
                            Cablemanager.CreateEquipmentNodes(familyInstance);
                        }
                    }
                }

                // Handle fire alarm devices
                if (form.FireAlarmCheckBox.Checked)
                {
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_FireAlarmDevices))
                    {
                        if (element is FamilyInstance familyInstance)
                        {
                            Cablemanager.CreateEquipmentNodes(familyInstance);
                        }
                    }
                }

                // Handle nurse call devices
                if (form.NurseCallCheckBox.Checked)
                {
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_NurseCallDevices))
                    {
                        if (element is FamilyInstance familyInstance)
                        {
                            Cablemanager.CreateEquipmentNodes(familyInstance);
                        }
                    }
                }

                // Handle security devices
                if (form.SecurityDevicesCheckBox.Checked)
                {
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_SecurityDevices))
                    {
                        if (element is FamilyInstance familyInstance)
                        {
                            Cablemanager.CreateEquipmentNodes(familyInstance);
                        }
                    }
                }

                // Handle telephone devices
                if (form.TelephoneDevicesCheckBox.Checked)
                {
                    foreach (var element in GetAllElementsOfCategory(document, selectAllInProject, BuiltInCategory.OST_TelephoneDevices))
                    {
                        if (element is FamilyInstance familyInstance)
                        {
                            Cablemanager.CreateEquipmentNodes(familyInstance);
                        }
                    }
                }

                // The workbook is built entirely in memory and written to disk only by SaveAs; the
                // using block disposes the package whether or not saving succeeds.
                using (ExcelPackage excelPackage = new ExcelPackage())
                {
                    // Segregation codes
                    ExcelWorksheet excelWorksheet = excelPackage.Workbook.Worksheets.Add("segregation code");
                    // Three header cells, A1 to C1, one for each string in the header array.
                    string headerRange = "A1:C1";
                    List<string[]> headerRow = new List<string[]>()
                    {
                        new string[] {"Segregation Code", "Description", "Sort Order" }
                    };
                    // Every sheet gets its header row through CreateHeaders, so all header rows
                    // share the grey fill.
                    CreateHeaders(excelWorksheet, headerRange, headerRow);

                    // Data rows start at row 2, directly under the header; each sheet resets this
                    // counter.
                    int rowIndex = 2;

                    foreach (var segregationCode in Cablemanager.GetSegregationCodes())
                    {
                        // LoadFromArrays fills from the range's first cell, one array element per
                        // column, so the three values land in columns A to C.
                        string cellRange = $"A{rowIndex}:F{rowIndex}";

                        List<string[]> valueRow = new List<string[]>()
                        {
                            new string[] { segregationCode.Name, segregationCode.Description, segregationCode.SortOrder.ToString() }
                        };

                        excelWorksheet.Cells[cellRange].LoadFromArrays(valueRow);

                        // One row per segregation code: three codes end with rows 2, 3 and 4
                        // filled.
                        rowIndex++;
                    }

                    // Cableway types
                    excelWorksheet = excelPackage.Workbook.Worksheets.Add("cableway type");
                    headerRange = "A1:G1";
                    headerRow = new List<string[]>()
                    {
                        new string[] { "Cableway type", "Shape", "Width [mm]", "Depth [mm]", "Diameter [mm]", "Def. fill factor", "Def. weight factor" }
                    };
                    CreateHeaders(excelWorksheet, headerRange, headerRow);

                    // Row counter restarts at 2 for the new sheet, since every sheet has its own
                    // header in row 1.
                    rowIndex = 2;

                    foreach (var cablewayType in Cablemanager.GetCablewayTypes())
                    {
                        string cellRange = $"A{rowIndex}:G{rowIndex}";

                        // These numbers use plain ToString, so their decimal separator follows the
                        // current culture, unlike the node coordinates, which are fixed to Danish
                        // formatting.
                        List<string[]> valueRow = new List<string[]>()
                        {
                            new string[] { cablewayType.Name, cablewayType.Shape, cablewayType.Width.ToString(), cablewayType.Depth.ToString(), cablewayType.Diameter.ToString(), cablewayType.FillFactor.ToString(), cablewayType.WeightFactor.ToString() }
                        };

                        excelWorksheet.Cells[cellRange].LoadFromArrays(valueRow);

                        rowIndex++;
                    }

                    // Locations
                    excelWorksheet = excelPackage.Workbook.Worksheets.Add("location");
                    headerRange = "A1:A1";
                    headerRow = new List<string[]>()
                    {
                        new string[] { "LOCATION_CODE" }
                    };
                    CreateHeaders(excelWorksheet, headerRange, headerRow);

                    rowIndex = 2;

                    // Location codes are plain strings, written one per row in a single column.
                    foreach (var locationCode in Cablemanager.GetLocationCodes())
                    {
                        string cellRange = $"A{rowIndex}:A{rowIndex}";

                        List<string[]> valueRow = new List<string[]>()
                        {
                            new string[] { locationCode }
                        };

                        excelWorksheet.Cells[cellRange].LoadFromArrays(valueRow);

                        rowIndex++;
                    }

                    // Nodes
                    excelWorksheet = excelPackage.Workbook.Worksheets.Add("node");
                    headerRange = "A1:F1";
                    headerRow = new List<string[]>()
                    {
                        new string[] { "Node name", "Description", "Location code", "X [m]", "Y [m]", "Z [m]" }
                    };
                    CreateHeaders(excelWorksheet, headerRange, headerRow);

                    rowIndex = 2;

                    // Danish formatting writes a comma as the decimal separator; with the format
                    // "0.00" a coordinate of 3.5 becomes "3,50" and 1234.5 becomes "1234,50",
                    // without digit grouping.
                    CultureInfo cultureInfo = new CultureInfo("da-DK");

                    foreach (var node in Cablemanager.GetNodes())
                    {
                        string cellRange = $"A{rowIndex}:F{rowIndex}";

                        List<string[]> valueRow = new List<string[]>()
                        {
                            new string[] { node.Name, node.Description, node.LocationCode, node.X.ToString("0.00", cultureInfo), node.Y.ToString("0.00", cultureInfo), node.Z.ToString("0.00", cultureInfo) }
                        };

                        excelWorksheet.Cells[cellRange].LoadFromArrays(valueRow);

                        rowIndex++;
                    }

                    // Cableway segments
                    excelWorksheet = excelPackage.Workbook.Worksheets.Add("cableway segment");
                    headerRange = "A1:P1";
                    headerRow = new List<string[]>()
                    {
                        new string[] { "From node", "To node", "Node connection description", "Offset From X [m]", "Offset From Y [m]", "Offset From Z [m]", "Offset To X [m]", "Offset To Y [m]", "Offset To Z [m]", "Cableway type", "Weight factor", "Segment name", "Cableway fill %", "Segregation code", "Reference installation method", "Fill factor" }
                    };
                    CreateHeaders(excelWorksheet, headerRange, headerRow);

                    rowIndex = 2;

                    // Rows are written per segment, not per cableway: a cableway with three
                    // segments produces three rows repeating the same from/to node, element id and
                    // type columns.
                    foreach (var cableway in Cablemanager.GetCableways())
                    {
                        foreach (var segment in cableway.GetSegments())
                        {
                            string cellRange = $"A{rowIndex}:P{rowIndex}";

                            // All six offset columns are written as the fixed text "0"; the node
                            // connection description column holds the cableway's Revit element id.
                            List<string[]> valueRow = new List<string[]>()
                            {
                                new string[] { cableway.FromNode.Name, cableway.ToNode.Name, cableway.ElementId.ToString(), "0", "0", "0", "0", "0", "0", cableway.CablewayType.Name, cableway.CablewayType.WeightFactor.ToString(), segment.Name, (segment.Width / cableway.Width * 100d).ToString(), segment.SegregationCode.Name, segment.InstallationMethod, segment.FillFactor.ToString() }
                            };

                            excelWorksheet.Cells[cellRange].LoadFromArrays(valueRow);

                            rowIndex++;
                        }
                    }

                    // Auto fit columns
                    foreach (ExcelWorksheet worksheet in excelPackage.Workbook.Worksheets)
                    {
                        // Columns are auto-fitted only after all rows are written, so each width
                        // covers the longest value in that column.
                        worksheet.Cells.AutoFitColumns();
                        // FreezePanes(2, 1) makes row 2, column 1 the first scrolling cell, so
                        // only the header row stays fixed and no columns are frozen.
                        worksheet.View.FreezePanes(2, 1);
                    }

                    // Save file
                    var fileInfo = new FileInfo(Cablemanager.FileName);
                    // Only InvalidOperationException is caught, which EPPlus raises when it cannot
                    // write the file; any other exception propagates out of Execute.
                    try
                    {
                        excelPackage.SaveAs(fileInfo);

                        // Inform user that Excel file has been successfully created
                        TaskDialogIcon taskDialogIcon = CablemanagerUtils.GetTaskDialogIcon();
                        string mainInstruction = "Export successful";
                        // These counts come from Cablemanager, not from the rows written, so the
                        // cableway count can be lower than the number of segment rows.
                        string mainContent = $"Segregation code(s) exported: {Cablemanager.GetSegregationCodeCount()}";
                        mainContent += $"\nCableway type(s) exported: {Cablemanager.GetCablewayTypeCount()}";
                        mainContent += $"\nLocation code(s) exported: {Cablemanager.GetLocationCodeCount()}";
                        mainContent += $"\nNode(s) exported: {Cablemanager.GetNodeCount()}";
                        mainContent += $"\nCableway(s) exported: {Cablemanager.GetCablewayCount()}";

                        // The dialog blocks until the user presses OK, so Execute returns only
                        // after the message is dismissed.
                        ShowTaskDialog(taskDialogIcon, mainInstruction, mainContent);
                    }
                    catch (InvalidOperationException)
                    {
                        TaskDialogIcon taskDialogIcon = CablemanagerUtils.GetTaskDialogIcon();
                        string mainInstruction = "File not saved";
                        string mainContent = "The file could not be saved because it is open or write protected.\nPlease close the file or remove the write protection and try again.";

                        // After this message the command still falls through to return Succeeded,
                        // since the catch block only informs the user.
                        ShowTaskDialog(taskDialogIcon, mainInstruction, mainContent);
                    }

                }

                // Reached after every OK path, including one where the save failed and was
                // reported in the catch block.
                return Result.Succeeded;
            }
            else if (dialogResult == DialogResult.Cancel)
            {
                // Cancel from the form ends the command before anything is collected or written.
                return Result.Cancelled;
            }

            // Any other dialog result, neither OK nor Cancel, is reported to Revit as a failure.
            return Result.Failed;
        }

        /// <summary>
        /// Returns a List of elements of the specified category from specified document.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="selectAllInProject"></param>
        /// <param name="builtInCategory">BuiltInCategory</param>
        /// <returns>FilteredElementCollector</returns>
        private FilteredElementCollector GetAllElementsOfCategory(Document document, bool selectAllInProject, BuiltInCategory builtInCategory)
        {
            // True scans the whole document; false limits the scan to elements the active view
            // contains, via a collector scoped to that view's id.
            if (selectAllInProject)
            {
                // WhereElementIsNotElementType keeps placed instances and drops their type
                // elements, so each result is an actual tray, conduit, fitting or device.
                return new FilteredElementCollector(document)
                    .OfCategory(builtInCategory)
                    .WhereElementIsNotElementType();
            }
            else
            {
                // A view-scoped collector only returns elements visible in the active view, so
                // hidden or cropped-out elements are not exported.
                return new FilteredElementCollector(document, document.ActiveView.Id)
                    .OfCategory(builtInCategory)
                    .WhereElementIsNotElementType();
            }
        }

        /// <summary>
        /// Shows a task dialog with the given icon, main instruction and main content.
        /// </summary>
        /// <param name="icon">TaskDialogIcon that will be displayed in the dialog.</param>
        /// <param name="mainInstruction">Main instruction to be displayed in bold text.</param>
        /// <param name="mainContent">Main message to be displayed as the dialog's variable size content area.</param>
        private void ShowTaskDialog(TaskDialogIcon icon, string mainInstruction, string mainContent)
        {
            // TitleAutoPrefix is turned off so the window title shows only the text given here,
            // and the single OK button is the only way to close the dialog.
            TaskDialog taskDialog = new TaskDialog("Export To Cablemanager")
            {
                MainIcon = icon,
                TitleAutoPrefix = false,
                CommonButtons = TaskDialogCommonButtons.Ok,
                MainInstruction = mainInstruction,
                MainContent = mainContent
            };

            taskDialog.Show();
        }

        /// <summary>
        /// Creates the headers for the specified excel worksheet.
        /// </summary>
        /// <param name="worksheet">Excel worksheet.</param>
        /// <param name="headerRange">The range of column headers.</param>
        /// <param name="headerRow">List with headers.</param>
        private static void CreateHeaders(ExcelWorksheet worksheet, string headerRange, List<string[]> headerRow)
        {
            // The header array is written from the first cell of headerRange across the row, so
            // the range should span exactly as many columns as there are headers.
            worksheet.Cells[headerRange].LoadFromArrays(headerRow);
            // The pattern type is set to Solid first because EPPlus only accepts a background
            // colour on a cell that has a fill pattern.
            worksheet.Cells[headerRange].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            worksheet.Cells[headerRange].Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.LightGray);
        }
    }
}
