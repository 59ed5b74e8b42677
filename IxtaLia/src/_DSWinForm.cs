using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace IxtaLia
{
	/// <summary>
	/// Summary description for DSWinForm.
	/// </summary>
	public class DSWinForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Handlers receive DSMessageArgs and must cast the EventArgs to read Msg.
		/// </summary>
		public event EventHandler MessageReceived;

		protected void OnMessageReceived(DSNativeMethods.WindowMessage oMsg)
		{
			DSMessageArgs oMsgArgs = null;
			// Args are only built when something is subscribed.
			if (MessageReceived != null)
			{
				oMsgArgs = new DSMessageArgs(oMsg);
				MessageReceived(this, oMsgArgs);
			}
		}
        public DSWinForm() {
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
			if ( disposing )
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
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "DSForm";
		}
		#endregion
		protected override void WndProc(ref Message m)
		{
			// Message numbers with no named WindowMessage member still pass through as plain
			// values.
			DSNativeMethods.WindowMessage oMsg = (DSNativeMethods.WindowMessage)m.Msg;
			try
			{
				OnMessageReceived(oMsg);

			}
			catch (Exception ex)
			{
				throw new Exception("WndProc override in DSWinForm failed.", ex);
			}
			finally
			{
				// Runs even when a handler throws, so default handling always happens before the
				// wrapped exception leaves.
				base.WndProc (ref m);
			}
		}
    }

	public class DSMessageArgs : EventArgs
	{
		private DSNativeMethods.WindowMessage m_oMsg;
		public DSMessageArgs(DSNativeMethods.WindowMessage oMsg) : base()
		{
			m_oMsg = oMsg;
		}
		public DSNativeMethods.WindowMessage Msg
		{
			get{return m_oMsg;}
		}
	}
}
