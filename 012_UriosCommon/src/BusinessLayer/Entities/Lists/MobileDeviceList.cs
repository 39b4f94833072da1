using System;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Mobile devices (table MobileDevices), by model.</summary>
    public class MobileDeviceList : EntityList<MobileDevice>
    {
        public MobileDeviceList() : base("MobileDevices", true, "MobileDevicesModel") { }

        /// <summary>The devices linked to an employee.</summary>
        public void ReadForEmployee(Guid employeeId)
        {
            Read(null, false, cmd => cmd.Where.AddWhere("MobileDevicesLawyerGUID", employeeId));
        }
    }
}
