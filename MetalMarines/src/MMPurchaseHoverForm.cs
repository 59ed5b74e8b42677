/*
 * Tooltip form for one building in the purchase grid. SetupHoverForm stores the building key,
 * sizes the form from the wrapped tooltip text, and centres it on the hover point, pulled back
 * inside the right and bottom screen edges. Render draws the icon, name, price and defense, then
 * the tooltip, wrapped by the same rule that sized the form, so the two wrapping loops must change
 * together. Leaving the form removes it by its Name, and pressing it starts the purchase drag from
 * the purchase form. DSGraphicsWrapper and App must be set before SetupHoverForm and Render run.
 */
using System;
using System.Drawing;
using IxtaLia;
using Microsoft.DirectX;


namespace MetalMarines
{
    public class MMPurchaseHoverForm : DSForm
    {
        /// <summary>
        /// Text longer than 40 characters is cut at the first space at or after index 35. If that
        /// space is missing or lies past index 40, the cut falls at 35.
        /// </summary>
        private const int m_nMaxTextLength = 40;
        private const int m_nSearchPoint = 35;
        private long m_nGobBuildingKey = -1;
        private MetalMarines m_oApp = null;
        
        public MMPurchaseHoverForm(DSForms oForms) : base(oForms)
        {
        }

        public void SetupHoverForm(Vector2 vHoverPositionInScreenSpace, long nGobBuildingKey)
        {
            long nHeight = 0;
            int nIndex = 0;
            string sToolTip = "";
            
            //Height starts out with just the height of the border
            m_nGobBuildingKey = nGobBuildingKey;
			// The starting height covers two top border widths, the building square and a 15 pixel
			// gap.
			nHeight = Game.m_cBORDER_GRAY_TOPWIDTH * 2 + Location.Y + Game.m_cSQRH_BLD + 15;
            sToolTip = Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_TOOLTIP_CLMN).ToString();
            
            //Find out the height of the form
            while (sToolTip.Length > 0)
            {
	            if(sToolTip.Length > m_nMaxTextLength)
	            {
	                // A 60-character tooltip whose first space after index 35 is at 38 is cut at
	                // 38. The remaining 22 characters, starting with that space, fit on a second
	                // line, so the loop adds 30 pixels.
	                nIndex = sToolTip.IndexOf(" ", m_nSearchPoint);
		            if(nIndex == -1 || nIndex > m_nMaxTextLength)
		                nIndex = m_nSearchPoint;
		            sToolTip = sToolTip.Substring(nIndex);
	            }
	            else
	            {
		            sToolTip = "";
	            }
	            nHeight += 15;
            }

			Size = new Vector2(250, (float) (nHeight + 30));
			// With the width fixed at 250, subtracting 125 centres the form horizontally on the
			// hover point. Vertically it is centred on half of nHeight, with 30 extra pixels
			// below. Only the right and bottom edges are clamped.
			Location = new Point((int) (vHoverPositionInScreenSpace.X - 125), (int) (vHoverPositionInScreenSpace.Y - (nHeight / 2)));
			//If the form is off the side of the screen, move it on to the screen
			if (Location.X  + Size.X > DSGraphicsWrapper.ScreenWidth)
			{
				Location = new Point((int) (DSGraphicsWrapper.ScreenWidth - Size.X), Location.Y);
			}
			
			if (Location.Y + Size.Y > DSGraphicsWrapper.ScreenHeight)
			{
				Location = new Point(Location.X, (int) (DSGraphicsWrapper.ScreenHeight - Size.Y));
			}
			// OnMouseLeave passes this fixed name to Remove.
			Name = "MMPurchaseHoverForm";
		}

		public override void Render()
		{
			long nX = 0;
			long nY = 0;
			int nIndex = 0;
			string sText = "";
			string sTemp = "";
			string sBuildingGOBFile = "";

			if (Visible)
            {
                base.Render();

                Rectangle rBldFrm, rBldTrg;
                Rectangle rDst = new Rectangle(
	                (int) (Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH),
	                (int) (Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH),
					(int) (Size.X - Game.m_cBORDER_GRAY_LEFTWIDTH - Game.m_cBORDER_GRAY_RIGHTWIDTH),
					(int) (Size.Y - Game.m_cBORDER_GRAY_TOPWIDTH - Game.m_cBORDER_GRAY_BOTTOMWIDTH));

				base.DSGraphicsWrapper.RenderRect2D(rDst, Color.Gray.ToArgb());
				
				
	            rBldFrm = Game.GetSrcRectForBuildingByBuildingKey(m_nGobBuildingKey, 0, ref sBuildingGOBFile);
                
				rBldTrg = rBldFrm;
				rBldTrg.X = (int) (Game.m_cBORDER_GRAY_LEFTWIDTH + Location.X + 8);
				rBldTrg.Y = (int) (Game.m_cBORDER_GRAY_TOPWIDTH + Location.Y);
 
                base.DSGraphicsWrapper.RenderTexture2D(sBuildingGOBFile, rBldFrm, rBldTrg, new Vector2(0.0f, 0.0f), 0d, 0d, false, Color.White.ToArgb());
				
	            // The text column starts past the icon: two left border widths, the building
	            // square height used as a horizontal offset, plus 23 pixels.
	            nX = Game.m_cBORDER_GRAY_LEFTWIDTH * 2 + Location.X + Game.m_cSQRH_BLD + 15 + 8;
	            nY = Game.m_cBORDER_GRAY_TOPWIDTH + Location.Y + 8;

				m_oApp.RenderTextWithShadow(Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_NAME_CLMN).ToString(), nX, nY, Color.White, Color.Black);
				m_oApp.RenderTextWithShadow("Price: -$" + Game.GetPriceOfBuilding(m_nGobBuildingKey).ToString(), nX, nY + 15, Color.White, Color.Black);
				m_oApp.RenderTextWithShadow("Defense: " + Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_STRENGTH_CLMN).ToString(), nX, nY + 30, Color.White, Color.Black);


