/*
 * Builds a close-only dialog with a tab control holding three views (UnrelatedCases,
 * UnrelatedRetainers, UnrelatedInvoices) above a bottom-right close button. The constructor sets
 * only window properties. The child controls are built in OnCreateControl, where they are sized
 * and placed from the ClientSize the constructor already set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.GUI;
using ZenvaVex.Forms.SettingsGui.OfficeSettings.UnrelatedData;

namespace ZenvaVex.Forms.SettingsGui.OfficeSettings
{
    class CompanyUnrelatedDataForm : UriosForm
    {
        public CompanyUnrelatedDataForm()
            : base()
        {
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(DpiAwareX(703), DpiAwareY(536));
            MinimizeBox = false;
            Name = "CompanyUnrelatedData";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Niet-gekoppelde gegevens";
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            var tab = new NorlaniaTab();
            tab.Dock = DockStyle.Fill;
            // Clearing before adding makes these three views the only tabs in the control.
            tab.Clear();
            tab.AddTab(new UnrelatedCases());
            tab.AddTab(new UnrelatedRetainers());
            tab.AddTab(new UnrelatedInvoices());
            tab.Width = ClientSize.Width;
            // The height leaves a 50-pixel strip at the bottom of the form for the close button.
            tab.Height = ClientSize.Height - 50;
            tab.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(tab);

            var buttonOk = new OkButton();
            buttonOk.Text = "Sluiten";
            buttonOk.TextImageRelation = TextImageRelation.ImageBeforeText;
            buttonOk.TextAlign = ContentAlignment.MiddleCenter;
            buttonOk.Width = _x200;
            buttonOk.Click += OnCloseClick;
            // Placed from the current client size, so this must run after ClientSize is set. The
            // bottom-right anchor then keeps the button in that corner when the form is resized.
            buttonOk.Top = ClientSize.Height - DpiAwareY(40);
            buttonOk.Left = ClientSize.Width - buttonOk.Width - _x10;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.Add(buttonOk);
        }

        void OnCloseClick(object sender, EventArgs e)
        {
            // Closes the form with no save or result step.
            Close();
        }

    }
}
