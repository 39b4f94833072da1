/*
 * Reads the clients that match a filter, then their contact persons by client id, then contact
 * rows keyed by client and by person. Afterwards it hands each person its contacts and each client
 * its contacts and persons. The batched reads take a fixed number of queries whatever the number
 * of clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.DatabaseLayer.DataQueryReaders
{
    /// <summary>
    /// Reads relations with their contact persons and the contact information of both in four
    /// selects, for lists that show phone numbers and e-mail addresses of many relations.
    /// </summary>
    public static class ClientWithContactInformationReader
    {
        public static List<Client> ReadQuery(ClientFilter filter)
        {
            var clients = new ClientList();
            clients.ReadList(filter);
            // With no clients, the person and contact reads are skipped.
            if (clients.Count == 0)
                return clients.ToList();

            List<Guid> clientIds = clients.Select(client => client.Id).ToList();
            var persons = new ContactPersonList();
            // Selects persons whose ContactPersonsClientGUID is among the client ids.
            persons.ReadList(new ClientIdsFilter(clientIds));
            Dictionary<Guid, List<Client.Contact>> clientContacts = ContactRows.ReadMany("ContactInformationClientGUID", clientIds);
            Dictionary<Guid, List<Client.Contact>> personContacts = ContactRows.ReadMany("ContactInformationContactPersonGUID", persons.Select(person => person.Id).ToList());

            // Indexing relies on ReadMany holding a key for every requested person id, even one
            // with no contacts; a missing key throws KeyNotFoundException.
            foreach (ContactPerson person in persons)
                person.SetContacts(personContacts[person.Id]);
            // Each client scans the whole person list for matching ClientId, and its contacts are
            // looked up under the same rule as the persons' above.
            foreach (Client client in clients)
                client.SetContactsAndPersons(clientContacts[client.Id], persons.Where(person => person.ClientId == client.Id));
            return clients.ToList();
        }

        private sealed class ClientIdsFilter : Norlania.DataAccess.AbstractClasses.IDataFilter
        {
            private readonly List<Guid> _clientIds;

            public ClientIdsFilter(List<Guid> clientIds)
            {
                _clientIds = clientIds;
            }

            public string GetWhereString() => WhereText.Of(this);

            /// <summary>
            /// Has nothing to reset, since the ids are fixed when the filter is constructed.
            /// </summary>
            public void Reset() { }

            public void SetWhereClauses(Norlania.DataAccess.DataCommands.IDbWhereClause command)
            {
                command.Where.AddWhere("ContactPersonsClientGUID", _clientIds);
            }
        }
    }
}
