// Stand-in for EConnectApi (eConnect e-invoicing service client): works on a local folder instead of the web service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EConnectApi.Definitions;

namespace EConnectApi
{
    public class EConnectClientConfigBase
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        /// <summary>The login e-mail address of the requesting user.</summary>
        public string RequesterId { get; set; }
        /// <summary>Folder that holds the outbox and the company register.</summary>
        public string StoreFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EConnectApi");
    }

    /// <summary>A refusal or failure reported by the service.</summary>
    public class EConnectException : Exception
    {
        public EConnectException(string message) : base(message) { }
    }

    /// <summary>
    /// Sent documents are kept as XML files in StoreFolder\outbox, one per consignment, with their
    /// status. Companies are looked up in the register StoreFolder\companies.xml, whose
    /// &lt;Company&gt; elements carry EntityId, CompanyName, KvkNumber, City and CountryCode attributes.
    /// </summary>
    public class EConnectClient
    {
        public const string DeliveredStatus = "Delivered";
        private static readonly Regex EmailAddress = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private readonly EConnectClientConfigBase _config;

        public EConnectClient(EConnectClientConfigBase config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        private string OutboxFolder => Path.Combine(_config.StoreFolder, "outbox");

        private string CompanyRegisterFile => Path.Combine(_config.StoreFolder, "companies.xml");

        /// <summary>Fails when the login details are incomplete or the store cannot be reached.</summary>
        public void Ping()
        {
            if (string.IsNullOrWhiteSpace(_config.ConsumerKey) || string.IsNullOrWhiteSpace(_config.ConsumerSecret))
                throw new EConnectException("Inloggen bij eVerbinding mislukt: klant key en klant geheim zijn verplicht.");
            if (string.IsNullOrWhiteSpace(_config.RequesterId) || !EmailAddress.IsMatch(_config.RequesterId))
                throw new EConnectException("Inloggen bij eVerbinding mislukt: het login e-mailadres is ongeldig.");
            try
            {
                Directory.CreateDirectory(OutboxFolder);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new EConnectException("eVerbinding is niet bereikbaar: " + ex.Message);
            }
        }

        public SendDocumentResponse SendDocument(SendDocument request)
        {
            Ping();
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (request.Payload == null) throw new EConnectException("Het document heeft geen inhoud.");
            if (string.IsNullOrWhiteSpace(request.DocumentTemplateId)) throw new EConnectException("Er is geen documentsjabloon opgegeven.");
            if (string.IsNullOrWhiteSpace(request.SendViaGroup)) throw new EConnectException("Er is geen verzender (eVerbinding bedrijfs-id) opgegeven.");
            if (string.IsNullOrWhiteSpace(request.Recipient))
            {
                if (string.IsNullOrWhiteSpace(request.RecipientEmailId)) throw new EConnectException("Er is geen ontvanger opgegeven.");
                if (!EmailAddress.IsMatch(request.RecipientEmailId.Trim())) throw new EConnectException("Het e-mailadres van de ontvanger is ongeldig: " + request.RecipientEmailId);
            }

            var response = new SendDocumentResponse
            {
                ExternalId = Guid.NewGuid().ToString("N").ToUpperInvariant(),
                ConsignmentId = Guid.NewGuid().ToString("N").ToUpperInvariant(),
            };
            var document = new XElement("Document",
                new XAttribute("ExternalId", response.ExternalId),
                new XAttribute("ConsignmentId", response.ConsignmentId),
                new XAttribute("Status", DeliveredStatus),
                new XAttribute("Sent", DateTime.Now.ToString("s")),
                new XAttribute("Requester", _config.RequesterId),
                new XAttribute("Sender", request.SendViaGroup),
                new XAttribute("Recipient", request.Recipient ?? string.Empty),
                new XAttribute("RecipientEmailId", request.RecipientEmailId ?? string.Empty),
                new XAttribute("Subject", request.Subject ?? string.Empty),
                new XAttribute("DocumentTemplateId", request.DocumentTemplateId),
                new XElement("Payload", request.Payload));
            document.Save(DocumentFile(response.ConsignmentId));
            return response;
        }

        public GetOutboxDocumentStatusResponse GetOutboxDocumentStatus(GetOutboxDocumentStatus request)
        {
            Ping();
            if (request == null) throw new ArgumentNullException(nameof(request));
            string file = string.IsNullOrWhiteSpace(request.ConsignmentId) ? null : DocumentFile(request.ConsignmentId);
            XElement document = file != null && File.Exists(file) ? XElement.Load(file) : null;
            if (document == null || (string)document.Attribute("ExternalId") != request.ExternalId)
                throw new EConnectException($"Document niet gevonden (extern id {request.ExternalId}).");
            return new GetOutboxDocumentStatusResponse
            {
                ExternalId = request.ExternalId,
                ConsignmentId = request.ConsignmentId,
                Status = (string)document.Attribute("Status"),
            };
        }

        /// <summary>
        /// With a KvK number only that number matches; otherwise the name must contain the given
        /// name and the city must equal the given city. Companies is null when nothing matches.
        /// </summary>
        public SearchCompanyResponse SearchCompany(SearchCompany request)
        {
            Ping();
            if (request == null) throw new ArgumentNullException(nameof(request));
            string kvk = Normalize(request.KvkNumber);
            IEnumerable<Company> matches = ReadCompanies()
                .Where(c => string.IsNullOrWhiteSpace(request.CountryCode) || string.Equals(c.CountryCode, request.CountryCode.Trim(), StringComparison.OrdinalIgnoreCase));
            if (kvk.Length > 0)
            {
                matches = matches.Where(c => Normalize(c.KvkNumber) == kvk);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(request.CompanyName) && string.IsNullOrWhiteSpace(request.City))
                    throw new EConnectException("Geef een bedrijfsnaam, plaats of KvK-nummer op om te zoeken.");
                matches = matches.Where(c => (c.CompanyName ?? string.Empty).IndexOf(request.CompanyName?.Trim() ?? string.Empty, StringComparison.CurrentCultureIgnoreCase) >= 0
                                             && (string.IsNullOrWhiteSpace(request.City) || string.Equals(c.City, request.City.Trim(), StringComparison.CurrentCultureIgnoreCase)));
            }
            var companies = matches.Take(request.Limit > 0 ? request.Limit : int.MaxValue).ToList();
            return new SearchCompanyResponse { Companies = companies.Count == 0 ? null : companies };
        }

        public EnquireCompanyResponse EnquireCompany(EnquireCompany request)
        {
            Ping();
            if (request == null) throw new ArgumentNullException(nameof(request));
            Company company = ReadCompanies().FirstOrDefault(c => c.EntityId == request.EntityId)
                              ?? throw new EConnectException($"Onbekend bedrijf (id {request.EntityId}).");
            return new EnquireCompanyResponse
            {
                EntityId = company.EntityId, CompanyName = company.CompanyName, KvkNumber = company.KvkNumber, City = company.City, CountryCode = company.CountryCode,
            };
        }

        private string DocumentFile(string consignmentId)
        {
            if (consignmentId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || consignmentId.Contains(".."))
                throw new EConnectException("Ongeldig zendingsnummer: " + consignmentId);
            return Path.Combine(OutboxFolder, consignmentId + ".xml");
        }

        private IEnumerable<Company> ReadCompanies()
        {
            if (!File.Exists(CompanyRegisterFile)) return Enumerable.Empty<Company>();
            return XElement.Load(CompanyRegisterFile).Elements("Company").Select(e => new Company
            {
                EntityId = (string)e.Attribute("EntityId"),
                CompanyName = (string)e.Attribute("CompanyName"),
                KvkNumber = (string)e.Attribute("KvkNumber"),
                City = (string)e.Attribute("City"),
                CountryCode = (string)e.Attribute("CountryCode"),
            }).ToList();
        }

        private static string Normalize(string number) => Regex.Replace(number ?? string.Empty, @"\s", string.Empty);
    }
}
