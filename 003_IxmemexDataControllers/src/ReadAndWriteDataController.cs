/*
 * Adds insert and update to the cached read controller. Each write takes the same lock as
 * GetDataModel, empties the whole cache, and then runs the subclass's insert or update, retrying
 * on connection errors.
 */
using System;
using System.Threading;
using Norlania.DataAccess.DataCommands;
using Ixmemex.DataModels;

namespace Ixmemex.DataControllers
{
    public abstract class ReadAndWriteDataController : ReadDataController
    {
        protected abstract void InsertModel(IDataModel model);
        protected abstract void UpdateModel(IDataModel model);

        public void InsertDataModel(IDataModel dataModel)
        {
            WriteModelWithRetry(InsertModel, dataModel);
        }

        public void UpdateDataModel(IDataModel dataModel)
        {
            WriteModelWithRetry(UpdateModel, dataModel);
        }

        protected void WriteModelWithRetry(Action<IDataModel> insertOrUpdateAction, IDataModel dataModel)
        {
            Exception firstException = null;
            lock (_getDataLock)
            {
                // Clearing before the write makes the next GetDataModel reload from the database
                // rather than return a model read before this change, even when the write fails.
                CleanCache();
                for (int i = 0; i < _maxRetries; i++)
                {
                    try
                    {
                        insertOrUpdateAction(dataModel);
                        return;
                    }
                    catch (Exception e) when (e.IsConnectionException())
                    {
                        firstException = firstException ?? e;
                        Thread.Sleep(_sleepBetweenRetries);
                    }
                }
                // Only connection exceptions are retried, up to _maxRetries attempts with a pause
                // after each failure; after the last one the first such exception is rethrown,
                // while any other exception propagates at once.
                throw firstException;
            }
        }
    }
}
