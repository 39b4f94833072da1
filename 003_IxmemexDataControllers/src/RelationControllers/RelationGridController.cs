/*
 * Builds the relation grid. GetModel fills one GridDataModel in ReadRelations with a line per
 * client that is not deleted. It then runs four readers in parallel that attach labels, extra
 * field values, contact persons and phone or email data to those lines by client GUID. Finally it
 * returns the model in a DataModelCache stamped with the server time and the filter's where
 * string. ReadRelations must finish before the parallel step, because it is the only step that
 * adds lines, and the other readers skip rows whose client has no line. Each reader opens its own
 * select command from the factory and applies the same caller filter.
 */
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.DatabaseLayer.Enumerations;

namespace Ixmemex.DataControllers.RelationControllers
{
    public class RelationGridController : ReadDataController
    {

        /// <summary>
        /// Fills the inherited _relatedTables list with the tables the client query and the four
        /// readers draw on.
        /// </summary>
        public RelationGridController()
        {
            _relatedTables.Add("Clients");
            _relatedTables.Add("Cases");
            _relatedTables.Add("ClientCategaries");

            _relatedTables.Add("ContactInformation");
            _relatedTables.Add("ExtraAddresses");
            _relatedTables.Add("ContactPersons");
            _relatedTables.Add("ExtraFields");
            _relatedTables.Add("ExtraFieldValues");
            _relatedTables.Add("ClientTags");
            _relatedTables.Add("Tags");
        }

        protected override DataModelCache GetModel(IDataFilter dataFilter)
        {
            var model = new Ixmemex.DataModels.GridDataModel();
            var modelCache = new DataModelCache
            {
                LastModifiedServerTime = GetDataCommandFactory().GetServerTime(),
                WhereStatement = dataFilter?.GetWhereString(),
                DataModel = model,
            };

            // Runs alone and first, because the readers that follow only look lines up and never
            // add them.
            ReadRelations(model, dataFilter);

            // Parallel.Invoke returns only after all four actions have finished, and an exception
            // in any of them reaches the caller wrapped in an AggregateException. The three
            // readers defined in this class each write to a different collection on the lines:
            // PhoneNumbers and EmailAddresses, ExtraFields, and ContactPersons.
            Parallel.Invoke(
                () => ReadLabels(model, dataFilter),
                () => ReadExtraFields(model, dataFilter),
                () => ReadContactPersons(model, dataFilter),
                () => ReadContactInformation(model, dataFilter)
            );

            return modelCache;
        }

        /// <summary>
        /// Loads every client that is not deleted and adds one grid line per row, keyed by the
        /// line's Id. The category name comes through a left join, so a client without a category
        /// still gets a line.
        /// </summary>
        private void ReadRelations(Ixmemex.DataModels.GridDataModel model, IDataFilter dataFilter)
        {
            var watch = Stopwatch.StartNew();
            using (var selectClients = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectClients.TableName = "Clients";
                selectClients.AddField("ClientsGUID");
                selectClients.AddField("ClientsNumber");
                selectClients.AddField("ClientsCompanyName");
                selectClients.AddField("ClientsCompanyNamePrefix");
                        
                selectClients.AddField("ClientsFirstName");
                selectClients.AddField("ClientsCallName");
                selectClients.AddField("ClientsInitials");
                selectClients.AddField("ClientsLastnamePrefix");
                selectClients.AddField("ClientsLastname");
                        
                selectClients.AddField("ClientsAddress");
                selectClients.AddField("ClientsHouseNumber");
                selectClients.AddField("ClientsPostalCode");
                selectClients.AddField("ClientsCity");
                selectClients.AddField("ClientsState");
                selectClients.AddField("ClientsCountry");

                selectClients.AddField("ClientsVatNumber");
                selectClients.AddField("ClientsRelationType");
                selectClients.AddField("ClientsMemo");
                // HasMemo is a computed column next to the memo text, and ReadLineModel reads it
                // back under that alias.
                selectClients.AddHasDataAs("ClientsMemo", "HasMemo");
                selectClients.AddField("ClientsSocialSecurityNumber");
                selectClients.AddField("ClientsTradeRegisterNumber");
                selectClients.AddField("ClientsCategaryGUID");
                selectClients.AddField("ClientCategariesName");

                selectClients.AddField("ClientsAlienNumber");
                
                selectClients.AddField("ClientsType");
                selectClients.AddField("ClientsSendPdfInvoice");
                selectClients.AddField("ClientsUseEconnect");
                selectClients.AddField("ClientsUseLedes");
                selectClients.AddField("ClientsBillingEmailAddress");
                selectClients.AddField("ClientsBillingCCEmailAddress");
                selectClients.AddField("ClientsBillingBCCEmailAddress");
                selectClients.AddField("ClientsEconnectRecipient");
                selectClients.AddField("ClientsOinGovernmentNumber");
                selectClients.AddField("ClientsSex");

                selectClients.AddLeftJoin("ClientCategaries", "ClientsCategaryGUID", "ClientCategariesGUID", false);
                selectClients.Where.AddWhere("ClientsIsDeleted", false);

                // The caller's conditions are added after the deleted condition. With a null
                // filter, every client that is not deleted is loaded.
                dataFilter?.SetWhereClauses(selectClients);
                selectClients.Execute();

                while (selectClients.Read())
                {
                    var relationModel = ReadLineModel(selectClients);
                    model.Add(relationModel.Id, relationModel);
                }

            }
            watch.Stop();
        }

