/*
 * Checks a login against the Benutzer table and loads the user's rights and licence flags.
 * AuthenticateUser tries the default context first and, if that does not succeed, retries
 * Authenticate against the Aktenfinder and then the AgentConsole databases. Each attempt reads the
 * stored password for the login name and compares it with what the client sent. GetRights later
 * repeats the same user lookup to load Id and SuperAdmin, then grants every right or queries each
 * right GUID in turn. WriteLicenses copies licence flags onto a User, and GetRagUserPassword
 * returns a stored password in decrypted form.
 */
using System;
using System.Data;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Models.Authentication;
using Valrarix.Api.Util;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Models;
using Valrarix.GlobalConstants;
using NLog;

namespace Valrarix.Api.Authentification;

public class AuthenticationControllerHelper : IAuthenticationControllerHelper
{
    /// <summary>
    /// Right identifiers matched against Benutzer_Rechte.Recht by GetRights; each one sets one Can*
    /// flag on User.
    /// </summary>
    private readonly Guid _guidLawyerDossiersRight = new("{8B50D014-BB2A-45D8-B1C8-CB4400B36B83}");
    private readonly Guid _guidNotaryDossiersRight = new("{6C097112-A5D9-4E2B-9DB4-986695F6D188}");
    private readonly Guid _guidSmartMailRight = new("{E7B4AAA5-B3E8-47B7-99C6-FC8BBC2218D1}");
    private readonly Guid _guidSmartMailModifyRenameTermsRight = new("{E562D539-4768-49CE-881D-4F1E7B5A2F3F}");

    public AuthenticationResponse AuthenticateUser(UserLogin userLogin)
    {
        using var ragDataAccess = DI.Resolve<IRagDataAccess>();

        var authenticationResponse = new AuthenticationResponse();

        try
        {
            authenticationResponse = Authenticate(userLogin, DbContextHelper.GetDefaultContext(), RagDbAliasType.AppDb);

            // Fallback: the login is retried in Aktenfinder only if the default attempt did not
            // succeed, both the Hyperlink and Aktenfinder contexts exist, and their AppDb aliases
            // are not the same database. Once any attempt returns Successful, every later block is
            // skipped.
            if (authenticationResponse.Status != AuthenticationStatus.Successful
                && ragDataAccess.ContextExists(RagProduct.Hyperlink) && ragDataAccess.ContextExists(RagProduct.Aktenfinder)
                && !ragDataAccess.IsSameDatabase(RagProduct.Hyperlink, RagDbAliasType.AppDb, RagProduct.Aktenfinder, RagDbAliasType.AppDb))
            {
                authenticationResponse = Authenticate(userLogin, RagProduct.Aktenfinder, RagDbAliasType.AppDb);
            }

            // Same rule for AgentConsole, checked after Aktenfinder; skipped if Aktenfinder
            // already succeeded.
            if (authenticationResponse.Status != AuthenticationStatus.Successful
                && ragDataAccess.ContextExists(RagProduct.Hyperlink) && ragDataAccess.ContextExists(RagProduct.AgentConsole)
                && !ragDataAccess.IsSameDatabase(RagProduct.Hyperlink, RagDbAliasType.AppDb, RagProduct.AgentConsole, RagDbAliasType.AppDb))
            {
                authenticationResponse = Authenticate(userLogin, RagProduct.AgentConsole, RagDbAliasType.AppDb);
            }
        }
        catch (Exception ex)
        {
            // Exceptions become an Error on the response instead of propagating. A throwing
            // attempt never assigns, so the earlier result stays: if the default context returns
            // NotFound and Aktenfinder then throws, the caller gets NotFound with Error set.
            DI.Resolve<ILogger>().Log(LogLevel.Error, ex.ToString());
            authenticationResponse.Error = new Error { Message = ex.Message };
        }

        return authenticationResponse;
    }

