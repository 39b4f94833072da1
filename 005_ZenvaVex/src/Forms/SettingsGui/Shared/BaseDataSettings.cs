/*
 * Abstract base for settings panels that manage a list of records. On first control creation it
 * lays out an info label, a row of add, edit and delete buttons, and the subclass's grid, then
 * forwards button clicks to abstract methods. Subclasses must assign _info and _grid in their
 * constructor, because OnCreateControl reads both. The edit and delete handlers read the grid
 * selection first and stop with a message when nothing is selected. Validate and Save do nothing
 * here.
 */
namespace ZenvaVex.Forms.SettingsGui.Shared
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using Norlania.BusinessLogic;
	using Norlania.GUI;
	using ZenvaVex.GridControls;

	internal abstract class BaseDataSettings : UriosControl, ISettingPanel
	{
		protected string _info = string.Empty;
		protected UriosGrid _grid;

		protected BaseDataSettings()
		{
		}

		/// <summary>
		/// Intializes the control. We use OnCreateControl instead of OnLoaded, because the control
		/// to pass is already known before Loaded is called.
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			// The inherited _initialized flag keeps the layout from being built a second time if
			// the control is created again.
			if (_initialized)
				return;

			MainForm.Instance.SetHourglass();
			// The hourglass is set before the try block, so the finally releases it exactly once,
			// even when building the layout throws.
			try
			{
				SuspendLayout();

				int y = 0;

				Label label = new Label();
				label.Width = ClientSize.Width;
				label.Height = DpiAwareY(60);
				label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				label.Text = _info;
				Controls.Add(label);
				y += label.Height;

				// Each button starts at the previous button's Right, so all three sit side by side
				// at the same y. Afterwards y moves past the button row.
				Button buttonAdd = GuiMethods.CreateButton("Invoeren", 0, y, Properties.Resources.add);
				buttonAdd.Click += OnEnterDataClick;
				Controls.Add(buttonAdd);

				Button buttonEdit = GuiMethods.CreateButton("Bewerken", buttonAdd.Right, y, Properties.Resources.pencil);
				buttonEdit.Click += OnEditDataClick;
				Controls.Add(buttonEdit);

				Button buttonDelete = GuiMethods.CreateButton("Verwijderen", buttonEdit.Right, y, DpiAwareX(120), Properties.Resources.delete);
				buttonDelete.Click += OnDeleteDataClick;
				Controls.Add(buttonDelete);
				y += buttonAdd.Height;

				_grid.Top = y;
				_grid.Width = ClientSize.Width;
				// The grid takes whatever client height is left below the buttons and grows with
				// the panel through its anchors.
				_grid.Height = ClientSize.Height - _grid.Top;
				_grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				_grid.RowDoubleClicked += new GridClickedEventHandler((sender, e) => OnEditDataClick(sender, e));
				_grid.Sort();
				Controls.Add(_grid);

				ResumeLayout();

				_initialized = true;
			}
			finally
			{
				MainForm.Instance.ReleaseHourglass();
			}
		}

		private void OnEnterDataClick(object sender, EventArgs e)
		{
			ShowEnterDataForm();
		}

		private void OnEditDataClick(object sender, EventArgs e)
		{
			Guid id = _grid.GetSelectedRowId();
			if (id.Equals(Guid.Empty))
			{
				MessageBox.Show("U heeft geen regel geselecteerd.");
				return;
			}
			ShowEditDataForm(id);
		}

		protected abstract void ShowEnterDataForm();
		protected abstract void ShowEditDataForm(Guid id);

		private void OnDeleteDataClick(object sender, EventArgs e)
		{
			ICollection<Guid> ids = _grid.GetSelectedRowIds();
			if (ids.Count == 0)
			{
				MessageBox.Show("U heeft geen regel geselecteerd.");
				return;
			}
			DeleteData(ids);
		}

		protected abstract void DeleteData(ICollection<Guid> ids);

		public virtual void Validate(DataValidation validation)
		{
		}

		public virtual void Save()
		{
		}

		public UriosControl Panel => this;
	}
}
