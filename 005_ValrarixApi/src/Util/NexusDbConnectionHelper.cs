/*
 * Tests whether the database can be reached. It resolves a data access, opens a connection for the
 * default context and reports whether the connection is open. Both objects are disposed before
 * returning, and any exception is logged as a warning and gives false.
 */
using System;
using System.Data;
using NLog;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Api.Util
{
    public static class NexusDbConnectionHelper
    {
        /// <summary>
        /// Opens a connection to the database of the default context; false when that fails.
        /// </summary>
        public static bool HasConnection()
        {
            try
            {
                using var dataAccess = DI.Resolve<IRagDataAccess>();
                using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext());
                return connection.State == ConnectionState.Open;
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Warn($"No database connection: {e.Message}");
                return false;
            }
        }
    }
}
