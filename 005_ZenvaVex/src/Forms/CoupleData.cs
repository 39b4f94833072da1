/*
 * Shows a searchable pick list of id-to-text pairs in a helper form attached to an input box, and
 * maps the chosen text back to its Guid. The dictionary comes from an ICoupleDataList, and equal
 * texts get a short id suffix so each text leads back to one key. Typing in the input box filters
 * the list, selects the first match and shows the form. Leaving the box, Enter or a double click
 * copies the selection into the box, stores its id in the box's Tag and raises SelectionChanged.
 * _lastRefresh records which filter the list currently shows, so a filter that has already been
 * applied is not applied again.
 */
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace ZenvaVex.Forms
{
    public class CoupleData : HelperForm
    {
        /// <summary>
        /// Filter substring the list currently shows; String.Empty means the whole dictionary is
        /// listed.
        /// </summary>
        private string _lastRefresh = String.Empty;

        /// <summary>
        /// Id to display text, read once in the constructor and made distinct there, so text-to-id
        /// lookups find a single key.
        /// </summary>
        private Dictionary<Guid, string> _dictionary;

        private ListBox _list;

        /// <summary>
        /// Handlers are kept in fields so the same delegates can be detached when InputBox changes
        /// and in Dispose.
        /// </summary>
        protected EventHandler _textBoxChangedHandler;

        protected KeyEventHandler _textBoxKeyDownHandler;

        public event EventHandler SelectionChanged;

        public CoupleData()
        {
            SuspendLayout();
            _list = new ListBox
            {
                Dock = DockStyle.Fill,
                FormattingEnabled = true,
                Sorted = false
            };
            _list.DoubleClick += OnListDoubleClick;
            _list.KeyDown += OnListKeyDown;
            Controls.Add(_list);
            Text = "Zoeken";
            ResumeLayout();
        }

        /// <summary>
        /// Texts shared by several ids get " {" + ShortId + "}" appended to each copy, e.g. two ids
        /// both mapped to "X" become "X {…}" with their own short ids, which lets GetId and
        /// OnInputBoxLeave tell them apart by text.
        /// </summary>
        public CoupleData(ICoupleDataList dataList)
            : this()
        {
            _dictionary = dataList.GetCoupleDataDictionary();
            var duplicateValues = _dictionary.GroupBy(pair => pair.Value).Where(group => group.Count() > 1).Select(group => group.Key);
            foreach (string duplicateValue in duplicateValues)
            {
                // ToList collects the keys before the loop writes to the dictionary, because
                // changing a Dictionary while enumerating it throws.
                var duplicates = _dictionary.Where(pair => pair.Value == duplicateValue).Select(pair => pair.Key).ToList();
                foreach (Guid duplicateId in duplicates)
                {
                    _dictionary[duplicateId] = _dictionary[duplicateId] + " {" + StringTools.ShortId(duplicateId) + "}";
                }
            }
        }

        private void RefreshList()
        {
            _lastRefresh = RefreshListBox(_list, _dictionary);    
        }

        /// <summary>
        /// Lists every value in ordinal-culture sort order and returns String.Empty, which the
        /// caller stores as the last filter so a later empty filter is skipped.
        /// </summary>
        public static String RefreshListBox(ListBox listBox, Dictionary<Guid, string> dictionary)
        {
            listBox.BeginUpdate();
            listBox.Items.Clear();
            foreach (string value in dictionary.Values.OrderBy(value => value))
            {
                listBox.Items.Add(value);
            }
            listBox.EndUpdate();
            // Aborting the process when the substring is empty avoids 
            // performing an unnecessary refresh later on.
            return String.Empty;
        }

        private void RefreshList(string substring)
        {
            _lastRefresh = RefreshListBox(_list, _dictionary, _lastRefresh, substring);
        }

        /// <summary>
        /// Returns the filter that is now shown, to be passed back as lastRefresh on the next call.
        /// Example: after "am" is shown, a second "am" returns at once; "" lists everything and
        /// returns ""; "ams" keeps only values containing it, ignoring case and diacritics, ordered
        /// by StartStringComparer.
        /// </summary>
        public static String RefreshListBox(ListBox listBox, Dictionary<Guid, string> dictionary, String lastRefresh, String substring)
        {

            // Aborting the process when the substring is unchanged since the last refresh
            // avoids performing an unnecessary refresh.
            if (substring.Equals(lastRefresh)) { return lastRefresh; }

            // If the substring is empty simply refresh the whole list
            if (String.IsNullOrEmpty(substring))
            {
                return RefreshListBox(listBox, dictionary);
            }
            else
            {
                listBox.BeginUpdate();

                List<String> subList = dictionary.Values.Where((value) => {
                    return value.ContainsIgnoreCaseAndDiacritics(substring);
                }).OrderBy((value) => value, new StartStringComparer(substring)).ToList();

                listBox.Items.Clear();
                listBox.Items.AddRange(subList.ToArray());
   
                listBox.EndUpdate();
                return substring;
            }
        }

        /// <summary>
        /// Returns the first listed item, whether or not it is selected.
        /// </summary>
        public string GetText()
        {
            if (_list.Items.Count > 0)
            {
                return _list.Items[0].ToString();
            }
            return String.Empty;
        }

        /// <summary>
        /// Looks the selected text up among the dictionary values; with no selection, or text not
        /// found, the result is Guid.Empty.
        /// </summary>
        public Guid GetId()
        {
            if (_list.SelectedItems.Count > 0)
            {
                return _dictionary.FirstOrDefault(pair => pair.Value.Equals(_list.SelectedItems[0].ToString())).Key;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Shows only the given id's text; an unknown id leaves the list empty and the input box
        /// untouched.
        /// </summary>
        public void SetId(Guid id)
        {
            _list.BeginUpdate();
            _list.Items.Clear();
            if(_dictionary.ContainsKey(id))
            {
                string text = _dictionary[id];
                _list.Items.Add(text);
                // Set before the input box text, so a resulting OnInputBoxTextChanged sees this
                // text as already filtered and keeps the one-item list.
                _lastRefresh = text;
                _inputBox.Text = text;
                _inputBox.Tag = id;
                _list.SelectedItem = text;
            }        
            _list.EndUpdate();
        }

        public override FlatTextBox InputBox
        {
            get => base.InputBox;
            // Handlers come off the old box before the base setter replaces _inputBox, and go on
            // the new one afterwards, so an old box no longer drives this list.
            set
            {
                if (_inputBox != null)
                {
                    _inputBox.TextBox.TextChanged -= _textBoxChangedHandler;
                    _inputBox.TextBox.KeyDown -= _textBoxKeyDownHandler;
                }
                base.InputBox = value;
                if (_inputBox != null)
                {
                    if (_textBoxChangedHandler == null)
                    {
                        _textBoxChangedHandler = new EventHandler(OnInputBoxTextChanged);
                    }
                    if (_textBoxKeyDownHandler == null)
                    {
                        _textBoxKeyDownHandler = new KeyEventHandler(OnInputBoxKeyDown);
                    }
                    _inputBox.TextBox.TextChanged += _textBoxChangedHandler;
                    _inputBox.TextBox.KeyDown += _textBoxKeyDownHandler;
                }
            }
        }

        /// <summary>
        /// Up and Down move the list selection while focus stays in the input box, and stop at the
        /// ends. With nothing selected (index -1), Down selects item 0.
        /// </summary>
        private void OnInputBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down && _list.SelectedIndex < _list.Items.Count - 1)
            {
                _list.SelectedIndex++;
                return;
            }
            if (e.KeyCode == Keys.Up && _list.SelectedIndex > 0)
            {
                _list.SelectedIndex--;
            }
        }

        /// <summary>
        /// Commits the choice. An empty box clears the Tag to Guid.Empty. Otherwise the box takes
        /// the list's current text and the Tag gets the matching key, or Guid.Empty if none
        /// matches. SelectionChanged fires before the base handler runs.
        /// </summary>
        protected override void OnInputBoxLeave(object sender, EventArgs e)
        {
            if (_inputBox.TextLength == 0)
            {
                _inputBox.Tag = Guid.Empty;
            }
            else
            {
                _inputBox.Text = _list.Text;
                var tag = _dictionary.FirstOrDefault(pair => pair.Value.Equals(_inputBox.Text)).Key;
                _inputBox.Tag = tag;
            }
            RaiseSelectionChangedEvent();
            base.OnInputBoxLeave(sender, e);
        }

        /// <summary>
        /// Entering the box shows the full list again and selects the item that equals the box's
        /// current text, if any.
        /// </summary>
        protected override void OnInputBoxEnter(object sender, EventArgs e)
        {
            base.OnInputBoxEnter(sender, e);
            RefreshList();
            _list.SelectedItem = _inputBox.Text;
        }

        /// <summary>
        /// Runs on every keystroke: refilters, preselects the first match so Enter or leaving takes
        /// it, and opens the form on first typing.
        /// </summary>
        protected void OnInputBoxTextChanged(object sender, EventArgs e)
        {
            if (_inputBox == null || _list == null) { return; }
            RefreshList(_inputBox.Text);
            if (_list.Items.Count > 0)
            {
                _list.SelectedIndex = 0;
            }
            if(!Visible && _inputBox.Focused && !_inputBox.ReadOnly)
            {
                // Showing the form can activate it, so focus is put back in the input box and
                // typing continues there.
                GuiMethods.ShowForm(this);
                _inputBox.Focus();
            }     
        }

        /// <summary>
        /// Detaches every handler this form attached to the input box before the base dispose.
        /// </summary>
        public void Dispose()
        {
            if (_inputBox != null)
            {
                if (_textBoxEnterHandler != null)
                {
                    _inputBox.TextBox.Enter -= _textBoxEnterHandler;
                }
                if (_textBoxChangedHandler != null)
                {
                    _inputBox.TextBox.TextChanged -= _textBoxChangedHandler;
                }
                if (_textBoxLeaveHandler != null)
                {
                    _inputBox.TextBox.Leave -= _textBoxLeaveHandler;
                }
                if (_textBoxKeyDownHandler != null)
                {
                    _inputBox.TextBox.KeyDown -= _textBoxKeyDownHandler;
                }
                _inputBox = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// A double click on an item acts as choosing it: copy its text, then run the leave logic.
        /// </summary>
        private void OnListDoubleClick(object sender, EventArgs e)
        {
            if (_list.SelectedIndex < 0)
            {
                return;
            }
            _inputBox.Text = _list.SelectedItem.ToString();
            OnInputBoxLeave(sender, e);
        }

        /// <summary>
        /// Enter commits the selected item like a double click; Escape clicks the input form's
        /// cancel button if there is an input form.
        /// </summary>
        void OnListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (_list == null || _list.SelectedItem == null) { return; }
                _inputBox.Text = _list.SelectedItem.ToString();
                OnInputBoxLeave(sender, e);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                if (_inputForm == null) { return; }
                _inputForm.CancelButton.PerformClick();
            }
        }

        private void RaiseSelectionChangedEvent()
        {
            SelectionChanged?.Invoke(this, new EventArgs());
        }
    }
}
