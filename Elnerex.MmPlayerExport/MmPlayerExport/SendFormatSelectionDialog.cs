/*
 * Shows a small modal form where the user picks PDF or SWF for a map about to be sent. OnSendClick
 * opens it with ShowDialog inside a using block, and on OK appends SelectedFormat to the temp file
 * name it builds. OK stores "pdf" or "swf" and closes with DialogResult OK. Cancel closes through
 * the cancel button's DialogResult, which leaves no format stored. F1 help is forwarded to the
 * host application passed to the constructor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Elnerex.MindManager.Interop;

namespace Elnerex.MmPlayerExport
{
	/// <summary>
    /// SendFormatSelectionDialog lets the user choose the format of the document to send.
    /// </summary>
    public class SendFormatSelectionDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Used only by the help handler, so the dialog depends on the host object for its whole
        /// lifetime.
        /// </summary>
        private Elnerex.MindManager.Interop.Application _application;

        private System.Windows.Forms.RadioButton radioButtonSWF;
        private System.Windows.Forms.RadioButton radioButtonPDF;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.Button button_ok;

        private System.Windows.Forms.Panel panelFormats;

        private System.Windows.Forms.Label labelChooseFormat;
        private System.Windows.Forms.Label labelSeparator;

        /// <summary>
        /// Null until OK is clicked. Cancel leaves it null, so callers must check DialogResult
        /// first.
        /// </summary>
        private string selection;

        public SendFormatSelectionDialog(Elnerex.MindManager.Interop.Application app)
        {
            _application = app;
            InitializeComponent();

            // Attached after InitializeComponent. F1 while the form is active raises
            // HelpRequested, which calls the handler below.
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.SendFormatSelectionDialog_HelpRequested);
        }

        #region Protected implementation

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {       
           // InitializeComponent never creates components, so the null check is needed.
           if (disposing && components != null)
           {
              components.Dispose();
           }
           base.Dispose( disposing );
        }

        #endregion

        #region Private implementation

        private void button_ok_Click(object sender, System.EventArgs e)
        {
            // PDF is checked by default and both buttons share panelFormats, so OK yields "pdf" unless
            // SWF was chosen.
            if (radioButtonPDF.Checked == true)
            {
                selection = "pdf";
            }

            // This check runs second, so "swf" would replace "pdf" if both buttons were checked.
            // Inside one panel the radio buttons exclude each other.
            if (radioButtonSWF.Checked == true)
            {
                selection = "swf";
            }
            
            // Setting DialogResult closes the modal dialog and returns OK to ShowDialog.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        #endregion Private implementation

        #region SELF_AUTOMATIC_CODE
           /// Required designer variable.
           private System.ComponentModel.IContainer components;
           /// <summary>
           /// Required method for Designer support - do not modify
           /// the contents of this method with the code editor.
           /// </summary>
           private void InitializeComponent()
           {
               this.radioButtonSWF = new System.Windows.Forms.RadioButton();
               this.radioButtonPDF = new System.Windows.Forms.RadioButton();
               this.button_cancel = new System.Windows.Forms.Button();
               this.button_ok = new System.Windows.Forms.Button();
               this.panelFormats = new System.Windows.Forms.Panel();
               this.labelChooseFormat = new System.Windows.Forms.Label();
               this.labelSeparator = new System.Windows.Forms.Label();
               this.panelFormats.SuspendLayout();
               this.SuspendLayout();
               // 
               // radioButtonSWF
               // 
               this.radioButtonSWF.AutoSize = true;
               this.radioButtonSWF.FlatStyle = System.Windows.Forms.FlatStyle.System;
               this.radioButtonSWF.Location = new System.Drawing.Point(4, 24);
               this.radioButtonSWF.Name = "radioButtonSWF";
               this.radioButtonSWF.Size = new System.Drawing.Size(123, 18);
               this.radioButtonSWF.TabIndex = 1;
               this.radioButtonSWF.TabStop = true;
               this.radioButtonSWF.Text = "Adobe Flash (SWF)";
               this.radioButtonSWF.UseVisualStyleBackColor = true;
               // 
               // radioButtonPDF
               // 
               this.radioButtonPDF.AutoSize = true;
               this.radioButtonPDF.Checked = true;
               this.radioButtonPDF.FlatStyle = System.Windows.Forms.FlatStyle.System;
               this.radioButtonPDF.Location = new System.Drawing.Point(4, 4);
               this.radioButtonPDF.Name = "radioButtonPDF";
               this.radioButtonPDF.Size = new System.Drawing.Size(245, 18);
               this.radioButtonPDF.TabIndex = 0;
               this.radioButtonPDF.TabStop = true;
               this.radioButtonPDF.Text = "Adobe PDF (compatible with most computers)";
               this.radioButtonPDF.UseVisualStyleBackColor = true;
               // 
               // button_cancel
               // 
               this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
               this.button_cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
               this.button_cancel.Location = new System.Drawing.Point(268, 90);
               this.button_cancel.Name = "button_cancel";
               this.button_cancel.Size = new System.Drawing.Size(75, 23);
               this.button_cancel.TabIndex = 1;
               this.button_cancel.Text = "&Cancel";
               this.button_cancel.UseVisualStyleBackColor = true;
               // 
               // button_ok
               // 
               this.button_ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
               this.button_ok.Location = new System.Drawing.Point(187, 90);
               this.button_ok.Name = "button_ok";
               this.button_ok.Size = new System.Drawing.Size(75, 23);
               this.button_ok.TabIndex = 2;
               this.button_ok.Text = "&OK";
               this.button_ok.UseVisualStyleBackColor = true;
               this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
               // 
               // panelFormats
               // 
               this.panelFormats.Controls.Add(this.radioButtonSWF);
               this.panelFormats.Controls.Add(this.radioButtonPDF);
               this.panelFormats.Location = new System.Drawing.Point(20, 27);
               this.panelFormats.Name = "panelFormats";
               this.panelFormats.Size = new System.Drawing.Size(294, 54);
               this.panelFormats.TabIndex = 3;
               // 
               // labelChooseFormat
               // 
               this.labelChooseFormat.AutoSize = true;
               this.labelChooseFormat.FlatStyle = System.Windows.Forms.FlatStyle.System;
               this.labelChooseFormat.Location = new System.Drawing.Point(8, 11);
               this.labelChooseFormat.Name = "labelChooseFormat";
               this.labelChooseFormat.Size = new System.Drawing.Size(237, 13);
               this.labelChooseFormat.TabIndex = 4;
               this.labelChooseFormat.Text = "Choose a Elnerex Player format for this operation:";
               // 
               // labelSeparator
               // 
               this.labelSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
               this.labelSeparator.Location = new System.Drawing.Point(12, 80);
               this.labelSeparator.Margin = new System.Windows.Forms.Padding(0);
               this.labelSeparator.Name = "labelSeparator";
               this.labelSeparator.Size = new System.Drawing.Size(335, 1);
               this.labelSeparator.TabIndex = 5;
               // 
               // SendFormatSelectionDialog
               // 
               this.AcceptButton = this.button_ok;
               this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
               this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
               this.CancelButton = this.button_cancel;
               this.ClientSize = new System.Drawing.Size(354, 127);
               this.Controls.Add(this.labelSeparator);
               this.Controls.Add(this.labelChooseFormat);
               this.Controls.Add(this.button_ok);
               this.Controls.Add(this.button_cancel);
               this.Controls.Add(this.panelFormats);
               this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
               this.MaximizeBox = false;
               this.MinimizeBox = false;
               this.Name = "SendFormatSelectionDialog";
               this.ShowInTaskbar = false;
               this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
               this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
               this.Text = "Elnerex Player Format";
               this.panelFormats.ResumeLayout(false);
               this.panelFormats.PerformLayout();
               this.ResumeLayout(false);
               this.PerformLayout();
           }

        #endregion SELF_AUTOMATIC_CODE

        private void SendFormatSelectionDialog_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
        {
            // The topic number is passed unchanged to the host's help viewer.
            _application.ShowHelp(134240);
        }

        /// <summary>
        /// The value is appended as the extension of the temp file name, "pdf" or "swf".
        /// </summary>
        internal string SelectedFormat
        {
            get
            {
                return this.selection;
            }
            // A preset value survives Cancel but is overwritten on OK whenever either button is
            // checked.
            set
            {
                this.selection = value;
            }
        }
     }
}
