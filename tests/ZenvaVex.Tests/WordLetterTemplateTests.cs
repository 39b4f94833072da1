/*
 * Opens the Word-templates settings panel in a real form, closes and counts any modal dialog that
 * appears while the form shows and paints, and requires both zero dialogs and a valid validation
 * result. It then renders the shipped Arial.docx letter for a saved client and a case whose
 * documents folder is a new temp directory. It reads word/document.xml straight from the resulting
 * package and checks that the client and case values were filled in and that no "%" or "N/A" text
 * remains.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer.Entities;
using Xunit;
using ZenvaVex.Commands;
using ZenvaVex.Forms.SettingsGui.Documents;

namespace ZenvaVex.Tests
{
    /// <summary>The letter template shipped beside the program, as Documentenbeheer > Word-sjablonen and the letter code use it.</summary>
    [Collection("Database")]
    public class WordLetterTemplateTests
    {
        /// <summary>
        /// The fixture parameter is accepted and unused; the Database collection attribute makes
        /// these tests share it and keeps them from running in parallel with others in that
        /// collection.
        /// </summary>
        public WordLetterTemplateTests(DatabaseFixture db) { }

        [Fact]
        public void TheWordTemplatesPageFindsTheShippedLetterAndItFillsEveryField()
        {
            var panel = new WordTemplatesSettings { Size = new System.Drawing.Size(900, 700) };
            var form = new Form { ClientSize = panel.Size };
            form.Controls.Add(panel);
            int messageBoxes = 0;
            // The timer ticks on the UI thread, so it fires only while messages are pumped,
            // including inside a modal dialog's own loop. A dialog raised by the panel is
            // therefore closed and counted, and the test fails instead of hanging.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList copies the matches first, so closing a form does not change
                    // Application.OpenForms while it is being enumerated.
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(open => open != form && open.Modal).ToList())
                    {
                        messageBoxes++;
                        open.Close();
                    }
                };
                timer.Start();
                form.Show();
                panel.Refresh();
                Application.DoEvents();
            }
            var validation = new DataValidation();
            panel.Validate(validation);
            // The form is closed before the assertions, so a failing assertion leaves no window
            // open.
            form.Close();
            Assert.Equal(0, messageBoxes);
            Assert.Equal(DataValidationEnumeration.Valid, validation.Validation);

            var client = new Client { Surname = "Brievenbus", PostalCode = "1234 AB", City = "Gouda" };
            client.Save();
            // A GUID in "N" format gives each run its own folder name without hyphens, and the
            // finally block deletes it recursively.
            string folder = Path.Combine(Path.GetTempPath(), "zv-letter-" + Guid.NewGuid().ToString("N"));
            var c = new Case { Name = "Brievenbus huur", Number = "2026-0015", DocumentsFolder = folder };
            try
            {
                string file = ClientCommands.RenderLetterIntoCaseFolder(Path.Combine(Global.LetterTemplatePath, "Arial.docx"), client, c, DateTime.Now);
                string body;
                // A .docx is an OPC package, so the main document part can be read as XML without
                // opening Word.
                using (Package package = Package.Open(file, FileMode.Open, FileAccess.Read))
                using (var reader = new StreamReader(package.GetPart(new Uri("/word/document.xml", UriKind.Relative)).GetStream()))
                    body = reader.ReadToEnd();
                Assert.Contains(client.CompanyOrPersonFullName, body);
                // Two spaces between postal code and city are expected exactly as rendered.
                Assert.Contains("1234 AB  Gouda", body);
                Assert.Contains("Brievenbus huur", body);
                Assert.DoesNotContain("%", body);
                Assert.DoesNotContain("N/A", body);
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
