/*
 * Shows a case in an edit window with one tab holding the general panel, a header built from the
 * case's number and name, and a yellow background image.
 */
#region LibraryReferences

using System;
using System.Windows.Controls;
using Entities = UriosCommon.BusinessLayer.Entities;
using System.Windows;
using UriosCommon.BusinessLayer;

#endregion

namespace WPFExtensions.Forms.Case
{
    public class EditCaseWindow : EditWindow
    {
        private UriosCommon.BusinessLayer.Entities.Case _case;
        
        public EditCaseWindow(UriosCommon.BusinessLayer.Entities.Case c)
        {
            _case = c;            
            AddTab("Dossier",       new CaseGeneralPanel(c));            
            RefreshAllBindedControls();
        }

        public override string HeaderText
        {
            get
            {
                // With an empty Number the format gives " | X" and TrimStart leaves "X". An empty
                // Name is not trimmed, because only the start is trimmed. A null case falls back
                // to a fixed title.
                return _case != null ? 
                    String.Format("{0} | {1}", _case.Number, _case.Name).TrimStart(' ', '|') : 
                    "Dossier bewerken";                
            }            
        }
       
        public override Uri BackgroundImage
        {
            get
            {
                return GetImageUri("bg_yellow.jpg");
            }
        }
    }
}
