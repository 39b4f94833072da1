/*
 * Expands abbreviations typed into the inherited input box when it loses focus. The text is split
 * on semicolons, and the first word of each part is looked up in the grid. A match replaces that
 * word with the abbreviation object's text and keeps the rest of the part. The parts are rejoined
 * with "; ", and AbbreviationApplied is raised once, for the first part that matched.
 */
using System;
using System.Text;
using Norlania.GUI;
using ZenvaVex.GridControls;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms
{
	public partial class AbbreviationForm<T, E> : HelperForm
			where T : IAbbreviation, new()
			where E : NorlaniaGrid, IAbbreviationGrid, new()
	{
		public event AbbreviationAppliedEventHandler AbbreviationApplied;

		private E _grid;
		private T _abbreviation;

		public AbbreviationForm()
		{
			Text = @"Afkortingen";

			_abbreviation = new T();

			_grid = new E();
			_grid.Dock = System.Windows.Forms.DockStyle.Fill;
			_grid.RowDoubleClicked += GridRowDoubleClicked;
			_grid.KeyDown += OnGridKeyDown;

			Controls.Add(_grid);
		}

		protected override void OnInputBoxLeave(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(_inputBox.Text))
			{
				var stringParts = _inputBox.Text.Split(';');
				var sb = new StringBuilder();
				IAbbreviation abbreviationObject;
				var abbreviationEventAlreadyCalled = false;
				foreach (var stringPart in stringParts)
				{
					if (sb.Length > 0)
					{
						sb.Append("; ");
					}
					// Each part is trimmed before lookup, so "a;b" comes back as "a; b" even when
					// nothing matches.
					sb.Append(ReplaceAbbreviation(stringPart.Trim(), out abbreviationObject));
					if (abbreviationObject != null && !abbreviationEventAlreadyCalled)
					{
						RaiseAbbreviationAppliedEvent(abbreviationObject);
						abbreviationEventAlreadyCalled = true;
					}
				}
				_inputBox.Text = sb.ToString();
			}

			base.OnInputBoxLeave(sender, e);
		}

		private string ReplaceAbbreviation(string text, out IAbbreviation abbreviationObject)
		{
			string abbreviation;
			// Only the text before the first space is the key. For "abc def", the key is "abc" and
			// " def" is appended, leading space included.
			int spacePos = text.IndexOf(' ');
			if (spacePos < 0)
			{
				abbreviation = text;
			}
			else
			{
				abbreviation = text.Substring(0, spacePos);
			}

			abbreviationObject = _grid.GetAbbreviationObjectByAbbreviation(abbreviation);
			if (abbreviationObject == null)
			{
				return text;
			}
			else if (spacePos < 0)
			{
				return abbreviationObject.ToString();
			}
			else
			{
				return abbreviationObject.ToString() + text.Substring(spacePos);
			}
		}

		public T GetAbbreviationByDescription(string description)
		{
			// Returns null without a lookup when the grid is null.
			return (T)_grid?.GetAbbreviationObjectByDescription(description);
		}

		private void RaiseAbbreviationAppliedEvent(IAbbreviation abbreviationObject)
		{
			if (AbbreviationApplied != null)
			{
				AbbreviationApplied.Invoke(this, abbreviationObject);
			}
		}
	}
}
