using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;

namespace ZenvaVex.Forms
{
    /// <summary>Choosing in the abbreviation list: a double click (or Enter) applies the row, Escape goes back to the input box.</summary>
    public partial class AbbreviationForm<T, E>
    {
        private void GridRowDoubleClicked(object sender, GridClickedEventArgs e)
        {
            if (_inputBox == null || e.DataId == Guid.Empty || !(_abbreviation is IBusinessObject abbreviation)) return;

            // The chosen code goes into the box and is expanded as if the user had typed it.
            abbreviation.Open(e.DataId);
            _inputBox.Text = _abbreviation.Code;
            OnInputBoxLeave(_grid, EventArgs.Empty);
        }

        private void OnGridKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape) return;
            e.Handled = true;
            Hide();
            _inputBox?.Focus();
        }
    }
}
