/*
 * Builds the game's data folder from code rather than from art or design tools. Main sets the
 * shared output folder first, then each writer fills a GOB container or island list and saves it
 * under that folder. Data tables are created by DataTable and filled cell by cell through
 * RowSetter, with row numbers equal to the game's keys. Every image table holds a blank PNG of a
 * given size, and every sound table holds the same short silent WAV. Campaign islands are built
 * with the game's own Island and Game types and saved by Island.SaveIslandFile.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.DirectX;

using IxtaLia;
using MetalMarines;

namespace MakeGameData
{
	/// <summary>
	/// Writes the data the game reads from its Data folder: Menu.gob (splash and menu art),
	/// MetalMarines.gob ("Building Stats", "Terrain Stats", "Campaign", "Forms File", an image
	/// table for every texture key and a sound table for every sound key), Campaign.islands (the
	/// islands the campaign levels name) and MetalMarines.ini (default window positions: none).
	/// Images are blank placeholders of the sizes the constants in Game.cs give; sounds are short
	/// silent WAVs.
	/// </summary>
	class Program
	{
		/// <summary>
		/// Output folder shared by every writer; Main must set it before any writer runs, or files
		/// land relative to the empty path.
		/// </summary>
		static string m_sOutFolder = "";

		static void Main(string[] args)
		{
			// The first argument is the folder and any further arguments are ignored; with none,
			// the current directory is used.
			m_sOutFolder = args.Length > 0 ? args[0] : ".";
			// Creates any missing parent folders too and does nothing if the folder already
			// exists, so reruns overwrite files in place.
			Directory.CreateDirectory(m_sOutFolder);

			WriteMenuGob();
			WriteGameGob();
			WriteCampaignIslands();
			// A header line and nothing else, so the game starts with no stored window positions.
			File.WriteAllText(Path.Combine(m_sOutFolder, "MetalMarines.ini"), "IxtaLia INI v1.1\n");
		}

		#region Menu GOB
		static void WriteMenuGob()
		{
			DSGobFile oGob = new DSGobFile();

			// Only the key and pixel size of each entry matter here, since ImageTable fills every
			// image with the same flat gray.
			oGob.AddTable(ImageTable("DS Intro Metal BMP", 256, 128));
			oGob.AddTable(ImageTable("DS Intro Grey Fade BMP", 8, 8));
			oGob.AddTable(ImageTable(Game.m_cGOB_BACKGROUND_INTRO_TABLE, 64, 64));
			oGob.AddTable(ImageTable(Game.m_cGOB_BACKGROUND_WATERTILE_TABLE, 64, 64));
			oGob.AddTable(ImageTable(Game.m_cGOB_BACKGROUND_BLUECIRCUIT_TABLE, 64, 64));
			oGob.AddTable(ImageTable(Game.m_cGOB_MENUBORDER_UPPERLEFT_TABLE, 128, 84));
			oGob.AddTable(ImageTable(Game.m_cGOB_MENUBORDER_LOWERLEFT_TABLE, 16, 16));
			oGob.AddTable(ImageTable(Game.m_cGOB_MENUBORDER_UPPERRIGHT_TABLE, 16, 16));
			// Four 32-pixel button cells side by side: 128 by 63.
			oGob.AddTable(ImageTable(Game.m_cGOB_MENUBUTTONS_TABLE, 32 * 4, 63));
			oGob.Save(Path.Combine(m_sOutFolder, "Menu.gob"));
		}
		#endregion

		#region Game GOB
		static void WriteGameGob()
		{
			DSGobFile oGob = new DSGobFile();

			// The four data tables go in before the graphics and sounds; each is built complete
			// before AddTable receives it.
			oGob.AddTable(BuildingStats());
			oGob.AddTable(TerrainStats());
			oGob.AddTable(Campaign());
			oGob.AddTable(FormsFile());

			// Terrain sheets: 32 tiles of 62x32 in a row, the palette icons below them.
			oGob.AddTable(ImageTable(Game.m_cGOB_FLATTILEIMG_A_TABLE, 32 * 62, 64));
			oGob.AddTable(ImageTable(Game.m_cGOB_FLATTILEIMG_B_TABLE, 32 * 62, 64));
			// Building sheets: 32 columns of 62x48 cells at a 63x49 pitch; rows 0-3 rubble, 4-7
			// frames and arrow directions.
			oGob.AddTable(ImageTable(Game.m_cGOB_BUILDINGIMAGE_A_TABLE, 32 * 63 + 1, 8 * 49 + 1));
			// Worked size for both building sheets: 32 * 63 + 1 = 2017 wide and 8 * 49 + 1 = 393
			// high, the extra pixel closing the last pitch.
			oGob.AddTable(ImageTable(Game.m_cGOB_BUILDINGIMAGE_B_TABLE, 32 * 63 + 1, 8 * 49 + 1));
			// Marines: 8 directions per graphic type, 33x37 at a 34x38 pitch, tint layer 190 down.
			oGob.AddTable(ImageTable(Game.m_cGOB_METALMARINE_TABLE, 2 * 8 * 34 + 1, 380));
			oGob.AddTable(ImageTable(Game.m_cGOB_SHIP_TABLE, 64, 64));
			oGob.AddTable(ImageTable(Game.m_cGOB_MISSLEIMG_TABLE, 32, 64));
			oGob.AddTable(ImageTable(Game.m_cGOB_AAFIREIMG_TABLE, 16, 16));
			// Effect sheets follow one pattern: cell width plus 2 across, and frame count times
			// pitch plus 1 down, e.g. smoke 3 * 31 + 1 = 94 high and anti-matter up 4 * 137 + 1 =
			// 549 high.
			oGob.AddTable(ImageTable(Game.m_cGOB_SMOKEPARTICLES_TABLE, Game.m_cSQRW_SMOKE + 2, 3 * 31 + 1));
			oGob.AddTable(ImageTable(Game.m_cGOB_ANTIMATERIMGUP_TABLE, Game.m_cSQRW_ANTIMATTER + 2, 4 * 137 + 1));
			oGob.AddTable(ImageTable(Game.m_cGOB_ANTIMATERIMGDOWN_TABLE, Game.m_cSQRW_ANTIMATTERDOWN, Game.m_cSQRH_ANTIMATTERDOWN));
			// The width constants are cast to int because Bitmap needs int sizes; heights are 4 *
			// 128 + 1 = 513, 7 * 63 + 1 = 442 and 12 * 85 + 1 = 1021.
			oGob.AddTable(ImageTable(Game.m_cGOB_BLDEXPLOSIONS_TABLE, (int)Game.m_cSQRW_BLDEXPLO + 2, 4 * 128 + 1));
			oGob.AddTable(ImageTable(Game.m_cGOB_MMEXPLOSIONS_TABLE, (int)Game.m_cSQRW_MMEXPLO + 2, 7 * 63 + 1));
			oGob.AddTable(ImageTable(Game.m_cGOB_AAEXPLOSIONS_TABLE, (int)Game.m_cSQRW_AAEXPLO + 2, 12 * 85 + 1));
			oGob.AddTable(ImageTable(Game.m_cGOB_MMLAUNCHBAR_TABLE, 25, 38));
			oGob.AddTable(ImageTable(Game.m_cGOB_TEAMBORDER_TABLE, 16, 16));
			oGob.AddTable(ImageTable(Game.m_cGOB_BULLETPOINT_TABLE, 17, 17));
			// A literal key rather than a Game constant; the 8x8 size is arbitrary since the image
			// is blank.
			oGob.AddTable(ImageTable("Blue", 8, 8));
			// Sixteen border pieces, eight for each of the two border styles, all 16x16 tiles.
			foreach (string sKey in new string[] { Game.m_cGOB_BAISHBORDER_UPPERLEFT_TABLE, Game.m_cGOB_BAISHBORDER_UPPERMIDDLE_TABLE, Game.m_cGOB_BAISHBORDER_UPPERRIGHT_TABLE, Game.m_cGOB_BAISHBORDER_MIDDLELEFT_TABLE, Game.m_cGOB_BAISHBORDER_MIDDLERIGHT_TABLE, Game.m_cGOB_BAISHBORDER_LOWERLEFT_TABLE, Game.m_cGOB_BAISHBORDER_LOWERMIDDLE_TABLE, Game.m_cGOB_BAISHBORDER_LOWERRIGHT_TABLE,
				Game.m_cGOB_GRAYBORDER_UPPERLEFT_TABLE, Game.m_cGOB_GRAYBORDER_UPPERMIDDLE_TABLE, Game.m_cGOB_GRAYBORDER_UPPERRIGHT_TABLE, Game.m_cGOB_GRAYBORDER_MIDDLELEFT_TABLE, Game.m_cGOB_GRAYBORDER_MIDDLERIGHT_TABLE, Game.m_cGOB_GRAYBORDER_LOWERLEFT_TABLE, Game.m_cGOB_GRAYBORDER_LOWERMIDDLE_TABLE, Game.m_cGOB_GRAYBORDER_LOWERRIGHT_TABLE })
			{
				oGob.AddTable(ImageTable(sKey, 16, 16));
			}

			// Fifteen single sound keys, each given its own silent WAV table.
			foreach (string sKey in new string[] { Game.m_cGOB_SOUND_EXPLOSION, Game.m_cGOB_SOUND_CLICK, Game.m_cGOB_SOUND_CANTBUILD, Game.m_cGOB_SOUND_AALAUNCH, Game.m_cGOB_SOUND_AAEXPLOSION, Game.m_cGOB_SOUND_MISLAUNCH, Game.m_cGOB_SOUND_BULLDOZE, Game.m_cGOB_SOUND_ANTIMATLAUNCH, Game.m_cGOB_SOUND_MMLAUNCH, Game.m_cGOB_SOUND_BASEPLACE, Game.m_cGOB_SOUND_TYPING, Game.m_cGOB_SOUND_CHEATING, Game.m_cGOB_SOUND_WALKONMINES, Game.m_cGOB_SOUND_TIPOPEN, Game.m_cGOB_SOUND_TIPCLOSE })
				oGob.AddTable(SoundTable(sKey));
			// These two constants are collections of keys, so every entry gets a separate sound
			// table.
			foreach (string sKey in Game.m_cGOB_SOUND_CONSTRUCTION)
				oGob.AddTable(SoundTable(sKey));
			foreach (string sKey in Game.m_cGOB_SOUND_MMFIRING)
				oGob.AddTable(SoundTable(sKey));

			oGob.Save(Path.Combine(m_sOutFolder, "MetalMarines.gob"));
		}

		/// <summary>
		/// aColumns must alternate column name (string) and column Type; a wrong element type
		/// throws InvalidCastException, and an odd count runs past the end of the array.
		/// </summary>
		static DSGobTable DataTable(string sName, params object[] aColumns)
		{
			DSGobTable oTable = new DSGobTable();

			oTable.TableName = sName;
			oTable.TableType = enumTableType.DataTable;
			for (int i = 0; i < aColumns.Length; i += 2)
				oTable.AddColumn((string)aColumns[i], (Type)aColumns[i + 1]);
			return oTable;
		}

		/// <summary>
		/// Row n is building key n. The column types are the ones the game unboxes. Empty cells
		/// mean "not this kind of building"; Game.GetBldStat reads them as null.
		/// </summary>
		static DSGobTable BuildingStats()
		{
			// Short aliases keep the column list readable; the values set below must match, e.g.
			// 14L for long columns, 3 for the int range columns and 1.0 for double columns.
			Type S = typeof(string), L = typeof(long), D = typeof(double), B = typeof(bool), I = typeof(int);
			DSGobTable oTable = DataTable(Game.m_cGOB_BLDSTATS_TABLE,
				Game.m_cGOB_BLDSTATS_BLDKEY_CLMN, L, Game.m_cGOB_BLDSTATS_NAME_CLMN, S, Game.m_cGOB_BLDSTATS_TOOLTIP_CLMN, S,
				Game.m_cGOB_BLDSTATS_CANBEBUILT_CLMN, B, Game.m_cGOB_BLDSTATS_SHOWINMAPEDITOR_CLMN, B, Game.m_cGOB_BLDSTATS_COST_CLMN, L,
				Game.m_cGOB_BLDSTATS_BLDTIME_CLMN, D, Game.m_cGOB_BLDSTATS_STRENGTH_CLMN, D, Game.m_cGOB_BLDSTATS_DIR0GRAPHICINDX_CLMN, L,
				Game.m_cGOB_BLDSTATS_DIR1GRAPHICINDX_CLMN, L, Game.m_cGOB_BLDSTATS_DIR2GRAPHICINDX_CLMN, L, Game.m_cGOB_BLDSTATS_DIR3GRAPHICINDX_CLMN, L,
				Game.m_cGOB_BLDSTATS_ANIMNUMCELLS_CLMN, L, Game.m_cGOB_BLDSTATS_ANIMCELLDELAY_CLMN, D,
				Game.m_cGOB_BLDSTATS_BLDINCOME_CLMN, D, Game.m_cGOB_BLDSTATS_MONEYINCOME_CLMN, D, Game.m_cGOB_BLDSTATS_FUELINCOM_CLMN, D,
				Game.m_cGOB_BLDSTATS_FIRESMISSLES_CLMN, B, Game.m_cGOB_BLDSTATS_FIRESANTIMATTER, B, Game.m_cGOB_BLDSTATS_FIRESMM_CLMN, B, Game.m_cGOB_BLDSTATS_FIRESAA_CLMN, B,
				Game.m_cGOB_BLDSTATS_NUMSHOTS_CLMN, L, Game.m_cGOB_BLDSTATS_EXPLOSIONRADIUS, L, Game.m_cGOB_BLDSTATS_OFFENSIVE_CLMN, D,
				Game.m_cGOB_BLDSTATS_FUELTOFIRE_CLMN, D, Game.m_cGOB_BLDSTATS_RECHARGEPRCNT_CLMN, D, Game.m_cGOB_BLDSTATS_EMPTYGRAPHIC_CLMN, L,
				Game.m_cGOB_BLDSTATS_MMOFFENSE_CLMN, D, Game.m_cGOB_BLDSTATS_MMSTRENGTH_CLMN, D, Game.m_cGOB_BLDSTATS_MMGRAPHICINDEX_CLMN, L,
				Game.m_cGOB_BLDSTATS_MMOFFENSERANGE_CLMN, I, Game.m_cGOB_BLDSTATS_MMOFFENSEFIRESONCEPERROUNDONLY_CLMN, B, Game.m_cGOB_BLDSTATS_REPLACECOST_CLMN, L,
				Game.m_cGOB_BLDSTATS_AARANGE_CLMN, I, Game.m_cGOB_BLDSTATS_AABASEBOOST_CLMN, D, Game.m_cGOB_BLDSTATS_AALOSSPERSQUARE_CLMN, D, Game.m_cGOB_BLDSTATS_RADAREFFECT_CLMN, D,
				Game.m_cGOB_BLDSTATS_UPGRADETO_CLMN, L, Game.m_cGOB_BLDSTATS_BUILDUPCOST_CLMN, L,
				Game.m_cGOB_BLDSTATS_CANCAMO_CLMN, B, Game.m_cGOB_BLDSTATS_CANBECAMOD_CLMN, B, Game.m_cGOB_BLDSTATS_ISARROW_CLMN, B,
				Game.m_cGOB_BLDSTATS_AIATTACKS_CLMN, B, Game.m_cGOB_BLDSTATS_INVISIBLE_CLMN, B, Game.m_cGOB_BLDSTATS_VISIBLEINFOW_CLMN, B, Game.m_cGOB_BLDSTATS_CANROTTONOTHING_CLMN, B,
				Game.m_cGOB_BLDSTATS_GT1SQR_PRNTBLDKEY_CLMN, L, Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAX_CLMN, L, Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAY_CLMN, L);

			// Each line writes a row's defaults through Building, and the chained Set calls then
			// fill extra columns; Power Plant upgrades to key 14, the Mk II row below, for 60
			// credits.
			Building(oTable, 0, "Power Plant", "Earns 1 credit a second.", true, 40, 10, 30).Set(Game.m_cGOB_BLDSTATS_MONEYINCOME_CLMN, 1.0).Set(Game.m_cGOB_BLDSTATS_UPGRADETO_CLMN, 14L).Set(Game.m_cGOB_BLDSTATS_BUILDUPCOST_CLMN, 60L);
			Building(oTable, 1, "Oil Rig", "Pumps 1 fuel a second.", true, 40, 10, 30).Set(Game.m_cGOB_BLDSTATS_FUELINCOM_CLMN, 1.0);
			Building(oTable, 2, "Construction Yard", "Everything on the island is built half again as fast.", true, 60, 12, 40).Set(Game.m_cGOB_BLDSTATS_BLDINCOME_CLMN, 0.5);
			// Weapon adds fuel 10 per shot and 10% recharge per second; the empty graphic points
			// back to column 3, its own, and the upgrade goes to key 19.
			Weapon(Building(oTable, 3, "Missile Silo", "Drag onto an enemy square to fire a missile.", true, 80, 15, 40), 10, 10.0).Set(Game.m_cGOB_BLDSTATS_FIRESMISSLES_CLMN, true).Set(Game.m_cGOB_BLDSTATS_NUMSHOTS_CLMN, 1L).Set(Game.m_cGOB_BLDSTATS_EXPLOSIONRADIUS, 1L).Set(Game.m_cGOB_BLDSTATS_OFFENSIVE_CLMN, 20.0).Set(Game.m_cGOB_BLDSTATS_EMPTYGRAPHIC_CLMN, 3L).Set(Game.m_cGOB_BLDSTATS_UPGRADETO_CLMN, 19L).Set(Game.m_cGOB_BLDSTATS_BUILDUPCOST_CLMN, 80L);
			Building(oTable, 4, "Mine Field", "Cheap ground that landed marines must cross.", true, 10, 4, 10);
			Weapon(Building(oTable, 5, "Anti-Matter Launcher", "Fires an anti-matter bomb that no anti-air can stop.", true, 200, 25, 50), 40, 2.0).Set(Game.m_cGOB_BLDSTATS_FIRESANTIMATTER, true).Set(Game.m_cGOB_BLDSTATS_NUMSHOTS_CLMN, 1L).Set(Game.m_cGOB_BLDSTATS_EXPLOSIONRADIUS, 2L).Set(Game.m_cGOB_BLDSTATS_OFFENSIVE_CLMN, 50.0).Set(Game.m_cGOB_BLDSTATS_EMPTYGRAPHIC_CLMN, 5L);
			// Recharge 0 makes Weapon leave that cell empty; the empty graphic 7 is the "Empty
			// Metal Marine Launcher" row, and the range is an int literal because that column is
			// int.
			Weapon(Building(oTable, 6, "Metal Marine Launcher", "Drag onto an enemy island to land a ship of Metal Marines.", true, 100, 15, 50), 15, 0).Set(Game.m_cGOB_BLDSTATS_FIRESMM_CLMN, true).Set(Game.m_cGOB_BLDSTATS_MMOFFENSE_CLMN, 5.0).Set(Game.m_cGOB_BLDSTATS_MMSTRENGTH_CLMN, 50.0).Set(Game.m_cGOB_BLDSTATS_MMGRAPHICINDEX_CLMN, 0L).Set(Game.m_cGOB_BLDSTATS_EMPTYGRAPHIC_CLMN, 7L).Set(Game.m_cGOB_BLDSTATS_MMOFFENSERANGE_CLMN, 3).Set(Game.m_cGOB_BLDSTATS_REPLACECOST_CLMN, 30L);
			// Because Building copies bCanBeBuilt into the map editor column, rows passed false
			// are also hidden from the editor unless a later Set says otherwise.
			Building(oTable, 7, "Empty Metal Marine Launcher", "", false, 0, 0, 50);
			// Not passed through Weapon, so "AI Will Attack" stays false and fuel-to-fire stays
			// empty; its 20% recharge is set directly.
			Building(oTable, 8, "Anti-Air Gun", "Shoots down missiles and marine ships that pass within 4 squares.", true, 70, 12, 40).Set(Game.m_cGOB_BLDSTATS_FIRESAA_CLMN, true).Set(Game.m_cGOB_BLDSTATS_AARANGE_CLMN, 4).Set(Game.m_cGOB_BLDSTATS_NUMSHOTS_CLMN, 2L).Set(Game.m_cGOB_BLDSTATS_AABASEBOOST_CLMN, 0.6).Set(Game.m_cGOB_BLDSTATS_AALOSSPERSQUARE_CLMN, 0.05).Set(Game.m_cGOB_BLDSTATS_RECHARGEPRCNT_CLMN, 20.0).Set(Game.m_cGOB_BLDSTATS_EMPTYGRAPHIC_CLMN, 8L);
			Building(oTable, 9, "Radar", "Makes every anti-air gun on the island more accurate. Build up to hide it under camouflage.", true, 50, 10, 20).Set(Game.m_cGOB_BLDSTATS_RADAREFFECT_CLMN, 0.1).Set(Game.m_cGOB_BLDSTATS_UPGRADETO_CLMN, 13L).Set(Game.m_cGOB_BLDSTATS_BUILDUPCOST_CLMN, 30L);
			// Two-square building: this row names itself (key 10) as parent at offset 0,0, and row
			// 12 names key 10 at offset 1,0.
			Building(oTable, 10, "Headquarters", "Two squares wide. Earns 2 credits a second.", true, 150, 20, 80).Set(Game.m_cGOB_BLDSTATS_MONEYINCOME_CLMN, 2.0).Set(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTBLDKEY_CLMN, 10L).Set(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAX_CLMN, 0L).Set(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAY_CLMN, 0L);
			// Not buildable, yet shown in the editor: this Set targets the same cell Building just
			// filled with false.
			Building(oTable, 11, "Base", "Lose every base and you lose the island.", false, 0, 5, 100).Set(Game.m_cGOB_BLDSTATS_SHOWINMAPEDITOR_CLMN, true).Set(Game.m_cGOB_BLDSTATS_MONEYINCOME_CLMN, 1.0).Set(Game.m_cGOB_BLDSTATS_FUELINCOM_CLMN, 0.5);
			Building(oTable, 12, "Headquarters (East Wing)", "", false, 0, 20, 80).Set(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTBLDKEY_CLMN, 10L).Set(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAX_CLMN, 1L).Set(Game.m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAY_CLMN, 0L);
			Building(oTable, 13, "Camouflage Net", "Hides the building under it until the net is destroyed.", false, 0, 8, 20).Set(Game.m_cGOB_BLDSTATS_CANCAMO_CLMN, true);
			Building(oTable, 14, "Power Plant Mk II", "Earns 2.5 credits a second.", false, 0, 10, 40).Set(Game.m_cGOB_BLDSTATS_MONEYINCOME_CLMN, 2.5);
			Building(oTable, 15, "Under Construction", "", false, 0, 0, 5);
			Building(oTable, 16, "Arrow", "Marks the way the island faces.", false, 0, 0, 1).Set(Game.m_cGOB_BLDSTATS_ISARROW_CLMN, true).Set(Game.m_cGOB_BLDSTATS_SHOWINMAPEDITOR_CLMN, true);
			Building(oTable, 17, "Stealth Bunker", "Strong, and unseen on other players' maps.", true, 90, 15, 60).Set(Game.m_cGOB_BLDSTATS_INVISIBLE_CLMN, true);
			Building(oTable, 18, "Wall", "Cheap and sturdy.", true, 20, 5, 80);
			Weapon(Building(oTable, 19, "Missile Silo Mk II", "Fires two missiles at once.", false, 0, 15, 50), 15, 10.0).Set(Game.m_cGOB_BLDSTATS_FIRESMISSLES_CLMN, true).Set(Game.m_cGOB_BLDSTATS_NUMSHOTS_CLMN, 2L).Set(Game.m_cGOB_BLDSTATS_EXPLOSIONRADIUS, 1L).Set(Game.m_cGOB_BLDSTATS_OFFENSIVE_CLMN, 20.0).Set(Game.m_cGOB_BLDSTATS_EMPTYGRAPHIC_CLMN, 19L);
			Building(oTable, 20, "Under Construction 2", "", false, 0, 0, 5);
			Building(oTable, 21, "Under Construction 3", "", false, 0, 0, 5);
			return oTable;
		}

		/// <summary>
		/// Sets the columns every building has. Its image is the column of its key on sheet A.
		/// </summary>
		static RowSetter Building(DSGobTable oTable, long nKey, string sName, string sTooltip, bool bCanBeBuilt, long nCost, double nBuildTime, double nStrength)
		{
			// The row index is the key itself, so building key n always lands in row n.
			RowSetter oRow = new RowSetter(oTable, nKey);

			// Defaults for every building. Direction 1 to 3 graphics, shot counts, ranges, upgrade
			// and parent columns stay empty unless the caller sets them, and "can rotate to
			// nothing" is true for all.
			oRow.Set(Game.m_cGOB_BLDSTATS_BLDKEY_CLMN, nKey).Set(Game.m_cGOB_BLDSTATS_NAME_CLMN, sName).Set(Game.m_cGOB_BLDSTATS_TOOLTIP_CLMN, sTooltip)
				.Set(Game.m_cGOB_BLDSTATS_CANBEBUILT_CLMN, bCanBeBuilt).Set(Game.m_cGOB_BLDSTATS_SHOWINMAPEDITOR_CLMN, bCanBeBuilt).Set(Game.m_cGOB_BLDSTATS_COST_CLMN, nCost)
				.Set(Game.m_cGOB_BLDSTATS_BLDTIME_CLMN, nBuildTime).Set(Game.m_cGOB_BLDSTATS_STRENGTH_CLMN, nStrength).Set(Game.m_cGOB_BLDSTATS_DIR0GRAPHICINDX_CLMN, nKey)
				.Set(Game.m_cGOB_BLDSTATS_ANIMNUMCELLS_CLMN, 1L).Set(Game.m_cGOB_BLDSTATS_ANIMCELLDELAY_CLMN, 0.5)
				.Set(Game.m_cGOB_BLDSTATS_BLDINCOME_CLMN, 0.0).Set(Game.m_cGOB_BLDSTATS_MONEYINCOME_CLMN, 0.0).Set(Game.m_cGOB_BLDSTATS_FUELINCOM_CLMN, 0.0)
				.Set(Game.m_cGOB_BLDSTATS_FIRESMISSLES_CLMN, false).Set(Game.m_cGOB_BLDSTATS_FIRESANTIMATTER, false).Set(Game.m_cGOB_BLDSTATS_FIRESMM_CLMN, false).Set(Game.m_cGOB_BLDSTATS_FIRESAA_CLMN, false)
				.Set(Game.m_cGOB_BLDSTATS_MMSTRENGTH_CLMN, 0.0).Set(Game.m_cGOB_BLDSTATS_MMOFFENSEFIRESONCEPERROUNDONLY_CLMN, false)
				.Set(Game.m_cGOB_BLDSTATS_CANCAMO_CLMN, false).Set(Game.m_cGOB_BLDSTATS_CANBECAMOD_CLMN, false).Set(Game.m_cGOB_BLDSTATS_ISARROW_CLMN, false)
				.Set(Game.m_cGOB_BLDSTATS_AIATTACKS_CLMN, false).Set(Game.m_cGOB_BLDSTATS_INVISIBLE_CLMN, false).Set(Game.m_cGOB_BLDSTATS_VISIBLEINFOW_CLMN, false).Set(Game.m_cGOB_BLDSTATS_CANROTTONOTHING_CLMN, true);
			return oRow;
		}

		/// <summary>
		/// A building that fires: selectable and draggable ("AI Will Attack"), with fuel per shot
		/// and rearming speed (none for one that only its returning marines or the popup re-arm).
		/// </summary>
		static RowSetter Weapon(RowSetter oRow, double nFuelToFire, double nRechargePercentPerSecond)
		{
			// Marks the building as one the AI can target and sets the fuel cost per shot.
			oRow.Set(Game.m_cGOB_BLDSTATS_AIATTACKS_CLMN, true).Set(Game.m_cGOB_BLDSTATS_FUELTOFIRE_CLMN, nFuelToFire);
			// A recharge of zero or less leaves that cell empty rather than writing 0.
			return nRechargePercentPerSecond > 0 ? oRow.Set(Game.m_cGOB_BLDSTATS_RECHARGEPRCNT_CLMN, nRechargePercentPerSecond) : oRow;
		}

		/// <summary>
		/// Binds one table and one row so each Set writes a single cell via SetData and returns
		/// itself for chaining; it stores no values of its own.
		/// </summary>
		class RowSetter
		{
			DSGobTable m_oTable;
			long m_nRow;

			public RowSetter(DSGobTable oTable, long nRow)
			{
				m_oTable = oTable;
				m_nRow = nRow;
			}

			public RowSetter Set(string sColumn, object oValue)
			{
				m_oTable.SetData(sColumn, m_nRow, oValue);
				return this;
			}
		}

		/// <summary>
		/// Row n is terrain key n; the graphic is the sheet column of the same number. 14 is the
		/// default land, 1 and 2 are water (cannot be damaged, so no marines land there), 0 is the
		/// debug grid.
		/// </summary>
		static DSGobTable TerrainStats()
		{
			// The direction 0 graphic column is int while the key is long, so the loop writes n
			// for one and (long)n for the other; directions 1 to 3 are never filled.
			DSGobTable oTable = DataTable(Game.m_cGOB_TRNSTATS_TABLE,
				Game.m_cGOB_TRNSTATS_TERRAINKEY_CLMN, typeof(long), Game.m_cGOB_TRNSTATS_GRAPHICINDEX_DIR0_CLMN, typeof(int),
				Game.m_cGOB_TRNSTATS_GRAPHICINDEX_DIR1_CLMN, typeof(long), Game.m_cGOB_TRNSTATS_GRAPHICINDEX_DIR2_CLMN, typeof(long), Game.m_cGOB_TRNSTATS_GRAPHICINDEX_DIR3_CLMN, typeof(long),
				Game.m_cGOB_TRNSTATS_CANBEBUILTON_CLMN, typeof(bool), Game.m_cGOB_TRNSTATS_CANBEDAMAGED_CLMN, typeof(bool));
			bool bWater = false;
			bool bBuildable = false;

			// Sixteen terrain rows, keys 0 through 15.
			for (int n = 0; n <= 15; n++)
			{
				// Worked cases: 0 is neither water nor buildable but damageable; 1 and 2 are
				// water, neither buildable nor damageable; 3 is buildable; 4 is damageable but not
				// buildable; 5 to 15 are buildable.
				bWater = n == 1 || n == 2;
				bBuildable = n >= 3 && n != 4;
				new RowSetter(oTable, n).Set(Game.m_cGOB_TRNSTATS_TERRAINKEY_CLMN, (long)n).Set(Game.m_cGOB_TRNSTATS_GRAPHICINDEX_DIR0_CLMN, n)
					.Set(Game.m_cGOB_TRNSTATS_CANBEBUILTON_CLMN, bBuildable).Set(Game.m_cGOB_TRNSTATS_CANBEDAMAGED_CLMN, bWater == false);
			}
			return oTable;
		}

		/// <summary>
		/// Row n is level n+1. "AI Level" runs 1 (Noob) to 5 (Obscene), as AI.cs numbers them.
		/// </summary>
		static DSGobTable Campaign()
		{
			// Island names in these rows must match the names WriteCampaignIslands saves, or a
			// level names an island the file lacks.
			DSGobTable oTable = DataTable(Game.m_cGOB_CAMPAIGN_TABLE,
				Game.m_cGOB_CMPGSTATS_LEVELID_CLMN, typeof(long), Game.m_cGOB_CMPGSTATS_PLAYERISLANDNAME_CLMN, typeof(string),
				Game.m_cGOB_CMPGSTATS_COMPISLANDNAME_CLMN, typeof(string), Game.m_cGOB_CMPGSTATS_AILEVEL_CLMN, typeof(long), Game.m_cGOB_CMPGSTATS_AINAME_CLMN, typeof(string));

			// Row 0 holds level id 1, so level ids run one ahead of row numbers.
			new RowSetter(oTable, 0).Set(Game.m_cGOB_CMPGSTATS_LEVELID_CLMN, 1L).Set(Game.m_cGOB_CMPGSTATS_PLAYERISLANDNAME_CLMN, "Home Isle")
				.Set(Game.m_cGOB_CMPGSTATS_COMPISLANDNAME_CLMN, "Rust Atoll").Set(Game.m_cGOB_CMPGSTATS_AILEVEL_CLMN, 1L).Set(Game.m_cGOB_CMPGSTATS_AINAME_CLMN, "Admiral Rust");
			new RowSetter(oTable, 1).Set(Game.m_cGOB_CMPGSTATS_LEVELID_CLMN, 2L).Set(Game.m_cGOB_CMPGSTATS_PLAYERISLANDNAME_CLMN, "Home Isle")
				.Set(Game.m_cGOB_CMPGSTATS_COMPISLANDNAME_CLMN, "Iron Reef").Set(Game.m_cGOB_CMPGSTATS_AILEVEL_CLMN, 2L).Set(Game.m_cGOB_CMPGSTATS_AINAME_CLMN, "Commodore Cog");
			return oTable;
		}
		#endregion

		#region Form designs
		/// <summary>
		/// "Form Name" and "Form Data" (DSForm.Serialize) for the team screen (frmTeam, whose
		/// controls MMTeamForm looks up by name), creating a team (frmNewTeam) and giving resources
		/// (frmGiveResources).
		/// </summary>
		static DSGobTable FormsFile()
		{
			// One row per form, holding its name and its serialized design text.
			DSGobTable oTable = DataTable(Game.m_cGOB_FORMS_TABLE, "Form Name", typeof(string), "Form Data", typeof(string));
			DSForm oForm = null;
			// Post-incremented after each AddForm, so the three forms fill rows 0, 1 and 2.
			long nRow = 0;

			oForm = NewForm(Game.m_cFRM_TEAM, 480, 360);
			// MMTeamForm draws and hit-tests its team list below form Y 90 and right of X 120, so the
			// controls sit in the top rows and the unassigned players list in the left column.
			oForm.AddControl_ListBox("lstUnassignedPlayers", new Point(15, 95), new Vector2(100, 250), ListBoxStyle.SingleSelection);
			// The scroll bar shares the list's top and height, and its right edge at 445 + 15 =
			// 460 stays inside the 480-wide form.
			oForm.AddControl(new DSVertScrollBar(null, oForm), "scrVertScroll", new Point(445, 95), new Vector2(15, 250));
			// Buttons are 85 wide at a 90 pitch: X 15, 105, 195, 285, and Close at 375 ends the
			// first row.
			oForm.AddControl_Button("cmdJoin", new Point(15, 12), new Vector2(85, 22), "Join");
			oForm.AddControl_Button("cmdApprove", new Point(105, 12), new Vector2(85, 22), "Approve");
			oForm.AddControl_Button("cmdKick", new Point(195, 12), new Vector2(85, 22), "Kick");
			oForm.AddControl_Button("cmdLeaveTeam", new Point(285, 12), new Vector2(85, 22), "Leave");
			oForm.AddControl_Button("cmdCreateTeam", new Point(15, 38), new Vector2(85, 22), "Create");
			oForm.AddControl_Button("cmdDisbandTeam", new Point(105, 38), new Vector2(85, 22), "Disband");
			// Its 175 width spans two button cells plus the 5-pixel gap between them (85 + 5 +
			// 85).
			oForm.AddControl_Button("cmdGiveResources", new Point(195, 38), new Vector2(175, 22), "Give Resources");
			oForm.AddControl_Label("lblSharedGold", new Point(15, 64), new Vector2(110, 20), "Credits / min");
			oForm.AddControl_EditBox("txtSharedGold", new Point(125, 64), new Vector2(60, 20), "0");
			oForm.AddControl_Label("lblSharedFuel", new Point(195, 64), new Vector2(110, 20), "Fuel / min");
			// This third row ends at Y 84, above the 90 line the team list starts at.
			oForm.AddControl_EditBox("txtSharedFuel", new Point(305, 64), new Vector2(60, 20), "0");
			oForm.AddControl_Button("cmdClose2", new Point(375, 12), new Vector2(85, 22), "Close");
			AddForm(oTable, nRow++, oForm);

			oForm = NewForm(Game.m_cFRM_CREATETEAM, 300, 230);
			oForm.AddControl_Label("lblTeamName", new Point(20, 20), new Vector2(120, 20), "Team name");
			oForm.AddControl_EditBox("txtTeamName", new Point(150, 20), new Vector2(130, 20), "");
			oForm.AddControl_Label("lblMinCredits", new Point(20, 50), new Vector2(120, 20), "Min credits / min");
			oForm.AddControl_EditBox("txtMinCredits", new Point(150, 50), new Vector2(80, 20), "0");
			oForm.AddControl_Label("lblMinFuel", new Point(20, 80), new Vector2(120, 20), "Min fuel / min");
			oForm.AddControl_EditBox("txtMinFuel", new Point(150, 80), new Vector2(80, 20), "0");
			oForm.AddControl_CheckBox("chkSharedVision", new Point(20, 110), new Vector2(250, 20), "Shared vision");
			oForm.AddControl_CheckBox("chkMutualDepartures", new Point(20, 140), new Vector2(250, 20), "Leaving needs the leader's approval");
			// The buttons end at Y 185 + 22 = 207, inside the form's 230 height.
			oForm.AddControl_Button("cmdCreate", new Point(60, 185), new Vector2(80, 22), "Create");
			oForm.AddControl_Button("cmdCancel", new Point(160, 185), new Vector2(80, 22), "Cancel");
			AddForm(oTable, nRow++, oForm);

			oForm = NewForm(Game.m_cFRM_GIVERES, 300, 170);
			oForm.AddControl_Label("lblGiveCredits", new Point(20, 20), new Vector2(120, 20), "Credits to give");
			oForm.AddControl_EditBox("txtGiveCredits", new Point(150, 20), new Vector2(80, 20), "0");
			oForm.AddControl_Label("lblGiveFuel", new Point(20, 50), new Vector2(120, 20), "Fuel to give");
			oForm.AddControl_EditBox("txtGiveFuel", new Point(150, 50), new Vector2(80, 20), "0");
			oForm.AddControl_Button("cmdGive", new Point(60, 125), new Vector2(80, 22), "Give");
			// cmdCancel is reused from the previous form; control names only need to be unique
			// within one form.
			oForm.AddControl_Button("cmdCancel", new Point(160, 125), new Vector2(80, 22), "Cancel");
			AddForm(oTable, nRow++, oForm);

			return oTable;
		}

		/// <summary>
		/// Centers the form on a 1024x768 screen with integer division; e.g. the 480x360 team form
		/// lands at (272, 204) and a 300x230 form at (362, 269).
		/// </summary>
		static DSForm NewForm(string sName, int nWidth, int nHeight)
		{
			// Built without a parent, only to be serialized into the table.
			DSForm oForm = new DSForm(null);

			oForm.Name = sName;
			oForm.Size = new Vector2(nWidth, nHeight);
			oForm.Location = new Point((1024 - nWidth) / 2, (768 - nHeight) / 2);
			return oForm;
		}

		static void AddForm(DSGobTable oTable, long nRow, DSForm oForm)
		{
			// Name and design go into the same row so the form can be found by its name.
			new RowSetter(oTable, nRow).Set("Form Name", oForm.Name).Set("Form Data", oForm.Serialize());
		}
		#endregion

		#region Images and sounds
		/// <summary>
		/// The Bitmap and Graphics are disposed here, but the PNG stream is handed to the table
		/// through AddFile and kept open.
		/// </summary>
		static DSGobTable ImageTable(string sName, int nWidth, int nHeight)
		{
			DSGobTable oTable = new DSGobTable();
			MemoryStream oStream = new MemoryStream();

			using (Bitmap oBitmap = new Bitmap(nWidth, nHeight))
			{
				// Opaque mid-gray (96, 96, 96), so placeholder art stays visible on both dark and
				// light backgrounds; the Graphics is disposed before the bitmap is encoded.
				using (Graphics oGraphics = Graphics.FromImage(oBitmap))
					oGraphics.Clear(Color.FromArgb(96, 96, 96));
				oBitmap.Save(oStream, ImageFormat.Png);
			}
			oTable.TableName = sName;
			oTable.TableType = enumTableType.Graphic;
			// The file name is the table key plus ".png", matching the encoding used above.
			oTable.OriginalFileName = sName + ".png";
			oTable.AddFile(oStream);
			return oTable;
		}

		/// <summary>
		/// A tenth of a second of silence: 8 kHz, 8-bit mono PCM.
		/// </summary>
		static DSGobTable SoundTable(string sName)
		{
			DSGobTable oTable = new DSGobTable();
			MemoryStream oStream = new MemoryStream();
			BinaryWriter oWriter = new BinaryWriter(oStream);
			// 800 one-byte samples at 8000 per second gives 0.1 s.
			int nSamples = 800;

			// BinaryWriter writes these ASCII chars one byte each; the RIFF size is the 36 header
			// bytes after it plus the data, 36 + 800 = 836.
			oWriter.Write("RIFF".ToCharArray());
			oWriter.Write(36 + nSamples);
			oWriter.Write("WAVEfmt ".ToCharArray());
			// fmt chunk: 16 bytes long, format 1 (PCM), 1 channel, 8000 Hz, byte rate 8000 (8000 *
			// 1 channel * 1 byte), block align 1, 8 bits per sample.
			oWriter.Write(16);
			oWriter.Write((short)1);
			oWriter.Write((short)1);
			oWriter.Write(8000);
			oWriter.Write(8000);
			oWriter.Write((short)1);
			oWriter.Write((short)8);
			oWriter.Write("data".ToCharArray());
			oWriter.Write(nSamples);
			// 8-bit PCM is unsigned, so 128 is the midpoint, which is silence.
			for (int i = 0; i < nSamples; i++)
				oWriter.Write((byte)128);
			// Flush pushes any buffered bytes into the MemoryStream before it is handed over; the
			// writer is not disposed, so the stream stays open.
			oWriter.Flush();

			oTable.TableName = sName;
			oTable.TableType = enumTableType.Sound;
			oTable.OriginalFileName = sName + ".wav";
			oTable.AddFile(oStream);
			return oTable;
		}
		#endregion

		#region Campaign islands
		/// <summary>
		/// The islands the "Campaign" rows name, in the island file format (one Island.Serialize
		/// record per line). Each is ringed by water, with a little rock and sand.
		/// </summary>
		static void WriteCampaignIslands()
		{
			// A Game instance is needed only because Island's constructor takes one.
			Game oGame = new Game();
			// Keyed by island name; these names must match the names the Campaign table uses.
			DSSortedList oIslands = new DSSortedList();

			oIslands.Add("Home Isle", NewIsland(oGame, "Home Isle", 16, 16, enumIslandDirection.FacingNorthEast, 300, 100));
			oIslands.Add("Rust Atoll", NewIsland(oGame, "Rust Atoll", 14, 14, enumIslandDirection.FacingSouthWest, 300, 100));
			oIslands.Add("Iron Reef", NewIsland(oGame, "Iron Reef", 18, 16, enumIslandDirection.FacingSouthWest, 400, 150));
			Island.SaveIslandFile(Path.Combine(m_sOutFolder, "Campaign.islands"), oIslands);
		}

		static Island NewIsland(Game oGame, string sName, int nWidth, int nHeight, long nDirection, double nCredits, double nFuel)
		{
			Island oIsland = new Island(oGame);
			Square oSquare = null;

			oIsland.Name = sName;
			// The size must be set before GetSquare is used below.
			oIsland.SetSize(nWidth, nHeight);
			oIsland.Direction = nDirection;
			oIsland.Credits = nCredits;
			oIsland.Fuel = nFuel;
			oIsland.MaxBasesToPlace = 3;
			// The outer ring becomes type 1, water in the terrain table, and the next ring type 3;
			// the outer test runs first, so corners and edges stay water. Interior squares where
			// (7x + 3y + name length) % 17 == 0 become type 4, e.g. on "Home Isle" (length 9)
			// square (3, 7): 21 + 21 + 9 = 51 = 3 * 17. All other squares keep the type Island
			// gives them.
			for (int x = 0; x < nWidth; x++)
			{
				for (int y = 0; y < nHeight; y++)
				{
					oSquare = oIsland.GetSquare(x, y);
					if (x == 0 || y == 0 || x == nWidth - 1 || y == nHeight - 1)
						oSquare.SquareType = 1;
					else if (x == 1 || y == 1 || x == nWidth - 2 || y == nHeight - 2)
						oSquare.SquareType = 3;
					else if ((x * 7 + y * 3 + sName.Length) % 17 == 0)
						oSquare.SquareType = 4;
				}
			}
			return oIsland;
		}
		#endregion
	}
}
