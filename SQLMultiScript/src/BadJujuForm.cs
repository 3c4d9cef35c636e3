/*
 * Shows one exception in a topmost modal dialog, with its message in a label and its full text in
 * a read-only, unwrapped, monospaced box. The static ShowDialog builds, fills, shows and disposes
 * a new form on each call.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SQLMultiScript
{
	/// <summary>
	/// The dialog the last-chance exception handlers show: what went wrong, with the details.
	/// </summary>
	internal sealed class BadJujuForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private PictureBox m_Icon;
		private Label m_Heading;
		private Label m_Message;
		private Label m_DetailsLabel;
		private TextBox m_Details;
		private Button m_OK;

		public BadJujuForm()
		{
			InitializeComponent();

			// The system error icon is drawn into the picture box at run time.
			m_Icon.Image = SystemIcons.Error.ToBitmap();
			// OK is both the accept and the cancel button, so Enter and Esc each close the dialog.
			AcceptButton = m_OK;
			CancelButton = m_OK;
		}

		/// <summary>
		/// Shows the exception in a modal dialog. Runs inside the last-chance handlers, on whatever
		/// thread failed, so it never throws: any failure to show the dialog is swallowed.
		/// </summary>
		public static void ShowDialog(Exception exception)
		{
			try
			{
				using (BadJujuForm form = new BadJujuForm())
				{
					form.SetException(exception);
					// Blocks until the user closes the form; the using block then disposes it.
					form.ShowDialog();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// A null exception (an unhandled object that is not an Exception) is shown as unknown.
		/// </summary>
		private void SetException(Exception exception)
		{
			if (exception == null)
			{
				m_Message.Text = "An unknown error occurred.";
				m_Details.Text = String.Empty;
				return;
			}

			m_Message.Text = exception.Message;
			// Line ends are made uniform in two steps, "\r\n" to "\n" and then every "\n" to
			// Environment.NewLine, so the multiline box breaks lines the same way for any mix.
			// Replacing "\n" alone would turn an existing "\r\n" into "\r\r\n".
			m_Details.Text = exception.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
		}

		private void m_OK_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_Icon = new System.Windows.Forms.PictureBox();
			this.m_Heading = new System.Windows.Forms.Label();
			this.m_Message = new System.Windows.Forms.Label();
			this.m_DetailsLabel = new System.Windows.Forms.Label();
			this.m_Details = new System.Windows.Forms.TextBox();
			this.m_OK = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.m_Icon)).BeginInit();
			this.SuspendLayout();
			// 
			// m_Icon
			// 
			this.m_Icon.Location = new System.Drawing.Point(12, 12);
			this.m_Icon.Name = "m_Icon";
			this.m_Icon.Size = new System.Drawing.Size(32, 32);
			this.m_Icon.TabIndex = 0;
			this.m_Icon.TabStop = false;
			// 
			// m_Heading
			// 
			this.m_Heading.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.m_Heading.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.m_Heading.Location = new System.Drawing.Point(56, 12);
			this.m_Heading.Name = "m_Heading";
			this.m_Heading.Size = new System.Drawing.Size(416, 20);
			this.m_Heading.TabIndex = 1;
			this.m_Heading.Text = "SQL Multi Script has encountered a problem.";
			// 
			// m_Message
			// 
			this.m_Message.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.m_Message.AutoEllipsis = true;
			this.m_Message.Location = new System.Drawing.Point(56, 36);
			this.m_Message.Name = "m_Message";
			this.m_Message.Size = new System.Drawing.Size(416, 48);
			this.m_Message.TabIndex = 2;
			this.m_Message.Text = "Exception message";
			// 
			// m_DetailsLabel
			// 
			this.m_DetailsLabel.AutoSize = true;
			this.m_DetailsLabel.Location = new System.Drawing.Point(12, 92);
			this.m_DetailsLabel.Name = "m_DetailsLabel";
			this.m_DetailsLabel.Size = new System.Drawing.Size(43, 13);
			this.m_DetailsLabel.TabIndex = 3;
			this.m_DetailsLabel.Text = "Details:";
			// 
			// m_Details
			// 
			this.m_Details.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.m_Details.BackColor = System.Drawing.SystemColors.Window;
			this.m_Details.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.m_Details.Location = new System.Drawing.Point(12, 110);
			this.m_Details.Multiline = true;
			this.m_Details.Name = "m_Details";
			this.m_Details.ReadOnly = true;
			this.m_Details.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.m_Details.Size = new System.Drawing.Size(460, 180);
			this.m_Details.TabIndex = 4;
			this.m_Details.WordWrap = false;
			// 
			// m_OK
			// 
			this.m_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_OK.Location = new System.Drawing.Point(397, 302);
			this.m_OK.Name = "m_OK";
			this.m_OK.Size = new System.Drawing.Size(75, 23);
			this.m_OK.TabIndex = 0;
			this.m_OK.Text = "OK";
			this.m_OK.UseVisualStyleBackColor = true;
			this.m_OK.Click += new System.EventHandler(this.m_OK_Click);
			// 
			// BadJujuForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(484, 337);
			this.Controls.Add(this.m_Icon);
			this.Controls.Add(this.m_Heading);
			this.Controls.Add(this.m_Message);
			this.Controls.Add(this.m_DetailsLabel);
			this.Controls.Add(this.m_Details);
			this.Controls.Add(this.m_OK);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 250);
			this.Name = "BadJujuForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SQL Multi Script";
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.m_Icon)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
