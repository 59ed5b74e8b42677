/*
 * Draws one island as a resizable, scrollable window of staggered isometric squares, and turns
 * mouse and drag-and-drop input on it into building, base placement, selection, panning and
 * attacks. Each frame, Render steps the screw's shrink or grow animation. It then draws terrain
 * and buildings in diagonal strips, followed by marines, explosions and any dragged item, and
 * finally the borders, the colour strip and the rotating screw. GetScrTerrainPosFromSquare and
 * GetSquareFromScrPos map squares to pixels and back; both derive the scroll offset from the
 * scroll bar track positions and the zoom factor, so every drawing and hit test depends on them.
 * The Island, Game, App and GameEngine properties must be assigned before the form initializes,
 * resizes or renders, because those paths dereference them. Selection lives in the application's
 * SelectedSquares list, keyed as "x,y", and is shared by click handling, drag-drop and the square
 * popup.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using System.Drawing;
using Microsoft.DirectX.DirectInput;
using IxtaLia;


namespace MetalMarines
{
	/// <summary>
	/// One instance shows one Island. The hide/show screw, debug zoom, panning and selection all
	/// act on that island's view, while the selection itself is kept by the application.
	/// </summary>
	public class MMIslandForm : DSForm
	{
		/// <summary>
		/// Pixels the window loses or gains per rendered frame during the screw animation. Height
		/// and width change one after the other, never in the same frame.
		/// </summary>
		const long m_cGROWSIZE							= 20;

		/// <summary>
		/// Screw hit box, measured in from the form's right edge and down from its top edge. Render
		/// (hover for debug zoom) and OnMouseDown (click to toggle) test the same box, so both
		/// agree on where the screw is.
		/// </summary>
		const long m_cScrewLeft_DistFromRight			= 31;
		const long m_cScrewTop_DistFromTop				= 8;
		const long m_cScrewWidth						= 17;
		const long m_cScrewHeight						= 17;

		/// <summary>
		/// Border and scroll bar thicknesses frame the drawable interior returned by
		/// GetWindowRenderArea. OnResize adds them back when it fits the window to the map and when
		/// it places the scroll bars.
		/// </summary>
		const long m_cBorder_LeftWidth					= 10;
		const long m_cBorder_RightWidth					= 48;
		const long m_cBorder_TopWidth					= 10;
		const long m_cBorder_BottomWidth				= 10;
		const long m_cScrollWidth						= 15;

		/// <summary>
		/// Smallest window size. The shrink animation stops here, and OnResize clamps any smaller
		/// size up to it.
		/// </summary>
		const long m_cISLANDMINWIDTH					= 149;
		const long m_cISLANDMINHEIGHT					= 96;

		/// <summary>
		/// Time and square of the previous mouse press. OnMouseDown compares them with the current
		/// press to detect a double click.
		/// </summary>
		private DateTime m_dtLastMouseDown = DateTime.MinValue;
		private long m_nLastMouseDownX = 0;
		private long m_nLastMouseDownY = 0;
		/// <summary>
		/// Stored and returned by FormHasBeenPositioned; nothing else in this form reads it.
		/// </summary>
		private bool m_bFormHasBeenPositioned			= false;
		/// <summary>
		/// True from a left press on open ground until the next mouse-up. While it is set,
		/// OnMouseMove pans the map by moving the scroll bars.
		/// </summary>
		private bool m_bDraggingIsland					= false;
		/// <summary>
		/// Last mouse position seen while panning, in form space. It is replaced on every move, so
		/// each pan step uses only the movement since the previous event.
		/// </summary>
		private Vector2 m_vDragMouseDown				= Vector2.Empty;
		/// <summary>
		/// Added in GetScrTerrainPosFromSquare and subtracted in GetSquareFromScrPos, so the two
		/// mappings shift by the same amount.
		/// </summary>
		private long m_nUpperLeftX						= 0;
		private long m_nUpperLeftY						= 0;
		protected DSHorzScrollBar m_oHorzScrollBarControl = null;
		protected DSVertScrollBar m_oVertScrollBarControl = null;
		private Island m_oIsland						= null;
		private DSGameEngine m_oGameEngine				= null;
		private Game m_oGame							= null;
		private MetalMarines m_oApp						= null;
		/// <summary>
		/// Square where the last left-click selection or drag began. OnDragDrop treats a drop back
		/// onto this square as no attack.
		/// </summary>
		private long m_nDragSourceX						= 0;
		private long m_nDragSourceY						= 0;
		/// <summary>
		/// Multiplier on tile size in every mapping. The debug zoom keeps it near the range 0.25 to
		/// 2, in steps of 0.01.
		/// </summary>
		private double m_nZoomFactor					= 1;
		/// <summary>
		/// Animation flags driven by the screw click. OnMouseDown sets at most one of them, and
		/// Render applies one resize step per frame while either is set.
		/// </summary>
		private bool m_bShrinking						= false;
		private bool m_bGrowing							= false;
		/// <summary>
		/// Rotation passed to the screw sprite. Each shrink step adds 0.2 and each grow step
		/// subtracts 0.2, so growing back to the saved size turns the screw back by the same number
		/// of steps.
		/// </summary>
		private double m_nScrewAngle					= 0;
		/// <summary>
		/// Size saved when the screw first minimizes the window; Vector2.Empty means the window is
		/// at normal size. While a size is saved, Render draws the interior gray, IsMoveHotSpot
		/// makes the whole form draggable and IsResizeHotSpot never reports a hit.
		/// </summary>
		private Vector2 m_oOrigSize						= Vector2.Empty;

		public MMIslandForm(DSForms oForms) : base(oForms)
		{
		}

		public override void Render()
		{
			Rectangle oSourceRect			= Rectangle.Empty;
			Rectangle oDestRect				= Rectangle.Empty;
			Rectangle oStripRectScrPosition = Rectangle.Empty;
			Rectangle oStripRectTrgPosition = Rectangle.Empty;
			float nNewSize					= 0;
			long nSquareX					= 0;
			long nSquareY					= 0;
			bool[] aKeyboardState			= null;
			float nScreenX					= 0;
			float nScreenY					= 0;
			long nStartTimer				= 0;
			long nStartRender				= 0;
			long nEndTerrain				= 0;
			long nEndRender					= 0;
			long nEndTimer					= 0;
			string sDebugTxt				= "";
			double nPrerenderTime			= 0;
			double nRenderTime				= 0;
			double nPostTime				= 0;
			double nRenderTerrainTime		= 0;
			double nFrequency				= 0;

			// Start of the frame timing that is written to UserFrameStats at the end. An early
			// return below skips that report, so the previous stats remain.
			nStartTimer = DSMisc.GetQueryPerformanceCounter();
			try
			{
				// A dead island hides its own window, and the visibility test that follows then
				// returns immediately.
				if (m_oIsland.ImDead)
				{
					Visible = false;
				}
				// Islands are drawn only in the map editor, in game, or behind the resume menu; in
				// any other state nothing is drawn.
				if (Visible == false || (m_oApp.GameState != enumStates.MapEditor && m_oApp.GameState != enumStates.InGame && m_oApp.GameState != enumStates.ResumeMenu))
				{
					return;
				}

				// Shrink animation: height first, 20 pixels per frame down to 96, then width down
				// to 149. A 300-pixel-tall window passes 280, 260, ... 100 and is then clamped to
				// 96, which takes 11 frames, before the width starts to shrink.
				if (m_bShrinking)
				{
					if (Size.Y > m_cISLANDMINHEIGHT)
					{
						nNewSize = DSMisc.Max(Size.Y - m_cGROWSIZE, m_cISLANDMINHEIGHT);
						Size = new Vector2(Size.X, nNewSize);
						m_nScrewAngle += 0.2;
					}
					else if (Size.X > m_cISLANDMINWIDTH)
					{
						nNewSize = DSMisc.Max(Size.X - m_cGROWSIZE, m_cISLANDMINWIDTH);
						Size = new Vector2(nNewSize, Size.Y);
						m_nScrewAngle += 0.2;
					}
					else
					{
						// Fully shrunk. In the editor the window is removed from the forms
						// collection instead of staying minimized.
						m_bShrinking = false;
						if (m_oApp.GameState == enumStates.MapEditor)
							m_oGameEngine.Forms.Remove(Name);
					}
				}
				else if (m_bGrowing)
				{
					// Growing reverses the shrink order: width first, then height, each clamped so
					// it never passes the saved size.
					if (Size.X < m_oOrigSize.X)
					{
						nNewSize = DSMisc.Min(Size.X + m_cGROWSIZE, m_oOrigSize.X);
						Size = new Vector2(nNewSize, Size.Y);
						m_nScrewAngle -= 0.2;
					}
					else if (Size.Y < m_oOrigSize.Y)
					{
						nNewSize = DSMisc.Min(Size.Y + m_cGROWSIZE, m_oOrigSize.Y);
						Size = new Vector2(Size.X, nNewSize);
						m_nScrewAngle -= 0.2;
					}
					else
					{
						// Back at full size. Clearing the saved size ends the minimized state that
						// Minimized, IsMoveHotSpot and IsResizeHotSpot test.
						m_bGrowing = false;
						m_oOrigSize = Vector2.Empty;
					}
				}
				base.Render();

				nScreenX = m_oApp.DSGameEngine.MouseCursor.X;
				nScreenY = m_oApp.DSGameEngine.MouseCursor.Y;
				// Debug zoom works while the cursor is over the screw and Shift, Alt or Ctrl is
				// held. Mouse button 0 lowers the zoom by 0.01 per frame while it is above 0.25,
				// and button 1 raises it while it is below 2.
				if (nScreenX >= Right - m_cScrewLeft_DistFromRight && nScreenX <= Right - m_cScrewLeft_DistFromRight + m_cScrewWidth && nScreenY >= Top + m_cScrewTop_DistFromTop && nScreenY <= Top + m_cScrewTop_DistFromTop + m_cScrewHeight)
				{
					if (m_oGame.Debug_AllowZoom)
					{
						// The keyboard state is filled by reference. A null result skips the zoom
						// for this frame.
						m_oApp.DSGameEngine.DirectInput.GetKeyboardState(ref aKeyboardState);
						if (aKeyboardState != null)
						{
							if (aKeyboardState[(int)Key.LeftShift] || aKeyboardState[(int)Key.RightShift] || aKeyboardState[(int)Key.LeftAlt] || aKeyboardState[(int)Key.RightAlt] || aKeyboardState[(int)Key.LeftControl] || aKeyboardState[(int)Key.RightControl])
							{
								if (m_nZoomFactor > 0.25 && m_oApp.DSGameEngine.MouseButtonState[0])
									m_nZoomFactor -= .01;
								else if (m_nZoomFactor < 2 && m_oApp.DSGameEngine.MouseButtonState[1])
									m_nZoomFactor += .01;
							}
						}
					}
				}


				//-----------------------------------------------------------------------
				// Draw scrollbars
				//-----------------------------------------------------------------------
				m_oHorzScrollBarControl.Render();
				// Scroll bars are drawn before the interior, so the map and borders are painted
				// after them.
				m_oVertScrollBarControl.Render();

				// While the window is minimized or growing back, the interior is a plain gray box
				// instead of the map.
				if (m_oOrigSize != Vector2.Empty && m_bShrinking == false)
				{
					DSGraphicsWrapper.RenderRect2D(GetWindowRenderArea(), Color.Gray.ToArgb());
				}
				else
				{
					// In game, another player's map stays hidden under gray with a notice until
					// that player has placed bases.
					if ((m_oApp.GameState == enumStates.InGame || m_oApp.GameState == enumStates.ResumeMenu) && m_oIsland.IsMyIsland() == false && m_oIsland.BasesPlaced == false)
					{
						DSGraphicsWrapper.RenderRect2D(GetWindowRenderArea(), Color.Gray.ToArgb());

						DSGraphicsWrapper.RenderText(Location.X + m_cScrollWidth + 20, Location.Y + 3 + 20, Color.White, "Player still placing bases");
					}
					else
					{
						// Counter samples taken around the terrain pass and the other layers feed
						// the render-time breakdown below.
						nStartRender = DSMisc.GetQueryPerformanceCounter();
						// The returned string holds the per-stage terrain and building timings,
						// which are spliced into UserFrameStats.
						sDebugTxt = RenderTerrainAndBuildings();
						nEndTerrain = DSMisc.GetQueryPerformanceCounter();

						// Marines, explosions and the dragged preview come after terrain and
						// buildings, so they appear on top of them.
						RenderMetalMarines();
						RenderExplosions();
						RenderDragingItem();

						nEndRender = DSMisc.GetQueryPerformanceCounter();
					}
				}

				//----------------------------------------------------------------------------------
				// Draw Borders
				//----------------------------------------------------------------------------------
				DrawBorder(Game.m_cGOB_BAISHBORDER_UPPERLEFT_TABLE, Game.m_cGOB_BAISHBORDER_UPPERMIDDLE_TABLE, Game.m_cGOB_BAISHBORDER_UPPERRIGHT_TABLE, Game.m_cGOB_BAISHBORDER_MIDDLELEFT_TABLE, Game.m_cGOB_BAISHBORDER_MIDDLERIGHT_TABLE, Game.m_cGOB_BAISHBORDER_LOWERLEFT_TABLE, Game.m_cGOB_BAISHBORDER_LOWERMIDDLE_TABLE, Game.m_cGOB_BAISHBORDER_LOWERRIGHT_TABLE);

				//---------------------------------------------------------------------
				// Draw the colored strip on left side
				//---------------------------------------------------------------------
				oStripRectScrPosition = new Rectangle((int)(Location.X + Game.m_cBORDER_BEISH_COLORSTRIP_LEFT), (int)(Location.Y + Game.m_cBORDER_BEISH_COLORSTRIP_TOP), (int)Game.m_cBORDER_BEISH_COLORSTRIP_WIDTH, (int)(Size.Y - Game.m_cBORDER_BEISH_COLORSTRIP_TOP - Game.m_cBORDER_BEISH_COLORSTRIP_BOTTOM));
				// The target rectangle starts as a copy of the strip's screen rectangle. When the
				// island's bar is not in its default position, the target extends 18 pixels
				// higher, while the screen rectangle keeps the strip's own bounds.
				oStripRectTrgPosition = new Rectangle(oStripRectScrPosition.X, oStripRectScrPosition.Y, oStripRectScrPosition.Width, oStripRectScrPosition.Height);
				if (m_oIsland.BarInDefaultPos == false)
				{
					oStripRectTrgPosition.Y -= 18;
					oStripRectTrgPosition.Height += 18;
				}
				// The strip is tiled twice from neighbouring 11x36 cells of the launch bar
				// texture: first untinted, then tinted with the island's colour.
				oSourceRect = new Rectangle(1, 1, 11, 36);
				m_oGameEngine.Tile(oSourceRect, oStripRectTrgPosition, oStripRectScrPosition, Game.m_cGOB_MMLAUNCHBAR_TABLE, Color.White.ToArgb());
				oSourceRect = new Rectangle(13, 1, 11, 36);
				m_oGameEngine.Tile(oSourceRect, oStripRectTrgPosition, oStripRectScrPosition, Game.m_cGOB_MMLAUNCHBAR_TABLE, m_oIsland.Color);

				//---------------------------------------------------------------------
				// Draw the screw that hides or shows this window
				//---------------------------------------------------------------------
				DSResourceManager.GetGlobalInstance().GetLoadedTexture(Game.m_cGOB_BULLETPOINT_TABLE);
				// The destination is given only as a position at the screw hit box's corner. The
				// bullet texture is rotated by m_nScrewAngle about the point (8,8), so the screw
				// visibly turns as the window shrinks or grows.
				oDestRect = new Rectangle((int)(Right - m_cScrewLeft_DistFromRight), (int)(Top + m_cScrewTop_DistFromTop), 0, 0);
				DSGraphicsWrapper.RenderTexture2D(Game.m_cGOB_BULLETPOINT_TABLE, Rectangle.Empty, oDestRect, new Vector2(8, 8), m_nScrewAngle, 0, true, Color.White.ToArgb());

				// Full-vision debug appends the island's credits and fuel, truncated to whole
				// numbers, to the title text.
				if (m_oGame.Debug_FullVision)
				{
					DSGraphicsWrapper.RenderText(Location.X + 6, Location.Y + 4, Color.Black, Text + " (C:" + (long)m_oIsland.Credits + " F:" + (long)m_oIsland.Fuel + ")");
				}
				else
				{
					DSGraphicsWrapper.RenderText(Location.X + 6, Location.Y + 4, Color.Black, Text);
				}

				//------------------------------------------------------------------
				// DEBUG ONLY - Show the square under the cursor
				//------------------------------------------------------------------
				if (m_oGame != null && m_oGame.Debug_FPS)
				{
					// Debug FPS mode prints the square under the cursor, but only while the cursor
					// is inside the form's full bounds, borders included.
					if (m_oGameEngine.MouseCursor.X >= Location.X && m_oGameEngine.MouseCursor.Y >= Location.Y && m_oGameEngine.MouseCursor.X <= Location.X + Size.X && m_oGameEngine.MouseCursor.Y <= Location.Y + Size.Y)
					{
						GetSquareFromScrPos(m_oGameEngine.MouseCursor, ref nSquareX, ref nSquareY);
						DSGraphicsWrapper.RenderText(Location.X + 6 + 8, Location.Y + 4 + 17, Color.Black, "Square Under Cursor: (" + nSquareX + "," + nSquareY + ")");
					}
				}
			}
			catch (Exception ex)
			{
				// An exception reports the error and abandons the rest of the frame's drawing. The
				// timing summary below still runs.
				DSMisc.ShowErrors(ex);
			}

			nEndTimer = DSMisc.GetQueryPerformanceCounter();
			nFrequency = DSMisc.GetQueryPerformanceFrequency();
			// Counter differences are divided by the counter frequency to give seconds. Counters
			// for stages not reached this frame stay at 0, and the differences below include them
			// as they are.
			nPrerenderTime = ((double)nStartRender - (double)nStartTimer) / nFrequency;
			nRenderTime = ((double)nEndRender - (double)nStartRender) / nFrequency;
			nPostTime = ((double)nEndTimer - (double)nEndRender) / nFrequency;
			nRenderTerrainTime = ((double)nEndTerrain - (double)nStartRender) / nFrequency;
			// Multi-line frame report. The terrain breakdown returned by RenderTerrainAndBuildings
			// is inserted after the terrain time and before the post-render time.
			m_oApp.UserFrameStats = "\nPre Render: " + nPrerenderTime + "\n - Render Time: " + nRenderTime + "\n - - Render Terrain And Buildings: " + nRenderTerrainTime + sDebugTxt + "\nPost Render: " + nPostTime;
		}

		//----------------------------------------------------------------------------------
		// This render the terrains, buildings for each visible square
		//----------------------------------------------------------------------------------
		private string RenderTerrainAndBuildings()
		{
			// Vision starts as full, and that holds in the map editor. Only the in-game and
			// resume-menu states narrow it below.
			bool bShowAllIslandsVision				= true;
			Rectangle oVisibleWindowRect			= new Rectangle(0, 0, 0, 0);
			Rectangle oSquareScrPosition			= new Rectangle(0, 0, 0, 0);
			Square oSquare							= null;
			Color oTileColor						= Color.White;
			long nMin_SquareX_OnScreen				= 0;
			long nMin_SquareY_OnScreen				= 0;
			long nMax_SquareX_OnScreen				= 0;
			long nMax_SquareY_OnScreen				= 0;
			long nDragSquareX						= 0;
			long nDragSquareY						= 0;
			long nArmedRange						= -1;
			int nTerrainKeyAtSquare					= 0;
			object nGobVal							= null;
			long nDraggingBuildingBldKey			= 0;
			long nMouseSquareX						= 0;
			long nMouseSquareY						= 0;
			bool isHidingBuilding					= false;
			Island oOurIsland						= null;
			Island oMyIslandOnTeam					= null;
			long nStartX							= 0;
			long nStartY							= 0;
			long nStartTimer						= 0;
			long nLapStart							= 0;
			long nLapEnd							= 0;
			long nTerrainRenderTime					= 0;
			long nTerrainRenderCount				= 0;
			long nBldRenderTime						= 0;
			long nBldRenderCount					= 0;
			long nPreTime							= 0;
			long nPostTime							= 0;
			double nFrequency						= 0;
			string sDebug;

			nStartTimer = DSMisc.GetQueryPerformanceCounter();

			try
			{
				// The local player's island. It stays null in the editor, where full vision means
				// GetSquareICanSee is never called.
				if (m_oApp.GameState != enumStates.MapEditor)
					oOurIsland = m_oApp.GetMyIsland().Island;
				if (m_oApp.GameState == enumStates.InGame || m_oApp.GameState == enumStates.ResumeMenu)
				{
					// Viewing a teammate's island: the team owner is our island when it holds
					// TeamSetup, otherwise the island named by GlobalIDOfPlayerWhoseTeamImOn. The
					// whole map is shown only if that owner's team shares vision. Any other island
					// is seen through GetSquareICanSee.
					if (m_oGame.OnSameTeam(m_oIsland, oOurIsland) == true)
					{
						if (oOurIsland.TeamSetup != null)
							oMyIslandOnTeam = oOurIsland;
						else if (oOurIsland.GlobalIDOfPlayerWhoseTeamImOn.Length > 0)
							oMyIslandOnTeam = m_oApp.GetIsland(oOurIsland.GlobalIDOfPlayerWhoseTeamImOn).Island;

						bShowAllIslandsVision = oMyIslandOnTeam != null && oMyIslandOnTeam.TeamSetup.SharedVision == true;
					}
					else
						bShowAllIslandsVision = false;
				}


				//------------------------------------------------------------------
				// Go Through the Squares and Get ones that would be visible, then draw them.
				//------------------------------------------------------------------
				oVisibleWindowRect = GetWindowRenderArea();
				// -1 means no range highlight this frame.
				nArmedRange = -1;

				// While a building is dragged over this window (in the editor or over our own
				// island), its anti-air range is read from the stats, or its marine offence range
				// if it has none. Squares within that distance of the cursor square get tinted
				// below.
				if (BuildingIsBeingDragged(ref nDraggingBuildingBldKey))
				{
					if (m_oApp.GameState == enumStates.MapEditor || m_oIsland.IsMyIsland())
					{
						if (GetWindowRenderArea().Contains((int)m_oGameEngine.MouseCursor.X, (int)m_oGameEngine.MouseCursor.Y))
						{
							GetSquareFromScrPos(m_oGameEngine.MouseCursor, ref nDragSquareX, ref nDragSquareY);

							nGobVal = Game.GetBldStat(nDraggingBuildingBldKey, Game.m_cGOB_BLDSTATS_AARANGE_CLMN);
							if (nGobVal != null)
								nArmedRange = Convert.ToInt32(nGobVal);
							else
							{
								nGobVal = Game.GetBldStat(nDraggingBuildingBldKey, Game.m_cGOB_BLDSTATS_MMOFFENSERANGE_CLMN);
								if (nGobVal != null)
									nArmedRange = Convert.ToInt32(nGobVal);
							}
						}
					}
				}

				// The window's corner squares bound the loop. Padding of two columns on the left
				// and one row on the other sides keeps partly visible edge tiles drawn. The
				// minimum column is forced even so strips start on an even column: a raw minimum
				// of 5 becomes 3 and then 2.
				GetSquareFromScrPos(new Vector2(oVisibleWindowRect.Left, oVisibleWindowRect.Top), ref nMin_SquareX_OnScreen, ref nMin_SquareY_OnScreen);
				GetSquareFromScrPos(new Vector2(oVisibleWindowRect.Right, oVisibleWindowRect.Bottom), ref nMax_SquareX_OnScreen, ref nMax_SquareY_OnScreen);
				nMin_SquareX_OnScreen = DSMisc.Max(nMin_SquareX_OnScreen - 2, 0);
				if (nMin_SquareX_OnScreen % 2 == 1)
					--nMin_SquareX_OnScreen;
				nMin_SquareY_OnScreen = DSMisc.Max(nMin_SquareY_OnScreen - 1, 0);
				nMax_SquareX_OnScreen = DSMisc.Min(nMax_SquareX_OnScreen + 1, (long)(m_oIsland.Width - 1));
				nMax_SquareY_OnScreen = DSMisc.Min(nMax_SquareY_OnScreen + 1, (long)(m_oIsland.Height - 1));
				// The first strip starts on the top visible row at the right edge, moved down to
				// an even column.
				nStartX = nMax_SquareX_OnScreen;
				nStartY = nMin_SquareY_OnScreen;
				if (nStartX % 2 == 1)
					--nStartX;

				GetSquareFromScrPos(m_oGameEngine.MouseCursor, ref nMouseSquareX, ref nMouseSquareY);

				nLapStart = DSMisc.GetQueryPerformanceCounter();
				nPreTime = nLapStart - nStartTimer;

				// Squares are walked in diagonal strips: x rises one per step, the row j one per
				// two steps, and each strip starts two columns further left, or one row lower at
				// the left edge once that would pass it. With columns 0 to 5 and rows 0 to 3:
				// strip 0 draws (4,0),(5,0); strip 1 draws (2,0),(3,0),(4,1),(5,1); strip 2 draws
				// (0,0) to (5,2). Strip 3 starts at (0,1), and rows beyond 3 are skipped. The
				// bound (5-0)/2+3 gives six strips, the last drawing (0,3),(1,3).
				long j = nStartY;
				for (long w = 0; w <= (nMax_SquareX_OnScreen - nMin_SquareX_OnScreen) / 2 + (nMax_SquareY_OnScreen - nMin_SquareY_OnScreen); ++w)
				{
					long i = 0;
					for (long x = nStartX; x <= nMax_SquareX_OnScreen; x++)
					{
						try
						{
							nLapStart = DSMisc.GetQueryPerformanceCounter();
							// i counts columns in pairs: after every second column the strip moves
							// down one row.
							++i;
							if (i > 2)
							{
								++j;
								i = 1;
							}
							// Squares below the last visible row are skipped, but the strip still
							// runs to the right edge.
							if (j <= nMax_SquareY_OnScreen)
							{
								// Without full vision the square is taken as the viewer sees it,
								// through GetSquareICanSee. A missing square throws, and the
								// per-square catch reports it before the loop moves to the next
								// column.
								if (bShowAllIslandsVision || m_oApp.GameState == enumStates.MapEditor)
									oSquare = m_oIsland.GetSquare(x, j);
								else
									oSquare = m_oIsland.GetSquareICanSee(x, j, oOurIsland);

								if (oSquare == null)
									throw new Exception("Render: Unable to find square at <" + x + "," + j + ">");

								//----------------------------------------------------------------------
								// Determine tint color for this square. It tints blue if its selected.
								//----------------------------------------------------------------------
								if (m_oApp.GameState == enumStates.InGame && m_oIsland.IsMyIsland() && m_oApp.SelectedSquares.ContainsKey(x.ToString() + "," + j.ToString()))
									oTileColor = Color.Blue;
								else if (nArmedRange > -1 && Game.GetDistance(x, j, nDragSquareX, nDragSquareY) <= nArmedRange)
								{
									if (oSquare.ScarPercent > 0 && oSquare.SquareStatus == enumSquareStatus.Destroyed)
										oTileColor = Color.Red;
									else
										oTileColor = Color.LightBlue;
								}
								else
									oTileColor = Color.White;

								isHidingBuilding = false;
								// On any island but ours, buildings whose stats mark them
								// invisible are not drawn; their terrain still is.
								if (oSquare.SquareStatus == enumSquareStatus.Building || oSquare.SquareStatus == enumSquareStatus.Built)
								{
									if (m_oIsland.GlobalID != m_oApp.MyIslandsGlobalID && (bool)Game.GetBldStat(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_INVISIBLE_CLMN) == true)
									{
										isHidingBuilding = true;
									}
								}

								// Time spent outside the terrain and building draws is added to
								// the pre and post buckets square by square.
								nLapEnd = DSMisc.GetQueryPerformanceCounter();
								nPreTime += nLapEnd - nLapStart;

								nLapStart = DSMisc.GetQueryPerformanceCounter();

								//----------------------------------------------------------------------
								// Render the actual Terrain of this square
								//----------------------------------------------------------------------
								oSquareScrPosition = GetScrTerrainPosFromSquare(x, j);
								// The terrain rectangle comes from GetScrTerrainPosFromSquare. The
								// visible window rectangle is passed along with it.
								oSquare.RenderTerrain(DSGraphicsWrapper, oSquareScrPosition, oVisibleWindowRect, Game.m_cSQRW_TRN, Game.m_cSQRH_TRN, oTileColor, this.Island);
								++nTerrainRenderCount;

								nLapEnd = DSMisc.GetQueryPerformanceCounter();
								nTerrainRenderTime += nLapEnd - nLapStart;


								//----------------------------------------------------------------------
								// Render any building that sits on this square
								//----------------------------------------------------------------------
								if (isHidingBuilding == false)
								{
									// The building rectangle replaces the terrain one, so the
									// scrolling message below is placed with the building
									// rectangle when a building was drawn and with the terrain
									// rectangle otherwise.
									oSquareScrPosition = GetScrBuildingPosFromSquare(x, j);
									nLapStart = DSMisc.GetQueryPerformanceCounter();
									// RenderBuilding returns a count that is added to the building
									// statistic, not a fixed one per square.
									nBldRenderCount += oSquare.RenderBuilding(DSGraphicsWrapper, oSquareScrPosition, oVisibleWindowRect, Game.m_cSQRW_BLD, Game.m_cSQRH_BLD, oTileColor, this.Island, m_oApp.GroupsOfSelectedSquares);
									nLapEnd = DSMisc.GetQueryPerformanceCounter();
									nBldRenderTime += nLapEnd - nLapStart;
								}



								//----------------------------------------------------------------------
								// Render any scrolling messages
								//----------------------------------------------------------------------
								oSquare.RenderScrollingMessage(DSGraphicsWrapper, oSquareScrPosition, oVisibleWindowRect, Game.m_cSQRW_TRN, Game.m_cSQRH_TRN, this.Island);


								//----------------------------------------------------------------------
								// Render the Terrain Grid Lines
								//----------------------------------------------------------------------
								if (m_oGame.Debug_RenderGrid == true)
								{
									// Grid lines reuse the terrain renderer: the square's type is
									// swapped for the grid key, drawn untinted, and then restored.
									// Other code reads SquareType, so the real key has to be put
									// back right after the draw.
									oSquareScrPosition = GetScrTerrainPosFromSquare(x, j);
									nTerrainKeyAtSquare = oSquare.SquareType;
									oSquare.SquareType = Game.m_cGRIDTERRAINKEY;
									oSquare.RenderTerrain(DSGraphicsWrapper, oSquareScrPosition, oVisibleWindowRect, Game.m_cSQRW_TRN, Game.m_cSQRH_TRN, Color.White, this.Island);
									oSquare.SquareType = nTerrainKeyAtSquare;
								}


								// The time after the last measured draw counts as post time for
								// this square.
								nLapStart = DSMisc.GetQueryPerformanceCounter();
								nPostTime += nLapStart - nLapEnd;
							}
						}
						catch (Exception ex)
						{
							DSMisc.ShowErrors(ex);
						}
					}

					//------------------------------------------------------------------
					// Determine which square to start on on the next row. This must
					// follow same square sequence as our tile image.
					//------------------------------------------------------------------
					if ((nStartX - 2) < nMin_SquareX_OnScreen)
					{
						// Moving two columns left would leave the visible area, so the next strip
						// starts one row lower at the left edge.
						++nStartY;
						nStartX = nMin_SquareX_OnScreen;
						j = nStartY;
					}
					else
					{
						// Otherwise the next strip starts two columns further left on the same
						// row.
						nStartX -= 2;
						j = nStartY;
					}
				}
			}
			catch (Exception ex)
			{
				// A failure outside the per-square work is reported, and the timing string is
				// still built and returned.
				DSMisc.ShowErrors(ex);
			}

			// Accumulated tick counts are converted to seconds and returned as indented lines,
			// together with the terrain and building draw counts.
			nFrequency = DSMisc.GetQueryPerformanceFrequency();
			double nBldRenderTimeInSeconds = (nBldRenderTime / nFrequency);
			double nTerrainRenderTimeInSeconds = (nTerrainRenderTime / nFrequency);
			double nPreTimeInSeconds = (nPreTime / nFrequency);
			double nPostTimeInSeconds = (nPostTime / nFrequency);
			sDebug = "\n - - - Pre Time: " + nPreTimeInSeconds + "\n - - - Terrain Time: " + nTerrainRenderTimeInSeconds + "\n - - - - Count: " + nTerrainRenderCount + "\n - - - Building Time: " + nBldRenderTimeInSeconds + "\n - - - - Count: " + nBldRenderCount + "\n - - - Post Time: " + nPostTimeInSeconds;
			return sDebug;
		}

		//----------------------------------------------------------------------------------
		// Draw any metal marines
		//----------------------------------------------------------------------------------
		private void RenderMetalMarines()
		{
			Square oSquare						= null;
			Rectangle oSourceRect				= Rectangle.Empty;
			Rectangle oDestRect					= Rectangle.Empty;
			MMAttack oAttack					= null;

			// Attacks in the game's list are drawn here only if they target this island and have
			// landed. They are drawn at the target square plus the attack's landing offset.
			for (int i = 0; i < m_oGame.MetalMarineAttacks.Count; i++)
			{
				oAttack = (MMAttack)m_oGame.MetalMarineAttacks.GetByIndex(i);

				if (oAttack.TargetIslandGlobalID == m_oIsland.GlobalID && oAttack.Landed == true)
				{
					oSourceRect = Game.GetSrcRectForMetalMarine(oAttack.Direction, oAttack.AnimationCell, oAttack.Firing, oAttack.MMGraphicType);

					// The sprite is centred across the square and its bottom sits at the square's
					// vertical middle: X adds half a tile minus half a marine width, and Y adds
					// half a tile minus a full marine height.
					oDestRect= GetScrTerrainPosFromSquare(oAttack.TargetX, oAttack.TargetY);
					oDestRect.Width = oSourceRect.Width;
					oDestRect.Height = oSourceRect.Height;
					oDestRect.X += (int)((Game.m_cSQRW_TRN / 2.0) - Game.m_cSQRW_MM / 2.0);
					oDestRect.Y += (int)((Game.m_cSQRH_TRN / 2.0) - Game.m_cSQRH_MM);
					oDestRect.X += (int)oAttack.LandedPosOffsetX;
					oDestRect.Y += (int)oAttack.LandedPosOffsetY;
					// Both marine layers are clipped to the drawable interior by passing the
					// window render area.
					DSGraphicsWrapper.RenderTexture2D(Game.m_cGOB_METALMARINE_TABLE, oSourceRect, oDestRect, GetWindowRenderArea(), new Vector2(0, 0), 0, 0, false, Color.White.ToArgb());
					
					// A second layer, read from 190 pixels lower in the same texture and drawn
					// with the attack's colour over the first, gives the marine its colour.
					oSourceRect.Y += 190;
					DSGraphicsWrapper.RenderTexture2D(Game.m_cGOB_METALMARINE_TABLE, oSourceRect, oDestRect, GetWindowRenderArea(), new Vector2(0, 0), 0, 0, false, oAttack.Color);
				}
			}

			//----------------------------------------------------------------------
			// Draw any metal marines
			//----------------------------------------------------------------------
			for (int j = 0; j < m_oIsland.Width; j++)
			{
				// Every square is scanned here, not only the visible ones; j is the column and i
				// the row. A built square's marine is drawn when it has left its own square or has
				// a nonzero offset, still has strength, and its building fires marines. A marine
				// standing still at home is not drawn here.
				for (int i = 0; i < m_oIsland.Height; i++)
				{
					oSquare = m_oIsland.GetSquare(j, i);
					if (oSquare.SquareStatus == enumSquareStatus.Built)
					{
						if (oSquare.MMX != j || oSquare.MMY != i || oSquare.MMPosOffsetX != 0 || oSquare.MMPosOffsetY != 0)
						{
							if (oSquare.MMStrength > 0 && (bool)Game.GetBldStat(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_FIRESMM_CLMN) == true)
							{
								// The marine's own direction, animation cell, firing flag and
								// graphic index choose the sprite cell, and its MMX/MMY square
								// gives the position.
								oSourceRect = Game.GetSrcRectForMetalMarine(oSquare.MMDirection, oSquare.MMAnimationCell, oSquare.MMFiring, oSquare.MMGraphicIndex);
								oDestRect = GetScrTerrainPosFromSquare(oSquare.MMX, oSquare.MMY);
								oDestRect.Width = oSourceRect.Width;
								oDestRect.Height = oSourceRect.Height;
								oDestRect.X += (int)((Game.m_cSQRW_TRN / 2.0) - Game.m_cSQRW_MM / 2.0);
								oDestRect.Y += (int)((Game.m_cSQRH_TRN / 2.0) - Game.m_cSQRH_MM);
								oDestRect.X += (int)oSquare.MMPosOffsetX;
								oDestRect.Y += (int)oSquare.MMPosOffsetY;

								DSGraphicsWrapper.RenderTexture2D(Game.m_cGOB_METALMARINE_TABLE, oSourceRect, oDestRect, GetWindowRenderArea(), new Vector2(0,0), 0, 0, false, Color.White.ToArgb());

								//---------------------------------------------------------
								// Draw the color tint thats on top of the guy
								//---------------------------------------------------------
								oSourceRect.Y += 190;
								// These home marines are tinted with the island's colour, where
								// landed attacks use the attack's colour.
								DSGraphicsWrapper.RenderTexture2D(Game.m_cGOB_METALMARINE_TABLE, oSourceRect, oDestRect, GetWindowRenderArea(), new Vector2(0,0), 0, 0, false, m_oIsland.Color);
							}
						}
					}
				}
			}
		}

		//----------------------------------------------------------------------------------
		// This renders any explosions
		//----------------------------------------------------------------------------------
		private void RenderExplosions()
		{
			long nValue							= 0;
			string sExplosionFileTableName		= "";
			Rectangle oSourceRect				= Rectangle.Empty;
			Rectangle oDestRect					= Rectangle.Empty;
			Rectangle oVisibleWindow			= Rectangle.Empty;
			Explosion oCurrentExplosion			= null;

			//----------------------------------------------------
			// Draw the explosion sprites
			//----------------------------------------------------
			for (int i = 0; i < m_oGame.Explosions.Count; i++)
			{
				oCurrentExplosion = (Explosion)m_oGame.Explosions.GetByIndex(i);
				// Only this island's explosions are drawn, and only once DelayTillThisExploIsDone
				// is empty. Types other than building and marine explosions are skipped by the
				// continue.
				if (oCurrentExplosion.IslandGlobalID == m_oIsland.GlobalID && oCurrentExplosion.DelayTillThisExploIsDone.Length == 0)
				{
					if (oCurrentExplosion.ExplosionType == enumExplosionType.Building)
					{
						// The frame index is elapsed time divided by time per frame, truncated.
						// For example, 0.35 into an explosion that shows 0.1 per frame gives frame
						// 3.
						nValue = (long)(oCurrentExplosion.TimeIntoExplosion / Game.m_cBLDEXPLO_TIMEPERFRAMES);
						sExplosionFileTableName = Game.m_cGOB_BLDEXPLOSIONS_TABLE;
						oSourceRect = Game.GetSrcRectForBuildingExplosion(nValue);
					}
					else if (oCurrentExplosion.ExplosionType == enumExplosionType.MetalMarine)
					{
						nValue = (long)(oCurrentExplosion.TimeIntoExplosion / Game.m_cMMEXPLO_TIMEPERFRAMES);
						sExplosionFileTableName = Game.m_cGOB_MMEXPLOSIONS_TABLE;
						oSourceRect = Game.GetSrcRectForMMExplosion(nValue);
					}
					else
					{
						continue;
					}

					oDestRect = GetScrTerrainPosFromSquare(oCurrentExplosion.SquareX, oCurrentExplosion.SquareY);
					oDestRect.Width = oSourceRect.Width;
					oDestRect.Height = oSourceRect.Height;
					// Centred across the square. The Y offset puts the sprite's bottom one and a
					// half tile heights below the square's top, so explosions sit lower than the
					// marines' anchor.
					oDestRect.X += (int)((Game.m_cSQRW_TRN / 2.0) - oSourceRect.Width / 2.0);
					oDestRect.Y += (int)((Game.m_cSQRH_TRN / 2.0) - oSourceRect.Height) + (int)Game.m_cSQRH_TRN;
					oVisibleWindow = GetWindowRenderArea();

					DSGraphicsWrapper.RenderTexture2D(sExplosionFileTableName, oSourceRect, oDestRect, oVisibleWindow, new Vector2(0,0), 0, 0, false, Color.White.ToArgb());
				}
			}
		}

		//----------------------------------------------------------------------------------
		// Render any building that is being dragged with the mouse and is not part of the island
		//----------------------------------------------------------------------------------
		private void RenderDragingItem()
		{
			object oGobKey						= null;
			DSGobTable oGobTable				= null;
			int nBldColor						= 0;
			Rectangle oSourceRect, oDestRect;
			Point oCenterSquare					= new Point(0, 0);
			string sBldFileTable				= "";
			bool bBaseAlreadyPlaced				= false;
			long nDragingBuildingBldKey			= -1;
			long nGobKeyForDrag					= -1;
			long nMatchingGobKey				= 0;
			long nTerrainKey					= 0;
			long nCenterDeltaX					= 0;
			long nCenterDeltaY					= 0;
			long nX								= 0;
			long nY								= 0;


			// A dragged building is previewed only over this window's drawable area, and only
			// where it may be placed: in the editor or on our own island. It is drawn white when
			// CanBuildOnSquare accepts the cursor square and red otherwise.
			if (BuildingIsBeingDragged(ref nDragingBuildingBldKey))
			{
				if (m_oApp.GameState == enumStates.MapEditor || m_oIsland.IsMyIsland())
				{
					if (GetWindowRenderArea().Contains((int)m_oGameEngine.MouseCursor.X, (int)m_oGameEngine.MouseCursor.Y))
					{
						GetSquareFromScrPos(m_oGameEngine.MouseCursor, ref nX, ref nY);
						if (m_oIsland.CanBuildOnSquare(nDragingBuildingBldKey, nX, nY) == true)
							nBldColor = Color.White.ToArgb();
						else
							nBldColor = Color.Red.ToArgb();

						// Rows of the building stats table whose parent-key column equals the
						// dragged key are drawn as parts of it. Each part sits at the cursor
						// square moved up-right by its X delta and up-left by its negated Y delta,
						// with a sprite chosen by the part row's own building key.
						oGobTable = Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE);
						for (int i = 0; i < oGobTable.RowCount; i++)
						{
							oGobKey = oGobTable.GetData(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTBLDKEY_CLMN, i);
							// Empty cells come back as DBNull and are skipped by comparing the
							// type name, before the value is cast to long.
							if (oGobKey != null && oGobKey.GetType().ToString() != "System.DBNull")
							{
								nMatchingGobKey = (long)oGobKey;
								if (nMatchingGobKey == nDragingBuildingBldKey)
								{
									bBaseAlreadyPlaced = true;
									nCenterDeltaX = (long)oGobTable.GetData(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAX_CLMN, i);
									nCenterDeltaY = (long)oGobTable.GetData(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAY_CLMN, i);
									nGobKeyForDrag = (long)oGobTable.GetData(Game.m_cGOB_BLDSTATS_BLDKEY_CLMN, i);

									// MoveUpRight and MoveUpLeft are applied one after the other,
									// so the part's position combines both deltas from the cursor
									// square.
									oCenterSquare = Game.MoveUpRight(nCenterDeltaX, nX, nY);
									oCenterSquare = Game.MoveUpLeft(nCenterDeltaY * -1, oCenterSquare.X, oCenterSquare.Y);
									oSourceRect = Game.GetSrcRectForBuildingByBuildingKey(nGobKeyForDrag, 0, ref sBldFileTable);
									oDestRect = GetScrBuildingPosFromSquare(oCenterSquare.X, oCenterSquare.Y);

									DSGraphicsWrapper.RenderTexture2D(sBldFileTable, oSourceRect, oDestRect, GetWindowRenderArea(), new Vector2(0,0), 0, 0, false, nBldColor);
								}
							}
						}

						//--------------------------------------------------------------------------------------
						// if its not the order base, then just draw the base as a single square
						//--------------------------------------------------------------------------------------
						if (bBaseAlreadyPlaced == false && nDragingBuildingBldKey >= 0)
						{
							// No part row matched, so the building is drawn as a single sprite at
							// the cursor square.
							oSourceRect = Game.GetSrcRectForBuildingByBuildingKey(nDragingBuildingBldKey, 0, ref sBldFileTable);
							oDestRect = GetScrBuildingPosFromSquare(nX, nY);

							DSGraphicsWrapper.RenderTexture2D(sBldFileTable, oSourceRect, oDestRect, GetWindowRenderArea(), new Vector2(0,0), 0, 0, false, nBldColor);
						}
						// Returning here keeps a terrain preview from also being drawn over a
						// building preview.
						return;
					}
				}
			}
			// In the editor, a dragged terrain type is previewed untinted at the cursor square at
			// terrain size, clipped to the interior.
			if (MMPlaceTerrainForm.IsDragingTerrain(m_oGameEngine.Forms) == true && m_oApp.GameState == enumStates.MapEditor)
			{
				if (GetWindowRenderArea().Contains((int)m_oGameEngine.MouseCursor.X, (int)m_oGameEngine.MouseCursor.Y))
				{
					GetSquareFromScrPos(m_oGameEngine.MouseCursor, ref nX, ref nY);
					nTerrainKey = MMPlaceTerrainForm.GetDragingTerrain(m_oGameEngine.Forms);

					oSourceRect = Game.GetSrcRectForTerrainType((int)nTerrainKey, ref sBldFileTable);
					oDestRect = GetScrTerrainPosFromSquare(nX, nY);

					DSGraphicsWrapper.RenderTexture2D(sBldFileTable, oSourceRect, oDestRect, GetWindowRenderArea(), new Vector2(0,0), 0, 0, false, Color.White.ToArgb());
				}
			}
		}

		//----------------------------------------------------------------------------------
		// Determines if a base is being dragged and placed on the screen
		//----------------------------------------------------------------------------------
		public bool BuildingIsBeingDragged(ref long nGobBuildingBeingPlacedKey)
		{
			// Answers only while the forms collection reports a drag in progress. Base placement
			// is checked first and yields the base key; otherwise a purchase drag yields the
			// purchased building key. When the result is false the ref argument keeps the value it
			// was passed, so callers initialise it themselves.
			bool bIsBeingDragged				= false;
			MMPlaceBaseForm oActiveForm			= null;
			MMPurchaseForm oActiveForm2			= null;

			if (m_oForms.DragAndDropInProgress == true)
			{
				// Each source form is consulted only if it is present in the collection; a
				// purchase is not checked once a base drag has been found.
				oActiveForm = (MMPlaceBaseForm)Forms.GetForm(Game.m_cFRM_BASEPLACE);
				if (oActiveForm != null)
				{
					if (MMPlaceBaseForm.IsDragingBasePlacement(m_oForms) == true)
					{
						nGobBuildingBeingPlacedKey = Game.m_cGOB_BASE_KEY;
						bIsBeingDragged = true;
					}
				}

				oActiveForm2 = (MMPurchaseForm)Forms.GetForm(Game.m_cFRM_PURCHASE);
				if (bIsBeingDragged == false && oActiveForm2 != null)
				{
					if (MMPurchaseForm.IsDragingPurchase(m_oForms) == true)
					{
						nGobBuildingBeingPlacedKey = MMPurchaseForm.GetDragingPurchase(m_oForms);
						bIsBeingDragged = true;
					}
				}
			}

			return bIsBeingDragged;
		}

		//----------------------------------------------------------------------------------
		// Determines if the running screen area is smaller than the map itself. If so then
		// we need to show the scroll bars. Also, sets the scroll bar params accordingly.
		//----------------------------------------------------------------------------------
		public void CheckScrollBarSizes()
		{
			int nWidth = m_oIsland.Width - 1;
			int nHeight = m_oIsland.Height - 1;
			// Zoomed tile sizes in pixels. These are not floored here, so the ranges can include
			// fractions, which the int casts below truncate.
			double nHorzPixelChange = Game.m_cSQRW_TRN * m_nZoomFactor;
			double nVertPixelChange = Game.m_cSQRH_TRN * m_nZoomFactor;
			double nHorzScrollMaxSize;
			double nVertScrollMaxSize;
			Rectangle oWindowArea = GetWindowRenderArea();


			// Track ranges equal the map's pixel size at the current zoom. Columns overlap by half
			// a tile, so the width is (Width-1) half tiles; rows sit a full tile apart, plus half
			// a tile for the lower odd columns. With 30 columns, a 64-pixel tile and zoom 1, the
			// horizontal range is 29*32 = 928.
			nHorzScrollMaxSize = nWidth * (nHorzPixelChange / 2.0);
			nVertScrollMaxSize = nHeight * nVertPixelChange + nVertPixelChange / 2.0;

			// The bars exist only after OnInitialize, so a call from the Island setter before then
			// computes the ranges and changes nothing.
			if (m_oHorzScrollBarControl != null)
			{
				// The scroll bars are only rebuilt when the view size or the map's extent has
				// changed. Small and large steps are 5% and 25% of the range.
				if (oWindowArea.Width != m_oHorzScrollBarControl.PageSize || (int)nHorzScrollMaxSize != m_oHorzScrollBarControl.EndRange)
				{
					// The page size is the interior size, so the scrollable span is the range end
					// minus the visible width, which the mappings use as the divisor.
					m_oHorzScrollBarControl.PageSize = oWindowArea.Width;
					m_oHorzScrollBarControl.SetTrackRange(0, (int)nHorzScrollMaxSize);
					m_oHorzScrollBarControl.SmallChange = (int)(nHorzScrollMaxSize * 0.05);
					m_oHorzScrollBarControl.LargeChange = (int)(nHorzScrollMaxSize * 0.25);
				}
			}
			if (m_oVertScrollBarControl != null)
			{
				if (oWindowArea.Height != m_oVertScrollBarControl.PageSize || (int)nVertScrollMaxSize != m_oVertScrollBarControl.EndRange)
				{
					m_oVertScrollBarControl.PageSize = oWindowArea.Height;
					m_oVertScrollBarControl.SetTrackRange(0, (int)nVertScrollMaxSize);
					m_oVertScrollBarControl.SmallChange = (int)(nVertScrollMaxSize * 0.05);
					m_oVertScrollBarControl.LargeChange = (int)(nVertScrollMaxSize * 0.25);
				}
			}
		}

		//----------------------------------------------------------------------------------
		// Gets the area on screen that sits inbetween borders and the scrollbars. This is where
		// the ships and buildings can be rendered.
		//----------------------------------------------------------------------------------
		public Rectangle GetWindowRenderArea()
		{
			// A 400 by 300 form at (100,50) gives an interior at (110,60) that is 327 wide
			// (400-10-48-15) and 265 tall (300-10-10-15). The right border is the widest, and it
			// holds the screw 31 pixels in from the right edge.
			Rectangle oRect = new Rectangle((int)(Location.X + m_cBorder_LeftWidth), (int)(Location.Y + m_cBorder_TopWidth), (int)(Size.X - m_cBorder_LeftWidth - m_cBorder_RightWidth - m_cScrollWidth), (int)(Size.Y - m_cBorder_TopWidth - m_cBorder_BottomWidth - m_cScrollWidth));
			return oRect;
		}

		//----------------------------------------------------------------------------------
		// This converts a point on screen (i.e. from mouse coords then sets nX/nY 
		// to the equivalient x/y for the square.
		//----------------------------------------------------------------------------------
		public void GetSquareFromScrPos(Vector2 vScreenPos, ref long nX, ref long nY)
		{
			Rectangle oVisibleWindowRect			= new Rectangle(0, 0, 0, 0);
			float skewangle							= 0;
			double nMax_X_In_ScrPxl, nMax_Y_In_ScrPxl;
			double min_Horz_ScrollPos				= 0, scaleHorz;
			double min_Vert_ScrollPos				= 0, scaleVert;
			double mouseX							= 0, mouseY = 0;
			// Zoomed tile sizes, floored to whole pixels, and their halves drive both the scroll
			// offset and the diagonal projection below.
			double nHorzPixelChange					= Math.Floor(Game.m_cSQRW_TRN * m_nZoomFactor);
			double nVertPixelChange					= Math.Floor(Game.m_cSQRH_TRN * m_nZoomFactor);
			double nHorzPixelChangeHalf				= nHorzPixelChange / 2.0;
			double nVertPixelChangeHalf				= nVertPixelChange / 2.0;
			double nSlope							= 0;
			double Sq_ScrPxl_X						= 0;
			double Sq_ScrPxl_Y						= 0;
			double change_in_x						= 0;
			double change_in_y						= 0;
			long nSquareX							= 0;
			long nSquareY							= 0;
			int nWidth								= m_oIsland.Width - 1;
			int nHeight								= m_oIsland.Height - 1;

			oVisibleWindowRect = GetWindowRenderArea();
			
			// The scroll offset maps the track position proportionally onto the part of the map
			// that does not fit: scale = track/(end-page), offset = scale*(extent-window)+half a
			// tile. With an extent of 928 and a page of 327, a track of 300 gives about 300+32 =
			// 332. When end equals page there is nothing to scroll, the offset is just half a
			// tile, and no division by zero occurs.
			nMax_X_In_ScrPxl = nWidth * (nHorzPixelChange / 2.0) - oVisibleWindowRect.Width;

			if (m_oHorzScrollBarControl.EndRange - m_oHorzScrollBarControl.PageSize == 0)
				min_Horz_ScrollPos = nHorzPixelChangeHalf;
			else
			{
				scaleHorz = m_oHorzScrollBarControl.TrackPosition / (float)( m_oHorzScrollBarControl.EndRange - m_oHorzScrollBarControl.PageSize);
				min_Horz_ScrollPos = nMax_X_In_ScrPxl * scaleHorz + nHorzPixelChangeHalf;
			}


			nMax_Y_In_ScrPxl = nHeight * nVertPixelChange + nVertPixelChangeHalf - oVisibleWindowRect.Height;
			if (m_oVertScrollBarControl.EndRange - m_oVertScrollBarControl.PageSize == 0)
				min_Vert_ScrollPos = nVertPixelChangeHalf;
			else
			{
				scaleVert = m_oVertScrollBarControl.TrackPosition / (float)(m_oVertScrollBarControl.EndRange - m_oVertScrollBarControl.PageSize);
				min_Vert_ScrollPos = nMax_Y_In_ScrPxl * scaleVert + nVertPixelChangeHalf;
			}

			//-----------------------------------------------------------------
			// Get hyp point in relation to the screen window
			//-----------------------------------------------------------------
			mouseX = vScreenPos.X - this.Location.X - m_nUpperLeftX - 10;
			mouseX += min_Horz_ScrollPos;
			mouseY = vScreenPos.Y - this.Location.Y - m_nUpperLeftY - 15;
			mouseY += min_Vert_ScrollPos;
			mouseY -= skewangle;

			// Each isometric axis comes from a line through the point with the tile diagonal's
			// slope (height over width), taken where it meets the X axis: intercept = y - slope*x,
			// crossing = -intercept/slope. Dividing the crossing by half a tile width counts half
			// tiles along that diagonal.
			nSlope = (double)Game.m_cSQRH_TRN / (double)Game.m_cSQRW_TRN;
			Sq_ScrPxl_X = mouseY - nSlope * mouseX;
			
			change_in_x = (((-Sq_ScrPxl_X) / nSlope));

			nSquareX = (long)(change_in_x / nHorzPixelChangeHalf);
			// Odd counts are pushed away from zero before halving, so halving rounds away from
			// zero: 3 becomes 4 and then 2, -3 becomes -2, and 2 gives 1.
			if (nSquareX % 2 != 0)
			{
				if (nSquareX > 0)
					++nSquareX;
				else
					--nSquareX;
			}
			nSquareX /= 2;

			// The second diagonal uses the negative slope. One is subtracted from its half-tile
			// count, and plain truncating division then halves it.
			nSlope = Game.m_cSQRH_TRN / -(double)Game.m_cSQRW_TRN;
			Sq_ScrPxl_Y = mouseY - nSlope * mouseX;
			
			change_in_y = (((-Sq_ScrPxl_Y) / nSlope));

			nSquareY = (long)(change_in_y / nHorzPixelChangeHalf) - 1;
			nSquareY /= 2;

			// The two diagonal indices a and b are turned back into the staggered grid: column =
			// 2a + |a-b| and row = |a-b|/2 with integer division. For a = 3 and b = 1 that gives
			// column 8, row 1. The result is not clamped to the island's size.
			nX = nSquareX * 2 + Math.Abs(nSquareX - nSquareY);
			nY = Math.Abs(nSquareX - nSquareY) / 2;
		}

		//----------------------------------------------------------------------------------
		// Gets the area on screen where a building will sit (some sprites are taller then a square)
		//----------------------------------------------------------------------------------
		public Rectangle GetScrBuildingPosFromSquare(long nX, long nY)
		{
			// The top moves up 16 zoomed pixels and the height grows by the same amount, so the
			// bottom edge stays on the terrain rectangle's bottom. At zoom 0.5 both change by 8.
			Rectangle oRect				= GetScrTerrainPosFromSquare(nX, nY);
			oRect.Y -= (int)(16 * m_nZoomFactor);
			oRect.Height += (int)(16 * m_nZoomFactor);
			return oRect;
		}

		//----------------------------------------------------------------------------------
		// Get the rectangle on screen that a terrain at a square will be placed. 
		//----------------------------------------------------------------------------------
		public Rectangle GetScrTerrainPosFromSquare(long nX, long nY)
		{
			Rectangle oRect						= new Rectangle(0, 0, 0, 0);
			Rectangle oVisibleWindowRect		= new Rectangle(0, 0, 0, 0);
			double nMax_X_In_ScrPxl				= 0;
			double min_Horz_ScrollPos			= 0, scaleHorz;
			double nMax_Y_In_ScrPxl				= 0;
			double min_Vert_ScrollPos			= 0, scaleVert;
			double nHorz						= Game.m_cSQRW_TRN * m_nZoomFactor;
			double nVert						= Game.m_cSQRH_TRN * m_nZoomFactor;
			int nWidth							= m_oIsland.Width - 1;
			int nHeight							= m_oIsland.Height - 1;
			float nOnCenterXRow					= 0;

			oVisibleWindowRect = GetWindowRenderArea();

			// The scroll offset uses the same proportional formula as GetSquareFromScrPos. In the
			// scrolled case it is floored so tiles land on whole pixels.
			nMax_X_In_ScrPxl = nWidth * (nHorz / 2.0) - oVisibleWindowRect.Width;

			if (m_oHorzScrollBarControl.EndRange - m_oHorzScrollBarControl.PageSize == 0)
			{
				min_Horz_ScrollPos = nHorz / 2.0;
			}
			else
			{
				scaleHorz = m_oHorzScrollBarControl.TrackPosition / (float)( m_oHorzScrollBarControl.EndRange - m_oHorzScrollBarControl.PageSize);
				min_Horz_ScrollPos = nMax_X_In_ScrPxl * scaleHorz + nHorz / 2.0;
				min_Horz_ScrollPos = Math.Floor(min_Horz_ScrollPos);
			}

			nMax_Y_In_ScrPxl = nHeight * nVert + nVert / 2.0 - oVisibleWindowRect.Height;
			if (m_oVertScrollBarControl.EndRange - m_oVertScrollBarControl.PageSize == 0)
			{
				min_Vert_ScrollPos = nVert / 2.0;
			}
			else
			{
				scaleVert = m_oVertScrollBarControl.TrackPosition / (float)(m_oVertScrollBarControl.EndRange - m_oVertScrollBarControl.PageSize);
				min_Vert_ScrollPos = nMax_Y_In_ScrPxl * scaleVert + nVert / 2.0;
				min_Vert_ScrollPos = Math.Floor(min_Vert_ScrollPos);
			}

			nOnCenterXRow = 0;
			// Odd columns sit half a tile lower, giving the staggered layout; each column steps
			// right by half a tile width.
			if (nX % 2 != 0)
			{
				nOnCenterXRow = (float)(nVert / 2.0);
			}

			// With a 64 by 32 tile, zoom 1 and no scrolling (offsets 32 and 16), square (3,2) gets
			// X = Location.X + 96 + 10 - 32 = Location.X + 74 and Y = Location.Y + 64 + 16 + 10 -
			// 16 = Location.Y + 74, before the upper-left offsets are added.
			oRect.X = (int)Math.Floor(Location.X + m_nUpperLeftX + (nHorz / 2) * nX + m_cBorder_LeftWidth - min_Horz_ScrollPos);
			oRect.Y = (int)Math.Floor(Location.Y + m_nUpperLeftY + nVert * nY + nOnCenterXRow + m_cBorder_TopWidth - min_Vert_ScrollPos);
			// The size is one zoomed tile, floored, so neighbouring columns overlap by half a
			// tile.
			oRect.Width = (int)Math.Floor(Game.m_cSQRW_TRN * m_nZoomFactor);
			oRect.Height = (int)Math.Floor(Game.m_cSQRH_TRN * m_nZoomFactor);

			return oRect;
		}

		//----------------------------------------------------------------------------------
		// This method gets called after form was just created (OnLoad)
		//----------------------------------------------------------------------------------
		public override void OnInitialize()
		{
			Point oPoint							= new Point(0, 0);
			double nHorz							= (Game.m_cSQRW_TRN * m_nZoomFactor);
			double nVert							= (Game.m_cSQRH_TRN * m_nZoomFactor);

			//---------------------------------------------------------------------
			// Add Horz Scroll Bar
			//---------------------------------------------------------------------
			m_oHorzScrollBarControl = new DSHorzScrollBar(Forms, this);
			// Page sizes start at one zoomed tile. CheckScrollBarSizes below replaces each one
			// with the interior size whenever the two differ.
			m_oHorzScrollBarControl.Visible = true;
			m_oHorzScrollBarControl.Name = Name + "_HorzScrollBar";
			m_oHorzScrollBarControl.PageSize = (int)nHorz;
			// The bars are added as child controls but are drawn explicitly from Render as well,
			// before the interior.
			AddControl(m_oHorzScrollBarControl);
			
			//---------------------------------------------------------------------
			// Add Vert Scroll Bar
			//---------------------------------------------------------------------
			m_oVertScrollBarControl = new DSVertScrollBar(Forms, this);
			m_oVertScrollBarControl.Visible = true;
			m_oVertScrollBarControl.Name = Name + "_VertScrollBar";
			m_oVertScrollBarControl.PageSize = (int)nVert;
			AddControl(m_oVertScrollBarControl);

			// Needs Island to be set already, because it reads the island's width and height.
			CheckScrollBarSizes();


			// The island's arrow corner chooses the starting view: a positive X scrolls the
			// horizontal bar to its end, a positive Y does the same for the vertical bar, and
			// otherwise each bar stays at its start.
			oPoint = m_oIsland.GetArrowCorner();
			if (oPoint.X > 0)
				m_oHorzScrollBarControl.TrackPosition = m_oHorzScrollBarControl.EndRange;
			if (oPoint.Y > 0)
				m_oVertScrollBarControl.TrackPosition = m_oVertScrollBarControl.EndRange;
		}

		//----------------------------------------------------------------------------------
		// This method gets called after form has been resized
		//----------------------------------------------------------------------------------
		public override void OnResize()
		{
			// The island is read before anything else, so Island must be assigned before the first
			// resize.
			int nWidth					= m_oIsland.Width - 1;
			int nHeight					= m_oIsland.Height - 1;
			double nHorz				= Game.m_cSQRW_TRN * m_nZoomFactor;
			double nVert				= Game.m_cSQRH_TRN * m_nZoomFactor;

			base.OnResize();

			if (m_oApp != null)
			{
				double nHorzScrollMaxSize;
				double nVertScrollMaxSize;
				Rectangle oWindowArea = GetWindowRenderArea();

				nHorzScrollMaxSize = nWidth * (nHorz / 2.0);
				nVertScrollMaxSize = nHeight * nVert + nVert / 2.0;
				// A window larger than the whole map in either direction is shrunk so that its
				// interior matches the map's extent in that direction. An interior 500 wide over a
				// 400-pixel map gives a width of 400+10+48+15 = 473.
				if (oWindowArea.Width > nHorzScrollMaxSize || oWindowArea.Height > nVertScrollMaxSize)
				{
					Size = new Vector2((float)DSMisc.Min((double)oWindowArea.Width, nHorzScrollMaxSize) + m_cBorder_LeftWidth + m_cBorder_RightWidth + m_cScrollWidth, (float)DSMisc.Min((double)oWindowArea.Height, nVertScrollMaxSize) + m_cBorder_TopWidth + m_cBorder_BottomWidth + m_cScrollWidth);
				}
			}

			// The minimum size is applied after the fit-to-map step and wins over it, so a tiny
			// map still gets a window of at least 149 by 96.
			if (this.Size.X < m_cISLANDMINWIDTH || this.Size.Y < m_cISLANDMINHEIGHT)
			{
				this.Size = new Vector2(DSMisc.Max(this.Size.X, m_cISLANDMINWIDTH), DSMisc.Max(this.Size.Y, m_cISLANDMINHEIGHT));
			}
			
			if (m_oHorzScrollBarControl != null)
			{
				// Bars are placed in form coordinates. The horizontal bar runs along the bottom
				// from the left border, the vertical bar stands just inside the right border below
				// the top one, and each is one scroll width thick.
				m_oHorzScrollBarControl.Location = new Point((int)m_cBorder_LeftWidth, (int)(this.Size.Y - m_cScrollWidth - m_cBorder_BottomWidth));
				m_oHorzScrollBarControl.Size = new Vector2(this.Size.X - m_cBorder_LeftWidth - m_cBorder_RightWidth, m_cScrollWidth);
			}
			if (m_oVertScrollBarControl != null)
			{
				m_oVertScrollBarControl.Location = new Point((int)(this.Size.X - m_cScrollWidth - m_cBorder_RightWidth), (int)m_cBorder_TopWidth);
				m_oVertScrollBarControl.Size = new Vector2(m_cScrollWidth, this.Size.Y - m_cScrollWidth - m_cBorder_TopWidth - m_cBorder_BottomWidth);
			}

			// Range updates run last so they see the final size and interior.
			CheckScrollBarSizes();

		}

		//----------------------------------------------------------------------------------
		// Called when the form was just moved.
		//----------------------------------------------------------------------------------
		public override void OnMoved()
		{
			base.OnMoved();

			// Every completed move writes the application's INI file.
			m_oApp.SaveINIFile();
		}

		//----------------------------------------------------------------------------------
		// This is called when the user has released the mouse after dropping an object onto
		// the island. This object may be a building, a metal marine, a deleted square, etc..
		//----------------------------------------------------------------------------------
		public override void OnDragDrop()
		{
			string message						= "";
			string sPaymentMessage				= "";
			bool bIsAntiMatter					= false;
			bool bFired							= false;
			bool isDragging						= false;
			bool bAttackLaunched				= false;
			bool isBuilding						= false;
			long nSquareX						= 0;
			long nSquareY						= 0;
			long nBldBeingDragged				= -1;
			long nGobBuildingKey				= -1;
			long nCost							= 0;
			Point oPoint						= new Point(0, 0);
			Square oCurrentSquare				= null;
			MMAttack oAttack					= null;
			MMIslandForm oIslandForm			= null;
			MMPlaceBaseForm oDragSource			= null;
			DSSortedList oMissleAttacks			= null;
			DSSortedList oCompositeBld			= null;
			MissleAttack oMissleAttack			= null;
			Point oPos							= new Point(0, 0);
			bool[] aKeyboardState				= null;
			

			try
			{
				// The drop square and the keyboard state are read first. The modifier keys decide
				// at the end whether the drag continues.
				GetSquareFromScrPos(m_oGameEngine.MouseCursor, ref nSquareX, ref nSquareY);
				m_oApp.DSGameEngine.DirectInput.GetKeyboardState(ref aKeyboardState);

				oIslandForm = m_oApp.GetMyIsland();

				// In the editor a dropped purchase is placed for free and marked Built at once,
				// including every square of a composite building. A dropped terrain type only
				// overwrites the square's type.
				if (m_oApp.GameState == enumStates.MapEditor)
				{
					//-------------------------------------------------------------------
					// Check if its a new building being placed.
					//-------------------------------------------------------------------
					if (MMPurchaseForm.IsDragingPurchase(m_oForms))
					{
						nBldBeingDragged = MMPurchaseForm.GetDragingPurchase(m_oForms);
						m_oIsland.SetSquare(nBldBeingDragged, nSquareX, nSquareY);

						oCurrentSquare = m_oIsland.GetSquare(nSquareX, nSquareY);
						// Strength is set to the building's full value from the stats table.
						oCurrentSquare.Strength = (double)Game.GetBldStat(nBldBeingDragged, Game.m_cGOB_BLDSTATS_STRENGTH_CLMN);

						// When GetCompositeBuilding returns squares, each one is marked Built;
						// otherwise only the dropped square is.
						oCompositeBld = m_oIsland.GetCompositeBuilding(oCurrentSquare.X, oCurrentSquare.Y);
						if (oCompositeBld.Count > 0)
						{
							for (int i = 0; i < oCompositeBld.Count; i++)
							{
								oPos = (Point)oCompositeBld.GetByIndex(i);
								oCurrentSquare = m_oIsland.GetSquare(oPos.X, oPos.Y);
								oCurrentSquare.SquareStatus = enumSquareStatus.Built;
							}
						}
						else
							oCurrentSquare.SquareStatus = enumSquareStatus.Built;
					}
					else if (MMPlaceTerrainForm.IsDragingTerrain(m_oForms))
					{
						//-------------------------------------------------------------------
						// Check if its a new terrain being placed.
						//-------------------------------------------------------------------
						nGobBuildingKey = MMPlaceTerrainForm.GetDragingTerrain(m_oForms);
						m_oIsland.GetSquare(nSquareX, nSquareY).SquareType = (int)nGobBuildingKey;
					}
				}
				else if (MMPlaceBaseForm.IsDragingBasePlacement(m_oForms) && m_oIsland.IsMyIsland())
				{

					// Base placement on our own island: each valid drop uses up one base from the
					// placement form, and the last one calls DonePlacingBases_ClientAndHost. An
					// invalid square only plays the refusal sound.
					if (m_oIsland.CanBuildOnSquare(Game.m_cGOB_BASE_KEY, nSquareX, nSquareY))
					{
						oDragSource = ((MMPlaceBaseForm)m_oForms.GetForm(Game.m_cFRM_BASEPLACE));
						--oDragSource.BasesToPlace;
						oCurrentSquare = m_oIsland.GetSquare(nSquareX, nSquareY);
						oCurrentSquare.SetSquare(Game.m_cGOB_BASE_KEY);
						m_oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_BASEPLACE);
						if (oDragSource.BasesToPlace == 0)
							m_oApp.DonePlacingBases_ClientAndHost();
					}
					else
					{
						m_oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_CANTBUILD);
					}
				}
				else if (MMPurchaseForm.IsDragingPurchase(m_oForms) && m_oIsland.IsMyIsland())
				{
					// A purchase drop is checked twice before anything is built: first the
					// placement rules, then credits against the cost column of the stats table.
					// The amount actually paid comes from GetPriceOfBuilding, and any payment
					// message is shown in the status line.
					nBldBeingDragged = MMPurchaseForm.GetDragingPurchase(m_oForms);
					nCost = Convert.ToInt64(Game.GetBldStat(nBldBeingDragged, Game.m_cGOB_BLDSTATS_COST_CLMN));
					if (m_oIsland.CanBuildOnSquare(nBldBeingDragged, nSquareX, nSquareY) == false)
					{
						m_oApp.UpdateStatus(Game.m_cALERT_ACTION + "Unable to build on this square");
						m_oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_CANTBUILD);
					}
					else if (m_oGame.CanIAffordCredits(oIslandForm.Island, nCost, ref message) == false)
					{
						m_oApp.UpdateStatus(Game.m_cALERT_MONEY + message);
						m_oApp.DSGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_CANTBUILD);
					}
					else
					{
						isBuilding = true;
						nCost = Game.GetPriceOfBuilding(nBldBeingDragged);

						//-------------------------------------------------------------------------
						// Handle payment for this building
						//-------------------------------------------------------------------------
						sPaymentMessage = m_oApp.Game.PayCredits(m_oIsland, nCost);
						if (sPaymentMessage.Length > 0)
							m_oApp.UpdateStatus(Game.m_cALERT_MONEY + sPaymentMessage);

						oCurrentSquare = m_oIsland.GetSquare(nSquareX, nSquareY);
						oCurrentSquare.AddScrollingMessage("-$" + nCost, Color.Red);
						// SendIslandUpdate runs after SetSquare, so the island sent out already
						// includes the new building.
						m_oIsland.SetSquare(nBldBeingDragged, nSquareX, nSquareY);

						//------------------------------------------------------------------
						// Send msg saving our island
						//------------------------------------------------------------------
						m_oApp.SendIslandUpdate(m_oIsland);
					}
				}
				else if (nSquareX != m_nDragSourceX || nSquareY != m_nDragSourceY)
				{
					// Any other drop away from the drag's starting square is an attack. It is
					// refused here only when the target is a teammate's island. Dropping on our
					// own island passes this test and is then blocked below unless
					// Debug_CanAttackOurselves is set.
					if (m_oGame.OnSameTeam(m_oIsland, m_oApp.GetMyIsland().Island) == false || m_oIsland == m_oApp.GetMyIsland().Island)
					{
						// Each selected square of our own island may fire at the drop square,
						// provided it is armed and built.
						for (int i = 0; i < m_oApp.SelectedSquares.Count; i++)
						{
							oPoint = (Point)m_oApp.SelectedSquares.GetByIndex(i);
							oCurrentSquare = oIslandForm.Island.GetSquare(oPoint.X, oPoint.Y);
							if (oCurrentSquare.Armed == true && oCurrentSquare.SquareStatus == enumSquareStatus.Built)
							{
								// Missile and antimatter launchers are handled first. A square
								// that takes this path skips the marine check through the
								// continue.
								if ((bool)Game.GetBldStat(oCurrentSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_FIRESANTIMATTER) == true || (bool)Game.GetBldStat(oCurrentSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_FIRESMISSLES_CLMN) == true)
								{
									if (m_oIsland.IsMyIsland() == false || m_oGame.Debug_CanAttackOurselves == true)
									{
										bIsAntiMatter = (bool)Game.GetBldStat(oCurrentSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_FIRESANTIMATTER) == true;
										// The shot count and explosion radius come from the
										// building stats. The two flags passed mean missile (when
										// not antimatter) and antimatter.
										oMissleAttacks = m_oGame.AddMissleAttacks(m_oApp.GetMyIsland().Island.GlobalID, oPoint.X, oPoint.Y, m_oIsland.GlobalID, nSquareX, nSquareY, (long)Game.GetBldStat(oCurrentSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_NUMSHOTS_CLMN), bIsAntiMatter == false, bIsAntiMatter, (long)Game.GetBldStat(oCurrentSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_EXPLOSIONRADIUS), out bFired, out message);
										// Here bFired being false means the attack did not
										// launch, and the message gives the reason.
										if (bFired == false)
											m_oApp.UpdateStatus(Game.m_cALERT_ACTION + message);
										else
										{
											oCurrentSquare.FireWeapon();

											// Every missile attack created is sent over the
											// network in serialized form and also recorded in the
											// game's missile list under its GlobalID.
											for (int j = 0; j < oMissleAttacks.Count; j++)
											{
												oMissleAttack = (MissleAttack)oMissleAttacks.GetByIndex(j);
												m_oApp.SendMMMsg(enumNetMsg.MissleAttack, oMissleAttack.Serialize());

												m_oGame.MissleAttacks.Add(oMissleAttack.GlobalID, oMissleAttack);
											}
										}

										// This is set even when firing was refused, so a refused
										// attack still keeps the drop square from being selected
										// at the end.
										bAttackLaunched = true;
										continue;
									}
								}
							}

							if (oCurrentSquare.Armed == true && (bool)Game.GetBldStat(oCurrentSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_FIRESMM_CLMN) == true)
							{
								if (m_oIsland.IsMyIsland() == false || m_oGame.Debug_CanAttackOurselves == true)
								{
									oIslandForm = m_oApp.GetMyIsland();
									// A marine attack carries the square's current marine strength
									// and the building's offence value. A successful launch starts
									// the square's firing animation and sends the attack update.
									oAttack = m_oGame.AttackWithMetalMarine(m_oApp.GetMyIsland().Island.GlobalID, oPoint.X, oPoint.Y, m_oIsland.GlobalID, nSquareX, nSquareY, oCurrentSquare.MMStrength, (double)Game.GetBldStat(oCurrentSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_MMOFFENSE_CLMN), out bFired, out message);
									if (bFired == false)
										m_oApp.UpdateStatus(Game.m_cALERT_ACTION + message);
									else
									{
										//-------------------------------------------------------------------------
										// Start Attack Animation
										//-------------------------------------------------------------------------
										oCurrentSquare.FireWeapon();

										//-------------------------------------------------------------------------
										// Send the attack msg
										//-------------------------------------------------------------------------
										m_oApp.SendMMAttackUpdate(oAttack);
									}

									bAttackLaunched = true;
								}
							}
						}
					}
					else
					{
						// Teammates' islands get an alert message instead of an attack.
						m_oApp.Game.AlertManager.AddMessage("You are on the same team as this player and cannot attack them.");
					}
				}

				// The drag is finished through base.OnDragDrop unless Shift or Ctrl is held, which
				// keeps it alive for more drops; placing the last base ends it regardless. After a
				// successful purchase, the new building becomes the only selection, except while a
				// base is being dragged.
				oDragSource = ((MMPlaceBaseForm)m_oForms.GetForm(Game.m_cFRM_BASEPLACE));
				isDragging = BuildingIsBeingDragged(ref nBldBeingDragged);
				if ((aKeyboardState[(int)Key.LeftShift] == false && aKeyboardState[(int)Key.RightShift] == false && aKeyboardState[(int)Key.LeftControl] == false && aKeyboardState[(int)Key.RightControl] == false) || (isDragging == true && nBldBeingDragged == Game.m_cGOB_BASE_KEY && oDragSource.BasesToPlace <= 0))
				{
					if (bAttackLaunched == false && isBuilding == true)
					{
						if (isDragging == false || nBldBeingDragged != Game.m_cGOB_BASE_KEY)
						{
							oPoint = new Point((int)nSquareX, (int)nSquareY);
							m_oApp.SelectedSquares = new DSSortedList();
							m_oApp.SelectedSquares.Add(nSquareX + "," + nSquareY, oPoint);
						}
					}
					
					base.OnDragDrop();
				}
			}
			catch (Exception ex)
			{
				DSMisc.ShowErrors(ex);
			}
		}

		//----------------------------------------------------------------------------------
		// Called when the mouse button has been pressed on this control.
		//----------------------------------------------------------------------------------
		public override bool OnMouseDown(Vector2 vMousePosInFormSpace, long nButton)
		{
			// The mouse position arrives in form space and is shifted by Location for the
			// screen-space tests.
			Vector2 vTransformedMousePos		= new Vector2(vMousePosInFormSpace.X + Location.X, vMousePosInFormSpace.Y + Location.Y);
			bool[] KeyboardState				= null;
			bool bProcessed						= false;
			bool isDragingBuilding				= false;
			bool dblClick						= false;
			long nXSq							= 0, nYSq = 0;
			long nBldBeingDragged				= 0;
			Square oCurrentSquare				= null;
			Square oScanSquare					= null;
			Rectangle oVisibleWindow			= Rectangle.Empty;
			MMPopupForm oPopup					= null;
			Point oCurrentPoint					= new Point(0, 0);
			TimeSpan ts							= TimeSpan.MinValue;

			try
			{
				// Presses on the menu area in the screen's top-left corner are reported as not
				// processed.
				if (MousePosOnMenuBorder(vTransformedMousePos) == true)
					return false;

				base.OnMouseDown(vMousePosInFormSpace, nButton);

				// Before OnInitialize there are no scroll bars, and the square mapping needs them,
				// so the press is reported as processed without further handling.
				if (m_oHorzScrollBarControl == null || m_oVertScrollBarControl == null)
					return true;

				// A plain click on the screw (no Shift, Alt or Ctrl, which are used by the debug
				// zoom) toggles the window. A shrinking or minimized window starts growing. A
				// growing or full-size window starts shrinking, and its size is saved only the
				// first time, so an interrupted grow still returns to the original size.
				if (vMousePosInFormSpace.X + Location.X >= Right - m_cScrewLeft_DistFromRight && vMousePosInFormSpace.X + Location.X <= Right - m_cScrewLeft_DistFromRight + m_cScrewWidth && vMousePosInFormSpace.Y + Location.Y >= Top + m_cScrewTop_DistFromTop && vMousePosInFormSpace.Y + Location.Y <= Top + m_cScrewTop_DistFromTop + m_cScrewHeight)
				{
					m_oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_CLICK);

					//-------------------------------------------------------------------
					// Check for keyboard states
					//-------------------------------------------------------------------
					m_oApp.DSGameEngine.DirectInput.GetKeyboardState(ref KeyboardState);
					if (KeyboardState[(int)Key.LeftShift] == false && KeyboardState[(int)Key.RightShift] == false && KeyboardState[(int)Key.LeftAlt] == false && KeyboardState[(int)Key.RightAlt] == false && KeyboardState[(int)Key.LeftControl] == false && KeyboardState[(int)Key.RightControl] == false)
					{
						if (m_bShrinking == true || (m_bGrowing == false && m_oOrigSize != Vector2.Empty))
						{
							m_bShrinking = false;
							m_bGrowing = true;
						}
						else if (m_bGrowing == true || m_oOrigSize == Vector2.Empty)
						{
							m_bShrinking = true;
							m_bGrowing = false;
							if (m_oOrigSize == Vector2.Empty)
								m_oOrigSize = Size;
						}
					}

				}

				m_oGame.GameEngine.DirectInput.GetKeyboardState(ref KeyboardState);

				oVisibleWindow = GetWindowRenderArea();

				// The pressed square is found before the double-click test, which compares squares
				// rather than pixels.
				GetSquareFromScrPos(new Vector2(Location.X + vMousePosInFormSpace.X, Location.Y + vMousePosInFormSpace.Y), ref nXSq, ref nYSq);
				oCurrentSquare = m_oIsland.GetSquare(nXSq, nYSq);

				isDragingBuilding = BuildingIsBeingDragged(ref nBldBeingDragged);

				// A double click is a second press within 300 ms on the same square. Resetting the
				// stored time to MinValue keeps a third quick press from counting as another
				// double click.
				ts = DateTime.Now - m_dtLastMouseDown;
				m_dtLastMouseDown = DateTime.Now;
				if (ts.TotalMilliseconds < 300 && m_nLastMouseDownX == nXSq && m_nLastMouseDownY == nYSq)
				{
					dblClick = true;
					m_dtLastMouseDown = DateTime.MinValue;
				}

				m_nLastMouseDownX = nXSq;
				m_nLastMouseDownY = nYSq;

				// Selection and panning are not handled while a building is being dragged.
				if (isDragingBuilding == false)
				{
					//----------------------------------------------------------
					// Check if we left clicked a unit to attack
					//----------------------------------------------------------
					if (oVisibleWindow.Contains((int)(Location.X + vMousePosInFormSpace.X), (int)(Location.Y + vMousePosInFormSpace.Y)) && nButton == 0)
					{
						// Left presses select or start an attack drag only outside the game or on
						// our own island, on a built square whose building has the AI-attacks
						// flag, or with a modifier key or a double click. Bases must be placed
						// first.
						if (m_oApp.GameState != enumStates.InGame || m_oIsland.IsMyIsland())
						{
							if ((oCurrentSquare.SquareStatus == enumSquareStatus.Built && (bool)Game.GetBldStat(oCurrentSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_AIATTACKS_CLMN) == true) || (KeyboardState[(int)Key.LeftShift] == true || KeyboardState[(int)Key.RightShift] == true || KeyboardState[(int)Key.LeftControl] == true || KeyboardState[(int)Key.RightControl] == true || dblClick == true))
							{
								//----------------------------------------------------------
								// If user has finished placing bases then allow attack, else
								// tell them they need to place bases.
								//----------------------------------------------------------
								if (m_oIsland.BasesPlaced == true)
								{
									// A double click adds every square that matches the clicked
									// one. Built squares match on building key; destroyed squares
									// match on scar state, either fully scarred (ScarPercent 1) or
									// partly scarred (below 1).
									if (dblClick == true)
									{
										for (int x = 0; x < m_oIsland.Width; x++)
										{
											for (int y = 0; y < m_oIsland.Height; y++)
											{
												oScanSquare = m_oIsland.GetSquare(x, y);
												if (oCurrentSquare.SquareStatus == enumSquareStatus.Built && oScanSquare.SquareStatus == enumSquareStatus.Built && oScanSquare.GobBuildingKey == oCurrentSquare.GobBuildingKey)
												{
													if (m_oApp.SelectedSquares.ContainsKey(x + "," + y) == false)
													{
														oCurrentPoint = new Point(x, y);
														m_oApp.SelectedSquares.Add(x + "," + y, oCurrentPoint);
													}
												}
												else if (oCurrentSquare.SquareStatus == enumSquareStatus.Destroyed && oCurrentSquare.ScarPercent == 1 && oScanSquare.SquareStatus == enumSquareStatus.Destroyed && oScanSquare.ScarPercent == 1)
												{
													oCurrentPoint = new Point(x, y);
													m_oApp.SelectedSquares.Add(x + "," + y, oCurrentPoint);
												}
												else if (oCurrentSquare.SquareStatus == enumSquareStatus.Destroyed && oCurrentSquare.ScarPercent < 1 && oScanSquare.SquareStatus == enumSquareStatus.Destroyed && oScanSquare.ScarPercent < 1)
												{
													oCurrentPoint = new Point(x, y);
													m_oApp.SelectedSquares.Add(x + "," + y, oCurrentPoint);
												}
											}
										}
									}
									else if (KeyboardState[(int)Key.LeftShift] == true || KeyboardState[(int)Key.RightShift] == true || KeyboardState[(int)Key.LeftControl] == true || KeyboardState[(int)Key.RightControl] == true)
									{
										// Shift or Ctrl toggles the clicked square in the
										// selection; only built squares can be added.
										if (m_oApp.SelectedSquares.ContainsKey(nXSq + "," + nYSq))
										{
											m_oApp.SelectedSquares.Remove(nXSq + "," + nYSq);
										}
										else if (oCurrentSquare.SquareStatus == enumSquareStatus.Built)
										{
											oCurrentPoint = new Point((int)nXSq, (int)nYSq);
											m_oApp.SelectedSquares.Add(nXSq + "," + nYSq, oCurrentPoint);
										}

										bProcessed = true;
									}
									else if (m_oApp.SelectedSquares.ContainsKey(nXSq + "," + nYSq))
									{
										//----------------------------------------------------------
										// Drag and drop this square elsewhere on screen
										//----------------------------------------------------------
										this.DoDragDrop("Something");
										bProcessed = true;
									}
									else if (oCurrentSquare.SquareStatus == enumSquareStatus.Built)
									{
										//----------------------------------------------------------
										// Drag and drop this square elsewhere on screen
										//----------------------------------------------------------
										this.DoDragDrop("Something");
										// Pressing an unselected building starts a drag with it as
										// the only selection; pressing an already selected square
										// (above) drags the whole current selection. OnDragDrop
										// handles the drop.
										oCurrentPoint = new Point((int)nXSq, (int)nYSq);
										m_oApp.SelectedSquares = new DSSortedList();
										m_oApp.SelectedSquares.Add(nXSq + "," + nYSq, oCurrentPoint);
										bProcessed = true;
									}
									else
									{
										m_oApp.SelectedSquares = new DSSortedList();
										bProcessed = true;
									}

									// The pressed square is remembered so that OnDragDrop can
									// ignore a drop back onto it.
									m_nDragSourceX = nXSq;
									m_nDragSourceY = nYSq;
								}
								else
								{
									m_oApp.UpdateStatus(Game.m_cALERT_ACTION + "You must place your bases before attacking");
								}

								return bProcessed;
							}
						}
					}

					//-------------------------------------------------------------------
					// User is right clicking to place area.
					// Option is available to upgrade, or destroy a building/base.
					//-------------------------------------------------------------------
					if (oVisibleWindow.Contains((int)(Location.X + vMousePosInFormSpace.X), (int)(Location.Y + vMousePosInFormSpace.Y)) && nButton == 1 && oCurrentSquare.GobBuildingKey != Game.m_cGOB_BASE_KEY)
					{
						// A right press on any non-empty square that is not a base, or on any
						// square in the editor, opens the square popup for the selection. The
						// clicked square first becomes the only selection if it was not already
						// selected.
						if (m_oApp.GameState != enumStates.InGame || m_oIsland.IsMyIsland())
						{
							if (oCurrentSquare.SquareStatus != enumSquareStatus.Empty || m_oApp.GameState == enumStates.MapEditor)
							{
								if (m_oApp.SelectedSquares.Contains(nXSq + "," + nYSq) == false)
								{
									oCurrentPoint = new Point((int)nXSq, (int)nYSq);
									m_oApp.SelectedSquares = new DSSortedList();
									m_oApp.SelectedSquares.Add(nXSq + "," + nYSq, oCurrentPoint);
								}
								if (m_oIsland.BasesPlaced == true || m_oApp.GameState == enumStates.MapEditor)
								{
									// Any existing popup is removed by name before the new one is
									// added at the click position, so only one is ever open.
									m_oGameEngine.Forms.Remove(Game.m_cFRM_POPUP);
									oPopup = new MMPopupForm(m_oGameEngine.Forms);
									oPopup.Name = Game.m_cFRM_POPUP;
									oPopup.App = App;
									oPopup.Left = (int)(Location.X + vMousePosInFormSpace.X);
									oPopup.Top = (int)(Location.Y + vMousePosInFormSpace.Y);
									oPopup.GameEngine = m_oGameEngine;
									oPopup.SetupForSquare(m_oIsland, m_oApp.SelectedSquares);
									m_oGameEngine.Forms.Add(oPopup);
								}
								else
								{
									m_oApp.UpdateStatus(Game.m_cALERT_ACTION + "You must place your bases before you can upgrade buildings");
								}
								bProcessed = true;
								return bProcessed;
							}
						}
					}

					//-------------------------------------------------------------------
					// Check to see if we just draged a square elsewhere on screen
					//-------------------------------------------------------------------

					if (oVisibleWindow.Contains((int)(Location.X + vMousePosInFormSpace.X), (int)(Location.Y + vMousePosInFormSpace.Y)) && nButton == 0 && oCurrentSquare.SquareStatus != enumSquareStatus.Building)
					{
						// A left press on open ground, or on a building without the AI-attacks
						// flag, clears the selection and starts panning. Squares still under
						// construction never start a pan.
						if (oCurrentSquare.SquareStatus != enumSquareStatus.Built || (bool)Game.GetBldStat(oCurrentSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_AIATTACKS_CLMN) == false)
						{
							//----------------------------------------------------------
							// Allow this island to be dragged around within the window
							//----------------------------------------------------------
							m_oApp.SelectedSquares = new DSSortedList();
							m_vDragMouseDown = vMousePosInFormSpace;
							m_bDraggingIsland = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				DSMisc.ShowErrors(ex);
			}

			return bProcessed;
		}

		//----------------------------------------------------------------------------------
		// Called when the mouse has moved on this form.
		//----------------------------------------------------------------------------------
		public override bool OnMouseMove(Vector2 vMousePosInControlSpace, bool[] baButtons)
		{
			Vector2 vMousePosInScreenSpace = new Vector2(vMousePosInControlSpace.X + Location.X, vMousePosInControlSpace.Y + Location.Y);
			if (MousePosOnMenuBorder(vMousePosInScreenSpace) == true)
				return false;

			base.OnMouseMove(vMousePosInControlSpace, baButtons);

			// Panning moves both bars against the mouse at 1.5 times its movement. Dragging 10
			// pixels right lowers the horizontal track position by 15, which brings the map's left
			// side into view.
			if (m_bDraggingIsland == true)
			{
				if (m_oHorzScrollBarControl != null)
					m_oHorzScrollBarControl.TrackPosition -= (int)((vMousePosInControlSpace.X - m_vDragMouseDown.X) * 1.5);
				if (m_oVertScrollBarControl != null)
					m_oVertScrollBarControl.TrackPosition -= (int)((vMousePosInControlSpace.Y - m_vDragMouseDown.Y) * 1.5);

				m_vDragMouseDown = vMousePosInControlSpace;
			}

			return true;
		}

		//----------------------------------------------------------------------------------
		// Called when the mouse button has been released on this control.
		//----------------------------------------------------------------------------------
		public override bool OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
		{
			bool bProcessed						= false;

			Vector2 vMousePosInScreenSpace = new Vector2(vMousePosInControlSpace.X + Location.X, vMousePosInControlSpace.Y + Location.Y);
			if (MousePosOnMenuBorder(vMousePosInScreenSpace) == true)
			{
				bProcessed = false;
			}
			else
			{
				base.OnMouseUp(vMousePosInControlSpace, nButton);

				// Any release outside the menu area ends panning, and the release is reported as
				// handled.
				m_bDraggingIsland = false;

				bProcessed = MousePosOnMenuBorder(vMousePosInScreenSpace) == false;
			}

			return bProcessed;
		}


		//----------------------------------------------------------------------------------
		// Detects where the mouse was clicked to see if it was clicked on the menu bar.
		//----------------------------------------------------------------------------------
		private bool MousePosOnMenuBorder(Vector2 vMousePosInScreenSpace)
		{
			// Screen-space hit test made of four regions, any one of which counts: two boxes, and
			// two bands whose right edge moves left one pixel for each pixel down. For example, at
			// Y = 30 the second region reaches X = 120.
			bool hit				= false;

			if (vMousePosInScreenSpace.X <= 126 && vMousePosInScreenSpace.Y <= 25)
				hit					= true;
			if (vMousePosInScreenSpace.X <= (125 - (vMousePosInScreenSpace.Y - 25)) && vMousePosInScreenSpace.Y <= 35)
				hit					= true;

			if (vMousePosInScreenSpace.X <= 99 && vMousePosInScreenSpace.Y <= 41)
				hit					= true;
			if (vMousePosInScreenSpace.X <= (45 - (vMousePosInScreenSpace.Y - 42)) && vMousePosInScreenSpace.Y <= 82)
				hit					= true;

			return hit;
		}

		//----------------------------------------------------------------------------------
		// Called when the keyboard button has been released. We can determine how the
		// drag and drop process ended.
		//----------------------------------------------------------------------------------
		public override bool OnKeyUp(Key oKey, bool[] oState)
		{
			bool processed						= base.OnKeyUp(oKey, oState);

			// Releasing Shift or Ctrl while the left button is up ends a drag that OnDragDrop kept
			// alive for repeated drops.
			if (this.m_oGameEngine.DirectInput.CurrentMouseButtonState[0] == false)
			{
				if (oKey == Key.LeftShift || oKey == Key.RightShift || oKey == Key.LeftControl || oKey == Key.RightControl)
				{
					this.m_oGameEngine.Forms.DragAndDropInProgress = false;
				}
			}

			return processed;
		}

		//----------------------------------------------------------------------------------
		// Determines if the mouses current postion is hovering in the resize hot spot.
		//----------------------------------------------------------------------------------
		public override bool IsResizeHotSpot(Vector2 vMousePosInFormSpace)
		{
			// A 10 by 10 area at the bottom, starting at the inner edge of the right border. It
			// never reports a hit while the window is minimized, so a shrunken window cannot be
			// resized.
			if (vMousePosInFormSpace.X >= Size.X - m_cBorder_RightWidth)
			{
				if (vMousePosInFormSpace.X <= Size.X - m_cBorder_RightWidth + 10)
				{
					if (vMousePosInFormSpace.Y >= Size.Y - 10)
					{
						if (vMousePosInFormSpace.Y <= Size.Y - 10 + 10)
						{
							if (this.m_oOrigSize == Vector2.Empty)
								return true;
						}
					}
				}
			}

			return false;
		}

		//----------------------------------------------------------------------------------
		// Determines if the mouses current postion is hovering in the move hot spot.
		//----------------------------------------------------------------------------------
		public override bool IsMoveHotSpot(Vector2 vMousePosInFormSpace)
		{
			// Outside the resize area, the form moves when grabbed on the top or bottom 15 pixels,
			// over the left colour strip, on a 12-pixel band at the inner edge of the right
			// border, or on the top 64 pixels of the right border. While minimized, it moves from
			// anywhere.
			if (IsResizeHotSpot(vMousePosInFormSpace) == false)
			{
				if (vMousePosInFormSpace.Y <= 15 || vMousePosInFormSpace.Y >= Size.Y - 15 || vMousePosInFormSpace.X <= Game.m_cBORDER_BEISH_COLORSTRIP_WIDTH + (Game.m_cBORDER_BEISH_COLORSTRIP_LEFT * 2) ||
					(vMousePosInFormSpace.X >= Size.X - m_cBorder_RightWidth && vMousePosInFormSpace.X <= Size.X - m_cBorder_RightWidth + 12) ||
					(vMousePosInFormSpace.X >= Size.X - m_cBorder_RightWidth && vMousePosInFormSpace.Y <= 64) ||
					m_oOrigSize != Vector2.Empty)
				{
					return true;
				}
			}

			return false;
		}

		//----------------------------------------------------------------------------------
		// Determines if a point in screen space is located on this window (false if 
		// hovering over an invisible area)
		//----------------------------------------------------------------------------------
		public override bool ContainsPoint(Point oPointInAppSpace)
		{
			// The hit area is the form rectangle without its rightmost 38 pixels, plus a sloped
			// piece of that strip whose bottom rises one pixel for each pixel to the right: from
			// 64 pixels below the top down to 26 at the far edge. Other points in that strip count
			// as outside the form.
			if (oPointInAppSpace.X >= m_vPos.X && oPointInAppSpace.Y >= m_vPos.Y && oPointInAppSpace.X <= m_vPos.X + m_vSize.X - 38 && oPointInAppSpace.Y <= m_vPos.Y + m_vSize.Y || (oPointInAppSpace.X > m_vPos.X + m_vSize.X - 38 && oPointInAppSpace.X <= m_vPos.X + m_vSize.X && oPointInAppSpace.Y < m_vPos.Y + 64 - (oPointInAppSpace.X - m_vPos.X - m_vSize.X + 38) && oPointInAppSpace.Y >= m_vPos.Y))
					return true;

			return false;
		}

		public bool Minimized
		{
			get 
			{
				// True while shrinking, and for as long as a size is saved, which includes growing
				// back.
				return m_bShrinking || m_oOrigSize != Vector2.Empty; 
			}
		}

		public Island Island
		{
			get { return m_oIsland;}
			set 
			{ 
				m_oIsland = value;
				// Assigning the island refreshes the scroll ranges. Before OnInitialize the bars
				// do not exist, so only the sizes are computed.
				CheckScrollBarSizes();
			}
		}

		public DSGameEngine GameEngine
		{
			get { return m_oGameEngine; }
			set { m_oGameEngine = value; }
		}
		public Game Game
		{
			get { return m_oGame; }
			set { m_oGame = value; }
		}
		public MetalMarines App
		{
			get { return m_oApp; }
			set { m_oApp = value; }
		}
		
		public double ZoomFactor
		{
			get { return m_nZoomFactor; }
			// Setting the zoom does not refresh the scroll ranges. They follow the next
			// CheckScrollBarSizes call, such as the one in OnResize.
			set { m_nZoomFactor = value; }
		}
		public bool FormHasBeenPositioned
		{
			get { return m_bFormHasBeenPositioned; }
			set { m_bFormHasBeenPositioned = value; }
		}


	}
}