        /// <summary>
        /// Maps one client row to a grid line, including its billing address, so every column name
        /// here must match a field added in ReadRelations.
        /// </summary>
        private DataModels.RelationModels.RelationGridLineDataModel ReadLineModel(Norlania.DataAccess.DataCommands.IDbSelectCommand selectClients)
        {
            var result = new Ixmemex.DataModels.RelationModels.RelationGridLineDataModel
            {
                RelationId = selectClients.GetGuid("ClientsGUID"),
                DebtorNumber = selectClients.GetString("ClientsNumber"),
                CompanyName = selectClients.GetString("ClientsCompanyName"),
                CompanyNamePrefix = selectClients.GetString("ClientsCompanyNamePrefix"),

                VatNumber = selectClients.GetString("ClientsVatNumber"),
                HasMemo = selectClients.GetBoolean("HasMemo"),
                Memo = selectClients.GetString("ClientsMemo"),
                SocialSecurityNumber = selectClients.GetString("ClientsSocialSecurityNumber"),
                CompanyNumber = selectClients.GetString("ClientsTradeRegisterNumber"),
                AlienNumber = selectClients.GetString("ClientsAlienNumber"),

                RelationType = (ClientType)selectClients.GetInteger("ClientsType"),

                CategoryId = selectClients.GetGuid("ClientsCategaryGUID"),
                RelationCategoryCode = selectClients.GetString("ClientCategariesName"),

                SendPdfInvoice = selectClients.GetBoolean("ClientsSendPdfInvoice"),
                UseEconnect = selectClients.GetBoolean("ClientsUseEconnect"),
                UseLedes = selectClients.GetBoolean("ClientsUseLedes"),
                BillingEmailAddress = selectClients.GetString("ClientsBillingEmailAddress"),
                BillingCCEmailAddress = selectClients.GetString("ClientsBillingCCEmailAddress"),
                BillingBCCEmailAddress = selectClients.GetString("ClientsBillingBCCEmailAddress"),
                ClientsEconnectRecipient = selectClients.GetString("ClientsEconnectRecipient"),
                ClientsOinGovernmentNumber = selectClients.GetString("ClientsOinGovernmentNumber"),
                ClientsSex = selectClients.GetInteger("ClientsSex"),
            };

            // A client that is not an organization and has a last name that is not blank becomes
            // its own first contact person. Organizations get their contact persons from
            // ReadContactPersons, which selects only organization clients, so a line's contact
            // persons come from one of these two sources and never from both.
            if (result.RelationType != ClientType.Organization && !string.IsNullOrWhiteSpace(selectClients.GetString("ClientsLastname")))
            {
                result.ContactPersons.Add(new Ixmemex.DataModels.RelationModels.RelationGridLineDataModel.ContactPerson
                {
                    CallName = selectClients.GetString("ClientsCallName"),
                    FirstName = selectClients.GetString("ClientsFirstName"),
                    Initials = selectClients.GetString("ClientsInitials"),
                    SurnamePrefix = selectClients.GetString("ClientsLastnamePrefix"),
                    Surname = selectClients.GetString("ClientsLastname"),
                });
            }

            // The billing address is built from the client's own address columns.
            result.BillingAddress = new Ixmemex.DataModels.RelationModels.RelationGridLineDataModel.Address
            {
                StreetName = selectClients.GetString("ClientsAddress"),
                HouseNumber = selectClients.GetString("ClientsHouseNumber"),
                PostalCode = selectClients.GetString("ClientsPostalCode"),
                City = selectClients.GetString("ClientsCity"),
                State = selectClients.GetString("ClientsState"),
                Country = selectClients.GetString("ClientsCountry"),
            };
            return result;
        }

