/*
 * Turns exceptions, HRESULTs and HTTP, Win32 and runtime codes into localized message strings.
 * FromException either uses the ErrorCode it is given, or classifies the exception through
 * GetErrorCode. GetErrorCode walks to the innermost exception and checks in turn for URI format,
 * socket, web and HRESULT facility errors. Strings are looked up in the "WDUtilities" resources
 * under keys of the form "ERROR_" plus a name or hex value. A lookup that returns the key
 * unchanged counts as missing. The static constructor loads the locale before any lookup can run.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using WDLocale;

using ErrorCode = WDUtilities.ErrorString.ErrorCode;

namespace WDUtilities
{
	public static class ErrorString
	{
		public const int E_SHAREDELETED = unchecked((int)0x90001001);

		/// <summary>
		/// Facility numbers compared against bits 16 to 28 of an HRESULT in GetErrorCode.
		/// </summary>
		const int FACILITY_WIN32 = 7;
		const int FACILITY_HTTP = 25;
		const int FACILITY_URT = 19;

		/// <summary>
		/// Win32 error numbers, compared with the low 16 bits of an HRESULT in
		/// GetErrorFromWin32Error.
		/// </summary>
		const int ERROR_FILE_NOT_FOUND = 2;
		const int ERROR_PATH_NOT_FOUND = 3;
		const int ERROR_ACCESS_DENIED = 5;
		const int ERROR_INVALID_HANDLE = 6;
		const int ERROR_SHARING_VIOLATION = 32;
		const int ERROR_LOCK_VIOLATION = 33;
		const int ERROR_HANDLE_DISK_FULL = 39;
		const int ERROR_BAD_NETPATH = 53;
		const int ERROR_DEV_NOT_EXIST = 55;
		const int ERROR_DISK_FULL = 112;
		const int ERROR_BAD_PATHNAME = 161;
		const int ERROR_ALREADY_EXISTS = 183;
		const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219;
		const int ERROR_REMOTE_SESSION_LIMIT_EXCEEDED = 1220;
		const int ERROR_NO_NETWORK = 1222;
		const int ERROR_CONNECTION_REFUSED = 1225;
		const int ERROR_WINHTTP_TIMEOUT = 12002;
		const int ERROR_WINHTTP_INTERNAL_ERROR = 12004;
		const int ERROR_WINHTTP_INVALID_URL = 12005;
		const int ERROR_WINHTTP_UNRECOGNIZED_SCHEME = 12006;
		const int ERROR_WINHTTP_NAME_NOT_RESOLVED = 12007;
		const int ERROR_WINHTTP_LOGIN_FAILURE = 12015;
		const int ERROR_WINHTTP_CANNOT_CONNECT = 12029;
		const int ERROR_WINHTTP_CONNECTION_ERROR = 12030;

		/// <summary>
		/// Full 32-bit HRESULT values, compared as whole ints in GetErrorFromURTError.
		/// </summary>
		const int E_FILENOTFOUND = unchecked((int)0x80070002);
		const int E_PATHNOTFOUND = unchecked((int)0x80070003);
		const int E_ACCESSDENIED = unchecked((int)0x80070005);
		const int E_INVALID_DATA = unchecked((int)0x8007000d);
		const int E_OUTOFMEMORY = unchecked((int)0x8007000E);
		const int E_INVALIDARG = unchecked((int)0x80070057);
		const int E_DISK_FULL = unchecked((int)0x80070070);
		const int E_INSUFFICIENT_BUFFER = unchecked((int)0x8007007a);

		static ErrorString()
		{
			Locale.LoadLocale();
		}

		/// <summary>
		/// Resource keys are built from the member names, so renaming a member changes which string
		/// is found; e.g. NotFound looks up "ERROR_NotFound".
		/// </summary>
		public enum ErrorCode
		{
			Unknown = -1,
			Success = 0,
			ConnectionError = 1,
			InvalidUser = 2,
			Offline = 3,
			CannotOpenResource = 4,
			AccessDenied = 5,
			InvalidHandle = 6,
			DiskFull = 8,
			UnableToRemoveDirectory = 16,
			MediaIsWriteProtected = 19,
			DeviceNotFound = 20,
			ResourceAlreadyExists = 80,
			LockViolation = 33,
			BadRequest = 400,
			Unauthorized = 401,
			Forbidden = 403,
			NotFound = 404,
			MethodNotAllowed = 405,
			ProxyAuthenticationRequired = 407,
			Timeout = 408,
			Conflict = 409,
			PreconditionFailed = 412,
			OutOfRange = 416,
			InternalServerError = 500,
			NotImplemented = 501,
			BadGateway = 502,
			ServiceUnavailable = 503,
			NotEnoughQuota = 507,
			// no content for query response indicating empty or end-of-table
			NoContent = 204
		};

		//
		// return a localized string from an hresult value
		//
		public static string FromHresult(this int hr, string cultureName = null)
		{
			// Formats as eight uppercase hex digits, so 5 becomes "0x00000005" and
			// unchecked((int)0x80070005) becomes "0x80070005".
			string hex = String.Format("0x{0}", hr.ToString("X8"));
			return FromHresult(hex, cultureName);
		}

		/// <summary>
		/// First tries the resource key, e.g. "ERROR_0x80070005", then asks LocaleMgr for a system
		/// message; if both fail, the hex string itself is returned.
		/// </summary>
		public static string FromHresult(this string hr, string cultureName = null)
		{
			string key = "ERROR_" + hr;
			string result = ErrorString.GetStringFromKey(key, cultureName);

			// if error isn't in resource file yet, try to get the error message from the operating system
			if (result == key)
			{
				result = ErrorString.GetStringFromHResult(hr, cultureName);
			}

			return result;
		}

		//
		// return a localized string from an exception (and optionally an error code)
		//
		public static string FromException(Exception ex, ErrorCode eCode = ErrorCode.Unknown, string cultureName = null)
		{
			// An explicit code takes priority; its resource string is used, then ex.Message, else
			// an empty string. Without a code, ex must be non-null, because GetErrorCode reads its
			// InnerException. Unclassified exceptions are described through their HRESULT instead.
			string result = String.Empty;
			if (eCode != ErrorCode.Unknown)
			{
				result = GetStringFromErrorCode(eCode, cultureName);
				if (String.IsNullOrEmpty(result) && ex != null)
					result = ex.Message;
			}
			else
			{
				eCode = ErrorString.GetErrorCode(ex);
				if (eCode == ErrorCode.Unknown)
				{
					result = Marshal.GetHRForException(ex).FromHresult(cultureName);
				}
				else
				{
					result = GetStringFromErrorCode(eCode, cultureName);
					if (String.IsNullOrEmpty(result) && ex != null)
						result = ex.Message;
				}
			}

			return result;
		}

		public static string GetStringFromErrorCode(ErrorCode eCode, string cultureName)
		{
			string result = String.Empty;
			// An ErrorCode value with no named member formats as its number, so the key becomes
			// for example "ERROR_7".
			string key = "ERROR_" + eCode;
			result = ErrorString.GetStringFromKey(key, cultureName);

			// Converts "missing" into an empty string so that callers can fall back to the
			// exception message.
			if (result == key)
				result = string.Empty;

			return result;
		}

		public static string GetStringFromHResult(string hResult, string cultureName = null)
		{
			string result = hResult;
			try
			{
				// Parses the "0x"-prefixed hex text back to an int. Any parse or lookup failure,
				// or an empty message, returns the input string unchanged.
				result = LocaleMgr.GetErrorMessage(Convert.ToInt32(hResult, 16), string.IsNullOrEmpty(cultureName) ? LocaleMgr.Instance.CultureName : cultureName);
				if (string.IsNullOrEmpty(result))
					result = hResult;
			}
			catch
			{
				result = hResult;
			}

			return result;
		}

		public static string GetStringFromKey(string key, string cultureName = null)
		{
			// A null or empty culture name falls back to LocaleMgr's current culture.
			return LocaleMgr.Instance.LookupString(key, string.IsNullOrEmpty(cultureName) ? LocaleMgr.Instance.CultureName :
																							cultureName,
																							"WDUtilities");
		}


		/// <summary>
		/// Only the statuses listed map to a code; every other status, including 204 and 409,
		/// returns Unknown.
		/// </summary>
		public static ErrorCode GetErrorFromHttpStatus(HttpStatusCode statusCode)
		{
			ErrorCode eCode = ErrorCode.Unknown;

			switch (statusCode)
			{
				case HttpStatusCode.OK:
				case HttpStatusCode.Created:
				{
					eCode = ErrorCode.Success;
					break;
				}

				case HttpStatusCode.BadRequest:
				{
					eCode = ErrorCode.BadRequest;
					break;
				}

				case HttpStatusCode.Unauthorized:
				{
					eCode = ErrorCode.Unauthorized;
					break;
				}

				case HttpStatusCode.Forbidden:
				{
					eCode = ErrorCode.Forbidden;
					break;
				}

				case HttpStatusCode.NotFound:
				{
					eCode = ErrorCode.NotFound;
					break;
				}

				case HttpStatusCode.MethodNotAllowed:
				{
					eCode = ErrorCode.MethodNotAllowed;
					break;
				}

				case HttpStatusCode.RequestedRangeNotSatisfiable:
				{
					eCode = ErrorCode.OutOfRange;
					break;
				}

				case HttpStatusCode.InternalServerError:
				{
					eCode = ErrorCode.InternalServerError;
					break;
				}

				case HttpStatusCode.RequestTimeout:
				case HttpStatusCode.GatewayTimeout:
				{
					eCode = ErrorCode.Timeout;
					break;
				}

				case HttpStatusCode.UseProxy:
				case HttpStatusCode.BadGateway:
				{
					eCode = ErrorCode.ConnectionError;
					break;
				}
			}

			return eCode;
		}


		/// <summary>
		/// Access denied maps to Forbidden here but to AccessDenied in the runtime-code mapping;
		/// unlisted codes return Unknown.
		/// </summary>
		public static ErrorCode GetErrorFromWin32Error(int sCode)
		{
			ErrorCode eCode = ErrorCode.Unknown;
			switch (sCode)
			{
				case ERROR_FILE_NOT_FOUND:
				case ERROR_PATH_NOT_FOUND:
				{
					eCode = ErrorCode.NotFound;
					break;
				}

				case ERROR_ACCESS_DENIED:
				{
					eCode = ErrorCode.Forbidden;
					break;
				}

				case ERROR_LOCK_VIOLATION:
				case ERROR_SHARING_VIOLATION:
				{
					eCode = ErrorCode.LockViolation;
					break;
				}

				case ERROR_WINHTTP_TIMEOUT:
				{
					eCode = ErrorCode.Timeout;
					break;
				}

				case ERROR_WINHTTP_UNRECOGNIZED_SCHEME:
				case ERROR_WINHTTP_NAME_NOT_RESOLVED:
				case ERROR_WINHTTP_CANNOT_CONNECT:
				case ERROR_WINHTTP_CONNECTION_ERROR:
				{
					eCode = ErrorCode.ConnectionError;
					break;
				}

				case ERROR_WINHTTP_INTERNAL_ERROR:
				{
					eCode = ErrorCode.InternalServerError;
					break;
				}
				case ERROR_WINHTTP_LOGIN_FAILURE:
				{
					eCode = ErrorCode.Unauthorized;
					break;
				}

				case ERROR_HANDLE_DISK_FULL:
				case ERROR_DISK_FULL:
				{
					eCode = ErrorCode.DiskFull;
					break;
				}

				case ERROR_BAD_NETPATH:
				case ERROR_DEV_NOT_EXIST:
				{
					eCode = ErrorCode.DeviceNotFound;
					break;
				}
			}

			return eCode;
		}


		/// <summary>
		/// Out-of-memory and insufficient-buffer results are grouped with DiskFull; anything
		/// unlisted returns Unknown.
		/// </summary>
		public static ErrorCode GetErrorFromURTError(int sCode)
		{
			ErrorCode eCode = ErrorCode.Unknown;
			switch (sCode)
			{
				case E_FILENOTFOUND:
				case E_PATHNOTFOUND:
				{
					eCode = ErrorCode.NotFound;
					break;
				}

				case E_ACCESSDENIED:
				{
					eCode = ErrorCode.AccessDenied;
					break;
				}

				case E_INVALID_DATA:
				case E_INVALIDARG:
				{
					eCode = ErrorCode.BadRequest;
					break;
				}

				case E_OUTOFMEMORY:
				case E_DISK_FULL:
				case E_INSUFFICIENT_BUFFER:
				{
					eCode = ErrorCode.DiskFull;
					break;
				}
			}

			return eCode;
		}


		public static ErrorCode GetErrorCode(Exception ex)
		{
			ErrorCode eCode = ErrorCode.Unknown;

			// drill down to the deepest inner exception
			Exception otherEx;
			// After this loop ex is the innermost exception; an exception with no inner one is
			// left as it is.
			for (otherEx = ex.InnerException; otherEx != null; otherEx = otherEx.InnerException)
			{
				ex = otherEx;
			}


			UriFormatException ufe = ex as UriFormatException;
			if (ufe != null)
			{
				eCode = ErrorCode.BadRequest;
			}

			else if (ex is SocketException || ex.InnerException is SocketException)
			{
				eCode = ErrorCode.ConnectionError;
			}

			else
			{
				WebException webEx = ex as WebException;
				if (webEx != null)
				{
					// When a response exists, its HTTP status alone decides the result, even if
					// that status maps to Unknown. The WebExceptionStatus checks apply only to
					// responses that are not HTTP, and a WebException never reaches the HRESULT
					// path.
					HttpWebResponse response = webEx.Response as HttpWebResponse;
					if (response != null)
					{
						eCode = ErrorString.GetErrorFromHttpStatus(response.StatusCode);
					}

					else if (WebExceptionStatus.Timeout == webEx.Status)
					{
						eCode = ErrorCode.Timeout;
					}

					else if (WebExceptionStatus.NameResolutionFailure == webEx.Status ||
							 WebExceptionStatus.ConnectFailure == webEx.Status ||
							 WebExceptionStatus.PipelineFailure == webEx.Status ||
							 WebExceptionStatus.SecureChannelFailure == webEx.Status)
					{
						eCode = ErrorCode.ConnectionError;
					}
				}

				// if it isn't a webexception then try to get at the info from an HRESULT
				else
				{
					int hr = Marshal.GetHRForException(ex);
					// Example: 0x80070005 shifts arithmetically to 0xFFFF8007, and masking with
					// 0x1fff gives facility 7 (Win32). The low 16 bits give code 5,
					// ERROR_ACCESS_DENIED, which maps to Forbidden.
					int fCode = (hr >> 16) & 0x1fff;
					int sCode = hr & 0xffff;

					switch (fCode)
					{
						case FACILITY_WIN32:
						{
							eCode = ErrorString.GetErrorFromWin32Error(sCode);
							break;
						}

						case FACILITY_URT:
						{
							eCode = ErrorString.GetErrorFromURTError(sCode);
							break;
						}

						case FACILITY_HTTP:
						{
							// For the HTTP facility, the low 16 bits are read as the HTTP status
							// number.
							eCode = ErrorString.GetErrorFromHttpStatus((HttpStatusCode)sCode);
							break;
						}
					}
				}
			}

			return eCode;
		}
	}
}
