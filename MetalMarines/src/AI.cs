/*
 * Drives one computer-controlled island each frame. Advance turns AILevel into a number from 1 to
 * 5, and AIProcessing uses that number to scale every behaviour. Each call first grants extra
 * credits and fuel at the two top levels and places the island's bases once. It then runs four
 * timed phases in order: buying buildings, a metal marine attack, missile attacks and an
 * antimatter attack. Each phase keeps its own last-run timestamp and has its own try block, so an
 * error in one is shown and the later phases still run. The Game and App properties must be set
 * before Advance is called, because the phases call into both.
 */
using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

using IxtaLia;

namespace MetalMarines
{
public class AI
{
    private string                      m_sName                                         = "";
    private enumAILevels                m_nAILevel                                      = enumAILevels.Noob;

    private string                      m_sManagerGlobalID                              = "";
    private string                      m_sGlobalID                                     = "";


    private Game                        m_oGame                                         = null;
    private MetalMarines                m_oApp                                          = null;

    /// <summary>
    /// Guards the one-time base placement in AIProcessing.
    /// </summary>
    private bool                        m_bHavePlacedBases                              = false;

    /// <summary>
    /// Filled on the first purchase phase by GetListOfPurchaseAbleBuildings and reused after that;
    /// nothing refreshes it.
    /// </summary>
    private ArrayList                   m_naBuildingGobsThatCanBePurchased              = null;

    /// <summary>
    /// Sum of every elapsed time passed to Advance. The metal marine and missile phases wait until
    /// it passes a threshold that depends on the level.
    /// </summary>
    private double                      m_nTotalElapsedTime                             = 0;

    /// <summary>
    /// These four timestamps start at DateTime.MinValue, so the gap since the last check is huge
    /// and each phase's interval test passes on its first eligible call.
    /// </summary>
    private DateTime                    m_dtLastPurchaseCheck                           = DateTime.MinValue;
    private DateTime                    m_dtLastMMAttackCheck                           = DateTime.MinValue;
    private DateTime                    m_dtLastMissleAttackCheck                       = DateTime.MinValue;
    private DateTime                    m_dtLastAntimatterAttackCheck                   = DateTime.MinValue;



    public AI()
    {
        // Each AI gets a new GUID as its GlobalID; the setter can replace it.
        m_sGlobalID = DSMisc.GetGUID();
    }

    public void Advance(double nElapsedTime, Island oAIsIsland)
    {
        // The total grows even when AILevel matches none of the five levels, in which case no
        // processing happens.
        m_nTotalElapsedTime += nElapsedTime;

        if (this.AILevel == enumAILevels.Noob)
        {
            AIProcessing(1, nElapsedTime, oAIsIsland);
        }
        else if (this.AILevel == enumAILevels.Neophite)
        {
            AIProcessing(2, nElapsedTime, oAIsIsland);
        }
        else if (this.AILevel == enumAILevels.Average)
        {
            AIProcessing(3, nElapsedTime, oAIsIsland);
        }
        else if (this.AILevel == enumAILevels.Hard)
        {
            AIProcessing(4, nElapsedTime, oAIsIsland);
        }
        else if (this.AILevel == enumAILevels.Obscene)
        {
            AIProcessing(5, nElapsedTime, oAIsIsland);
        }
    }