        /// <summary>
        /// Hands label loading to ReadLabels with this controller's Config, the same model and
        /// filter, and TagType.Relations.
        /// </summary>
        private void ReadLabels(Ixmemex.DataModels.GridDataModel model, IDataFilter dataFilter)
        {
            new ReadLabels
            {
                Config = this.Config,
                Model = model,
                DataFilter = dataFilter,
                TagFor = Ixmemex.DataControllers.ReadLabels.TagType.Relations
            }.Read();
        }

        /// <summary>
        /// Adds phone numbers and email addresses from contact information that is not deleted,
        /// belonging to clients that are not deleted. The inner join to Clients provides the GUID
        /// used for the lookup and the column for the ClientsIsDeleted condition.
        /// </summary>
        private void ReadContactInformation(Ixmemex.DataModels.GridDataModel model, IDataFilter dataFilter)
        {
            var watch = Stopwatch.StartNew();
            using (var selectContactInfo = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectContactInfo.TableName = "ContactInformation";
                selectContactInfo.AddInnerJoin("Clients", "ClientsGUID", "ContactInformationClientGUID", false);

                selectContactInfo.AddField("ClientsGUID");
                selectContactInfo.AddField("ContactInformationType");
                selectContactInfo.AddField("ContactInformationData");

                dataFilter?.SetWhereClauses(selectContactInfo);
                selectContactInfo.Where.AddWhere("ClientsIsDeleted", false);
                selectContactInfo.Where.AddWhere("ContactInformationIsDeleted", false);
                selectContactInfo.Execute();

                while (selectContactInfo.Read())
                {
                    var id = selectContactInfo.GetGuid("ClientsGUID");
                    if (model.TryGetValue(id, out var line))
                    {
                        // The type is read as a byte and compared with the byte value of each
                        // ContactInformationType member.
                        var type = selectContactInfo.GetByte("ContactInformationType");
                        var data = selectContactInfo.GetString("ContactInformationData");

                        // Mobile and Phone rows both go to PhoneNumbers and Email rows go to
                        // EmailAddresses, while rows of any other type are read but dropped. A
                        // client with one mobile row and one email row ends up with one phone
                        // number and one address.
                        if (type == (byte)ContactInformationType.Mobile
                            || type == (byte)ContactInformationType.Phone)
                        {
                            ((Ixmemex.DataModels.RelationModels.RelationGridLineDataModel)line).PhoneNumbers.Add(data);
                        }
                        else if (type == (byte)ContactInformationType.Email)
                        {
                            ((Ixmemex.DataModels.RelationModels.RelationGridLineDataModel)line).EmailAddresses.Add(data);
                        }
                    }
                }
            }
            watch.Stop();
        }

