/*
 * Wizard page holding only a tag checkbox list: one row with a "Labels" caption and a CheckBoxList
 * ordered by Code, then Name, each box carrying its Tag object. ReadProperties unchecks
 * everything, then checks the boxes whose tag Id the object has. WriteProperties adds checked tags
 * and removes unchecked ones inside a transaction. With an empty tag list, the checkbox list is
 * never created, so read, write and Clean leave tags untouched.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms
{
	internal class LabelPanel : WizardPanel
	{
		private TableLayoutPanel _scrollablePanel;
		private CheckBoxList _checkBoxListTags;

		public LabelPanel(TagList tags)
		{
			_scrollablePanel = new TableLayoutPanel
			                   {
			                   	Top = 0,
			                   	Width = ClientSize.Width,
			                   	Dock = DockStyle.Fill,
			                   };
			_scrollablePanel.Padding = new Padding(0, 0, SystemInformation.VerticalScrollBarWidth, 0);
			_scrollablePanel.AutoScroll = true;
			_scrollablePanel.ColumnCount = 3;

			int curRow = 0;
			// Label toevoegen
			if (tags.Count > 0)
			{
				var lblLabels = GuiMethods.CreateLabel("Labels", 0, 0);
				_scrollablePanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				_scrollablePanel.Controls.Add(lblLabels, 0, curRow);

				_checkBoxListTags = new CheckBoxList { Width = _x400, Left = _x150 };
				foreach (var tag in tags.OrderBy(t => t.Code).ThenBy(t => t.Name))
				{
					_checkBoxListTags.Add(tag.CodeAndName, tag);
				}
				_checkBoxListTags.AutoHeight = true;
				_scrollablePanel.Controls.Add(_checkBoxListTags, 1, curRow);
			}

			Controls.Add(_scrollablePanel);
		}

		/// <summary>
		/// Accepts only ITaggable; null throws ArgumentNullException and other types throw
		/// ArgumentException.
		/// </summary>
		public override void WriteProperties(IBusinessObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
			if (obj is ITaggable)
			{
				WriteProperties((ITaggable)obj);
			}
			else
				throw new ArgumentException("Object of wrong type.", nameof(obj));
		}

		public void WriteProperties(ITaggable obj)
		{
			// When AddTag or RemoveTag throws, the tag changes made so far are rolled back.
			DataCommandFactory.Instance.BeginTransaction();
			try
			{
				// Label annpassen
				if (_checkBoxListTags != null)
				{
					// Every box is applied, so a tag shown unchecked is removed from the object
					// even if it was never set.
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

		/// <summary>
		/// Same type checks as WriteProperties, then shows the object's tags.
		/// </summary>
		public override void ReadProperties(IBusinessObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
			if (obj is ITaggable)
			{
				ReadProperties((ITaggable)obj);
			}
			else
				throw new ArgumentException("Object of wrong type.", nameof(obj));
		}

		public void ReadProperties(ITaggable obj)
		{
			// Labels weergeven
			if (_checkBoxListTags != null)
			{
				// Unchecking first keeps boxes from a previously shown object from staying
				// checked; matching is by Id.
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
		/// Resets the list to all unchecked without touching any object.
		/// </summary>
		public void Clean()
		{
			if (_checkBoxListTags != null)
				_checkBoxListTags.UncheckAll();
		}
	}
}
