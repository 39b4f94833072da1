using System;
using System.Linq;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace UriosCommon.Printing
{
    /// <summary>
    /// The Inside Case Management specification of an invoice: per case the first day of
    /// illness, the policy number and the insurer, employer and employee. It needs the case
    /// extra fields "eerstziektedag" and "polisnummer" and the roles "verzekeraar", "werkgever"
    /// and "werknemer" (by code or name).
    /// </summary>
    public static class InsideCaseSpecificationBody
    {
        public static readonly string[] ExtraFieldCodes = { "eerstziektedag", "polisnummer" };
        public static readonly string[] RoleNames = { "verzekeraar", "werkgever", "werknemer" };

        /// <summary>Whether the office has the extra fields and roles the specification shows.</summary>
        public static bool ConditionsOk()
        {
            var fields = new ExtraFieldList();
            fields.ReadAll();
            var roles = new RoleList();
            roles.ReadAll();
            bool Is(string value, string name) => string.Equals(value?.Trim(), name, StringComparison.OrdinalIgnoreCase);
            return ExtraFieldCodes.All(code => fields.Any(field => Is(field.Code, code) || Is(field.Name, code)))
                && RoleNames.All(name => roles.Any(role => Is(role.Code, name) || Is(role.Name, name)));
        }
    }
}
