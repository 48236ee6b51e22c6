// Tests of the installer's jobs, run through the window's own click handlers as a user runs them.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrainingInstaller.Tests
{
	public class InstFormTests
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly InstForm _form;
		private int _boxes = 0;

		/// <summary>
		/// Opens the window in a new current folder that holds copies of the shipped IisFiles and SpsFiles.
		/// </summary>
		public InstFormTests()
		{
			foreach (string name in new string[] { "IisFiles", "SpsFiles" })
			{
				Directory.CreateDirectory(Path.Combine(_folder, name));
				foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name)))
				{
					File.Copy(file, Path.Combine(_folder, name, Path.GetFileName(file)));
				}
			}
			Environment.CurrentDirectory = _folder;
			_form = new InstForm();
		}

		private void Enter(string textBox, string text)
		{
			_form.Controls.Find(textBox, true)[0].Text = text;
		}

		private string Status
		{
			get
			{
				return _form.Controls.Find("txtStatus", true)[0].Text;
			}
		}

		/// <summary>
		/// Clicks the button, closes and counts each message box that opens, and returns what the
		/// installer noted on the console.
		/// </summary>
		private string Click(string button)
		{
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
			closer.Interval = 100;
			closer.Tick += delegate
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open != _form)
					{
						_boxes++;
						open.Close();
						return;
					}
				}
			};
			Console.SetOut(log);
			closer.Start();
			try
			{
				typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(_form.Controls.Find(button, true)[0], new object[] { EventArgs.Empty });
			}
			finally
			{
				closer.Dispose();
				Console.SetOut(console);
			}
			return log.ToString();
		}

		private static string[] FileNames(string folder)
		{
			return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name).ToArray();
		}

		[Fact]
		public void StartsWithTitleIconAndHelpMenu()
		{
			Assert.Equal(InstForm.APP_TITLE, _form.Text);
			Assert.Equal(0, _form.Icon.ToBitmap().GetPixel(8, 8).A);
			MenuItem help = _form.Menu.MenuItems[0];
			Assert.Equal("Help", help.Text);
			Assert.Equal("Launch README", help.MenuItems[0].Text);
		}

		[Fact]
		public void IisInstallCopiesTopLevelFiles()
		{
			string iisFiles = Path.Combine(_folder, "IisFiles");
			Directory.CreateDirectory(Path.Combine(iisFiles, "sub"));
			File.WriteAllText(Path.Combine(iisFiles, "sub", "page.htm"), "sub");
			string installed = Path.Combine(_folder, "wwwroot", "Course");
			Enter("txtWwwRootPath", Path.Combine(_folder, "wwwroot"));
			Enter("txtFolderName", "Course");

			Click("btnStandardInstall");

			Assert.Equal(0, _boxes);
			Assert.Equal("Installation complete.", Status);
			Assert.Equal(FileNames(iisFiles), FileNames(installed));
			Assert.Empty(Directory.GetDirectories(installed));
			foreach (string name in FileNames(iisFiles))
			{
				Assert.Equal(File.ReadAllBytes(Path.Combine(iisFiles, name)), File.ReadAllBytes(Path.Combine(installed, name)));
			}
		}

		[Fact]
		public void IisInstallRefusesExistingFolder()
		{
			string installed = Path.Combine(_folder, "wwwroot", "Course");
			Directory.CreateDirectory(installed);
			Enter("txtWwwRootPath", Path.Combine(_folder, "wwwroot"));
			Enter("txtFolderName", "Course");

			Click("btnStandardInstall");

			Assert.Equal(1, _boxes);
			Assert.Contains("already exists", Status);
			Assert.Empty(Directory.GetFileSystemEntries(installed));
		}
	}
}
