using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>What the management reports read of a case: its fee policy, activities, legal aid number, extra field values, parties by role and employees.</summary>
    public partial class Case
    {
        private List<Activity> _activities;

        /// <summary>The case's activities in date order, read once.</summary>
        public List<Activity> Activities
        {
            get
            {
                if (_activities == null)
                {
                    var list = new ActivityList();
                    if (!IsNew)
                        list.ReadList(new ActivityFilter { CaseId = Id });
                    _activities = list;
                }
                return _activities;
            }
        }

        /// <summary>The case's fee policy; null without one.</summary>
        public FeePolicy FeePolicy => FeePolicyCache.Instance.GetFeePolicyById(FeePolicyId);

        /// <summary>The earliest activity, or Activity.Undefined when the case has none.</summary>
        public Activity FirstActivity => Activities.OrderBy(activity => activity.Date).FirstOrDefault() ?? Activity.Undefined;

        /// <summary>Everyone who wrote time on the case, and its owner.</summary>
        public ICollection<Guid> AllEmployees
        {
            get
            {
                var ids = new HashSet<Guid>(Activities.Select(activity => activity.EmployeeId).Where(id => id != Guid.Empty));
                if (EmployeeId != Guid.Empty)
                    ids.Add(EmployeeId);
                return ids;
            }
        }

        /// <summary>The number of the case's latest legal aid (toevoeging); empty without one.</summary>
        public string LegalAidNumber
        {
            get
            {
                if (IsNew) return string.Empty;
                using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    cmd.TableName = "LegalAid";
                    cmd.AddField("LegalAidNumber");
                    cmd.Where.AddWhere("LegalAidCaseGUID", Id);
                    cmd.Where.AddWhere("LegalAidIsDeleted", false);
                    cmd.AddOrderByField("LegalAidApplicationDate", false);
                    cmd.Execute();
                    return cmd.Read() ? cmd.GetString("LegalAidNumber") : string.Empty;
                }
            }
        }

        /// <summary>The value of the extra field with this code or name (case-insensitive); empty when not filled.</summary>
        public string GetExtraFieldValueAsString(string codeOrName)
        {
            var field = ExtraFieldValues.FirstOrDefault(pair => string.Equals(pair.Key.Code, codeOrName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(pair.Key.Name, codeOrName, StringComparison.OrdinalIgnoreCase));
            return field.Value ?? string.Empty;
        }

        /// <summary>The extra field's value as a date (Dutch notation); DateUnknown when empty or no date.</summary>
        public DateTime GetExtraFieldValueAsDateTime(string codeOrName)
        {
            var text = GetExtraFieldValueAsString(codeOrName).Trim();
            return DateTime.TryParse(text, NorlaniaTypeConverter.Dutch, DateTimeStyles.None, out DateTime date)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                ? date
                : NorlaniaTypeConverter.DateUnknown;
        }

        /// <summary>The first party whose role has this name or code (case-insensitive); null when there is none.</summary>
        public IClientRelationship GetClientRelationshipByRoleNameOrCode(string roleNameOrCode)
        {
            return Parties.Where(party => party.Status != Norlania.BusinessLogic.DataStatus.Deleted)
                .FirstOrDefault(party => party.Relationship.Role != null
                    && (string.Equals(party.Relationship.Role.Name, roleNameOrCode, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(party.Relationship.Role.Code, roleNameOrCode, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
