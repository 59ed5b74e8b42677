using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using IxtaLia;

namespace MetalMarines
{
	/// <summary>
	/// Popup for the selected squares. SetupForSquare adds buttons only for the actions that apply
	/// and sizes the window to fit them.
	/// </summary>
	public class MMPopupForm : DSForm
	{
		const string m_cBULLDOZE_BUTTON_NAME = "btnBulldoze";
		const string m_cBUILDUP_BUTTON_NAME = "btnBuildUp";
		const string m_cSTRENGTH_LABEL_NAME = "lblStrength";
		const string m_cOFFENSIVE_LABEL_NAME = "lblOffensive";
		const string m_cDAMAGE_BUTTON_NAME = "btnDamage";
		const long m_cBorderWidth = 2;
		const long m_cScrollWidth = 20;

		DSGameEngine m_oGameEngine = null;
		string m_sStatus = "";
		Island m_oIslandClickedOn = null;
		DSSortedList m_oSquaresClickedOn = null;
		MetalMarines m_oApp = null;

		public MMPopupForm( DSForms oForms ) : base( oForms )
		{
		}

		/// <summary>
		/// App must be set first, since m_oApp is read here. Each button or label pushes nYPos down
		/// 20, so the final height matches the rows added.
		/// </summary>
		public void SetupForSquare( Island oIslandClickedOn, DSSortedList oSelectedSquares )
		{
			Square oSqr = null;
			DSButton oButton = null;
			DSLabel oLabel = null;
			Point ptFirst = new Point(0, 0);
			object oVal = null;
			int nYPos = 0;
			string sMsg = "";
			long nBulldozeCost = 0, nBuildupCost = 0;

			m_oIslandClickedOn = oIslandClickedOn;
			// The selection is cloned so later changes to the app's selection don't change what
			// the buttons act on.
			m_oSquaresClickedOn = oSelectedSquares.Clone();

			if( m_oApp.GameState == enumStates.MapEditor )
			{
				oButton = AddControl_Button( m_cDAMAGE_BUTTON_NAME, new Point( 5 + (int)Game.m_cBORDER_GRAY_LEFTWIDTH, nYPos + 5 + (int)Game.m_cBORDER_GRAY_TOPWIDTH ), new Vector2( 100, 20 ), "Damage Sqr" );
				oButton.Click += new EventHandler( Damage_Click );
				oButton.Enabled = true;
				oButton.FontColor = Color.White;
				nYPos += 20;
			}

			// Setup the bulldoze
			if( CanBulldoze( false, ref nBulldozeCost ) )
			{
				oButton = AddControl_Button( m_cBULLDOZE_BUTTON_NAME, new Point( 5 + (int)Game.m_cBORDER_GRAY_LEFTWIDTH, nYPos + 5 + (int)Game.m_cBORDER_GRAY_TOPWIDTH ), new Vector2( 100, 20 ), "Bulldoze (-$" + nBulldozeCost + "M)" );
				oButton.Click += new EventHandler( Bulldoze_Click );
				// The button is shown whenever there is something to bulldoze, but enabled only
				// when the island can pay, or in the map editor.
				oButton.Enabled = m_oApp.Game.CanIAffordCredits( m_oIslandClickedOn, nBulldozeCost, ref sMsg ) || m_oApp.GameState == enumStates.MapEditor;
				oButton.FontColor = Color.White;
				nYPos += 20;
			}

			// Setup the build up
			if( CanBuildUp( false, ref nBuildupCost ) )
			{
				oButton = AddControl_Button( m_cBUILDUP_BUTTON_NAME, new Point( 5 + (int)Game.m_cBORDER_GRAY_LEFTWIDTH, nYPos + 5 + (int)Game.m_cBORDER_GRAY_TOPWIDTH ), new Vector2( 100, 20 ), "Build Up (-$" + nBuildupCost + "M)" );
				oButton.Click += new EventHandler( BuildUp_Click );
				oButton.Enabled = m_oApp.Game.CanIAffordCredits( m_oIslandClickedOn, nBuildupCost, ref sMsg ) || m_oApp.GameState == enumStates.MapEditor;
				oButton.FontColor = Color.White;
				nYPos += 20;
			}

			// All the square info is just for selected single squares...
			if( oSelectedSquares.Count == 1 )
			{
				// Get the dest point
				ptFirst = (Point)m_oSquaresClickedOn.GetByIndex(0);
				// Square details are shown only for a single selection, as there is no single
				// value to show for several squares.
				oSqr = m_oIslandClickedOn.GetSquare( ptFirst.X, ptFirst.Y );

				// Only show the below if the square is built
				if( oSqr.SquareStatus == enumSquareStatus.Built )
				{
					// Place the strength into a label
					oLabel = AddControl_Label( m_cSTRENGTH_LABEL_NAME, new Point( 5 + (int)Game.m_cBORDER_GRAY_LEFTWIDTH, nYPos + 10 + (int)Game.m_cBORDER_GRAY_TOPWIDTH ), new Vector2( 100, 20 ), "Strength: " + (int)oSqr.Strength );
					oLabel.FontColor = Color.White;
					nYPos += 20;

					// Did we find something? This will not return the status column, as this building may not have a status, it's really the "built" status
					// that matters...Umm...I think I'm going to need to do this a third time for got this right...
					oVal = Game.GetBldStat( oSqr.GobBuildingKey, Game.m_cGOB_BLDSTATS_OFFENSIVE_CLMN );
					// A null here means the building has no offensive value, and no row is added.
					if( oVal != null )
					{
						oLabel = AddControl_Label( m_cOFFENSIVE_LABEL_NAME, new Point( 5 + (int)Game.m_cBORDER_GRAY_LEFTWIDTH, nYPos + 5 + (int)Game.m_cBORDER_GRAY_TOPWIDTH ), new Vector2( 100, 20 ), "Offensive: " + oVal.ToString() );
						oLabel.FontColor = Color.White;
						nYPos += 20;
					}
				}
			}

			// Lastly, size the main window too, so we don't cover more than we should
			Size = new Vector2( 110 + Game.m_cBORDER_GRAY_LEFTWIDTH + Game.m_cBORDER_GRAY_RIGHTWIDTH, nYPos + 10 + Game.m_cBORDER_GRAY_TOPWIDTH + Game.m_cBORDER_GRAY_BOTTOMWIDTH );
		}
		/// <summary>
		/// The cost is worked out again at click time, as credits may have changed since the popup
		/// was built. The map editor skips the affordability check.
		/// </summary>
		private void Bulldoze_Click( object sender, EventArgs e )
		{
			string sMsg = "";
			long nBulldozeCost = 0;

			CanBulldoze( false, ref nBulldozeCost );
			if( m_oApp.Game.CanIAffordCredits( m_oIslandClickedOn, nBulldozeCost, ref sMsg ) || m_oApp.GameState == enumStates.MapEditor )
			{
				CanBulldoze( true, ref nBulldozeCost );
				m_oApp.SelectedSquares = new DSSortedList();
			}
			else
				m_oApp.UpdateStatus( Game.m_cALERT_MONEY + sMsg );

			m_oGameEngine.Forms.Remove( Game.m_cFRM_POPUP );
		}
		/// <summary>
		/// When bBulldoze is false this only counts; each selected square that is not Empty adds
		/// 5, e.g. three built squares cost 15.
		/// </summary>
		private bool CanBulldoze( bool bBulldoze, ref long nBulldozeCost )
		{
			string sMsg = "";
			bool bSomethingToBulldoze = false;
			Square oSqrTarget = null, oSub = null;
			DSSortedList oComposite = null;
			Point ptDest = new Point(0,0), ptLoop = new Point(0,0);

			nBulldozeCost = 0;
			for( int i = 0; i < m_oSquaresClickedOn.Count; i++ )
			{
				// Bulldoze time...Go through each square in the selected list
				ptLoop = (Point)m_oSquaresClickedOn.GetByIndex(i);
				oSqrTarget = m_oIslandClickedOn.GetSquare( ptLoop.X, ptLoop.Y );
				if( oSqrTarget.SquareStatus != enumSquareStatus.Empty )
				{
					// Set our return value
					bSomethingToBulldoze = true;

					// Set our cost
					nBulldozeCost += 5;
				}

				// Sure..bulldoze, but only what was counted
				if( bBulldoze == true && oSqrTarget.SquareStatus != enumSquareStatus.Empty )
				{
					// A square that is part of a composite building removes every square of that
					// building, each showing its own -$5.
					oComposite = m_oIslandClickedOn.GetCompositeBuilding( oSqrTarget.X, oSqrTarget.Y );
					if( oComposite.Count > 0 )
					{
						for( int j = 0; j < oComposite.Count; j++ )
						{
							ptDest = (Point)oComposite.GetByIndex(j);
							oSub = m_oIslandClickedOn.GetSquare( ptDest.X, ptDest.Y );
							oSub.Bulldoze();
							oSub.AddScrollingMessage( "-$5", Color.Red );
						}
					}
					else
					{
						oSqrTarget.Bulldoze();
						oSqrTarget.AddScrollingMessage( "-$5", Color.Red );
					}
				}
			}

			// Who pays?
			if( bBulldoze == true )
			{
				// The map editor takes no payment, as for a build up, and sends no island update.
				if( m_oApp.GameState != enumStates.MapEditor )
				{
					sMsg = m_oApp.Game.PayCredits( m_oIslandClickedOn, nBulldozeCost );
					if( sMsg.Length > 0 )
						m_oApp.UpdateStatus( Game.m_cALERT_MONEY + sMsg );
				}

				m_oGameEngine.DirectSound.PlaySound( Game.m_cGOB_SOUND_BULLDOZE );

				if( m_oApp.GameState != enumStates.MapEditor )
					App.SendIslandUpdate( m_oIslandClickedOn );
			}

			return(bSomethingToBulldoze);
		}
		/// <summary>
		/// When bBuildUp is false this only totals the cost. Built squares that fire but are
		/// unarmed and not overseas are armed at their replace cost. Other squares with an
		/// upgrade-to building move to it at the build-up cost.
		/// </summary>
		private bool CanBuildUp( bool bBuildUp, ref long nBuildupCost )
		{
			string sMsg = "";
			object oUpgradeTo = null;
			bool bSomethingToBuildUp = false;
			long nCost = 0;
			Point ptDest = new Point(0, 0);
			Square oSqrTarget = null;

			// Count up the cost if we're building up everything good
			nBuildupCost = 0;
			for( int i = 0; i < m_oSquaresClickedOn.Count; i++ )
			{
				// Build up time...Go through each square in the selected list, and build up to their BuildUp building type
				ptDest = (Point)m_oSquaresClickedOn.GetByIndex(i);
				oSqrTarget = m_oIslandClickedOn.GetSquare( ptDest.X, ptDest.Y );

				// Only built squares can be built up
				if( oSqrTarget.SquareStatus == enumSquareStatus.Built )
				{
					// This whole thing works by:
					// 1) Can this square be "buildup" by a type of squarestatus method? If so, get cost
					// 2) "Reload" the square in the proper dimensions for that new display
					oUpgradeTo = Game.GetBldStat( oSqrTarget.GobBuildingKey, Game.m_cGOB_BLDSTATS_UPGRADETO_CLMN );
					// This branch runs first, so a firing square that could also upgrade is armed
					// before it is upgraded.
					if( oSqrTarget.SquareStatus == enumSquareStatus.Built && (bool)Game.GetBldStat( oSqrTarget.GobBuildingKey, Game.m_cGOB_BLDSTATS_FIRESMM_CLMN ) && oSqrTarget.Armed == false && oSqrTarget.MMIsOverseas == false )
					{
						// We found something real quick...
						bSomethingToBuildUp = true;

						// Add it up...
						nBuildupCost += (long)Game.GetBldStat( oSqrTarget.GobBuildingKey, Game.m_cGOB_BLDSTATS_REPLACECOST_CLMN );

						// Sure..buildup now
						if( bBuildUp == true )
							oSqrTarget.SetSquare( WhatIsMyBaseType( oSqrTarget ) );
					}
					else if( oUpgradeTo != null )
					{
						// Firing squares reach here only if already armed and not overseas;
						// non-firing squares always upgrade.
						if( !(bool)Game.GetBldStat( oSqrTarget.GobBuildingKey, Game.m_cGOB_BLDSTATS_FIRESMM_CLMN ) || ( (oSqrTarget.SquareStatus == enumSquareStatus.Built) && (oSqrTarget.Armed == true) && (oSqrTarget.MMIsOverseas == false) ) )
						{
							// We found something...
							bSomethingToBuildUp = true;

							// Add up the cost
							nCost = (long)Game.GetBldStat( oSqrTarget.GobBuildingKey, Game.m_cGOB_BLDSTATS_BUILDUPCOST_CLMN );
							nBuildupCost += nCost;

							// Do it, buildup!
							if( bBuildUp == true )
							{
								oSqrTarget.SetSquare( (long)oUpgradeTo );
								oSqrTarget.AddScrollingMessage( "-$" + nCost, Color.Red );
							}
						}
					}

					// For the MapEditor mode, everything is already built...
					if( m_oApp.GameState == enumStates.MapEditor )
						oSqrTarget.SquareStatus = enumSquareStatus.Built;
				}
			}

			// Who pays?
			if( bBuildUp == true && m_oApp.GameState != enumStates.MapEditor )
			{
				sMsg = m_oApp.Game.PayCredits( m_oIslandClickedOn, nBuildupCost );
				if( sMsg.Length > 0 )
					m_oApp.UpdateStatus( Game.m_cALERT_MONEY + sMsg );

				App.SendIslandUpdate( m_oIslandClickedOn );
			}

			return(bSomethingToBuildUp);
		}
		private void BuildUp_Click( object sender, EventArgs e )
		{
			string sMsg = "";
			long nBuildupCost = 0;

			CanBuildUp( false, ref nBuildupCost );
			if( m_oApp.Game.CanIAffordCredits( m_oIslandClickedOn, nBuildupCost, ref sMsg ) || m_oApp.GameState == enumStates.MapEditor )
			{
				CanBuildUp( true, ref nBuildupCost );
			}
			else
				m_oApp.UpdateStatus( Game.m_cALERT_MONEY + sMsg );

			m_oGameEngine.Forms.Remove( Game.m_cFRM_POPUP );
		}
		/// <summary>
		/// Map editor only. Each square is damaged by its own current strength, or by 10 when it
		/// has none, so it always takes some damage.
		/// </summary>
		private void Damage_Click( object sender, EventArgs e )
		{
			Square oSqrTarget = null;
			Point ptSquare = new Point(0,0);
			double nDamageAmt = 0;

			// Loop thru the selected squares and damage them
			for( int i = 0; i < m_oSquaresClickedOn.Count; i++ )
			{
				// Get square
				ptSquare = (Point)m_oSquaresClickedOn.GetByIndex(i);
				oSqrTarget = m_oIslandClickedOn.GetSquare( ptSquare.X, ptSquare.Y );

				// Get your targ heal amt
				nDamageAmt = oSqrTarget.Strength;

				// Set something solid in here so we have some damage
				if( nDamageAmt <= 0 )
					nDamageAmt = 10;

				// Doit!
				oSqrTarget.DamageSquare( nDamageAmt, m_oIslandClickedOn.GlobalID, "", false );
			}

			m_oGameEngine.Forms.Remove( Game.m_cFRM_POPUP );
		}
		/// <summary>
		/// Returns the upgrade-to key for the square's building, or the square's own key when no
		/// upgrade is listed.
		/// </summary>
		public long WhatIsMyBaseType( Square oSquare )
		{
			object oVal = null;

			// Get the bld stats column for the upgrade column
			oVal = Game.GobFile.FindValue( Game.m_cGOB_BLDSTATS_TABLE, Game.m_cGOB_BLDSTATS_UPGRADETO_CLMN, oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_BLDKEY_CLMN, false );

			// If we're null, that means we can't be upgraded up, and should just be the same...So get what I'm supposed to get
			if( oVal == null )
				oVal = oSquare.GobBuildingKey;

			return((long)oVal);
		}
		public override void Render()
		{
			Rectangle rcBorder;

			// Sanity
			if( !Visible )
				return;

			// Here the gray fill is drawn before base.Render so the controls the base draws stay
			// visible on top of it.
			rcBorder = new Rectangle( (int)(Location.X + Game.m_cBORDER_GRAY_LEFTWIDTH), (int)(Location.Y + Game.m_cBORDER_GRAY_TOPWIDTH), (int)(Size.X - Game.m_cBORDER_GRAY_LEFTWIDTH - Game.m_cBORDER_GRAY_RIGHTWIDTH), (int)(Size.Y - Game.m_cBORDER_GRAY_TOPWIDTH - Game.m_cBORDER_GRAY_BOTTOMWIDTH) );
			this.DSGraphicsWrapper.RenderRect2D( rcBorder, Color.Gray.ToArgb() );

            // Render the background
            base.Render();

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

		//// Properties ////
		public string Status
		{
			get { return(m_sStatus); }
			set { m_sStatus = value; }
		}
		public DSGameEngine GameEngine
		{
			get { return(m_oGameEngine); }
			set { m_oGameEngine = value; }
		}
		public Island IslandClickedOn
		{
			get { return (m_oIslandClickedOn); }
			set { m_oIslandClickedOn = value; }
		}
		public MetalMarines App
		{
			get { return(m_oApp); }
			set { m_oApp = value; }
		}
	}
}
