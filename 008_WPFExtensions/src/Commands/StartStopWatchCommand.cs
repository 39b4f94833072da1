/*
 * Command that takes a case record as its parameter, starts the stopwatch for that case in large
 * size mode, and then ends the whole process.
 */
using System;
using System.Windows.Input;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.CommandLineArguments;
using WPFExtensions.Infrastructure;

// ReSharper disable once CheckNamespace
namespace WPFExtensions.Commands;

public class StartStopWatchCommand : ICommand
{
    public bool CanExecute(object parameter)
    {
        return true;
    }

    public void Execute(object parameter)
    {
        // Any other parameter type, including null, does nothing, even though CanExecute always
        // reports true.
        if (parameter is CaseDto caseDto)
        {
            var curCase = new Case(caseDto.CaseId);
            GlobalMethods.StartStopwatch(null, curCase, "telefoon", StopwatchFormSizeMode.Large);
            // Exit code 0 ends the application as soon as the stopwatch call returns, not just the
            // current window.
            Environment.Exit(0);
        }
    }

    public event EventHandler CanExecuteChanged;
}
