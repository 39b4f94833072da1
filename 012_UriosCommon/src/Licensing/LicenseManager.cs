using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer;

namespace UriosCommon
{
    /// <summary>
    /// The licence files of the office, kept in table Licenses. A licence file is XML signed by
    /// the vendor (an XML-DSig Signature element); only files whose signature verifies with the
    /// vendor's public key count. That key is not part of this source, so here no file verifies,
    /// there are no valid licences, and CheckLicense gives InvalidLicense.
    /// </summary>
    public class LicenseManager
    {
        public static LicenseManager Instance { get; } = new LicenseManager();

        /// <summary>The vendor's RSA public key (RSAKeyValue XML). Not in this source.</summary>
        private const string VendorPublicKeyXml = "";

        /// <summary>How long after its official end date a licence keeps the program fully working.</summary>
        private static readonly int GraceMonths = 1;

        private LicenseManager() { }

        /// <summary>The latest end date of the valid licences; DateTime.MinValue without any.</summary>
        public DateTime OfficialEndDate
        {
            get
            {
                List<License> licenses = GetAllValidLicenses();
                return licenses.Count == 0 ? DateTime.MinValue : licenses.Max(l => l.ExpirationDate);
            }
        }

        /// <summary>The day after which the program no longer starts in full.</summary>
        public DateTime StrictEndDate => OfficialEndDate == DateTime.MinValue ? DateTime.MinValue : OfficialEndDate.AddMonths(GraceMonths);

        public int MaxNumberOfEmployees => GetAllValidLicenses().Sum(l => l.NumberOfFeeEarners);
        public int MaxWebAppUsers => GetAllValidLicenses().Sum(l => l.MaxWebAppUsers);

        public bool ModulePlus => HasModule("Plus");
        public bool ModuleAgenda => HasModule("Agenda");
        public bool ModuleSalesReports => HasModule("SalesReports");
        public bool ModuleDocumentManagement => HasModule("DocumentManagement");
        public bool ModuleAccountingExport => HasModule("AccountingExport");
        public bool ModuleElectronicBilling => HasModule("ElectronicBilling");
        public bool ModuleDataProtection => HasModule("DataProtection");
        public bool ModuleTrustAccountAdministration => HasModule("TrustAccountAdministration");
        public bool ModuleSubscriptionFees => HasModule("SubscriptionFees");
        public bool ModuleLedes => HasModule("Ledes");
        public bool ModuleHuisAdvocaat => HasModule("HuisAdvocaat");

        /// <summary>
        /// The state of the licences at start-up: without a valid licence InvalidLicense; past the
        /// official end date EndDatePassed; past the strict end date ExpiredProgramVersion (read-only).
        /// </summary>
        public LicenseStatus CheckLicense()
        {
            if (GetAllValidLicenses().Count == 0)
                return LicenseStatus.InvalidLicense;
            if (DateTime.Today > StrictEndDate)
                return LicenseStatus.ExpiredProgramVersion;
            if (DateTime.Today > OfficialEndDate)
                return LicenseStatus.EndDatePassed;
            return LicenseStatus.Valid;
        }

        /// <summary>True only when the document carries a signature that verifies with the vendor's public key.</summary>
        public bool VerifyLicense(XmlDocument xml)
        {
            if (string.IsNullOrEmpty(VendorPublicKeyXml) || xml?.DocumentElement == null)
                return false;
            XmlNodeList signatures = xml.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count != 1)
                return false;
            try
            {
                var signedXml = new SignedXml(xml);
                signedXml.LoadXml((XmlElement)signatures[0]);
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(VendorPublicKeyXml);
                    return signedXml.CheckSignature(rsa);
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        public License CreateLicenseObject(XmlDocument xml)
        {
            XmlElement root = xml.DocumentElement ?? throw new ArgumentException("Leeg licentiebestand.");
            string Read(string name) => root[name]?.InnerText.Trim() ?? string.Empty;
            var license = new License
            {
                Id = Guid.TryParse(Read("Id"), out Guid id) ? id : Guid.Empty,
                OfficeName = Read("OfficeName"),
                NumberOfFeeEarners = int.TryParse(Read("NumberOfFeeEarners"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int feeEarners) ? feeEarners : 0,
                MaxWebAppUsers = int.TryParse(Read("MaxWebAppUsers"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int webAppUsers) ? webAppUsers : 0,
                ExpirationDate = DateTime.TryParseExact(Read("ExpirationDate"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime end) ? end : DateTime.MinValue,
                RequiredEmployee = Read("RequiredEmployee"),
            };
            if (root["Modules"] != null)
                foreach (XmlElement module in root["Modules"].GetElementsByTagName("Module"))
                    license.Modules.Add(module.InnerText.Trim());
            return license;
        }

        /// <summary>True when the licence names no employee, or an active employee of that name exists.</summary>
        public bool CheckLicenseForRequiredEmployee(License license)
        {
            if (string.IsNullOrWhiteSpace(license.RequiredEmployee))
                return true;
            using (IDbSelectCommand select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Lawyers";
                select.AddCount("LawyersGUID");
                select.Where.AddWhere("LawyersName", license.RequiredEmployee.Trim());
                select.Where.AddWhere("LawyersIsActive", true);
                select.Where.AddWhere("LawyersIsDeleted", false);
                return select.ReadScalarAsInteger() > 0;
            }
        }

        /// <summary>Stores a licence file (replacing one with the same id); the caller has verified it.</summary>
        public void AddLicenseFile(XmlDocument xml)
        {
            if (!VerifyLicense(xml))
                throw new InvalidOperationException("Het licentiebestand is niet geldig.");
            License license = CreateLicenseObject(xml);
            RemoveLicenseFile(license);
            using (IDbInsertCommand insert = DataCommandFactory.Instance.GetInsertDataCommand())
            {
                insert.TableName = "Licenses";
                insert.AddValue("LicensesGUID", license.Id);
                insert.AddValue("LicensesLastModifiedTime", DateTime.Now);
                insert.AddValue("LicensesXml", xml.OuterXml);
                insert.Execute();
            }
        }

        public void RemoveLicenseFile(License license)
        {
            using (IDbDeleteCommand delete = DataCommandFactory.Instance.GetDeleteDataCommand())
            {
                delete.TableName = "Licenses";
                delete.Where.AddWhere("LicensesGUID", license.Id);
                delete.Execute();
            }
        }

        public License GetLicense(Guid id)
        {
            return GetAllValidLicenses().FirstOrDefault(l => l.Id == id);
        }

        /// <summary>The stored licence files that verify, read afresh from the database.</summary>
        public List<License> GetAllValidLicenses()
        {
            var licenses = new List<License>();
            using (IDbSelectCommand select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Licenses";
                select.AddField("LicensesXml");
                select.Execute();
                while (select.Read())
                {
                    var xml = new XmlDocument { XmlResolver = null, PreserveWhitespace = true };
                    try
                    {
                        xml.LoadXml(select.GetString("LicensesXml"));
                    }
                    catch (XmlException)
                    {
                        continue;
                    }
                    if (VerifyLicense(xml))
                        licenses.Add(CreateLicenseObject(xml));
                }
            }
            return licenses;
        }

        private bool HasModule(string module)
        {
            return GetAllValidLicenses().Any(l => l.Modules.Contains(module, StringComparer.OrdinalIgnoreCase));
        }
    }
}