    /// <summary>
    /// nLevel runs from 1 to 5. Higher values shorten every interval, raise the number of purchases
    /// and launchers tried, and unlock antimatter from level 3. nElapsedTime only feeds the income
    /// bonus; the phase intervals use wall-clock time from DateTime.Now.
    /// </summary>
    public void AIProcessing(int nLevel, double nElapsedTime, Island oAIsIsland)
    {
        bool                    bFound = false;
        double                  nMul = 0.0;

        long                    nBasesAdded = 0;
        long                    nBuildingKeyToBuild = 0;
        long                    nPriceOfItem = 0;


        int                     nBuildingIdx = 0;

        string                  sErr = "";
        DSSortedList            oAttackingSquares = null;
        DSSortedList            oMissleAttacks = null;
        ArrayList               naLauncherKeys = null;
        MissleAttack            oMissleAttack = null;
        MMAttack                oMMAttack = null;
        Island                  oHumanIsland = null;
        Square                  oTargetSquare = null;
        Square                  oAttackingSquare = null;
        TimeSpan                sTime = TimeSpan.MinValue;

        // The first thing we will do is add some money and oil
        if (nLevel >= 4)
        {
            // Credit bonus factor: 1.0 at level 4 and 1.25 at level 5, times the island's credit
            // income per second and the frame time.
            nMul = nLevel / 4.0;
        
            oAIsIsland.Credits += oAIsIsland.CreditIncomePerSecond * nElapsedTime * nMul;
            
            // Fuel gets a larger factor: 4/3 ≈ 1.33 at level 4 and 5/3 ≈ 1.67 at level 5.
            nMul = nLevel / 3.0;

            oAIsIsland.Fuel += oAIsIsland.FuelIncomePerSecond * nElapsedTime * nMul;
        }

        // Next thing we will do is place the bases
        if (!m_bHavePlacedBases)
        {
            // The flag is set before any placement, so placement is attempted only once, even if
            // some bases do not fit.
            m_bHavePlacedBases = true;

            // Places only the bases still missing. If the island already has its maximum, this is
            // zero or less and the loop exits at once.
            nBasesAdded = oAIsIsland.MaxBasesToPlace - oAIsIsland.GetNumberOfBasesOnIsland() ;

            // At most 200 random draws are made. Draws that land on an occupied or unbuildable
            // square are still spent, so fewer bases than needed may be placed, and they are not
            // retried later.
            for (int nX = 0; nX < 200; nX++)
            {
                if (nBasesAdded <= 0)
                    break;

                long   X = DSMisc.GetRnd(1, oAIsIsland.Width-2);
                long   Y = DSMisc.GetRnd(1, oAIsIsland.Height-2);

                Square   oSquare = oAIsIsland.GetSquare(X,Y);

                if (oSquare.SquareStatus == enumSquareStatus.Empty && (bool)Game.GetTrnStat(oSquare.SquareType, Game.m_cGOB_TRNSTATS_CANBEBUILTON_CLMN) )
                {
                    nBasesAdded--;
                    oSquare.SetSquare(Game.m_cGOB_BASE_KEY);
                }

            }

            // The island is marked as placed even when tries ran out. FindIslandToAttack only
            // targets islands with this flag set.
            oAIsIsland.BasesPlaced = true;

            m_oApp.SendIslandUpdate(oAIsIsland);
        }

        // Second thing we will do is purchase buildings
        try
        {
            sTime = DateTime.Now - m_dtLastPurchaseCheck;

            // The purchase gap is (5 - nLevel) * 10 seconds: 30 at level 2, 20 at level 3, 10 at
            // level 4, and 0 at level 5, where any positive gap passes. The nLevel > 1 test keeps
            // level 1 from ever buying.
            if ( sTime.TotalSeconds > (5-nLevel) * 10 &&  nLevel > 1)
            {
                m_dtLastPurchaseCheck = DateTime.Now;


                if (m_naBuildingGobsThatCanBePurchased == null)
                {
                    m_naBuildingGobsThatCanBePurchased = GetListOfPurchaseAbleBuildings();
                }

                // We will try to buy nLevel something or another
                for (int nX = 0; nX < nLevel; nX++)
                {

                    // Each of the nLevel attempts draws a building on its own, so the same
                    // building can be bought more than once in a round.
                    nBuildingIdx = DSMisc.GetRnd(0, m_naBuildingGobsThatCanBePurchased.Count-1);

                    nBuildingKeyToBuild =  (long)m_naBuildingGobsThatCanBePurchased[nBuildingIdx];

                    nPriceOfItem = Game.GetPriceOfBuilding(nBuildingKeyToBuild);

                    // The price must be strictly below the balance, so a building costing exactly
                    // the current credits is skipped. Credits are only deducted once a square is
                    // accepted, so a failed search costs nothing.
                    if (nPriceOfItem < oAIsIsland.Credits)
                    {
                        // Now let's pick an empty square up to 20 times.
                        bFound = false;

                        // Up to 20 random squares are tried; the first one CanBuildOnSquare
                        // accepts gets the building and ends the search.
                        for (int a = 0; a < 20 && !bFound; a++)
                        {
                            oTargetSquare = PickRandomSquare(oAIsIsland);
                            if (oAIsIsland.CanBuildOnSquare(nBuildingKeyToBuild, oTargetSquare.X, oTargetSquare.Y))
                            {
                                oAIsIsland.SetSquare(nBuildingKeyToBuild, oTargetSquare.X, oTargetSquare.Y);
                                oAIsIsland.Credits = oAIsIsland.Credits - nPriceOfItem;
                                bFound = true;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            DSMisc.ShowErrors(e);
        }

        // Is it time to attack with metal marines?
        try
        {
            sTime = DateTime.Now - m_dtLastMMAttackCheck;

            // Both gates shrink as the level rises. The gap between attacks is 10 + (4 - nLevel) *
            // 10 seconds (40, 30, 20, 10, 0 for levels 1 to 5), and total run time must exceed 30
            // + (4 - nLevel) * 30 (120, 90, 60, 30, 0). The timestamp only moves when both gates
            // pass.
            if (nLevel > 0 && sTime.TotalSeconds > (10 + (5-nLevel-1) * 10) && m_nTotalElapsedTime > (30 + (5-nLevel-1) * 30))
            {
                m_dtLastMMAttackCheck = DateTime.Now;

                // From level 4 up, human islands are preferred whenever any exist.
                oHumanIsland = FindIslandToAttack(oAIsIsland, (nLevel >= 4));

                if (oHumanIsland != null)
                {
                    // Launchers are the AI's own armed, built squares whose building has the metal
                    // marine column set.
                    naLauncherKeys = GetGobsThatCanDo( Game.m_cGOB_BLDSTATS_FIRESMM_CLMN);

                    oAttackingSquares = GetMySquares(oAIsIsland, naLauncherKeys);


                    // Tries up to nLevel + 1 launchers (for example, three at level 2), each with
                    // a freshly chosen target square. The first launch that AttackWithMetalMarine
                    // reports through bFound ends the loop.
                    for (int x = 0; x < oAttackingSquares.Count && x <= nLevel; x++)
                    {

                        oAttackingSquare = (Square)oAttackingSquares.GetByIndex(x);

                        // This will return an empty square, or a building like an RD factory because that's
                        // a target of opportunity.
                        oTargetSquare = FindSquareToAttack(oAIsIsland, oHumanIsland);

                        // Passes the launcher's current MMStrength and the building's offense
                        // stat, read as a double from the building table.
                        oMMAttack = m_oGame.AttackWithMetalMarine(oAIsIsland.GlobalID, 
                            oAttackingSquare.X, oAttackingSquare.Y, oHumanIsland.GlobalID,
                            oTargetSquare.X, oTargetSquare.Y, 
                            oAttackingSquare.MMStrength, (double)Game.GetBldStat( oAttackingSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_MMOFFENSE_CLMN),
                            out bFound, out sErr);

                        if (bFound)
                        {
                            // Only a launch that succeeded fires the weapon and is sent through
                            // the app.
                            oAttackingSquare.FireWeapon();

                            m_oApp.SendMMAttackUpdate(oMMAttack);

                            break; // Just DO One attack
                        }

                    }
                }
            }
        }
        catch (Exception e)
        {
            DSMisc.ShowErrors(e);
        }

        // Is it time to attack with missles?
        try
        {
            sTime = DateTime.Now - m_dtLastMissleAttackCheck;

            // The missile gap is 1 + (4 - nLevel) * 2 seconds: 7, 5, 3, 1 and -1 for levels 1 to
            // 5, so level 5 fires on every call. Total time must also exceed 30 + (4 - nLevel) *
            // 20 (90, 70, 50, 30, 10).
            if (sTime.TotalSeconds > (1 + (5-nLevel-1) * 2) && m_nTotalElapsedTime > (30 + (5-nLevel-1) * 20))
            {
                m_dtLastMissleAttackCheck = DateTime.Now;

                oHumanIsland = FindIslandToAttack(oAIsIsland, (nLevel >= 4));

                if (oHumanIsland != null)
                {
                    naLauncherKeys = GetGobsThatCanDo( Game.m_cGOB_BLDSTATS_FIRESMISSLES_CLMN);

                    oAttackingSquares = GetMySquares(oAIsIsland, naLauncherKeys);

                    // Unlike the marine phase, there is no break here, so every one of up to
                    // nLevel + 1 launchers fires.
                    for (int x = 0; x < oAttackingSquares.Count && x <= nLevel; x++)
                    {

                        oAttackingSquare = (Square)oAttackingSquares.GetByIndex(x);

                        // This will return an empty square, or a building like an RD factory because that's
                        // a target of opportunity.
                        oTargetSquare = FindSquareToAttack(oAIsIsland, oHumanIsland);

                        // Shot count and blast radius come from the launcher's building row. The
                        // two flags are passed as true, false here, the reverse of the antimatter
                        // call below.
                        oMissleAttacks = m_oGame.AddMissleAttacks(oAIsIsland.GlobalID, 
                            oAttackingSquare.X, oAttackingSquare.Y, oHumanIsland.GlobalID,
                            oTargetSquare.X, oTargetSquare.Y, 
                            (long)Game.GetBldStat( oAttackingSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_NUMSHOTS_CLMN),
                            true, false,
                            (long)Game.GetBldStat( oAttackingSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_EXPLOSIONRADIUS),
                            out bFound, out sErr);


                        // FireWeapon runs whatever bFound reports. Each returned attack is sent as
                        // a MissleAttack message and added to the game's MissleAttacks under its
                        // GlobalID.
                        oAttackingSquare.FireWeapon();

                        for (int a = 0; a < oMissleAttacks.Count; a++)
                        {
                            oMissleAttack = (MissleAttack)oMissleAttacks.GetByIndex(a);

                            m_oApp.SendMMMsg(enumNetMsg.MissleAttack, oMissleAttack.Serialize());

                            m_oGame.MissleAttacks.Add(oMissleAttack.GlobalID, oMissleAttack);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            DSMisc.ShowErrors(e);
        }

        // Is it time to attack with antimatter?
        try
        {
            sTime = DateTime.Now - m_dtLastAntimatterAttackCheck;

            // Antimatter runs every 90 seconds at level 3, every 10 at level 4, and on every call
            // at level 5; levels 1 and 2 never reach it. There is no total-time gate.
            if ((sTime.TotalSeconds > 90 && nLevel == 3) || (sTime.TotalSeconds > 10 && nLevel == 4) || (nLevel > 4))
            {
                m_dtLastAntimatterAttackCheck = DateTime.Now;

                oHumanIsland = FindIslandToAttack(oAIsIsland, (nLevel >= 4));

                if (oHumanIsland != null)
                {
                    naLauncherKeys = GetGobsThatCanDo( Game.m_cGOB_BLDSTATS_FIRESANTIMATTER);

                    oAttackingSquares = GetMySquares(oAIsIsland, naLauncherKeys);

                    // Only the first launcher found fires, with a single shot, because of the
                    // break at the end of the body.
                    for (int x = 0; x < oAttackingSquares.Count ; x++)
                    {
                        oAttackingSquare = (Square)oAttackingSquares.GetByIndex(x);

                        // This will return an empty square, or a building like an RD factory because that's
                        // a target of opportunity.
                        oTargetSquare = FindSquareToAttack(oAIsIsland, oHumanIsland);

                        oMissleAttacks = m_oGame.AddMissleAttacks(oAIsIsland.GlobalID, 
                            oAttackingSquare.X, oAttackingSquare.Y, oHumanIsland.GlobalID,
                            oTargetSquare.X, oTargetSquare.Y, 
                            1,
                            false, true,
                            (long)Game.GetBldStat( oAttackingSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_EXPLOSIONRADIUS),
                            out bFound, out sErr);


                        oAttackingSquare.FireWeapon();

                        for (int a = 0; a < oMissleAttacks.Count; a++)
                        {
                            oMissleAttack = (MissleAttack)oMissleAttacks.GetByIndex(a);

                            m_oApp.SendMMMsg(enumNetMsg.MissleAttack, oMissleAttack.Serialize());

                            m_oGame.MissleAttacks.Add(oMissleAttack.GlobalID, oMissleAttack);
                        }

                        // Only do one of these.
                        break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            DSMisc.ShowErrors(e);
        }
    }

    /// <summary>
    /// Returns a random eligible island other than the AI's own: one that is alive and has its
    /// bases placed. When bHumanIslandOnly is set and at least one human island exists, AI-owned
    /// islands are excluded as well. If no human island exists, AI islands stay eligible even with
    /// the flag set.
    /// </summary>
    private Island FindIslandToAttack(Island oAIsIsland, bool bHumanIslandOnly)
    {
        Island                  oControlledIsland = null;

        int                     nIndex = 0;
        long                    nTargetIndex = 0;
        long                    nTry = 0;
        bool                    bSomeUsersAreOnline = false;

        if (bHumanIslandOnly)
        {
            bSomeUsersAreOnline = (GetHumanIslandCount() > 0);
        }
        else
        {
            bSomeUsersAreOnline = false;
        }

        // nTargetIndex is the number of eligible islands to pass over, drawn between 0 and
        // Count-2, one fewer than the number of islands besides the AI's own.
        nTargetIndex = DSMisc.GetRnd(0, m_oGame.Islands.Count-1-1);

        // Walks the islands in a cycle starting at index 0. Each eligible island decrements
        // nTargetIndex, and the one that takes it below 0 is returned. Example: with a draw of 1,
        // the first eligible island is passed and the second is returned. After three full passes
        // the loop stops and returns the last island examined.
        while( nTargetIndex >= 0 && nTry < 3)
        {
            oControlledIsland = (Island)m_oGame.Islands.GetByIndex(nIndex);

            if (oControlledIsland.GlobalID != oAIsIsland.GlobalID && !oControlledIsland.ImDead && oControlledIsland.BasesPlaced &&
                (!bSomeUsersAreOnline || oControlledIsland.AIOwnerGlobalID.Length == 0))
            {
                nTargetIndex--;
            }
            else
            {
                // Clearing the reference here means an ineligible island is never returned when
                // the loop ends on it.
                oControlledIsland = null;
            }

            nIndex++;

            if (nIndex >= m_oGame.Islands.Count)
            {
                nIndex = 0;
                nTry++;
            }
        }

        return oControlledIsland;
    }

    /// <summary>
    /// Counts islands with an empty AIOwnerGlobalID, which this class treats as human-controlled.
    /// </summary>
    private int GetHumanIslandCount()
    {
        Island                  oIsland = null;

        int                     nNumHumans = 0;

        for (int x = 0; x < m_oGame.Islands.Count; x++)
        {
            oIsland = (Island)m_oGame.Islands.GetByIndex(x);

            if (oIsland.AIOwnerGlobalID.Length == 0)
            {
                nNumHumans++;
            }
        }

        return nNumHumans;
    }

    /// <summary>
    /// Picks the target island's built, non-arrow square nearest to one corner, seeing only what
    /// GetSquareICanSee reveals to the attacking island. If no square qualifies, a random square is
    /// used. An error outside the per-square loop is shown, and the result may then be null.
    /// </summary>
    private Square FindSquareToAttack(Island oAIIsland, Island oTargetIsland)
    {
        Square                  oSquareFound = null;

        long                    nDistance = 0;
        long                    nDistanceFound = 0;
        long                    nCornorX = 0;
        long                    nCornorY = 0;
        

        Square                  oSquare = null;

        try
        {
            // The corner depends on the island's facing: north-west uses (Width, 0), north-east
            // (0, 0), south-east (0, Height) and south-west (Width, Height). Any other facing
            // keeps (0, 0).
            if (oTargetIsland.Direction == enumIslandDirection.FacingNorthWest)
            {
                nCornorX = oTargetIsland.Width;
                nCornorY = 0;
            }
            else if (oTargetIsland.Direction == enumIslandDirection.FacingNorthEast)
            {
                nCornorX = 0;
                nCornorY = 0;
            }
            else if (oTargetIsland.Direction == enumIslandDirection.FacingSouthEast)
            {
                nCornorX = 0;
                nCornorY = oTargetIsland.Height;
            }
            else if (oTargetIsland.Direction == enumIslandDirection.FacingSouthWest)
            {
                nCornorX = oTargetIsland.Width;
                nCornorY = oTargetIsland.Height;
            }

            for (int x = 0; x < oTargetIsland.Width ; x++)
            {
                for (int y = 0; y < oTargetIsland.Height ; y++)
                {
                    try
                    {
                        oSquare = oTargetIsland.GetSquareICanSee(x,y, oAIIsland);

                        // Only built squares are candidates, and arrow buildings are skipped as
                        // well.
                        if (oSquare.SquareStatus != enumSquareStatus.Built)
                        {
                            continue;
                        }
                        else if ((bool)Game.GetBldStat(oSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_ISARROW_CLMN))
                        {
                            continue;
                        }

                        nDistance = Game.GetDistance(nCornorX, nCornorY, oSquare.X, oSquare.Y);

                        // The first candidate is always taken. Later ones replace it only when
                        // strictly closer, so ties keep the earlier square in x-then-y scan order.
                        if (nDistance < nDistanceFound || oSquareFound == null)
                        {
                            nDistanceFound = nDistance;
                            oSquareFound = oSquare;
                        }
                    }
                    catch(Exception e)
                    {
                        // An error on one square is shown and the scan continues with the next.
                        DSMisc.ShowErrors(e);
                    }
                }
            }

            if (oSquareFound == null)
            {
                oSquareFound = PickRandomSquare(oTargetIsland);
            }
        }
        catch (Exception e)
        {
            DSMisc.ShowErrors(e);
        }

        return oSquareFound;
    }

    /// <summary>
    /// Returns the square at a random position between 1 and Width-1 and between 1 and Height-1,
    /// without checking its status; callers that need a buildable square test it themselves.
    /// </summary>
    private Square PickRandomSquare(Island oTargetIsland)
    {
        long                    nX = 0;
        long                    nY = 0;

        Square                  oSquare = null;

        nX = DSMisc.GetRnd(1, oTargetIsland.Width-1);
        nY = DSMisc.GetRnd(1, oTargetIsland.Height-1);

        oSquare = oTargetIsland.GetSquare(nX, nY);

        return oSquare;
    }


    /// <summary>
    /// Collects the AI's squares that are armed, built and hold one of the given building keys,
    /// keyed by "x,y" text. The attack phases read them back by index.
    /// </summary>
    private DSSortedList GetMySquares(Island oAIsIsland, ArrayList naGobKeyToCheck)
    {
        DSSortedList                 oControlledSquares = new DSSortedList();

        Square                  oSquare = null;


        for (int x = 0; x < oAIsIsland.Width ; x++)
        {
            for (int y = 0; y < oAIsIsland.Height ; y++)
            {
                oSquare = oAIsIsland.GetSquare(x,y);

                if (oSquare.Armed && oSquare.SquareStatus == enumSquareStatus.Built && naGobKeyToCheck.Contains(oSquare.GobBuildingKey))
                {
                    oControlledSquares.Add(oSquare.X.ToString() + "," + oSquare.Y.ToString(), oSquare);
                }
            }
        }

        return oControlledSquares;
    }

    /// <summary>
    /// Returns the building keys whose row has the named boolean column set to true. Null and
    /// DBNull cells count as false.
    /// </summary>
    private ArrayList GetGobsThatCanDo(string sBooleanColToCheck)
    {
        long                    nKey = -1;
        object                  e = null;
        DSGobTable              oTable = null;

        ArrayList               naGobsThatCanDo = new ArrayList();

        oTable = Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE);

        for(int x = 0; x < oTable.RowCount; x++)
        {
            e = oTable.GetData(sBooleanColToCheck, (long)x);

            if ( e != null && e.GetType().ToString() != "System.DBNull" && (bool)e )
            {
                nKey = (long)oTable.GetData(Game.m_cGOB_BLDSTATS_BLDKEY_CLMN, (long)x);

                naGobsThatCanDo.Add(nKey);
            }
        }

        return naGobsThatCanDo;
    }


    /// <summary>
    /// Returns the keys of buildings that can be built and do not fire antimatter. The cells are
    /// cast straight to bool, so both columns need a value in every row.
    /// </summary>
    private ArrayList GetListOfPurchaseAbleBuildings()
    {
        long                        nKey = -1;
        bool                        bCanBeBuilt = false;
        bool                        bFiresAntimatter = false;
        DSGobTable                  oTable = null;

        ArrayList                   oBuildingsToPurchase = new ArrayList();

        oTable = Game.GobFile.GetTable(Game.m_cGOB_BLDSTATS_TABLE);

        for(int x = 0; x < oTable.RowCount; x++)
        {
            bCanBeBuilt     = (bool)oTable.GetData(Game.m_cGOB_BLDSTATS_CANBEBUILT_CLMN, (long)x);
            bFiresAntimatter= (bool)oTable.GetData(Game.m_cGOB_BLDSTATS_FIRESANTIMATTER, (long)x);

            // Hey, this computer can't built Antimatter missles, only let them buy cool stuff.
            if (bCanBeBuilt && !bFiresAntimatter)
            {
                nKey = (long)oTable.GetData(Game.m_cGOB_BLDSTATS_BLDKEY_CLMN, (long)x);

                oBuildingsToPurchase.Add(nKey);
            }
        }

        return oBuildingsToPurchase;
    }

    #region Properties
    public string Name
    {
        get	{	return m_sName;		}
        set	{	m_sName = value;	}
    }
    public enumAILevels AILevel
    {
        get	{	return m_nAILevel;		}
        set	{	m_nAILevel = value;	}
    }

    public string ManagerGlobalID
    {
        get	{	return m_sManagerGlobalID;		}
        set	{	m_sManagerGlobalID = value;	}
    }

    public string GlobalID
    {
        get	{	return m_sGlobalID;		}
        set	{	m_sGlobalID = value;	}
    }

    /// <summary>
    /// Must be set before Advance is called; the attack phases call into it without a null check.
    /// </summary>
    public Game Game
    {
        get	{	return m_oGame;		}
        set	{	m_oGame = value;	}
    }

    /// <summary>
    /// Must be set before Advance is called; base placement and the attacks send updates through
    /// it.
    /// </summary>
    public MetalMarines App
    {
        get	{	return m_oApp;		}
        set	{	m_oApp = value;	}
    }



    #endregion Properties
}

}
