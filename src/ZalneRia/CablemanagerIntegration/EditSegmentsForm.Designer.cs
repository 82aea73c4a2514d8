using System;
using System.Windows.Forms;

namespace ZalneRia.CablemanagerIntegration
{
    public partial class EditSegmentsForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.SegmentsDataGridView = new System.Windows.Forms.DataGridView();
            this.BottomPanel = new System.Windows.Forms.Panel();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.OkButton = new System.Windows.Forms.Button();
            this.ClButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.SegmentsDataGridView)).BeginInit();
            this.BottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // SegmentsDataGridView
            // 
            this.SegmentsDataGridView.AllowUserToAddRows = false;
            this.SegmentsDataGridView.AllowUserToDeleteRows = false;
            this.SegmentsDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.SegmentsDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SegmentsDataGridView.Location = new System.Drawing.Point( 0, 0 );
            this.SegmentsDataGridView.Name = "SegmentsDataGridView";
            this.SegmentsDataGridView.RowHeadersVisible = false;
            this.SegmentsDataGridView.Size = new System.Drawing.Size( 584, 216 );
            this.SegmentsDataGridView.TabIndex = 0;
            // 
            // BottomPanel
            // 
            this.BottomPanel.Controls.Add( this.StatusLabel );
            this.BottomPanel.Controls.Add( this.OkButton );
            this.BottomPanel.Controls.Add( this.ClButton );
            this.BottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomPanel.Location = new System.Drawing.Point( 0, 216 );
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Size = new System.Drawing.Size( 584, 45 );
            this.BottomPanel.TabIndex = 1;
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new System.Drawing.Point( 12, 15 );
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size( 0, 13 );
            this.StatusLabel.TabIndex = 2;
            // 
            // OkButton
            // 
            this.OkButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Location = new System.Drawing.Point( 416, 10 );
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size( 75, 23 );
            this.OkButton.TabIndex = 1;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            // 
            // ClButton
            // 
            this.ClButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.ClButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ClButton.Location = new System.Drawing.Point( 497, 10 );
            this.ClButton.Name = "ClButton";
            this.ClButton.Size = new System.Drawing.Size( 75, 23 );
            this.ClButton.TabIndex = 0;
            this.ClButton.Text = "Cancel";
            this.ClButton.UseVisualStyleBackColor = true;
            // 
            // EditSegmentsForm
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ClButton;
            this.ClientSize = new System.Drawing.Size( 584, 261 );
            this.Controls.Add( this.SegmentsDataGridView );
            this.Controls.Add( this.BottomPanel );
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size( 400, 200 );
            this.Name = "EditSegmentsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Edit Segments";
            ((System.ComponentModel.ISupportInitialize)(this.SegmentsDataGridView)).EndInit();
            this.BottomPanel.ResumeLayout( false );
            this.BottomPanel.PerformLayout();
            this.ResumeLayout( false );

        }

        #endregion

        private Panel BottomPanel;
        private Button OkButton;
        private Button ClButton;
        internal DataGridView SegmentsDataGridView;
        internal Label StatusLabel;
    }
}
