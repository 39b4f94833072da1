using Microsoft.Office.Interop.Outlook;

namespace MideNia.ViewModels
{
    /// <summary>An attachment of a selected mail: its shown name, the file name to save it under, and the case subfolder to save it in.</summary>
    public class AttachmentDTO
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public Attachment Value { get; set; }
        public string SelectedSubfolder { get; set; }
    }
}
