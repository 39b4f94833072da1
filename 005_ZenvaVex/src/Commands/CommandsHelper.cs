using System;
using System.Collections.Generic;
using System.IO;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.Commands.LetterSendingMethods;
using ZenvaVex.Forms.PrintPreviewGui;

namespace ZenvaVex.Commands
{
    /// <summary>What making invoices and reminders final shares: the PDF copies beside sending.</summary>
    internal static class CommandsHelper
    {
        /// <summary>Whether sending already wrote the letter as PDF into folder (PDF and e-mail sending do).</summary>
        public static bool IsPdfAlreadyCreated(SendingMethod sendingMethod, string folder)
        {
            return sendingMethod is SaveAsPdf saveAsPdf && !string.IsNullOrEmpty(saveAsPdf.OutputFile) && !string.IsNullOrEmpty(folder)
                   && string.Equals(Path.GetFullPath(Path.GetDirectoryName(saveAsPdf.OutputFile)).TrimEnd(Path.DirectorySeparatorChar),
                                    Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>When the user asked for it, writes the letter as PDF into the chosen subfolder of the folder of each of its cases.</summary>
        public static void SavePdfInCaseFolder(MakingFinalPanel options, IEnumerable<Guid> caseIds, ILetterObject document)
        {
            if (!options.IsSavePdfInCaseFolder || caseIds == null)
                return;
            foreach (Guid caseId in caseIds)
            {
                string caseFolder = new Case(caseId).DocumentsFolder;
                if (string.IsNullOrWhiteSpace(caseFolder))
                    continue;
                string folder = string.IsNullOrEmpty(options.PdfCaseSubFolder) ? caseFolder : Path.Combine(caseFolder, options.PdfCaseSubFolder);
                Directory.CreateDirectory(folder);
                new SaveAsPdf { Document = document, OutputFolder = folder, SaveSendOrPrintSpecification = options.IsPrintSpecificationChecked }.Send();
            }
        }
    }
}
