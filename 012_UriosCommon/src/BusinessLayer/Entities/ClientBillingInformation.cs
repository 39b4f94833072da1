using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// Whom an invoice is for and from: the client, the case it is for (null when it bills all the
    /// client's cases that are not billed separately), the lawyer and the company. Equal when client,
    /// case, lawyer and company are, so it can key amounts to bill.
    /// </summary>
    public sealed class ClientBillingInformation : IEquatable<ClientBillingInformation>
    {
        public ClientBillingInformation(Client client, Case c, Guid lawyerId, Guid companyId)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client));
            Case = c;
            LawyerId = lawyerId;
            CompanyId = companyId;
        }

        public Client Client { get; }
        public Case Case { get; }
        public Guid LawyerId { get; }
        public Guid CompanyId { get; }

        public Guid ClientId => Client.Id;
        public Guid CaseId => Case?.Id ?? Guid.Empty;

        /// <summary>True when the invoice is for one case only.</summary>
        public bool UseSeparateCase => Case != null;

        /// <summary>The id of the company or lawyer the invoice is sent as, by the office structure; empty for the office.</summary>
        public Guid SenderId
        {
            get
            {
                switch (Configuration.Instance.GetCompanyStructure())
                {
                    case Configuration.CompanyStructure.Companies:
                        return CompanyId;
                    case Configuration.CompanyStructure.OfficePerLawyer:
                        return LawyerId;
                    default:
                        return Guid.Empty;
                }
            }
        }

        public bool Equals(ClientBillingInformation other)
        {
            return other != null && ClientId == other.ClientId && CaseId == other.CaseId && LawyerId == other.LawyerId && CompanyId == other.CompanyId;
        }

        public override bool Equals(object obj) => Equals(obj as ClientBillingInformation);

        public override int GetHashCode() => ClientId.GetHashCode() ^ (CaseId.GetHashCode() * 31) ^ (LawyerId.GetHashCode() * 17) ^ CompanyId.GetHashCode();

        public override string ToString() => UseSeparateCase ? Client.CompanyOrPersonFullName + " - " + Case.NameAndNumber : Client.CompanyOrPersonFullName;
    }
}
