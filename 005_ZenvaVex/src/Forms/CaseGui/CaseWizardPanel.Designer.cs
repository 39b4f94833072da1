namespace ZenvaVex.Forms.CaseGui
{
	internal abstract class CaseWizardPanel : Norlania.GUI.WizardPanel
	{
		#region IPropertyHandler Members

		public abstract void WriteProperties(UriosCommon.BusinessLayer.Entities.Case c);
		public abstract void ReadProperties(UriosCommon.BusinessLayer.Entities.Case c);

		override public void WriteProperties(Norlania.BusinessLogic.IBusinessObject obj)
		{
			if (obj == null)
				throw new System.ArgumentNullException("obj");

			if (obj.GetType().Equals(typeof(UriosCommon.BusinessLayer.Entities.Case)))
				this.WriteProperties((UriosCommon.BusinessLayer.Entities.Case)obj);
			else
				throw new System.ArgumentException("Object of wrong type.", "obj");
		}

		override public void ReadProperties(Norlania.BusinessLogic.IBusinessObject obj)
		{
			if (obj == null)
				throw new System.ArgumentNullException("obj");

			if (obj.GetType().Equals(typeof(UriosCommon.BusinessLayer.Entities.Case)))
				this.ReadProperties((UriosCommon.BusinessLayer.Entities.Case)obj);
			else
				throw new System.ArgumentException("Object of wrong type.", "obj");
		}

		#endregion
	}
}
