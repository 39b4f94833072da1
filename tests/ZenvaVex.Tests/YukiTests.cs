/*
 * Creates final invoices through the concept-invoice route and points the office's Yuki settings
 * at an in-process HTTP listener that answers SOAP calls. It then checks what
 * YukiService.DownloadPayments stores. The listener answers Authenticate with a fixed session and
 * every other action with the XML in its public Items field, so the test changes Items between
 * downloads to change the open list the service reads. The first download sees a partly open item
 * and the second sees an empty list, after which the test checks amounts to pay and the stored
 * payment rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.Modules;
using Xunit;

namespace ZenvaVex.Tests
{
    /// <summary>The payments that Program's timer reads from Yuki, against a local stand-in of Yuki's Accounting service.</summary>
    [Collection("Database")]
    public class YukiTests
    {
        public YukiTests(DatabaseFixture db) { }

        /// <summary>
        /// Saves a client and a concept invoice with one fixed amount due in 14 days, then turns it
        /// into a saved non-concept final invoice. It re-reads that invoice by Id, so the caller
        /// gets the stored state including its Number.
        /// </summary>
        private static FinalInvoice NewFinalInvoice(decimal amount)
        {
            var client = new Client { Surname = "Yuki-klant" };
            client.Save();
            var concept = new DebetConceptInvoice { ClientId = client.Id, Date = DateTime.Today, PayWithinDays = 14 };
            concept.AddFixedAmount(Guid.Empty, TurnoverType.FixedAmount, "Vast bedrag", amount, 0M, 0M);
            concept.Save();
            FinalInvoice invoice = Invoice.CreateFinalInvoice(new ConceptInvoice(concept.Id));
            invoice.IsConcept = false;
            invoice.Save();
            return new FinalInvoice(invoice.Id);
        }

        /// <summary>Answers Authenticate and OutstandingDebtorItems with the given items until disposed.</summary>
        private sealed class FakeYuki : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public string Items = string.Empty;
            public string Url { get; }

            public FakeYuki()
            {
                // Binding to port 0 makes the OS pick a free loopback port. The port is read and
                // the socket stopped so that HttpListener can take that port.
                var socket = new TcpListener(IPAddress.Loopback, 0);
                socket.Start();
                int port = ((IPEndPoint)socket.LocalEndpoint).Port;
                socket.Stop();
                // HttpListener prefixes must end in "/"; the same URL is given to the code under
                // test as YukiServiceUrl.
                Url = "http://localhost:" + port + "/ws/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // A background thread does not keep the test process alive if the listener is
                // never closed.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // Closing the listener makes a blocked GetContext throw, and either exception
                    // ends the loop without error.
                    try { context = _listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    string action = context.Request.Headers["SOAPAction"] ?? string.Empty;
                    // A missing SOAPAction header becomes empty and gets the outstanding-items
                    // reply; Items is inserted as raw XML.
                    string result = action.Contains("Authenticate") ? "<AuthenticateResult>sessie-1</AuthenticateResult>"
                        : "<OutstandingDebtorItemsResult><OutstandingDebtorItems>" + Items + "</OutstandingDebtorItems></OutstandingDebtorItemsResult>";
                    string operation = action.Contains("Authenticate") ? "Authenticate" : "OutstandingDebtorItems";
                    byte[] body = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + operation +
                        "Response xmlns=\"http://www.theyukicompany.com/\">" + result + "</" + operation + "Response></soap:Body></soap:Envelope>");
                    context.Response.ContentType = "text/xml";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }

            /// <summary>
            /// Dispose closes the listener, which ends the Serve loop through the exception path
            /// above.
            /// </summary>
            public void Dispose() => _listener.Close();
        }

        [Fact]
        public void PaymentsMadeInYukiAreStoredOnTheirInvoices()
        {
            FinalInvoice invoice = NewFinalInvoice(121M);
            FinalInvoice untouched = NewFinalInvoice(50M);
            using (var yuki = new FakeYuki())
            {
                Configuration.Instance.SetOfficeSetting("YukiServiceUrl", yuki.Url);
                Configuration.Instance.SetOfficeSetting("YukiAccessKey", "sleutel");
                Configuration.Instance.SetOfficeSetting("YukiAdministrationId", "adm-1");

                // Yuki still has 100 of 121 open: 21 has been paid.
                yuki.Items = "<Item><Reference>" + invoice.Number + "</Reference><Description>Factuur " + invoice.Number + "</Description><Amount>121.00</Amount><OpenAmount>100.00</OpenAmount></Item>";
                // Worked case: amount 121 with 100 still open means 121 − 100 = 21 was paid. One
                // payment is stored and AmountToPay drops to 100.
                Assert.Equal(1, YukiService.DownloadPayments());
                Assert.Equal(100M, new FinalInvoice(invoice.Id).AmountToPay);

                // Gone from Yuki's open items since the last reading: paid in full.
                yuki.Items = string.Empty;
                // The item seen earlier is now missing, so the remaining 100 is recorded as paid.
                // The untouched invoice was absent from both readings and is expected to keep its
                // 50, so absence alone does not count as payment.
                Assert.Equal(1, YukiService.DownloadPayments());
                Assert.Equal(0M, new FinalInvoice(invoice.Id).AmountToPay);
                Assert.Equal(50M, new FinalInvoice(untouched.Id).AmountToPay);

                var payments = new PaymentList();
                payments.ReadList(new PaymentFilter { InvoiceId = invoice.Id });
                // The two payments, 21 and 100, add up to the full 121; they are sorted first
                // because the list's order is not assumed.
                Assert.Equal(new[] { 21M, 100M }, payments.Select(p => p.Amount).OrderBy(a => a));
                Assert.All(payments, p => Assert.Equal(PaymentType.Synchronized, p.Type));
            }
        }
    }
}
