/*
 * Caches the reference number separator characters fetched from the API with the cached JWT. A
 * null list means not loaded. GetSeparators loads on demand; if the request fails, the list stays
 * null, an error is logged and the next call tries again. Clear resets the cache.
 */
using Valrarix.Aktenfinder.Api;
using Valrarix.Components.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valrarix.Aktenfinder.Util
{
	public static class ReferenceNumberSeparatorCache
	{
		private static List<char> _separators;
		private static readonly object Lock = new object();

		public static async Task Init()
		{
			await SetSeparators();
		}

		public static async Task<List<char>> GetSeparators()
		{
			try
			{
				if (_separators == null)
				{
					await SetSeparators();
				}

				lock (Lock)
				{
					return _separators;
				}
			}
			catch (Exception e)
			{
				// Any exception while loading, including network errors, is logged and turned into
				// a null result.
				DI.Resolve<NLog.ILogger>().Error("Error getting register number separators: " + e.Message);
				return null;
			}
		}

		public static void Clear()
		{
			lock (Lock)
			{
				_separators = null;
			}
		}

		private static async Task SetSeparators()
		{
			var jwt = TokenCache.GetJwt();
			var apiCall = new ApiCall(new System.Net.Http.HttpClient());

			var response = await apiCall.GetReferenceNumberSeparators(jwt);

			if (response.Status == System.Net.HttpStatusCode.OK)
			{
				lock (Lock)
				{
					_separators = response.Result;
				}
			}
			else
			{
				DI.Resolve<NLog.ILogger>().Error("Error setting register number separators: " + response.GetErrorMessage());
			}
		}
	}
}
