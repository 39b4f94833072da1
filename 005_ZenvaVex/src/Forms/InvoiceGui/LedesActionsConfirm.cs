/*
 * Shows a fixed dialog asking whether a LEDES XML file should be saved locally or sent by e-mail,
 * and records the choice. The caller passes a proposed file name, shows the form, then reads
 * ActionResult and FullName after it closes. Choosing save opens a save dialog seeded with that
 * name and, if confirmed, replaces FullName with the chosen path.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.GUI;
using System.Windows.Forms;
using Ixmemex.DataModels;

namespace ZenvaVex.Forms.InvoiceGui
{
    public class LedesActionsConfirm : UriosForm
    {
        public enum EnumActionResult
        {
            Nothing,
            SaveAction,
            SendAction
        }
        private const string XmlExt = ".xml";
        private string _fullName;
        /// <summary>
        /// Stays Nothing until a button handler sets it, so that is what the caller reads if the
        /// form closes any other way.
        /// </summary>
        private EnumActionResult _actionResult;
        private System.ComponentModel.IContainer components;
        private Button _buttonSaveAsXml;
        private Button _buttonSend;
        private Label labelMessage;
        private SaveFileDialog saveXmlDialog;

        public LedesActionsConfirm(string fileName)
        {
            _fullName = fileName;
            _actionResult = EnumActionResult.Nothing;
            InitializeComponent();
            // Set after InitializeComponent, which creates the label and would otherwise overwrite
            // this text with its own.
            labelMessage.Text =
                "Wilt u het LEDES XML-bestand opslaan op uw computer of per e-mail versturen aan ebilling@tymetrix360.com?";
        }

        public EnumActionResult ActionResult => _actionResult;

        public string FullName => _fullName;

        private void OnButtonSaveAsXmlClick(object sender, EventArgs e)
        {
            using (var saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.RestoreDirectory = false;
                saveFileDialog.OverwritePrompt = true;
                saveFileDialog.Filter = "XML-bestand|*.xml";
                saveFileDialog.FilterIndex = 0;
                saveFileDialog.DefaultExt = XmlExt;
                // DefaultExt appends .xml when the user types a name without an extension.
                saveFileDialog.FileName = _fullName;
                // Cancel returns before the result is set, leaving this form open for another
                // choice.
                if (saveFileDialog.ShowDialog() == DialogResult.Cancel)
                    return;
                _fullName = saveFileDialog.FileName; //--- save filename
            }

            //--- set action result
            _actionResult = EnumActionResult.SaveAction;
            Close();
        }

        private void OnButtonSendClick(object sender, EventArgs e)
        {
            _actionResult = EnumActionResult.SendAction;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._buttonSaveAsXml = new Button();
            this._buttonSend = new Button();
            this.labelMessage = new Label();
            this.saveXmlDialog = new SaveFileDialog();
            //--- layout form
            this.SuspendLayout();
            // 
            // _buttonSaveAsXml
            // 
            this._buttonSaveAsXml.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))),
                ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this._buttonSaveAsXml.Image = global::ZenvaVex.Properties.Resources.disk;
            this._buttonSaveAsXml.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._buttonSaveAsXml.Location = new System.Drawing.Point(36, 80);
            this._buttonSaveAsXml.Name = "_buttonSaveAsXml";
            this._buttonSaveAsXml.Size = new System.Drawing.Size(165, 39);
            this._buttonSaveAsXml.TabIndex = 11;
            this._buttonSaveAsXml.Text = "Opslaan op mijn computer";
            this._buttonSaveAsXml.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._buttonSaveAsXml.TextImageRelation = TextImageRelation.ImageBeforeText;
            this._buttonSaveAsXml.UseVisualStyleBackColor = false;
            this._buttonSaveAsXml.Click += this.OnButtonSaveAsXmlClick;
            // 
            // _buttonSend
            // 
            this._buttonSend.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))),
                ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this._buttonSend.Image = global::ZenvaVex.Properties.Resources.email;
            this._buttonSend.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._buttonSend.Location = new System.Drawing.Point(231, 80);
            this._buttonSend.Name = "_buttonSend";
            this._buttonSend.Size = new System.Drawing.Size(165, 39);
            this._buttonSend.TabIndex = 12;
            this._buttonSend.Text = "E-mail aan TyMetrix 360";
            this._buttonSend.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._buttonSend.TextImageRelation = TextImageRelation.ImageBeforeText;
            this._buttonSend.UseVisualStyleBackColor = false;
            this._buttonSend.Click += this.OnButtonSendClick;
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new System.Drawing.Point(10, 17);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(398, 43);
            this.labelMessage.TabIndex = 13;
            this.labelMessage.Text = "Wilt u het LEDES XML bestand opslaan op uw computer of per e-mail versturen?";
            // 
            // this
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(411, 146);
            this.ControlBox = false;
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this._buttonSend);
            this.Controls.Add(this._buttonSaveAsXml);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LedesActionsConfirm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Ledes actions";
            this.ResumeLayout(false);
        }
    }
}
