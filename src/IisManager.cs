/*
 * Copies the top-level files of a source folder into a new folder under a web root, reporting
 * progress and errors through the form's static Note and Kvetch helpers. DoIisInstall refuses a
 * folder that already exists, creates it, and then calls InstallIisFiles. InstallIisFiles turns
 * any exception into an error message and a false result, which DoIisInstall uses to decide
 * whether to remove the folder.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Web;

namespace TrainingInstaller
{
	public class IisManager
	{

		public void DoIisInstall(string sourceDirPath, string wwwrootPath, string vrootName)
		{

			string installDir = Path.Combine(wwwrootPath, vrootName);

			if (Directory.Exists(installDir))
			{
				InstForm.Kvetch("The VRoot '" + installDir
					+"' already exists. Please specify another.");
				return;
			}
		
			InstForm.Note("Creating directory '" + installDir + "'");
			Directory.CreateDirectory(installDir);

			bool result = InstallIisFiles(sourceDirPath, installDir);
			if (result)
			{
				InstForm.Note("Installation complete.");
			}
			else
			{
				// The partly filled folder goes, so a retry is not refused as an existing install.
				Directory.Delete(installDir, true);
			}

		}


		private bool InstallIisFiles(string sourceDirPath, string destDirPath)
		{
			InstForm.Note("Installing files on server");

			try
			{
				DirectoryInfo sourceDir =new DirectoryInfo(sourceDirPath);
				FileInfo[] sourceFiles = sourceDir.GetFiles();

				foreach(FileInfo sourceFile in sourceFiles)
				{
					InstForm.Note("Copying file: " + sourceFile.Name);

					string destFile = Path.Combine(destDirPath, sourceFile.Name);
					// Deleting first lets CopyTo succeed, because that overload of CopyTo does not
					// overwrite an existing file.
					if (File.Exists(destFile))
					{
						File.Delete(destFile);
					}

					sourceFile.CopyTo(destFile);
				}

				return true;

			}
			catch (Exception e)
			{
				InstForm.Kvetch("Could not install files. " + e.Message);
				return false;
			}

		}


	}
}
