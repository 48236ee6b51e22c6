/*
 * Installs training files into a new SharePoint area. DoSpsInstall checks the URL, creates the
 * area through SPS, builds the area's full URL, and uploads each top-level file of the source
 * folder with an HTTP PUT. If an upload fails, the area created earlier is deleted again. Errors
 * are shown as form messages rather than thrown, and _sps keeps the connection from area creation
 * through rollback.
 */
using System;
using System.IO;
using System.Net;
using System.Web;

namespace TrainingInstaller
{
	public class SpsManager
	{

		private SPS _sps = null;

		/// <summary>
		/// Copies in 1 KB chunks until Read returns 0; a 2500-byte file goes out as 1024, 1024 and
		/// 452 bytes.
		/// </summary>
		private static void CopyStream(Stream inStream, Stream outStream)
		{
			const int bufferSize = 1024;

			byte[] buf = new byte[bufferSize];
			int count;

			while ((count = inStream.Read(buf, 0, buf.Length)) > 0)
			{
				outStream.Write(buf, 0, count);
			}
		}

		private static void Copy(Uri destUri, string sourceFile)
		{

			// put the file in SPS
			WebRequest putRequest = WebRequest.Create(destUri);
			putRequest.Method = "PUT";
			putRequest.Credentials = CredentialCache.DefaultCredentials;
			// Translate: F is a WebDAV extension header asking the server to handle the target as
			// a plain file rather than process it as a script.
			putRequest.Headers.Add("Translate", "F");

			Stream outstream = putRequest.GetRequestStream();
			try
			{
				using (Stream instream = File.OpenRead(sourceFile))
				{
					CopyStream(instream, outstream);
				}

				outstream.Close();
			}
			catch
			{
				// An upload that fails midway is aborted, which releases its connection to the server.
				putRequest.Abort();
				throw;
			}

			// Reading and closing the response completes the PUT; an error status from the server
			// surfaces here as a WebException.
			putRequest.GetResponse().Close();

		}

		private bool InstallSpsFiles(string sourceDirPath, string destAreaPath)
		{
			InstForm.Note("Installing files on server");

			try
			{
				DirectoryInfo sourceDir =new DirectoryInfo(sourceDirPath);
				FileInfo[] sourceFiles = sourceDir.GetFiles();

				foreach(FileInfo sourceFile in sourceFiles)
				{
					InstForm.Note("Copying file: " + sourceFile.Name);
					Copy(new Uri(destAreaPath + "/" + sourceFile.Name), sourceFile.FullName);
				}

				return true;

			}
			catch (Exception e)
			{
				InstForm.Kvetch("Could not install files. " + e.Message);
				return false;
			}

		}

		private string CreateSpsArea(string siteUrl, string areaName)
		{

			InstForm.Note("Installing training materials on " + siteUrl + " as " + areaName);
				
			try
			{

				InstForm.Note("Connecting to SharePoint server at: " + siteUrl);
				_sps = new SPS(siteUrl);

				if (_sps.AreaExists(areaName))
				{
					InstForm.Kvetch("The topic '" + areaName + "' already exists. Please specify another name.");
					// An empty string is the failure signal that DoSpsInstall checks for; the
					// catch blocks below fall through to the same result.
					return "";
				}

				InstForm.Note("Creating topic: " + areaName);
				string areaUrl = _sps.CreateArea(areaName);

				InstForm.Note("Topic '" + areaName + "' has been created.");
				return areaUrl;

			}
			catch (System.IO.FileNotFoundException)
			{
				InstForm.Kvetch("You are attempting to install on a non-SharePoint machine or remotely. Please refer to the README for system requirements. Installation aborted.");
			}
			catch (Exception e)
			{
				InstForm.Kvetch(e.GetType().FullName);
				InstForm.Kvetch("An error occurred during installation. \n\nDetails:\n" + e.Message);
			}

			return "";

		}


		public void DoSpsInstall(string sourceDirPath, string siteUrl, string areaName)
		{
			if (!PassesWeakValidation(siteUrl)) return;

			string areaPath = CreateSpsArea(siteUrl, areaName);
			if (areaPath == null || areaPath.Trim().Length == 0) return;

			if (siteUrl.EndsWith("/")) siteUrl = siteUrl.Substring(0, siteUrl.Length - 1);
			if (areaPath.StartsWith("/")) areaPath = areaPath.Substring(1, areaPath.Length - 1);

			string destAreaUrl = siteUrl + "/" + areaPath;

			bool result = InstallSpsFiles(sourceDirPath, destAreaUrl);
			if (result)
			{
				InstForm.Note("Installation complete.");
			}
			else
			{	// Rollback
				InstForm.Note("Rolling back installation.");

				// Rollback looks the area up by the name it was created under, without any
				// trailing slash.
				if (areaName.EndsWith("/")) areaName = areaName.Substring(0, areaName.Length - 1);
				{
					_sps.DeleteArea(areaName);
				}

				InstForm.Note("Installation rollback complete. Training area was not installed.");

			}
		}

		

		private bool PassesWeakValidation(string siteUrl)
		{
			if (siteUrl.Trim().Length == 0)
			{
				InstForm.Kvetch("Please provide the full Server Url including 'http://'.");
				return false;
			}
			else if (siteUrl.IndexOf("http://") == -1)
			{
				InstForm.Kvetch("Please provide the full Server Url including 'http://'.");
				return false;
			}
			else if (siteUrl.ToLower().IndexOf("http://localhost") > -1)
			{
				InstForm.Kvetch("The Server Url you have provided is not valid. Note that 'localhost' is not supported. Please use the server's name.");
				return false;
			}

			return true;
		}

	}
}
