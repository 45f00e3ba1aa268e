/*
 * Decides whether a client's token is still acceptable by checking it against a per-user token
 * cache. At intervals of more than five minutes per entry, it also compares the token against
 * freshly loaded rights. TokenService registers new tokens through RegisterUserToken and calls
 * IsTokenInvalid after the signature checks; true means reject.
 */
using System;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Types;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Api.Authentification;

internal class AuthenticationTokenValidator
{
    private const int TokenRecheckTimeInMinutes = 5;

    private static UserTokenCacheEntry? GetTokenCacheEntryForUser(User user)
    {
        return DI.Resolve<IUserTokenCache>().GetTokenEntryForUser(user);
    }

    public static UserTokenCacheEntry? RegisterUserToken(string token)
    {
        return DI.Resolve<IUserTokenCache>().SetUserToken(token);
    }

    public static User ConvertTokenToUser(string token)
    {
        var tokenReader = new TokenReader();
        return tokenReader.JwtToUser(token);
    }

    /// <summary>
    /// Returns true to reject. The token is rejected at once if there is no cache entry for its
    /// user or the cached token differs from this one.
    /// </summary>
    public static bool IsTokenInvalid(string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return true;
        }

        var convertedTokenUser = ConvertTokenToUser(token);
        var cacheEntry = GetTokenCacheEntryForUser(convertedTokenUser);

        if (cacheEntry != null)
        {
            if (token != cacheEntry.Token)
            {
                return true;
            }

            cacheEntry.Touch();

            // Example: with LastCheck 6 minutes ago, 6 > 5, so rights are reloaded from the
            // database. LastCheck advances only when the rights match, so a user whose rights
            // changed is rechecked and rejected on every later call.
            if ((DateTime.Now - cacheEntry.LastCheck).TotalMinutes > TokenRecheckTimeInMinutes)
            {
                var tokenReader = new TokenReader();
                var cachedUser = tokenReader.JwtToUser(cacheEntry.Token);
                var helper = DI.Resolve<IAuthenticationControllerHelper>();
                cachedUser = helper.GetRights(cachedUser);
                var rightsChanged = HasDifferentRights(convertedTokenUser, cachedUser);
                if (!rightsChanged)
                {
                    cacheEntry.LastCheck = DateTime.Now;
                }

                return rightsChanged;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Compares the four Can* flags and IsSuperAdmin; licence flags are not part of the comparison.
    /// </summary>
    private static bool HasDifferentRights(User user1, User user2)
    {
        return user1.CanAccessLawyerDossiers != user2.CanAccessLawyerDossiers ||
               user1.CanAccessNotaryDossiers != user2.CanAccessNotaryDossiers ||
               user1.CanAccessSmartMail != user2.CanAccessSmartMail ||
               user1.CanModifyRenameTerms != user2.CanModifyRenameTerms ||
               user1.IsSuperAdmin != user2.IsSuperAdmin;
    }
}
