/*
 * Modal dialog that asks for the Exchange server's name or IPv4 address. Next trims the input,
 * rejects a blank value and checks the name against the directory with ValidateMachine. On failure
 * it shows a message and keeps the dialog open; on success it stores the value and closes. After
 * ShowDialog returns, the caller reads Canceled and GetExchangeServer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Com.Ixrivik.Exchange.GUI
{
	public class ExchangeServerInputBox : System.Windows.Forms.Form
	{
		/// <summary>
		/// Stays null unless Next succeeds.
		/// </summary>
		String exchangeServer;
		/// <summary>
		/// Set only by Cancel; closing the window any other way leaves it false, with a null
		/// server.
		/// </summary>
		bool canceled = false;
		
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.TextBox txtExchangeServer;
		private System.Windows.Forms.Label lblExchangeServer;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnNext;

		private System.ComponentModel.Container components = null;

		public ExchangeServerInputBox()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
            this.txtExchangeServer = new System.Windows.Forms.TextBox();
            this.lblInstructions = new System.Windows.Forms.Label();
            this.lblExchangeServer = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtExchangeServer
            // 
            this.txtExchangeServer.Location = new System.Drawing.Point(136, 88);
            this.txtExchangeServer.Name = "txtExchangeServer";
            this.txtExchangeServer.Size = new System.Drawing.Size(168, 20);
            this.txtExchangeServer.TabIndex = 1;
            this.txtExchangeServer.Text = "";
            // 
            // lblInstructions
            // 
            this.lblInstructions.Font = new System.Drawing.Font("Tahoma", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblInstructions.Location = new System.Drawing.Point(24, 8);
            this.lblInstructions.Name = "lblInstructions";
            this.lblInstructions.Size = new System.Drawing.Size(288, 64);
            this.lblInstructions.TabIndex = 5;
            this.lblInstructions.Text = "Enter name of Exchange Server. You may enter the machine name (e.g. myserver) or " +
                "the IP address (e.g. 123.45.67.250)";
            // 
            // lblExchangeServer
            // 
            this.lblExchangeServer.Font = new System.Drawing.Font("Tahoma", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblExchangeServer.Location = new System.Drawing.Point(24, 88);
            this.lblExchangeServer.Name = "lblExchangeServer";
            this.lblExchangeServer.Size = new System.Drawing.Size(126, 24);
            this.lblExchangeServer.TabIndex = 4;
            this.lblExchangeServer.Text = "Exchange Server";
            // 
            // btnCancel
            // 
            this.btnCancel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnCancel.Location = new System.Drawing.Point(192, 144);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(104, 24);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnNext
            // 
            this.btnNext.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnNext.Location = new System.Drawing.Point(56, 144);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(104, 24);
            this.btnNext.TabIndex = 2;
            this.btnNext.Text = "Next . . .";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // ExchangeServerInputBox
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(336, 203);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.txtExchangeServer);
            this.Controls.Add(this.lblInstructions);
            this.Controls.Add(this.lblExchangeServer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ExchangeServerInputBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ExchangeServerInputBox";
            this.ResumeLayout(false);

        }
		#endregion

		public String GetExchangeServer() 
		{
			return exchangeServer;
		}

		public bool Canceled() 
		{
			return canceled;
		}

		private void btnNext_Click(object sender, System.EventArgs e)
		{
			String esValue = txtExchangeServer.Text.Trim();
			if (esValue == "") 
			{
				MessageBox.Show("The name of the Exchange Server can't be blank.", "CDO Configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Brings the dialog back to the front after the message box so the entry can be
				// corrected.
				Activate();
				return;
			}

			if (!Utilities.ActiveDirectory.ValidateMachine(esValue))
			{
				String domain = System.Environment.UserDomainName;
				MessageBox.Show("Unable to find machine " + esValue + " in the " + domain + " domain. Please make sure that you have entered the correct machine name or the correct IP address of the Exchange Server.", "CDO Configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Activate();
				return;
			}

			exchangeServer = esValue;
			Close();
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
