/*
 * Shows the multiplayer team screen. Each island that owns a team setup appears as a bordered
 * block with its name, its shared-vision and minimum-share terms, and one bulleted row per member,
 * with a flashing pending-approval or pending-quit note. CalculateAndDraw both lays out and
 * hit-tests this list: Render calls it once to measure and again to draw, and OnMouseUp calls it
 * without drawing to turn a click into the selected island. That selection, held in m_oSelected
 * and also set from the unassigned-players list, decides which action buttons SetupButtons enables
 * and is the target of the kick, join, approve and give-resources handlers. The App property must
 * be set before OnInitialize or Render runs, because they read the game through it.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectPlay;
using IxtaLia;

namespace MetalMarines
{
	public class MMTeamForm: DSForm
	{
		/// <summary>
		/// Pixel offsets, measured from the gray border's inner edge, for the team border, team
		/// text, member bullets and member names.
		/// </summary>
		private const long m_cTEAM_TEAMBORDER_LEFTSPACE = 105;
		private const long m_cTEAM_TEAMBORDER_TOPSPACE = 10;
		private const long m_cTEAM_TEAMTEXT_LEFTSPACE = 150;
		private const long m_cTEAM_TEAMTEXT_TOPSPACE = 9;
		private const long m_cTEAM_BULLET_LEFTSPACE = 149;
		private const long m_cTEAM_BULLET_TOPSPACE = 9;
		private const long m_cTEAM_PLRTEXT_LEFTSPACE = 170;
		private const long m_cTEAM_PLRTEXT_TOPSPACE = 10;
		/// <summary>
		/// These sizes are used only to hit-test clicks; the draw rectangles are built with zero
		/// width and height.
		/// </summary>
		private const long m_cTEAM_TEAMBORDER_WIDTH = 172;
		private const long m_cTEAM_TEAMBORDER_HEIGHT = 73;
		private const long m_cTEAM_BULLET_WIDTH = 17;
		private const long m_cTEAM_BULLET_HEIGHT = 17;

		/// <summary>
		/// Island last clicked in the list or picked in the unassigned list; null means nothing is
		/// selected. Kick and disband reset it to null.
		/// </summary>
		private Island						m_oSelected			= null;
		/// <summary>
		/// Null until App is assigned; Render, OnInitialize, SetupButtons and the handlers
		/// dereference it.
		/// </summary>
		private MetalMarines				m_oApp				= null;

		public MMTeamForm(DSForms oForms) : base(oForms)
		{
		}

		/// <summary>
		/// Measure-only pass with no drawing, zero offset and a (0,0) click point; it discards the
		/// hit result and returns the full content height that Render and OnMouseUp compare with
		/// the visible area.
		/// </summary>
		public void CalculateAndDraw(out long nHeight)
		{
			Island				oTeamTemp		= null;
			System.Drawing.Point	pointTemp		= new System.Drawing.Point(0, 0);

			this.CalculateAndDraw(false, 0, System.Drawing.Rectangle.Empty, out nHeight, pointTemp, out oTeamTemp);
		}

		// only draw if called from Render
		public void CalculateAndDraw(bool bDraw, long nYOffset, System.Drawing.Rectangle oClipRegion,
													out long nHeight, System.Drawing.Point oClickPoint, out Island oSelectedItem)
		{
			// Walks Islands in index order and advances nYPosition by fixed steps per line, so
			// drawing, hit-testing and the returned height all come from the same layout.
			bool							bPlaceFound			=	false;
			string							sTemp				=	"";
			// Starts at the top border plus nYOffset, and each screen Y below subtracts nYOffset
			// again, so the returned height includes nYOffset.
			long							nYPosition			=	Game.m_cBORDER_GRAY_TOPWIDTH + nYOffset;
			DSNetworkPlayer					oDPlayer			=	null;
			Island							oIslandTemp			=	null;
			Island							oIslandTemp2		=	null;
			System.Drawing.Rectangle		oRectangle1			=	System.Drawing.Rectangle.Empty;
			System.Drawing.Rectangle		oDrawingArea		=	this.GetDrawingArea();
			System.Drawing.Color			oColor				=	System.Drawing.Color.White;

			oSelectedItem =	null;
			nYPosition += 80;
			
			for(int i = 0; i < m_oApp.Game.Islands.Count; i++)
			{
				oIslandTemp = (Island) m_oApp.Game.Islands.GetByIndex(i);
				// Only islands with a TeamSetup start a block; members are found in the inner loop
				// below.
				if(oIslandTemp.TeamSetup != null)
				{
					DSResourceManager.GetGlobalInstance().GetLoadedTexture(Game.m_cGOB_TEAMBORDER_TABLE);

					oRectangle1	= new System.Drawing.Rectangle(	Location.X + (int)(Game.m_cBORDER_GRAY_LEFTWIDTH + m_cTEAM_TEAMBORDER_LEFTSPACE),
																Location.Y + (int)(nYPosition + m_cTEAM_TEAMBORDER_TOPSPACE - nYOffset),
																0,
																0);

					// The click point is in form space, so Location is added before it is compared
					// with screen rectangles; all four edges are inclusive.
					if(Location.X + oClickPoint.X >= oRectangle1.X)
					{
						if(Location.X + oClickPoint.X <= oRectangle1.X + m_cTEAM_TEAMBORDER_WIDTH)
						{
							if(Location.Y + oClickPoint.Y >= oRectangle1.Y)
							{
								if(Location.Y + oClickPoint.Y <= oRectangle1.Y + m_cTEAM_TEAMBORDER_HEIGHT)
								{
									// A bullet hit later in the same pass overwrites this, so the
									// last matching row wins.
									oSelectedItem = oIslandTemp;
								}
							}
						}
					}

					if(bDraw)
					{
						// Reset for every team because oColor carries over from the previous
						// block's member rows.
						oColor = System.Drawing.Color.White;
						if(m_oSelected != null)
						{
							if(m_oSelected == oIslandTemp)
							{
								oColor = System.Drawing.Color.Red;
							}
						}
						DSGraphicsWrapper.RenderTexture2D(Game.m_cGOB_TEAMBORDER_TABLE, System.Drawing.Rectangle.Empty, oRectangle1, oDrawingArea,
															new Microsoft.DirectX.Vector2(0,0), 0, 0, false, oColor.ToArgb());
					
						DSGraphicsWrapper.RenderText(	Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH + m_cTEAM_TEAMTEXT_LEFTSPACE,
												Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH + m_cTEAM_TEAMTEXT_TOPSPACE + nYPosition - nYOffset,
												System.Drawing.Color.White, oIslandTemp.TeamSetup.Name, oDrawingArea);				
					}
					

					// Worked height for one team: 20 after the name, 12 for Shared Vision, 12 for
					// a share line, 8 gap, 20 per member, 15 per pending member and 50 after the
					// block. With shared vision, a share line, three members and one pending, that
					// is 20+12+12+8+60+15+50 = 177.
					nYPosition += 20;
					bPlaceFound = false;
					if(oIslandTemp.TeamSetup.SharedVision)
					{
						sTemp = "Shared Vision";
						if(bDraw)
						{
							DSGraphicsWrapper.RenderText(	Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH + m_cTEAM_TEAMTEXT_LEFTSPACE, Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH + m_cTEAM_TEAMTEXT_TOPSPACE + nYPosition - nYOffset,
														System.Drawing.Color.White, sTemp, oDrawingArea);
						}
						nYPosition += 12;
						bPlaceFound = true;
					}
					// Builds text such as "Share 5 fuel, 10 credits / min", or "Share 10 credits /
					// min" when the fuel minimum is 0.
					if(oIslandTemp.TeamSetup.MinFuelSharedPerMinute > 0 || oIslandTemp.TeamSetup.MinCreditsSharedPerMinute > 0)
					{
						sTemp = "";
						if(oIslandTemp.TeamSetup.MinFuelSharedPerMinute > 0)
						{
							sTemp = oIslandTemp.TeamSetup.MinFuelSharedPerMinute.ToString() + " fuel";
						}
						if(oIslandTemp.TeamSetup.MinCreditsSharedPerMinute > 0)
						{
							if(sTemp.Length > 0)
							{
								sTemp = sTemp + ", ";
							}
							sTemp = sTemp + oIslandTemp.TeamSetup.MinCreditsSharedPerMinute.ToString() + " credits";
						}
						sTemp = "Share " +  sTemp + " / min";
						if(bDraw)
						{
							DSGraphicsWrapper.RenderText(	Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH + m_cTEAM_TEAMTEXT_LEFTSPACE, Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH + m_cTEAM_PLRTEXT_TOPSPACE + nYPosition - nYOffset,
														System.Drawing.Color.White, sTemp, oDrawingArea);
						}
						nYPosition += 12;
						bPlaceFound = true;
					}
					// The extra gap is added only when at least one terms line was printed.
					if(bPlaceFound)
					{
						nYPosition += 8;
					}
					
					// Matches islands on this team and also the leader itself through its own
					// GlobalID, so the leader is listed as a member in Islands order.
					for(int i2 = 0; i2 < m_oApp.Game.Islands.Count; i2++)
					{
						oIslandTemp2 = (Island) m_oApp.Game.Islands.GetByIndex(i2);
						if(oIslandTemp2.GlobalIDOfPlayerWhoseTeamImOn == oIslandTemp.GlobalID ||
							oIslandTemp2.GlobalID == oIslandTemp.GlobalID)
						{
							DSResourceManager.GetGlobalInstance().GetLoadedTexture(Game.m_cGOB_BULLETPOINT_TABLE);

							oRectangle1	= new System.Drawing.Rectangle(	Location.X + (int)(Game.m_cBORDER_GRAY_LEFTWIDTH + m_cTEAM_BULLET_LEFTSPACE),
																		Location.Y + (int)(Game.m_cBORDER_GRAY_TOPWIDTH + m_cTEAM_BULLET_TOPSPACE + nYPosition - nYOffset),
																		0,
																		0);

							if(Location.X + oClickPoint.X >= oRectangle1.X)
							{
								if(Location.X + oClickPoint.X <= oRectangle1.X + m_cTEAM_BULLET_WIDTH)
								{
									if(Location.Y + oClickPoint.Y >= oRectangle1.Y)
									{
										if(Location.Y + oClickPoint.Y <= oRectangle1.Y + m_cTEAM_BULLET_HEIGHT)
										{
											oSelectedItem = oIslandTemp2;
										}
									}
								}
							}

							if(bDraw)
							{
								// The row's name comes from the network player keyed by the
								// island's owner socket ID.
								oDPlayer = (DSNetworkPlayer) m_oApp.DSGameEngine.DirectPlay.Players.GetByKey(oIslandTemp2.OwnerSocketID);
								oColor = System.Drawing.Color.White;
								if(!oIslandTemp2.TeamJoinApproved)
								{
									// Unapproved members flash: dark blue on even seconds of the
									// clock, and the normal or selected color on odd ones.
									if(System.DateTime.Now.Second % 2 == 0)
									{
										oColor = System.Drawing.Color.DarkBlue;
									}
									else
									{
										if(m_oSelected != null)
										{
											if(m_oSelected == oIslandTemp2)
											{
												oColor = System.Drawing.Color.Red;
											}
										}
									}
								}
								else
								{
									if(m_oSelected != null)
									{
										if(m_oSelected == oIslandTemp2)
										{
											oColor = System.Drawing.Color.Red;
										}
									}
								}
							
								DSGraphicsWrapper.RenderTexture2D(Game.m_cGOB_BULLETPOINT_TABLE, System.Drawing.Rectangle.Empty, oRectangle1, oDrawingArea,
												new Microsoft.DirectX.Vector2(0,0), 0, 0, false, oColor.ToArgb());

								DSGraphicsWrapper.RenderText(	Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH + m_cTEAM_PLRTEXT_LEFTSPACE,
													Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH + m_cTEAM_PLRTEXT_TOPSPACE + nYPosition - nYOffset,
													System.Drawing.Color.White, oDPlayer.Name, oDrawingArea);
							}

							nYPosition += 20;
							
							// The status note sits 10 pixels above the row's new position, so it
							// appears under the name, and it takes 15 more pixels.
							if(!oIslandTemp2.TeamJoinApproved || oIslandTemp2.TeamQuitPending)
							{
								if(bDraw)
								{
									oColor = System.Drawing.Color.White;
									if(System.DateTime.Now.Second % 2 == 0)
									{
										oColor = System.Drawing.Color.DarkBlue;
									}
									if(!oIslandTemp2.TeamJoinApproved)
									{
										sTemp = "Pending Approval";
									}
									else
									{
										sTemp = "Pending Quit";
									}

									DSGraphicsWrapper.RenderText(	Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH + m_cTEAM_PLRTEXT_LEFTSPACE + 15,
													Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH + m_cTEAM_PLRTEXT_TOPSPACE + nYPosition - nYOffset - 10,
													oColor, sTemp, oDrawingArea);

								}
								nYPosition += 15;
							}
						}
					}

					nYPosition += 50;
				}
			}

			// Because of the starting value, this is the top border plus nYOffset plus the
			// 80-pixel header plus every block's height.
			nHeight = nYPosition;
		}

		public override void Render()
		{
			long						nHeight		=	0;
			long						nOffset		=	0;
			long							nDrawableY	= 0;
			System.Drawing.Rectangle		oTemp		=	System.Drawing.Rectangle.Empty;
			Island							oIslandTemp	=	null;
			DSVertScrollBar					oScroll		=	null;

			// A hidden form draws nothing and does not refresh its buttons.
			if(!Visible)
				return;
			
			oTemp =	this.GetDrawingArea();
			// The gray fill goes down before base.Render and the list, so everything drawn later
			// appears on top of it.
			DSGraphicsWrapper.RenderRect2D(oTemp, System.Drawing.Color.Gray.ToArgb());

			base.Render();

			// Measures at zero offset to decide whether scrolling is needed before anything is
			// drawn.
			this.CalculateAndDraw(out nHeight);
			
			oScroll = (DSVertScrollBar) GetControl("scrVertScroll");
			nDrawableY = (long)(Size.Y - Game.m_cBORDER_GRAY_TOPWIDTH - Game.m_cBORDER_GRAY_BOTTOMWIDTH);

			// Content shorter than the interior is drawn unscrolled with the bar hidden; otherwise
			// the bar's position sets the offset.
			if(nHeight < nDrawableY)
			{
				this.CalculateAndDraw(true, 0, System.Drawing.Rectangle.Empty, out nHeight, System.Drawing.Point.Empty, out oIslandTemp);
				oScroll.Visible = false;
			}
			else
			{
				nOffset = this.GetOffset(nHeight);
				this.CalculateAndDraw(true, nOffset, System.Drawing.Rectangle.Empty, out nHeight, System.Drawing.Point.Empty, out oIslandTemp);
				oScroll.Visible = true;
			}

			// Runs every frame, so button states follow network updates even after handlers such
			// as approve and list selection that do not call it.
			SetupButtons();
		}

		public override void OnInitialize()
		{
			// Hooks handlers to controls looked up by name; each cast expects that control to
			// exist with that type.
			DSEditBox					oEdit	=	null;
			DSVertScrollBar				oScroll	=	null;
			DSButton					btnTemp =	null;
			DSListBox					lstTemp	=	null;
			
			btnTemp = (DSButton)GetControl("cmdLeaveTeam");
			btnTemp.Click += cmdLeaveTeam_Click;

			btnTemp = (DSButton)GetControl("cmdJoin");
			btnTemp.Click += cmdJoinTeam_Click;

			btnTemp = (DSButton)GetControl("cmdKick");
			btnTemp.Click += cmdKickTeam_Click;

			btnTemp	= (DSButton)GetControl("cmdDisbandTeam");
			btnTemp.Click += cmdDisbandTeam_Click;

			btnTemp = (DSButton)GetControl("cmdCreateTeam");
			btnTemp.Click += cmdCreateTeam_Click;
	
			btnTemp = (DSButton)GetControl("cmdClose2");
			btnTemp.Click += cmdCloseTeamScreen_Click;

			btnTemp = (DSButton)GetControl("cmdApprove");
			btnTemp.Click += cmdApprove_Click;

			btnTemp	= (DSButton)GetControl("cmdGiveResources");
			btnTemp.Click += cmdGiveRes_Click;

			lstTemp = (DSListBox)GetControl("lstUnassignedPlayers");
			lstTemp.Selection += lstUnassignedPlayers_Click;

			oScroll = (DSVertScrollBar) GetControl("scrVertScroll");

			// The track runs from 0 to 10, while GetOffset divides the position by 9.
			oScroll.TrackPosition = 0;
			oScroll.SetTrackRange(0, 10);

			oEdit = (DSEditBox)GetControl("txtSharedGold");
			// The share boxes start from my island's current per-minute values.
			oEdit.Text = m_oApp.GetMyIsland().Island.CreditsSharedPerMinute.ToString();
			oEdit.Changed += txtSharedCredit_Changed;

			oEdit = (DSEditBox)GetControl("txtSharedFuel");
			oEdit.Text = m_oApp.GetMyIsland().Island.FuelSharedPerMinute.ToString();
			oEdit.Changed += txtSharedFuel_Changed;

			SetupButtons();
		}

		public override bool IsResizeHotSpot(Microsoft.DirectX.Vector2 vMousePosInFormSpace)
		{
			// This form can never be resized by dragging.
			return false;
		}

		public override bool IsMoveHotSpot(Microsoft.DirectX.Vector2 vMousePosInFormSpace)
		{
			// Returns false only strictly inside the interior, so any press on the gray border
			// band, including its exact edges, moves the form.
			if(vMousePosInFormSpace.X > Game.m_cBORDER_GRAY_LEFTWIDTH)
			{
				if(vMousePosInFormSpace.X < Size.X - Game.m_cBORDER_GRAY_RIGHTWIDTH)
				{
					if(vMousePosInFormSpace.Y > Game.m_cBORDER_GRAY_TOPWIDTH)
					{
						if(vMousePosInFormSpace.Y < Size.Y - Game.m_cBORDER_GRAY_BOTTOMWIDTH)
						{
							return false;
						}
					}
				}
			}
					
			return true;
		}

		public override bool OnMouseUp(Microsoft.DirectX.Vector2 vMousePosInFormSpace, long nButton)
		{
			long				nDrawHeight			=	0;
			bool				bOut				=	false;

			// Controls get the click first; the list is hit-tested only when base reports the
			// click unhandled.
			bOut = base.OnMouseUp (vMousePosInFormSpace, nButton);

			if(bOut == false)
			{
				// Measures first so the hit-test runs at the same offset Render used, keeping hit
				// regions on the drawn rows.
				CalculateAndDraw(out nDrawHeight);
				// Writes m_oSelected directly, so a click on empty space clears the selection; the
				// float mouse position is truncated to int.
				CalculateAndDraw(false, GetOffset(nDrawHeight), System.Drawing.Rectangle.Empty, out nDrawHeight, 
					new System.Drawing.Point((int)vMousePosInFormSpace.X, (int)vMousePosInFormSpace.Y), out m_oSelected);

				SetupButtons();
			}

			return bOut;
		}

		private long GetOffset(long nHeight)
		{
			long				nDrawableY		=	0;
			double				dOut			=	0;
			long				nScrollPosition	=	0;
			DSVertScrollBar		oScroll			=	null;

			oScroll = (DSVertScrollBar) GetControl("scrVertScroll");

			nScrollPosition = oScroll.TrackPosition;
			// Worked example: height 600, interior 400 and track position 3 give 200 × 3 / 9 ≈
			// 66.7, cast down to 66.
			nDrawableY = (long)(Size.Y - Game.m_cBORDER_GRAY_TOPWIDTH - Game.m_cBORDER_GRAY_BOTTOMWIDTH);

			// Content that fits gives offset 0, as Render draws it, whatever the hidden scroll
			// bar's position.
			dOut = Math.Max(0, nHeight - nDrawableY) * ((double) nScrollPosition / 9.0);

			return (long)dOut;
		}

		private System.Drawing.Rectangle GetDrawingArea()
		{
			System.Drawing.Rectangle			oOut		=	System.Drawing.Rectangle.Empty;
			

			// Interior of the form in screen coordinates, used as the background fill and as the
			// clip region for every draw call.
			oOut = new System.Drawing.Rectangle((int) (Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH),
												 (int) (Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH), 
												 (int) (Size.X - Game.m_cBORDER_GRAY_LEFTWIDTH - Game.m_cBORDER_GRAY_RIGHTWIDTH), 
												 (int) (Size.Y - Game.m_cBORDER_GRAY_TOPWIDTH - Game.m_cBORDER_GRAY_BOTTOMWIDTH));

			return oOut;
		}

		public void SetupButtons()
		{
			DSButton			btnTemp			=	null;
			DSListBox			oList			=	null;

			// Disables all seven action buttons first and re-enables each one from the current
			// state; the close button is never touched.
			btnTemp = (DSButton)GetControl("cmdLeaveTeam");
			btnTemp.Enabled = false;

			btnTemp = (DSButton)GetControl("cmdJoin");
			btnTemp.Enabled = false;

			btnTemp = (DSButton)GetControl("cmdKick");
			btnTemp.Enabled = false;

			btnTemp = (DSButton)GetControl("cmdDisbandTeam");
			btnTemp.Enabled = false;

			btnTemp = (DSButton)GetControl("cmdCreateTeam");
			btnTemp.Enabled = false;

			btnTemp = (DSButton)GetControl("cmdApprove");
			btnTemp.Enabled = false;

			btnTemp	= (DSButton)GetControl("cmdGiveResources");
			btnTemp.Enabled = false;
			
			if(m_oSelected != null)
			{
				// Kick needs the selected island on my team and my island leading a team.
				if(m_oSelected.GlobalIDOfPlayerWhoseTeamImOn == m_oApp.GetMyIsland().Island.GlobalID 
					&& m_oApp.GetMyIsland().Island.TeamSetup != null)
				{
					btnTemp = (DSButton)GetControl("cmdKick");
					btnTemp.Enabled = true;
				}
				else if(m_oApp.GetMyIsland().Island.TeamSetup == null && m_oApp.GetMyIsland().Island.GlobalIDOfPlayerWhoseTeamImOn == "" &&
					m_oSelected.TeamSetup != null)
				{
					// Join needs me to be neither a leader nor on a team, and the selected island
					// to lead one.
					btnTemp = (DSButton)GetControl("cmdJoin");
					btnTemp.Enabled = true;
				}
			}
							
			// Approve applies to a member of my team awaiting join approval or with a pending
			// quit.
			if(m_oSelected != null && m_oSelected.GlobalIDOfPlayerWhoseTeamImOn == m_oApp.GetMyIsland().Island.GlobalID)
			{
				if(!m_oSelected.TeamJoinApproved || m_oSelected.TeamQuitPending)
				{
					btnTemp = (DSButton)GetControl("cmdApprove");
					btnTemp.Enabled = true;
				}
			}
							
			// Create needs me to be neither on a team nor leading one.
			if(m_oApp.GetMyIsland().Island.GlobalIDOfPlayerWhoseTeamImOn == "" &&
				m_oApp.GetMyIsland().Island.TeamSetup == null)
			{
				btnTemp = (DSButton)GetControl("cmdCreateTeam");
				btnTemp.Enabled = true;
			}
							
			if(m_oApp.GetMyIsland().Island.TeamSetup != null)
			{
				btnTemp = (DSButton)GetControl("cmdDisbandTeam");
				btnTemp.Enabled = true;
			}
							
			// Leave needs me on a team as a non-leader with no quit already pending.
			if(m_oApp.GetMyIsland().Island.GlobalIDOfPlayerWhoseTeamImOn != "" &&
				m_oApp.GetMyIsland().Island.TeamSetup == null &&
				!m_oApp.GetMyIsland().Island.TeamQuitPending)
			{
				btnTemp = (DSButton)GetControl("cmdLeaveTeam");
				btnTemp.Enabled = true;
			}

			if( m_oSelected != null && m_oSelected.IsMyIsland() == false )
			{
				// Give resources works for any selected island that is not mine.
				btnTemp = (DSButton)GetControl("cmdGiveResources");
				btnTemp.Enabled = true;
			}
			
			oList = (DSListBox)GetControl("lstUnassignedPlayers");
			// Only the counts are compared, so a change that keeps the count the same does not
			// rebuild the list. The lock is shared with the list's selection handler.
			if(oList.NumberItems != GetUnassignedPlayerCount(null))
			{
				lock(oList)
				{
					GetUnassignedPlayerCount(oList);
				}
			}
		}
		private long GetUnassignedPlayerCount(DSListBox oPopulateThisListWithThem)
		{
			// With a null list it only counts; with a list it also clears and refills it.
			// Candidates are human islands that neither lead nor belong to a team and are not
			// mine.
			long				nOut			=	0;
			Island				oIsland			=	null;
			DSNetworkPlayer		oDPlayer		=	null;
			string				sSelectedGUID	=	"";

			try
			{
				if(oPopulateThisListWithThem != null)
				{
					// Remembers the selected island's GUID so the selection can be restored after
					// the list is cleared.
					if(oPopulateThisListWithThem.GetSelectedIndex() != -1)
					{
						sSelectedGUID = (string)oPopulateThisListWithThem.GetSelectedItem().ItemData;
					}
					else
					{
						sSelectedGUID = "";
					}
					oPopulateThisListWithThem.Clear();
				}

				for(int i = 0; i < m_oApp.Game.Islands.Count; i++)
				{
					oIsland = (Island) m_oApp.Game.Islands.GetByIndex(i);
					// Islands with an AI owner ID are never listed.
					if(oIsland.AIOwnerGlobalID.Length == 0)
					{
						oDPlayer = m_oApp.DSGameEngine.DirectPlay.GetPlayer(oIsland.OwnerSocketID);
						if(oIsland.TeamSetup == null && oIsland.GlobalIDOfPlayerWhoseTeamImOn == "" && !oIsland.IsMyIsland())
						{
							if(oPopulateThisListWithThem != null)
							{
								oPopulateThisListWithThem.AddItem(oDPlayer.Name, oIsland.GlobalID);
								if(oIsland.GlobalID == sSelectedGUID)
								{
									// nOut has not been incremented yet, so it is the index of the
									// item just added.
									oPopulateThisListWithThem.SelectItem((int)nOut);
								}
							}
							nOut ++;
						}
					}
				}
			}
			catch(Exception exc)
			{
				// On an exception the error is shown and the count reached so far is returned.
				DSMisc.ShowErrors(exc);
			}

			return nOut;
		}

		private void txtSharedCredit_Changed(object sender, EventArgs e)
		{
			DSEditBox		oEditBox	=	null;
			Island			oMyIsland	=	m_oApp.GetMyIsland().Island;
			Island			oTeamIsl	=	null;
			bool			bChanged	=	false;

			oEditBox = (DSEditBox)GetControl("txtSharedGold");
			// Non-numeric or negative text stores 0 without rewriting the box; a valid value is
			// rewritten, so "007" shows as "7".
			if(DSMisc.IsNumericLong(oEditBox.Text))
			{
				if(Convert.ToInt64(oEditBox.Text) < 0)
				{
					oMyIsland.CreditsSharedPerMinute = 0;
				}
				else
				{
					oMyIsland.CreditsSharedPerMinute = Convert.ToInt64(oEditBox.Text);
					bChanged = true;
				}
			}
			else
			{
				oMyIsland.CreditsSharedPerMinute = 0;
			}

			// The team's minimum then raises the value: with a minimum of 10, typing 4 stores 10
			// and the box shows 10.
			oTeamIsl = m_oApp.Game.GetTeamsIsland(oMyIsland.GlobalID);
			if(oTeamIsl != null)
			{
				if(oTeamIsl.TeamSetup.MinCreditsSharedPerMinute > oMyIsland.CreditsSharedPerMinute)
				{
					oMyIsland.CreditsSharedPerMinute = oTeamIsl.TeamSetup.MinCreditsSharedPerMinute;
					bChanged = true;
				}
			}
			
			if(bChanged)
			{
				oEditBox.Text = oMyIsland.CreditsSharedPerMinute.ToString();
			}
		
			// The update is sent on every change, even when the value is unchanged.
			m_oApp.SendIslandUpdate(oMyIsland);
		}

		private void txtSharedFuel_Changed(object sender, EventArgs e)
		{
			DSEditBox		oEditBox	=	null;
			Island			oMyIsland	=	m_oApp.GetMyIsland().Island;
			Island			oTeamIsl	=	null;
			bool			bChanged	=	false;

			oEditBox = (DSEditBox)GetControl("txtSharedFuel");
			// Same rules as the credit box, applied to fuel and the team's fuel minimum.
			if(DSMisc.IsNumericLong(oEditBox.Text))
			{
				if(Convert.ToInt64(oEditBox.Text) < 0)
				{
					oMyIsland.FuelSharedPerMinute = 0;
				}
				else
				{
					oMyIsland.FuelSharedPerMinute = Convert.ToInt64(oEditBox.Text);
					bChanged = true;
				}
			}
			else
			{
				oMyIsland.FuelSharedPerMinute = 0;
			}

			oTeamIsl = m_oApp.Game.GetTeamsIsland(oMyIsland.GlobalID);
			if(oTeamIsl != null)
			{
				if(oTeamIsl.TeamSetup.MinFuelSharedPerMinute > oMyIsland.FuelSharedPerMinute)
				{
					oMyIsland.FuelSharedPerMinute = oTeamIsl.TeamSetup.MinFuelSharedPerMinute;
					bChanged = true;
				}

			}

			if(bChanged)
			{
				oEditBox.Text = oMyIsland.FuelSharedPerMinute.ToString();
			}
			m_oApp.SendIslandUpdate(oMyIsland);
		}

		private void cmdLeaveTeam_Click(System.Object sender, System.EventArgs e)
		{
			Island							oTeamIsl		=	null;
			Island							oMyIsland		=	null;

			oMyIsland = m_oApp.GetMyIsland().Island;
			oTeamIsl = m_oApp.GetIsland(oMyIsland.GlobalIDOfPlayerWhoseTeamImOn).Island;
		
			// Under mutual departures the quit only becomes pending and is shown as Pending Quit
			// for the leader to approve; otherwise it takes effect at once.
			if(oTeamIsl.TeamSetup.MutualTeamDeparturesRequired)
			{
				oMyIsland.TeamQuitPending = true;
			}
			else
			{
				oMyIsland.GlobalIDOfPlayerWhoseTeamImOn = "";
			}
			          
			m_oApp.SendIslandUpdate(oMyIsland);
			this.SetupButtons();
		}

		private void cmdJoinTeam_Click(System.Object sender, System.EventArgs e)
		{
			Island							oMyIsland		=	null;

			oMyIsland = m_oApp.GetMyIsland().Island;
			// My current share rates must already meet the team's minimums. The join starts
			// unapproved and shows as Pending Approval until the leader approves.
			if(oMyIsland.FuelSharedPerMinute >= m_oSelected.TeamSetup.MinFuelSharedPerMinute &&
				oMyIsland.CreditsSharedPerMinute >= m_oSelected.TeamSetup.MinCreditsSharedPerMinute)
			{
				oMyIsland.GlobalIDOfPlayerWhoseTeamImOn = m_oSelected.GlobalID;
				oMyIsland.TeamJoinApproved = false;
				m_oApp.SendIslandUpdate(oMyIsland);
				this.SetupButtons();
			}
			else
			{
				m_oApp.UpdateStatus(Game.m_cALERT_INFO + "You do not meet the minimum requirements to join this team");
			}
		}

		private void cmdKickTeam_Click(System.Object sender, System.EventArgs e)
		{
			// The selection is cleared so the buttons no longer act on the kicked island.
			m_oApp.SendTeamKick(m_oSelected);
			m_oSelected = null;
			this.SetupButtons();
		}

		private void cmdDisbandTeam_Click(System.Object sender, System.EventArgs e)
		{
			// The disband is sent while TeamSetup is still set, then it is cleared locally and the
			// island update broadcast.
			m_oApp.SendTeamDisband(m_oApp.GetMyIsland().Island);
			m_oApp.GetMyIsland().Island.TeamSetup = null;
			m_oApp.SendIslandUpdate(m_oApp.GetMyIsland().Island);
			m_oSelected = null;
			this.SetupButtons();
		}

		private void cmdCreateTeam_Click(System.Object sender, System.EventArgs e)
		{
			// The create form is prepared before switching menus to it.
			m_oApp.StartCreateTeamForm(false);
			m_oApp.SwitchMenus(Name, Game.m_cFRM_CREATETEAM, true);

		}

		private void cmdGiveRes_Click(System.Object sender, System.EventArgs e)
		{
			// The give form gets the selected island as its target before the menu switch.
			m_oApp.StartGiveResourcesForm(false, m_oSelected);
			m_oApp.SwitchMenus(Name, Game.m_cFRM_GIVERES, true);	
		}

		private void cmdApprove_Click(System.Object sender, System.EventArgs e)
		{
			// Nothing changes locally; the next Render's SetupButtons reflects the approval once
			// it arrives.
			m_oApp.SendPlayerApprove(m_oSelected);
		}

		private void cmdCloseTeamScreen_Click(System.Object sender, System.EventArgs e)
		{
			// Records the current member count and clears the changed flag before the screen
			// closes.
			m_oApp.GetMyIsland().Island.NumberOfTeamMembers = m_oApp.Game.GetTeamCount(m_oApp.GetMyIsland().Island);
			m_oApp.GetMyIsland().Island.TeamChanged = false;
			m_oApp.SwitchMenus(Name, "", false);
		}

		private void lstUnassignedPlayers_Click(System.Object sender, System.EventArgs e)
		{
			DSListBox								oList	=	null;
			string									sGuid	=	"";
			Island									oIsland	=	null;
			
			oList = (DSListBox)GetControl("lstUnassignedPlayers");
			lock(oList)
			{
				// The item data holds the island's GlobalID; an island that is no longer found
				// leaves the selection unchanged.
				if(oList.GetSelectedIndex() != -1)
				{
					sGuid = (string)oList.GetSelectedItem().ItemData;
					oIsland = m_oApp.GetIsland(sGuid).Island;
					if(oIsland != null)
					{
						m_oSelected = oIsland;
					}
				}
			}
		}

		/// <summary>
		/// Must be assigned before OnInitialize runs, since that method reads my island through it.
		/// </summary>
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
