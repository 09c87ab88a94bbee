using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Com.Ixrivik.Exchange.GUI
{
	public class UsernameInputBox : System.Windows.Forms.Form
	{
		/// <summary>
		/// Null until Next passes both checks, so a null here after closing means no account was
		/// accepted.
		/// </summary>
		String username;
		String password;
		/// <summary>
		/// Set only by Cancel; closing the window another way leaves it false while username stays
		/// null.
		/// </summary>
		bool canceled = false;

		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Label lblDomain;
		private System.Windows.Forms.TextBox txtDomain;
		private System.Windows.Forms.Label lblUsername;
		private System.Windows.Forms.TextBox txtUsername;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnNext;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The fields start with the configuration's current account; the domain falls back to
		/// this machine's domain.
		/// </summary>
		public UsernameInputBox(CDOConfig config)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			String domain = config.GetDomain();
			// A configuration without a domain gets this machine's domain, so a new setup still
			// has a default to offer.
			txtDomain.Text = (domain == null ? System.Environment.UserDomainName : domain);
			txtUsername.Text = config.GetUsername();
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
			this.lblInstructions = new System.Windows.Forms.Label();
			this.lblDomain = new System.Windows.Forms.Label();
			this.txtDomain = new System.Windows.Forms.TextBox();
			this.lblUsername = new System.Windows.Forms.Label();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblInstructions
			// 
			this.lblInstructions.Font = new System.Drawing.Font("Tahoma", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblInstructions.Location = new System.Drawing.Point(24, 8);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(288, 48);
			this.lblInstructions.TabIndex = 9;
			this.lblInstructions.Text = "Enter the domain, the user name and the password of the Java-Exchange user account.";
			// 
			// lblDomain
			// 
			this.lblDomain.Font = new System.Drawing.Font("Tahoma", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDomain.Location = new System.Drawing.Point(24, 64);
			this.lblDomain.Name = "lblDomain";
			this.lblDomain.Size = new System.Drawing.Size(104, 24);
			this.lblDomain.TabIndex = 6;
			this.lblDomain.Text = "Domain";
			// 
			// txtDomain
			// 
			this.txtDomain.Location = new System.Drawing.Point(136, 64);
			this.txtDomain.Name = "txtDomain";
			this.txtDomain.Size = new System.Drawing.Size(168, 20);
			this.txtDomain.TabIndex = 1;
			this.txtDomain.Text = "";
			// 
			// lblUsername
			// 
			this.lblUsername.Font = new System.Drawing.Font("Tahoma", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblUsername.Location = new System.Drawing.Point(24, 96);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(104, 24);
			this.lblUsername.TabIndex = 7;
			this.lblUsername.Text = "Username";
			// 
			// txtUsername
			// 
			this.txtUsername.Location = new System.Drawing.Point(136, 96);
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size(168, 20);
			this.txtUsername.TabIndex = 2;
			this.txtUsername.Text = "";
			// 
			// lblPassword
			// 
			this.lblPassword.Font = new System.Drawing.Font("Tahoma", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblPassword.Location = new System.Drawing.Point(24, 128);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(104, 24);
			this.lblPassword.TabIndex = 8;
			this.lblPassword.Text = "Password";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(136, 128);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(168, 20);
			this.txtPassword.TabIndex = 3;
			this.txtPassword.Text = "";
			// 
			// btnCancel
			// 
			this.btnCancel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnCancel.Location = new System.Drawing.Point(192, 176);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(104, 24);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnNext
			// 
			this.btnNext.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnNext.Location = new System.Drawing.Point(56, 176);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(104, 24);
			this.btnNext.TabIndex = 4;
			this.btnNext.Text = "Next . . .";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// UsernameInputBox
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(336, 235);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.txtUsername);
			this.Controls.Add(this.txtDomain);
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.lblDomain);
			this.Controls.Add(this.lblUsername);
			this.Controls.Add(this.lblPassword);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "UsernameInputBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "UsernameInputBox";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The account as "DOMAIN\user", the form that the RunAs value holds.
		/// </summary>
		public String GetUsername() 
		{
			return username;
		}

		public String GetPassword() 
		{
			return password;
		}

		public bool Canceled() 
		{
			return canceled;
		}

		private void btnNext_Click(object sender, System.EventArgs e)
		{
			String domain = txtDomain.Text.Trim();
			String user = txtUsername.Text.Trim();
			// Domain and user are trimmed but the password is checked as typed, so a password made
			// only of spaces passes this test.
			if (domain == "" || user == "" || txtPassword.Text == "") 
			{
				MessageBox.Show("The domain, the user name and the password can't be blank.", "CDO Configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Brings the form back to the front after the message box; the form stays open for
				// another try.
				Activate();
				return;
			}

			if (!Utilities.ActiveDirectory.ValidateUser(domain, user, txtPassword.Text))
			{
				MessageBox.Show("Unable to log on as " + domain + "\\" + user + ". Please make sure that you have entered the correct domain, user name and password.", "CDO Configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Activate();
				return;
			}

			// For domain CORP and user svcmail this yields CORP\svcmail.
			username = domain + "\\" + user;
			password = txtPassword.Text;
			Close();
			// The results live in plain string fields of this object, so they can still be read
			// after the controls are disposed.
			Dispose();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			canceled = true;
			Close();
			Dispose();
		}
	}
}
