/*
 * Reads the contact person grid: one line per non-deleted contact person whose client row has the
 * contact person type, then each line's phone numbers, e-mail addresses and linked cases. GetModel
 * stamps the cache with the server time before any query and loads the lines first, because the
 * two follow-up reads only add data to lines already in the model. Those two reads run in parallel
 * on separate commands and append to different lists of the same lines. The caller's filter is
 * applied to all three queries, and the four tables registered in the constructor decide when a
 * cached grid is stale.
 */
using Norlania.DataAccess.DataCommands;
using Ixmemex.DataModels;
using Norlania.DataAccess.AbstractClasses;
using Ixmemex.DataModels.RelationModels;
using System.Threading.Tasks;
using UriosCommon.DatabaseLayer.Enumerations;

namespace Ixmemex.DataControllers.RelationControllers
{
    public class ContactPersonGridController : ReadDataController
    {
        public ContactPersonGridController()
        {
            // A newer LastModifiedTime in any of these tables makes the base class discard a
            // cached grid and read it again.
            _relatedTables.Add("ContactPersons");
            _relatedTables.Add("Cases");
            _relatedTables.Add("ContactInformation");
            _relatedTables.Add("CaseForClient");
        }

        protected override DataModelCache GetModel(IDataFilter dataFilter)
        {
            GridDataModel model = new GridDataModel();
            // The server time is taken before the queries, so a change made while they run gets a
            // later time than this entry and forces a reload on the next call.
            DataModelCache cache = new DataModelCache
            {
                LastModifiedServerTime = GetDataCommandFactory().GetServerTime(),
                WhereStatement = dataFilter?.GetWhereString(),
                DataModel = model
            };

            // Must finish before the parallel reads start, since they only attach data to lines
            // that this call added to the model.
            ReadContactPersons(model, dataFilter);
            Parallel.Invoke(
                () => ReadContactInformation(model, dataFilter),
                () => ReadRelatedCases(model, dataFilter)
                );
            return cache;
        }

        private void ReadContactPersons(GridDataModel model, IDataFilter dataFilter)
        {
            using (IDbSelectCommand cmd = GetDataCommandFactory().GetSelectDataCommand())
            {
                cmd.TableName = "ContactPersons";
                cmd.AddInnerJoin("Clients", "ContactPersonsClientGUID", "ClientsGUID");
                cmd.AddField("ClientsGUID");
                cmd.AddField("ContactPersonsGUID");
                cmd.AddField("ContactPersonsFirstName");
                cmd.AddField("ContactPersonsCallName");
                cmd.AddField("ContactPersonsInitials");
                cmd.AddField("ContactPersonsLastnamePrefix");
                cmd.AddField("ContactPersonsLastname");
                cmd.AddField("ContactPersonsBusinessUnit");
                cmd.Where.AddWhere("ContactPersonsIsDeleted", false);
                cmd.Where.AddWhere("ClientsIsDeleted", false);
                cmd.Where.AddWhere("ClientsType", ClientType.ContactPerson);
                // The same filter is also applied to the two follow-up queries, which join
                // different tables from this one.
                dataFilter?.SetWhereClauses(cmd);

                cmd.Execute();
                while (cmd.Read())
                {
                    var line = new ContactPersonGridLineDataModel
                    {
                        RelationId = cmd.GetGuid("ClientsGUID"),
                        ContactPersonId = cmd.GetGuid("ContactPersonsGUID"),
                        CallName = cmd.GetString("ContactPersonsCallName"),
                        FirstName = cmd.GetString("ContactPersonsFirstName"),
                        Initials = cmd.GetString("ContactPersonsInitials"),
                        SurnamePrefix = cmd.GetString("ContactPersonsLastnamePrefix"),
                        Surname = cmd.GetString("ContactPersonsLastname"),
                        BusinessUnit = cmd.GetString("ContactPersonsBusinessUnit")
                    };
                    // The follow-up reads look lines up by contact person GUID, so their data only
                    // attaches if line.Id is that GUID.
                    model.Add(line.Id, line);
                }
            }
        }

        private void ReadContactInformation(GridDataModel model, IDataFilter dataFilter)
        {
            using (IDbSelectCommand cmd = GetDataCommandFactory().GetSelectDataCommand())
            {
                cmd.TableName = "ContactInformation";
                cmd.AddInnerJoin("ContactPersons", "ContactPersonsGUID", "ContactInformationContactPersonGUID");
                cmd.AddField("ContactInformationContactPersonGUID");
                cmd.AddField("ContactInformationType");
                cmd.AddField("ContactInformationData");
                dataFilter?.SetWhereClauses(cmd);
                cmd.Where.AddWhere("ContactPersonsIsDeleted", false);
                cmd.Where.AddWhere("ContactInformationIsDeleted", false);

                cmd.Execute();
                while (cmd.Read())
                {
                    var relationId = cmd.GetGuid("ContactInformationContactPersonGUID");
                    // Contact information for contact persons not in the model, for example those
                    // filtered out or under another client type, is skipped.
                    if (model.TryGetValue(relationId, out ILineDataModel line))
                    {
                        byte type = cmd.GetByte("ContactInformationType");
                        string data = cmd.GetString("ContactInformationData");
                        // Types 0 and 1 go to PhoneNumbers and type 3 to EmailAddresses; rows of
                        // any other type, including 2, are read but ignored.
                        if (type == 0 || type == 1)
                        {
                            ((ContactPersonGridLineDataModel)line).PhoneNumbers.Add(data);
                        }
                        else if (type == 3)
                        {
                            ((ContactPersonGridLineDataModel)line).EmailAddresses.Add(data);
                        }
                    }
                }
            }
        }

        private void ReadRelatedCases(GridDataModel model, IDataFilter dataFilter)
        {
            using (IDbSelectCommand cmd = GetDataCommandFactory().GetSelectDataCommand())
            {
                cmd.TableName = "CaseForClient";
                cmd.AddInnerJoin("ContactPersons", "ContactPersonsGUID", "CaseForClientContactPersonGUID");
                cmd.AddInnerJoin("Cases", "CasesGUID", "CaseForClientCaseGUID");
                cmd.AddField("CaseForClientContactPersonGUID");
                cmd.AddField("CasesName");
                cmd.AddField("CasesNumber");
                dataFilter?.SetWhereClauses(cmd);
                cmd.Where.AddWhere("ContactPersonsIsDeleted", false);
                cmd.Where.AddWhere("CaseForClientIsDeleted", false);
                cmd.Where.AddWhere("CasesIsDeleted", false);

                cmd.Execute();
                while (cmd.Read())
                {
                    var relationId = cmd.GetGuid("CaseForClientContactPersonGUID");
                    // Each non-deleted link adds one entry, so a contact person linked to three
                    // cases ends up with three case name and number pairs.
                    if (model.TryGetValue(relationId, out ILineDataModel line))
                    {
                        string caseName = cmd.GetString("CasesName");
                        string caseNumber = cmd.GetString("CasesNumber");
                        ((ContactPersonGridLineDataModel)line).CaseNumbersAndNames.Add(new ContactPersonGridLineDataModel.CaseNameAndNumber
                        {
                            CaseName = caseName,
                            CaseNumber = caseNumber
                        });
                    }
                }
            }
        }
    }
}
