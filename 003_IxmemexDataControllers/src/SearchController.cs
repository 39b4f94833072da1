/*
 * Runs a full-text search through Solr and turns the hits into search result lines with the case
 * number, name and folder of each file. The filter has to be a SearchFilter; any other filter, or
 * a blank expression, gives an empty model. GetLastModifiedServerTime returns a fixed date, so the
 * base class reuses any earlier result for the same expression until the cache is cleared, and
 * _relatedTables is never read. Matching cases are loaded in one query, and each hit on the
 * requested page is then paired with its case in memory.
 */
using System;
using UriosCommon.BusinessLayer;
using Ixmemex.DataModels;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UriosCommon.Modules;
using System.Linq;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.BusinessLayer.Entities;
using Norlania.Library.DataStructure;
using UriosCommon.DatabaseLayer.DataFilters;
using Norlania.Library.DataTypes;
using System.IO;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace Ixmemex.DataControllers
{
    public class SearchController : ReadDataController
    {
        protected override DataModelCache GetModel(IDataFilter dataFilter)
        {
            var filter = dataFilter as SearchFilter;

            //The cache is filled with the results of the search.
            var resultModel = new GridDataModel();
            DataModelCache cache = new DataModelCache
            {
                LastModifiedServerTime = DateTime.Now,
                WhereStatement = dataFilter?.GetWhereString(),
                DataModel = resultModel
            };

            // A null filter, a filter of another type or a blank expression returns the empty
            // model, which is still cached under its where string.
            if (string.IsNullOrWhiteSpace(filter?.SearchExpression))
            {
                return cache;
            }

            SolrService solrService = new SolrService(Configuration.Instance);
            // The query is the configured field name, a colon and the expression exactly as the
            // user typed it.
            string fileContentFieldname = Configuration.Instance.GetSettingAsString("ApacheSolrFileContentField");
            // Do search via API
            JObject json = solrService.Search($"{fileContentFieldname}:{filter.SearchExpression}");

            var list = FromJsonSearchResultToSearchResultLineDataModel(json);
            foreach (var item in list)
            {
                resultModel.Add(item.Id, item);
            }

            return cache;
        }

        protected override DateTime GetLastModifiedServerTime()
        {
            // A constant earlier than any cache stamp makes every cached search count as fresh,
            // and CleanCache with this date removes nothing.
            return new DateTime(2000, 1, 1);
        }

        private List<SearchResultLineDataModel> FromJsonSearchResultToSearchResultLineDataModel(JObject json)
        {
            var result = new List<SearchResultLineDataModel>();

            // Get metadata: # results found
            int numFound = json.SelectToken("response").Value<int>("numFound");
            // Get metadata: start
            int start = json.SelectToken("response").Value<int>("start");
            // Get metadata: rows
            int rows = json.SelectToken("responseHeader.params").Value<int>("rows");

            // The JSONPath matches this field at any depth, so case ids are taken from every
            // document in the response.
            var tokens = json.SelectTokens("$..ixmemex_case_id");

            Set<Guid> caseIds = new Set<Guid>();
            foreach (JToken jToken in tokens)
            {
                string caseIdUnformatted = null;
                // The field may be a string or an array, in which case only its first element is
                // used; empty arrays and other token types are skipped.
                if (jToken.Type == JTokenType.String)
                {
                    caseIdUnformatted = jToken.Value<string>();
                }
                else if (jToken.Type == JTokenType.Array)
                {
                    if (!jToken.HasValues) continue;
                    caseIdUnformatted = jToken.First.Value<string>();
                }
                else
                {
                    continue;
                }
                Guid caseId = caseIdUnformatted.StringToGuid();
                caseIds.Add(caseId);
            }
            caseIds.Remove(Guid.Empty);

            //Get all cases 
            CaseList caseList = new CaseList();
            // One query for all referenced cases avoids a database round trip per hit.
            caseList.ReadList(new CaseFilter { CaseIds = caseIds });

            // With start 0, rows 10 and numFound 3, the bound numFound - start is 3, so i runs
            // over 0, 1 and 2.
            for (int i = start; i < start + rows && i < numFound - start; i++)
            {
                JToken token = json.SelectToken($"response.docs[{i}]");

                Guid caseId = JsonTools.GetFirstValue<string>(token, "ixmemex_case_id").StringToGuid();
                // A hit whose case is not in the list gets null here, leaving its name, number and
                // folder empty.
                Case searchCase = caseList.SingleOrDefault(c => c.Id == caseId);
                string caseName = searchCase?.Name ?? string.Empty;
                string caseNumber = searchCase?.Number ?? string.Empty;
                string caseFolder = searchCase?.DocumentsFolder ?? string.Empty;

                string idPath = token.Value<string>("id");
                // The Solr document id is treated as a file path; name, extension, directory and
                // last write time all come from FileInfo on this machine.
                FileInfo f = new FileInfo(idPath);
                string filename = f.Name;
                string filetype = f.Extension.ToUpper().RemoveStart(".");

                // The folder shown is the file's directory passed through RemoveStart with the
                // case's documents folder and then a backslash; with no case found, caseFolder is
                // empty.
                string folder = f.DirectoryName.RemoveStart(caseFolder).RemoveStart(@"\");
                var lastModified = f.LastWriteTime;

                var searchResultLine = new SearchResultLineDataModel
                {
                    CaseId = caseId,
                    CaseNumber = caseNumber,
                    CaseName = caseName,
                    FileName = filename,
                    FileType = filetype,
                    Folder = folder,
                    FullPath = idPath,
                    LastModified = lastModified
                };
                result.Add(searchResultLine);
            }

            return result;
        }
    }
}
