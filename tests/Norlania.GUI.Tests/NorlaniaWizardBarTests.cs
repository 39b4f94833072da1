/*
 * Tests NorlaniaWizardBar inside a form that moves between three panels. The bar raises Next,
 * Previous and Save events, and the form's handlers change the page and the bar's Enabled flags.
 * The tests check how the bar turns those flags into button visibility, and that its cancel button
 * closes the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Norlania.GUI.Tests
{
  public class NorlaniaWizardBarTests
  {
    /// <summary>A three-page wizard driven by the bar, as the wizard forms use it.</summary>
    private class Wizard : Form
    {
      public readonly NorlaniaWizardBar Bar = new NorlaniaWizardBar { Dock = DockStyle.Bottom };
      public readonly List<WizardPanel> Pages = new List<WizardPanel> { new WizardPanel(), new WizardPanel(), new WizardPanel() };
      public int Page;
      public bool Saved;

      public Wizard()
      {
        Controls.Add(Bar);
        Pages.ForEach(page => Controls.Add(page));
        // The bar only raises events; the page change and the new button states come from these
        // handlers.
        Bar.NextClickedEvent += (sender, e) => Show(Page + 1);
        Bar.PreviousClickedEvent += (sender, e) => Show(Page - 1);
        Bar.SaveClickedEvent += (sender, e) => Saved = true;
        // Page 0 sets the starting flags: Previous off, Next on, Save off.
        Show(0);
      }

      /// <summary>
      /// This overload takes a page number, so wizard.Show() in the tests still calls Form.Show.
      /// </summary>
      private void Show(int page)
      {
        Page = page;
        // Only the current panel stays visible.
        for (int i = 0; i < Pages.Count; i++) Pages[i].Visible = i == page;
        Bar.PreviousButtonEnabled = page > 0;
        Bar.NextButtonEnabled = page < Pages.Count - 1;
        Bar.SaveButtonEnabled = page == Pages.Count - 1;
      }

      /// <summary>
      /// Finds a bar button by its Name; Single throws when none or more than one matches.
      /// </summary>
      public Button Button(string name) => Bar.Controls.OfType<Button>().Single(b => b.Name == name);
    }

    [Fact]
    public void NextAndPreviousStepThroughThePages()
    {
      using (var wizard = new Wizard())
      {
        wizard.Show();
        // A disabled Previous is expected to be hidden, not greyed out.
        Assert.False(wizard.Button("buttonPrevious").Visible);
        wizard.Button("buttonNext").PerformClick();
        wizard.Button("buttonNext").PerformClick();
        Assert.Equal(2, wizard.Page);
        Assert.False(wizard.Bar.NextButtonEnabled);
        // On the last page Next is disabled and so hidden as well.
        Assert.False(wizard.Button("buttonNext").Visible);
        Assert.True(wizard.Bar.SaveButtonEnabled);
        wizard.Button("buttonSave").PerformClick();
        Assert.True(wizard.Saved);
        wizard.Button("buttonPrevious").PerformClick();
        Assert.Equal(1, wizard.Page);
        Assert.False(wizard.Bar.SaveButtonEnabled);
        // Save is disabled again after going back, yet it stays visible, unlike Previous and Next.
        Assert.True(wizard.Button("buttonSave").Visible);
      }
    }

    [Fact]
    public void CancelClosesTheFormAndIsItsCancelButton()
    {
      using (var wizard = new Wizard())
      {
        bool closed = false;
        wizard.FormClosed += (sender, e) => closed = true;
        wizard.Show();
        // The bar registers its cancel button as the form's CancelButton, so Escape also triggers
        // it.
        Assert.Same(wizard.Button("buttonCancel"), wizard.CancelButton);
        wizard.Button("buttonCancel").PerformClick();
        Assert.True(closed);
      }
    }
  }
}
