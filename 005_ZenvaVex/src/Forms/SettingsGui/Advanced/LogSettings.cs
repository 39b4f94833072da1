/*
 * Shows a read-only log panel: a fixed explanatory label above a LogGrid that fills the remaining
 * space. The grid is created in the constructor, but it is laid out, sorted and added only on the
 * first control creation.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.SettingsGui.Advanced
{
	internal class LogSettings : UriosControl, ISettingPanel
	{
		#region FIELDS

		private readonly UriosGrid _grid;
		private readonly string    _info = string.Empty;

		#endregion

		#region CONSTRUCTORS

		public LogSettings()
		{
			_info = "Dit logboek toont alle communicatie tussen YUKI of Exact Online en Ixmemex.";
			_grid = new LogGrid
				        {
					        Name = "LogGrid"
				        };
		}

		#endregion

		#region PUBLIC METHODS

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			// The hourglass is released in finally even if layout throws. _initialized is set only
			// after success, so a failed build is tried again on the next creation.
			if (_initialized) return;

			MainForm.Instance.SetHourglass();
			try
			{
				SuspendLayout();
				int y = 0;
				var label = new Label
					            {
						            Width = ClientSize.Width,
						            Height = DpiAwareY(60),
						            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
						            Text = _info
					            };
				Controls.Add(label);
				y += label.Height;

				_grid.Top = y;
				_grid.Width = ClientSize.Width;
				// The grid takes the height left below the label and grows with the panel through
				// its anchors.
				_grid.Height = ClientSize.Height - _grid.Top;
				_grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

				_grid.Sort();
				Controls.Add(_grid);
				ResumeLayout();
				_initialized = true;
			}
			finally { MainForm.Instance.ReleaseHourglass(); }
		}

		public void Validate(DataValidation validation) { }
		public void Save() { }
		public UriosControl Panel => this;

		#endregion
	}
}
