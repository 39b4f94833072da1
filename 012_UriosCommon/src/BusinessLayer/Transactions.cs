using System;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer
{
    internal static class Transactions
    {
        /// <summary>Runs the work in a database transaction: committed when it ends, rolled back when it throws (the exception goes on).</summary>
        public static void Run(Action work)
        {
            DataCommandFactory factory = DataCommandFactory.Instance;
            factory.BeginTransaction();
            try
            {
                work();
                factory.CommitTransaction();
            }
            catch
            {
                factory.RollbackTransaction();
                throw;
            }
        }
    }
}
