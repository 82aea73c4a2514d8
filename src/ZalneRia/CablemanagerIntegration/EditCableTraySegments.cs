/*
 * Lets the user edit the segregation code, width, fill factor and installation method of segments
 * 1 to 5 on several cable trays at once. Execute takes the trays from the selection or from a
 * pick, checks the parameters on the first tray, and fills the grid of EditSegmentsForm. Row 0
 * shows the cableway width read-only, and rows 1 to 5 show the segments. Each cell comes from the
 * distinct values of all trays, passed to an EditConduitSegment helper. On OK, the cells are
 * written back to every tray in one transaction, and the selection is cleared on both outcomes.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// The cable tray counterpart of EditConduitSegment, for segments 1 to 5.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class EditCableTraySegments : IExternalCommand
    {
        /// <summary>
        /// Uses the current selection, or asks the user to pick cable trays if nothing is
        /// selected, then writes the edited values of segments 1 to 5 back to every selected tray
        /// in one transaction.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            // A preselection may hold any element; anything that is not a cable tray is dropped
            // below.
            ICollection<ElementId> sourceCableways = uidoc.Selection.GetElementIds();
            if (sourceCableways.Count == 0)
            {
                try
                {
                    // Pressing Escape makes PickObjects throw OperationCanceledException, which
                    // ends the command as Cancelled; SelectionFilter lets only cable trays be
                    // picked.
                    sourceCableways = uidoc.Selection.PickObjects(ObjectType.Element, new SelectionFilter(), "Please select cable trays.")
                        .Select(reference => reference.ElementId).ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    return Result.Cancelled;
                }
            }

            // A selection of only conduits or other elements leaves this list empty and ends in
            // the warning below.
            List<CableTray> cableTrays = sourceCableways.Select(doc.GetElement).OfType<CableTray>().ToList();
            if (cableTrays.Count == 0)
            {
                ShowWarning("Invalid Selection", "No Cable Trays selected.\nPlease select some Cable Trays and try again.");
                uidoc.Selection.SetElementIds(new List<ElementId>());
                return Result.Failed;
            }
            // Only the first tray is checked for the twenty segment parameters; on the others, a
            // missing parameter makes the setters do nothing, since they call Set through ?.
            if (!CablemanagerParameters.IsValidated(cableTrays[0]))
            {
                ShowWarning("Missing Parameters", "Some mandatory Shared Parameters are missing.\nPlease check the Shared Parameters and try again.");
                return Result.Failed;
            }

            using EditSegmentsForm editSegmentsForm = new EditSegmentsForm();
            DataGridView dataGridView = editSegmentsForm.SegmentsDataGridView;

            // The columns stand in the order of EditConduitSegment, whose helpers read the
            // installation method cell by index 4.
            DataGridViewComboBoxColumn installationMethod = new DataGridViewComboBoxColumn { HeaderText = "Installation Method" };
            installationMethod.Items.AddRange(CablemanagerSettings.GetInstallationMethods());
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Cableway/Segment", ReadOnly = true });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Code" });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Width", ValueType = typeof(double) });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Fill Factor", ValueType = typeof(double) });
            dataGridView.Columns.Add(installationMethod);

            // Rows.Add returns the new row's index, so the cableway row is row 0 and segment n
            // lands on row n, which the write loop relies on.
            DataGridViewRow cablewayRow = dataGridView.Rows[dataGridView.Rows.Add(1)];
            // The cableway row gets a plain text cell in the method column instead of the column's
            // combo box cell.
            cablewayRow.Cells[4] = new DataGridViewTextBoxCell();
            cablewayRow.DefaultCellStyle.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.YellowGreen);
            cablewayRow.Cells[0].Value = "Cableway";
            // Tray widths are converted from feet to mm and rounded to 2 decimals, so a 1 ft tray
            // shows as 304.8.
            cablewayRow.Cells[2].Value = EditConduitSegment.GetSegmentWidth(Distinct(cableTrays, tray => CablemanagerUtils.ConvertValueToMM(tray.Width)));
            // The write loop starts at row 1, so this row is never written back.
            cablewayRow.ReadOnly = true;

            for (int n = 1; n <= 5; n++)
            {
                DataGridViewRow segmentRow = dataGridView.Rows[dataGridView.Rows.Add(1)];
                segmentRow.Cells[0].Value = $"Segment {n}";
                // Distinct calls ToList at once, so each lambda reads n during its own pass of the
                // loop.
                segmentRow.Cells[1].Value = EditConduitSegment.GetSegregationCode(Distinct(cableTrays, tray => CablemanagerParameters.GetSegregationCode(tray, n)));
                segmentRow.Cells[2].Value = EditConduitSegment.GetSegmentWidth(Distinct(cableTrays, tray => CablemanagerParameters.GetSegmentWidth(tray, n)));
                segmentRow.Cells[3].Value = EditConduitSegment.GetSegmentFillFactor(Distinct(cableTrays, tray => CablemanagerParameters.GetSegmentFillFactor(tray, n)));
                segmentRow.Cells[4].Value = EditConduitSegment.GetSegmentInstallationMethod(segmentRow, Distinct(cableTrays, tray => CablemanagerParameters.GetSegmentInstallationMethod(tray, n)));
            }

            // Focus starts on the Segment 1 row because row 0 is read-only.
            dataGridView.CurrentCell = dataGridView[0, 1];
            editSegmentsForm.StatusLabel.Text = $"{cableTrays.Count} cable tray(s) selected";

            if (editSegmentsForm.ShowDialog() == DialogResult.OK)
            {
                // Row n holds segment n, and columns 1 to 4 its code, width, fill factor and
                // method. An empty cell or "<varies>" leaves each tray's own value.
                Action<string, Element, int>[] setters =
                [
                    CablemanagerParameters.SetSegregationCode,
                    CablemanagerParameters.SetSegmentWidth,
                    CablemanagerParameters.SetSegmentFillFactor,
                    CablemanagerParameters.SetSegmentInstallationMethod
                ];
                using (Transaction tr = new Transaction(doc))
                {
                    tr.Start("Edit Segments");
                    foreach (CableTray cableTray in cableTrays)
                    {
                        for (int n = 1; n <= 5; n++)
                        {
                            for (int column = 1; column <= 4; column++)
                            {
                                // A cell that was never given a value holds null and becomes "",
                                // which is skipped. A width of 200 is then stored as 200 / 304.8
                                // feet by SetSegmentWidth.
                                string value = dataGridView.Rows[n].Cells[column].Value?.ToString() ?? "";
                                if (value != "" && value != "<varies>")
                                    setters[column - 1](value, cableTray, n);
                            }
                        }
                    }
                    tr.Commit();
                }
            }

            // This runs after Cancel as well as OK, so the selection is always cleared.
            uidoc.Selection.SetElementIds(new List<ElementId>());
            uidoc.RefreshActiveView();

            return Result.Succeeded;
        }

        /// <summary>
        /// The distinct values of the trays, in the order they are first met.
        /// </summary>
        private static List<T> Distinct<T>(List<CableTray> cableTrays, Func<CableTray, T> value)
        {
            // Default equality is used, so widths of 300.004 and 300.001 mm both round to 300 and
            // count as one value.
            return cableTrays.Select(value).Distinct().ToList();
        }

        private static void ShowWarning(string mainInstruction, string mainContent)
        {
            // With TitleAutoPrefix off, Revit shows "Cablemanager" alone as the title.
            TaskDialog mainDialog = new TaskDialog("Cablemanager")
            {
                MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                TitleAutoPrefix = false,
                CommonButtons = TaskDialogCommonButtons.Close,
                MainInstruction = mainInstruction,
                MainContent = mainContent
            };
            mainDialog.Show();
        }

        /// <summary>
        /// Filter for selecting CableTray elements only.
        /// </summary>
        private class SelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Element element)
            {
                return element is CableTray;
            }

            /// <summary>
            /// Returning false refuses sub-element references such as faces, so only whole elements
            /// chosen by AllowElement can be picked.
            /// </summary>
            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }
        }
    }
}
