/*
 * Serves the relation screens with data kept across calls in static fields. The categories, extra
 * fields and tag flag are each read on first use and kept until Invalidate clears them. The debtor
 * number check, the legal aid board lookup and the phone number search run a query on every call.
 * CheckDebtorCode shows its own message and reports only true or false. The phone search loads
 * every phone and mobile row, matches in memory on trailing digits, and then reads the matched
 * relations in one query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// What the relation screens need beyond one relation: its categories, extra fields and labels
    /// (read once and kept until Invalidate), the debtor number check and the legal aid board.
    /// </summary>
    public static class ClientLogic
    {
        /// <summary>The relation invoices to the legal aid board (Raad voor Rechtsbijstand) are addressed to.</summary>
        public static readonly Guid LegalAidBoardId = new Guid("5a1d0b0a-4d00-4e00-8000-52766152a000");

        /// <summary>
        /// Null means not read yet; each getter fills its own field, and Invalidate sets all three
        /// back to null.
        /// </summary>
        private static ClientCategoryList _clientCategories;
        private static List<ExtraField> _extraFields;
        private static bool? _tagsExist;

        public static ClientCategoryList ClientCategories
        {
            get
            {
                if (_clientCategories == null)
                {
                    var list = new ClientCategoryList();
                    list.ReadAll();
                    _clientCategories = list;
                }
                return _clientCategories;
            }
        }

        public static bool CategoriesExists => ClientCategories.Count > 0;

        /// <summary>The extra fields of relations.</summary>
        public static List<ExtraField> ExtraFields
        {
            get
            {
                if (_extraFields == null)
                {
                    var list = new ExtraFieldList();
                    list.ReadList(new ExtraFieldFilter { AvailableFor = Client.TableName });
                    _extraFields = list.ToList();
                }
                return _extraFields;
            }
        }

        public static bool ExtraFieldsExists => ExtraFields.Count > 0;

        /// <summary>
        /// The nullable keeps three states: null runs the tag query once, after which the stored
        /// true or false is returned until Invalidate.
        /// </summary>
        public static bool TagsExist => (_tagsExist ?? (_tagsExist = TagList.GetAvailableTagsForObject("Client").Count > 0)).Value;

        /// <summary>Forgets the categories, extra fields and labels read, after they were changed.</summary>
        public static void Invalidate()
        {
            _clientCategories = null;
            _extraFields = null;
            _tagsExist = null;
        }

        /// <summary>False, after telling the user, when another relation has the same debtor number; an empty number is accepted.</summary>
        public static bool CheckDebtorCode(Client client)
        {
            // Empty or whitespace numbers are never compared, so any number of relations may be
            // without a debtor number.
            if (string.IsNullOrWhiteSpace(client.Number))
                return true;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = Client.TableName;
                cmd.AddField("ClientsCompanyName");
                cmd.AddField("ClientsLastname");
                // The number is compared trimmed, so " 1001" and "1001" clash.
                cmd.Where.AddWhere("ClientsNumber", client.Number.Trim());
                // Deleted relations do not hold on to their number.
                cmd.Where.AddWhere("ClientsIsDeleted", false);
                // Leaves out the relation being checked, so saving an existing relation with its
                // own unchanged number passes.
                cmd.Where.AddWhere("ClientsGUID", client.Id, DbFieldComparer.NotEqual);
                cmd.Execute();
                if (!cmd.Read())
                    return true;
                // Names the other relation by its company name, or by its last name when the
                // company name is blank.
                string other = string.IsNullOrWhiteSpace(cmd.GetString("ClientsCompanyName")) ? cmd.GetString("ClientsLastname") : cmd.GetString("ClientsCompanyName");
                var validation = new DataValidation();
                validation.AddMessage(string.Format("Debiteurnummer {0} is al in gebruik bij {1}. Kies een ander debiteurnummer.", client.Number.Trim(), other));
                validation.ShowMessages();
                return false;
            }
        }

        /// <summary>The legal aid board as relation; made (with its name only) the first time it is asked for.</summary>
        public static Client LegalAidBoard
        {
            get
            {
                // Every read of this property queries the database; nothing is kept between calls.
                var boards = new ClientList();
                boards.ReadList(new ClientFilter { ClientIds = new[] { LegalAidBoardId } });
                if (boards.Count > 0)
                    return boards[0];
                // The fixed id is set before Save so that later reads by LegalAidBoardId find this
                // same relation.
                var board = new Client
                {
                    Id = LegalAidBoardId,
                    Type = ClientType.OneContactPerson,
                    CompanyName = "Raad voor Rechtsbijstand",
                };
                board.Save();
                return board;
            }
        }

        /// <summary>The relations (with their contact persons) that have this phone number, compared on digits only.</summary>
        public static List<Client> GetClientsByPhoneNumber(string phoneNumber)
        {
            string digits = Digits(phoneNumber);
            // Fewer than six digits gives an empty list and runs no query.
            if (digits.Length < 6)
                return new List<Client>();
            // Only the last nine digits are compared, which lets different prefixes match. "+31 6
            // 1234 5678" gives "31612345678" and the tail "612345678", and a stored "06-12345678"
            // ("0612345678") ends with it. Six to nine digits are used whole.
            string tail = digits.Substring(digits.Length - 9 < 0 ? 0 : digits.Length - 9);
            var clientIds = new HashSet<Guid>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // The left join lets a number stored on a contact person lead to that person's
                // relation.
                cmd.TableName = "ContactInformation LEFT JOIN ContactPersons ON ContactInformationContactPersonGUID = ContactPersonsGUID";
                cmd.AddField("ContactInformationClientGUID");
                cmd.AddField("ContactPersonsClientGUID");
                cmd.AddField("ContactInformationData");
                cmd.Where.AddWhere("ContactInformationIsDeleted", false);
                cmd.Where.AddWhere("ContactInformationType", new List<byte> { (byte)ContactInformationType.Phone, (byte)ContactInformationType.Mobile });
                cmd.Execute();
                while (cmd.Read())
                {
                    if (!Digits(cmd.GetString("ContactInformationData")).EndsWith(tail, StringComparison.Ordinal))
                        continue;
                    Guid clientId = cmd.GetGuid("ContactInformationClientGUID");
                    // The relation id on the row itself wins; if it is empty, the contact person's
                    // relation is taken. The set drops duplicates.
                    clientIds.Add(clientId != Guid.Empty ? clientId : cmd.GetGuid("ContactPersonsClientGUID"));
                }
            }
            // Rows with neither id added an empty Guid, which is removed here.
            clientIds.Remove(Guid.Empty);
            return clientIds.Count == 0 ? new List<Client>() : ClientWithContactInformationReader.ReadQuery(new ClientFilter { ClientIds = clientIds });
        }

        private static string Digits(string text) => new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
    }
}
