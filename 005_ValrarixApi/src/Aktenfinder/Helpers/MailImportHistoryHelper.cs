/*
 * Records mail imports and each user's last checked mail date in shared database tables, alongside
 * cache services resolved from the container. CreateMailImportHistoryEntries inserts a MailItem
 * row only when none exists for the given key. It then adds a MailItemImportInfo row linking that
 * mail to a product and a history entry, with both inserts in one transaction.
 * UpdateLastCheckedMailDate reads the cached date first, then writes the cache and the
 * MailImportHistory table together. It inserts on the first value and afterwards only moves the
 * date forward. Import-status lookups are passed on to cache services.
 */
using System;
using System.Collections.Generic;
using NLog;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Api.Interfaces;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using System.Data;

namespace Valrarix.Api.Aktenfinder.Helpers;

public class MailImportHistoryHelper
{
  /// <summary>
  /// Item2 of mailCacheAddResult is the MailItem key used by both inserts; Item1 is not read here.
  /// On any failure both inserts are rolled back, the error is logged, and the original exception
  /// is rethrown to the caller.
  /// </summary>
  public virtual void CreateMailImportHistoryEntries(User user,
                                                     AssignDto assignDto,
                                                     RagProduct product,
                                                     Tuple<bool, Guid?> mailCacheAddResult,
                                                     Guid autoRelHistoriePlus,
                                                     DateTime? timeNow = null)
  {
    using var dataAccess = DI.Resolve<IRagDataAccess>();
    // The database context is derived from product, so the rows go to that product's shared alias.
    using var connection =
      dataAccess.GetNexusDbConnection(DbContextHelper.GetContext(product), RagDbAliasType.RagShared);
    using var trans = connection.BeginTransaction();
    try
    {
      // A second import of the same mail skips the MailItem insert and only adds another import
      // info row for it.
      if (!IsMailImported(connection, mailCacheAddResult.Item2))
      {
        using var mailItemCommand =
          GetMailItemCommand(connection, assignDto, mailCacheAddResult.Item2, user, timeNow);
        connection.ExecuteNonQuery(mailItemCommand, trans);
      }

      using var mailItemImportInfoCommand =
        GetMailItemImportInfoCommand(connection, mailCacheAddResult.Item2, product, user, autoRelHistoriePlus, timeNow);
      connection.ExecuteNonQuery(mailItemImportInfoCommand, trans);
      trans.Commit();
    }
    catch (Exception ex)
    {
      // Rollback precedes logging, so nothing from this call stays written when the exception
      // reaches the caller.
      trans.Rollback();
      DI.Resolve<ILogger>().Error(ex, "Error writing mail import history entries to database.");
      throw;
    }
  }

  private static bool IsMailImported(IRagDbConnection connection, Guid? mailItemAutoRel)
  {
    // A null or empty key counts as not imported, so the caller goes on to attempt the MailItem
    // insert with that key.
    if (!mailItemAutoRel.HasValue || mailItemAutoRel == Guid.Empty)
    {
      return false;
    }
    try
    {
      RagRequestParam[] parameterArray =
      [
        new("AutoRel", DbType.Guid, mailItemAutoRel),
      ];
      const string request = @"SELECT COUNT(*) 
                      FROM MailItem
                      WHERE AutoRel = :AutoRel;";
      using var command = connection.CreateParametrizedCommand(
        request,
        parameterArray);
      // COUNT(*) on the key column; any count above zero means the mail row already exists.
      return connection.ExecuteScalar(command) > 0;
    }
    catch (Exception e)
    {
      DI.Resolve<ILogger>()
        .Error(e);
      throw;
    }
  }

