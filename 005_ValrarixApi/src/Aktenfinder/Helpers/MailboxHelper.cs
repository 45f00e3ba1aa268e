/*
 * Keeps an in-memory list of login short names for active, non-group users, read from the
 * application database. The list is loaded on first use and replaced wholesale by Refresh. Both
 * paths build a new list and swap the reference under a static lock, so a list handed out earlier
 * is never changed in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NLog;
using Valrarix.Api.Interfaces;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Api.Aktenfinder.Helpers;

public class MailboxHelper
{
  private static readonly object MailboxesLock = new();

  private List<string> _mailboxes = [];

  public MailboxHelper() { }

  public List<string> GetAllMailboxes()
  {
    // An empty list counts as not loaded, so with no users or no license the query runs again on
    // every call.
    if (_mailboxes.Any())
    {
      return _mailboxes;
    }

    var mailboxes = new List<string>();
    var names = GetAllUsers();
    foreach (var name in names)
    {
      mailboxes.Add(name);
    }

    lock (MailboxesLock)
    {
      _mailboxes = mailboxes;
    }

    return _mailboxes;
  }

  public void Refresh()
  {
    // Errors are logged and swallowed, leaving the previously loaded list in place.
    try
    {
      var mailboxes = GetAllUsers();
      lock (MailboxesLock)
      {
        _mailboxes = mailboxes;
      }
    }
    catch (Exception ex)
    {
      DI.Resolve<ILogger>()
        .Log(LogLevel.Error, ex, "Error refreshing mailboxes.");
    }
  }

  private static List<string> GetAllUsers()
  {
    var users = new List<string>();
    // Without the license no query runs and an empty list is returned.
    if (DI.Resolve<ILicenseInfo>().LicensedScanMacs)
    {
      using var dataAccess = DI.Resolve<IRagDataAccess>();
      using var connection =
        dataAccess.GetNexusDbConnection(Valrarix.Components.GlobalTypes.RagProduct.ScanMACS, RagDbAliasType.AppDb);
      var command = CreateGetAllUsersCommand(connection);
      using var userTable = connection.LoadDataTable(command);
      for (var i = 0;
           i < userTable.Rows.Count;
           i++)
      {
        users.Add(userTable.Rows[i]["LoginKurzel"].ToString() ?? string.Empty);
      }
    }

    return users;
  }

  private static IDbCommand CreateGetAllUsersCommand(IRagDbConnection connection)
  {
    // Selects non-group users whose inactive flag is false or null; the name is cast to at most
    // five characters.
    var command = connection.CreateCommand(
      @"SELECT cast(LoginKurzel as nvarchar(5)) as LoginKurzel
                  FROM Benutzer
                  WHERE IstGruppe = 0 AND COALESCE(IstInaktiv, false) = false");

    return command;
  }
}
