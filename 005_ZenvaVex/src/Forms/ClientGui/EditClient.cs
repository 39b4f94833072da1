using System;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.Commands;

namespace ZenvaVex.Forms.ClientGui
{
    /// <summary>
    /// Edit screen of a relation: the tabs of the new-relation wizard on one form. The address tab
    /// of the open screen is reachable (GetAddressPanel) so the name tab can refresh its head.
    /// </summary>
    internal class EditClient
    {
        private static AddressPanel _openAddressPanel;
        private readonly EditForm _editForm;

        public EditClient(Guid id)
        {
            var client = new Client(id);
            _editForm = new EditForm { BusinessObject = client, Caption = "Relatie bewerken", CaptionColor = Global.ClientDarkColor, CaptionDeleteButton = "Verwijder relatie" };
            _editForm.Width += _editForm.DpiAwareX(200);
            _editForm.Height += _editForm.DpiAwareY(200);
            AddressPanel = new AddressPanel(client);
            _editForm.AddTab("Relatie", new ClientPanel());
            _editForm.AddTab("Adres", AddressPanel);
            _editForm.AddTab("Contact / Overig", new ContactPanel(_editForm, 0));
            _editForm.AddTab("Btw en facturatie", new BillingOptionsPanel());
            _editForm.AddTab("Memo", new MemoPanel());
            if (ClientLogic.ExtraFieldsExists || ClientLogic.TagsExist)
                _editForm.AddTab("Extra velden", new ClientExtraFieldsAndLabels(client));
            _editForm.DeleteButtonClicked += (sender, e) => e.IsDeleted = ClientCommands.RemoveClient(e.Id);
            _editForm.Activated += (sender, e) => _openAddressPanel = AddressPanel;
            _editForm.FormClosed += (sender, e) =>
            {
                if (_openAddressPanel == AddressPanel) _openAddressPanel = null;
            };
            _openAddressPanel = AddressPanel;
        }

        public AddressPanel AddressPanel { get; }

        public EditForm Form => _editForm;

        /// <summary>The address tab of the relation screen that was active last; null when none is open.</summary>
        public static AddressPanel GetAddressPanel() => _openAddressPanel;

        public void Show()
        {
            GuiMethods.ShowForm(_editForm);
        }
    }
}
