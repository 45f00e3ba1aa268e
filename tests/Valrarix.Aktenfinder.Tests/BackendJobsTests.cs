using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.Util;
using Valrarix.Aktenfinder.Views.Login;
using Xunit;

namespace Valrarix.Aktenfinder.Tests
{
    /// <summary>
    /// The add-in's jobs below their windows against the running back end. They share the add-in's statics and
    /// user folder, so they run on their own, after the others.
    /// </summary>
    [CollectionDefinition(nameof(BackendJobsTests), DisableParallelization = true)]
    public class BackendJobsCollection
    {
    }

    [Collection(nameof(BackendJobsTests))]
    public class BackendJobsTests : IClassFixture<RunningBackend>
    {
        private readonly RunningBackend _backend;

        public BackendJobsTests(RunningBackend backend)
        {
            _backend = backend;
        }

        [Fact]
        public async Task LogsInWithTheSaltFileKeepsTheTokenAndTheSavedPasswordAndLogsOut()
        {
            Settings.Default.RememberLogin = true;

            await _backend.LogIn();

            Assert.Equal(RunningBackend.User, Settings.Default.CurrentUser);
            Assert.True(Settings.Default.CanAccessLawyerDossiers && Settings.Default.CanModifyRenameTerms);
            Assert.Equal("Anwaltsakten, Insolvenzakten", Settings.Default.DossiersOrder);
            // The saved password logs in again, as at the next start.
            Assert.Equal(HttpStatusCode.OK, (await LoginHelper.LoginWithSavedCredentials()).Status);

            LoginHelper.LogoutCurrentUser();

            Assert.Null(TokenCache.GetJwt());
            Assert.Null(Settings.Default.CurrentUser);
            Assert.False(LoginViewModel.Instance.IsLoggedIn);
        }

        [Fact]
        public async Task AWrongPasswordIsRefused()
        {
            var response = await LoginHelper.Login(RunningBackend.User, "falsch");

            Assert.Equal(HttpStatusCode.Unauthorized, response.Status);
            Assert.Null(response.Token);
        }
    }
}
