/*
 * Wizard page that builds one table row per extra field: a name label, an editor (free text or a
 * choice list), and a label showing the type and default. These rows are followed by a spacer row
 * and, when tags exist, a tag checkbox list. ShowExtraFieldsBasedOnCategory hides the rows of
 * fields not linked to a category by collapsing their height to zero. ReadProperties finds editors
 * by the names "textValue"/"textChoice" plus the field id, so those names must match the
 * constructor. WriteProperties saves each row's trimmed text and the tag choices inside one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using Newtonsoft.Json;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace ZenvaVex.Forms
{
	internal class ExtraFieldsAndLabels : WizardPanel
	{
		private TableLayoutPanel _scrollablePanel;
		/// <summary>
		/// Per row: the name label (its Tag holds the field Id and its Name is "labelName" plus the
		/// Id), the editor, the type label, and the row index into RowStyles.
		/// </summary>
		private readonly List<Tuple<Label, IFlatTextBox, Label, int>> _listControls = new List<Tuple<Label, IFlatTextBox, Label, int>>();
		private CheckBoxList _checkBoxListTags;

		private ICollection<ExtraField> _extraFields;
		private TagList _tags;

		public ExtraFieldsAndLabels(ICollection<ExtraField> extraFields, TagList tags)
		{
			_extraFields = extraFields;
			_tags = tags;

			_scrollablePanel = new TableLayoutPanel
			                   {
			                   	Top = 0,
			                   	Width = ClientSize.Width,
			                   	Dock = DockStyle.Fill,
			                   };
			_scrollablePanel.Padding = new Padding(0, 0, SystemInformation.VerticalScrollBarWidth, 0);
			_scrollablePanel.AutoScroll = true;
			_scrollablePanel.ColumnCount = 3;
			// One row per field, plus the spacer row and the optional tags row.
			_scrollablePanel.RowCount = _extraFields.Count + 2; // 2 for white space + checkbox row if necessary

			var curRow = 0;
			// The editor column is 400 wide if any field is a memo, otherwise 200; _x20 is added
			// to it when it is set below.
			int textboxColumnWidth = _extraFields.Any(ef => ef.Type == ExtraFieldType.Memo) ? _x400 : _x200;


			foreach (var field in _extraFields)
			{
				var label = GuiMethods.CreateLabel(field.Name.CapitalizeFirstLetter(), 0, 0);
				label.AutoSize = false;
				label.Tag = field.Id;
				label.Name = "labelName" + field.Id;
				label.TextAlign = ContentAlignment.MiddleLeft;
				label.Width = _x150;


				IFlatTextBox fieldValueTextBox; 
				if (string.IsNullOrEmpty(field.Options)) // Free text field
				{
					var tb = GuiMethods.CreateTextBox(0, 0, _x200);
					// Converts the field type to the text box type by its numeric value.
					tb.Type = (FlatTextBoxType)((byte)field.Type);
					tb.Name = "textValue" + field.Id;

					if (tb.Type == FlatTextBoxType.Memo)
					{
						tb.Width = _x400;
						tb.Height = _y100;
						tb.MultiLine = true;
					}
					_scrollablePanel.Controls.Add(tb, 1, curRow);
					fieldValueTextBox = tb;
				}
				else // Choice field
				{
					var choiceBox = GuiMethods.CreateChoiceBox(0, 0, _x200);
					choiceBox.Height = choiceBox.Height;
					choiceBox.Name = "textChoice" + field.Id;

					// Options holds a JSON string array; for ["A","B"], the choice box offers A
					// and B.
					foreach (var option in JsonConvert.DeserializeObject<string[]>(field.Options))
					{
						choiceBox.AddChoice(option);
					}

					_scrollablePanel.Controls.Add(choiceBox, 1, curRow);
					fieldValueTextBox = choiceBox;
				}

				// Gives "(type)", or "(type, standaard: value)" when a default is set.
				var labelText = "(" + FlatTextBox.TypeToString((FlatTextBoxType)((byte)field.Type));
				if (field.DefaultValue != null)
					labelText += ", standaard: " + field.DefaultStringValue;
				labelText += ")";

				var labelType = GuiMethods.CreateLabel(labelText, 0, 0);
				labelType.Tag = field.Id;
				labelType.Name = "labelType" + field.Id;
				labelType.TextAlign = ContentAlignment.MiddleLeft;
				labelType.Dock = DockStyle.Fill;
				// Memo rows show no type label.
				labelType.Visible = field.Type != ExtraFieldType.Memo;
				_scrollablePanel.RowStyles.Add(new RowStyle(SizeType.AutoSize)); // Need to do this up here because "labelName0"'s PreferredHeight will become 0 later if you try to do it below



				_scrollablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
				_scrollablePanel.Controls.Add(label, 0, curRow);
				_scrollablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute));
				_scrollablePanel.ColumnStyles[1].Width = textboxColumnWidth + _x20;
				_scrollablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
				_scrollablePanel.Controls.Add(labelType, 2, curRow);

				_listControls.Add(new Tuple<Label, IFlatTextBox, Label, int>(label, fieldValueTextBox, labelType, curRow));
				curRow++;
			}

			// One RowStyle was added per field, so index curRow is the spacer row just added.
			_scrollablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute));
			_scrollablePanel.RowStyles[curRow].Height = _y20;
			curRow++;

			// Label toevoegen
			if (_tags.Count > 0)
			{
				var lblLabels = GuiMethods.CreateLabel("Labels", 0, 0);
				_scrollablePanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				_scrollablePanel.Controls.Add(lblLabels, 0, curRow);

				// Boxes are ordered by Code, then Name; each box's Tag holds the Tag object that
				// Read/WriteProperties use.
				_checkBoxListTags = new CheckBoxList { Width = _x400, Left = _x150 };
				foreach (var tag in _tags.OrderBy(t => t.Code).ThenBy(t => t.Name))
				{
					_checkBoxListTags.Add(tag.CodeAndName, tag);
				}
				_checkBoxListTags.AutoHeight = true;
				_scrollablePanel.Controls.Add(_checkBoxListTags, 1, curRow);
			}

			Controls.Add(_scrollablePanel);
		}

		public void ShowExtraFieldsBasedOnCategory(IClientOrCase clientOrCase)
		{
			// A null object gives Guid.Empty. Then only fields with blank Categories, or whose
			// Categories text contains the empty Guid's string, are shown.
			ShowExtraFieldsBasedOnCategory(clientOrCase?.CategoryId ?? Guid.Empty);
		}

		protected void ShowExtraFieldsBasedOnCategory(Guid categoryId)
		{
			// Categories is plain text, searched for the id string ignoring case and diacritics.
			var shownFields = _extraFields.Where(field =>
			                                     string.IsNullOrWhiteSpace(field.Categories) || // Field belongs to all categories
			                                     field.Categories.ContainsIgnoreCaseAndDiacritics(categoryId.ToString())); // Or it belongs to the category of this client

			foreach (var tuple in _listControls)
			{
				var label = tuple.Item1;
				var textBox = tuple.Item2;
				label.AutoSize = true;

				var curRow = tuple.Item4;
				// Recovers the field id from the "labelName" + Id naming set in the constructor.
				var fieldId = new Guid(label.Name.RemoveStart("labelName"));
				var show = shownFields.Any(field => field.Id == fieldId);

				textBox.Visible = show;
				label.Visible = show;
				tuple.Item3.Visible = show;

				// Rows switch to absolute height. A hidden row gets 0; a shown non-memo row gets
				// _y20 + DpiAwareY(6), and a memo row gets _y100 + DpiAwareY(6).
				_scrollablePanel.RowStyles[curRow].SizeType = SizeType.Absolute;
				var value = 0;
				if (show)
				{
					if (textBox.Type == FlatTextBoxType.Memo)
						value = _y100;
					else
						value = _y20;

					value += DpiAwareY(6);
				}
				_scrollablePanel.RowStyles[curRow].Height = value;
			}
		}


		public override DataValidation ValidateUserInput()
		{
			// One ExtraFieldValue is reused: it takes each editor's text in turn, and its result
			// is merged into the base validation.
			var extraFieldValue = new ExtraFieldValue();
			var dv = base.ValidateUserInput();
			foreach (var tuple in _listControls)
			{
				extraFieldValue.Value = tuple.Item2.Text;

				dv.AddDataValidation(extraFieldValue.Validate());
			}
			return dv;
		}

		public void WriteProperties(IClientOrCase obj)
		{
			// When a save throws partway through, the changes made so far are rolled back.
			DataCommandFactory.Instance.BeginTransaction();
			try
			{
				var filter = new ExtraFieldValueFilter();
				var list = new ExtraFieldValueList();
				filter.EntityGUID = obj.Id;
				// Loads every stored value of this entity, to be matched to rows by field id.
				list.ReadList(filter);

				foreach (var tuple in _listControls)
				{
					var fieldId = (Guid)tuple.Item1.Tag;
					var value = tuple.Item2.Text.Trim();

					// SingleOrDefault throws if two stored values share a field id; the catch then
					// rolls back and rethrows.
					var extraFieldValue = list.Where(field => field.FieldGUID == fieldId).SingleOrDefault();

					// If the field was not yet set, create a new one instance
					if (extraFieldValue == null)
					{
						extraFieldValue = new ExtraFieldValue();
						extraFieldValue.FieldGUID = fieldId;
						extraFieldValue.EntityGUID = obj.Id;
					}
					// An emptied editor is saved as an empty string, not deleted.
					extraFieldValue.Value = value;
					extraFieldValue.Save();
				}

				// Label annpassen
				if (_checkBoxListTags != null)
				{
					// Every box is applied: checked boxes add their tag and unchecked boxes remove
					// theirs.
					foreach (CheckBox checkBox in _checkBoxListTags.CheckBoxes)
					{
						if (checkBox.Checked)
							obj.AddTag((Tag)checkBox.Tag);
						else
							obj.RemoveTag((Tag)checkBox.Tag);
					}
				}
			}
			catch
			{
				DataCommandFactory.Instance.RollbackTransaction();
				throw;
			}
			finally
			{
				DataCommandFactory.Instance.CommitTransaction();
			}
		}

		public void ReadProperties(IClientOrCase obj)
		{
			foreach (var field in obj.ExtraFieldValues)
			{
				// Null values are skipped, so that editor keeps its current text.
				if (field.Value == null) continue;

				if (string.IsNullOrEmpty(field.Key.Options))
				{
					// Expects a control for each field key; Find returns an empty array otherwise,
					// and [0] throws.
					var text = (FlatTextBox)_scrollablePanel.Controls.Find("textValue" + field.Key.Id, true)[0];
					text.Text = field.Value;
				}
				else
				{
					var choiceBox = (ChoiceTextBox)_scrollablePanel.Controls.Find("textChoice" + field.Key.Id, true)[0];
					choiceBox.Text = field.Value;
				}
			}

			// Labels weergeven
			if (_checkBoxListTags != null)
			{
				// Unchecking first clears boxes from a previous object; boxes are then matched by
				// tag Id, not by instance.
				_checkBoxListTags.UncheckAll();
				foreach (var tag in obj.GetAllTags())
				{
					foreach (CheckBox checkBox in _checkBoxListTags.CheckBoxes)
					{
						var checkBoxTag = (Tag)checkBox.Tag;
						if (checkBoxTag.Id == tag.Id)
						{
							checkBox.Checked = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Accepts only IClientOrCase; null or other types throw.
		/// </summary>
		public override void WriteProperties(IBusinessObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
			if (obj is IClientOrCase)
			{
				WriteProperties((IClientOrCase)obj);
			}
			else
				throw new ArgumentException("Object of wrong type.", nameof(obj));
		}

		/// <summary>
		/// Same type checks as WriteProperties, then fills the controls.
		/// </summary>
		public override void ReadProperties(IBusinessObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
			if (obj is IClientOrCase)
			{
				ReadProperties((IClientOrCase)obj);
			}
			else
				throw new ArgumentException("Object of wrong type.", nameof(obj));
		}
	}
}
