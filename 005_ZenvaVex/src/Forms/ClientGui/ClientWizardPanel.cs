/*
 * Lets the wizard hand any IBusinessObject to a client panel: the overrides check the argument and
 * pass it on to the Client overloads that each concrete panel implements.
 */
using UriosCommon.BusinessLayer.Entities;
using Norlania.BusinessLogic;
using System;
using Norlania.GUI;

namespace ZenvaVex.Forms.ClientGui
{
	internal abstract class ClientWizardPanel : WizardPanel
	{
		public abstract void WriteProperties(Client client);
		public abstract void ReadProperties(Client client);
		public override void WriteProperties(IBusinessObject obj)
		{
			if (obj == null) throw new ArgumentNullException("obj");
			// GetType().Equals matches only the exact type, so a class derived from Client throws
			// ArgumentException, just like any other type.
			if (obj.GetType().Equals(typeof(Client)))
			{
				WriteProperties((Client)obj);
			}
			else
			{
				throw new ArgumentException("Object of wrong type.", "obj");
			}
		}

		public override void ReadProperties(IBusinessObject obj)
		{
			if (obj == null) throw new ArgumentNullException("obj");
			if (obj.GetType().Equals(typeof(Client)))
			{
				ReadProperties((Client)obj);
			}
			else
			{
				throw new ArgumentException("Object of wrong type.", "obj");
			}
		}
	}
}