				nX = Game.m_cBORDER_GRAY_LEFTWIDTH * 2 + Location.X;
				// The tooltip starts below the icon: two top border widths plus the icon height
				// and 15 pixels.
				nY = Game.m_cBORDER_GRAY_TOPWIDTH * 2 + Location.Y + rBldTrg.Height + 15;

				
				sText = Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_TOOLTIP_CLMN).ToString();
				//Render the mouse help
				while (sText.Length > 0)
				{
					if(sText.Length > m_nMaxTextLength)
					{
						nIndex = sText.IndexOf(" ", m_nSearchPoint);
						if(nIndex == -1 || nIndex > m_nMaxTextLength)
							nIndex = m_nSearchPoint;
						sTemp = sText.Substring(0, nIndex);
						// The space at the cut stays at the start of the remaining text, and Trim
						// removes it when the line is drawn.
						sText = sText.Substring(nIndex);
					}
					else
					{
						sTemp = sText;
						sText = "";
					}
					
                    m_oApp.RenderTextWithShadow(sTemp.Trim(), nX, nY, Color.White, Color.Black);
                    nY += 15;
				}

				DrawBorder(
					Game.m_cGOB_GRAYBORDER_UPPERLEFT_TABLE, 
					Game.m_cGOB_GRAYBORDER_UPPERMIDDLE_TABLE, 
					Game.m_cGOB_GRAYBORDER_UPPERRIGHT_TABLE, 
					Game.m_cGOB_GRAYBORDER_MIDDLELEFT_TABLE, 
					Game.m_cGOB_GRAYBORDER_MIDDLERIGHT_TABLE, 
					Game.m_cGOB_GRAYBORDER_LOWERLEFT_TABLE, 
					Game.m_cGOB_GRAYBORDER_LOWERMIDDLE_TABLE, 
					Game.m_cGOB_GRAYBORDER_LOWERRIGHT_TABLE);
				
			}
		}
		

        public override bool IsResizeHotSpot(Vector2 vMousePosInFormSpace)
        {
            //No resizing allowed for this form
            return false;
        }

        public override bool IsMoveHotSpot(Vector2 vMousePosInFormSpace)
        {
	        //This form moves only on the outer edge
            if (vMousePosInFormSpace.X <= Game.m_cBORDER_GRAY_LEFTWIDTH * 1.5 | vMousePosInFormSpace.X >= Size.X - Game.m_cBORDER_GRAY_RIGHTWIDTH * 1.5 | vMousePosInFormSpace.Y <= Game.m_cBORDER_GRAY_TOPWIDTH * 1.5 | vMousePosInFormSpace.Y >= Size.Y - Game.m_cBORDER_GRAY_BOTTOMWIDTH *1.5)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

		public override bool OnMouseLeave(Vector2 vMousePosInControlSpace, bool[] baButtons)
		{
			m_oForms.Remove(Name);
			return base.OnMouseLeave (vMousePosInControlSpace, baButtons);
		}

		public override bool OnMouseDown(Vector2 vMousePosInFormSpace, long nButton)
        {
            string sReasonCantAfford = "";
			bool bToReturn = false;
			MMIslandForm oMyIsland = null;
            
            m_oApp.SelectedSquares = new DSSortedList();
			bToReturn = base.OnMouseDown (vMousePosInFormSpace, nButton);

			// Only the InGame state checks affordability here; every other state starts the drag
			// without a cost check.
			if (m_oApp.GameState == enumStates.InGame)
			{
				oMyIsland = m_oApp.GetMyIsland();
				if (oMyIsland != null)
				{
					if (m_oApp.Game.CanIAffordCredits(oMyIsland.Island, Game.GetPriceOfBuilding(m_nGobBuildingKey), ref sReasonCantAfford))
					{
						// The drag starts on the purchase form, looked up by its form key, with
						// the Int64 building key as payload. The drop is therefore read exactly
						// like a drag begun from the grid.
						DSForm oForm = m_oForms.GetForm(Game.m_cFRM_PURCHASE);
						oForm.DoDragDrop(m_nGobBuildingKey);
						bToReturn = true;
					}
					else
					{
						m_oApp.UpdateStatus(Game.m_cALERT_MONEY + sReasonCantAfford);
						m_oApp.DSGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_CANTBUILD);
					}
				}
				else
				{
					throw new Exception("Unable to find your island!");
				}
			}
			else
			{
				DSForm oForm = m_oForms.GetForm(Game.m_cFRM_PURCHASE);
				oForm.DoDragDrop(m_nGobBuildingKey);
				bToReturn = true;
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
