using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace IxtaLia
{
	/// <summary>
	/// A simple borderless form that fades away when you move
	/// out of the way.
	/// </summary>
	public partial class DSHoverForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panelWorkspace;
		private System.Windows.Forms.Timer timerFadeIn;
		private System.Windows.Forms.Timer timerMouseMonitor;
		private System.Windows.Forms.Timer timerFadeOut;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The caption of this form.
		/// </summary>
		public string Caption
		{
			set { m_sCaption = value; }
		}
		/// <summary>
		/// An array list of string popup text lines.
		/// </summary>
		public ArrayList PopupStrings
		{
			set { m_arrLines = value; }
		}

		private Point		m_oStartingMousePt;
		private string		m_sCaption;
		private ArrayList	m_arrLines;

		public DSHoverForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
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
			this.panelWorkspace = new System.Windows.Forms.Panel();
			this.timerFadeIn = new System.Windows.Forms.Timer(this.components);
			this.timerFadeOut = new System.Windows.Forms.Timer(this.components);
			this.timerMouseMonitor = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// panelWorkspace
			// 
			this.panelWorkspace.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelWorkspace.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelWorkspace.Location = new System.Drawing.Point(0, 0);
			this.panelWorkspace.Name = "panelWorkspace";
			this.panelWorkspace.Size = new System.Drawing.Size(208, 266);
			this.panelWorkspace.TabIndex = 0;
			// 
			// timerFadeIn
			// 
			this.timerFadeIn.Tick += new System.EventHandler(this.timerFadeIn_Tick);
			// 
			// timerFadeOut
			// 
			this.timerFadeOut.Tick += new System.EventHandler(this.timerFadeOut_Tick);
			// 
			// timerMouseMonitor
			// 
			this.timerMouseMonitor.Tick += new System.EventHandler(this.timerMouseMonitor_Tick);
			// 
			// DSHoverForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Info;
			this.ClientSize = new System.Drawing.Size(208, 266);
			this.ControlBox = false;
			this.Controls.Add(this.panelWorkspace);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "DSHoverForm";
			this.Opacity = 0;
			this.ShowInTaskbar = false;
			this.Text = "DSHoverForm";
			this.Load += new System.EventHandler(this.DSHoverForm_Load);
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// Initializes the screen and sets dimensions.
		/// </summary>
		private void InitScreen()
		{
			Label			oLabel = null;
			Label			oStrLabel = null;
			string			sStr = "";
			string			sUsedStr = "";
			int				nFormHeight = 32;
			int				nXPadding = 5;
			int				nYCurLoc = nFormHeight + nXPadding;
			int				nTextHeight = 12;
			float			fTextWidth = 0;
			float			fSizeRemaining = base.Width - (nXPadding * 2);

			//Create Header label
			oLabel = new Label();
			oLabel.Text = m_sCaption;
			oLabel.TextAlign = ContentAlignment.MiddleCenter;
			oLabel.Location = new Point(0,0);
			oLabel.Size = new Size(base.Width,nFormHeight);
			oLabel.Font = new Font("Tahoma",12f,FontStyle.Bold);
			panelWorkspace.Controls.Add(oLabel);

			for(int x=0;x<m_arrLines.Count;x++)
			{
				sStr = (string)m_arrLines[x];
				do
				{
					//Create text label
					oStrLabel = CreateLabel(sStr);

					//See if the string will fit
					sUsedStr = sStr;
					fTextWidth = GetTextWidth(oStrLabel,sUsedStr);
					for(int y=0;y<sStr.Length && fTextWidth > fSizeRemaining;y++)
					{
						sUsedStr = sStr.Substring(0,sStr.Length - y);
						fTextWidth = GetTextWidth(oStrLabel,sUsedStr);
					}
					if(sUsedStr.Length == 0)
					{
						sUsedStr = sStr;
						sStr = "";
					}
					else
						sStr = sStr.Substring(sUsedStr.Length);
					oStrLabel.Text = sUsedStr;

					oStrLabel.Location = new Point(nXPadding,nYCurLoc);
					oStrLabel.Size = new Size(base.Width,nTextHeight + nXPadding);
					//Add the control
					panelWorkspace.Controls.Add(oStrLabel);

					nYCurLoc += oStrLabel.Height;
				}
				while(sStr.Length > 0);
			}
			
			this.Size = new Size(base.Width,nYCurLoc);
		}
		/// <summary>
		/// Creates a text label and gains measurements.
		/// </summary>
		/// <param name="sText">The text to use.</param>
		/// <returns>The created label.</returns>
		private Label CreateLabel(string sText)
		{
			Label			oLabel = new Label();

			oLabel.Text = sText;
			oLabel.TextAlign = ContentAlignment.TopLeft;
			oLabel.Font = new Font("Tahoma",8f);
			return oLabel;
		}

		/// <summary>
		/// This returns the extents of the text in a label using the label's Graphics context.
		/// 
		/// NOTE: This only works with non-word-wrapped labels.
		/// </summary>
		/// <param name="oLabel">A label to use for text metrixs.</param>
		/// <param name="sText">The text to use for text metrics.</param>
		/// <returns>The width of the text according to the specific font.</returns>
		private float GetTextWidth(Label oLabel, string sText)
		{
			RectangleF	noRect;
			Region[]	oaRegions;
			Region		oRegion;
			Graphics	oGraphic;
			StringFormat oStringFormat;
			//Save time and space
			if(sText.Length == 0)
				return 0;

			oGraphic = oLabel.CreateGraphics();
			noRect = new RectangleF(0,0,10000,10000);
			oStringFormat = createStringFormat();

			//The StringFormat object is used to encode the string processing information.
			oStringFormat.SetMeasurableCharacterRanges(new CharacterRange[]{new CharacterRange(0,sText.Length)});
			oaRegions =	oGraphic.MeasureCharacterRanges(sText,oLabel.Font,noRect,oStringFormat);
			oRegion = oaRegions[0];
			noRect = oRegion.GetBounds(oGraphic);
			oRegion.Dispose();
			oStringFormat.Dispose();
			oGraphic.Dispose();

			return noRect.Width;
		}

		/// <summary>
		/// Returns a StringFormat that is used to get the fixed size
		/// type controls and message boxes.
		/// </summary>
		private StringFormat createStringFormat()
		{
			StringFormat oDefaultStringFormat;
			
			// A copy, so the shared generic format used by all other text drawing is left as it is
			oDefaultStringFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
			oDefaultStringFormat.Trimming = StringTrimming.None;
			oDefaultStringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
			return oDefaultStringFormat;
		}

		/// <summary>
		/// Gradually fades the form in.  This is so there are no screen drawing
		/// artifact problems.
		/// </summary>
		private void timerFadeIn_Tick(object sender, System.EventArgs e)
		{
			if(this.Opacity < 1.0)
			{
				this.Opacity += 0.25;
			}
			else
				timerFadeIn.Enabled = false;
		}
		/// <summary>
		/// Fades the form out then closes the form.
		/// </summary>
		private void timerFadeOut_Tick(object sender, System.EventArgs e)
		{
			timerFadeIn.Enabled = false;
			if(this.Opacity > 0.1)
			{
				this.Opacity -= 0.25;
			}
			else
			{
				this.Opacity = 0;
				timerFadeOut.Enabled = false;
				this.Close();
			}
		}
		/// <summary>
		/// Checks the movement of the mouse to fade the form away.
		/// </summary>
		private void timerMouseMonitor_Tick(object sender, System.EventArgs e)
		{
			double		nDistance = 0.0;
			Point		oCurPoint = Control.MousePosition;
			
			nDistance = DSMisc.Distance(oCurPoint.X,oCurPoint.Y,m_oStartingMousePt.X,m_oStartingMousePt.Y);
			if(nDistance > 5.0)
			{
				timerMouseMonitor.Enabled = false;
				timerFadeOut.Enabled = true;
			}
			else
				m_oStartingMousePt = oCurPoint;
		}
		/// <summary>
		/// Lays out the caption and lines, then starts fading in and watching the mouse from
		/// where it is now.
		/// </summary>
		private void DSHoverForm_Load(object sender, System.EventArgs e)
		{
			m_oStartingMousePt = Control.MousePosition;
			InitScreen();
			timerFadeIn.Enabled = true;
			timerMouseMonitor.Enabled = true;
		}
		/// <summary>
		/// Catches clicks in mid air and makes sure that we hold on for a couple
		/// fractions of time.
		/// </summary>
		private void DSHoverForm_Deactivate(object sender, System.EventArgs e)
		{
			base.Activate();
			timerMouseMonitor.Enabled = false;
			timerFadeOut.Enabled = true;
		}
	}
}
