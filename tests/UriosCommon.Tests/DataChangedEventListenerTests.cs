using System.Collections.Generic;
using Norlania.DataAccess.AbstractClasses;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using Xunit;

namespace UriosCommon.Tests
{
    [Collection("Database")]
    public class DataChangedEventListenerTests
    {
        public DataChangedEventListenerTests(DatabaseFixture db) { }

        [Fact]
        public void SavingAndDeletingAnEmployeeTellsTheListeners()
        {
            var seen = new List<DataChangedEventArgs.DataAction>();
            DataChangedEventHandler handler = (sender, e) => seen.Add(e.Action);
            DataChangedEventListener.Instance.EmployeeChanged += handler;
            try
            {
                var employee = new Employee { FullName = "mr. H. Hoek", ShortName = "HH" };
                employee.Save();
                employee.Save();
                employee.Delete();
            }
            finally
            {
                DataChangedEventListener.Instance.EmployeeChanged -= handler;
            }
            Assert.Equal(new[] { DataChangedEventArgs.DataAction.New, DataChangedEventArgs.DataAction.Edit, DataChangedEventArgs.DataAction.Delete }, seen.ToArray());
        }
    }
}
