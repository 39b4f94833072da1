using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using UriosCommon.BusinessLayer;

namespace UriosCommon.Modules
{
    /// <summary>
    /// Searches the office's Apache Solr index of documents (settings ApacheSolrUrl: the core's
    /// address, ApacheSolrRows: the most documents per search, ApacheSolrUserName/-Password for
    /// basic authentication).
    /// </summary>
    public class SolrService
    {
        private readonly Configuration _configuration;

        public SolrService(Configuration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>Runs a Solr query ("field:words") through the select handler and returns its JSON response.</summary>
        public JObject Search(string query)
        {
            string url = _configuration.GetSettingAsString("ApacheSolrUrl").Trim().TrimEnd('/');
            if (url.Length == 0)
                throw new InvalidOperationException("Er is geen adres van de Apache Solr-server ingesteld.");
            int rows = _configuration.GetSettingAsInteger("ApacheSolrRows", 100);
            var request = (HttpWebRequest)WebRequest.Create(url + "/select?wt=json&q=" + Uri.EscapeDataString(query)
                                                            + "&rows=" + rows.ToString(CultureInfo.InvariantCulture));
            string user = _configuration.GetSettingAsString("ApacheSolrUserName");
            if (user.Length > 0)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(user + ":" + _configuration.GetSettingAsString("ApacheSolrPassword")));
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return JObject.Parse(reader.ReadToEnd());
        }
    }
}
