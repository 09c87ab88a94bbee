/*
 * A Windows Forms window that shows one CDO configuration's surrogate name, CDO machine, Exchange
 * server and account fields. It relays menu and button actions to a CDOConfig object as text
 * commands through Notify. SetCDOConfig must be called before use, because every handler except
 * File, Close dereferences that field. The two Test actions and OK first copy the text boxes into
 * the configuration through RefreshCDOConfig, and OK then closes the window; the other actions
 * only notify.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.DirectoryServices;
using Microsoft.Win32;
using CDOTest;
using DCOMCONFIGLib;
using Com.Ixrivik.Exchange;
using Com.Ixrivik.Exchange.Utilities;
using Com.Ixrivik.Exchange.DCOMConfig;

namespace Com.Ixrivik.Exchange.GUI
{
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// These seven boxes are public, and RefreshCDOConfig reads them back into the
		/// configuration; four of them are read-only in the designer settings.
		/// </summary>
		public System.Windows.Forms.TextBox txtSurrogateName;
		public System.Windows.Forms.TextBox txtCDOMachine;
		public System.Windows.Forms.TextBox txtExchangeServer;
		public System.Windows.Forms.TextBox txtDomain;
		public System.Windows.Forms.TextBox txtUsername;
		public System.Windows.Forms.TextBox txtPassword;
		public System.Windows.Forms.TextBox txtMailbox;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.ErrorProvider errorProvider1;

		//control attributes
		private System.Windows.Forms.Button btnTestCDO;
		private System.Windows.Forms.Label lblSurrogateName;
		private System.Windows.Forms.Label lblCDOMachine;
		private System.Windows.Forms.Label lblExchangeServer;
		private System.Windows.Forms.GroupBox grpJavaExchangeAdmin;
		private System.Windows.Forms.Button btnChangeUser;
		private System.Windows.Forms.Label lblMailbox;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Label lblUsername;
		private System.Windows.Forms.Label lblDomain;

		private System.Windows.Forms.MenuItem menuConfiguration;
		private System.Windows.Forms.MenuItem menuNewConfig;
		private System.Windows.Forms.MenuItem menuDeleteConfig;
		private System.Windows.Forms.MenuItem menuTestConfig;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuClose;
		/// <summary>
		/// Stays null until SetCDOConfig is called.
		/// </summary>
		private CDOConfig cdoConfig;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
			
		/// <summary>
		/// The form only keeps the reference, so changes made through RefreshCDOConfig go to the
		/// caller's object.
		/// </summary>
		public void SetCDOConfig(CDOConfig cdoConfig) {
			this.cdoConfig = cdoConfig;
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
			this.lblSurrogateName = new System.Windows.Forms.Label();
			this.txtSurrogateName = new System.Windows.Forms.TextBox();
			this.txtCDOMachine = new System.Windows.Forms.TextBox();
			this.lblCDOMachine = new System.Windows.Forms.Label();
			this.txtExchangeServer = new System.Windows.Forms.TextBox();
			this.lblExchangeServer = new System.Windows.Forms.Label();
			this.grpJavaExchangeAdmin = new System.Windows.Forms.GroupBox();
			this.btnChangeUser = new System.Windows.Forms.Button();
			this.txtMailbox = new System.Windows.Forms.TextBox();
			this.lblMailbox = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.lblUsername = new System.Windows.Forms.Label();
			this.txtDomain = new System.Windows.Forms.TextBox();
			this.lblDomain = new System.Windows.Forms.Label();
			this.btnTestCDO = new System.Windows.Forms.Button();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuClose = new System.Windows.Forms.MenuItem();
			this.menuConfiguration = new System.Windows.Forms.MenuItem();
			this.menuNewConfig = new System.Windows.Forms.MenuItem();
			this.menuDeleteConfig = new System.Windows.Forms.MenuItem();
			this.menuTestConfig = new System.Windows.Forms.MenuItem();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider();
			this.btnOK = new System.Windows.Forms.Button();
			this.grpJavaExchangeAdmin.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblSurrogateName
			// 
			this.lblSurrogateName.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSurrogateName.Location = new System.Drawing.Point(24, 20);
			this.lblSurrogateName.Name = "lblSurrogateName";
			this.lblSurrogateName.Size = new System.Drawing.Size(136, 24);
			this.lblSurrogateName.TabIndex = 2;
			this.lblSurrogateName.Text = "Surrogate Name";
			// 
			// txtSurrogateName
			// 
			this.txtSurrogateName.AccessibleName = "txtSurrogateName";
			this.txtSurrogateName.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtSurrogateName.Location = new System.Drawing.Point(141, 20);
			this.txtSurrogateName.Name = "txtSurrogateName";
			this.txtSurrogateName.ReadOnly = true;
			this.txtSurrogateName.Size = new System.Drawing.Size(176, 21);
			this.txtSurrogateName.TabIndex = 3;
			this.txtSurrogateName.TabStop = false;
			this.txtSurrogateName.Text = "";
			// 
			// txtCDOMachine
			// 
			this.txtCDOMachine.AccessibleName = "txtSurrogateName";
			this.txtCDOMachine.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtCDOMachine.Location = new System.Drawing.Point(141, 52);
			this.txtCDOMachine.Name = "txtCDOMachine";
			this.txtCDOMachine.ReadOnly = true;
			this.txtCDOMachine.Size = new System.Drawing.Size(176, 21);
			this.txtCDOMachine.TabIndex = 5;
			this.txtCDOMachine.TabStop = false;
			this.txtCDOMachine.Text = "";
			// 
			// lblCDOMachine
			// 
			this.lblCDOMachine.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCDOMachine.Location = new System.Drawing.Point(24, 52);
			this.lblCDOMachine.Name = "lblCDOMachine";
			this.lblCDOMachine.Size = new System.Drawing.Size(136, 24);
			this.lblCDOMachine.TabIndex = 4;
			this.lblCDOMachine.Text = "CDO Machine";
			// 
			// txtExchangeServer
			// 
			this.txtExchangeServer.AccessibleName = "txtSurrogateName";
			this.txtExchangeServer.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtExchangeServer.Location = new System.Drawing.Point(141, 84);
			this.txtExchangeServer.Name = "txtExchangeServer";
			this.txtExchangeServer.Size = new System.Drawing.Size(176, 21);
			this.txtExchangeServer.TabIndex = 2;
			this.txtExchangeServer.Text = "";
			// 
			// lblExchangeServer
			// 
			this.lblExchangeServer.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblExchangeServer.Location = new System.Drawing.Point(24, 84);
			this.lblExchangeServer.Name = "lblExchangeServer";
			this.lblExchangeServer.Size = new System.Drawing.Size(136, 24);
			this.lblExchangeServer.TabIndex = 6;
			this.lblExchangeServer.Text = "Exchange Server";
			// 
			// grpJavaExchangeAdmin
			// 
			this.grpJavaExchangeAdmin.Controls.Add(this.btnChangeUser);
			this.grpJavaExchangeAdmin.Controls.Add(this.txtMailbox);
			this.grpJavaExchangeAdmin.Controls.Add(this.lblMailbox);
			this.grpJavaExchangeAdmin.Controls.Add(this.txtPassword);
			this.grpJavaExchangeAdmin.Controls.Add(this.lblPassword);
			this.grpJavaExchangeAdmin.Controls.Add(this.txtUsername);
			this.grpJavaExchangeAdmin.Controls.Add(this.lblUsername);
			this.grpJavaExchangeAdmin.Controls.Add(this.txtDomain);
			this.grpJavaExchangeAdmin.Controls.Add(this.lblDomain);
			this.grpJavaExchangeAdmin.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.grpJavaExchangeAdmin.Location = new System.Drawing.Point(24, 117);
			this.grpJavaExchangeAdmin.Name = "grpJavaExchangeAdmin";
			this.grpJavaExchangeAdmin.Size = new System.Drawing.Size(304, 208);
			this.grpJavaExchangeAdmin.TabIndex = 8;
			this.grpJavaExchangeAdmin.TabStop = false;
			this.grpJavaExchangeAdmin.Text = "Java-Exchange User Account";
			// 
			// btnChangeUser
			// 
			this.btnChangeUser.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnChangeUser.Location = new System.Drawing.Point(155, 162);
			this.btnChangeUser.Name = "btnChangeUser";
			this.btnChangeUser.Size = new System.Drawing.Size(112, 24);
			this.btnChangeUser.TabIndex = 4;
			this.btnChangeUser.Text = "Change User . . . ";
			this.btnChangeUser.Click += new System.EventHandler(this.btnChangeUser_Click);
			// 
			// txtMailbox
			// 
			this.txtMailbox.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtMailbox.Location = new System.Drawing.Point(115, 130);
			this.txtMailbox.Name = "txtMailbox";
			this.txtMailbox.Size = new System.Drawing.Size(152, 21);
			this.txtMailbox.TabIndex = 3;
			this.txtMailbox.Text = "";
			// 
			// lblMailbox
			// 
			this.lblMailbox.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblMailbox.Location = new System.Drawing.Point(35, 130);
			this.lblMailbox.Name = "lblMailbox";
			this.lblMailbox.Size = new System.Drawing.Size(88, 24);
			this.lblMailbox.TabIndex = 6;
			this.lblMailbox.Text = "Mailbox";
			// 
			// txtPassword
			// 
			this.txtPassword.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtPassword.Location = new System.Drawing.Point(115, 98);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.ReadOnly = true;
			this.txtPassword.Size = new System.Drawing.Size(152, 21);
			this.txtPassword.TabIndex = 5;
			this.txtPassword.TabStop = false;
			this.txtPassword.Text = "";
			// 
			// lblPassword
			// 
			this.lblPassword.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblPassword.Location = new System.Drawing.Point(35, 98);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(88, 24);
			this.lblPassword.TabIndex = 4;
			this.lblPassword.Text = "Password";
			// 
			// txtUsername
			// 
			this.txtUsername.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtUsername.Location = new System.Drawing.Point(115, 66);
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.ReadOnly = true;
			this.txtUsername.Size = new System.Drawing.Size(152, 21);
			this.txtUsername.TabIndex = 3;
			this.txtUsername.TabStop = false;
			this.txtUsername.Text = "";
			// 
			// lblUsername
			// 
			this.lblUsername.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblUsername.Location = new System.Drawing.Point(35, 66);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(88, 24);
			this.lblUsername.TabIndex = 2;
			this.lblUsername.Text = "Username";
			// 
			// txtDomain
			// 
			this.txtDomain.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtDomain.Location = new System.Drawing.Point(115, 34);
			this.txtDomain.Name = "txtDomain";
			this.txtDomain.ReadOnly = true;
			this.txtDomain.Size = new System.Drawing.Size(152, 21);
			this.txtDomain.TabIndex = 1;
			this.txtDomain.TabStop = false;
			this.txtDomain.Text = "";
			// 
			// lblDomain
			// 
			this.lblDomain.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDomain.Location = new System.Drawing.Point(35, 34);
			this.lblDomain.Name = "lblDomain";
			this.lblDomain.Size = new System.Drawing.Size(88, 24);
			this.lblDomain.TabIndex = 0;
			this.lblDomain.Text = "Domain";
			// 
			// btnTestCDO
			// 
			this.btnTestCDO.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnTestCDO.Location = new System.Drawing.Point(184, 333);
			this.btnTestCDO.Name = "btnTestCDO";
			this.btnTestCDO.Size = new System.Drawing.Size(144, 24);
			this.btnTestCDO.TabIndex = 5;
			this.btnTestCDO.Text = "Test CDO Configuration";
			this.btnTestCDO.Click += new System.EventHandler(this.btnTestCDO_Click);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuFile,
																					  this.menuConfiguration});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuClose});
			this.menuFile.Text = "File";
			// 
			// menuClose
			// 
			this.menuClose.Index = 0;
			this.menuClose.Text = "Close";
			this.menuClose.Click += new System.EventHandler(this.menuClose_Click);
			// 
			// menuConfiguration
			// 
			this.menuConfiguration.Index = 1;
			this.menuConfiguration.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.menuNewConfig,
																							  this.menuDeleteConfig,
																							  this.menuTestConfig});
			this.menuConfiguration.Text = "Configuration";
			// 
			// menuNewConfig
			// 
			this.menuNewConfig.Index = 0;
			this.menuNewConfig.Text = "New . . . ";
			this.menuNewConfig.Click += new System.EventHandler(this.menuNewConfig_Click);
			// 
			// menuDeleteConfig
			// 
			this.menuDeleteConfig.Index = 1;
			this.menuDeleteConfig.Text = "Delete";
			this.menuDeleteConfig.Click += new System.EventHandler(this.menuDeleteConfig_Click);
			// 
			// menuTestConfig
			// 
			this.menuTestConfig.Index = 2;
			this.menuTestConfig.Text = "Test";
			this.menuTestConfig.Click += new System.EventHandler(this.menuTestConfig_Click);
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// btnOK
			// 
			this.btnOK.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnOK.Location = new System.Drawing.Point(128, 392);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(104, 24);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 449);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnTestCDO);
			this.Controls.Add(this.grpJavaExchangeAdmin);
			this.Controls.Add(this.txtExchangeServer);
			this.Controls.Add(this.txtCDOMachine);
			this.Controls.Add(this.txtSurrogateName);
			this.Controls.Add(this.lblExchangeServer);
			this.Controls.Add(this.lblCDOMachine);
			this.Controls.Add(this.lblSurrogateName);
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CDO Configuration Tool";
			this.grpJavaExchangeAdmin.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// Only this handler works without a configuration, because it never touches cdoConfig.
		/// </summary>
		private void menuClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
			this.Dispose();
		}

		private void menuNewConfig_Click(object sender, System.EventArgs e)
		{
			cdoConfig.Notify("New Configuration");
		}

		private void menuDeleteConfig_Click(object sender, System.EventArgs e)
		{
			cdoConfig.Notify("Delete Configuration");	
		}

		/// <summary>
		/// The current field values are stored before the test is requested, so the test sees edits
		/// made in the form.
		/// </summary>
		private void menuTestConfig_Click(object sender, System.EventArgs e)
		{
			RefreshCDOConfig();
			cdoConfig.Notify("Test Configuration");	
		}

		private void btnChangeUser_Click(object sender, System.EventArgs e)
		{
			cdoConfig.Notify("Change User");
		}

		private void btnTestCDO_Click(object sender, System.EventArgs e)
		{
			RefreshCDOConfig();
			cdoConfig.Notify("Test Configuration");	
		}
		
		/// <summary>
		/// Stores the fields and then closes; there is no separate Cancel path besides File, Close,
		/// which stores nothing.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			RefreshCDOConfig();
			this.Close();
			this.Dispose();
		}
		
		/// <summary>
		/// Writes nothing when Exists() is false, so edits to a missing configuration are not
		/// stored.
		/// </summary>
		private void RefreshCDOConfig() {
			if(cdoConfig.Exists()) {
				cdoConfig.SetSurrogateName(txtSurrogateName.Text);
				cdoConfig.SetCDOMachine(txtCDOMachine.Text);
				cdoConfig.SetExchangeServer(txtExchangeServer.Text);
				
				//setting user
				string domainAndUser = txtDomain.Text + "\\" + txtUsername.Text;
				// For example, domain CORP and username svc give CORP\svc; empty boxes still
				// produce a lone backslash.
				cdoConfig.SetUser(domainAndUser, txtPassword.Text);
				
				cdoConfig.SetMailbox(txtMailbox.Text);
			}
		}
	}
}
