/*
 * Stores and removes the invoice, specification and reminder templates through a FileController
 * taken from the Autofac container. AddTemplate parses the chosen XML, stores each referenced
 * image file that exists as its own entry under the template key, rewrites the Image Source
 * attributes to those names and stores the rewritten XML; DeleteTemplate removes both kinds of
 * entry. Both then clear the matching static template file on the command classes. The
 * Check*Template methods test a chosen file's text and let the user accept a file that fails the
 * test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Forms;

using Autofac;

using Ookii.Dialogs.WinForms;

using Ixmemex.DataControllers.FileControllers;
using Ixmemex.DataModels.FileModels;

using Norlania.Library.DataTypes;
using Norlania.Library;

using UriosCommon;

using ZenvaVex.Commands;

namespace ZenvaVex.Forms.SettingsGui
{
    class TemplateLayoutSettings
    {
        /// <summary>
        /// Set by CheckTemplateExist and AddTemplate and cleared by DeleteTemplate; Exists reports
        /// whether it is set.
        /// </summary>
        private FileDataModel _personalizedFileModel;
        private FileController _fileController = UriosCommon.GlobalMethods.AutofacContainer.Resolve<FileController>();

        #region Public Methods
        public TemplateLayoutSettings() { }

        public void DeleteTemplate(string fileKey)
        {
            _fileController.DeleteFileContent(fileKey);
            // Removes every image entry GetImageDataModels stored for this template, e.g.
            // "InvoiceTemplateImage_0logo.png".
            _fileController.DeleteFileContentWhereKeyStartsWith($"{fileKey}Image_");
            _personalizedFileModel = null;
            RefreshTemplateFile(fileKey);
        }

        public void AddTemplate(string fileKey, string fileName)
        {
            // GetImageDataModels runs first, stores nothing itself and returns the rewritten XML
            // through fileContent, so the images are written before the template that refers to
            // them.
            _fileController.InsertOrUpdateFileContent(GetImageDataModels(fileName, fileKey, out byte[] fileContent));
            // Stores the rewritten XML, not the original file bytes.
            _personalizedFileModel = _fileController.InsertOrUpdateFileContent(fileKey, fileContent);
            RefreshTemplateFile(fileKey);
        }

        public bool CheckTemplateExist(string fileKey)
        {
            _personalizedFileModel = _fileController.GetModel(fileKey);
            return Exists;
        }

        public bool Exists => _personalizedFileModel != null;

        public bool CheckInvoiceTemplate(string fileName)
        {
            string messageStrina = "Weet u zeker dat u het juiste bestand heeft geselecteerd? Dit is geen geldig declaratiesjabloon.";
            // Each list becomes one group for StringTools.ConjunctsBuilder; here the reminder
            // placeholders carry the "NOT " prefix, while the reminder check negates the invoice
            // ones instead.
            IEnumerable<IEnumerable<StringTools.Disjunct>> conjuncts =
                    StringTools.ConjunctsBuilder(new List<string> { "ReportHead" },
                                                 new List<string> { "[%letter.address%]", "[%brief.adres%]" },
                                                 new List<string> { "[%invoice.number%]", "[%declaratie.nummer%]" },
                                                 new List<string> { "NOT [%reminder." },
                                                 new List<string> { "NOT [%herinnering." });

            return CheckTemplate(fileName, conjuncts, messageStrina);
        }

        public bool CheckSpecificationTemplate(string fileName)
        {
            string messageStrina = "Weet u zeker dat u het juiste bestand heeft geselecteerd? Dit is geen geldig specificatiesjabloon.";
            // Requires a specification word in place of the address and invoice-number
            // placeholders.
            IEnumerable<IEnumerable<StringTools.Disjunct>> conjuncts =
                    StringTools.ConjunctsBuilder(new List<string> { "ReportHead" },
                                                 new List<string> { "specification", "specificatie" },
                                                 new List<string> { "NOT [%reminder." },
                                                 new List<string> { "NOT [%herinnering." });

            return CheckTemplate(fileName, conjuncts, messageStrina);
        }

        public bool CheckReminderTemplate(string fileName)
        {
            string messageStrina = "Weet u zeker dat u het juiste bestand heeft geselecteerd? Dit is geen geldig herinneringsjabloon.";
            IEnumerable<IEnumerable<StringTools.Disjunct>> conjuncts =
                    StringTools.ConjunctsBuilder(new List<string> { "ReportHead" },
                                                 new List<string> { "[%letter.address%]", "[%brief.adres%]" },
                                                 new List<string> { "NOT [%invoice." },
                                                 new List<string> { "NOT [%declaratie." });

            return CheckTemplate(fileName, conjuncts, messageStrina);
        }
        #endregion

        #region Private Methods
        private IEnumerable<FileDataModel> GetImageDataModels(string xmlTemplateFileName, string fileKey, out byte[] fileContent)
        {
            var fileDataModels = new List<FileDataModel>();
            string basePath = Path.GetDirectoryName(xmlTemplateFileName);

            XmlDocument xmlDocument = new XmlDocument();
            // Stops the load from fetching external resources, such as DTDs, that the template
            // refers to.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(xmlTemplateFileName);

            // The navigator works on the editable document, so SetValue below changes the
            // XmlDocument itself.
            var nodes = xmlDocument.CreateNavigator().Select("//Image/@Source");
            var fileNames = new List<string>();
            // i counts the distinct stored images and equals each path's index in fileNames.
            int i = 0;
            string fileKeyCurrent = string.Empty;
            while (nodes.MoveNext())
            {
                string filePath = nodes.Current.ToString();
                if (!Path.IsPathRooted(filePath))
                {
                    // Relative sources resolve against the template's own folder.
                    filePath = Path.Combine(basePath, filePath);
                }
                // eliminate relative path parts (./, ../)
                filePath = Path.GetFullPath(new Uri(filePath).LocalPath);

                // Missing files keep their original Source and are not stored.
                if (File.Exists(filePath))
                {
                    if (!fileNames.Contains(filePath))
                    {
                        // E.g. fileKey "InvoiceTemplate" and a first image logo.png give
                        // "0logo.png", which is stored as "InvoiceTemplateImage_0logo.png"; the
                        // index keeps same-named files from different folders apart.
                        fileKeyCurrent = $"{i}{Path.GetFileName(filePath)}";
                        string key = $"{fileKey}Image_{fileKeyCurrent}";

                        fileNames.Add(filePath);
                        fileDataModels.Add(new FileDataModel { Key = key, FileContent = PathTools.GetFileBytes(filePath) });
                        i++;
                    }
                    else
                    {
                        // A repeated path reuses its first index, so both attributes point to one
                        // stored entry.
                        fileKeyCurrent = $"{fileNames.IndexOf(filePath)}{Path.GetFileName(filePath)}";
                    }
                    nodes.Current.SetValue(fileKeyCurrent);
                }
            }

            // The rewritten document, not the file on disk, becomes the template content.
            fileContent = Encoding.UTF8.GetBytes(xmlDocument.OuterXml);
            return fileDataModels;
        }

        private void RefreshTemplateFile(string fileKey)
        {
            // Only these three exact keys clear anything; any other key is ignored.
            switch (fileKey)
            {
                case "InvoiceTemplate":
                    InvoiceCommands.InvoiceTemplateFile = null;
                    break;

                case "SpecificationTemplate":
                    InvoiceCommands.SpecificationTemplateFile = null;
                    break;

                case "ReminderTemplate":
                    ReminderCommands.ReminderTemplateFile = null;
                    break;
                default:
                    break;
            }
        }

        private bool CheckTemplate(string fileName, IEnumerable<IEnumerable<StringTools.Disjunct>> conjuncts, string message)
        {
            string content = File.ReadAllText(fileName);
            if (!StringTools.ContainsConjuncts(content, conjuncts))
            {
                // Answering Yes accepts a file that failed the test; only No returns false.
                if (MessageBox.Show(message, "Dit is geen geldig sjabloon.", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Adds nothing to its base node class beyond an empty constructor.
    /// </summary>
    public class CombinedTreeNode : VS2005ToolBox.ToolBox.VSTreeNode
    {
        #region Constructors (1)

        public CombinedTreeNode()
        {
        }

        #endregion Constructors
    }
}
