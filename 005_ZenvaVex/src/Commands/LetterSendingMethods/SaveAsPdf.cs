/*
 * Writes the document's printable pages to one PDF file in OutputFolder and exposes its path
 * through OutputFile. Send shows an on-top progress message while PdfFacade builds the file, then
 * stores the facade's output path. Subclasses set OutputFolder first, call this Send, then read
 * OutputFile.
 */
using System;
using System.IO;
using Norlania.GUI;
using Norlania.Library;
using Norlania.Library.DataTypes;
using Norlania.Library.Printing;
using UriosCommon.BusinessLayer;
using UriosCommon.DatabaseLayer;
using Enumerations = UriosCommon.DatabaseLayer.Enumerations;

#nullable enable
namespace ZenvaVex.Commands.LetterSendingMethods
{
    internal class SaveAsPdf : SendingMethod
    {
        public override Enumerations.SendingMethodType DbValue { get; } = Enumerations.SendingMethodType.OPGESLAGEN_ALS_PDF;
        public string? OutputFolder;
        private string? _outputFile;

        public override void Send()
        {
            var informUser = new OnTopProgressMessage { Text = "Bezig pdf-bestand te genereren . . ." };
            informUser.Show();

            var pdfFacade = new PdfFacade
            {
                FileName = GetFileName(),
                OutputFolder = OutputFolder,
                PrintableDocuments = PrintableDocuments,
                UsePdfBackground = true
            };

            pdfFacade.CreatePdfFile(informUser);

            informUser.Close();

            _outputFile = pdfFacade.OutputFile;
        }
        /// <summary>
        /// Picks a file name not yet present in OutputFolder: dots are removed from
        /// CreateOutputFileName's result, then a counter is appended until the name is free. If
        /// "1042 Acme.pdf" and "1042 Acme 1.pdf" exist, the result is "1042 Acme 2.pdf".
        /// </summary>
        private string GetFileName()
        {
            string fileName = CreateOutputFileName().Replace(".", string.Empty);
            string completeName = fileName + ".pdf";
            int i = 0;

            while (File.Exists(PathTools.Combine(OutputFolder, completeName)))
            {
                i++;
                completeName = $"{fileName} {i}{".pdf"}";
            }

            return completeName;
        }

        public string? OutputFile => _outputFile;
    }
}
