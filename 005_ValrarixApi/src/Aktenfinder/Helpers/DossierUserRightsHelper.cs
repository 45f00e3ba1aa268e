using System.Collections.Generic;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using DTDossierType = Valrarix.DataTransfer.Enums.DossierType;

namespace Valrarix.Api.Aktenfinder.Helpers;

internal class DossierUserRightsHelper
{
  /// <summary>
  ///   Returns the dossier types that the user has access to based on his account specification.
  /// </summary>
  /// <param name="user">User to get accessible <see cref="DTDossierType" />s.</param>
  /// <returns>Dossier types, user has access to.</returns>
  public static HashSet<DTDossierType> GetAccessibleDossierTypes(User user)
  {
    var dossierTypes = new HashSet<DTDossierType>();
    // A super admin gets law and notary dossiers without licence or access flags; other users need
    // both the licence and the access right.
    if (user.IsSuperAdmin || user is { LicensedWinMacsLawyerDossiers: true, CanAccessLawyerDossiers: true })
    {
      dossierTypes.Add(DTDossierType.WinMACSLawDossier);
    }

    if (user.IsSuperAdmin || user is { LicensedWinMacsNotaryDossiers: true, CanAccessNotaryDossiers: true })
    {
      dossierTypes.Add(DTDossierType.WinMACSNotaryDossier);
    }

    // InsoMACS depends on the licence alone for normal users; super admins get it only when an
    // InsoMACS context exists, which costs a database check.
    if ((user.IsSuperAdmin && InsoMacsActive()) || user.LicensedInsoMacs)
    {
      dossierTypes.Add(DTDossierType.InsoMACSDossier);
    }

    return dossierTypes;
  }

  private static bool InsoMacsActive()
  {
    using var dataAccess = DI.Resolve<IRagDataAccess>();
    return dataAccess.ContextExists(RagProduct.InsoMACS);
  }
}
