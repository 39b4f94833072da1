/*
 * Time-registration groups are read through EntityList with deleted rows skipped, ordered by
 * abbreviation then name. Each group's ToString supplies the picker text, keyed by id.
 */
using System;
using System.Collections.Generic;
using Norlania.BusinessLogic;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>The time-registration groups, by abbreviation; picked from by "abbreviation - name".</summary>
    public class TijdschrijfgroepList : EntityList<Tijdschrijfgroep>, ICoupleDataList
    {
        public TijdschrijfgroepList() : base("Tijdschrijfgroepen", true, "TijdschrijfgroepenAbbreviation", "TijdschrijfgroepenName") { }

        public Dictionary<Guid, string> GetCoupleDataDictionary() => CoupleData(group => group.ToString());
    }
}
