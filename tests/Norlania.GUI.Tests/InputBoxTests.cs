/*
 * Drives the modal InputBox from its own Shown event: the handler fills the text box, starts a
 * polling timer and clicks OK, and the test then checks the dialog result and the value returned
 * for each value type. The timer closes every other open form, such as a validation message. Once
 * it has closed one while the box is still open, it clicks Cancel so that ShowDialog returns
 * instead of waiting forever.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Norlania.GUI.Tests
{
  public class InputBoxTests
  {
    /// <summary>Shows the box, types text and clicks OK; other windows that open (a message) are closed.</summary>
    private static (DialogResult result, object value, bool messageShown) Answer(FlatTextBoxType type, string text, object preset = null)
    {
      // The preset goes into Value before the box is shown, so a test can check that OK on
      // untouched text returns it unchanged.
      using (var box = new InputBox { ValueType = type, Question = "Vraag", Value = preset })
      {
        bool messageShown = false;
        // A Windows Forms timer ticks through the message loop, so it keeps running inside
        // ShowDialog and inside any modal message that OK opens.
        var timer = new Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
          // ToList takes a copy first, because closing a form changes Application.OpenForms while
          // it is being enumerated.
          foreach (Form other in Application.OpenForms.Cast<Form>().Where(f => f != box).ToList())
          {
            messageShown = true;
            other.Close();
          }
          // DialogResult still None means OK did not close the box. The timer stops before Cancel
          // is clicked so the click happens only once.
          if (messageShown && box.DialogResult == DialogResult.None)
          {
            timer.Stop();
            box.Controls.OfType<CancelButton>().Single().PerformClick();
          }
        };
        box.Shown += (sender, e) =>
        {
          FlatTextBox textBox = box.Controls.OfType<FlatTextBox>().Single();
          if (text != null) textBox.Text = text;
          timer.Start();
          // The timer starts before the click: if OK opens a modal message, PerformClick does not
          // return until the timer closes that message.
          box.Controls.OfType<OkButton>().Single().PerformClick();
        };
        DialogResult result = box.ShowDialog();
        timer.Dispose();
        return (result, box.Value, messageShown);
      }
    }

    [Fact]
    public void OkReturnsTheValueOfTheAskedType()
    {
      Assert.Equal("Jansen", Answer(FlatTextBoxType.String, "Jansen").value);
      // The dot is the Dutch thousands separator, so "1.250" is expected as the integer 1250.
      Assert.Equal(1250, Answer(FlatTextBoxType.Integer, "1.250").value);
      Assert.Equal(12.5m, Answer(FlatTextBoxType.Money, "12,50").value);
      Assert.Equal(1.5m, Answer(FlatTextBoxType.OneDecimal, "1,5").value);
      Assert.Equal(1.25m, Answer(FlatTextBoxType.Factor, "1,25").value);
      Assert.Equal(21m, Answer(FlatTextBoxType.Decimal, "21").value);
      Assert.Equal(new DateTime(2024, 3, 5), Answer(FlatTextBoxType.Date, "5-3-2024").value);
      // The Time type returns a DateTime, so only its TimeOfDay is compared.
      Assert.Equal(new TimeSpan(17, 45, 0), ((DateTime)Answer(FlatTextBoxType.Time, "17:45").value).TimeOfDay);
    }

    [Fact]
    public void PresetValueIsShownAndReturnedUnchanged()
    {
      var answer = Answer(FlatTextBoxType.Percentage, null, 21m);
      Assert.Equal(DialogResult.OK, answer.result);
      Assert.Equal(21m, answer.value);
    }

    [Fact]
    public void InvalidDateKeepsTheBoxOpenUntilCancel()
    {
      // A day that does not exist must bring up a message and keep the box open; the timer's
      // Cancel then leaves Value null.
      var answer = Answer(FlatTextBoxType.Date, "31-02-2024");
      Assert.True(answer.messageShown);
      Assert.Equal(DialogResult.Cancel, answer.result);
      Assert.Null(answer.value);
    }
  }
}
