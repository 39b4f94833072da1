// Stand-in for EConnectApi (eConnect e-invoicing service client): the request and response types.
using System.Collections.Generic;
using System.Xml.Linq;

namespace EConnectApi.Definitions
{
    public class SendDocument
    {
        /// <summary>eConnect id of the receiving party; RecipientEmailId is used when it is empty.</summary>
        public string Recipient { get; set; }
        public string RecipientEmailId { get; set; }
        public string Subject { get; set; }
        public XElement Payload { get; set; }
        public string DocumentTemplateId { get; set; }
        /// <summary>eConnect entity id of the sender.</summary>
        public string SendViaGroup { get; set; }
    }

    public class SendDocumentResponse
    {
        public string ExternalId { get; set; }
        public string ConsignmentId { get; set; }
    }

    public class GetOutboxDocumentStatus
    {
        public string ExternalId { get; set; }
        public string ConsignmentId { get; set; }
    }

    public class GetOutboxDocumentStatusResponse
    {
        public string ExternalId { get; set; }
        public string ConsignmentId { get; set; }
        public string Status { get; set; }
    }

    public class SearchCompany
    {
        public string CompanyName { get; set; }
        public string KvkNumber { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public int Limit { get; set; } = 10;
    }

    public class SearchCompanyResponse
    {
        /// <summary>Null when no company matched.</summary>
        public List<Company> Companies { get; set; }
    }

    public class Company
    {
        public string EntityId { get; set; }
        public string CompanyName { get; set; }
        public string KvkNumber { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
    }

    public class EnquireCompany
    {
        public string EntityId { get; set; }
    }

    public class EnquireCompanyResponse : Company
    {
    }
}
