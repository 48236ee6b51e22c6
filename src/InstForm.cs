/*
 * Runs the installer's only window, which collects either a portal name and area name for the
 * SharePoint route or a web root path and folder name for the file-copy route, and passes them to
 * SpsManager or IisManager. The constructor stores the form in a static field so that the static
 * Ask, Kvetch and Note helpers used by the other classes can reach it. Each install button copies
 * the text boxes into private fields through GetFormData, then Install runs the chosen route on
 * the UI thread. Note pumps messages so status updates appear during that work. The README opens
 * the first time the window is activated.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Web;
using Microsoft.SharePoint.Portal;
using Microsoft.SharePoint.Portal.SiteData;
using Microsoft.SharePoint.Portal.Topology;

namespace TrainingInstaller
{
    public class InstForm : System.Windows.Forms.Form
    {

        private System.Windows.Forms.Label lblPortalName;
        private System.Windows.Forms.ToolTip areaNameToolTip;
        private System.Windows.Forms.Label lblAreaName;
        private System.Windows.Forms.ToolTip webRootPathToolTip;
        private System.Windows.Forms.Label lblWwwRootPath;
        private System.Windows.Forms.Label lblFolderName;
        private System.Windows.Forms.ToolTip folderNameToolTip;

        private System.Windows.Forms.TextBox txtStatus;
        private System.Windows.Forms.Label label5;

        private System.Windows.Forms.TextBox txtWwwRootPath;
        private System.Windows.Forms.TextBox txtFolderName;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btnSpsInstall;
        private System.Windows.Forms.Button btnStandardInstall;
        private System.Windows.Forms.TextBox txtAreaName;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        // General constants

        public const string APP_TITLE = "SharePoint Portal Server 2003 End-User Training Installer";
        public const string APP_SHORT_TITLE = "SPS Training Installer";

        // Form data fields

        private System.Windows.Forms.TextBox txtSiteUrl;
        private System.Windows.Forms.ToolTip portalNameToolTip;
        /// <summary>
        /// These fields hold copies of the text boxes, refreshed by GetFormData on each button
        /// click; they stay empty until then.
        /// </summary>
        private string _wwwrootPath = "";
        private string _vrootName = "";
        private string _siteUrl = "";
        private string _areaName = "";

        private void InstForm_Closed(object sender, System.EventArgs e)
        {
        }


        /// <summary>
        /// Opens readme.txt from the current working directory with the program the system
        /// associates with that file type; disposing the Process object releases only this handle
        /// and does not close the launched program.
        /// </summary>
        private void LaunchReadme()
        {
            Process p = new Process();
            p.StartInfo.FileName = Path.Combine(Environment.CurrentDirectory, "readme.txt");
            p.Start();
            p.Dispose();
        }

        public void CreateMainMenu()
        {
            MainMenu mainMenu = new MainMenu();
            MenuItem helpMenuItem = new MenuItem();
            helpMenuItem.Text = "Help";


            MenuItem readmeMenuItem = new MenuItem();
            readmeMenuItem.Text = "Launch README";
            readmeMenuItem.Click += new EventHandler(readmeMenuItem_Click);


            mainMenu.MenuItems.Add (helpMenuItem );
            helpMenuItem.MenuItems.Add (readmeMenuItem );

            this.Menu = mainMenu;

        }

        private void readmeMenuItem_Click (object sender, 
            System.EventArgs e) 
        {
            LaunchReadme();
        }

        /// <summary>
        /// Source folders resolve against Environment.CurrentDirectory, not the executable's
        /// folder, so IisFiles, SpsFiles and readme.txt are found only when the program starts in
        /// the folder that holds them.
        /// </summary>
        private string IisFilesPath
        {
            get
            {
                return Path.Combine(Environment.CurrentDirectory, "IisFiles");
            }
        }
        private string SpsFilesPath
        {
            get
            {
                return Path.Combine(Environment.CurrentDirectory, "SpsFiles");
            }
        }

        /// <summary>
        /// Shows a Yes/No box owned by the main form and returns true only when Yes is chosen.
        /// </summary>
        public static bool Ask(string s)
        {
            DialogResult result = MessageBox.Show(_trainingInstallerForm, s, APP_SHORT_TITLE, MessageBoxButtons.YesNo);

            if (result == DialogResult.Yes)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Shows a modal message, then repeats it in the status line so the last error stays
        /// visible after the box closes.
        /// </summary>
        public static void Kvetch(string s)
        {
            MessageBox.Show(_trainingInstallerForm, s, APP_SHORT_TITLE);
            Note(s);
        }


        /// <summary>
        /// Only line feeds are removed, since the status box is single-line. The text is also
        /// written to the console, and DoEvents lets the box repaint while an install blocks the UI
        /// thread.
        /// </summary>
        public static void Note(string s)
        {
            s = s.Replace("\n", "");
            _trainingInstallerForm.txtStatus.Text = s;
            Console.WriteLine(s);
            Application.DoEvents();
        }


        private void GetFormData()
        {
            _wwwrootPath = txtWwwRootPath.Text;
            _vrootName = txtFolderName.Text;
            _siteUrl = txtSiteUrl.Text;
            _areaName = txtAreaName.Text;
        }


        private void btnSpsInstall_Click(object sender, System.EventArgs e)
        {
            GetFormData();

            // Please provide a site name
            if (_siteUrl.Trim().Length == 0 || _siteUrl.StartsWith("<") || _siteUrl.StartsWith(">"))
            {
                // Reached for blank input or for text starting with an angle bracket, which covers
                // the untouched placeholder "<ENTER PORTAL NAME HERE>".
                Kvetch("Please specify the Portal Name. For example, \"MyPortal\"");
                return;
            }

            Note("Loading libraries (this may take 10 - 20 seconds)");

            Install(true);
        }

        private void btnStandardInstall_Click(object sender, System.EventArgs e)
        {
            GetFormData();

            Note("Copying files (this may take 10 - 20 seconds)");

            Install(false);
        }

        /// <summary>
        /// Runs the chosen install synchronously under a wait cursor. Exceptions that the managers
        /// do not handle themselves are shown here, and the finally block restores the cursor in
        /// every case.
        /// </summary>
        private void Install(bool isSps)
        {
            Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;
            // Lets the wait cursor appear before the long-running work begins.
            Application.DoEvents();

            try
            {

                if (isSps)
                {
                    SpsManager spsManager = new SpsManager();
                    spsManager.DoSpsInstall(SpsFilesPath, "http://" + _siteUrl + "/", _areaName);
                }
                else
                {
                    IisManager iisManager = new IisManager();
                    iisManager.DoIisInstall(IisFilesPath, _wwwrootPath, _vrootName);
                }

            }
            catch (Exception e)
            {
                Kvetch("An error occurred during installation: " + e.Message);
            }
            finally
            {
                Cursor = oldCursor;
            }
        }


        /// <summary>
        /// Makes the first-activation work run only once, because Activated fires each time the
        /// window regains focus.
        /// </summary>
        bool _activateEventHappened = false;
        protected override void OnActivated(EventArgs e)
        {
            if (!_activateEventHappened) 
            {
                _activateEventHappened = true;
                btnSpsInstall.Focus();
                LaunchReadme();
            }
            base.OnActivated (e);
        }




        /// <summary>
        /// InitializeComponent runs first because the menu and tool tips need the controls it
        /// creates. _trainingInstallerForm is set last, so the static helpers should not be used
        /// until construction finishes.
        /// </summary>
        public InstForm()
        {
            this.Closed +=new EventHandler(InstForm_Closed);
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            CreateMainMenu();

            // Create tool tips

            string portalNameTip = "Enter the name of the portal here (ex: \"MyPortal\").";
            portalNameToolTip.SetToolTip(lblPortalName, portalNameTip);
            portalNameToolTip.SetToolTip(txtSiteUrl, portalNameTip);

            string areaNameTip = "Name of the area that will be created on your SharePoint portal (ex: \"Training\").";
            areaNameToolTip.SetToolTip(lblAreaName, areaNameTip);
            areaNameToolTip.SetToolTip(txtAreaName, areaNameTip);

            string webRootPathTip = "Path to the IIS web root. This is usually \"C:\\Inetpub\\wwwroot\". \nIf you are installing without a web server, use a directory like \"C:\\SharePoint\".";
            webRootPathToolTip.SetToolTip(lblWwwRootPath, webRootPathTip);
            webRootPathToolTip.SetToolTip(txtWwwRootPath, webRootPathTip);

            string folderNameTip = "Name of the folder that will be created in the web root (ex: \"Training\").";
            folderNameToolTip.SetToolTip(lblFolderName, folderNameTip);
            folderNameToolTip.SetToolTip(txtFolderName, folderNameTip);

            _trainingInstallerForm = this;

        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(InstForm));
            this.txtSiteUrl = new System.Windows.Forms.TextBox();
            this.lblPortalName = new System.Windows.Forms.Label();
            this.btnSpsInstall = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnStandardInstall = new System.Windows.Forms.Button();
            this.txtWwwRootPath = new System.Windows.Forms.TextBox();
            this.lblWwwRootPath = new System.Windows.Forms.Label();
            this.txtFolderName = new System.Windows.Forms.TextBox();
            this.lblFolderName = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblAreaName = new System.Windows.Forms.Label();
            this.txtAreaName = new System.Windows.Forms.TextBox();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.portalNameToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.areaNameToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.webRootPathToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.folderNameToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtSiteUrl
            // 
            this.txtSiteUrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSiteUrl.Location = new System.Drawing.Point(16, 56);
            this.txtSiteUrl.Name = "txtSiteUrl";
            this.txtSiteUrl.Size = new System.Drawing.Size(200, 20);
            this.txtSiteUrl.TabIndex = 1;
            this.txtSiteUrl.Text = "<ENTER PORTAL NAME HERE>";
            // 
            // lblPortalName
            // 
            this.lblPortalName.Location = new System.Drawing.Point(16, 40);
            this.lblPortalName.Name = "lblPortalName";
            this.lblPortalName.Size = new System.Drawing.Size(184, 16);
            this.lblPortalName.TabIndex = 3;
            this.lblPortalName.Text = "Portal Name:";
            // 
            // btnSpsInstall
            // 
            this.btnSpsInstall.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSpsInstall.Location = new System.Drawing.Point(64, 160);
            this.btnSpsInstall.Name = "btnSpsInstall";
            this.btnSpsInstall.Size = new System.Drawing.Size(104, 40);
            this.btnSpsInstall.TabIndex = 4;
            this.btnSpsInstall.Text = "SharePoint Install";
            this.btnSpsInstall.Click += new System.EventHandler(this.btnSpsInstall_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnStandardInstall);
            this.groupBox1.Controls.Add(this.txtWwwRootPath);
            this.groupBox1.Controls.Add(this.lblWwwRootPath);
            this.groupBox1.Controls.Add(this.txtFolderName);
            this.groupBox1.Controls.Add(this.lblFolderName);
            this.groupBox1.Location = new System.Drawing.Point(272, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(232, 224);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "IIS Install";
            // 
            // btnStandardInstall
            // 
            this.btnStandardInstall.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnStandardInstall.Location = new System.Drawing.Point(64, 160);
            this.btnStandardInstall.Name = "btnStandardInstall";
            this.btnStandardInstall.Size = new System.Drawing.Size(104, 40);
            this.btnStandardInstall.TabIndex = 5;
            this.btnStandardInstall.Text = "IIS Install";
            this.btnStandardInstall.Click += new System.EventHandler(this.btnStandardInstall_Click);
            // 
            // txtWwwRootPath
            // 
            this.txtWwwRootPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtWwwRootPath.Location = new System.Drawing.Point(16, 56);
            this.txtWwwRootPath.Name = "txtWwwRootPath";
            this.txtWwwRootPath.Size = new System.Drawing.Size(200, 20);
            this.txtWwwRootPath.TabIndex = 7;
            this.txtWwwRootPath.Text = "C:\\Inetpub\\wwwroot";
            // 
            // lblWwwRootPath
            // 
            this.lblWwwRootPath.Location = new System.Drawing.Point(16, 40);
            this.lblWwwRootPath.Name = "lblWwwRootPath";
            this.lblWwwRootPath.Size = new System.Drawing.Size(184, 16);
            this.lblWwwRootPath.TabIndex = 8;
            this.lblWwwRootPath.Text = "Web Root Path:";
            // 
            // txtFolderName
            // 
            this.txtFolderName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtFolderName.Location = new System.Drawing.Point(16, 112);
            this.txtFolderName.Name = "txtFolderName";
            this.txtFolderName.Size = new System.Drawing.Size(200, 20);
            this.txtFolderName.TabIndex = 9;
            this.txtFolderName.Text = "Training";
            // 
            // lblFolderName
            // 
            this.lblFolderName.Location = new System.Drawing.Point(16, 96);
            this.lblFolderName.Name = "lblFolderName";
            this.lblFolderName.Size = new System.Drawing.Size(184, 16);
            this.lblFolderName.TabIndex = 10;
            this.lblFolderName.Text = "Folder Name:";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lblAreaName);
            this.groupBox2.Controls.Add(this.txtAreaName);
            this.groupBox2.Controls.Add(this.btnSpsInstall);
            this.groupBox2.Controls.Add(this.lblPortalName);
            this.groupBox2.Controls.Add(this.txtSiteUrl);
            this.groupBox2.Location = new System.Drawing.Point(16, 16);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(232, 224);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "SharePoint Install";
            // 
            // lblAreaName
            // 
            this.lblAreaName.Location = new System.Drawing.Point(16, 96);
            this.lblAreaName.Name = "lblAreaName";
            this.lblAreaName.Size = new System.Drawing.Size(184, 16);
            this.lblAreaName.TabIndex = 6;
            this.lblAreaName.Text = "Area Name:";
            // 
            // txtAreaName
            // 
            this.txtAreaName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAreaName.Location = new System.Drawing.Point(16, 112);
            this.txtAreaName.Name = "txtAreaName";
            this.txtAreaName.Size = new System.Drawing.Size(200, 20);
            this.txtAreaName.TabIndex = 5;
            this.txtAreaName.Text = "Training";
            // 
            // txtStatus
            // 
            this.txtStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtStatus.Location = new System.Drawing.Point(24, 272);
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.Size = new System.Drawing.Size(472, 20);
            this.txtStatus.TabIndex = 7;
            this.txtStatus.Text = "";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(24, 256);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(184, 16);
            this.label5.TabIndex = 11;
            this.label5.Text = "Status:";
            // 
            // portalNameToolTip
            // 
            this.portalNameToolTip.AutomaticDelay = 200;
            this.portalNameToolTip.AutoPopDelay = 10000;
            this.portalNameToolTip.InitialDelay = 200;
            this.portalNameToolTip.ReshowDelay = 40;
            // 
            // areaNameToolTip
            // 
            this.areaNameToolTip.AutomaticDelay = 200;
            this.areaNameToolTip.AutoPopDelay = 10000;
            this.areaNameToolTip.InitialDelay = 200;
            this.areaNameToolTip.ReshowDelay = 40;
            // 
            // webRootPathToolTip
            // 
            this.webRootPathToolTip.AutomaticDelay = 200;
            this.webRootPathToolTip.AutoPopDelay = 10000;
            this.webRootPathToolTip.InitialDelay = 200;
            this.webRootPathToolTip.ReshowDelay = 40;
            // 
            // folderNameToolTip
            // 
            this.folderNameToolTip.AutomaticDelay = 200;
            this.folderNameToolTip.AutoPopDelay = 10000;
            this.folderNameToolTip.InitialDelay = 200;
            this.folderNameToolTip.ReshowDelay = 40;
            // 
            // InstForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(520, 309);
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.label5);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "InstForm";
            this.Text = APP_TITLE;
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Note dereferences this field, so Note and Kvetch fail while it is still null.
        /// </summary>
        private static InstForm _trainingInstallerForm = null;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            Application.Run(new InstForm());
        }
    }










}
