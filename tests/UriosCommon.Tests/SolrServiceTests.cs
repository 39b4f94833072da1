/*
 * Checks that the Solr search sends its request to the configured core's select handler and parses
 * the JSON reply. A local HttpListener stands in for the server, answers one request on a
 * background task, and returns the path and query it received, so the test can compare them with
 * the expected URL.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UriosCommon.BusinessLayer;
using UriosCommon.Modules;
using Xunit;

namespace UriosCommon.Tests
{
    [Collection("Database")]
    public class SolrServiceTests
    {
        public SolrServiceTests(DatabaseFixture db) { }

        [Fact]
        public void SearchAsksTheSelectHandlerAndReadsItsJson()
        {
            // Binding to port 0 lets the system pick a free port, and the listener is stopped at
            // once so HttpListener can use that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string prefix = "http://127.0.0.1:" + port + "/solr/docs/";
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(prefix);
                server.Start();
                // GetContext blocks until the search call arrives, so this answer runs on its own
                // task while the test thread makes the request.
                Task<string> served = Task.Run(() =>
                {
                    HttpListenerContext context = server.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes("{\"response\":{\"numFound\":1,\"start\":0,\"docs\":[{\"ixmemex_case_id\":\"x\"}]}}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return context.Request.Url.PathAndQuery;
                });

                Configuration.Instance.SetOfficeSetting("ApacheSolrUrl", prefix);
                Configuration.Instance.SetOfficeSetting("ApacheSolrRows", 25);
                JObject json = new SolrService(Configuration.Instance).Search("content:huur opzegging");

                Assert.Equal(1, json.SelectToken("response").Value<int>("numFound"));
                // served.Result waits for the task. The expected URL shows the query escaped, with
                // the colon as %3A and the space as %20, and the rows setting appended.
                Assert.Equal("/solr/docs/select?wt=json&q=content%3Ahuur%20opzegging&rows=25", served.Result);
            }
        }
    }
}