  /// <summary>
  /// Builds the insert without running it; the caller executes it inside its transaction and
  /// disposes it. The email Id is stored in the Hash column.
  /// </summary>
  private static IDbCommand GetMailItemCommand(IRagDbConnection connection,
                                               AssignDto assignDto,
                                               Guid? mailItemEntryAutoRel,
                                               User user,
                                               DateTime? timeNow = null)
  {
    // timeNow lets callers fix the timestamps. When it is omitted, each command reads the local
    // clock on its own, so the two rows of one import can differ slightly.
    timeNow ??= DateTime.Now;
    // The subject is passed through TrimStringToLength with a limit of 1000 before binding.
    RagRequestParam[] parameterArray =
    [
      new("AutoRel", DbType.Guid, mailItemEntryAutoRel),
      new("Hash", DbType.String, assignDto.Email.Id),
      new("CreateDate", DbType.DateTime, timeNow.Value),
      new("CreateUser", DbType.String, user.Username),
      new("SenderName", DbType.String, assignDto.Email.Sender),
      new("SentOn", DbType.DateTime, assignDto.Email.DateSent),
      new("ReceivedTime", DbType.DateTime, assignDto.Email.DateReceived),
      new("Subject", DbType.String,
          Valrarix.Aktenfinder.Tools.StringHelper.TrimStringToLength(assignDto.Email.Subject, 1000))
    ];
    var mailItemCommand = connection.CreateParametrizedCommand(
      @"INSERT INTO MailItem (AutoRel, Hash, CreateDate, CreateUser, SenderName, SentOn, ReceivedTime, Subject)
                  VALUES (:AutoRel, :Hash, :CreateDate, :CreateUser, :SenderName, :SentOn, :ReceivedTime, :Subject)",
      parameterArray);
    return mailItemCommand;
  }

  private static IDbCommand GetMailItemImportInfoCommand(IRagDbConnection connection,
                                                         Guid? mailItemEntryAutoRel,
                                                         RagProduct product,
                                                         User user,
                                                         Guid autoRelHistoriePlus,
                                                         DateTime? timeNow = null)
  {
    timeNow ??= DateTime.Now;
    // Each import info row gets a fresh key, so repeated imports of one mail produce separate
    // rows. The product is bound with DbType.Int32.
    RagRequestParam[] parameterArray =
    [
      new("AutoRel", DbType.Guid, Guid.NewGuid()),
      new("MailItemAutoRel", DbType.Guid, mailItemEntryAutoRel),
      new("CreateDate", DbType.DateTime, timeNow.Value),
      new("CreateUser", DbType.String, user.Username),
      new("RagProduct", DbType.Int32, product),
      new("HistoriePlusAutoRel", DbType.Guid, autoRelHistoriePlus)
    ];
    var mailItemImportInfoCommand = connection.CreateParametrizedCommand(
      @"INSERT INTO MailItemImportInfo (AutoRel, MailItemAutoRel, CreateDate, CreateUser, RagProduct, HistoriePlusAutoRel)
                  VALUES (:AutoRel, :MailItemAutoRel, :CreateDate, :CreateUser, :RagProduct, :HistoriePlusAutoRel)",
      parameterArray);
    return mailItemImportInfoCommand;
  }

  /// <summary>
  /// Asks the mail cache once per hash and maps each hash to its imported flag. An empty list gives
  /// an empty dictionary; a hash listed twice makes Dictionary.Add throw ArgumentException.
  /// </summary>
  public Dictionary<string, bool> GetMailImportHistory(List<string> mailHashes)
  {
    var result = new Dictionary<string, bool>();
    foreach (var mailHash in mailHashes)
    {
      var isImported = DI.Resolve<IMailCache>()
                         .IsMailImported(mailHash);
      result.Add(mailHash,
                 isImported);
    }

    return result;
  }

  public Dictionary<string, ImportHistory> GetMailImportHistoryDetailed(List<string> mailHashes)
  {
    try
    {
      // Detailed history comes entirely from the history cache; errors are logged and rethrown.
      return DI.Resolve<IHistoriePlusCacheAdmin>()
                     .GetImportHistoryForMails(mailHashes);
    }
    catch (Exception e)
    {
      DI.Resolve<ILogger>()
        .Error(e,
               "Error getting detailed import history for mail hashes.");
      throw;
    }
  }

