using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.BusinessLogic;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Employees (table Lawyers), by name.</summary>
    public class EmployeeList : EntityList<Employee>, ICoupleDataList
    {
        public EmployeeList() : base("Lawyers", true, "LawyersName") { }

        /// <summary>Id and name of each employee, for a search-as-you-type list.</summary>
        public Dictionary<Guid, string> GetCoupleDataDictionary() => CoupleData(employee => employee.FullName);

        public void ReadActiveEmployees()
        {
            ReadList(new EmployeeFilter { IsActive = true });
        }

        /// <summary>The active employees plus the one whose id is given (a Guid, or null), active or not, e.g. a case's former lawyer.</summary>
        public void ReadListContainingAtLeast(object employeeId)
        {
            ReadActiveEmployees();
            if (employeeId is Guid id && id != Guid.Empty && !Exists(e => e.Id == id))
            {
                var employees = new EmployeeList();
                employees.ReadList(new EmployeeIdFilter(id));
                AddRange(employees);
                Sort((a, b) => string.Compare(a.FullName, b.FullName, StringComparison.CurrentCultureIgnoreCase));
            }
        }

        private sealed class EmployeeIdFilter : Norlania.DataAccess.AbstractClasses.IDataFilter
        {
            private readonly Guid _id;

            public EmployeeIdFilter(Guid id)
            {
                _id = id;
            }

            public string GetWhereString() => "LawyersGUID:" + _id;

            public void Reset() { }

            public void SetWhereClauses(Norlania.DataAccess.DataCommands.IDbWhereClause command)
            {
                command.Where.AddWhere("LawyersGUID", _id);
            }
        }
    }
}
