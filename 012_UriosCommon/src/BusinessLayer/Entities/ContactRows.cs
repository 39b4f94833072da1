/*
 * Keeps one owner's rows of ContactInformation in a list, with a status per row, and writes the
 * changes on Save. A relation and a contact person both use it, told apart by the owner column,
 * which decides where rows are read from and written to and whether rows carry a ContactPersonId.
 * Rows come from a query per owner, or from ReadMany, which reads many owners at once and whose
 * lists go to the second constructor. Add, Update and Remove only change memory; Save then
 * soft-deletes removed rows and inserts or updates the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// The phone numbers, fax numbers and e-mail addresses (table ContactInformation) of a relation
    /// or of a contact person, changed in memory and written by Save.
    /// </summary>
    internal class ContactRows
    {
        private readonly string _ownerColumn;
        private readonly Guid _ownerId;
        private readonly List<Client.Contact> _contacts = new List<Client.Contact>();
        private readonly List<Guid> _removed = new List<Guid>();

        /// <param name="ownerColumn">ContactInformationClientGUID or ContactInformationContactPersonGUID.</param>
        public ContactRows(string ownerColumn, Guid ownerId, bool read)
        {
            _ownerColumn = ownerColumn;
            _ownerId = ownerId;
            // With read false, as for an owner not yet saved, the list starts empty and no query
            // runs.
            if (!read)
                return;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "ContactInformation";
                cmd.AddField("ContactInformationGUID");
                cmd.AddField("ContactInformationType");
                cmd.AddField("ContactInformationData");
                cmd.Where.AddWhere(ownerColumn, ownerId);
                cmd.Where.AddWhere("ContactInformationIsDeleted", false);
                // Rows come out grouped by type, so callers listing them keep that order.
                cmd.AddOrderByField("ContactInformationType");
                cmd.Execute();
                while (cmd.Read())
                {
                    _contacts.Add(new Client.Contact(cmd.GetGuid("ContactInformationGUID"),
                        (ContactInformationTypeEnumeration)cmd.GetByte("ContactInformationType"),
                        cmd.GetString("ContactInformationData")) { Status = DataStatus.Unchanged, ContactPersonId = PersonId(ownerId) });
                }
            }
        }

        /// <summary>
        /// Only a contact person's rows carry the owner as ContactPersonId; a relation's own rows
        /// get Guid.Empty.
        /// </summary>
        private Guid PersonId(Guid ownerId) => _ownerColumn == "ContactInformationContactPersonGUID" ? ownerId : Guid.Empty;

        /// <summary>Rows read beforehand for many owners at once (see ReadMany).</summary>
        public ContactRows(string ownerColumn, Guid ownerId, IEnumerable<Client.Contact> contacts)
        {
            _ownerColumn = ownerColumn;
            _ownerId = ownerId;
            // The given rows are taken as they are, with whatever status they have, and nothing is
            // read.
            _contacts.AddRange(contacts);
        }

        /// <summary>The contact information of many owners in one read, by owner.</summary>
        public static Dictionary<Guid, List<Client.Contact>> ReadMany(string ownerColumn, ICollection<Guid> ownerIds)
        {
            // Duplicate ids collapse to one key, and every owner gets a list even when it has no
            // rows; with no owners no query runs.
            var result = ownerIds.Distinct().ToDictionary(id => id, id => new List<Client.Contact>());
            if (result.Count == 0)
                return result;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "ContactInformation";
                cmd.AddField(ownerColumn);
                cmd.AddField("ContactInformationGUID");
                cmd.AddField("ContactInformationType");
                cmd.AddField("ContactInformationData");
                cmd.Where.AddWhere(ownerColumn, result.Keys.ToList());
                cmd.Where.AddWhere("ContactInformationIsDeleted", false);
                cmd.AddOrderByField("ContactInformationType");
                cmd.Execute();
                while (cmd.Read())
                {
                    Guid ownerId = cmd.GetGuid(ownerColumn);
                    // The where clause limits rows to the requested owners, so each ownerId read
                    // is a key of result.
                    result[ownerId].Add(new Client.Contact(cmd.GetGuid("ContactInformationGUID"),
                        (ContactInformationTypeEnumeration)cmd.GetByte("ContactInformationType"),
                        cmd.GetString("ContactInformationData"))
                    {
                        Status = DataStatus.Unchanged,
                        ContactPersonId = ownerColumn == "ContactInformationContactPersonGUID" ? ownerId : Guid.Empty
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// The internal list itself, not a copy.
        /// </summary>
        public IList<Client.Contact> All => _contacts;

        public IEnumerable<string> OfTypes(params ContactInformationTypeEnumeration[] types)
        {
            // Rows of any of the given types with a non-blank value; the query is lazy and sees
            // later changes to the list.
            return _contacts.Where(contact => types.Contains(contact.Type) && !string.IsNullOrWhiteSpace(contact.Value)).Select(contact => contact.Value);
        }

        public Guid Add(ContactInformationTypeEnumeration type, string value)
        {
            // A new row gets its id at once, so Update and Remove can find it before Save, and
            // status New so Save inserts it.
            var contact = new Client.Contact(Guid.NewGuid(), type, value) { Status = DataStatus.New, ContactPersonId = PersonId(_ownerId) };
            _contacts.Add(contact);
            return contact.Id;
        }

        public void Update(Guid id, ContactInformationTypeEnumeration type, string value)
        {
            Client.Contact contact = _contacts.FirstOrDefault(c => c.Id == id);
            // An unknown id is ignored.
            if (contact == null)
                return;
            contact.Type = type;
            contact.Value = value;
            // A New row stays New so it is still inserted; only stored rows become Modified.
            if (contact.Status == DataStatus.Unchanged)
                contact.Status = DataStatus.Modified;
        }

        public void Remove(Guid id)
        {
            Client.Contact contact = _contacts.FirstOrDefault(c => c.Id == id);
            if (contact == null)
                return;
            _contacts.Remove(contact);
            // A row never stored is just dropped; a stored one is kept by id for Save to mark as
            // deleted.
            if (contact.Status != DataStatus.New)
                _removed.Add(id);
        }

        public void Save(Guid ownerId)
        {
            // Removed rows are soft-deleted first by setting ContactInformationIsDeleted, and the
            // queue is then emptied so a later Save does not repeat it.
            foreach (Guid id in _removed)
            {
                using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
                {
                    cmd.TableName = "ContactInformation";
                    cmd.AddValue("ContactInformationIsDeleted", true);
                    cmd.AddValue("ContactInformationLastModifiedTime", DateTime.Now);
                    cmd.Where.AddWhere("ContactInformationGUID", id);
                    cmd.Execute();
                }
            }
            _removed.Clear();
            foreach (Client.Contact contact in _contacts.Where(c => c.Status != DataStatus.Unchanged))
            {
                using (IDbInsertOrUpdateCommand cmd = contact.Status == DataStatus.New
                    ? (IDbInsertOrUpdateCommand)DataCommandFactory.Instance.GetInsertDataCommand()
                    : DataCommandFactory.Instance.GetUpdateDataCommand())
                {
                    cmd.TableName = "ContactInformation";
                    // An update finds the row by its id; an insert writes the id as a value.
                    if (cmd is IDbUpdateCommand update)
                        update.Where.AddWhere("ContactInformationGUID", contact.Id);
                    else
                        cmd.AddValue("ContactInformationGUID", contact.Id);
                    cmd.AddValue("ContactInformationLastModifiedTime", DateTime.Now);
                    // The ownerId passed to Save is written, not the one given at construction.
                    cmd.AddValue(_ownerColumn, ownerId);
                    cmd.AddValue("ContactInformationType", (byte)contact.Type);
                    cmd.AddValue("ContactInformationData", contact.Value ?? string.Empty);
                    cmd.Execute();
                }
                // Marked Unchanged after writing, so a second Save writes nothing for it.
                contact.Status = DataStatus.Unchanged;
            }
        }
    }
}
