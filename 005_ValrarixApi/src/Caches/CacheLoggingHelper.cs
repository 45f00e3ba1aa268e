/*
 * Writes optional progress messages for cache loading through the NLog logger resolved from DI,
 * covering the start of initialization, the end of the database query, the end of mapping rows to
 * models, and elapsed time per cache and for all caches. Every method returns at once unless the
 * "Caches:AdvancedLogging" setting is true. Overloads differ only in which context values
 * (product, dossier type, query text, row or item counts) they add to the message.
 */
using Valrarix.Api.Helpers;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using System;
using Valrarix.DataTransfer.Enums;
using NLog;

namespace Valrarix.Api.Caches
{
	public static class CacheLoggingHelper
	{
        /// <summary>
        /// Read once, when the class is first used, so a changed setting takes effect only after
        /// the process restarts.
        /// </summary>
        private static readonly bool AdvancedCacheLogging = AppSettingsReader.GetBoolValue("Caches:AdvancedLogging");

        /// <summary>
        /// This overload logs the query text instead of a row count. Each message starts with a
        /// line break and indentation so every entry begins on its own line in the log.
        /// </summary>
        public static void LogCacheInit(string cacheName, RagProduct ragProduct, string query)
		{
            if(!AdvancedCacheLogging)
                return;

            string message = $"{Environment.NewLine}   {cacheName} | Started initializing" +
                $" | RagProduct = {ragProduct}" +
                $" | Query = {query}";

            DI.Resolve<NLog.ILogger>().Info(message);
        }

        /// <summary>
        /// Despite its "Started initializing" wording, this overload also carries the number of
        /// affected rows, so the caller must already have that count when logging the start.
        /// </summary>
        public static void LogCacheInit(string cacheName, long rowsAffected, RagProduct ragProduct, DossierType dossierType)
        {
            if (!AdvancedCacheLogging)
                return;

            string message = $"{Environment.NewLine}   {cacheName} | Started initializing" +
                $" | RagProduct = {ragProduct}" +
                $" | DossierType = {dossierType}" +
                $" | Numbers of db rows affected: {rowsAffected}";
            DI.Resolve<NLog.ILogger>().Info(message);
        }

        public static void LogCacheInit(string cacheName, long rowsAffected)
        {
            if (!AdvancedCacheLogging)
                return;

            string message = $"{Environment.NewLine}   {cacheName} | Started initializing" +
                $" | Numbers of db rows affected: {rowsAffected}";
            DI.Resolve<NLog.ILogger>().Info(message);
        }

        /// <summary>
        /// The message reports "Finished db query"; rowsAffected is printed unchanged, so a zero or
        /// negative value appears as given.
        /// </summary>
        public static void LogCacheDbProgress(string cacheName, long rowsAffected, RagProduct ragProduct, DossierType dossierType)
        {
            if (!AdvancedCacheLogging)
                return;

            string message = $"{Environment.NewLine}   {cacheName} | Finished db query" +
                $" | RagProduct = {ragProduct}" +
                $" | DossierType = {dossierType}" +
                $" | Affected rows: {rowsAffected}";
                DI.Resolve<NLog.ILogger>().Info(message);
        }

        public static void LogCacheDbProgress(string cacheName, long rowsAffected)
        {
            if (!AdvancedCacheLogging)
                return;

            string message = $"{Environment.NewLine}   {cacheName} | Finished db query" +
                $" | Affected rows: {rowsAffected}";
            DI.Resolve<NLog.ILogger>().Info(message);
        }

        /// <summary>
        /// Unlike the dossier-type overload, this one identifies the query by its text, which is
        /// written to the log in full.
        /// </summary>
        public static void LogCacheDbProgress(string cacheName, long rowsAffected, RagProduct ragProduct, string query)
        {
            if (!AdvancedCacheLogging)
                return;

            string message = $"{Environment.NewLine}   {cacheName} | Finished db query" +
                $" | RagProduct = {ragProduct}" +
                $" | Query = {query}" +
                $" | Affected rows: {rowsAffected}";
            DI.Resolve<NLog.ILogger>().Info(message);
        }

        /// <summary>
        /// Logs the number of mapped models, a value separate from the row count logged by
        /// LogCacheDbProgress for the same cache name.
        /// </summary>
        public static void LogCacheDbRowsToModelProgress(string cacheName, long items, RagProduct ragProduct, DossierType dossierType)
        {
            if (!AdvancedCacheLogging)
                return;

            string message = $"{Environment.NewLine}   {cacheName} | Finished mapping db query results to models" +
                $" | RagProduct = {ragProduct}" +
                $" | DossierType = {dossierType}" +
                $" | Number of items: {items}";
            DI.Resolve<NLog.ILogger>().Info(message);
        }

        /// <summary>
        /// Uses four spaces of indentation after the line break, one more than the init and query
        /// messages.
        /// </summary>
        public static void LogCacheDbRowsToModelProgress(string cacheName, long items)
        {
            if (!AdvancedCacheLogging)
                return;

            string message = $"{Environment.NewLine}    {cacheName} | Finished mapping db query results to models" +
                $" | Number of items: {items}";
            DI.Resolve<NLog.ILogger>().Info(message);
        }

        public static void LogCacheDbRowsToModelProgress(string cacheName, long items, string query)
        {
            if (!AdvancedCacheLogging)
                return;

            string message = $"{Environment.NewLine}    {cacheName} | Finished mapping db query results to models" +
                $" | Query = {query}" +
                $" | Number of items: {items}";
            DI.Resolve<NLog.ILogger>().Info(message);
        }

        /// <summary>
        /// elapsedMs is written exactly as passed and labelled as milliseconds; no timing is
        /// measured here.
        /// </summary>
        public static void LogElapsedTimeCacheInit(string cacheName, long elapsedMs)
        {
            if (!AdvancedCacheLogging)
                return;

            string message = $"{Environment.NewLine}   {cacheName} | [OK] Finished initializing" +
                $" | Elapsed time: {elapsedMs} ms";
            DI.Resolve<NLog.ILogger>().Info(message);
        }

        /// <summary>
        /// Takes no cache name, since it reports the total time for initializing all caches.
        /// </summary>
        public static void LogAllCachesInit(long elapsedMs)
        {
            if (!AdvancedCacheLogging)
                return;

            string message = $"{Environment.NewLine}   [OK] Finished initializing all caches" +
                $" | Elapsed time: {elapsedMs} ms";
            DI.Resolve<NLog.ILogger>().Info(message);
        }
	}
}
