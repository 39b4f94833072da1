using System.Collections.Generic;
using System.Linq;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    /// <summary>
    /// The memos of the given clients, one heading per client (as the invoice wizard shows them for
    /// the clients of its concept invoices). Not a wizard report: the caller sets Clients.
    /// </summary>
    public class ClientMemosReport : BaseReport
    {
        public List<Client> Clients { get; set; } = new List<Client>();

        private List<Client> _clientsWithMemo;

        public ClientMemosReport()
        {
            _title = "Memo's van relaties";
        }

        protected override void ReadData()
        {
            _clientsWithMemo = (Clients ?? new List<Client>())
                .Where(client => client != null && !string.IsNullOrWhiteSpace(client.Memo))
                .OrderBy(client => client.CompanyOrPersonFullName)
                .ToList();
        }

        protected override void GenerateDocument()
        {
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            if (_clientsWithMemo.Count == 0)
            {
                _document.Blocks.Add(ReportParagraphs.Standard("Geen van deze relaties heeft een memo."));
                return;
            }
            foreach (var client in _clientsWithMemo)
            {
                _document.Blocks.Add(ReportParagraphs.H1(client.CompanyOrPersonFullName));
                _document.Blocks.Add(ReportParagraphs.Standard(client.Memo));
            }
        }
    }
}
