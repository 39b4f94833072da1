/*
 * Settings page that adds its checks to a shared DataValidation, saves, and exposes its control.
 */
namespace ZenvaVex.Forms.SettingsGui
{
    using Norlania.BusinessLogic;
    using Norlania.GUI;

    internal interface ISettingPanel
    {
        void Validate(DataValidation validation);
        void Save();
        UriosControl Panel { get; }
    }
}
