/*
 * Runs each Cablemanager command end to end on its own copy of the sample model through Host.Run,
 * which feeds typed input and answers each form or file dialog as it opens. Each test then checks
 * the returned Result, the captured console text, and the parameters or workbook the command left
 * behind. Export serves both the export and import tests: it drives the options form and the save
 * dialog, then returns the path of the written workbook. The edit tests read the segment grid
 * before changing it, so they also check how values that differ across the selection are shown.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using OfficeOpenXml;
using Xunit;
using ZalneRia.CablemanagerIntegration;

namespace ZalneRia.CablemanagerIntegration.Tests
{
    public class CommandTests
    {
        private static string Export(Document document)
        {
            // A random name under the temp folder, so no test reads a workbook written by another;
            // the dialog answer types this path.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            // The two answers are used in the order the forms open: first the export options form,
            // then the save dialog.
            var (result, output) = Host.Run(new ExportToCablemanager(), document, "",
                form =>
                {
                    var export = (ExportToCablemanagerForm)form;
                    export.ConduitsCheckBox.Checked = true;
                    export.ElectricalEquipmentCheckBox.Checked = true;
                    form.AcceptButton.PerformClick();
                },
                dialog => Host.ChooseFile(dialog, file));
            Assert.Equal(Result.Succeeded, result);
            Assert.Contains("Export successful", output);
            return file;
        }

        [Fact]
        public void ExportWritesAllFiveSheets()
        {
            string file = Export(Host.Open());

            using (var package = new ExcelPackage(new FileInfo(file)))
            {
                ExcelWorksheets sheets = package.Workbook.Worksheets;
                Assert.Equal(new[] { "segregation code", "cableway type", "location", "node", "cableway segment" }, sheets.Select(w => w.Name));
                // End.Row above 1 means every sheet has at least one row below its header.
                Assert.All(sheets, w => Assert.True(w.Dimension.End.Row > 1));
                Assert.Equal("LADDER_300x100", sheets["cableway type"].Cells["A2"].Text);
                // The tray ends at the elbow share its node, and the conduits share theirs.
                Assert.Equal(7, sheets["node"].Dimension.End.Row - 1);
                Assert.Equal("L1_12", sheets["cableway segment"].Cells["B2"].Text);
            }
        }

        [Fact]
        public void EditConduitSegmentWritesSegmentOneToEveryConduit()
        {
            Document document = Host.Open();
            object fillFactor = null;

            // The typed line answers the command's prompt with 20 and 21, the two conduits read
            // back below.
            var (result, _) = Host.Run(new EditConduitSegment(), document, "20 21\n", form =>
            {
                DataGridView grid = ((EditSegmentsForm)form).SegmentsDataGridView;
                // Read before any edit: the two conduits hold fill factors 0.3 and 0.4, so the
                // grid shows <varies> rather than a number.
                fillFactor = grid.Rows[1].Cells[3].Value;
                grid.Rows[1].Cells[1].Value = "HV";
                grid.Rows[1].Cells[4].Value = "B1";
                form.AcceptButton.PerformClick();
            });

            Assert.Equal(Result.Succeeded, result);
            Assert.Equal("<varies>", fillFactor);
            Element conduit20 = document.GetElement(new ElementId(20)), conduit21 = document.GetElement(new ElementId(21));
            Assert.Equal(new[] { "HV", "HV" }, new[] { Host.Text(conduit20, "SegregationCode1"), Host.Text(conduit21, "SegregationCode1") });
            Assert.Equal("B1", Host.Text(conduit21, "SegregationInstallationMethod1"));
            // Column 3 was left at <varies>, so each conduit keeps its own fill factor instead of
            // both taking one value.
            Assert.Equal(new[] { 0.3, 0.4 }, new[] { Host.Value(conduit20, "SegregationFillFactor1"), Host.Value(conduit21, "SegregationFillFactor1") });
        }

        [Fact]
        public void EditCableTraySegmentsWritesEverySegmentToEveryTray()
        {
            Document document = Host.Open();
            var shown = new List<object>();

            var (result, _) = Host.Run(new EditCableTraySegments(), document, "10 11\n", form =>
            {
                DataGridView grid = ((EditSegmentsForm)form).SegmentsDataGridView;
                // Row 0 column 2 shows 300, the same on both trays, while row 2's columns 2 and 4
                // differ between the trays and show <varies>.
                shown.AddRange(new[] { grid.Rows[0].Cells[2].Value, grid.Rows[2].Cells[2].Value, grid.Rows[2].Cells[4].Value });
                grid.Rows[1].Cells[1].Value = "HV";
                grid.Rows[2].Cells[3].Value = 0.6;
                // The width is typed in millimetres; the assert below converts the stored value
                // back with ConvertValueToMM to compare it with 120.
                grid.Rows[2].Cells[2].Value = 120d;
                form.AcceptButton.PerformClick();
            });

            Assert.Equal(Result.Succeeded, result);
            Assert.Equal(new object[] { 300d, "<varies>", "<varies>" }, shown);
            foreach (long id in new[] { 10, 11 })
            {
                Element tray = document.GetElement(new ElementId(id));
                Assert.Equal("HV", Host.Text(tray, "SegregationCode1"));
                Assert.Equal(0.6, Host.Value(tray, "SegregationFillFactor2"));
                Assert.Equal(120, CablemanagerUtils.ConvertValueToMM(Host.Value(tray, "SegregationWidth2")));
            }
            // Column 4 of row 2 stayed <varies>, so trays 10 and 11 keep their own installation
            // methods, E and F.
            Assert.Equal(new[] { "E", "F" }, new long[] { 10, 11 }.Select(id => Host.Text(document.GetElement(new ElementId(id)), "SegregationInstallationMethod2")));
        }

        [Fact]
        public void EditCableTraySegmentsRefusesASelectionWithoutTrays()
        {
            // Sets the model's selection attribute to 20, a conduit, so the selection holds no
            // tray.
            Document document = Host.Open(xml => xml.Root.SetAttributeValue("selection", "20"));

            var (result, output) = Host.Run(new EditCableTraySegments(), document, "");

            Assert.Equal(Result.Failed, result);
            Assert.Contains("Invalid Selection", output);
        }

        [Fact]
        public void TagNodesPlacesTheNearestEndsNodeIdAndNothingForACancelledPick()
        {
            Document document = Host.Open();

            // Of the answers typed here, only one produces a note: CT_10-0, as asserted below.
            var (result, _) = Host.Run(new TagNodes(), document, "2\n10 2 0 10\n2 -1 10\n12\n\n");

            Assert.Equal(Result.Succeeded, result);
            Assert.Equal(new[] { "CT_10-0" }, new FilteredElementCollector(document).OfClass(typeof(TextNote)).Cast<TextNote>().Select(n => n.Text));
            TextNoteType type = new FilteredElementCollector(document).OfClass(typeof(TextNoteType)).Cast<TextNoteType>().Single(t => t.Name == "Cablemanager");
            Assert.Equal(1, type.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).AsDouble());
        }

        [Fact]
        public void TagNodesNamesBothEndsOfAVerticalRunWithTheBuilding()
        {
            Document document = Host.Open();

            Host.Run(new TagNodes(), document, "1\n21 8 5 3\n9 9 3\n\n");

            TextNote note = new FilteredElementCollector(document).OfClass(typeof(TextNote)).Cast<TextNote>().Single();
            // Both ends of conduit 21, 0 and 1, go into one note, one per line.
            Assert.Equal("?_CD_21-0\n?_CD_21-1", note.Text);

            // A tray without a system name is still named, by its id and end.
            document = Host.Open(xml => xml.Descendants("Parameter").First(p => (string)p.Attribute("name") == "RBS_SYSTEM_NAME_PARAM").Remove());
            Host.Run(new TagNodes(), document, "2\n10 2 0 10\n2 -1 10\n\n");
            // Compared with CT_10-0 in the test above, only the system-name part is gone, leaving
            // the leading underscore.
            Assert.Equal("_10-0", new FilteredElementCollector(document).OfClass(typeof(TextNote)).Cast<TextNote>().Single().Text);
        }

        [Fact]
        public void LoadSharedParametersMakesTheSegmentEditorsUsable()
        {
            // Strips every parameter that carries a guid attribute, so the model lacks all shared
            // parameters.
            Document document = Host.Open(xml => xml.Descendants("Parameter").Where(p => p.Attribute("guid") != null).Remove());
            // Without those parameters the editor stops with Missing Parameters, which shows what
            // the load must restore.
            Assert.Contains("Missing Parameters", Host.Run(new EditConduitSegment(), document, "20\n").Output);

            var (result, _) = Host.Run(new LoadSharedParameters(), document, "");

            Assert.Equal(Result.Succeeded, result);
            var building = CablemanagerParameters.GetGuid(CablemanagerParameter.Building);
            Assert.All(new long[] { 10, 12, 20, 30 }, id => Assert.NotNull(document.GetElement(new ElementId(id)).get_Parameter(building)));
            Assert.NotNull(document.ProjectInformation.get_Parameter(CablemanagerParameters.GetGuid(CablemanagerParameter.ProjectPath)));
            Assert.True(CablemanagerParameters.IsValidated(document.GetElement(new ElementId(10))));
            bool opened = false;
            // The answer only records that a form opened and then closes it; reaching a form
            // proves the parameter check now passes.
            Host.Run(new EditConduitSegment(), document, "20\n", form => { opened = true; form.Close(); });
            Assert.True(opened);
        }

        [Fact]
        public void ImportWritesTheWorkbooksSegmentValuesBack()
        {
            Document document = Host.Open();
            string file = Export(document);
            using (var package = new ExcelPackage(new FileInfo(file)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets["cableway segment"];
                // Range(2, End.Row - 1) covers rows 2 through End.Row, skipping the header, and
                // the row for element 20 is found by its column 3.
                int row = Enumerable.Range(2, sheet.Dimension.End.Row - 1).First(r => sheet.Cells[r, 3].Text == "20");
                sheet.Cells[row, 14].Value = "HV";
                // The fill factor is written as a string; the asserts below show that columns 14
                // and 16 land in SegregationCode1 and SegregationFillFactor1.
                sheet.Cells[row, 16].Value = 0.7.ToString();
                package.Save();
            }

            var (result, output) = Host.Run(new ImportFromCablemanager(), document, "", dialog => Host.ChooseFile(dialog, file));

            Assert.Equal(Result.Succeeded, result);
            // Six segments are reported, though only the row for element 20 was changed.
            Assert.Contains("Segment(s) imported: 6", output);
            Element conduit = document.GetElement(new ElementId(20));
            Assert.Equal("HV", Host.Text(conduit, "SegregationCode1"));
            Assert.Equal(0.7, Host.Value(conduit, "SegregationFillFactor1"));
        }
    }
}
