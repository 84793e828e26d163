using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using Dorrevio.Net.DataAccessException;
using Newtonsoft.Json;

namespace Dorrevio.Net.ExternalAPIs
{
	public enum HttpVerbs
	{
		GET
	}

	/// <summary>
	/// One call to a JSON web API.
	/// </summary>
	public class ServiceRequest
	{
		readonly Uri _uri;
		readonly HttpVerbs _verb;
		readonly NameValueCollection _headers;

		public WebRequest WebRequest { get; private set; }

		public ServiceRequest(Uri uri, HttpVerbs verb, NameValueCollection headers)
		{
			_uri = uri;
			_verb = verb;
			_headers = headers;
		}

		public void CreateRequest()
		{
			WebRequest = WebRequest.Create(_uri);
			WebRequest.Method = _verb.ToString();
			WebRequest.Headers.Add(_headers);
		}

		/// <summary>
		/// Sends the request and reads the JSON body into T. A failed call throws a
		/// DorrevioException around the WebException, or gives default(T) when throwOnError is false.
		/// </summary>
		public T MakeRequest<T>(bool throwOnError)
		{
			try
			{
				using (var response = WebRequest.GetResponse())
				using (var reader = new StreamReader(response.GetResponseStream()))
				{
					return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
				}
			}
			catch (WebException ex)
			{
				if (!throwOnError)
				{
					return default(T);
				}
				throw new DorrevioException($"{_verb} {_uri} failed: {ex.Message}", ex);
			}
		}
	}
}