    /// <summary>
    /// Runs one login attempt against one product database. Bad input throws: a blank name, an
    /// unsupported vendor/application, or a null salt. An unknown user, a missing password and a
    /// wrong password all return NotFound, so the caller cannot tell them apart. Success returns a
    /// User bound to the Smartmail licence context.
    /// </summary>
    public AuthenticationResponse Authenticate(UserLogin userLogin, RagProduct ragProduct, RagDbAliasType ragDbAlias)
    {
        if (string.IsNullOrWhiteSpace(userLogin.Username))
        {
            DI.Resolve<ILogger>().Log(LogLevel.Error, "userLogin did not have userName.");
            throw new ArgumentException("userLogin muss einen Nutzernamen enthalten.");
        }

        if (!ValidApplicationContexts.IsValid(new ApplicationContext(userLogin.VendorId, userLogin.ApplicationId)))
        {
            DI.Resolve<ILogger>().Log(LogLevel.Error, $"Vendor / application check failed for vendor: {userLogin.VendorId} application: {userLogin.ApplicationId}.");
            throw new ArgumentException("Diese Anwendung wird nicht unterstützt.");
        }

        using var ragDataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = ragDataAccess.GetNexusDbConnection(ragProduct, ragDbAlias);
        // The transaction wraps only the user lookup and is committed right after it.
        using var transaction = connection.BeginTransaction(IsolationLevel.Snapshot);
        try
        {
            var command = CreateUserNameCommand(connection, userLogin.Username);

            using var table = connection.LoadDataTable(command, transaction);
            transaction.Commit();

            if (table.Rows.Count == 0)
            {
                LoggerHelper.LogFailedLogin(userLogin.Username, FailedLoginReason.InvalidUsername);
                return new AuthenticationResponse { Status = AuthenticationStatus.NotFound };
            }

            // Only the first matching row is read. A NULL Passwort becomes an empty string and
            // takes the no-password path.
            var backendPassword = table.Rows[0].Field<string>("Passwort") ?? string.Empty;

            if (string.IsNullOrWhiteSpace(backendPassword))
            {
                return UserHasNoPasswordCheck(userLogin, backendPassword);
            }

            if (string.IsNullOrWhiteSpace(userLogin.Password))
            {
                LoggerHelper.LogFailedLogin(userLogin.Username, FailedLoginReason.MissingPassword);

                return new AuthenticationResponse { Status = AuthenticationStatus.NotFound };
            }

            // The salt comes from the client request and is needed only when a stored password
            // exists.
            if (userLogin.Salt == null)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, "salt was null.");
                throw new ArgumentNullException("Salt", "Salt was null");
            }

            if (ValidatePassword(userLogin.Password, backendPassword, userLogin.Salt))
            {
                return new AuthenticationResponse
                {
                    Status = AuthenticationStatus.Successful,
                    User = new User
                    {
                        Username = userLogin.Username,
                        LicenseContext = ValidApplicationContexts.Smartmail
                    }
                };
            }

            LoggerHelper.LogFailedLogin(userLogin.Username, FailedLoginReason.InvalidPassword);

