/*
 * Opens dossiers in the external applications for the current user. It fetches the user's password
 * from UserService and passes user, password and dossiers to a DdeDossierClient built from the two
 * executable paths. Any failure is logged and reported as IsSuccess false rather than thrown.
 */
using NLog;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valrarix.Aktenfinder.Util
{
    public class DdeService
    {
        private readonly DdeDossierClient _client;

        public DdeService(string winMacsExePath, string insoMacsExePath)
        {
            _client = new DdeDossierClient(winMacsExePath, insoMacsExePath);
        }

        public async Task<OpenDossierInAppResponse> OpenDossierInApp(List<Dossier> dossiers)
        {
            var result = new OpenDossierInAppResponse();

            try
            {
                var pwdResponse = await UserService.GetRagUserPasswordReponse();

                // Needs both an OK status and a non-null password; otherwise no application is
                // launched.
                if (pwdResponse.Status == System.Net.HttpStatusCode.OK && pwdResponse.Result != null)
                {
                    result = _client.OpenDossiers(Settings.Default.CurrentUser, pwdResponse.Result, dossiers);
                }
                else
                {
                    DI.Resolve<ILogger>().Error($"Error opening dossiers in apps: {pwdResponse.GetErrorMessage()}");
                    result.IsSuccess = false;
                }
                
                return result;
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, $"Error opening dossiers in apps: WinMACS: {result.WinMacsResult}, InsoMACS: {result.InsoMacsResult}");
                result.IsSuccess = false;
                return result;
            }
        }

    }
}
