/*
 * Tests DocumentRenderer against a minimal Word package built in memory. MakeTemplate writes a
 * package whose only part is /word/document.xml, with one paragraph and one run per argument.
 * ProcessDocument or GetDocumentParameters then reads that stream, and BodyOf opens the result
 * again and returns the raw XML text of the same part. Because assertions run against raw XML,
 * rendered text appears with XML escapes. Placeholders are written as %NAME%.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Threading.Tasks;
using CaldeMex.Docx;
using Xunit;

namespace CaldeMex.Docx.Tests
{
    public class DocumentRendererTests
    {
        private const string WordNs = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        /// <summary>
        /// Joins the run texts with closing and opening run tags, so "a", "b" gives two w:r
        /// elements in one w:p; this is how a placeholder split by Word is imitated. The
        /// officeDocument relationship is what lets a reader find the main part.
        /// </summary>
        private static MemoryStream MakeTemplate(params string[] runTexts)
        {
            var stream = new MemoryStream();
            using (Package package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
            {
                PackagePart part = package.CreatePart(new Uri("/word/document.xml", UriKind.Relative),
                    "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml");
                string xml = "<w:document xmlns:w=\"" + WordNs + "\"><w:body><w:p><w:r><w:t>" +
                             string.Join("</w:t></w:r><w:r><w:t>", runTexts) +
                             "</w:t></w:r></w:p></w:body></w:document>";
                byte[] bytes = Encoding.UTF8.GetBytes(xml);
                using (Stream partStream = part.GetStream())
                    partStream.Write(bytes, 0, bytes.Length);
                package.CreateRelationship(part.Uri, TargetMode.Internal,
                    "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument");
            }
            // By this point the using block has closed the package and written its parts into the
            // stream; rewinding lets the renderer read from the start.
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// Reads only the main document part as a string, so checks see markup such as &amp;amp;
        /// rather than decoded text.
        /// </summary>
        private static string BodyOf(Stream docx)
        {
            using (Package package = Package.Open(docx, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(package.GetPart(new Uri("/word/document.xml", UriKind.Relative)).GetStream()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void RendersFieldsFromTheDataSourceAndMarksAMissingOne()
        {
            var data = new DocumentDataSource();
            data["NAAM"] = "Jansen & Zn";
            data["BEDRAG"] = 1250m;

            Stream result = DocumentRenderer.ProcessDocument(MakeTemplate("Beste %NAAM%, bedrag %BEDRAG%, dossier %DOSSIER%."), data);
            string body = BodyOf(result);

            // The ampersand in the value has to come out escaped as &amp; for the part to stay
            // valid XML.
            Assert.Contains("Beste Jansen &amp; Zn,", body);
            Assert.DoesNotContain("%NAAM%", body);
            Assert.DoesNotContain("%BEDRAG%", body);
            // DOSSIER has no entry in the data source, so its placeholder is replaced by the text
            // N/A instead of being left in place.
            Assert.Contains("dossier N/A.", body);
        }

        [Fact]
        public void ListsTheFieldsOfATemplate()
        {
            DocumentDataSource fields = DocumentRenderer.GetDocumentParameters(MakeTemplate("%NAAM% woont in %PLAATS%"));

            Assert.Contains((CaldeMex.Docx.Data.DataItemName)"NAAM", fields.Keys);
            Assert.Contains((CaldeMex.Docx.Data.DataItemName)"PLAATS", fields.Keys);
        }

        [Fact]
        public void FillsTheSameFieldTwiceWhenWordSplitsTheSecondOneOverRuns()
        {
            var data = new DocumentDataSource();
            data["NAAM"] = "Jansen";

            // The second %NAAM% is split over two runs, "%NA" and "AM%"; both occurrences have to
            // be filled.
            string body = BodyOf(DocumentRenderer.ProcessDocument(MakeTemplate("%NAAM% en %NA", "AM%"), data));

            Assert.Contains("Jansen en Jansen", body);
            Assert.DoesNotContain("%NA", body);
        }

        [Fact]
        public void FillsAFieldWhoseValueHoldsItsOwnPlaceholderOnce()
        {
            var data = new DocumentDataSource();
            data["NAAM"] = "Jansen (%naam%)";

            // Rendering runs on a pool thread and Wait is given ten seconds, so a renderer that
            // keeps re-filling the %naam% inside the value fails the test instead of hanging it.
            var render = Task.Run(() => BodyOf(DocumentRenderer.ProcessDocument(MakeTemplate("Beste %NAAM%."), data)));

            Assert.True(render.Wait(TimeSpan.FromSeconds(10)));
            Assert.Contains("Beste Jansen (%naam%).", render.Result);
        }
    }
}
