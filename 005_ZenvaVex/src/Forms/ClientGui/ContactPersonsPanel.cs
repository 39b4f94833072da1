using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using ZenvaVex.Forms.ContactPersonGui;

namespace ZenvaVex.Forms.ClientGui
{
    /// <summary>
    /// The contact persons of a relation with several contact persons: a list (double-click edits)
    /// and a link to add one. Persons can only be added to a relation that has been saved.
    /// </summary>
    internal class ContactPersonsPanel : UriosControl
    {
        private readonly ListBox _listPersons;
        private readonly LinkLabel _linkNewPerson;
        private Client _client;

        public ContactPersonsPanel()
        {
            Controls.Add(GuiMethods.CreateLabel("Contactpersonen", 0, 0));
            _listPersons = new ListBox
            {
                Top = _y20,
                Width = _x400,
                Height = DpiAwareY(200),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                BorderStyle = BorderStyle.FixedSingle
            };
            _listPersons.DoubleClick += (sender, e) => EditSelectedPerson();
            Controls.Add(_listPersons);
            _linkNewPerson = new LinkLabel { Text = "Nieuwe contactpersoon", AutoSize = true, Top = _listPersons.Bottom + _y5 };
            _linkNewPerson.Click += (sender, e) => AddPerson();
            Controls.Add(_linkNewPerson);
        }

        public int PersonCount => _listPersons.Items.Count;

        public void ReadProperties(Client client)
        {
            _client = client;
            _linkNewPerson.Enabled = client != null && !client.IsNew;
            _listPersons.Items.Clear();
            if (client == null) return;
            foreach (ContactPerson person in client.ContactPersons.OrderBy(p => p.FullName))
                _listPersons.Items.Add(person);
        }

        private void AddPerson()
        {
            if (_client == null || _client.IsNew) return;
            new NewContactPersonWizard(_client.Id).StartWizard();
        }

        private void EditSelectedPerson()
        {
            if (!(_listPersons.SelectedItem is ContactPerson person)) return;
            new EditContactPerson(person.Id).Show();
        }

        /// <summary>The person screens are not modal: the list is read again when a person (or the relation) is saved.</summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            DataChangedEventListener.Instance.ClientChanged += OnClientChanged;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            DataChangedEventListener.Instance.ClientChanged -= OnClientChanged;
            base.OnHandleDestroyed(e);
        }

        private void OnClientChanged(object sender, DataChangedEventArgs e) => Reload();

        /// <summary>Lists the relation's persons as stored now (after a person was added or changed).</summary>
        private void Reload()
        {
            if (_client == null || _client.IsNew || !Visible) return;
            var persons = new ContactPersonList();
            persons.ReadList(new ContactPersonFilter { ClientId = _client.Id });
            _client.ContactPersons.Clear();
            _client.ContactPersons.AddRange(persons);
            ReadProperties(_client);
        }
    }
}
