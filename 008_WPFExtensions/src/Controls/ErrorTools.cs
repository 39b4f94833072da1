/*
 * Marks WPF controls as invalid and clears that mark again. SetError recolours the control and
 * attaches an open tool tip with a header and the message; ClearError undoes both. HasError only
 * checks for a tool tip, so these helpers assume the control carries no other tool tip. The
 * editable employee combo box below calls the helpers whenever its selection changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace WPFExtensions.Controls;

public static class ErrorTools
{
    private static readonly Brush ErrorBorderBrush = Brushes.Red;
    private static readonly Brush ErrorBackgroundBrush = Brushes.LightPink;

    /// <summary>
    /// The tool tip opens at once to the right of the control, so the message shows without the
    /// user hovering over it.
    /// </summary>
    public static void SetError(this Control control, string error)
    {
        control.BorderBrush = ErrorBorderBrush;
        control.Background = ErrorBackgroundBrush;
        var toolTip = new ToolTip();
        var panel = new StackPanel();
        panel.Children.Add(new Label { Content = "Ongeldig", FontWeight = FontWeights.Bold });
        panel.Children.Add(new Label { Content = error });
        toolTip.Content = panel;
        control.ToolTip = toolTip;
        toolTip.Placement = PlacementMode.Right;
        toolTip.PlacementTarget = control;
        toolTip.IsOpen = true;
    }

    public static void ClearError(this Control control)
    {
        // ClearValue drops the local values, so style or default colours apply again instead of
        // fixed replacement brushes.
        control.ClearValue(Control.BorderBrushProperty);
        control.ClearValue(Control.BackgroundProperty);
        // Only a ToolTip object is closed and removed; a tool tip set as plain content is left in
        // place.
        if (control.ToolTip is ToolTip tip)
        {
            tip.IsOpen = false;
            control.ToolTip = null;
        }
    }

    public static bool HasError(this Control control)
    {
        // Any tool tip counts as an error here, including one that SetError did not create.
        return control.ToolTip != null;
    }

}

/// <summary>
/// An editable combo box filled with employees that flags itself as invalid unless an employee item
/// is selected.
/// </summary>
public class SelectEmployeeComboBox : ComboBox
{
    public SelectEmployeeComboBox()
    {
        IsEditable = true;

        // Each instance loads the active employees through ReadActiveEmployees when it is
        // constructed.
        var employeeList = new EmployeeList();
        employeeList.ReadActiveEmployees();
        var employeeOldList = new List<Employee>();

        if (employeeList.Count > 0 && employeeOldList.Count > 0)
            AddChild(new Label { Content = "Huidige medewerkers", FontWeight = FontWeights.Bold });
        foreach (var employee in employeeList)
        {
            // The items hold only the employee's ToString text, so SelectedItem is a ComboBoxItem
            // and not an Employee.
            AddChild(new ComboBoxItem { Content = employee.ToString() });
        }

        if (employeeOldList.Count > 0)
        {
            AddChild(new Label { Content = "Oud medewerkers", FontWeight = FontWeights.Bold });
            foreach (var employee in employeeOldList)
            {
                AddChild(new ComboBoxItem { Content = employee.ToString() });
            }
        }
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        Validate();
    }


    public void Validate()
    {
        // Free text that matches no item, or a selected header Label, is not a ComboBoxItem and
        // fails validation.
        if (SelectedItem is ComboBoxItem)
        {
            this.ClearError();
        }
        else
        {
            this.SetError("Selecteer een advocaat");
        }
    }
}