  /// <summary>
  /// A null value returns at once. With no cached date, both the cache entry and the table row are
  /// created. With a later value, both are updated. An equal or earlier value changes nothing, e.g.
  /// cached 10:00 and value 09:00, so this method never moves the stored date backward.
  /// </summary>
  public virtual void UpdateLastCheckedMailDate(User user,
                                                DateTime? lastCheckedMailDateValue)
  {
    try
    {
      if (!lastCheckedMailDateValue.HasValue)
      {
        return;
      }

      var lastCheckedMailDateCached = DI.Resolve<IMailImportHistoryCache>()
                                        .GetLastCheckedMailDate(user);
      if (!lastCheckedMailDateCached.HasValue)
      {
        // The cache is written before the database row, in both the create and the update branch.
        DI.Resolve<IMailImportHistoryCacheAdmin>()
          .CreateMailImportHistoryEntryForUser(user,
                                               lastCheckedMailDateValue);
        CreateMailImportHistoryEntryForUser(user,
                                            lastCheckedMailDateValue);
      }
      else if (lastCheckedMailDateValue > lastCheckedMailDateCached)
      {
        DI.Resolve<IMailImportHistoryCacheAdmin>()
          .UpdateLastCheckedMailDateForUser(user,
                                            lastCheckedMailDateValue);
        UpdateLastCheckedMailDateForUser(user,
                                         lastCheckedMailDateValue);
      }
    }
    catch (Exception ex)
    {
      DI.Resolve<ILogger>()
        .Error(ex,
               "Error updating LastCheckedMailDate value for user.");
      throw;
    }
  }

  /// <summary>
  /// Inserts the user's first MailImportHistory row on the default context, in its own transaction.
  /// A failure rolls back, is logged, and is rethrown.
  /// </summary>
  private static void CreateMailImportHistoryEntryForUser(User user,
                                                          DateTime? lastCheckedMailDate)
  {
    using var dataAccess = DI.Resolve<IRagDataAccess>();
    using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.RagShared);
    using var trans = connection.BeginTransaction();
    try
    {
      RagRequestParam[] parameterArray =
      [
        new("UserId", DbType.Guid, user.Id),
        new("LastCheckedMailDate", DbType.DateTime, lastCheckedMailDate)
      ];
      const string request = @"INSERT INTO MailImportHistory (UserId, LastCheckedMailDate)
                          VALUES (:UserId, :LastCheckedMailDate);";
      using var command = connection.CreateParametrizedCommand(
        request,
        parameterArray);
      connection.ExecuteNonQuery(command,
                                 trans);
      trans.Commit();
    }
    catch (Exception e)
    {
      trans.Rollback();
      DI.Resolve<ILogger>()
        .Error(e,
               "Error creating MailImportHistory entry for user.");
      throw;
    }
  }

  /// <summary>
  /// Sets the date on the row keyed by the user's Id, on the default context and in its own
  /// transaction. A failure rolls back, is logged, and is rethrown.
  /// </summary>
  private static void UpdateLastCheckedMailDateForUser(User user,
                                                       DateTime? lastCheckedMailDate)
  {
    using var dataAccess = DI.Resolve<IRagDataAccess>();
    using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.RagShared);
    using var trans = connection.BeginTransaction();
    try
    {
      RagRequestParam[] parameterArray =
      [
        new("UserId", DbType.Guid, user.Id),
        new("LastCheckedMailDate", DbType.DateTime, lastCheckedMailDate)
      ];
      const string request = @"UPDATE MailImportHistory
                          SET LastCheckedMailDate = :LastCheckedMailDate
                          WHERE UserId = :UserId";
      using var command = connection.CreateParametrizedCommand(
        request,
        parameterArray);
      connection.ExecuteNonQuery(command,
                                 trans);
      trans.Commit();
    }
    catch (Exception e)
    {
      trans.Rollback();
      DI.Resolve<ILogger>()
        .Error(e,
               "Error setting LastCheckedMailDate value.");
      throw;
    }
  }
}
