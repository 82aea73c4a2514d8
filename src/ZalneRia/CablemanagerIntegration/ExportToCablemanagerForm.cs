#region Namespaces

using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;

#endregion Namespaces

namespace ZalneRia.CablemanagerIntegration
{
    public partial class ExportToCablemanagerForm : Form
    {
        public ExportToCablemanagerForm()
        {
            // Starts true so that Cancel and the close box work without an export.
            m_canClose = true;
            InitializeComponent();
        }

        /// <summary>
        /// Creates the Export To Cablemanager window, sets the GUI's default values to those corresponding to Settings
        /// (or the first items for the comboBoxes) and checks some GUI boxes by default.
        /// </summary>
        private void ExportToCableManagerForm_Load( object sender, EventArgs e )
        {
            MaxFillFactorTextBox.Text = CablemanagerSettings.GetDefaultFillFactor().ToString();
            MaxWeightFactorTextBox.Text = CablemanagerSettings.GetDefaultWeightFactor().ToString();
            SegregationCodeTextBox.Text = CablemanagerSettings.GetDefaultSegregationCode();
            ViewRadioButton.Checked = true;
            CableTraysCheckBox.Checked = true;

            var comboBoxItems = ReferenceInstallationMethodComboBox.Items;

            comboBoxItems.AddRange( CablemanagerSettings.GetInstallationMethods() );
            // The list is DropDownList, so an item must be selected. This throws if
            // GetInstallationMethods returns no items.
            ReferenceInstallationMethodComboBox.SelectedIndex = 0;
            // Setting Checked to true and then back to false makes CheckedChanged fire, so
            // NamingTextBox gets "LEVEL_ID" and UseBuildingInNaming is stored as false. Setting
            // only false would raise no event, because the box starts unchecked.
            BuildingCheckBox.Checked = true;
            BuildingCheckBox.Checked = false;
        }

        /// <summary>
        /// Checks that at least a category is selected and that the user selects a file path to save.
        /// If those criterions are reached, it transfers the path to Cablemanager and close the window.
        /// Otherwise, it cancels the event that would have been performed by the Window's FormClosing event.
        /// </summary>
        private void ExportButton_Click( object sender, EventArgs e )
        {
            // ExportButton has DialogResult OK, so the form starts closing after this handler
            // returns. Clearing m_canClose is the only way to keep the window open.
            if( IsAtLeastOneCategorySelected( CategoriesToExportGroupBox.Controls ) )
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "Excel file (*.xlsx)|*.xlsx",
                    AddExtension = true,
                    InitialDirectory = CablemanagerSettings.GetProjectPath()
                };

                if( saveFileDialog.ShowDialog() == DialogResult.OK )
                {
                    // GetDirectoryName returns null for a root path, so an empty string is stored
                    // instead.
                    CablemanagerSettings.SetProjectPath( Path.GetDirectoryName( saveFileDialog.FileName ) ?? "" );
                    Cablemanager.FileName = saveFileDialog.FileName;
                }
                else
                    m_canClose = false;                                     // prevents exporting if user does not select a path (Windows FormClosing event)
            }
            else
            {
                m_canClose = false;                                         // prevents exporting if no category is selected (Windows FormClosing event)
                ShowError( "Nothing to export", "Please select at least one category to export!" );
            }
        }
        
        /// <summary>
        /// Checks whether at least a Category is checked in the Export Window.
        /// </summary>
        private bool IsAtLeastOneCategorySelected( Control.ControlCollection controls )
        {
            // Only direct children are scanned, so every CheckBox placed in this group box counts
            // as a category.
            foreach( Control control in controls )
            {
                if( control is CheckBox checkBox )
                {
                    if( checkBox.Checked )
                        return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Shows an error dialog with the given main instructions and content.
        /// </summary>
        private void ShowError( string mainInstruction, string mainContent )
        {
            var taskDialog = new TaskDialog( "Export To Cablemanager" )
            {
                MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                TitleAutoPrefix = false,
                CommonButtons = TaskDialogCommonButtons.Ok,
                MainInstruction = mainInstruction,
                MainContent = mainContent
            };
            taskDialog.Show();
        }
        
        /// <summary>
        /// Prevents the window from closing if m_canClose is false. m_canClose becomes false in ExportButton.Click().
        /// </summary>
        private void ExportToCableManagerForm_FormClosing( object sender, FormClosingEventArgs e )
        {
            if( !m_canClose )
            {
                // The block works only once. Resetting the flag lets the next close, from Cancel
                // or the window's close box, go through.
                m_canClose = true;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Changes the text of NamingTextBox as soon as BuildingCheckBox is checked or unchecked. 
        /// </summary>
        private void NamingCheckBox_CheckedChanged( object sender, EventArgs e )
        {
            if( BuildingCheckBox.Checked )
                NamingTextBox.Text = "BUILDING_LEVEL_ID";
            else
                NamingTextBox.Text = "LEVEL_ID";
            
            CablemanagerSettings.UseBuildingInNaming = BuildingCheckBox.Checked;
        }
    }
}
