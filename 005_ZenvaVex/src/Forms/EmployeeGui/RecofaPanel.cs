/*
 * Tab that lists one employee's factor records in a grid, with add, edit and delete buttons.
 * Controls are created on first paint, while ReadProperties may run before or after that. Both
 * paths therefore requery the grid when the other one has already happened. The grid refreshes
 * when the global RecofaFactorsChanged event fires; the button handlers never requery it
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZenvaVex.GridControls;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using Norlania.DataAccess.AbstractClasses;
using Norlania.BusinessLogic;
using Norlania.GUI;

namespace ZenvaVex.Forms.EmployeeGui
{
	internal class RecofaPanel : WizardPanel
	{
		Employee _employee;
		RecofaFactorGrid _grid;

		public override void OnFirstPaint(PaintEventArgs e)
		{
			int buttonTop = 0;
			// Invoeren
			Button buttonAdd = GuiMethods.CreateButton("Invoeren", 0, buttonTop, Properties.Resources.add);
			buttonAdd.Click += new EventHandler(OnAddFactorClick);
			// Bewerken
			Button buttonEdit = GuiMethods.CreateButton("Bewerken", buttonAdd.Right, buttonTop, Properties.Resources.pencil);
			buttonEdit.Click += new EventHandler(OnEditFactorClick);
			// Verwijderen
			Button buttonDelete = GuiMethods.CreateButton("Verwijderen", buttonEdit.Right, buttonTop, DpiAwareX(120), Properties.Resources.delete);
			buttonDelete.Click += new EventHandler(OnDeleteFactorClick);
			
			Controls.Add(buttonAdd);
			Controls.Add(buttonEdit);
			Controls.Add(buttonDelete);

			_grid = new RecofaFactorGrid();
			_grid.Name = "RecofaFactorGrid";
			_grid.Top = buttonAdd.Bottom;
			// The grid fills the area below the buttons, and its anchors make it follow the panel
			// when resized.
			_grid.Width = ClientSize.Width;
			_grid.Height = ClientSize.Height - _grid.Top;
			_grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			if (_employee != null)
			{
				_grid.Requery(_employee);
			}
			Controls.Add(_grid);
			// The handler is removed on disposal so the shared listener stops calling a disposed
			// panel. A new delegate for the same method and target removes the earlier
			// subscription.
			DataChangedEventListener.Instance.RecofaFactorsChanged += new DataChangedEventHandler(OnRecofaFactorsChanged);
			Disposed += (sender, args) => DataChangedEventListener.Instance.RecofaFactorsChanged -= new DataChangedEventHandler(OnRecofaFactorsChanged);
			_initialized = true;
		}

		private void OnRecofaFactorsChanged(object sender, DataChangedEventArgs e)
		{
			_grid.Requery(_employee);
		}

		public override void ReadProperties(IBusinessObject obj)
		{
			_employee = obj as Employee;
			if (_employee == null)
			{
				// A non-Employee here throws, unlike the panels that simply return.
				throw new NullReferenceException("obj is null or not an Employee");
			}
			if (_grid != null)
			{
				_grid.Requery(_employee);
			}
		}

		private void OnAddFactorClick(object sender, EventArgs e)
		{
			EnterRecofaFactors enterFactors = new EnterRecofaFactors();
			// Passes the owner id so new factors are tied to this employee.
			enterFactors.EmployeeId = _employee.Id;
			enterFactors.Show();
		}

		private void OnEditFactorClick(object sender, EventArgs e)
		{
			// Guid.Empty is taken as no selection.
			Guid id = _grid.GetSelectedRowId();
			if (id == Guid.Empty)
			{
				MessageBox.Show("U heeft geen ervaringsfactor geselecteerd.");
				return;
			}
			EditRecofaFactor editForm = new EditRecofaFactor(id);
			editForm.Show();
		}

		private void OnDeleteFactorClick(object sender, EventArgs e)
		{
			ICollection<Guid> ids = _grid.GetSelectedRowIds();
			if (ids.Count == 0)
			{
				MessageBox.Show("U heeft geen ervaringsfactor geselecteerd.");
				return;
			}
			string question;
			// The wording depends on the count; for example, three selected rows give a question
			// that names 3 factors.
			if (ids.Count == 1)
			{
				question = "Weet u heel zeker dat u het geselecteerde ervaringsfactor wilt verwijderen?";
			}
			else
			{
				question = "Weet u heel zeker dat u de " + ids.Count + " geselecteerde ervaringsfactoren wilt verwijderen?";
			}
			DialogResult result = MessageBox.Show(question, "Ervaringsfactor verwijderen", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (result != DialogResult.Yes)
			{
				return;
			}
			// Each record is deleted by a separate call, and the grid is not requeried here.
			foreach (Guid id in ids)
			{
				RecofaFactor.Delete(id);
			}
		}
	}

}
