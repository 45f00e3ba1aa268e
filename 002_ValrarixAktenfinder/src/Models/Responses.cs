/*
 * Wraps the results of server API calls, where each response pairs an HttpStatusCode with a typed
 * Result and an optional Error.
 */
using System.Collections.Generic;
using System.Net;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models
{
	public class DossierResponse
	{
		public HttpStatusCode Status { get; set; }
		public List<Dossier> Result { get; set; }
		public Error Error { get; set; }

		public string GetErrorMessage()
		{
			// Prefers the server's error text and falls back to the status name, so NotFound with
			// no Error gives "NotFound".
			return Error == null ? Status.ToString() : Error.Message;
		}
	}

	public class MailboxesResponse
	{
		public HttpStatusCode Status { get; set; }
		public List<string> Result { get; set; }
		public Error Error { get; set; }
	}

	public class AddinVersionResponse
	{
		public HttpStatusCode Status { get; set; }
		public System.Version Result { get; set; }
		public Error Error { get; set; }
	}

	public class ImportHistoryResponse
	{
		public HttpStatusCode Status { get; set; }
		public Dictionary<string, bool> Result { get; set; }
		public Error Error { get; set; }

		/// <summary>
		/// Same fallback as DossierResponse. The import history services log this on any non-OK
		/// status.
		/// </summary>
		public string GetErrorMessage()
		{
			return Error == null ? Status.ToString() : Error.Message;
		}
	}

	public class AddinUpdateResponse
	{
		public HttpStatusCode Status { get; set; }
		public AddinUpdate Result { get; set; }
		public Error Error { get; set; }
	}

	public class LoginResponse
	{
		public HttpStatusCode Status { get; set; }
		public string Token { get; set; }
		public string UserName { get; set; }
		/// <summary>
		/// Login results carry the user name and password fields alongside the token.
		/// </summary>
		public string UserPassword { get; set; }
		public Error Error { get; set; }

		public string GetErrorMessage()
		{
			return Error == null ? Status.ToString() : Error.Message;
		}
	}
}
