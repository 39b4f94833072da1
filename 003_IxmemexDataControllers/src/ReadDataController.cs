/*
 * Base for read-only controllers that return an IDataModel per filter and keep one cached result
 * per where string. GetDataModel holds a shared lock while it looks the filter up in Cache and
 * asks the database for the newest LastModifiedTime across the subclass's _relatedTables. A cached
 * entry is reused only when it was stamped after that time. Otherwise stale entries are dropped,
 * the subclass's GetModel runs with connection retries, and its result replaces any entry with the
 * same where string. Config must be set before any database call, because every command factory is
 * initialised from it.
 */
using UriosCommon.DatabaseLayer.DataFilters;
using Ixmemex.DataModels;
using Norlania.DataAccess.DataCommands;
using System.Threading;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Norlania.DataAccess.AbstractClasses;
using System.Linq;
using UriosCommon;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace Ixmemex.DataControllers
{
    public abstract class ReadDataController
    {
        protected const int _maxRetries = 3;
        /// <summary>
        /// _maxRetries counts attempts in total; _sleepBetweenRetries is in milliseconds, as passed
        /// to Thread.Sleep.
        /// </summary>
        protected const int _sleepBetweenRetries = 1000;

        /// <summary>
        /// Subclasses read the model for the filter and stamp it with a server time and the where
        /// string; caching and retries are done here.
        /// </summary>
        protected abstract DataModelCache GetModel(IDataFilter dataFilter);

        public LocalConfig Config { get; set; }
        public List<DataModelCache> Cache { get; }
        protected object _getDataLock = new object();
        /// <summary>
        /// Subclasses add the tables whose LastModifiedTime columns decide freshness; if the list
        /// stays empty, GetLastModifiedServerTime throws.
        /// </summary>
        protected List<string> _relatedTables = new List<string>();

        public ReadDataController()
        {
            Cache = new List<DataModelCache>();
        }

        public IDataModel GetDataModel(IDataFilter dataFilter)
        {
            lock (_getDataLock)
            {
                //Timer to checkout where the time is spent.
                Stopwatch timeChecker = Stopwatch.StartNew();

                DataModelCache cache = GetFromCache(dataFilter);
                DateTime lastModifiedServerTime = GetLastModifiedServerTime();
                // The cache must be strictly newer: an entry stamped 10:00 with the latest table
                // change also at 10:00 is reloaded. A server time of DateTime.MinValue never
                // counts as fresh.
                if (cache != null && cache.LastModifiedServerTime > lastModifiedServerTime && lastModifiedServerTime != DateTime.MinValue)
                {
                    return cache.DataModel;
                }

                // Drops every entry stamped before the latest change, not just this filter's, so
                // other filters reload on their next call too.
                CleanCache(lastModifiedServerTime);
                timeChecker.Stop();
                timeChecker.Restart();

                DataModelCache dataModelCache = GetModelWithRetry(dataFilter);
                timeChecker.Stop();
                timeChecker.Restart();

                AddToCache(dataModelCache);
                timeChecker.Stop();
                return dataModelCache.DataModel;
            }
        }

        protected virtual DateTime GetLastModifiedServerTime()
        {
            if(_relatedTables == null || _relatedTables.Count == 0)
            {
                throw new InvalidOperationException("DataController: _relatedTables is not set");
            }

            ConcurrentBag<DateTime> lastTimes = new ConcurrentBag<DateTime>();
            // Each table is queried in parallel on its own command; ConcurrentBag collects the
            // results across threads and Max picks the latest, e.g. 09:00, 11:30 and 10:15 give
            // 11:30.
            Parallel.ForEach(_relatedTables, tableName =>
            {
                lastTimes.Add(GetLastModifiedServerTime(tableName));
            });

            return lastTimes.Max();
        }

        private DateTime GetLastModifiedServerTime(string table)
        {
            using (IDbSelectCommand cmd = (IDbSelectCommand)GetDataCommandFactory().GetSelectDataCommand())
            {
                cmd.TableName = table;
                // The column read is the table name plus LastModifiedTime, e.g.
                // ContactPersonsLastModifiedTime for ContactPersons.
                cmd.AddMax(table + "LastModifiedTime");

                return cmd.ReadScalarAsDateTime();
            }
        }

        protected DataCommandFactory GetDataCommandFactory()
        {
            DataCommandFactory dcf = new DataCommandFactory();
            // A new factory is built for each call; with Config null this line throws a
            // NullReferenceException.
            Config.Init(dcf);
            return dcf;
        }

        protected DataModelCache GetFromCache(IDataFilter dataFilter)
        {
            // A null filter gives a null where string, which matches an entry stored with a null
            // WhereStatement.
            return GetFromCache(dataFilter?.GetWhereString());
        }

        protected DataModelCache GetFromCache(string whereStatement)
        {
            return Cache.FirstOrDefault(c => String.Equals(c.WhereStatement, whereStatement));
        }

        protected void CleanCache(DateTime lastModifiedServerTime)
        {
            Cache.RemoveAll(c => c.LastModifiedServerTime < lastModifiedServerTime);
        }

        public void CleanCache()
        {
            Cache.Clear();
        }

        protected void AddToCache(DataModelCache cache)
        {
            Stopwatch timeChecker = Stopwatch.StartNew();
            DataModelCache cachedItem = GetFromCache(cache.WhereStatement);
            // An existing entry with a later local time is kept, so a result read earlier does not
            // replace one read later.
            if (cachedItem != null && cachedItem.LastModifiedLocalTime > cache.LastModifiedLocalTime) return;
            if (cachedItem != null) Cache.Remove(cachedItem);
            Cache.Add(cache);
            timeChecker.Stop();
        }

        protected DataModelCache GetModelWithRetry(IDataFilter filter)
        {
            Exception firstException = null;
            for (int i = 0; i < _maxRetries; i++)
            {
                try
                {
                    // Not locked here; GetDataModel already holds _getDataLock while calling this.
                    return GetModel(filter);
                }
                catch (Exception e) when (e.IsConnectionException())
                {
                    firstException = firstException ?? e;
                    Thread.Sleep(_sleepBetweenRetries);
                }
            }
            throw firstException;
        }
    }
}
