/*
 * Shows every terrain type from the terrain stats table as a grid of four columns inside a gray
 * border, and lets the player start dragging one of them. Render and OnMouseDown use the same
 * layout: index = column + row * 4, offset by the gray border widths. A mouse press turns the
 * clicked cell into a drag string made of the terrain prefix followed by the index. The two static
 * helpers read that string back from the shared DSForms drag state. App must be set before Render,
 * which draws through it.
 */
using System;
using System.Drawing;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace MetalMarines
{
    public class MMPlaceTerrainForm : DSForm
    {

        private MetalMarines m_oApp = null;				            


        public MMPlaceTerrainForm(DSForms oForms) : base(oForms)
        {
        }

        public override void Render()
        {
            string sGOBFile = "";
            int nRows = 0;
            long nCol = 0;
            long nRow = 0;

            if (Visible)
            {
                base.Render();

                Rectangle rTrg, rFrm;
                Rectangle rDst = new Rectangle((int)(Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH),
                    (int)(Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH),
                    (int)(Size.X - Game.m_cBORDER_GRAY_LEFTWIDTH - Game.m_cBORDER_GRAY_RIGHTWIDTH),
                    (int)(Size.Y - Game.m_cBORDER_GRAY_TOPWIDTH - Game.m_cBORDER_GRAY_BOTTOMWIDTH));
				
				base.DSGraphicsWrapper.RenderRect2D(rDst, Color.Gray.ToArgb());
				
				
				// nRows is the terrain count, and each terrain's table row index is also its grid
				// index.
				nRows = Game.GobFile.GetTable(Game.m_cGOB_TRNSTATS_TABLE).RowCount;

				for (int nCurRow = 0; nCurRow < Convert.ToInt64(nRows); nCurRow++)
				{
					// The terrain lookup supplies the source rectangle, but its top is then forced
					// to one terrain square height, so each icon is cut from that band of the
					// sheet whatever Y the lookup returned.
					rFrm = Game.GetSrcRectForTerrainType(nCurRow, ref sGOBFile);
					rFrm.Y = (int)Game.m_cSQRH_TRN;
                    				
					// There are four icons per row. Index 9 gives column 1, row 2, so it is drawn
					// one square right of and two squares below the interior's top-left corner.
					nCol = nCurRow % 4;
                    nRow = (int)Math.Floor((double)nCurRow / 4d);
				
					rTrg = rFrm;
					rTrg.X = (int)(nCol * rFrm.Width + Game.m_cBORDER_GRAY_LEFTWIDTH + Location.X);
					rTrg.Y = (int)(nRow * rFrm.Height + Game.m_cBORDER_GRAY_TOPWIDTH + Location.Y);

					m_oApp.DSGameEngine.RenderTexture2D(sGOBFile, rFrm, rTrg, rDst, new Vector2(0.0f, 0.0f), 0.0d, 0.0d, false, System.Drawing.Color.White.ToArgb());
				}

                DrawBorder(Game.m_cGOB_GRAYBORDER_UPPERLEFT_TABLE, 
					Game.m_cGOB_GRAYBORDER_UPPERMIDDLE_TABLE, 
					Game.m_cGOB_GRAYBORDER_UPPERRIGHT_TABLE, 
					Game.m_cGOB_GRAYBORDER_MIDDLELEFT_TABLE, 
					Game.m_cGOB_GRAYBORDER_MIDDLERIGHT_TABLE, 
					Game.m_cGOB_GRAYBORDER_LOWERLEFT_TABLE, 
					Game.m_cGOB_GRAYBORDER_LOWERMIDDLE_TABLE, 
					Game.m_cGOB_GRAYBORDER_LOWERRIGHT_TABLE);
			}
		}

		

		public override void OnResize()
		{
		    base.OnResize();

			// The size is fixed at four terrain squares across and nine down, plus the borders.
			Size = new Vector2(Game.m_cSQRW_TRN * 4 + Game.m_cBORDER_GRAY_LEFTWIDTH + Game.m_cBORDER_GRAY_RIGHTWIDTH, Game.m_cSQRH_TRN * 9 + Game.m_cBORDER_GRAY_TOPWIDTH + Game.m_cBORDER_GRAY_BOTTOMWIDTH);
		}

        public override bool OnMouseDown(Vector2 vMousePosInFormSpace, long nButton)
        {
			double nX = 0.0f;
	        double nY = 0.0f;
	        long nCol = 0;
	        long nRow = 0;
	        long nLandType = -1;
			bool bToReturn = false;
			
			bToReturn = base.OnMouseDown(vMousePosInFormSpace, nButton);

			Rectangle rDst = new Rectangle((int) (Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH),
                (int) (Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH), 
				(int)(Size.X - Game.m_cBORDER_GRAY_LEFTWIDTH - Game.m_cBORDER_GRAY_RIGHTWIDTH),
				(int) (Size.Y - Game.m_cBORDER_GRAY_TOPWIDTH - Game.m_cBORDER_GRAY_BOTTOMWIDTH));

			// Coordinates are made relative to the interior's top-left corner. The cast to long
			// truncates toward zero, so a point less than one square left of or above the interior
			// still gives column or row 0.
			nX = vMousePosInFormSpace.X - Game.m_cBORDER_GRAY_LEFTWIDTH;
			nY = vMousePosInFormSpace.Y - Game.m_cBORDER_GRAY_TOPWIDTH;

			
			nCol = (long) (nX / Game.m_cSQRW_TRN);
			nRow = (long) (nY / Game.m_cSQRH_TRN);

			// This range test admits column 4 and row 9. The screen-space Contains test below is
			// what keeps an accepted press inside the interior.
			if (nCol >= 0 && nCol <= 4 && nRow >=0 && nRow <= 9)
			{
				//Inside the form, make sure it's inside the terrain blocks also
				
				if (rDst.Contains((int)(vMousePosInFormSpace.X + Location.X), (int)(vMousePosInFormSpace.Y + Location.Y) ))
				{
					// Numbering matches Render: column 2, row 3 gives land type 14, which is sent
					// as the terrain prefix followed by "14".
					nLandType = nCol + nRow * 4;
					DoDragDrop(Game.m_cDRAGDROP_TERRAIN + nLandType.ToString());
					bToReturn = true;
				}
			}
            
			return bToReturn;
        }

        public override bool IsResizeHotSpot(Vector2 vMousePosInFormSpace)
        {
            //No resizing allowed for this form
            return false;
        }

        public override bool IsMoveHotSpot(Vector2 vMousePosInFormSpace)
        {
            //This form moves anywhere on the border
            if (vMousePosInFormSpace.X <= Game.m_cBORDER_GRAY_LEFTWIDTH | vMousePosInFormSpace.X >= Size.X - Game.m_cBORDER_GRAY_RIGHTWIDTH | vMousePosInFormSpace.Y <= Game.m_cBORDER_GRAY_TOPWIDTH | vMousePosInFormSpace.Y >= Size.Y - Game.m_cBORDER_GRAY_BOTTOMWIDTH)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


		public static long GetDragingTerrain(DSForms oForms)
		{
            string sDragType = "";
			long nToReturn = -1;

			if (oForms.DragAndDropInProgress)
			{
				if (oForms.DragAndDropData.GetType().FullName == "System.String")
				{
					sDragType = (string)  oForms.DragAndDropData;
					// Substring throws ArgumentOutOfRangeException for a string shorter than the
					// prefix, and Convert.ToInt64 throws FormatException if the rest is not a
					// number; IsDragingTerrain checks the length first. The method returns -1 when
					// no terrain drag is in progress.
					if (sDragType.Substring(0, Game.m_cDRAGDROP_TERRAIN.Length) == Game.m_cDRAGDROP_TERRAIN)
					{
						sDragType = sDragType.Substring(Game.m_cDRAGDROP_TERRAIN.Length);
						nToReturn = Convert.ToInt64(sDragType);
					}
				}
			}
        
			return nToReturn;
		}

		public static bool IsDragingTerrain(DSForms oForms)
		{
			bool bToReturn = false;
			string sDragType = "";

			if (oForms.DragAndDropInProgress)
			{
				if (oForms.DragAndDropData.GetType().FullName == "System.String")
				{
					sDragType = (string)  oForms.DragAndDropData;
					// The length must exceed the prefix length, so a bare prefix with no index
					// does not count as a terrain drag.
					if (sDragType.Length > Game.m_cDRAGDROP_TERRAIN.Length && sDragType.Substring(0, Game.m_cDRAGDROP_TERRAIN.Length) == Game.m_cDRAGDROP_TERRAIN)
					{
						bToReturn = true;
					}
				}
			}
			return bToReturn;
		}


		public MetalMarines App
		{
			get 
			{
				return m_oApp;
			}
			set
			{
				m_oApp = value;
			}
		}
	}
}
