#region Namespaces

using System.Windows.Forms;

#endregion Namespaces

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// The segment grid of the segment editors. The commands add its columns and rows, and read
    /// the cells back when it closes with OK.
    /// </summary>
    public partial class EditSegmentsForm : Form
    {
        public EditSegmentsForm()
        {
            InitializeComponent();
        }
    }
}
