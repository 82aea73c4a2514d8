using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using OfficeOpenXml;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// Reads segment data back from a workbook in the layout that ExportToCablemanager writes.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ImportFromCablemanager : IExternalCommand
    {
        /// <summary>
        /// Each row of the "cableway segment" sheet names its element in "Node connection
        /// description" and its segment in "Segment name". Its segregation code, installation
        /// method and fill factor are written to that segment in one transaction. A row whose
        /// element is missing or lacks the parameters is skipped.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            CablemanagerSettings.Initialize(doc);

            var openFileDialog = new OpenFileDialog
            {
                Filter = "Excel file (*.xlsx)|*.xlsx",
                InitialDirectory = CablemanagerSettings.GetProjectPath()
            };
            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return Result.Cancelled;

            int imported = 0;
            using (ExcelPackage excelPackage = new ExcelPackage(new FileInfo(openFileDialog.FileName)))
            using (Transaction tr = new Transaction(doc))
            {
                ExcelWorksheet worksheet = excelPackage.Workbook.Worksheets["cableway segment"];
                // Columns are found by their headers in row 1.
                var columns = Enumerable.Range(1, worksheet.Dimension.End.Column).ToDictionary(column => worksheet.Cells[1, column].Text);

                tr.Start("Import from Cablemanager");
                for (int row = 2; row <= worksheet.Dimension.End.Row; row++)
                {
                    string GetCell(string header) => worksheet.Cells[row, columns[header]].Text;

                    Element element = long.TryParse(GetCell("Node connection description"), out long id) ? doc.GetElement(new ElementId(id)) : null;
                    if (element == null || !CablemanagerParameters.IsValidated(element))
                        continue;

                    int segment = int.Parse(GetCell("Segment name").Replace("Segment ", ""));
                    CablemanagerParameters.SetSegregationCode(GetCell("Segregation code"), element, segment);
                    CablemanagerParameters.SetSegmentInstallationMethod(GetCell("Reference installation method"), element, segment);
                    CablemanagerParameters.SetSegmentFillFactor(GetCell("Fill factor"), element, segment);
                    imported++;
                }
                tr.Commit();
            }

            TaskDialog taskDialog = new TaskDialog("Import From Cablemanager")
            {
                MainIcon = CablemanagerUtils.GetTaskDialogIcon(),
                TitleAutoPrefix = false,
                CommonButtons = TaskDialogCommonButtons.Ok,
                MainInstruction = "Import successful",
                MainContent = $"Segment(s) imported: {imported}"
            };
            taskDialog.Show();

            return Result.Succeeded;
        }
    }
}
