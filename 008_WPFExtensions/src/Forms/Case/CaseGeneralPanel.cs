/*
 * Builds the general tab of the case editor as a two-column grid of labelled inputs: name, lawyer,
 * phase, category and a multi-line memo, then a numbers section and, when the case logic defines
 * any, a section of extra fields. Only the name and number boxes are kept in fields and filled
 * from the given case.
 */
#region LibraryReferences

using System.Windows.Controls;
using Entities = UriosCommon.BusinessLayer.Entities;
using System.Windows;
using UriosCommon.BusinessLayer;
using WPFExtensions.Controls;

#endregion

namespace WPFExtensions.Forms.Case
{
    internal class CaseGeneralPanel : TwoColumnGridPanel
    {
        private UriosCommon.BusinessLayer.Entities.Case _case;
        private TextBox _caseNameTextBox, _caseNumberTextBox;
        
        public CaseGeneralPanel(UriosCommon.BusinessLayer.Entities.Case c)
        {
            _case = c;            
            // The text boxes exist only once InitializeRows has assigned them, so these lines need
            // that method to have run before this body.
            _caseNameTextBox.Text = _case.Name;
            _caseNumberTextBox.Text = _case.Number;
        }                

        protected override void InitializeRows()
        {
            AddRow("Dossiernaam",      _caseNameTextBox = new TextBox());            
            AddRow("Advocaat",         new SelectEmployeeComboBox());
            AddRow("Fase", new TextBox());
            AddRow("Dossiercategorie", new TextBox());
            AddRow("Memo",             new TextBox()
            {                
                MinLines = 3,
                MaxLines = 10,
                AcceptsReturn = true,
                TextWrapping = TextWrapping.WrapWithOverflow,
                VerticalScrollBarVisibility= ScrollBarVisibility.Auto,
            });
            
            AddRowHeader("Nummers");
            AddRow("Dossiernummer",  _caseNumberTextBox = new TextBox());            
            AddRow("Parketnummer",   new TextBox());
            AddRow("Rolnummer",      new TextBox());

            // The extra section header is added only when there is at least one extra field, and
            // each field gets a plain text box labelled with its name.
            if (CaseLogic.ExtraFields.Count > 0)
            {
                AddRowHeader("Extra velden");
                foreach (var e in CaseLogic.ExtraFields)
                {
                    AddRow(e.Name, new TextBox());
                }
            }
        }


    }
}