            return new AuthenticationResponse { Status = AuthenticationStatus.NotFound };
        }
        catch (Exception ex)
        {
            // An exception thrown after the earlier Commit, such as the null-salt
            // ArgumentNullException, would make Rollback itself throw. Discarding that keeps the
            // original exception for logging and rethrow.
            try
            {
                transaction.Rollback();
            }
            catch
            {
                // ignore
            }

            DI.Resolve<ILogger>().Error(ex);
            throw;
        }
    }

    /// <summary>
    /// Finds a login by comparing LoginKurzel, cast to nvarchar(5), with :userName. It returns
    /// AutoRel, the password as nvarchar(20) and SuperAdmin. Authenticate uses the password;
    /// CheckUser uses the other two columns.
    /// </summary>
    private static IDbCommand CreateUserNameCommand(IRagDbConnection connection, string userName)
    {
        var ragRequestParams = new[] { new RagRequestParam("userName", DbType.String, userName) };
        var command = connection.CreateParametrizedCommand("SELECT AutoRel, cast(passwort as nvarchar(20)) as passwort, SuperAdmin FROM Benutzer WHERE cast(LoginKurzel as nvarchar(5)) = :userName", ragRequestParams);
        return command;
    }

    /// <summary>
    /// Handles a blank stored password: login succeeds only if the client's password equals it
    /// exactly. For example, stored "" with sent "" succeeds, while sent "x" or null returns
    /// NotFound.
    /// </summary>
    private static AuthenticationResponse UserHasNoPasswordCheck(UserLogin userLogin, string backendPassword)
    {
        if (userLogin.Password != backendPassword)
        {
            LoggerHelper.LogFailedLogin(userLogin.Username, FailedLoginReason.NoPasswordSet);

            return new AuthenticationResponse { Status = AuthenticationStatus.NotFound };
        }

        return new AuthenticationResponse
        {
            Status = AuthenticationStatus.Successful,
            User = new User
            {
                Username = userLogin.Username,
                LicenseContext = ValidApplicationContexts.Smartmail
            }
        };
    }

    /// <summary>
    /// Decrypts the stored password and hashes it with the client's salt and the fixed arguments 24
    /// and 100000. The client's value must equal that hash string exactly, so the client sends a
    /// hash rather than the plain password.
    /// </summary>
    private static bool ValidatePassword(string clientPassword, string backendPassword, byte[] salt)
    {
        var password = EncryptionService.DecryptDelphi(backendPassword);
        var savedPasswordHash = HashingService.CreateHash(password, salt, 24, 100000);
        return clientPassword == savedPasswordHash;
    }

    /// <summary>
    /// Copies the six licence flags onto the given user and returns the same instance; both
    /// arguments must be non-null.
    /// </summary>
    public User WriteLicenses(User user, ILicenseInfo? licenseInfo)
    {
        if (user == null!)
        {
            throw new ArgumentNullException(nameof(user));
        }

        if (licenseInfo == null)
        {
            throw new ArgumentNullException(nameof(licenseInfo));
        }

        user.LicensedWinMacsLawyerDossiers = licenseInfo.LicensedWinMacsLawyerDossiers;
        user.LicensedWinMacsNotaryDossiers = licenseInfo.LicensedWinMacsNotaryDossiers;
        user.LicensedWmSafeguard = licenseInfo.LicensedWmSafeguard;
        user.LicensedInsoMacs = licenseInfo.LicensedInsoMacs;
        user.LicensedScanMacs = licenseInfo.LicensedScanMacs;
        user.LicensedSmartMail = licenseInfo.LicensedSmartMail;

        return user;
    }

    /// <summary>
    /// Reloads Id, SuperAdmin and the four Can* rights from the default context inside one snapshot
    /// transaction, mutating and returning the passed user. AuthenticationTokenValidator uses this
    /// to compare current rights with a token's claims.
    /// </summary>
    public User GetRights(User user)
    {
        using var ragDataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = ragDataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.AppDb);

        var command = CreateUserNameCommand(connection, user.Username);

        using var transaction = connection.BeginTransaction(IsolationLevel.Snapshot);

        try
        {
            // If no Benutzer row matches, Id and IsSuperAdmin keep their incoming values, and the
            // right queries below run with that Id.
            user = CheckUser(connection, command, user, transaction);

            if (user.IsSuperAdmin)
            {
                user = GrantAllRights(user);
            }
            else
            {
                user.CanAccessSmartMail = CheckUserRight(connection, user, _guidSmartMailRight, transaction);
                user.CanModifyRenameTerms = CheckUserRight(connection, user, _guidSmartMailModifyRenameTermsRight, transaction);
                user.CanAccessLawyerDossiers = CheckUserRight(connection, user, _guidLawyerDossiersRight, transaction);
                user.CanAccessNotaryDossiers = CheckUserRight(connection, user, _guidNotaryDossiersRight, transaction);
            }

            transaction.Commit();
        }
        catch (Exception ex)
        {
            transaction.Rollback();
            DI.Resolve<ILogger>().Error(ex);
            throw;
        }

        return user;
    }

    /// <summary>
    /// Counts Benutzer_Rechte rows for the right that belong to the user directly or to any group
    /// linked through Benutzer_Gruppen. A right held only through one group gives a count of 1,
    /// which means granted.
    /// </summary>
    private static bool CheckUserRight(IRagDbConnection connection, User user, Guid guidRight, IDbTransaction transaction)
    {
        var ragRequestParams = new[] { new RagRequestParam("UserId", DbType.Guid, user.Id), new RagRequestParam("Recht", DbType.Guid, guidRight) };

        var rightCount = connection.ExecuteScalar(@"SELECT Count(AutoRel) FROM Benutzer_Rechte WHERE (Benutzer = :UserId or Benutzer in (Select Gruppelink from Benutzer_Gruppen where BenutzerLink = :UserId)) AND Recht = :Recht", ragRequestParams, transaction);
        return rightCount > 0;
    }

    /// <summary>
    /// Reads Id and SuperAdmin from the first row only. Errors are logged here and rethrown, so
    /// GetRights logs them a second time before rolling back.
    /// </summary>
    private static User CheckUser(IRagDbConnection connection, IDbCommand command, User user, IDbTransaction? transaction = null)
    {
        try
        {
            using var table = connection.LoadDataTable(command, transaction);
            if (table.Rows.Count == 0)
            {
                return user;
            }

            user.Id = table.Rows[0].Field<Guid>("AutoRel");
            user.IsSuperAdmin = table.Rows[0].Field<bool>("SuperAdmin");
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Error(ex);
            throw;
        }

        return user;
    }

    /// <summary>
    /// Sets the same four flags that GetRights otherwise queries one by one; IsSuperAdmin stays as
    /// loaded.
    /// </summary>
    private static User GrantAllRights(User user)
    {
        if (user == null!)
        {
            throw new ArgumentNullException(nameof(user));
        }

        user.CanAccessLawyerDossiers = true;
        user.CanAccessNotaryDossiers = true;
        user.CanAccessSmartMail = true;
        user.CanModifyRenameTerms = true;

        return user;
    }

    /// <summary>
    /// Returns a login's stored password in decrypted form. An unknown login throws, and an empty
    /// or whitespace value is returned undecrypted. Every error is logged and rethrown.
    /// </summary>
    public string GetRagUserPassword(string ragUserName)
    {
        try
        {
            if (ragUserName == null)
            {
                throw new ArgumentNullException(nameof(ragUserName));
            }

            using var ragDataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = ragDataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.AppDb);
            using var transaction = connection.BeginTransaction();

            var command = GetPasswordForRagUserCommand(connection, ragUserName);

            using var table = connection.LoadDataTable(command, transaction);
            transaction.Commit();

            if (table.Rows.Count == 0)
            {
                throw new Exception($"RagUser '{ragUserName}' not found.");
            }

            // ToString on the indexer turns a NULL column into an empty string, which takes the
            // early return below.
            var encryptedBackendPassword = table.Rows[0]["Passwort"].ToString() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(encryptedBackendPassword))
            {
                return encryptedBackendPassword;
            }

            var backendPassword = EncryptionService.DecryptDelphi(encryptedBackendPassword);
            return backendPassword;
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Error(ex, "Error getting password for raguser.");
            throw;
        }
    }

    private static IDbCommand GetPasswordForRagUserCommand(IRagDbConnection connection, string ragUser)
    {
        var ragRequestParams = new[] { new RagRequestParam("RagUser", DbType.String, ragUser) };

        const string query = "SELECT cast(passwort as nvarchar(20)) as passwort \r\n" +
                             "                  FROM Benutzer\r\n" +
                             "                  WHERE LoginKurzel = :RagUser";

        var command = connection.CreateParametrizedCommand(query, ragRequestParams);

        return command;
    }
}
