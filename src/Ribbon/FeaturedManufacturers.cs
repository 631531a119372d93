/*
 * Fetches the featured-manufacturer list from the web as raw text. One method sends a GET with a
 * bearer token obtained from Auth and returns the JSON body. The other form-posts a fixed XML
 * request through HttpPost. Both swallow every exception and return null on failure, so callers
 * must treat null as no data.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

using TaltaTor.Library.Extensions;

using TaltaTor.BrowseContent;
using WebConstants = BIM.Custom.Web.Constants;

namespace TaltaTor.Ribbon
{
	internal class FeaturedManufacturers
	{
		/// <summary>
		/// On success the downloaded string is returned from inside the inner try. Reaching the
		/// final return means the token request or the download failed, and the result is null.
		/// </summary>
		public static string GetFeaturedManufacturers()
		{
			string p_featuredManufacturers = null;
			try
			{
				LoginResult p_loginResult = Auth.GetApplicationToken(WebConstants.Scopes.AppApi);
				using (WebClient client = new WebClient())
				{

					try
					{
						client.Encoding = Encoding.UTF8;
						client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + p_loginResult.AccessToken);
						client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
						var p_uri = new Uri(String.Concat(Defined.apiprotocol, Defined.webapi + Defined.API_GET_FEATURED_MANUFACTURER));
						return client.DownloadString(p_uri);
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception ) { }
			return p_featuredManufacturers;

		}

		public static string GetFeaturedManufacturersXML()
		{
			string p_featuredManufacturers = null;
			try
			{
				// The body is form-encoded, with a single value field holding an XML request for
				// the Revit application.
				p_featuredManufacturers = HttpPost(Defined.protocol + "api.contentportal.example/GetFeaturedManufacturers2", "value=<?xml version='1.0' encoding='UTF-8'?><Bim Application='Revit'></Bim>");

			}
			catch (Exception ) { }
			return p_featuredManufacturers;

		}

		/// <summary>
		/// Sends the UTF-8 bytes of the parameters as the request body with a matching
		/// ContentLength, then reads the whole response and trims surrounding whitespace.
		/// Exceptions are not caught here and propagate to the caller.
		/// </summary>
		private static string HttpPost(string p_uri, string p_parameters)
		{
			WebRequest webRequest = WebRequest.Create(p_uri);
			webRequest.ContentType = "application/x-www-form-urlencoded";
			webRequest.Method = "POST";
			byte[] bytes = Encoding.UTF8.GetBytes(p_parameters);
			webRequest.ContentLength = bytes.Length;
			using (Stream requestStream = webRequest.GetRequestStream())
			{
				requestStream.Write(bytes, 0, bytes.Length);
				requestStream.Close();
			}
			using (WebResponse response = webRequest.GetResponse())
			{
				if (response == null)
				{
					return null;
				}
				using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
				{
					return streamReader.ReadToEnd().Trim();
				}
			}
		}
	}
}
