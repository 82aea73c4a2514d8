/*
 * Revit command that lets the user edit segment 1 cable settings on a set of conduits through a
 * grid dialog. It uses the current selection, or asks the user to pick conduits if nothing is
 * selected, and keeps only Conduit elements. For each field it collects the distinct values across
 * the conduits, and the static helpers turn each list into one shared value, a blank, or
 * "<varies>". The grid has a read-only cableway row and an editable segment row. On OK, the
 * segment row's code, fill factor and installation method are written to every conduit in one
 * transaction.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for this command, so the writes depend on the
    /// Transaction started after the dialog.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class EditConduitSegment : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Access the Revit UI
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            // Collect source Cableways
            ICollection<ElementId> sourceCableways = new List<ElementId>();
            Selection selection = uidoc.Selection;

            // An existing selection wins and the user is only prompted when it is empty. A
            // preselection may contain non-conduit elements, which are dropped further down.
            if (selection.GetElementIds().Count == 0)
            {
                SelectionFilter sourceCablewaysFilter = new SelectionFilter();
                try
                {
                    // Pressing Esc makes PickObjects throw OperationCanceledException, which is
                    // caught below to return Cancelled before anything is touched.
                    IList<Reference> selectedCableways = selection.PickObjects(ObjectType.Element, sourceCablewaysFilter, "Please select conduits.");
                    foreach (Reference selectedReference in selectedCableways)
                        sourceCableways.Add(selectedReference.ElementId);
                }
                catch (OperationCanceledException)
                {
                    return Result.Cancelled;
                }
            }
            else
                sourceCableways = selection.GetElementIds();

            List<Conduit> conduits = new List<Conduit>();
            foreach (ElementId elementId in sourceCableways)
            {
                // The type pattern skips ids that resolve to other element types or to null, so
                // conduits can be smaller than sourceCableways.
                if (doc.GetElement(elementId) is Conduit conduit)
                    conduits.Add(conduit);
            }

            // The shared-parameter check below runs on conduits[0] only, not on every conduit.
            if (conduits.Count > 0)
            {
                // Check parameters
                if (CablemanagerParameters.IsValidated(conduits[0]))
                {
                    // Collect values
                    List<string> segregationCodes = new List<string>();
                    List<double> segmentWidths = new List<double>();
                    List<double> segmentFillFactors = new List<double>();
                    List<string> installationMethods = new List<string>();
                    List<double> diameters = new List<double>();
                    // Each list is filled with distinct values only. For example, fill factors
                    // 0.4, 0.4 and 0.5 give [0.4, 0.5], which later shows as "<varies>".
                    foreach (Conduit conduit in conduits)
                    {
                        // The index 1 selects segment 1; every read here and every write in the
                        // transaction uses that segment only.
                        string conduitCode = CablemanagerParameters.GetSegregationCode(conduit, 1);
                        double conduitWidth = CablemanagerParameters.GetSegmentWidth(conduit, 1);
                        double conduitFillFactor = CablemanagerParameters.GetSegmentFillFactor(conduit, 1);
                        string conduitMethod = CablemanagerParameters.GetSegmentInstallationMethod(conduit, 1);
                        // Conduit diameter
                        double diameter = CablemanagerUtils.ConvertValueToMM(conduit.Diameter, 0);

                        // Contains uses exact equality, so for the double lists 40.0 and
                        // 40.0000001 count as two values.
                        if (!segregationCodes.Contains(conduitCode))
                            segregationCodes.Add(conduitCode);
                        if (!segmentWidths.Contains(conduitWidth))
                            segmentWidths.Add(conduitWidth);
                        if (!segmentFillFactors.Contains(conduitFillFactor))
                            segmentFillFactors.Add(conduitFillFactor);
                        if (!installationMethods.Contains(conduitMethod))
                            installationMethods.Add(conduitMethod);
                        if (!diameters.Contains(diameter))
                            diameters.Add(diameter);
                    }

                    using EditSegmentsForm editSegmentsForm = new EditSegmentsForm();
                    DataGridView dataGridView = editSegmentsForm.SegmentsDataGridView;

                    // Headings
                    DataGridViewTextBoxColumn name = new DataGridViewTextBoxColumn();
                    name.HeaderText = "Cableway/Segment";
                    name.ReadOnly = true;
                    DataGridViewTextBoxColumn segregationCode = new DataGridViewTextBoxColumn();
                    segregationCode.HeaderText = "Code";
                    DataGridViewTextBoxColumn segmentWidth = new DataGridViewTextBoxColumn();
                    segmentWidth.HeaderText = "Diameter";
                    segmentWidth.ValueType = typeof(double);
                    DataGridViewTextBoxColumn segmentFillFactor = new DataGridViewTextBoxColumn();
                    segmentFillFactor.HeaderText = "Fill Factor";
                    segmentFillFactor.ValueType = typeof(double);
                    DataGridViewComboBoxColumn installationMethod = new DataGridViewComboBoxColumn();
                    installationMethod.HeaderText = "Installation Method";
                    installationMethod.Items.AddRange(CablemanagerSettings.GetInstallationMethods());

                    // The indexes come back from Add, but GetSegmentInstallationMethod reads
                    // Cells[4] directly. That only matches methodIndex while the method column is
                    // the fifth one added.
                    int nameIndex = dataGridView.Columns.Add(name);
                    int segregationCodeIndex = dataGridView.Columns.Add(segregationCode);
                    int widthIndex = dataGridView.Columns.Add(segmentWidth);
                    int fillFactorIndex = dataGridView.Columns.Add(segmentFillFactor);
                    int methodIndex = dataGridView.Columns.Add(installationMethod);
                    // Row 0 is the cableway row and row 1 the segment row. The write loop reads
                    // Rows[1] directly, so this order must stay.
                    int cablewayIndex = dataGridView.Rows.Add(1);
                    int segmentIndex = dataGridView.Rows.Add(1);

                    DataGridViewRow cablewayRow = dataGridView.Rows[cablewayIndex];
                    DataGridViewRow segmentRow = dataGridView.Rows[segmentIndex];
                    Padding padding = new Padding();
                    padding.Left = 10;
                    Padding paddingInner = new Padding();
                    paddingInner.Left = 15;
                    System.Drawing.Color backColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.YellowGreen);

                    cablewayRow.Cells[nameIndex].Style.Padding = padding;
                    segmentRow.Cells[nameIndex].Style.Padding = paddingInner;
                    // The cableway row's method cell becomes a plain text cell, so that row has no
                    // dropdown.
                    cablewayRow.Cells[methodIndex] = new DataGridViewTextBoxCell();

                    cablewayRow.Cells[nameIndex].Style.BackColor = backColor;
                    cablewayRow.Cells[segregationCodeIndex].Style.BackColor = backColor;
                    cablewayRow.Cells[widthIndex].Style.BackColor = backColor;
                    cablewayRow.Cells[fillFactorIndex].Style.BackColor = backColor;
                    cablewayRow.Cells[methodIndex].Style.BackColor = backColor;

                    cablewayRow.Cells[nameIndex].Value = "Cableway";
                    // The cableway row shows the conduit diameters in millimetres, or "<varies>"
                    // when they differ.
                    cablewayRow.Cells[widthIndex].Value = GetSegmentWidth(diameters);
                    cablewayRow.ReadOnly = true;

                    segmentRow.Cells[nameIndex].Value = "Segment 1";
                    segmentRow.Cells[segregationCodeIndex].Value = GetSegregationCode(segregationCodes);
                    segmentRow.Cells[widthIndex].Value = GetSegmentWidth(segmentWidths);
                    // Segment width is shown for reference only; the transaction never writes it
                    // back.
                    segmentRow.Cells[widthIndex].ReadOnly = true;
                    segmentRow.Cells[fillFactorIndex].Value = GetSegmentFillFactor(segmentFillFactors);
                    // The row is passed so the helper can add "<varies>" to this combo cell's
                    // items, keeping the cell's value among its items.
                    segmentRow.Cells[methodIndex].Value = GetSegmentInstallationMethod(segmentRow, installationMethods);

                    // The indexer takes column then row, so this focuses the "Segment 1" name
                    // cell.
                    dataGridView.CurrentCell = dataGridView[0, 1];
                    editSegmentsForm.StatusLabel.Text = $"{conduits.Count} conduit(s) selected";

                    // The form is only disposed at the end of the using scope, so the grid's
                    // edited values can still be read after the dialog closes.
                    DialogResult dialogResult = editSegmentsForm.ShowDialog();
                    if (dialogResult == DialogResult.OK)
                    {
                        // All conduits are changed inside one transaction, giving a single undo
                        // step. If a setter throws, disposing the transaction without Commit rolls
                        // it back.
                        using (Transaction tr = new Transaction(doc))
                        {
                            tr.Start("Edit Segments");
                            // Set segment values
                            foreach (Conduit conduit in conduits)
                            {
                                // The cell values are the same for every conduit, so each pass of
                                // the loop reads identical text.
                                string codeValue = dataGridView.Rows[1].Cells[segregationCodeIndex].Value?.ToString() ?? "";
                                string fillValue = dataGridView.Rows[1].Cells[fillFactorIndex].Value?.ToString() ?? "";
                                string methodValue = dataGridView.Rows[1].Cells[methodIndex].Value?.ToString() ?? "";

                                // A blank or "<varies>" cell leaves that parameter unchanged on
                                // each conduit. The user must type a real value to overwrite
                                // differing values. A zero fill factor shows as blank, so it is
                                // also skipped.
                                if (!string.IsNullOrEmpty(codeValue) && codeValue != "<varies>")
                                    CablemanagerParameters.SetSegregationCode(codeValue, conduit, 1);
                                if (!string.IsNullOrEmpty(fillValue) && fillValue != "<varies>")
                                    CablemanagerParameters.SetSegmentFillFactor(fillValue, conduit, 1);
                                if (!string.IsNullOrEmpty(methodValue) && methodValue != "<varies>")
                                    CablemanagerParameters.SetSegmentInstallationMethod(methodValue, conduit, 1);
                            }
                            // Committing after the loop applies all parameter changes at once.
                            tr.Commit();
                        }
                    }
                    else
                        uidoc.RefreshActiveView();
                }
                else
                {
                    // Returning Failed here leaves both the model and the selection unchanged.
                    TaskDialog mainDialog = new TaskDialog("Cablemanager");
                    mainDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                    mainDialog.TitleAutoPrefix = false;
                    mainDialog.CommonButtons = TaskDialogCommonButtons.Close;
                    mainDialog.MainInstruction = "Missing Parameters";
                    mainDialog.MainContent = "Some mandatory Shared Parameters are missing.\nPlease check the Shared Parameters and try again.";
                    mainDialog.Show();

                    return Result.Failed;
                }
            }
            else // No Cableways were selected
            {
                TaskDialog mainDialog = new TaskDialog("Cablemanager");
                mainDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                mainDialog.TitleAutoPrefix = false;
                mainDialog.CommonButtons = TaskDialogCommonButtons.Close;
                mainDialog.MainInstruction = "Invalid Selection";
                mainDialog.MainContent = "No Conduits selected.\nPlease select some Conduits and try again.";
                mainDialog.Show();

                // Clearing the selection makes the next run start with the pick prompt.
                uidoc.Selection.SetElementIds(new List<ElementId>());

                return Result.Failed;
            }

            // Both OK and Cancel from the dialog reach this point, so the selection is cleared
            // either way.
            uidoc.Selection.SetElementIds(new List<ElementId>());
            uidoc.RefreshActiveView();

            return Result.Succeeded;
        }

        /// <summary>
        /// No methods returns an empty string and one method returns that method. With several,
        /// "&lt;varies&gt;" is first added to the combo cell's items and then returned as the cell
        /// value. The cell comes from Cells[4], which must be the combo column.
        /// </summary>
        internal static object GetSegmentInstallationMethod(
                DataGridViewRow dataGridViewRow,
                List<string> installationMethods)
        {
            DataGridViewComboBoxCell cell = dataGridViewRow.Cells[4] as DataGridViewComboBoxCell;
            if (installationMethods.Count == 0)
            {
                return string.Empty;
            }
            else if (installationMethods.Count == 1)
            {
                return installationMethods[0];
            }
            else
            {
                cell.Items.Add("<varies>");
                return "<varies>";
            }
        }

        /// <summary>
        /// Zero is shown as blank. For example, [0] gives null, [0.35] gives 0.35, and [0.3, 0.35]
        /// gives "&lt;varies&gt;", which the write step treats as unchanged.
        /// </summary>
        internal static object GetSegmentFillFactor(List<double> segmentFillFactors)
        {
            if (segmentFillFactors.Count == 0)
            {
                return null;
            }
            else if (segmentFillFactors.Count == 1)
            {
                if (segmentFillFactors[0] == 0)
                    return null;
                else
                    return segmentFillFactors[0];
            }
            else
            {
                return "<varies>";
            }
        }

        /// <summary>
        /// Serves both the cableway diameters and the segment widths, with the same rules: empty or
        /// [0] gives null, one value is returned as is, and more than one gives "&lt;varies&gt;".
        /// </summary>
        internal static object GetSegmentWidth(List<double> segmentWidths)
        {
            if (segmentWidths.Count == 0)
            {
                return null;
            }
            else if (segmentWidths.Count == 1)
            {
                if (segmentWidths[0] == 0)
                    return null;
                else
                    return segmentWidths[0];
            }
            else
            {
                return "<varies>";
            }
        }

        /// <summary>
        /// Unlike the numeric helpers, there is no zero rule here, so a single code, even an empty
        /// one, is returned unchanged.
        /// </summary>
        internal static object GetSegregationCode(List<string> segregationCodes)
        {
            if (segregationCodes.Count == 0)
            {
                return string.Empty;
            }
            else if (segregationCodes.Count == 1)
            {
                return segregationCodes[0];
            }
            else
            {
                return "<varies>";
            }
        }

        /// <summary>
        /// Filter for selecting Conduit elements only.
        /// </summary>
        private class SelectionFilter : ISelectionFilter
        {
            /// <summary>
            /// Limits PickObjects to Conduit elements, so the prompt cannot return other
            /// categories.
            /// </summary>
            public bool AllowElement(Element element)
            {
                if (element is Conduit)
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// Returns false for every reference, so no sub-element reference passes this filter.
            /// </summary>
            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }
        }
    }
}
