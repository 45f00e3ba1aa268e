/*
 * Handles signing in and out against the API. Login sends the user name with a salted password
 * hash and returns the server response with the plain credentials attached. The saved-credentials
 * path first decrypts the stored password with the key and IV from CryptographyService. CheckLogin
 * tries a silent login when remembering is enabled and otherwise shows the login window, while
 * logout clears the saved user, cached token, password cache and separator cache.
 */
using NLog;
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.UI;
using Valrarix.Aktenfinder.Views.Login;
using Valrarix.Components.DependencyInjection;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Valrarix.GlobalConstants;

namespace Valrarix.Aktenfinder.Util
{
	public static class LoginHelper
	{
		public static async Task<LoginResponse> Login(string userName, string userPassword)
		{
			ApiCall ac = new ApiCall(new HttpClient());
			var byteContent = GetByteArrayContentForUserInput(userName, userPassword);

			var response = await ac.Authenticate(byteContent);

			// The plain name and password as entered are attached to the response for the caller.
			response.UserName = userName;
			response.UserPassword = userPassword;
			return response;
		}

		public static async Task<LoginResponse> LoginWithSavedCredentials()
		{
			string savedUserName = Settings.Default.CurrentUser;
			string savedUserPassword = Settings.Default.SavedPassword;
			// An empty saved password is sent as an empty string and is not hashed. Decryption
			// reads the key and IV files and throws FileNotFoundException if either is missing.
			savedUserPassword = string.IsNullOrWhiteSpace(savedUserPassword) ? string.Empty : EncryptionService.Decrypt(savedUserPassword, CryptographyService.GetKey(), CryptographyService.GetIv());

			return await Login(savedUserName, savedUserPassword);
		}

		public static bool CheckLogin()
		{
			if (!LoginViewModel.Instance.IsLoggedIn && Settings.Default.RememberLogin &&
				!string.IsNullOrWhiteSpace(Settings.Default.CurrentUser))
			{
				TryLoginWithSavedCredentials();
				// Just in case something goes wrong: We still need to check if login is successful.
			}

			if (!LoginViewModel.Instance.IsLoggedIn)
			{
				if (!LoginView.IsOpen)
				{
					ViewManager.LoginView = new LoginView();
					ViewManager.LoginView.Show();
				}
				else
				{
					ViewManager.LoginView.Activate();
				}
				// Show returns without waiting for the user, so this is usually still false right
				// after the window opens.
				return LoginViewModel.Instance.IsLoggedIn;
			}

			return !string.IsNullOrWhiteSpace(TokenCache.GetJwt());
		}

		public static void TryLoginWithSavedCredentials()
		{
			lock (LoginViewModel.Lock)
			{
				// Blocks on the async login, which runs on the thread pool so its continuations do not
				// need the calling thread's synchronization context.
				var result = Task.Run(() => LoginWithSavedCredentials()).Result;
				// Only an OK status stores the token and refreshes licenses and rights; any other
				// status marks the user as logged out.
				if (result.Status == HttpStatusCode.OK)
				{
					TokenCache.SetJwt(result.Token);
					LoginViewModel.Instance.IsLoggedIn = true;
					SettingsService.RefreshLicensesAndRights(result.Token);
					DI.Resolve<ILogger>().Info($"Logged in user '{result.UserName}' with saved credentials.");
				}
				else
				{
					DI.Resolve<ILogger>().Info($"Automatic login with saved credentials for user '{result.UserName}' failed: {result.Status}");
					LoginViewModel.Instance.IsLoggedIn = false;
				}
			}
		}

		public static void LogoutCurrentUser()
		{
			var user = Settings.Default.CurrentUser;
			Settings.Default.CurrentUser = null;
			Settings.Default.Save();
			TokenCache.DeleteJwt();
			UserService.ClearPwdCache();
			ReferenceNumberSeparatorCache.Clear();
			LoginViewModel.Instance.IsLoggedIn = false;
			// Resets the NLog global context value to "-" so later log entries carry no user.
			GlobalDiagnosticsContext.Set("SmartmailUser", "-");

			DI.Resolve<ILogger>().Info($"Logged out user '{user}'.");
		}

		private static ByteArrayContent GetByteArrayContentForUserInput(string userName, string userPassword)
		{
			// A whitespace password is sent unchanged with a null salt. Otherwise the salt file is
			// read for both the hash and the Salt field, so it must exist.
			var loginRequest = new
			{
				UserName = userName,
				// The server compares the password hashed with the sent salt, as it hashes its own.
				Password = string.IsNullOrWhiteSpace(userPassword) ? userPassword : HashingService.CreateHash(userPassword, CryptographyService.GetSalt(), 24, 100000),
				Salt = string.IsNullOrWhiteSpace(userPassword) ? null : CryptographyService.GetSalt(),
				VendorId = VendorIds.Valrarix,
				ApplicationId = ApplicationIds.Smartmail
			};
			var json = Newtonsoft.Json.JsonConvert.SerializeObject(loginRequest);
			return HttpHelper.GetByteArrayForJson(json);
		}
	}
}
