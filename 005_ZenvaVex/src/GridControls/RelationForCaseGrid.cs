/*
 * Shows the clients linked to one case, each with its role in that case, contact details, a memo
 * marker and tags. Requery reads the clients through ClientWithContactInformationReader, filtered
 * on the case. It then runs a separate select over CaseForClient and Roles to map client ids to
 * role names, and CreateRow merges both into one row per client. The last case id passed to
 * Requery is kept in _caseId, so client and client-tag change events reload the same case. A
 * lazily created shared instance is available through Instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;

namespace ZenvaVex.GridControls
{

    public class RelationForCaseGrid : UriosGrid
    {
        #region Singleton

        /// <summary>
        /// Created on the first access to Instance and reused after that; Instance is the only
        /// place the grid is given its Name.
        /// </summary>
        private static RelationForCaseGrid _instance;

        public static RelationForCaseGrid Instance
        {
            get
            {
                return _instance ?? (_instance = new RelationForCaseGrid() {Name = "RelationForCaseGrid"});
            }
        }

        #endregion Singleton

        #region Constructor

        /// <summary>
        /// The constructor loads no data; rows appear only after Requery is called with a case id.
        /// </summary>
        public RelationForCaseGrid()
        {
            HeaderBackColor = Global.ClientDarkColor;

            _columnRole = AddColumn("Rol");
            _columns[_columnRole].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;
            _columns[_columnRole].MaxWidth = _x100;

            _columnSocialSecurityNumber = AddColumn("BSN");
            _columns[_columnSocialSecurityNumber].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;
            _columns[_columnSocialSecurityNumber].MaxWidth = _x100;

            _columnName = AddColumn("Naam");
            _columns[_columnName].WidthType = NorlaniaGridColumn.ColumnWidthType.Stretched;

            _columnAddress = AddColumn("Adres");
            _columns[_columnAddress].WidthType = NorlaniaGridColumn.ColumnWidthType.Stretched;

            _columnPhone = AddColumn("Telefoon");
            _columns[_columnPhone].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;
            _columns[_columnPhone].MaxWidth = _x100;

            _columnEmail = AddColumn("E-mail");
            _columns[_columnEmail].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;
            _columns[_columnEmail].MaxWidth = _x200;

            _columnMemo = AddColumn("Memo");
            _columns[_columnMemo].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;
            _columns[_columnMemo].MaxWidth = _iconColumnWidth;

            _columnTag = AddColumn("Labels");
            _columns[_columnTag].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;
            _columns[_columnTag].MaxWidth = _x100;

            MaxTextLinesPerRow = 4;

            // Both handlers read _caseId when the event fires, not when they subscribe, so they
            // reload whichever case was queried last. Before any Requery that value is Guid.Empty.
            DataChangedEventListener.Instance.ClientChanged += (sender, e) => Requery(_caseId);
            DataChangedEventListener.Instance.TagClientChanged += (sender, e) => Requery(_caseId);
        }

        #endregion Constructor

        #region Public Methods

        public void Requery(Guid caseId)
        {
            try
            {
                MainForm.Instance.SetHourglass();
                Clear();
                // Stored before any reads, so change events reload this case even if a read below
                // fails.
                _caseId = caseId;

                var clients = ClientWithContactInformationReader.ReadQuery(new ClientFilter { CaseId = caseId });

                Dictionary<Guid, string> roles = new Dictionary<Guid, string>();
                // Joins CaseForClient to Roles on the role number, skips deleted links and deleted
                // roles, and keeps only links for this case.
                using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    command.TableName = "CaseForClient, Roles";

                    command.AddField("CaseForClientGUID");
                    command.AddField("CaseForClientClientGUID");
                    command.AddField("RolesName");
                    command.Where.AddWhere("CaseForClientRole=RolesNumber");

                    command.Where.AddWhere("CaseForClientIsDeleted", false);
                    command.Where.AddWhere("RolesIsDeleted", false);
                    command.Where.AddWhere("CaseForClientCaseGUID", caseId);

                    command.Execute();
                    while (command.Read())
                    {
                        Guid clientId = command.GetGuid("CaseForClientClientGUID");
                        string role = command.GetString("RolesName");

                        // Only the first role read for a client is kept. If a client is linked to
                        // the case twice and role A is read before role B, the grid shows A and
                        // drops B.
                        if (!roles.ContainsKey(clientId))
                        {
                            roles.Add(clientId, role);
                        }
                    }
                }

                foreach (Client client in clients)
                {
                    string role;
                    // Clients with no matching non-deleted link and role get the placeholder
                    // "(geen)" and are not skipped.
                    if (!roles.TryGetValue(client.Id, out role))
                    {
                        role = "(geen)";
                    }
                    NorlaniaGridRow row = CreateRow(client, role);
                    AddRow(row);
                }
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds a row from the client's display name, addresses capped at MaxTextLinesPerRow (4),
        /// every phone number and e-mail address with its contact person, the raw tag text and a
        /// memo icon.
        /// </summary>
        private NorlaniaGridRow CreateRow(Client client, string role)
        {
            var name = client.GetCompanyNameWithManyContacts();
            var address = client.AllAddressesEnumeration(MaxTextLinesPerRow);
            string phone = string.Empty;
            var SSN = client.SocialSecurityNumber;

            string tags = client.Tags;
            // The memo column shows the icon code only when the client has a non-empty memo; that
            // column's width is capped at the icon column width.
            string memo = !string.IsNullOrEmpty(client.Memo) ? Norlania.Library.Printing.FontAwesomeFactory.MemoCode : string.Empty;

            foreach (ContactInformationWithContactPerson phoneNumber in client.GetAllTelephoneNumbersWithContactPerson())
            {
                // Each entry is followed by Environment.NewLine, the last one included. Two
                // numbers give "a", newline, "b", newline, and a client with no numbers gets an
                // empty string.
                phone += phoneNumber.ToString() + Environment.NewLine;
            }

            string emailAddresses = "";
            foreach (ContactInformationWithContactPerson emailAddress in client.GetAllEmailAddressesWithContactPerson())
            {
                emailAddresses += emailAddress.ToString() + Environment.NewLine;
            }

            var row = NewRow();
            row.Id = client.Id;
            row.SetValue(_columnRole, role);
            row.SetValue(_columnSocialSecurityNumber, SSN);
            row.SetValue(_columnName, name);
            row.SetValue(_columnAddress, address);
            row.SetValue(_columnPhone, phone);
            row.SetValue(_columnEmail, emailAddresses);
            row.SetValue(_columnMemo, memo);
            row.SetValue(_columnTag, tags);

            return row;
        }

        /// <summary>
        /// Both export hooks return null, so they supply no head line or total row.
        /// </summary>
        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        #endregion Private Methods

        #region Private Data Members

        private readonly int _columnRole;
        private readonly int _columnSocialSecurityNumber;
        private readonly int _columnName;
        private readonly int _columnAddress;
        private readonly int _columnPhone;
        private readonly int _columnEmail;
        private readonly int _columnTag;
        private readonly int _columnMemo;
        /// <summary>
        /// Guid.Empty until the first Requery; the change-event handlers read it to know which case
        /// to reload.
        /// </summary>
        private Guid _caseId;

        #endregion Private Data Members
    }

}
