using System;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;

namespace UriosCommon.Tests
{
    [Collection("Database")]
    public class EmployeeTests
    {
        public EmployeeTests(DatabaseFixture db) { }

        private static Employee NewEmployee(string name, string code, bool active = true)
        {
            var employee = new Employee { FullName = name, ShortName = code, IsActive = active, UserRights = LawyerPermission.OnlyActivities };
            employee.Save();
            return employee;
        }

        [Fact]
        public void EmployeeIsSavedAndOpenedFromLawyers()
        {
            Employee saved = NewEmployee("mr. A. de Wit", "ADW");
            var opened = new Employee(saved.Id);
            Assert.Equal("mr. A. de Wit", opened.FullName);
            Assert.Equal("ADW", opened.ShortName);
            Assert.Equal(LawyerPermission.OnlyActivities, opened.UserRights);
            Assert.True(opened.IsActive);
            Assert.Equal("mr. A. de Wit", opened.ToString());
        }

        [Fact]
        public void ShortNameMustBeUniqueAmongEmployees()
        {
            NewEmployee("mr. B. Bos", "BB");
            Assert.Equal(Norlania.BusinessLogic.DataValidationEnumeration.Error, new Employee { FullName = "mr. B. Berg", ShortName = "BB" }.Validate().Validation);
            Assert.Equal(Norlania.BusinessLogic.DataValidationEnumeration.Valid, new Employee { FullName = "mr. B. Berg", ShortName = "BBE" }.Validate().Validation);
        }

        [Fact]
        public void PasswordIsCheckedBeforeItIsChanged()
        {
            Employee employee = NewEmployee("mr. C. Claes", "CC");
            Assert.True(employee.ValidatePassword(""));
            Assert.True(employee.SetNewPassword("", "geheim1"));
            employee.Save();

            var opened = new Employee(employee.Id);
            Assert.False(opened.ValidatePassword(""));
            Assert.False(opened.ValidatePassword("geheim2"));
            Assert.True(opened.ValidatePassword("geheim1"));
            Assert.False(opened.SetNewPassword("fout", "nieuw"));
            Assert.True(opened.SetNewPassword("geheim1", ""));
            Assert.True(opened.ValidatePassword(""));
        }

        [Fact]
        public void ActiveListLeavesOutInactiveAndDeletedUnlessAsked()
        {
            Employee active = NewEmployee("mr. D. Dam", "DD");
            Employee inactive = NewEmployee("mr. E. Eik", "EE", active: false);
            Employee deleted = NewEmployee("mr. F. Fok", "FF");
            deleted.Delete();

            var list = new EmployeeList();
            list.ReadActiveEmployees();
            Assert.Contains(list, e => e.Id == active.Id);
            Assert.DoesNotContain(list, e => e.Id == inactive.Id || e.Id == deleted.Id);

            list.ReadListContainingAtLeast(inactive.Id);
            Assert.Contains(list, e => e.Id == inactive.Id);

            list.ReadAllIncludingDeletedRecords();
            Assert.Contains(list, e => e.Id == deleted.Id);
        }

        [Fact]
        public void ExperienceFactorIsTheLatestStartedOnTheDate()
        {
            Employee employee = NewEmployee("mr. G. Goor", "GG");
            Assert.Equal(1m, employee.CalculateExperienceFactor(DateTime.Today));
            new RecofaFactor { EmployeeId = employee.Id, StartDate = new DateTime(2020, 1, 1), Factor = 1.1m }.Save();
            new RecofaFactor { EmployeeId = employee.Id, StartDate = new DateTime(2023, 1, 1), Factor = 1.3m }.Save();

            var opened = new Employee(employee.Id);
            Assert.Equal(1m, opened.CalculateExperienceFactor(new DateTime(2019, 6, 1)));
            Assert.Equal(1.1m, opened.CalculateExperienceFactor(new DateTime(2022, 12, 31)));
            Assert.Equal(1.3m, opened.CalculateExperienceFactor(DateTime.Today));
        }
    }
}
