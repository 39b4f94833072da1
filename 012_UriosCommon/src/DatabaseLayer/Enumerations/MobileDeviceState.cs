/*
 * Device state with a single named value, 1 for linked; no other value has a name here.
 */
namespace UriosCommon.DatabaseLayer.Enumerations
{
    public enum MobileDeviceState
    {
        Linked = 1,
    }
}
