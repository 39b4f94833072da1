/*
 * Mobile device stored in MobileDevices with soft delete. Its four properties map to prefixed
 * columns, with the state held as an integer. Validate adds one fatal message for each missing
 * model, OS or employee on top of the base checks.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A phone or tablet linked to an employee (LawyerId) for the mobile app.</summary>
    public class MobileDevice : BusinessObject
    {
        public MobileDevice() { }

        public MobileDevice(Guid id) : base(id) { }

        public string Model { get; set; } = string.Empty;
        public string OS { get; set; } = string.Empty;
        /// <summary>
        /// New devices start Linked; ReadFields overwrites this for a loaded row.
        /// </summary>
        public MobileDeviceState State { get; set; } = MobileDeviceState.Linked;
        public Guid LawyerId { get; set; }

        protected override string Table => "MobileDevices";
        protected override bool SoftDelete => true;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Model = cmd.GetString("MobileDevicesModel");
            OS = cmd.GetString("MobileDevicesOS");
            State = (MobileDeviceState)cmd.GetInteger("MobileDevicesState");
            LawyerId = cmd.GetGuid("MobileDevicesLawyerGUID");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("MobileDevicesModel", Model);
            cmd.AddValue("MobileDevicesOS", OS);
            cmd.AddValue("MobileDevicesState", (int)State);
            cmd.AddValue("MobileDevicesLawyerGUID", LawyerId);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            // Whitespace-only text counts as missing, like null or empty.
            if (string.IsNullOrWhiteSpace(Model))
                validation.AddMessage("U heeft geen apparaat ingegeven.", DataValidationEnumeration.FatalAll);
            if (string.IsNullOrWhiteSpace(OS))
                validation.AddMessage("U heeft geen besturingssysteem ingegeven.", DataValidationEnumeration.FatalAll);
            // Guid.Empty is the default of LawyerId, so a device that was never assigned an
            // employee fails here.
            if (LawyerId == Guid.Empty)
                validation.AddMessage("U heeft geen medewerker geselecteerd.", DataValidationEnumeration.FatalAll);
            return validation;
        }

        /// <summary>
        /// Example: model "Tab 8" and OS "OS 2" give "Tab 8 (OS 2)"; with both empty the result is
        /// " ()".
        /// </summary>
        public override string ToString() => Model + " (" + OS + ")";
    }
}
