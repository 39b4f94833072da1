/*
 * Tab pages are held in _items and their buttons in _buttons at the same index, so a button's
 * position in _buttons is the tab it selects. AddTab places each button at index times TabWidth,
 * puts the page's panel hidden into the page area, and selects the first tab added. SelectTab
 * changes the index, lets SetPanel show the right panel and restyle the buttons, and raises
 * TabChangedEvent only when the index really changes. Clear disposes the buttons, empties both
 * lists and the page area, and returns to no selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Norlania.GUI
{
  /// <summary>One page of a NorlaniaTab: the caption on its tab and the control shown under it.</summary>
  public class TabItem
  {
    public TabItem()
    {
    }

    public TabItem(string text, Control panel)
    {
      Text = text;
      Panel = panel;
    }

    public string Text { get; set; }

    public Control Panel { get; set; }
  }

  public delegate void TabChangedEventHandler(object sender, TabChangedEventArgs e);

  public class TabChangedEventArgs : EventArgs
  {
    public TabChangedEventArgs(int previousTab, int selectedTab)
    {
      PreviousTab = previousTab;
      SelectedTab = selectedTab;
    }

    public int PreviousTab { get; }

    public int SelectedTab { get; }
  }

  /// <summary>
  /// Row of flat tab buttons over a page area that shows the panel of the selected tab. The first
  /// tab added is selected.
  /// </summary>
  public class NorlaniaTab : UriosControl, IEnumerable<TabItem>
  {
    private readonly List<TabItem> _items = new List<TabItem>();
    private readonly List<Button> _buttons = new List<Button>();
    private readonly Panel _pageArea;
    /// <summary>
    /// -1 means no selection. AddTab uses it to select the first tab it adds, also after Clear.
    /// </summary>
    private int _selectedTab = -1;
    private int _tabWidth;

    public event TabChangedEventHandler TabChangedEvent;

    public NorlaniaTab()
    {
      _tabWidth = _x100;
      // The page area sits just below the button row and is anchored on all sides, so it follows
      // the control's size.
      _pageArea = new Panel { Top = TabHeight, Width = ClientSize.Width, Height = ClientSize.Height - TabHeight, Anchor = AllAnchorStyles() };
      Controls.Add(_pageArea);
    }

    public int TabCount => _items.Count;

    /// <summary>Index of the selected tab, -1 while there are none.</summary>
    public int SelectedTab => _selectedTab;

    public List<Control> Panels => _items.Select(item => item.Panel).ToList();

    public int TabWidth
    {
      get => _tabWidth;
      set
      {
        _tabWidth = value;
        // Moves the existing buttons too: with a width of 120, the third button (index 2) gets
        // Left 240.
        for (int i = 0; i < _buttons.Count; i++)
        {
          _buttons[i].Left = i * value;
          _buttons[i].Width = value;
        }
      }
    }

    private int TabHeight => _y25;

    public void AddTab(TabItem item)
    {
      // The index is the count before adding, which keeps _items and _buttons aligned.
      int index = _items.Count;
      _items.Add(item);
      var button = new Button
      {
        Text = item.Text,
        Left = index * _tabWidth,
        Top = 0,
        Width = _tabWidth,
        Height = TabHeight,
        FlatStyle = FlatStyle.Flat,
        TabStop = false,
        AutoEllipsis = true,
      };
      // The handler finds the tab index from the clicked button's place in _buttons.
      button.Click += (sender, e) => SelectTab(_buttons.IndexOf((Button)sender));
      _buttons.Add(button);
      Controls.Add(button);
      if (item.Panel != null)
      {
        // Hidden until SetPanel shows it; a tab without a panel still gets a button.
        item.Panel.Visible = false;
        _pageArea.Controls.Add(item.Panel);
      }
      if (_selectedTab < 0)
      {
        SelectTab(0);
      }
    }

    public void Clear()
    {
      foreach (Button button in _buttons)
      {
        Controls.Remove(button);
        button.Dispose();
      }
      _buttons.Clear();
      // Removes the panels from the page area without disposing them; no TabChangedEvent is raised
      // here.
      _pageArea.Controls.Clear();
      _items.Clear();
      _selectedTab = -1;
    }

    public Control GetPanel(int index)
    {
      // Null for an index out of range and for a tab that has no panel.
      return index >= 0 && index < _items.Count ? _items[index].Panel : null;
    }

    public void SelectTab(Control panel)
    {
      // Panels are matched by reference; a panel that belongs to no tab leaves the selection as it
      // is.
      int index = _items.FindIndex(item => item.Panel == panel);
      if (index >= 0)
      {
        SelectTab(index);
      }
    }

    public void SelectTab(int index)
    {
      // Out-of-range indexes are ignored, so selecting on an empty control does nothing.
      if (index < 0 || index >= _items.Count)
      {
        return;
      }
      int previous = _selectedTab;
      _selectedTab = index;
      // SetPanel runs even when the index is unchanged, fitting the panel to the page area again;
      // the first selection reports -1 as the previous tab.
      SetPanel();
      if (previous != index)
      {
        TabChangedEvent?.Invoke(this, new TabChangedEventArgs(previous, index));
      }
    }

    /// <summary>Shows the selected tab's panel over the whole page area and hides the others.</summary>
    public void SetPanel()
    {
      for (int i = 0; i < _items.Count; i++)
      {
        bool selected = i == _selectedTab;
        _buttons[i].BackColor = selected ? SystemColors.Window : SystemColors.Control;
        _buttons[i].Font = selected ? _boldFont : _defaultFont;
        Control panel = _items[i].Panel;
        if (panel == null)
        {
          continue;
        }
        if (selected)
        {
          // The selected panel gets the page area's current client size and all anchors, so it
          // keeps filling the area when the control resizes.
          panel.Bounds = new Rectangle(Point.Empty, _pageArea.ClientSize);
          panel.Anchor = AllAnchorStyles();
          panel.Visible = true;
          panel.BringToFront();
        }
        else
        {
          panel.Visible = false;
        }
      }
    }

    public IEnumerator<TabItem> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