        /// <summary>
        /// Adds extra field values for fields available to Clients, skipping deleted fields and
        /// deleted values. There is no ClientsIsDeleted condition here: values of deleted clients
        /// drop out at the model lookup, because ReadRelations never added those clients.
        /// </summary>
        private void ReadExtraFields(Ixmemex.DataModels.GridDataModel model, IDataFilter dataFilter)
        {
            var watch = Stopwatch.StartNew();
            using (var selectExtraFieldValues = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectExtraFieldValues.TableName = "ExtraFieldValues";
                selectExtraFieldValues.AddInnerJoin("ExtraFields", "ExtraFieldValuesFieldGUID", "ExtraFieldsGUID", false);
                // The join to Clients lets the caller's filter apply to client columns in this
                // query as well.
                selectExtraFieldValues.AddInnerJoin("Clients", "ExtraFieldValuesEntityGUID", "ClientsGUID", false);

                selectExtraFieldValues.AddField("ExtraFieldValuesEntityGUID");
                selectExtraFieldValues.AddField("ExtraFieldsGUID");
                selectExtraFieldValues.AddField("ExtraFieldValuesGUID");
                selectExtraFieldValues.AddField("ExtraFieldValuesValue");
                selectExtraFieldValues.AddField("ExtraFieldsType");
                selectExtraFieldValues.AddField("ExtraFieldsName");

                selectExtraFieldValues.Where.AddWhere("ExtraFieldValuesIsDeleted", false);
                selectExtraFieldValues.Where.AddWhere("ExtraFieldsIsDeleted", false);
                selectExtraFieldValues.Where.AddWhere("ExtraFieldsAvailableFor", "Clients");

                dataFilter?.SetWhereClauses(selectExtraFieldValues);
                selectExtraFieldValues.Execute();

                while (selectExtraFieldValues.Read())
                {
                    var modelId = selectExtraFieldValues.GetGuid("ExtraFieldValuesEntityGUID");
                    if (model.TryGetValue(modelId, out var lineModel))
                    {
                        var field = new Ixmemex.DataModels.SharedModels.ExtraFieldDataModel
                        {
                            FieldId = selectExtraFieldValues.GetGuid("ExtraFieldsGUID"),
                            ValueId = selectExtraFieldValues.GetGuid("ExtraFieldValuesGUID"),
                            FieldValue = selectExtraFieldValues.GetString("ExtraFieldValuesValue"),
                            FieldName = selectExtraFieldValues.GetString("ExtraFieldsName"),
                            FieldType = selectExtraFieldValues.GetInteger("ExtraFieldsType"),
                        };

                        ((Ixmemex.DataModels.RelationModels.RelationGridLineDataModel)lineModel).ExtraFields.Add(field);
                    }
                }
            }
            watch.Stop();
        }

        /// <summary>
        /// Adds contact persons of organization clients only, because the contact person for other
        /// clients is already set in ReadLineModel. Deleted contact persons and deleted clients are
        /// excluded.
        /// </summary>
        private void ReadContactPersons(Ixmemex.DataModels.GridDataModel model, IDataFilter dataFilter)
        {
            var watch = Stopwatch.StartNew();
            using (var selectedContactPersons = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectedContactPersons.TableName = "ContactPersons";
                selectedContactPersons.AddInnerJoin("Clients", "ContactPersonsClientGUID", "ClientsGUID", false);

                selectedContactPersons.AddField("ClientsGUID");
                selectedContactPersons.AddField("ContactPersonsFirstName");
                selectedContactPersons.AddField("ContactPersonsCallName");
                selectedContactPersons.AddField("ContactPersonsInitials");
                selectedContactPersons.AddField("ContactPersonsLastnamePrefix");
                selectedContactPersons.AddField("ContactPersonsLastname");
                selectedContactPersons.AddField("ContactPersonsBusinessUnit");

                selectedContactPersons.Where.AddWhere("ContactPersonsIsDeleted", false);
                selectedContactPersons.Where.AddWhere("ClientsIsDeleted", false);
                selectedContactPersons.Where.AddWhere("ClientsType", ClientType.Organization);

                dataFilter?.SetWhereClauses(selectedContactPersons);
                selectedContactPersons.Execute();

                while (selectedContactPersons.Read())
                {
                    var modelId = selectedContactPersons.GetGuid("ClientsGUID");
                    // Persons whose client has no line, for example one excluded by the filter in
                    // ReadRelations, are skipped.
                    if (model.TryGetValue(modelId, out var lineModel))
                    {
                        var contactPersonModel = new Ixmemex.DataModels.RelationModels.RelationGridLineDataModel.ContactPerson
                        {
                            CallName = selectedContactPersons.GetString("ContactPersonsCallName"),
                            FirstName = selectedContactPersons.GetString("ContactPersonsFirstName"),
                            Initials = selectedContactPersons.GetString("ContactPersonsInitials"),
                            SurnamePrefix = selectedContactPersons.GetString("ContactPersonsLastnamePrefix"),
                            Surname = selectedContactPersons.GetString("ContactPersonsLastname"),
                            BusinessUnit = selectedContactPersons.GetString("ContactPersonsBusinessUnit"),
                        };
                        ((Ixmemex.DataModels.RelationModels.RelationGridLineDataModel)lineModel).ContactPersons.Add(contactPersonModel);
                    }
                }
            }
            watch.Stop();
        }
    }
}
