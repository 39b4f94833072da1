/*
 * Panel for entering records one after another: clear, validate, save with a success flag, focus
 * the first control and add controls to its enter control list.
 */
using System.Windows.Forms;
using Norlania.BusinessLogic;

namespace ZenvaVex.Forms
{
    interface IRepetitiveInputPanel
    {
        void Clean();

        DataValidation ValidateUserInput();

        bool Save();

        void FocusFirstControl();
        
        void AddToEnterControlList(Control control);
    }
}
