/*
 * Sends the importer's HTTP requests: a form login, multipart file uploads from a path or a
 * stream, a JSON POST and a file download. One static HttpClient serves login and both uploads, so
 * whatever it keeps after login is reused by the uploads. Each call waits on .Result instead of
 * awaiting. Addresses and credentials come from UdpClientHelper.udpInfoVO, which must be filled in
 * before any call reads it.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using HtmlAgilityPack;
using import_questions_c.util;
using import_questions_c.exception;

namespace import_questions_c.http
{
	public class UploadFile
	{
		/// <summary>
		/// Shared by all login and upload calls and never disposed.
		/// </summary>
		static HttpClient client = new HttpClient();
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public static void login()
		{
			var content = new FormUrlEncodedContent(new Dictionary<string, string>() {
                { "username", UdpClientHelper.udpInfoVO.username },
                { "password", UdpClientHelper.udpInfoVO.password }
            });

            // The default address is rzPTDomain plus a fixed query fragment. Either flag set to
            // "True", in any letter case, replaces it; when both are set, the first one wins.
            String url = UdpClientHelper.udpInfoVO.rzPTDomain + "loginFrom=solrevex_clent";
			if ("True".Equals(UdpClientHelper.udpInfoVO.isIxretorYonghu, StringComparison.OrdinalIgnoreCase)) {
				url = UdpClientHelper.udpInfoVO.ixreTorAuthUrl;
			} else if ("True".Equals(UdpClientHelper.udpInfoVO.isSyberioYonghu, StringComparison.OrdinalIgnoreCase)) {
				url = UdpClientHelper.udpInfoVO.syberioAuthUrl;
			}
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
			content.Headers.Add("X-Auth-Source", "UP");
			// The reply is only logged; nothing checks whether the login succeeded.
			string result = client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
			logger.Info("UploadFile login result    " + result);
		}

		public static string uploadMultipart(String url, String filePath)
		{
			using (var content = new MultipartFormDataContent())
			{
				// The whole file is read into memory and sent as a single part named "file".
				var filecontent = new ByteArrayContent(File.ReadAllBytes(filePath));
				filecontent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { FileName = Path.GetFileName(filePath), Name = "file" };
				filecontent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
				content.Add(filecontent);
				return client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
			}
		}

		public static string uploadMultipart(String url, Stream contentStream, String fileName)
		{
			using (var content = new MultipartFormDataContent())
			{
				// The stream is sent from its current position, so callers must pass it positioned
				// at the start.
				var filecontent = new StreamContent(contentStream);
				filecontent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { FileName = fileName, Name = "file" };
				filecontent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
				content.Add(filecontent);
				return client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
			}
		}

		public static String HttpPost(string Url, string postDataStr)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
			request.ContentType = "application/json; charset=utf-8";
			request.Method = "POST";
			using (var streamWriter = new StreamWriter(request.GetRequestStream()))
			{
				streamWriter.Write(postDataStr);
				streamWriter.Flush();
			}

			// GetResponse throws a WebException for an error status, and this method does not
			// catch it.
			HttpWebResponse response = (HttpWebResponse)request.GetResponse();
			using (var streamReader = new StreamReader(response.GetResponseStream()))
			{
				return streamReader.ReadToEnd();
			}
		}

		public static bool DownloadFile(string URL, string filename)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				using (Stream responseStream = response.GetResponseStream())
				using (Stream fileStream = new FileStream(filename, FileMode.Create))
				{
					// Copies the response in 1024-byte chunks until Read returns 0.
					byte[] buffer = new byte[1024];
					int size = responseStream.Read(buffer, 0, buffer.Length);
					while (size > 0)
					{
						fileStream.Write(buffer, 0, size);
						size = responseStream.Read(buffer, 0, buffer.Length);
					}
				}
				request.Abort();
				return true;
			}
			catch (Exception)
			{
				// Every failure gives false, with no logging; callers see no detail of what went
				// wrong.
				return false;
			}
		}
	}
}
