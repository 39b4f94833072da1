using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Norlania.Library;
using Microsoft.Office.Interop.Outlook;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace MideNia.ViewModels
{
    public class SaveEmailViewModel
    {
        #region Private Fields
        private IEnumerable<Case> _allCasesForEmails;
        private IEnumerable<Case> _allCasesForDropDown;
        private readonly List<MailItem> _mailItems;
        #endregion

        #region Public Properties
        public CaseDTO SelectedCase { get; set; }
        public ObservableCollection<CaseDTO> CasesForEmails { get; set; } = new ObservableCollection<CaseDTO>();
        public ObservableCollection<CaseDTO> CasesForDropdown { get; set; } = new ObservableCollection<CaseDTO>();
        public ObservableCollection<AttachmentDTO> Attachments { get; set; } = new ObservableCollection<AttachmentDTO>();
        
        public string SelectedSubfolder { get; set; }
        public IList<string> Subfolders { get; set; } = new List<string>();

        public bool HasBasePath => !string.IsNullOrEmpty(BasePath);
        public string BasePath { get; set; }

        /// <summary>
        /// This is set to true if exactly one email is selected
        /// </summary>
        public bool OneEmailSelected => _mailItems.Count == 1;

        /// <summary>
        /// This is set automatically based on the parameter set once one email is selected
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Checks the cases to see if any number values are populated.
        /// Uses True/False to change the case name binding on dialog.
        /// </summary>
        public bool UseCaseNumbers => _allCasesForDropDown.Any(c => !string.IsNullOrWhiteSpace(c.Number));

        /// <summary>
        /// This will be bound to the checkbox so if true then archived cases will be displayed otherwise it won't show them
        /// </summary>
        public bool ShowArchived { get; set; } = true;

        #endregion

        #region Constructor(s)
        public SaveEmailViewModel(List<MailItem> mailItems)
        {
            _mailItems = mailItems;

            BasePath = Configuration.Instance.GetSettingAsString("SubfolderRootFolder", string.Empty);

            // When no root folder is configured, Subfolders is never filled and stays empty.
            if (HasBasePath)
            {
                InitializeSubfolders();
            }


            // A suggested file name is produced only when exactly one mail is selected; otherwise
            // it is empty.
            FileName = OneEmailSelected ? Logic.GetFileNameForMailItem(_mailItems[0]) : string.Empty;
            // This must be set before InitializeAttachments, because each attachment copies
            // SelectedSubfolder when it is created. Changing this property later does not update
            // those attachments.
            SelectedSubfolder = Configuration.Instance.GetSettingAsString("SubfolderEmailFolder", string.Empty);
            InitializeAttachments();

            InitializaCaseLists(mailItems);

        }

        /// <summary>
        /// This method is used to fill the lists for the possible cases dropdown and the matching cases list
        /// </summary>
        /// <param name="mailItems">selected emails</param>
        private void InitializaCaseLists(List<MailItem> mailItems)
        {
            _allCasesForEmails = Logic.GetAllCasesByEmailAddress(mailItems).OrderBy(c => c.Name);

            foreach (var c in _allCasesForEmails)
            {
                // Archived cases are kept in the list but hidden, so ToggleArchived only has to
                // flip IsVisible and does not query again.
                CasesForEmails.Add(new CaseDTO { Name = c.Name, Value = c, IsVisible = c.CasePhase != (int)CasePhases.eArchive });
            }

            // _allCasesForDropDown must be assigned before PopulateCasesDropDown runs, since both
            // it and UseCaseNumbers read the field.
            _allCasesForDropDown = Logic.GetCasesList();
            PopulateCasesDropDown(true);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// This will either remove showing the archived cases or show them based on the passed boolean
        /// </summary>
        /// <param name="includeArchived">True if archived cases should be shown</param>
        public void ToggleArchived(bool includeArchived)
        {
            ShowArchived = includeArchived;

            if (includeArchived)
            {
                foreach (var c in CasesForEmails)
                {
                    c.IsVisible = true;
                }

                // Passing false here rebuilds the dropdown with archived cases included.
                PopulateCasesDropDown(false);
            }
            else
            {
                foreach (var c in CasesForEmails)
                {
                    // Visibility is recomputed from each case's phase, so only archived cases are
                    // hidden again.
                    c.IsVisible = c.Value.CasePhase != (int)CasePhases.eArchive;
                }

                PopulateCasesDropDown(true);
            }
        }
        #endregion

        #region Private Metods

        /// <summary>
        ///     Takes the cases stored in the private _allCasesForDropDown field and the passed boolean to populate the
        ///     caesDropDowns based on the use of case numbers. If the boolean to exclude archived cases if true it will not
        ///     include archived cases.
        /// </summary>
        /// <param name="excludeArchived">Boolean used to exclude archived cases from showing</param>
        private void PopulateCasesDropDown(bool excludeArchived)
        {
            var cases = _allCasesForDropDown;

            if (excludeArchived)
            {
                // Where is evaluated lazily, so in case-number mode the filter runs once for each
                // loop below.
                cases = _allCasesForDropDown.Where(c => c.CasePhase != (int)CasePhases.eArchive);
            }

            // The list is cleared first so that repeated toggles rebuild it instead of adding
            // duplicates.
            CasesForDropdown.Clear();

            // This checks every dropdown case, including archived ones, not just the filtered set.
            if (UseCaseNumbers)
            {
                foreach (var c in cases.OrderBy(c => c.Number))
                {
                    CasesForDropdown.Add(new CaseDTO { Name = c.Number + " - " + c.Name, Value = c, IsVisible = true });
                }

                // This is used to created the 2nd portion in the box
                foreach (var c in cases.OrderBy(c => c.Name))
                {
                    // In case-number mode every case is added twice: first sorted by number as
                    // "Number - Name", then sorted by name as "Name [Number]".
                    CasesForDropdown.Add(new CaseDTO { Name = c.Name + " [" + c.Number + "]", Value = c, IsVisible = true });
                }
            }
            else
            {
                foreach (var c in cases.OrderBy(c => c.Name))
                {
                    CasesForDropdown.Add(new CaseDTO { Name = c.Name + " [" + c.Number + "]", Value = c, IsVisible = true });
                }
            }
        }

        private void InitializeAttachments()
        {
            foreach (MailItem mailItem in _mailItems)
            {
                foreach (Attachment attachment in mailItem.Attachments)
                {
                    AttachmentDTO attachmentDto = new AttachmentDTO
                    {
                        Name = attachment.DisplayName,
                        Path = PathTools.ReplaceInvalidFileNameChars(string.Format("{0:yyyy-MM-dd HH\\umm} {1}", mailItem.ReceivedTime, attachment.FileName)),
                        Value = attachment, SelectedSubfolder = SelectedSubfolder
                    };

                    Attachments.Add(attachmentDto);
                }
            }
        }

        #region Path Tools

        /// <summary>
        /// This will run through all of the sub-folders in the main case folder
        /// </summary>
        private void InitializeSubfolders()
        {
            DirectoryInfo dirInfo = new DirectoryInfo(BasePath);
            // If the configured root does not exist, Subfolders stays empty and nothing is
            // reported.
            if (!dirInfo.Exists) return;

            CreateDirectoryNode(dirInfo);
        }

        private void CreateDirectoryNode(DirectoryInfo directoryInfo)
        {
            foreach (DirectoryInfo directory in directoryInfo.GetDirectories())
            {
                // The recursion runs before the folder itself is added, so deeper folders appear
                // in Subfolders ahead of their parent.
                CreateDirectoryNode(directory);

                // Entries are stored relative to BasePath, not as full paths.
                var part = PathTools.RemoveBasePath(directory.FullName, BasePath);
                Subfolders.Add(part);
            }
        }

        #endregion
        #endregion
    }
}
