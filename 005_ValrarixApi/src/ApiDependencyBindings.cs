using Ninject.Modules;
using Valrarix.Api.Aktenfinder.SearchDossierByMail;
using Valrarix.Api.Authentification;
using Valrarix.Api.Caches;
using Valrarix.Api.Caches.WmSafeGuard;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Models.Authentication;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;

namespace Valrarix.Api;

/// <summary>
/// Binds the services that the API resolves through <c>DI.Resolve</c>. DI loads this module from Valrarix.Api.dll.
/// </summary>
public class ApiDependencyBindings : NinjectModule
{
    public override void Load()
    {
        // Every caller disposes its data access, and its connections belong to the calling thread.
        Bind<IRagDataAccess>().ToMethod(_ => new RagDataAccess());

        // No licence source is part of the API: the licence holds nothing until one is bound.
        Bind<ILicenseInfo>().ToConstant(new LicenseInfo());

        Bind<IUserTokenCache>().To<UserTokenCache>().InSingletonScope();
        Bind<ILicensePoolValidator>().To<LicensePoolValidator>();
        Bind<IAuthenticationControllerHelper>().To<AuthenticationControllerHelper>();

        // A cache is one object behind its admin and its reader interface.
        Bind<IDossierCacheAdmin, IDossierCache>().To<DossierCache>().InSingletonScope();
        Bind<IDossierClerkCacheAdmin, IDossierClerkCache>().To<DossierClerkCache>().InSingletonScope();
        Bind<IDossierRegisterNodeCacheAdmin, IDossierRegisterNodeCache>().To<DossierRegisterNodeCache>().InSingletonScope();
        Bind<IExternalReferenceNumberCacheAdmin>().To<ExternalReferenceNumberCache>().InSingletonScope();
        Bind<IHistoriePlusCacheAdmin>().To<HistoriePlusCache>().InSingletonScope();
        Bind<IMailCacheAdmin, IMailCache>().To<MailCache>().InSingletonScope();
        Bind<IMailImportInfoCacheAdmin>().To<MailImportInfoCache>().InSingletonScope();
        Bind<IMailImportHistoryCacheAdmin, IMailImportHistoryCache>().To<MailImportHistoryCache>().InSingletonScope();
        Bind<IRenameTermsCacheAdmin>().To<RenameTermsCache>().InSingletonScope();
        Bind<ISearchDossierByMailAddressCacheAdmin>().To<SearchDossierByMailAddressCache>().InSingletonScope();
        Bind<ISearchDossierByMailAddresses>().To<SearchDossierByMailAddressClient>();
        Bind<IWmSafeGuard>().To<WmSafeGuardComposition>();
        Bind<IWmSafeGuardAccessRights, IWmSafeGuardAccessRightCacheAdmin>().To<WmSafeGuardAccessRightsCache>().InSingletonScope();
        Bind<IWmSafeGuardMasterAccessRights, IWmSafeGuardMasterAccessCacheAdmin>().To<WmSafeGuardMasterAccessMasterAccessRightsCache>().InSingletonScope();
    }
}
