/*
 * Shows the player's unplaced bases as a column of base tiles inside a gray bordered panel, and
 * starts a drag-and-drop when one of them is left-clicked. MaxBasesToPlace sets the panel height
 * in OnResize, while BasesToPlace sets how many tiles Render draws and how tall the clickable
 * column is. Render asks the static IsDragingBasePlacement whether this base drag is under way
 * and, if so, draws one tile fewer, so the dragged base seems lifted off the stack.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using IxtaLia;

namespace MetalMarines
{
	public class MMPlaceBaseForm : DSForm
	{
		const long m_cBorderWidth = 2;
		const long m_cScrollWidth = 20;

		long m_nBasesLeftToPlace = 0;
		long m_nMaxBasesToPlace = 0;
		DSGameEngine m_oGameEngine = null;

		public MMPlaceBaseForm( DSForms oForms ) : base( oForms )
		{
		}
		public override void Render()
		{
			string sTextureKey = "";
			Rectangle rcSrc, rcDest, rcBorder;
			// A local copy, so hiding the dragged tile never changes the stored count.
			long nStartingBaseCount = m_nBasesLeftToPlace;

			// Sanity
			if( !Visible )
				return;

			// Render the background
			base.Render();

			// Wipe the background gray
			rcBorder = new Rectangle( (int)(Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH), (int)(Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH), (int)(Size.X - Game.m_cBORDER_GRAY_LEFTWIDTH - Game.m_cBORDER_GRAY_RIGHTWIDTH), (int)(Size.Y - Game.m_cBORDER_GRAY_TOPWIDTH - Game.m_cBORDER_GRAY_BOTTOMWIDTH) );
			this.DSGraphicsWrapper.RenderRect2D( rcBorder, Color.Gray.ToArgb() );

			// Target is the bases that are left
			rcSrc = Game.GetSrcRectForBuildingByBuildingKey( Game.m_cGOB_BASE_KEY, 0, ref sTextureKey );

			// Don't show the last instance if we're draging it away...
			if( MMPlaceBaseForm.IsDragingBasePlacement( m_oForms ) )
				nStartingBaseCount--;

			// Draw all the remaining bases
			for( int nX = 0; nX < (int)nStartingBaseCount; nX++ )
			{
				// Tiles stack downward from the inner top edge, one tile height per index; for
				// example, index 2 starts at the inner top plus 2 * m_cSQRH_BLD.
				rcDest = new Rectangle( (int)(Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH), (int)(Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH + Game.m_cSQRH_BLD * nX), (int)Game.m_cSQRW_BLD, (int)Game.m_cSQRH_BLD );
				// rcBorder is also passed as the clip rectangle, so no tile spills over the gray
				// border.
				this.DSGraphicsWrapper.RenderTexture2D( sTextureKey, rcSrc, rcDest, rcBorder, new Vector2( 0, 0 ), 0, 0, false, Color.White.ToArgb() );
			}

            // Border
            DrawBorder( Game.m_cGOB_GRAYBORDER_UPPERLEFT_TABLE,
                        Game.m_cGOB_GRAYBORDER_UPPERMIDDLE_TABLE,
                        Game.m_cGOB_GRAYBORDER_UPPERRIGHT_TABLE,
                        Game.m_cGOB_GRAYBORDER_MIDDLELEFT_TABLE,
                        Game.m_cGOB_GRAYBORDER_MIDDLERIGHT_TABLE,
                        Game.m_cGOB_GRAYBORDER_LOWERLEFT_TABLE,
                        Game.m_cGOB_GRAYBORDER_LOWERMIDDLE_TABLE,
                        Game.m_cGOB_GRAYBORDER_LOWERRIGHT_TABLE );
		}
		public override void OnInitialize()
		{
			base.OnInitialize();
		}
		public override void OnResize()
		{
			base.OnResize();

			// The height comes from MaxBasesToPlace, not the remaining count, so the panel keeps
			// its size as bases are placed; MaxBasesToPlace must be set before a resize.
			Size = new Vector2( (float)(Game.m_cSQRW_BLD + Game.m_cBORDER_GRAY_LEFTWIDTH + Game.m_cBORDER_GRAY_RIGHTWIDTH), (float)(MaxBasesToPlace * Game.m_cSQRH_BLD + Game.m_cBORDER_GRAY_TOPWIDTH + Game.m_cBORDER_GRAY_BOTTOMWIDTH) );
		}

		public override bool OnMouseDown(Vector2 vMousePosInFormSpace, long nButton)
		{
			Rectangle rcBldList;
			bool bMeHandledIt = false;

			bMeHandledIt = base.OnMouseDown( vMousePosInFormSpace, nButton );

			// The hit area is the column of tiles left, as Render draws them, below the form's move
			// strip at the top.
			rcBldList = new Rectangle( (int)(Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH), (int)(Location.Y + m_cScrollWidth), (int)Game.m_cSQRW_BLD, (int)(Game.m_cBORDER_GRAY_TOPWIDTH + (m_nBasesLeftToPlace*Game.m_cSQRH_BLD) - m_cScrollWidth) );

			// Check for left mouse button down
			if( rcBldList.Contains( (int)( vMousePosInFormSpace.X + Location.X ), (int)( vMousePosInFormSpace.Y + Location.Y ) ) )
			{
				// Only button 0 starts a drag, and only while bases remain; any other click keeps
				// the base class's result.
				if( nButton == 0 && m_nBasesLeftToPlace > 0 )
				{
					bMeHandledIt = true;
					// This string payload is what IsDragingBasePlacement checks for.
					this.DoDragDrop( Game.m_cDRAGDROP_BASE );
				}
            }

			return bMeHandledIt;
		}
		/// <summary>
		/// Both the payload's type and its value are checked, so a drag carrying any other data
		/// does not count as base placement.
		/// </summary>
		public static bool IsDragingBasePlacement( DSForms oForms )
		{
			bool bReturn = false;

			// Sanity
			if( oForms.DragAndDropInProgress && oForms.DragAndDropData.GetType().FullName == "System.String" && (string)oForms.DragAndDropData == Game.m_cDRAGDROP_BASE )
				bReturn = true;

			// Return
			return(bReturn);
		}

		//// Properties ////
		public long BasesToPlace
		{
			get { return(m_nBasesLeftToPlace); }
			// No range check is made; with zero or less, Render draws no tiles and OnMouseDown
			// starts no drag.
			set { m_nBasesLeftToPlace = value; }
		}
		public long MaxBasesToPlace
		{
			get { return(m_nMaxBasesToPlace); }
			set { m_nMaxBasesToPlace = value; }
		}
		public DSGameEngine GameEngine
		{
			get { return(m_oGameEngine); }
			set { m_oGameEngine = value; }
		}
	}
}
