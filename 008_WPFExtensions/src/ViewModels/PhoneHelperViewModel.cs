/*
 * View model bound as the phone helper window's DataContext, carrying the caller's joined client
 * names, the phone number and a stopwatch command.
 */
namespace WPFExtensions.ViewModels
{
    using System;
    using System.Windows.Input;
    using WPFExtensions.Commands;

    public class PhoneHelperViewModel
    {
        public String ClientPhoneNumber { get; set; }
        public String ClientName { get; set; }
        public ICommand StartStopWatchCommand { get; set; }

        public PhoneHelperViewModel()
        {
            this.StartStopWatchCommand = new StartStopWatchCommand();
        }
    }
}
