/*
 * Provides a reusable code-and-name panel and two thin hosts for it: EnterItems shows it in a
 * repeated-entry form and EditItem in a single-tab edit form. The panel copies the two texts to
 * and from any object of type T and hands off to ReadExtra and WriteExtra for subclass fields.
 * After the constructor, _top lies one line below the name row, where subclasses continue their
 * layout. Save fills a fresh T on each call rather than an object being edited.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms
{
	/// <summary>
	/// Code and name of a short list item (a category, an input abbreviation), for entering and
	/// editing; subclasses add their own fields below.
	/// </summary>
	internal class CodeNamePanel<T> : WizardPanel, IRepetitiveInputPanel where T : BusinessObject, IAbbreviation, new()
	{
		private readonly FlatTextBox _textCode;
		private readonly FlatTextBox _textName;
		protected int _top;

		public CodeNamePanel(string codeCaption, string nameCaption)
		{
			Label labelCode = GuiMethods.CreateLabel(codeCaption, 0, _top);
			_textCode = GuiMethods.CreateTextBox(_x100 + _x20, _top, _x100);
			_top += _lineHeight;
			Label labelName = GuiMethods.CreateLabel(nameCaption, 0, _top);
			_textName = GuiMethods.CreateTextBox(_x100 + _x20, _top, _x300);
			_top += _lineHeight;
			Controls.AddRange(new Control[] { labelCode, _textCode, labelName, _textName });
			_enterKeyList.Add(_textCode);
			_enterKeyList.Add(_textName);
		}

		public override void ReadProperties(IBusinessObject obj)
		{
			// Objects of any other type are ignored, and the boxes keep their current text.
			if (!(obj is T item)) return;
			_textCode.Text = item.Code;
			_textName.Text = item.Name;
			ReadExtra(item);
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			if (!(obj is T item)) return;
			item.Code = _textCode.Text.Trim();
			item.Name = _textName.Text.Trim();
			WriteExtra(item);
		}

		protected virtual void ReadExtra(T item) { }

		protected virtual void WriteExtra(T item) { }

		public virtual void Clean()
		{
			_textCode.Text = string.Empty;
			_textName.Text = string.Empty;
		}

		public bool Save()
		{
			var item = new T();
			WriteProperties(item);
			// When ShowMessages returns false, nothing is saved and the caller gets false.
			if (!item.Validate().ShowMessages()) return false;
			item.Save();
			return true;
		}
	}

	/// <summary>Repeated entry of new items with one reused panel.</summary>
	internal class EnterItems
	{
		private readonly RepetitiveInputForm _inputForm = new RepetitiveInputForm();

		protected EnterItems(string caption, WizardPanel panel)
		{
			_inputForm.Panel = panel;
			_inputForm.Caption = caption;
			_inputForm.CaptionColor = Global.NeutralColor;
		}

		public void Show()
		{
			// Clean runs right after ShowForm and empties the boxes; the cast requires the panel
			// to implement IRepetitiveInputPanel, otherwise it throws InvalidCastException.
			GuiMethods.ShowForm(_inputForm);
			((IRepetitiveInputPanel)_inputForm.Panel).Clean();
		}
	}

	/// <summary>Edit form of one item with a single tab.</summary>
	internal class EditItem
	{
		private readonly EditForm _editForm = new EditForm();

		protected EditItem(string caption, string deleteCaption, string tabCaption, IBusinessObject item, WizardPanel panel)
		{
			_editForm.Caption = caption;
			_editForm.CaptionColor = Global.NeutralColor;
			_editForm.CaptionDeleteButton = deleteCaption;
			_editForm.BusinessObject = item;
			_editForm.AddTab(tabCaption, panel);
		}

		public void Show()
		{
			GuiMethods.ShowForm(_editForm);
		}
	}
}
