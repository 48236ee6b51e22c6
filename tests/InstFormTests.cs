// Tests of the installer's jobs, run through the window's own click handlers as a user runs them.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrainingInstaller.Tests
{
	/// <summary>
	/// The stand-in for the portal's web front (stubs/portal-web), on a free port of 127.0.0.1.
	/// </summary>
	public class PortalWeb : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		public readonly int Port = FreePort();
		private Process _nginx;

		public PortalWeb()
		{
			// Runs the start script with bash from the test binaries' folder, passing Root and
			// Port; with UseShellExecute off, the Process object refers to the bash process
			// itself, which is what Dispose kills.
			ProcessStartInfo start = new ProcessStartInfo("bash", "portal-web/start.sh " + Root + " " + Port);
			start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
			start.UseShellExecute = false;
			_nginx = Process.Start(start);
			// Polls up to 100 times, 100 ms apart (about 10 seconds), until a TCP connection to
			// Port is accepted; the first accepted connection returns, and if every try fails the
			// constructor throws.
			for (int tries = 0; tries < 100; tries++)
			{
				try
				{
					new TcpClient("127.0.0.1", Port).Close();
					return;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			throw new Exception("The stand-in web front did not start.");
		}

		/// <summary>
		/// Binding to port 0 lets the system pick an unused loopback port, which is read back and
		/// released; the port is free only at that moment, and a test also uses it as an address
		/// where nothing listens.
		/// </summary>
		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			_nginx.Kill();
		}
	}

	/// <summary>
	/// xUnit builds one PortalWeb for the whole class but a new InstFormTests for each test, so
	/// every test gets its own folder and window while sharing the web front; the portal tests
	/// therefore each use a different area name.
	/// </summary>
	public class InstFormTests : IClassFixture<PortalWeb>
	{
		private readonly PortalWeb _web;
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly InstForm _form;
		/// <summary>
		/// Counts the message boxes that Click's timer has closed, over every click of one test.
		/// </summary>
		private int _boxes = 0;

		/// <summary>
		/// Opens the window in a new current folder that holds copies of the shipped IisFiles and SpsFiles.
		/// </summary>
		public InstFormTests(PortalWeb web)
		{
			_web = web;
			// Copies only the top-level files of each shipped folder.
			foreach (string name in new string[] { "IisFiles", "SpsFiles" })
			{
				Directory.CreateDirectory(Path.Combine(_folder, name));
				foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name)))
				{
					File.Copy(file, Path.Combine(_folder, name, Path.GetFileName(file)));
				}
			}
			// The current folder is process-wide, which is one reason tests of this assembly run
			// one at a time.
			Environment.CurrentDirectory = _folder;
			_form = new InstForm();
		}

		private void Enter(string textBox, string text)
		{
			// Searches nested controls too; indexing [0] throws if no control has that name.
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
			// A Windows Forms timer ticks on this thread, so it can only fire while a modal
			// message box is pumping messages during the synchronous click; each tick closes at
			// most one form other than the window, leaving a second box for a later tick.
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
			// Only console output written during this click ends up in the returned text; the
			// finally block restores the console and stops the timer even when the handler throws.
			Console.SetOut(log);
			closer.Start();
			try
			{
				// OnClick is protected, so it is reached by reflection, raising the button's Click
				// event just as a user's click does.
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
			// Sorted names let two folders be compared regardless of the order the file system
			// lists them in.
			return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name).ToArray();
		}

		[Fact]
		public void StartsWithTitleIconAndHelpMenu()
		{
			Assert.Equal(InstForm.APP_TITLE, _form.Text);
			// Checks that the icon's pixel at (8, 8) is fully transparent.
			Assert.Equal(0, _form.Icon.ToBitmap().GetPixel(8, 8).A);
			MenuItem help = _form.Menu.MenuItems[0];
			Assert.Equal("Help", help.Text);
			Assert.Equal("Launch README", help.MenuItems[0].Text);
		}

		[Fact]
		public void IisInstallCopiesTopLevelFiles()
		{
			string iisFiles = Path.Combine(_folder, "IisFiles");
			// A file in a subfolder, which must not be copied (see the check on installed
			// subfolders below).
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

		[Fact]
		public void IisInstallRemovesFolderOfFailedCopy()
		{
			string installed = Path.Combine(_folder, "wwwroot", "Course");
			Enter("txtWwwRootPath", Path.Combine(_folder, "wwwroot"));
			Enter("txtFolderName", "Course");
			// Opening index.htm with FileShare.None makes its copy fail; once the lock is
			// released, the second click succeeds only if the failed folder was removed, and the
			// one box counted is the failure's.
			using (File.Open(Path.Combine(_folder, "IisFiles", "index.htm"), FileMode.Open, FileAccess.Read, FileShare.None))
			{
				Click("btnStandardInstall");
			}

			Assert.StartsWith("Could not install files", Status);
			Assert.False(Directory.Exists(installed));
			Click("btnStandardInstall");
			Assert.Equal("Installation complete.", Status);
			Assert.Equal(1, _boxes);
		}

		[Fact]
		public void SpsInstallUploadsEachFile()
		{
			// More files than the two connections that the runtime opens to one server at a time.
			string spsFiles = Path.Combine(_folder, "SpsFiles");
			File.WriteAllText(Path.Combine(spsFiles, "two.htm"), "two");
			File.WriteAllText(Path.Combine(spsFiles, "three.htm"), "three");
			Enter("txtSiteUrl", "127.0.0.1:" + _web.Port);
			Enter("txtAreaName", "Course");

			Click("btnSpsInstall");

			Assert.Equal(0, _boxes);
			Assert.Equal("Installation complete.", Status);
			// Fetches each file back from the web front under the area's path and compares it byte
			// for byte.
			WebClient client = new WebClient();
			foreach (string name in FileNames(spsFiles))
			{
				string url = "http://127.0.0.1:" + _web.Port + "/Course/" + name;
				Assert.Equal(File.ReadAllBytes(Path.Combine(spsFiles, name)), client.DownloadData(url));
			}
		}

		[Theory]
		[InlineData("<ENTER PORTAL NAME HERE>")]
		[InlineData(" ")]
		public void SpsInstallRefusesMissingPortalName(string portalName)
		{
			// Both the placeholder text and a blank name count as missing, and no file copy may be
			// attempted.
			Enter("txtSiteUrl", portalName);

			string log = Click("btnSpsInstall");

			Assert.Equal(1, _boxes);
			Assert.StartsWith("Please specify the Portal Name", Status);
			Assert.DoesNotContain("Copying file", log);
		}

		[Fact]
		public void SpsInstallRefusesLocalhost()
		{
			Enter("txtSiteUrl", "localhost:" + _web.Port);
			Enter("txtAreaName", "Local");

			Click("btnSpsInstall");

			Assert.Equal(1, _boxes);
			Assert.Contains("'localhost' is not supported", Status);
			// No area folder may appear under the web front's root.
			Assert.False(Directory.Exists(Path.Combine(_web.Root, "Local")));
		}

		[Fact]
		public void SpsInstallRefusesSameAreaTwice()
		{
			Enter("txtSiteUrl", "127.0.0.1:" + _web.Port);
			Enter("txtAreaName", "Twice");

			Click("btnSpsInstall");
			Assert.Equal("Installation complete.", Status);
			// The first install's area stays committed in the portal's in-memory site for the rest
			// of the process, so the repeat is refused with one box.
			Click("btnSpsInstall");

			Assert.Equal(1, _boxes);
			Assert.Contains("'Twice' already exists", Status);
		}

		[Fact]
		public void SpsInstallRollsBackFailedUpload()
		{
			// A port with nothing listening, so every upload fails.
			Enter("txtSiteUrl", "127.0.0.1:" + PortalWeb.FreePort());
			Enter("txtAreaName", "Rollback");

			// The second attempt must not meet "already exists", which shows the first rollback
			// removed the area; each attempt opens one box.
			for (int attempt = 0; attempt < 2; attempt++)
			{
				string log = Click("btnSpsInstall");
				Assert.Contains("Could not install files", log);
				Assert.DoesNotContain("already exists", log);
				Assert.Equal("Installation rollback complete. Training area was not installed.", Status);
			}
			Assert.Equal(2, _boxes);
		}

		[Fact]
		public void SpsInstallReleasesConnectionOfFailedUpload()
		{
			Enter("txtSiteUrl", "127.0.0.1:" + _web.Port);
			Enter("txtAreaName", "Locked");
			// As many failed uploads as the connections that the runtime opens to one server at a time.
			using (File.Open(Path.Combine(_folder, "SpsFiles", "index.htm"), FileMode.Open, FileAccess.Read, FileShare.None))
			{
				// Two failed installs while index.htm is locked.
				Click("btnSpsInstall");
				Click("btnSpsInstall");
			}

			Stopwatch watch = Stopwatch.StartNew();
			// If the failed uploads still held their connections, this install would have to wait
			// for one; it must finish within 30 seconds, and the two boxes counted come from the
			// two failures.
			Click("btnSpsInstall");
			Assert.Equal("Installation complete.", Status);
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "The install waited " + watch.Elapsed + " for a connection.");
			Assert.Equal(2, _boxes);
		}
	}
}
