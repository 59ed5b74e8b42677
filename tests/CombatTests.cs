/*
 * Drives whole levels of the game through its application object and checks the results of combat.
 * StartLevel makes a new application from a temporary INI file, starts a campaign level, places
 * bases and fills m_oGame, m_oMe and m_oFoe, which every helper below reads, so it must run before
 * them; calling it again closes the previous application first. Tests put buildings straight onto
 * squares with Build, act as the player with mouse drags or button clicks through the inherited
 * driver, and advance the game with Run in quarter-second frames before checking strengths, counts
 * and states. The last test needs no level: it only round-trips a missile record through Serialize
 * and DeSerialize.
 */
using System;
using System.IO;
using System.Windows.Forms;
using IxtaLia;
using MetalMarines;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Issue 8: missiles, anti-matter, anti-air, Metal Marines, fog of war, the computer opponent and
    /// the end of a level, on a campaign level started by the game's own application class with the
    /// shipped data (Data/MetalMarines.gob, Data/Campaign.islands).
    /// </summary>
    public class CombatTests : GameDriver, IDisposable
    {
        // Building keys of the shipped "Building Stats".
        private const long SILO = 3, ANTIMATTER = 5, MMLAUNCHER = 6, AAGUN = 8, RADAR = 9, BASE = 11, WALL = 18;

        private Game m_oGame;
        /// <summary>
        /// m_oMe is the island named by the application's MyIslandsGlobalID; m_oFoe is whichever of
        /// the first two entries in Game.Islands is not that island.
        /// </summary>
        private Island m_oMe, m_oFoe;

        // The application past its splash, its game data loaded, then the level as it starts it
        // (with the computer opponent). Unless bFoeBases is false, the computer's bases are
        // already down at the far edge of its island, out of the way of the attacks below. The
        // player's base is down, so the player can attack.
        private void StartLevel(int nLevelID, bool bFoeBases = true)
        {
            // Closes and cleans up any application left by an earlier StartLevel in the same test,
            // as ALossOrTheLastLevelLeadsBackToTheMainMenu needs; on the first call m_oApp is null
            // and nothing happens.
            Dispose();
            string sINIFileName = Path.GetTempFileName();

            // GobFile is static, so it would otherwise outlive the previous application; it is
            // cleared before the new one is made.
            Game.GobFile = null;
            // The INI file holds only its header line, so no settings from an earlier run reach
            // the new application.
            File.WriteAllText(sINIFileName, "IxtaLia INI v1.1\n");
            m_oApp = NewApp(sINIFileName);
            SkipTheSplash();
            m_oApp.StartCampaignLevel(nLevelID);
            m_oGame = m_oApp.Game;
            m_oMe = m_oGame.GetIsland(m_oApp.MyIslandsGlobalID);
            // If index 0 holds the player's island the foe is at index 1, otherwise at index 0.
            m_oFoe = (Island)m_oGame.Islands.GetByIndex(m_oGame.Islands.GetByIndex(0) == m_oMe ? 1 : 0);
            // bFoeBases sits in the loop condition, so false skips all three bases at x 11, y 10
            // to 12; with true these are the squares
            // DestroyingEveryBaseEndsTheLevelAndLeadsToTheNext later destroys.
            for (int y = 10; y < 13 && bFoeBases; y++)
                Build(m_oFoe, BASE, 11, y);
            // The player's only base; ALossOrTheLastLevelLeadsBackToTheMainMenu loses the level by
            // destroying this square.
            Build(m_oMe, BASE, 3, 10);
            m_oApp.DonePlacingBases_ClientAndHost();
            Frame(0);                           // the island windows set themselves up on their first frame
        }

        public void Dispose()
        {
            if (m_oApp != null)
            {
                File.Delete(m_oApp.INIFileName);
                m_oApp.Close();
                m_oApp.Dispose();
            }
        }

        // A finished building, as the map editor leaves one.
        private static Square Build(Island oIsland, long nKey, int nX, int nY)
        {
            Square oSquare = oIsland.GetSquare(nX, nY);
            oSquare.SetSquare(nKey, true);
            // Strength starts at the full value from the stats table, which the assertions below
            // take as 100 for a base and 80 for a wall.
            oSquare.Strength = (double)Game.GetBldStat(nKey, Game.m_cGOB_BLDSTATS_STRENGTH_CLMN);
            return oSquare;
        }

        // The middle of a square on its island's window.
        private System.Drawing.Point ScreenOf(Island oIsland, long nX, long nY)
        {
            // Looks up the application's island window by the island's GlobalID and hands on to
            // the overload that takes that window.
            return ScreenOf(m_oApp.GetIsland(oIsland.GlobalID), nX, nY);
        }

        // The player drags a launcher of his island onto a square of the computer's island.
        private void DragOnto(Square oLauncher, int nX, int nY)
        {
            Drag(ScreenOf(m_oMe, oLauncher.X, oLauncher.Y), ScreenOf(m_oFoe, nX, nY));
        }

        private MissleAttack Fire(Square oLauncher, int nX, int nY)
        {
            DragOnto(oLauncher, nX, nY);
            // Exactly one missile must exist right after the drag, so a test may fire only when no
            // earlier missile is still in the list; the new one is read at index 0.
            Assert.Equal(1, m_oGame.MissleAttacks.Count);
            return (MissleAttack)m_oGame.MissleAttacks.GetByIndex(0);
        }

        private MMAttack LandMarines(Square oLauncher, int nX, int nY)
        {
            DragOnto(oLauncher, nX, nY);
            // The same rule holds for Metal Marine attacks: only one may be in the list when the
            // drag ends.
            Assert.Equal(1, m_oGame.MetalMarineAttacks.Count);
            return (MMAttack)m_oGame.MetalMarineAttacks.GetByIndex(0);
        }

        private void Run(double nSeconds)
        {
            // One 0.25 s frame per step while t is below nSeconds, so Run(2) gives 8 frames,
            // Run(0.25) gives 1, and a time that is no multiple of 0.25, such as 0.3, rounds up to
            // 2 frames.
            for (double t = 0; t < nSeconds; t += 0.25)
                Frame(0.25);
        }

        [Fact]
        public void MissileFliesAndDamagesTheSquaresInItsRadius()
        {
            StartLevel(1);
            Square oSilo = Build(m_oMe, SILO, 8, 7);
            Square oBase = Build(m_oFoe, BASE, 6, 6), oNear = Build(m_oFoe, WALL, 7, 6), oFar = Build(m_oFoe, WALL, 6, 8);

            MissleAttack oMissile = Fire(oSilo, 6, 6);
            // After 2 seconds the missile is near halfway along its path and has done no damage
            // yet.
            Run(2);
            Assert.InRange(oMissile.PercentAlongPath, 40, 60);
            Assert.Equal(100, oBase.Strength);
            Run(3);

            Assert.Equal(0, m_oGame.MissleAttacks.Count);
            // Landing on (6,6): the base there drops from 100 to 80 and the wall at (7,6), one
            // square away, from 80 to 60, both by 20, while the wall at (6,8), two squares away,
            // lies outside the radius and keeps its 80.
            Assert.Equal(80, oBase.Strength);
            Assert.Equal(60, oNear.Strength);
            Assert.Equal(80, oFar.Strength);
            // The silo is no longer armed once it has fired.
            Assert.False(oSilo.Armed);
        }

        [Fact]
        public void AntiAirInRangeShootsTheMissileDown()
        {
            StartLevel(1);
            Square oSilo = Build(m_oMe, SILO, 8, 7);
            Square oBase = Build(m_oFoe, BASE, 6, 6);
            Build(m_oFoe, AAGUN, 6, 4);
            for (int x = 2; x < 8; x++)
                Build(m_oFoe, RADAR, x, 10);    // 0.6 - 0.05 * distance + 6 * 0.1: every shot hits

            MissleAttack oMissile = Fire(oSilo, 6, 6);
            long nHitAt = 0;
            // Right after the drag, before Run, the missile record already holds two anti-air
            // entries and a hit at a value between 70 and 85.
            Assert.Equal(2, oMissile.AAFire.Count);
            Assert.True(oMissile.GetsHit(ref nHitAt));
            Assert.InRange(nHitAt, 70, 85);
            Run(5);

            Assert.Equal(0, m_oGame.MissleAttacks.Count);
            // A missile that is shot down does no damage: the base keeps its 100.
            Assert.Equal(100, oBase.Strength);
        }

        [Fact]
        public void AntiMatterGetsNoAntiAirAndSparesTheBase()
        {
            StartLevel(1);
            Square oLauncher = Build(m_oMe, ANTIMATTER, 8, 7);
            Square oBase = Build(m_oFoe, BASE, 6, 6), oWall = Build(m_oFoe, WALL, 7, 6);
            Build(m_oFoe, AAGUN, 6, 4);
            for (int x = 2; x < 8; x++)
                Build(m_oFoe, RADAR, x, 10);

            MissleAttack oShot = Fire(oLauncher, 6, 6);
            // With the same gun and six radars as the test above, an anti-matter shot gets no
            // anti-air fire at all.
            Assert.Equal(0, oShot.AAFire.Count);
            Run(5);

            // The target square (6,6) holds a base and keeps 100, while the wall next to it drops
            // from 80 to 30, and no explosion is recorded.
            Assert.Equal(100, oBase.Strength);
            Assert.Equal(30, oWall.Strength);
            Assert.Equal(0, m_oGame.Explosions.Count);
        }

        [Fact]
        public void MetalMarinesLandFightAndComeHome()
        {
            StartLevel(1);
            Square oLauncher = Build(m_oMe, MMLAUNCHER, 8, 7);
            Square oWall = Build(m_oFoe, WALL, 6, 6);

            MMAttack oAttack = LandMarines(oLauncher, 6, 6);
            // Five seconds after the drag the marines are launched but have not landed; by eleven
            // seconds they have.
            Run(5);
            Assert.True(oAttack.Launched);
            Assert.False(oAttack.Landed);
            Run(6);
            Assert.True(oAttack.Landed);
            Run(20);                            // 5 a second against 80
            Assert.Equal(enumSquareStatus.Destroyed, oWall.SquareStatus);
            // The attack stays in the list after its target is destroyed.
            Assert.Equal(1, m_oGame.MetalMarineAttacks.Count);
            Run(11);                            // nothing left in range: home after 10 seconds

            Assert.Equal(0, m_oGame.MetalMarineAttacks.Count);
            // Marines that come home re-arm their launcher and are no longer overseas.
            Assert.True(oLauncher.Armed);
            Assert.False(oLauncher.MMIsOverseas);
        }

        [Fact]
        public void HomeMarinesKillLandedMarines()
        {
            StartLevel(1);
            Square oLauncher = Build(m_oMe, MMLAUNCHER, 8, 7);
            Square oDefender1 = Build(m_oFoe, MMLAUNCHER, 6, 6), oDefender2 = Build(m_oFoe, MMLAUNCHER, 8, 6);

            // The marines land at (7,6), between the two defending launchers at (6,6) and (8,6).
            MMAttack oAttack = LandMarines(oLauncher, 7, 6);
            Run(11);
            Assert.True(oAttack.Landed);
            Run(6);                             // two defenders at 5 a second each against 50

            Assert.Equal(0, m_oGame.MetalMarineAttacks.Count);
            // Unlike marines that come home, marines killed on the other island leave their
            // launcher unarmed.
            Assert.False(oLauncher.Armed);
            Assert.False(oLauncher.MMIsOverseas);
            Assert.True(oDefender1.MMStrength + oDefender2.MMStrength < 100);
            // The defending launchers keep their Armed state after the fight.
            Assert.True(oDefender1.Armed && oDefender2.Armed);
        }

        [Fact]
        public void ComputerPlacesBasesBuildsAndAttacks()
        {
            // bFoeBases false leaves the computer to place its own bases.
            StartLevel(2, false);
            AI oAI = (AI)m_oGame.AIs.GetByKey(m_oFoe.AIOwnerGlobalID);
            Assert.Equal(enumAILevels.Neophite, oAI.AILevel);

            // A single frame is enough for the computer to place three bases and buy at least one
            // other building, counted below as squares in Building status whose key is not BASE.
            Run(0.25);
            Assert.True(m_oFoe.BasesPlaced);
            Assert.Equal(3, m_oFoe.GetNumberOfBasesOnIsland());
            int nBought = 0;
            for (int x = 0; x < m_oFoe.Width; x++)
                for (int y = 0; y < m_oFoe.Height; y++)
                    if (m_oFoe.GetSquare(x, y).SquareStatus == enumSquareStatus.Building && m_oFoe.GetSquare(x, y).GobBuildingKey != BASE)
                        nBought++;
            Assert.True(nBought > 0);

            // A silo at (1,1) gives the computer something to attack with.
            Build(m_oFoe, SILO, 1, 1);
            bool bAttacked = false;
            // At most 400 frames, 100 simulated seconds, stopping after the first frame that shows
            // a missile from the computer's island to the player's.
            for (int i = 0; i < 400 && !bAttacked; i++)
            {
                Frame(0.25);
                foreach (MissleAttack oShot in m_oGame.MissleAttacks.Values)
                    bAttacked |= oShot.SourceIslandGlobalID == m_oFoe.GlobalID && oShot.TargetIslandGlobalID == m_oMe.GlobalID;
            }
            Assert.True(bAttacked);
        }

        [Fact]
        public void FogHidesEnemySquaresUntilAHitShowsThem()
        {
            StartLevel(1);
            Square oSilo = Build(m_oMe, SILO, 8, 7);
            Build(m_oFoe, WALL, 6, 6);
            Build(m_oFoe, WALL, 6, 8);

            // Before any hit, the computer's wall at (6,6) looks empty to the player, while the
            // player's own island returns the very square object, not a copy.
            Assert.Equal(enumSquareStatus.Empty, m_oFoe.GetSquareICanSee(6, 6, m_oMe).SquareStatus);
            Assert.Same(m_oMe.GetSquare(4, 4), m_oMe.GetSquareICanSee(4, 4, m_oMe));
            Fire(oSilo, 6, 6);
            Run(5);

            Square oSeen = m_oFoe.GetSquareICanSee(6, 6, m_oMe);
            Assert.Equal(enumSquareStatus.Built, oSeen.SquareStatus);
            // The hit reveals the wall together with its damage: 80 less the 20 a direct hit does
            // in MissileFliesAndDamagesTheSquaresInItsRadius, 60.
            Assert.Equal(60, oSeen.Strength);
            // The wall at (6,8), outside the blast radius, stays hidden.
            Assert.Equal(enumSquareStatus.Empty, m_oFoe.GetSquareICanSee(6, 8, m_oMe).SquareStatus);
        }

        [Fact]
        public void DestroyingEveryBaseEndsTheLevelAndLeadsToTheNext()
        {
            StartLevel(1);
            // One frame first, so BasesPlaced holds for the computer before its bases go.
            Run(0.25);
            Assert.True(m_oFoe.BasesPlaced);

            // Destroys the three bases StartLevel placed at x 11, one per frame with 200 damage
            // each, more than a base's 100; the level-over form must not show before the last one
            // falls.
            for (int y = 10; y < 13; y++)
            {
                Assert.Null(m_oApp.DSGameEngine.Forms.GetForm("LevelOverForm"));
                m_oFoe.GetSquare(11, y).DamageSquare(200, m_oFoe.GlobalID, "", false);
                Run(0.25);
            }
            Assert.True(m_oFoe.ImDead);
            Assert.Same(m_oMe, m_oGame.Winners);
            ClickButton("LevelOverForm", "btn1NextLevel");
            // The test lets two short frames pass after the click before checking that level 2 has
            // started with its one computer opponent.
            Frame(0.01);
            Frame(0.01);

            Assert.Equal(enumStates.InGame, m_oApp.GameState);
            Assert.Equal(2, m_oApp.Game.CurrentSinglePlayerLevelID);
            Assert.Equal(1, m_oApp.Game.AIs.Count);
            Assert.Null(m_oApp.DSGameEngine.Forms.GetForm("LevelOverForm"));
        }

        [Fact]
        public void ALossOrTheLastLevelLeadsBackToTheMainMenu()
        {
            StartLevel(1);
            // Destroying the player's only base lets the computer win and gives the level-over
            // form a Main Menu button.
            m_oMe.GetSquare(3, 10).DamageSquare(200, m_oMe.GlobalID, "", false);
            Run(0.25);
            Assert.Same(m_oFoe, m_oGame.Winners);
            Assert.NotNull(m_oApp.DSGameEngine.Forms.GetForm("LevelOverForm").GetControl("btn1MainMenu"));

            // A second StartLevel closes the first application and begins level 2 with a new one.
            StartLevel(2);
            for (int y = 10; y < 13; y++)
                m_oFoe.GetSquare(11, y).DamageSquare(200, m_oFoe.GlobalID, "", false);
            Run(0.25);
            Assert.Same(m_oMe, m_oGame.Winners);
            ClickButton("LevelOverForm", "btn1MainMenu");

            // Unlike Next Level, the Main Menu click takes effect with no frame run after it.
            Assert.Equal(enumStates.MainMenu, m_oApp.GameState);
            Assert.Null(m_oApp.DSGameEngine.Forms.GetForm("LevelOverForm"));
        }

        [Fact]
        public void AntiAirChanceFallsWithDistanceAndRisesWithRadar()
        {
            StartLevel(1);
            Build(m_oFoe, AAGUN, 6, 6);

            // With one AA gun and no radar, a target on the same square gets 0.6, and the chance
            // falls by 0.05 per unit of Game.GetDistance; the last argument compares to six
            // decimal places.
            Assert.Equal(0.6, m_oFoe.CalculateChanceToHit(6, 6, 6, 6), 6);
            Assert.Equal(0.6 - 0.05 * Game.GetDistance(6, 6, 10, 6), m_oFoe.CalculateChanceToHit(6, 6, 10, 6), 6);
            Build(m_oFoe, RADAR, 2, 2);
            // One radar adds 0.1, giving 0.7.
            Assert.Equal(0.7, m_oFoe.CalculateChanceToHit(6, 6, 6, 6), 6);
            for (int x = 3; x < 8; x++)
                Build(m_oFoe, RADAR, x, 2);
            // Six radars would make 0.6 + 0.6 = 1.2, but the chance stops at 1.
            Assert.Equal(1, m_oFoe.CalculateChanceToHit(6, 6, 6, 6), 6);
        }

        [Fact]
        public void MissileRecordCarriesItsAntiAirToTheOtherMachine()
        {
            // A record built by hand, with no level or application, so Dispose has nothing to
            // close.
            MissleAttack oSent = new MissleAttack { SourceIslandGlobalID = "a", TargetIslandGlobalID = "b", SourceX = 1, SourceY = 2, TargetX = 3, TargetY = 4, Offensive = 7.5, ExplosionRadius = 2, Color = -65536 };
            oSent.AddAAFire(5, 6, false, 90, -12, 7);
            oSent.AddAAFire(8, 9, true, 72, 0, 0);

            MissleAttack oReceived = new MissleAttack();
            oReceived.DeSerialize(oSent.Serialize());
            long nHitAt = 0;

            Assert.Equal(oSent.GlobalID, oReceived.GlobalID);
            Assert.Equal(-65536, oReceived.Color);
            Assert.Equal(7.5, oReceived.Offensive);
            Assert.Equal(2, oReceived.AAFire.Count);
            Assert.True(oReceived.GetsHit(ref nHitAt));
            // The received copy reports the hit at 72, the value passed to the second AA entry,
            // the one whose flag is true.
            Assert.Equal(72, nHitAt);
            Assert.Equal(-1, oReceived.SoundIndex);
        }
    }
}
