using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MideNia.ViewModels;
using Microsoft.Office.Interop.Outlook;
using Norlania.DataAccess.DataCommands;
using UriosCommon;

namespace OutlookAddInHost
{
    /// <summary>
    /// Does the host's part for the Outlook add-in's view model, as Outlook would: hands it the
    /// selected mail, takes the first case it finds for the mail's addresses and saves the mail and
    /// its attachments into the chosen subfolders of that case's folder.
    /// Usage: OutlookAddInHost CONFIG.xml SENDER-ADDRESS SUBJECT [ATTACHMENT-FILE ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Gebruik: OutlookAddInHost CONFIG.xml AFZENDER ONDERWERP [BIJLAGE ...]");
                return 2;
            }
            LocalConfig.Instance.ConfigFile = args[0];
            LocalConfig.Instance.Init(DataCommandFactory.Instance);

            var mail = new MailItem { SenderEmailAddress = args[1], SenderName = args[1], Subject = args[2], ReceivedTime = DateTime.Now };
            foreach (string file in args.Skip(3))
                mail.Attachments.Add(new Attachment(Path.GetFileName(file), File.ReadAllBytes(file)));

            var viewModel = new SaveEmailViewModel(new List<MailItem> { mail });
            viewModel.SelectedCase = viewModel.CasesForEmails.FirstOrDefault(c => c.IsVisible);
            if (viewModel.SelectedCase == null)
            {
                Console.Error.WriteLine("Geen dossier gevonden voor " + args[1] + ".");
                return 1;
            }
            foreach (string saved in SaveToCaseFolder(viewModel, mail))
                Console.WriteLine(saved);
            return 0;
        }

        /// <summary>The chosen mail into SelectedSubfolder, each attachment into its own subfolder; returns the files written.</summary>
        public static List<string> SaveToCaseFolder(SaveEmailViewModel viewModel, MailItem mail)
        {
            string caseFolder = viewModel.SelectedCase.Value.DocumentsFolder;
            var saved = new List<string> { Path.Combine(caseFolder, viewModel.SelectedSubfolder ?? string.Empty, viewModel.FileName) };
            Directory.CreateDirectory(Path.GetDirectoryName(saved[0]));
            mail.SaveAs(saved[0], OlSaveAsType.olMSG);
            foreach (AttachmentDTO attachment in viewModel.Attachments)
            {
                string file = Path.Combine(caseFolder, attachment.SelectedSubfolder ?? string.Empty, attachment.Path);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                attachment.Value.SaveAsFile(file);
                saved.Add(file);
            }
            return saved;
        }
    }
}
