/*
 * Lists the buildings a player may place as a three-column grid inside a gray border, and starts a
 * drag carrying the chosen building key. A stats row is listed when its can-be-built flag is set,
 * or, in the map editor, when its show-in-editor flag is set. Render and GetBldKeyForRowCol walk
 * the stats table in the same order with the same filter, so a clicked cell maps back to the
 * building drawn there. In game, price and affordability decide each icon's tint and label.
 * Hovering a listed cell opens an MMPurchaseHoverForm, and the static helpers recognise a purchase
 * drag by its Int64 payload.
 */
using System;
using System.Drawing;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace MetalMarines
{
    public class MMPurchaseForm : DSForm
    {
        private MetalMarines m_oApp = null;
        
        public MMPurchaseForm(DSForms oForms) : base(oForms)
        {
        }

        public override void Render()
        {
            bool bCanBuild = false;
            long nBldKey = -1;
            long nCol = 0;
            long nRow = 0;
            long nPrice = 0;
            long nMaxPrice = 0;
            int nColor = 0;
            string sText = "";
            string sGOBFile = "";
            Color cColor = Color.White;
	        MMIslandForm oMyIsland = null;

            if (Visible)
            {
                base.Render();

                Rectangle rTrg, rFrm;
                Rectangle rDst = new Rectangle(
                    (int)(Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH),
                    (int)(Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH),
                    (int)(Size.X - Game.m_cBORDER_GRAY_LEFTWIDTH - Game.m_cBORDER_GRAY_RIGHTWIDTH),
                    (int)(Size.Y - Game.m_cBORDER_GRAY_TOPWIDTH - Game.m_cBORDER_GRAY_BOTTOMWIDTH));

				base.DSGraphicsWrapper.RenderRect2D(rDst, Color.Gray.ToArgb());
				
				// Only listed rows advance nCol and nRow, so skipped buildings leave no gaps: the
				// fourth listed building lands at column 0, row 1.
				for (int nCurRow = 0; nCurRow < Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE).RowCount; nCurRow++)
				{
					bCanBuild = (bool) Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE).GetData(Game.m_cGOB_BLDSTATS_CANBEBUILT_CLMN, nCurRow);
					
					if (bCanBuild || (m_oApp.GameState == enumStates.MapEditor && (bool) Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE).GetData(Game.m_cGOB_BLDSTATS_SHOWINMAPEDITOR_CLMN, nCurRow)) )
					{
						nBldKey = (long)Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE).GetData(Game.m_cGOB_BLDSTATS_BLDKEY_CLMN, nCurRow);
						rFrm = Game.GetSrcRectForBuildingByBuildingKey(nBldKey, 0, ref sGOBFile);
                    				
						rTrg = rFrm;
						rTrg.X = (int)(nCol * rFrm.Width + Game.m_cBORDER_GRAY_LEFTWIDTH + Location.X);
						rTrg.Y = (int)(nRow * rFrm.Height + Game.m_cBORDER_GRAY_TOPWIDTH + Location.Y);
						
						
						// Default look is an untinted icon with a light gray label. Only the
						// in-game branch below changes these colors.
						nColor = Color.White.ToArgb();
						cColor = Color.FromArgb(200, 200, 200);
						if (m_oApp.GameState == enumStates.InGame || m_oApp.GameState == enumStates.ResumeMenu)
						{
							oMyIsland = m_oApp.GetMyIsland();
							if (oMyIsland != null)
							{
								nPrice = Game.GetPriceOfBuilding(nBldKey);
								// nMaxPrice starts at 0 and becomes the price of the last building
								// that passed here. A later, cheaper building is then accepted
								// without calling CanIAffordCredits: after a 500 building passes,
								// a 300 one skips the check.
								if (nPrice < nMaxPrice ||  m_oApp.Game.CanIAffordCredits(oMyIsland.Island, nPrice, ref sText))
								{
									nMaxPrice = nPrice;
									// A building that passed yet still costs more than the
									// island's credits is drawn in blue.
									if (nPrice > oMyIsland.Island.Credits)
									{
										cColor = Color.Blue;
										nColor = Color.LightBlue.ToArgb();
									}
								}
								else
								{
									// An unaffordable building gets a gray-tinted icon and a red
									// label.
									nColor = Color.Gray.ToArgb();
									cColor = Color.Red;
								}
							}
							// sText was used as the reason buffer for CanIAffordCredits and is
							// overwritten here with the price label.
							sText = "-$" + nPrice.ToString();

						}
						else if (m_oApp.GameState == enumStates.MapEditor)
						{
							if (nBldKey == Game.m_cGOB_BASE_KEY)
							{
								sText = "Base";
							}
							else
							{
								sText = "";
							}
						}

						
						m_oApp.DSGameEngine.RenderTexture2D(sGOBFile, rFrm, rTrg, rDst, new Vector2(0.0f, 0.0f), 0.0d, 0.0d, false, nColor);
						// The label is drawn 15 pixels right of the icon's left edge, on its top
						// line.
						m_oApp.RenderTextWithShadow(sText, rTrg.X + 15, rTrg.Y, cColor, Color.Black);

						//Increment Col/Row
						nCol++;
						// The three-column wrap must stay the same as in GetBldKeyForRowCol.
						if (nCol >= 3)
						{
							nCol = 0;
							nRow++;
						}
					}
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
			// The row counts here match the hit test in GetBldKeyForMousePosInFormSpace: seven
			// rows in the map editor, four otherwise. OnResize reads m_oApp, so App has to be set
			// before any resize.
			if (m_oApp.GameState == enumStates.MapEditor)
			{
				Size = new Vector2(Game.m_cSQRW_BLD*3 + Game.m_cBORDER_GRAY_LEFTWIDTH + Game.m_cBORDER_GRAY_RIGHTWIDTH, Game.m_cSQRH_BLD*7 + Game.m_cBORDER_GRAY_TOPWIDTH + Game.m_cBORDER_GRAY_BOTTOMWIDTH);
			}
			else
			{
				Size = new Vector2(Game.m_cSQRW_BLD*3 + Game.m_cBORDER_GRAY_LEFTWIDTH + Game.m_cBORDER_GRAY_RIGHTWIDTH, Game.m_cSQRH_BLD*4 + Game.m_cBORDER_GRAY_TOPWIDTH + Game.m_cBORDER_GRAY_BOTTOMWIDTH);
			}
        }

        public override void OnMoved()
        {
	        base.OnMoved();
            
			// Every completed move calls the app's SaveINIFile.
			m_oApp.SaveINIFile();
        }

        public override bool OnMouseDown(Vector2 vMousePosInFormSpace, long nButton)
        {
			string sReasonCantAfford = "";
			long nBldKey = -1;
			bool bToReturn = false;
	        MMIslandForm oMyIsland = null;

            // Any square selection is replaced by an empty list before the press is handled.
            m_oApp.SelectedSquares = new DSSortedList();
			bToReturn = base.OnMouseDown(vMousePosInFormSpace, nButton);
			
			
			
			nBldKey = GetBldKeyForMousePosInFormSpace(vMousePosInFormSpace);

			if (nBldKey != -1)
			{
				//Inside the form, make sure it's inside the BLD icon also

				if (this.m_oApp.GameState == enumStates.InGame || this.m_oApp.GameState == enumStates.ResumeMenu)
				{
					oMyIsland = m_oApp.GetMyIsland();
					if (oMyIsland != null)
					{
						if (m_oApp.Game.CanIAffordCredits(oMyIsland.Island, Game.GetPriceOfBuilding(nBldKey), ref sReasonCantAfford))
						{
							// The payload is the building key as a boxed long. GetDragingPurchase
							// and IsDragingPurchase recognise it by its System.Int64 type, which
							// keeps it apart from terrain drag strings.
							DoDragDrop(nBldKey);
							bToReturn = true;
						}
						else
						{
							// When the player cannot afford it, the reason from CanIAffordCredits
							// is shown after the money alert prefix, a sound plays, and no drag
							// starts.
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
                    //In mapeditor mode
                    DoDragDrop(nBldKey);
                    bToReturn = true;
				}
			}
        	
			return bToReturn;
        }



		public override bool OnMouseHover(Vector2 vMousePosInControlSpace)
		{
			long nBldKey = -1;
			MMPurchaseHoverForm oForm = null;
			Vector2 vMousePosInScreenSpace = Vector2.Empty; 

			nBldKey = GetBldKeyForMousePosInFormSpace(vMousePosInControlSpace);
			if (nBldKey != -1)
			{
				// The hover form is placed in screen coordinates, so the form's location is added
				// back.
				vMousePosInScreenSpace = new Vector2(vMousePosInControlSpace.X + Location.X, vMousePosInControlSpace.Y + Location.Y);
				oForm = new MMPurchaseHoverForm(Forms);
				oForm.DSGraphicsWrapper = DSGraphicsWrapper;
				oForm.App = m_oApp;
				
				// This runs after the wrapper is assigned because SetupHoverForm reads the screen
				// size from it. A new hover form is created and added to the engine's collection
				// on each hover over a listed cell.
				oForm.SetupHoverForm(vMousePosInScreenSpace, nBldKey);

				//Add the new form to the form collection and display it next frame
				m_oApp.DSGameEngine.Forms.Add(oForm);
			}
			
			return base.OnMouseHover (vMousePosInControlSpace);
		}

        public override bool IsResizeHotSpot(Vector2 vMousePosInFormSpace)
        {
            //No resizing allowed for this form
            return false;
        }

        /// <summary>
        /// The move band is one and a half border widths deep on every side.
        /// </summary>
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


		private long GetBldKeyForMousePosInFormSpace(Vector2 vMousePosInFormSpace)
		{
			double nX = 0.0f;
			double nY = 0.0f;
			long nCol = 0;
			long nRow = 0;
            long nToReturn = -1;

			nX = vMousePosInFormSpace.X - Game.m_cBORDER_GRAY_LEFTWIDTH;
			nY = vMousePosInFormSpace.Y - Game.m_cBORDER_GRAY_TOPWIDTH;

			nCol = (long) (nX / Game.m_cSQRW_BLD);
			nRow = (long) (nY / Game.m_cSQRH_BLD);

			// nX and nY are tested directly because the long cast truncates toward zero: an nX of
			// -5 would otherwise give column 0.
			if (nX >= 0 && nY >= 0 && nCol >= 0 && nCol < 3 && nRow >=0 )
			{
				// With square width w, a point 2.5w right of the interior edge and 1.2 squares
				// down is column 2, row 1. Row 5 is accepted only in the map editor.
				if (nRow < 4 || (m_oApp.GameState == enumStates.MapEditor && nRow < 7))
				{
					// This returns -1 for a cell past the last listed building.
					nToReturn = GetBldKeyForRowCol(nCol, nRow);
				}
			}
            
			return nToReturn;
		}

		/// <summary>
		/// Replays Render's filter and three-column wrap to find which stats row is drawn at the
		/// given column and row. It returns that row's building key, or -1.
		/// </summary>
		private long GetBldKeyForRowCol(long nFindX, long nFindY)
		{
			
			long nToReturn = -1;
            bool bCanBuild = false;
			long nCol = 0;
			long nRow = 0;

			for (int nCurRow = 0; nCurRow < Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE).RowCount; nCurRow++)
			{
				bCanBuild = (bool) Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE).GetData(Game.m_cGOB_BLDSTATS_CANBEBUILT_CLMN, nCurRow);

				if (bCanBuild || (m_oApp.GameState == enumStates.MapEditor && (bool)Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE).GetData(Game.m_cGOB_BLDSTATS_SHOWINMAPEDITOR_CLMN, nCurRow)))
				{
					if (nFindX == nCol && nFindY == nRow)
					{
						nToReturn = (long) Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE).GetData(Game.m_cGOB_BLDSTATS_BLDKEY_CLMN, nCurRow);

						return nToReturn;
					}

					//Increment Col/Row
					nCol++;
					if (nCol >= 3)
					{
						nCol = 0;
						nRow++;
					}
				
				}
			}

			return -1;
		}
        
		public static long GetDragingPurchase(DSForms oForms)
		{
			long nToReturn = -1;

			if (oForms.DragAndDropInProgress)
			{
				// The result stays -1 when no drag is in progress or the payload is not a long,
				// such as a terrain string.
				if (oForms.DragAndDropData.GetType().FullName == "System.Int64")
				{
					nToReturn = (long) oForms.DragAndDropData;

				}

			}

			return nToReturn;
		}
        public static bool IsDragingPurchase(DSForms oForms)
        {
            bool bToReturn = false;

            if (oForms.DragAndDropInProgress)
            {
                if (oForms.DragAndDropData.GetType().FullName == "System.Int64")
                {
                    bToReturn = true;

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
