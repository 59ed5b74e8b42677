using System;
using System.Drawing;

using Microsoft.DirectX.Direct3D;
using Font = System.Drawing.Font;

using IxtaLia;

namespace MetalMarines
{
	public class Square
	{
		#region Private Variables
		private long m_nHeight = 0;
		private int m_nType = Game.m_cDEFAULTTERRAINKEY;
		private enumSquareStatus m_nStatus = enumSquareStatus.Empty;
		private double m_nScarPercent = 0;

		// Build Progress Status Variables
		private long m_nGobBuildingKey = -10; // This will be the index to the column set that has information about the building
		private double m_nBuildingProgress = 0; // Value goes from 0 to 100.  Added to InformationVariables 14.20.1686
		private bool m_bArmed = false;
		private double m_nRearmingProgress = 0; // added to InformationVariables 14.20.1686

		// Attribute Variables
		private long m_nX = 0;
		private long m_nY = 0;

		// Animation Variables
		private long m_nAnimationFrame = 0;
		private double m_nTimeSinceFrameLastChange = 0;

		// Fighting Variables
		private double m_nStrength = 0;

		// MM Variables
		private double m_nMMStrength = 0;
		private long m_nMMX = 0;
		private long m_nMMY = 0;
		private double m_nMMPosOffsetX = 0;
		private double m_nMMPosOffsetY = 0;
		private long m_nMMDirection = 0;
		private bool m_bMMFiring = false;
		private long m_nMMAnimationCell = 0;
		private double m_nMMTimeSinceAnimationChange = 0;
		private bool m_bMMIsOverseas = false;
		private long m_nUnderCamoBuildingKey = Game.m_cCAMO_NOCAMOBUILT;

		// Used so that we know if this needs to be sent in an update or not.
		// Set to true if we need to send it in an update, false if we don't need to send it.
		private bool m_bNeedToBeSent = false;

		// Island Variables
		private Game m_oGame = null;

		private int m_nSoundIndex = -1;
		private string m_sSoundKey = "";

		// Name Variables
		private string m_sScrollingMessage = "";
		private double m_nScrollingMessagePercentDone = 1;
		private System.Drawing.Color m_oScrollingMessageColor = System.Drawing.Color.White;

		// Defense variables:
		private bool m_bDefenseHasFiredAtMMThisRound = false;

		// Arrow Rendering Variables
		private double m_nArrow_TimeSinceStateChange = 0;
		private bool m_bArrow_Rendering = true;
		#endregion

		public Square(Game oGame)
		{
			m_oGame = oGame;
		}

		/// <summary>
		/// Per-frame update: ages the scrolling message and arrow flash, runs the rot, build and
		/// rearm timers, then steps the animation frame. Build and rearm progress only move when
		/// bMyIsland is true; other clients pick up those values from received records.
		/// </summary>
		public void Advance(double nElapsedTime,
			double nBuildPerSecond,
			Island oIsland,
			bool bMyIsland)
		{
			double nBuildTime = 0;
			double nTimePerFrame = 0;
			long nNumFrames = 0;
			int nSoundIndex = -1;

			// Cleared every tick so a defense can fire at an MM at most once per Advance.
			m_bDefenseHasFiredAtMMThisRound = false;

			// Make sure that building messages complete on all clients:
			if (m_nScrollingMessagePercentDone < 1)
			{
				m_nScrollingMessagePercentDone += nElapsedTime;
			}

			// Make sure that the arrows get flashed:
			m_nArrow_TimeSinceStateChange += nElapsedTime;
			// Flips arrow visibility once per second, giving a two-second blink cycle.
			if (m_nArrow_TimeSinceStateChange > 1d)
			{
				m_nArrow_TimeSinceStateChange = 0;
				m_bArrow_Rendering = !m_bArrow_Rendering;
			}

			// We can verify everything everywhere, but we only verify these values on My Islands.  
			if (m_nStatus == enumSquareStatus.Built)
			{
				// Load the animation info for this building
				nNumFrames = (long)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_ANIMNUMCELLS_CLMN);
				nTimePerFrame = (double)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_ANIMCELLDELAY_CLMN);

				// Check to see if my island has been blown up
				if (m_nStrength <= 0)
				{
					SquareStatus = enumSquareStatus.Destroyed;
				}
			}
			else if (SquareStatus == enumSquareStatus.Destroyed && m_oGame.UseBuildingRot == true)
			{
				// We are destroyed:
				if (m_nStrength >= -100
					&& m_nGobBuildingKey >= 0)
				{
					m_nStrength = m_nStrength - nElapsedTime * 1.20;
				}
				else if (m_nScarPercent > 0)
				{
					m_nScarPercent -= nElapsedTime * 0.04;
					if (m_nScarPercent < 0)
					{
						m_nScarPercent = 0;
					}
				}
				else if (m_nGobBuildingKey < 0
					|| (bool)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_CANROTTONOTHING_CLMN) == true)
				{
					SquareStatus = enumSquareStatus.Empty;
				}
			}
			else if (SquareStatus == enumSquareStatus.Building)
			{
				if (bMyIsland == true)
				{
					// Make sure that the construction sound is playable!
					if (m_nSoundIndex != -1 && m_oGame.GameEngine.DirectSound.SoundIsStillPlaying(m_sSoundKey, m_nSoundIndex) == false)
					{
						m_nSoundIndex = -1;
						m_sSoundKey = "";
					}
					else if (m_nSoundIndex == -1
						&& CanPlayConstructionSound() == true
						&& oIsland.IsMyIsland() == true)
					{
						// Need to select one:
						nSoundIndex = DSMisc.GetRnd(0, Game.m_cGOB_SOUND_CONSTRUCTION.Length - 1);
						m_sSoundKey = Game.m_cGOB_SOUND_CONSTRUCTION[nSoundIndex];

						m_nSoundIndex = m_oGame.GameEngine.DirectSound.PlaySound(m_sSoundKey);
					}

					// Figure out if the building has been completed, yet or not:
					nBuildTime = (double)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_BLDTIME_CLMN);

					// Add the time from the last frame that has elapsed:
					m_nBuildingProgress += nElapsedTime * nBuildPerSecond;
					// Calculate info about what we want to change it to next:
					long nUndrConstrKeyToSwitchTo;
					// Stage thresholds are fractions of the building's build time; e.g. with build
					// time 30, progress below 9.9 shows stage 1, below 19.8 stage 2, otherwise
					// stage 3. RenderBuilding repeats this split and the two must agree.
					if (m_nBuildingProgress < nBuildTime * .33) {
						nUndrConstrKeyToSwitchTo = Game.m_cGOB_UNDRCONSTR_LVL1_KEY;
					} else if (m_nBuildingProgress < nBuildTime * .66) {
						nUndrConstrKeyToSwitchTo = Game.m_cGOB_UNDRCONSTR_LVL2_KEY;
					} else {
						nUndrConstrKeyToSwitchTo = Game.m_cGOB_UNDRCONSTR_LVL3_KEY;
					}

					// A build time of 0 completes on the first tick, so such buildings never
					// divide progress into stages.
					if (m_nBuildingProgress >= nBuildTime || nBuildTime == 0 || m_oGame.Debug_InstantBuild == true) {
						// Stop the sound that is playing:
						if (m_nSoundIndex != -1) {
							m_oGame.GameEngine.DirectSound.StopPlayingSound(m_sSoundKey, m_nSoundIndex);
							m_sSoundKey = "";
							m_nSoundIndex = -1;
						}

						SquareStatus = enumSquareStatus.Built;
						m_nAnimationFrame = 0;
						m_nTimeSinceFrameLastChange = 0;

						// Load up the strength of the building, as it is built now:
						m_nStrength = (double)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_STRENGTH_CLMN);
					} else {
						// Load the animation info for this building
						nNumFrames = (long)Game.GetBldStat(nUndrConstrKeyToSwitchTo, Game.m_cGOB_BLDSTATS_ANIMNUMCELLS_CLMN);
						nTimePerFrame = (double)Game.GetBldStat(nUndrConstrKeyToSwitchTo, Game.m_cGOB_BLDSTATS_ANIMCELLDELAY_CLMN);
					}
				}
			}

			// Advance all squares
			// Move onto the next frame if need be
			m_nTimeSinceFrameLastChange += nElapsedTime;
			// When no branch above set the frame data (Empty, Destroyed, or not my island), both
			// stay 0, so the frame advances and immediately wraps to 0.
			if (nTimePerFrame < m_nTimeSinceFrameLastChange)
			{
				m_nTimeSinceFrameLastChange = 0;
				m_nAnimationFrame++;

				if (m_nAnimationFrame >= nNumFrames)
				{
					m_nAnimationFrame = 0;
				}
			}

			// Advance the rearming:
			if (SquareStatus == enumSquareStatus.Built && m_bArmed == false)
			{
				// This building can be rearmed, lets see if it can:
				if (Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_RECHARGEPRCNT_CLMN) != null)
				{
					if (bMyIsland == true)
					{
						m_nRearmingProgress += nElapsedTime * (double)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_RECHARGEPRCNT_CLMN);
						if (m_nRearmingProgress >= 100)
						{
							m_bArmed = true;
						}
					}
				}
			}
		}
		/// <summary>
		/// Emptying the weapon restarts rearming from 0 and marks the MM as sent overseas.
		/// </summary>
		public void FireWeapon()
		{
			m_nRearmingProgress = 0;
			m_bArmed = false;
			m_bMMIsOverseas = true;
		}
		public void RenderTerrain(DSGraphicsWrapper oDSGraphicsWrapper,
			System.Drawing.Rectangle oTrgRect,
			System.Drawing.Rectangle oClipRect, 
			long nSquareW,
			long nSquareH,
			System.Drawing.Color cColor,
			Island oIsland)
		{
			int nTerrainIndex = 0;
			int nColorValue = 0;
			int nToned = 0;
			string sTextureKey = "";

			// Any tint other than white takes priority over the scar shading.
			if (cColor.ToArgb() != System.Drawing.Color.White.ToArgb())
			{
				nColorValue = cColor.ToArgb();
			}
			else if (SquareStatus == enumSquareStatus.Destroyed)
			{
				// Scar darkens the tile down to grey 127 at full scar and back to white 255 at
				// none; e.g. a scar of 0.5 gives 255 - 64 = 191.
				nToned = (int)System.Math.Floor(128 * m_nScarPercent);
				nToned = 255 - nToned;
				nColorValue = System.Drawing.Color.FromArgb(nToned, nToned, nToned).ToArgb();
			}
			else
			{
				nColorValue = System.Drawing.Color.White.ToArgb();
			}

			nTerrainIndex = (int)Game.GetTrnStat(m_nType, Game.m_cGOB_TRNSTATS_GRAPHICINDEX_DIR0_CLMN);
			Rectangle oSrcRect = Game.GetSrcRectForTerrainType(nTerrainIndex, ref sTextureKey);

			oDSGraphicsWrapper.RenderTexture2D(sTextureKey, oSrcRect, oTrgRect, oClipRect,
				new Microsoft.DirectX.Vector2(Game.m_cSQRW_TRN / 2, Game.m_cSQRH_TRN / 2),
				0, 0, false,
				nColorValue);
		}
		/// <summary>
		/// Returns 1 when a building sprite was drawn this call and 0 otherwise, including while an
		/// arrow is in its hidden half of the blink.
		/// </summary>
		public long RenderBuilding(DSGraphicsWrapper oDSGraphicsWrapper, 
			System.Drawing.Rectangle oTrgRect,
			System.Drawing.Rectangle oClipRect, 
			long nSquareW, 
			long nSquareH,
			System.Drawing.Color cColor,
			Island oIsland,
			DSSortedList oGroups)
		{
			bool bDoRender = true;
			object oEmptyGraphicKey = null;
			Rectangle oSrcRect = Rectangle.Empty;
			DSSortedList oGroup = null;
			long nEmptyBuildingKey = -1;
			long nGraphicIndex = -1;
			long nUndrConstrKeyToSwitch = -1;
			int nColorValue = 0;
			double nBuildTime = 0;
			string sTextureKey = "";
			string sGroup = "";

			nColorValue = cColor.ToArgb();

			if (SquareStatus == enumSquareStatus.Building)
			{
				nBuildTime = (double)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_BLDTIME_CLMN);
				if (m_nBuildingProgress < nBuildTime * .33) {
					nUndrConstrKeyToSwitch = Game.m_cGOB_UNDRCONSTR_LVL1_KEY;
				} else if (m_nBuildingProgress < nBuildTime * .66) {
					nUndrConstrKeyToSwitch = Game.m_cGOB_UNDRCONSTR_LVL2_KEY;
				} else {
					nUndrConstrKeyToSwitch = Game.m_cGOB_UNDRCONSTR_LVL3_KEY;
				}
				
				oSrcRect = Game.GetSrcRectForBuildingByBuildingKey(nUndrConstrKeyToSwitch,
					m_nAnimationFrame, ref sTextureKey);
			}
			else if (SquareStatus == enumSquareStatus.Built &&
					  (bool)Game.GetBldStat(GobBuildingKey, Game.m_cGOB_BLDSTATS_ISARROW_CLMN) == true)
			{
				// Determine the src rect to use
				bDoRender = m_bArrow_Rendering;
				nGraphicIndex = (long)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_DIR0GRAPHICINDX_CLMN);
				oSrcRect = Game.GetSrcRectForBuildingByGraphicIndex(nGraphicIndex,
					oIsland.Direction, ref sTextureKey);
			}
			else if (SquareStatus == enumSquareStatus.Built
				&& m_bArmed == true)
			{
				// An armed MM building that has moved its MM away from home shows its empty
				// graphic if it fires MMs.
				if (m_nMMX != m_nX || m_nMMY != m_nY || m_nMMPosOffsetX != 0 || m_nMMPosOffsetY != 0)
				{
					if ((bool)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_FIRESMM_CLMN) == true)
					{
						nEmptyBuildingKey = (long)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_EMPTYGRAPHIC_CLMN);
						nGraphicIndex = (long)Game.GetBldStat(nEmptyBuildingKey, Game.m_cGOB_BLDSTATS_DIR0GRAPHICINDX_CLMN);
					}
					else
					{
						nGraphicIndex = (long)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_DIR0GRAPHICINDX_CLMN);
					}
				}
				else
				{
					nGraphicIndex = (long)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_DIR0GRAPHICINDX_CLMN);
				}
				oSrcRect = Game.GetSrcRectForBuildingByGraphicIndex(nGraphicIndex,
					m_nAnimationFrame, ref sTextureKey);
			}
			else if (SquareStatus == enumSquareStatus.Built
				&& m_bArmed == false)
			{
				oEmptyGraphicKey = Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_EMPTYGRAPHIC_CLMN);
				// With no empty graphic, an unarmed building is drawn with its own graphic.
				if (oEmptyGraphicKey == null)
				{
					nGraphicIndex = (long)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_DIR0GRAPHICINDX_CLMN);
				}
				else
				{
					nEmptyBuildingKey = (long)oEmptyGraphicKey;
					nGraphicIndex = (long)Game.GetBldStat(nEmptyBuildingKey, Game.m_cGOB_BLDSTATS_DIR0GRAPHICINDX_CLMN);
				}
				oSrcRect = Game.GetSrcRectForBuildingByGraphicIndex(nGraphicIndex,
					m_nAnimationFrame, ref sTextureKey);
			}
			else if (SquareStatus == enumSquareStatus.Destroyed
				&& m_nGobBuildingKey >= 0)
			{
				// Compute the graphic index
				nGraphicIndex = (long)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_DIR0GRAPHICINDX_CLMN);

				// Rubble frames -1 to -4 follow strength as it rots: 0 to -30, -30 to -60, -60 to
				// -100, then below -100.
				if (m_nStrength >= -30)
				{
					// Graphic 1:
					oSrcRect = Game.GetSrcRectForBuildingByGraphicIndex(nGraphicIndex,
						-1, ref sTextureKey);
				}
				else if (m_nStrength >= -60)
				{
					// Graphic 2:
					oSrcRect = Game.GetSrcRectForBuildingByGraphicIndex(nGraphicIndex,
						-2, ref sTextureKey);
				}
				else if (m_nStrength >= -100)
				{
					// Graphic 3:
					oSrcRect = Game.GetSrcRectForBuildingByGraphicIndex(nGraphicIndex,
						-3, ref sTextureKey);
				}
				else
				{
					oSrcRect = Game.GetSrcRectForBuildingByGraphicIndex(nGraphicIndex,
						-4, ref sTextureKey);
				}
			}

			if (Rectangle.Empty != oSrcRect)
			{
				if (bDoRender == true)
				{
					// Render the building
					oDSGraphicsWrapper.RenderTexture2D(sTextureKey, oSrcRect, oTrgRect, oClipRect,
						new Microsoft.DirectX.Vector2(Game.m_cSQRW_BLD / 2, Game.m_cSQRH_BLD / 2),
						0, 0, false,
						nColorValue);

					// Render the group label for this square, if it belongs to a group
					if (oIsland.IsMyIsland() == true)
					{
						if (SquareStatus == enumSquareStatus.Building || SquareStatus == enumSquareStatus.Built)
						{
							for (int n = 0; n < oGroups.Count; n++)
							{
								oGroup = (DSSortedList)oGroups.GetByIndex(n);
								sGroup = (string)oGroups.GetKey(n);
								// Group keys are read by their second character as the label, so
								// every key must be at least two characters long.
								sGroup = sGroup.Substring(1, 1);
								// Group members are keyed as "X,Y"; the first group containing
								// this square wins.
								if (oGroup.ContainsKey(m_nX.ToString() + "," + m_nY.ToString()) == true)
								{
									// Four black copies offset by one pixel diagonally form an
									// outline behind the white label.
									oDSGraphicsWrapper.RenderText(oTrgRect.X + 10 - 1, oTrgRect.Y + 10 - 1, Color.Black, sGroup, oClipRect);
									oDSGraphicsWrapper.RenderText(oTrgRect.X + 10 - 1, oTrgRect.Y + 10 + 1, Color.Black, sGroup, oClipRect);

									oDSGraphicsWrapper.RenderText(oTrgRect.X + 10 + 1, oTrgRect.Y + 10 - 1, Color.Black, sGroup, oClipRect);
									oDSGraphicsWrapper.RenderText(oTrgRect.X + 10 + 1, oTrgRect.Y + 10 + 1, Color.Black, sGroup, oClipRect);

									oDSGraphicsWrapper.RenderText(oTrgRect.X + 10, oTrgRect.Y + 10, Color.White, sGroup, oClipRect);

									break;
								}
							}
						}
					}

					return 1;
				}
			}

			return 0;
		}
		public void RenderScrollingMessage(DSGraphicsWrapper oDSGraphicsWrapper,
			System.Drawing.Rectangle oTrgRect,
			System.Drawing.Rectangle oClipRect,
			long nSquareW,
			long nSquareH,
			Island oIsland)
		{
			Color oColorDropShadow = Color.Black;
			Color oColor = Color.White;
			int nTransparencyLevel = 0;
			Microsoft.DirectX.Vector2 oFontSize = new Microsoft.DirectX.Vector2(0, 0);
			double nFontStartX = 0;
			double nFontStartY = 0;

			// The message rises 60 pixels over one second of Advance time, fully opaque for the
			// first 0.6 and fading linearly over the last 0.4; e.g. at 0.8 alpha is 255 * 0.5,
			// about 128.
			if (m_nScrollingMessagePercentDone < 1)
			{
				if (m_nScrollingMessagePercentDone < .6)
				{
					nTransparencyLevel = 255;
				}
				else
				{
					nTransparencyLevel = System.Convert.ToInt32(255 * (1 - ((m_nScrollingMessagePercentDone - .6) / .4)));
				}
				oColorDropShadow = Color.FromArgb(nTransparencyLevel, 0, 0, 0);
				oColor = Color.FromArgb(nTransparencyLevel, m_oScrollingMessageColor);

				oFontSize = DSResourceManager.GetGlobalInstance().GetFontSize();

				// Centring assumes a fixed-width font, using character count times the font width.
				nFontStartX = oTrgRect.X + nSquareW / 2 - (oFontSize.X * m_sScrollingMessage.Length) / 2;
				nFontStartY = oTrgRect.Y + nSquareH / 2 - m_nScrollingMessagePercentDone * 60;

				oDSGraphicsWrapper.RenderText(nFontStartX - 1, nFontStartY - 1, oColorDropShadow, m_sScrollingMessage, oClipRect);
				oDSGraphicsWrapper.RenderText(nFontStartX - 1, nFontStartY + 1, oColorDropShadow, m_sScrollingMessage, oClipRect);

				oDSGraphicsWrapper.RenderText(nFontStartX + 1, nFontStartY - 1, oColorDropShadow, m_sScrollingMessage, oClipRect);
				oDSGraphicsWrapper.RenderText(nFontStartX + 1, nFontStartY + 1, oColorDropShadow, m_sScrollingMessage, oClipRect);

				oDSGraphicsWrapper.RenderText(nFontStartX, nFontStartY, oColor, m_sScrollingMessage, oClipRect);

			}
		}

		public void DamageSquare(double nDamage, string sIslandGlobalID, string sDelayTillExplosionDone,
			bool bIsAntiMatter)
		{
			Island oIsland = null;
			Square oSquare = null;
			System.Drawing.Point oPoint;
			DSGobTable oGobTable = null;
			object oPrntBuildingKey = null;
			long nPrntBuildingKey = 0;
			long nDeltaX = 0;
			long nDeltaY = 0;
			long nSquareX = 0;
			long nSquareY = 0;
			bool bDidParent = false;

			// Do the damage (unless it is a anitmatter explosion and this is the base
			if (bIsAntiMatter == false
				|| m_nGobBuildingKey != Game.m_cGOB_BASE_KEY)
			{
				m_nStrength = m_nStrength - nDamage;
			}

			// Check to see if we are dead
			if (m_nStrength <= 0)
			{
				if (m_nStatus == enumSquareStatus.Building
					|| m_nStatus == enumSquareStatus.Built)
				{
					// 1. See if we are a subsquare,  if so find our parent (which would be the first of which this Building Key is a Parent)
					oPrntBuildingKey = Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_GT1SQR_PRNTBLDKEY_CLMN);
					// We need to check only one of the three points because we're 
					//    assuming all are filled in or none are filled in
					if (oPrntBuildingKey != null
						&& oPrntBuildingKey.GetType().ToString() != "System.DBNull")
					{
						nPrntBuildingKey = (long)oPrntBuildingKey;
						nDeltaX = (long)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAX_CLMN);
						nDeltaY = (long)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAY_CLMN);
						// Walks back from this subsquare by its own deltas to the parent's square,
						// then forward from there by each sibling's deltas, so every square of the
						// multi-square building gets this square's strength.
						oPoint = Game.MoveUpRight(nDeltaX * -1, m_nX, m_nY);
						oPoint = Game.MoveUpLeft(nDeltaY, oPoint.X, oPoint.Y);
						nSquareX = oPoint.X;
						nSquareY = oPoint.Y;

						// We are the subsquare
						oGobTable = Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE);
						for (long n = 0; n < oGobTable.RowCount; n++)
						{
							oPrntBuildingKey = oGobTable.GetData(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTBLDKEY_CLMN, n);
							if (oPrntBuildingKey != null
								&& oPrntBuildingKey.GetType().ToString() != "System.DBNull")
							{
								if ((long)oPrntBuildingKey == nPrntBuildingKey)
								{
									// This square has what we're looking for 
									if (oIsland == null)
									{
										oIsland = m_oGame.GetIsland(sIslandGlobalID);
									}
									bDidParent = true;

									nDeltaX = (long)oGobTable.GetData(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAX_CLMN, n);
									nDeltaY = (long)oGobTable.GetData(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAY_CLMN, n);
									oPoint = Game.MoveUpRight(nDeltaX, nSquareX, nSquareY);
									oPoint = Game.MoveUpLeft(nDeltaY * -1, oPoint.X, oPoint.Y);

									// Damage the square
									oSquare = oIsland.GetSquare(oPoint.X, oPoint.Y);
									// Setting siblings' strength does not run their death
									// handling; each is only given an explosion.
									oSquare.Strength = m_nStrength;

									// Explode the subsquare:
									if (bIsAntiMatter == false)
									{
										m_oGame.AddExplosion(sDelayTillExplosionDone, sIslandGlobalID, oPoint.X, oPoint.Y,
											enumExplosionType.Building, bIsAntiMatter, false);
									}
								}
							}
						}
					}
				}

				// Only a single-square building, or one whose parent key matched no rows, reaches
				// the normal death handling.
				if (bDidParent == false)
				{
					// Explode the Parent (not a parent square)
					if (SquareStatus == enumSquareStatus.Built ||
						SquareStatus == enumSquareStatus.Building)
					{
						// Apply the Kaboom!
						if (bIsAntiMatter == false)
						{
							m_oGame.AddExplosion(sDelayTillExplosionDone, sIslandGlobalID, m_nX, m_nY,
								enumExplosionType.Building, bIsAntiMatter, true);
						}
					}

					if (SquareStatus == enumSquareStatus.Building)
					{
						// Since we're building, we do not want to display weird intermediate graphics.  Instead 
						//   we want to show our first stage which is simply a foundation!
						GobBuildingKey = Game.m_cGOB_UNDRCONSTR_LVL1_KEY;
					}

					// A camouflaged building swaps back to the building underneath at full
					// strength instead of dying; the camo is then marked destroyed so a later kill
					// is real.
					if (m_nUnderCamoBuildingKey != Game.m_cCAMO_NOCAMOBUILT
						&& m_nUnderCamoBuildingKey != Game.m_cCAMO_CAMODESTROYED)
					{
						// The building has been camoflauged, and we are giving the defender a false sense of security,
						//   when in reality, the building has been destroyed
						GobBuildingKey = m_nUnderCamoBuildingKey;
						m_nUnderCamoBuildingKey = Game.m_cCAMO_CAMODESTROYED;

						// Find out the health of the building
						m_nStrength = (double)Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_STRENGTH_CLMN);
					}
					else if ((bool)Game.GetTrnStat(SquareType, Game.m_cGOB_TRNSTATS_CANBEDAMAGED_CLMN) == true)
					{
						// Turn the square to dust if allowed
						SquareStatus = enumSquareStatus.Destroyed;

						// So the sprite doesn't look like it has a stencil over it
						ScarPercent = 1;
					}
				}
			}

			// Make sure this is sent:
			m_bNeedToBeSent = true;
		}

		public void SetSquare(long nGobBuildingKey)
		{
			SetSquare(nGobBuildingKey, false);
		}
		public void SetSquare(long nGobBuildingKey, bool bInstantBuild)
		{
			object oTmp = null;

			// Placing a camo building over a built one remembers the covered building so
			// DamageSquare can reveal it.
			if ((bool)Game.GetBldStat(nGobBuildingKey, Game.m_cGOB_BLDSTATS_CANCAMO_CLMN) == true
				&& SquareStatus == enumSquareStatus.Built)
			{
				m_nUnderCamoBuildingKey = GobBuildingKey;
			}
			else
			{
				m_nUnderCamoBuildingKey = Game.m_cCAMO_NOCAMOBUILT;
			}

			if (bInstantBuild == false)
			{
				SquareStatus = enumSquareStatus.Building;
				m_nBuildingProgress = 0;
			}
			else
			{
				SquareStatus = enumSquareStatus.Built;
				m_nBuildingProgress = 100;
			}

			m_nGobBuildingKey = nGobBuildingKey;
			m_nAnimationFrame = 0;
			// New buildings start armed, so rearming only begins after the first FireWeapon.
			m_bArmed = true;
			m_bNeedToBeSent = true;

			// Set the strength of the first construction stage, or 0 if it has none:
			oTmp = Game.GetBldStat(Game.m_cGOB_UNDRCONSTR_LVL1_KEY, Game.m_cGOB_BLDSTATS_STRENGTH_CLMN);
			if (oTmp != null)
			{
				m_nStrength = (double)oTmp;
			}
			else
			{
				m_nStrength = 0;
			}

			// Set MM Strength:
			oTmp = Game.GetBldStat(m_nGobBuildingKey, Game.m_cGOB_BLDSTATS_MMSTRENGTH_CLMN);
			if (oTmp != null)
			{
				m_nMMStrength = (double)oTmp;
			}
			else
			{
				m_nMMStrength = 0;
			}

			// Reset the MM's new position:
			m_nMMX = m_nX;
			m_nMMY = m_nY;
			m_nMMPosOffsetX = 0;
			m_nMMPosOffsetY = 0;
			m_bNeedToBeSent = true;
		}

		public void Bulldoze()
		{
			// Setting Empty through the property also flags the square to be sent.
			SquareStatus = enumSquareStatus.Empty;
			UnderCamoBuildingKey = Game.m_cCAMO_NOCAMOBUILT;
			GobBuildingKey = -1;

			// Make sure that the sound system doesn't have this stuck in it:
			if (m_nSoundIndex != -1)
			{
				if (m_oGame.GameEngine.DirectSound.SoundIsStillPlaying(m_sSoundKey, m_nSoundIndex) == true)
				{
					m_oGame.GameEngine.DirectSound.StopPlayingSound(m_sSoundKey, m_nSoundIndex);
				}
				m_nSoundIndex = -1;
				m_sSoundKey = "";
			}
		}
		/// <summary>
		/// Samples random construction sounds, checking slots 0 and 1 of each, and allows a new
		/// sound only when fewer than two are counted playing. A sound picked twice is counted
		/// twice.
		/// </summary>
		private bool CanPlayConstructionSound()
		{
			long nNumSounds = 0;
			long nSoundIndex = -1;
			string sSoundKey = "";

			// Want to only allow a certain number instances of each of the sounds to play, otherwise it sounds bad:
			for (int n = 0; n < Game.m_cGOB_SOUND_CONSTRUCTION.Length; n++)
			{
				// Choose a sound:
				nSoundIndex = DSMisc.GetRnd(0, Game.m_cGOB_SOUND_CONSTRUCTION.Length - 1);

				// See how many are playing:
				sSoundKey = Game.m_cGOB_SOUND_CONSTRUCTION[nSoundIndex];
				for (int i = 0; i < 2; i++)
				{
					// Lets try 2 indexes per sound (after this point they iether sound bad, or won't get loaded)
					if (m_oGame.GameEngine.DirectSound.SoundIsStillPlaying(sSoundKey, i) == true)
					{
						nNumSounds++;
					}
				}
			}

			// Return true or false if we can play the sound
			return (nNumSounds < 2);
		}

		public void AddScrollingMessage(string sText, 
			System.Drawing.Color cColor)
		{
			m_sScrollingMessage = sText;
			m_nScrollingMessagePercentDone = 0;
			m_oScrollingMessageColor = cColor;
		}

		/// <summary>
		/// Builds a "[SS]"-separated text record of the synchronised fields so the square can be
		/// rebuilt on another client; sound, scrolling message, arrow and defense-fired state are
		/// not included.
		/// </summary>
		public string Serialize()
		{
			string sSerializedString = "";

			// Field order is the wire format read back by DeSerialize by position; adding,
			// removing or reordering a field here must be mirrored there, with new fields appended
			// after ScarPercent.
			sSerializedString = m_nHeight + m_cSQUARE_SEP +
				System.Convert.ToInt64(m_nType) + m_cSQUARE_SEP +
				System.Convert.ToInt64(m_nStatus) + m_cSQUARE_SEP +
				m_nGobBuildingKey + m_cSQUARE_SEP +
				m_nBuildingProgress + m_cSQUARE_SEP +
				m_bArmed + m_cSQUARE_SEP +
				m_nRearmingProgress + m_cSQUARE_SEP +
				m_nX + m_cSQUARE_SEP +
				m_nY + m_cSQUARE_SEP +
				m_nAnimationFrame + m_cSQUARE_SEP +
				m_nTimeSinceFrameLastChange + m_cSQUARE_SEP +
				m_nStrength + m_cSQUARE_SEP +
				m_nMMStrength + m_cSQUARE_SEP +
				m_nMMX + m_cSQUARE_SEP +
				m_nMMY + m_cSQUARE_SEP +
				m_nMMPosOffsetX + m_cSQUARE_SEP +
				m_nMMPosOffsetY + m_cSQUARE_SEP +
				m_nMMDirection + m_cSQUARE_SEP +
				m_nMMAnimationCell + m_cSQUARE_SEP +
				m_nMMTimeSinceAnimationChange + m_cSQUARE_SEP +
				m_bMMIsOverseas + m_cSQUARE_SEP +
				m_nUnderCamoBuildingKey + m_cSQUARE_SEP +
				m_nScarPercent + m_cSQUARE_SEP;

			return sSerializedString;
		}
		/// <summary>
		/// Restores the fields written by Serialize from their positions; a record with fewer than
		/// 22 pieces throws IndexOutOfRangeException.
		/// </summary>
		public void DeSerialize(string sRecord)
		{
			string[] sSquareMembers = null;

			sSquareMembers = IxtaLia.DSMisc.Split(sRecord, m_cSQUARE_SEP);
			// Height, X and Y go through ToInt16, so values outside -32768..32767 sent by
			// Serialize throw an OverflowException here.
			m_nHeight = System.Convert.ToInt16(sSquareMembers[0]);
			m_nType = (int)System.Convert.ToInt64(sSquareMembers[1]);
			m_nStatus = (enumSquareStatus)System.Convert.ToInt64(sSquareMembers[2]);
			m_nGobBuildingKey = System.Convert.ToInt64(sSquareMembers[3]);
			m_nBuildingProgress = System.Convert.ToDouble(sSquareMembers[4]);
			m_bArmed = System.Convert.ToBoolean(sSquareMembers[5]);
			m_nRearmingProgress = System.Convert.ToDouble(sSquareMembers[6]);
			m_nX = System.Convert.ToInt16(sSquareMembers[7]);
			m_nY = System.Convert.ToInt16(sSquareMembers[8]);
			m_nAnimationFrame = System.Convert.ToInt64(sSquareMembers[9]);
			m_nTimeSinceFrameLastChange = System.Convert.ToDouble(sSquareMembers[10]);
			m_nStrength = System.Convert.ToDouble(sSquareMembers[11]);
			m_nMMStrength = System.Convert.ToDouble(sSquareMembers[12]);
			m_nMMX = System.Convert.ToInt64(sSquareMembers[13]);
			m_nMMY = System.Convert.ToInt64(sSquareMembers[14]);
			m_nMMPosOffsetX = System.Convert.ToDouble(sSquareMembers[15]);
			m_nMMPosOffsetY = System.Convert.ToDouble(sSquareMembers[16]);
			m_nMMDirection = System.Convert.ToInt64(sSquareMembers[17]);
			m_nMMAnimationCell = System.Convert.ToInt64(sSquareMembers[18]);
			m_nMMTimeSinceAnimationChange = System.Convert.ToDouble(sSquareMembers[19]);
			m_bMMIsOverseas = System.Convert.ToBoolean(sSquareMembers[20]);
			m_nUnderCamoBuildingKey = System.Convert.ToInt64(sSquareMembers[21]);
			// The record ends with a separator, so a split that keeps the empty tail yields 24
			// pieces when ScarPercent is present; older 23-piece records leave the current
			// ScarPercent untouched.
			if (sSquareMembers.Length > 23)
			{
				m_nScarPercent = System.Convert.ToDouble(sSquareMembers[22]);
			}
		}

		public int SquareType
		{
			get { return m_nType; }
			set { m_nType = value; }
		}
		public enumSquareStatus SquareStatus
		{
			get { return m_nStatus; }
			set {
				// Only the Empty transition marks the square for sending; other status changes
				// rely on callers to set NeedToBeSent.
				if (value == enumSquareStatus.Empty) {
					m_bNeedToBeSent = true;
				}
				m_nStatus = value;
			}
		}
		public long Height
		{
			get { return m_nHeight; }
			set { m_nHeight = value; }
		}
		public long GobBuildingKey
		{
			get { return m_nGobBuildingKey; }
			set { m_nGobBuildingKey = value; }
		}
		public double PercentBuildingComplete
		{
			get { return m_nBuildingProgress; }
			set { m_nBuildingProgress = value; }
		}
		public long X
		{
			get { return m_nX; }
			set { m_nX = value; }
		}
		public long Y
		{
			get { return m_nY; }
			set { m_nY = value; }
		}
		public bool Armed
		{
			get { return m_bArmed; }
			set { m_bArmed = value; }
		}
		public bool NeedToBeSent
		{
			get { return m_bNeedToBeSent; }
			set { m_bNeedToBeSent = value; }
		}
		public double Strength
		{
			get { return m_nStrength; }
			set { m_nStrength = value; }
		}
		public double MMStrength
		{
			get { return m_nMMStrength; }
			set { m_nMMStrength = value; }
		}
		public Game Game
		{
			get { return m_oGame; }
		}

		public long MMX
		{
			get { return m_nMMX; }
			set { m_nMMX = value; }
		}
		public long MMY
		{
			get { return m_nMMY; }
			set { m_nMMY = value; }
		}
		public double MMPosOffsetX
		{
			get { return m_nMMPosOffsetX; }
			set { m_nMMPosOffsetX = value; }
		}
		public double MMPosOffsetY
		{
			get { return m_nMMPosOffsetY; }
			set { m_nMMPosOffsetY = value; }
		}

		public long MMDirection
		{
			get { return m_nMMDirection; }
			set { m_nMMDirection = value; }
		}

		public bool MMFiring
		{
			get { return m_bMMFiring; }
			set { m_bMMFiring = value; }
		}

		public long MMAnimationCell
		{
			get { return m_nMMAnimationCell; }
			set { m_nMMAnimationCell = value; }
		}

		public double MMTimeSinceAnimationChange
		{
			get { return m_nMMTimeSinceAnimationChange; }
			set { m_nMMTimeSinceAnimationChange = value; }
		}

		public long MMGraphicIndex
		{
			get { return (long)Game.GetBldStat(GobBuildingKey, Game.m_cGOB_BLDSTATS_MMGRAPHICINDEX_CLMN); }
		}

		/// <summary>
		/// Field separator of the text record; it must never occur inside a serialized value.
		/// </summary>
		private static string m_cSQUARE_SEP = "[SS]";

		public bool MMIsOverseas
		{
			get { return m_bMMIsOverseas; }
			set { m_bMMIsOverseas = value; }
		}

		public long UnderCamoBuildingKey
		{
			get { return m_nUnderCamoBuildingKey; }
			set { m_nUnderCamoBuildingKey = value; }
		}

		public int SoundIndex
		{
			get { return m_nSoundIndex; }
			set { m_nSoundIndex = value; }
		}

		public string SoundKey
		{
			get { return m_sSoundKey; }
			set { m_sSoundKey = value; }
		}
		public double ScarPercent
		{
			get { return m_nScarPercent; }
			set { m_nScarPercent = value; }
		}
		public bool DefenseHasFiredAtMMThisRound
		{
			get { return m_bDefenseHasFiredAtMMThisRound; }
			set { m_bDefenseHasFiredAtMMThisRound = value; }
		}
	}
}
