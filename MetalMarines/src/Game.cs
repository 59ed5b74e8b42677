/*
 * Holds the state of one match, with islands, missile attacks, metal marine attacks, explosions
 * and AIs in keyed sorted lists, and the static table, column, texture and sound names used to
 * read the loaded gob file. Advance moves islands, AIs, attacks and explosions forward and settles
 * impacts, and Render2DAfterForms draws missiles, ships, AA shots, smoke and explosions at screen
 * points taken from the island forms. Attacks start through AddMissleAttacks or
 * AttackWithMetalMarine, which check and pay fuel from the island and its approved teammates and
 * plan the AA fire against the attack before it flies. Static helpers cut sprite cells and convert
 * between squares and pixels on a staggered grid whose odd columns sit half a row lower. App,
 * GameEngine and GobFile have to be assigned before Advance or rendering runs, and Serialize and
 * DeSerialize carry the debug flags and islands as one separated string.
 */
namespace MetalMarines
{
	using System;
	using System.Drawing;
	using Microsoft.DirectX;
	
	using IxtaLia;
	using System.Windows.Forms;
	
	public partial class Game
	{
		/// <summary>
		/// Table and column names below are keys into the loaded gob file through
		/// GobFile.FindValue, so each string has to match the data file's spelling exactly,
		/// including forms such as "Missles". Campaign rows are read by GetCmpgnStat using the
		/// level ID minus one.
		/// </summary>
		public static string m_cGOB_CAMPAIGN_TABLE = "Campaign";

			/// <summary>
			/// Columns of the Campaign table, passed as sColumnName to GetCmpgnStat.
			/// </summary>
			public static string m_cGOB_CMPGSTATS_LEVELID_CLMN = "LevelID";
			public static string m_cGOB_CMPGSTATS_PLAYERISLANDNAME_CLMN = "Player Island Name";
			public static string m_cGOB_CMPGSTATS_COMPISLANDNAME_CLMN = "Computer Island Name";
			public static string m_cGOB_CMPGSTATS_AILEVEL_CLMN = "AI Level";
			public static string m_cGOB_CMPGSTATS_AINAME_CLMN = "AI Name";

		/// <summary>
		/// Rows of this table are looked up by building key in GetBldStat; each column name below
		/// selects one value from that row, returned as an object that callers convert themselves.
		/// </summary>
		public static string m_cGOB_BLDSTATS_TABLE = "Building Stats";

			public static string m_cGOB_BLDSTATS_NAME_CLMN = "Name";
			public static string m_cGOB_BLDSTATS_FIRESMISSLES_CLMN = "Fires Missles";
			public static string m_cGOB_BLDSTATS_BLDKEY_CLMN = "Building Key";
			/// <summary>
			/// Read by both CalculateAAFire methods as the number of shots each AA square fires at
			/// an incoming attack.
			/// </summary>
			public static string m_cGOB_BLDSTATS_NUMSHOTS_CLMN = "Number of Shots";
			public static string m_cGOB_BLDSTATS_FIRESAA_CLMN = "Fires AA";
			public static string m_cGOB_BLDSTATS_RECHARGEPRCNT_CLMN = "Recharge Percent Per Sec";
			public static string m_cGOB_BLDSTATS_EMPTYGRAPHIC_CLMN = "Empty Graphic Building Key";
			/// <summary>
			/// Graphic index read by GetSrcRectForBuildingByBuildingKey; indices of 32 and up are
			/// cut from the second building image.
			/// </summary>
			public static string m_cGOB_BLDSTATS_DIR0GRAPHICINDX_CLMN = "Image Index";
			public static string m_cGOB_BLDSTATS_DIR1GRAPHICINDX_CLMN = "Dir 1 Building";
			public static string m_cGOB_BLDSTATS_DIR2GRAPHICINDX_CLMN = "Dir 2 Building";
			public static string m_cGOB_BLDSTATS_DIR3GRAPHICINDX_CLMN = "Dir 3 Building";
			/// <summary>
			/// Read by GetPriceOfBuilding through Convert.ToInt64.
			/// </summary>
			public static string m_cGOB_BLDSTATS_COST_CLMN = "Build Cost";
			public static string m_cGOB_BLDSTATS_CANCAMO_CLMN = "Can Camo Base";
			public static string m_cGOB_BLDSTATS_CANBECAMOD_CLMN = "Can Be Camoed";
			public static string m_cGOB_BLDSTATS_BLDTIME_CLMN = "Build Time";
			public static string m_cGOB_BLDSTATS_BLDINCOME_CLMN = "Build Income";
			public static string m_cGOB_BLDSTATS_MONEYINCOME_CLMN = "Money Income";
			public static string m_cGOB_BLDSTATS_FUELINCOM_CLMN	 = "Fuel Income";
			public static string m_cGOB_BLDSTATS_FIRESMM_CLMN = "Fires MM";
			/// <summary>
			/// Fuel charged by AddMissleAttacks and AttackWithMetalMarine once per launch, whatever
			/// the number of missiles in the volley.
			/// </summary>
			public static string m_cGOB_BLDSTATS_FUELTOFIRE_CLMN = "Fuel To Fire";
			public static string m_cGOB_BLDSTATS_STRENGTH_CLMN = "Strength";
			/// <summary>
			/// AddMissleAttacks divides this value evenly among the missiles of one volley.
			/// </summary>
			public static string m_cGOB_BLDSTATS_OFFENSIVE_CLMN = "OffensivePower";
			public static string m_cGOB_BLDSTATS_ANIMNUMCELLS_CLMN = "NumberAnimCells";
			public static string m_cGOB_BLDSTATS_ANIMCELLDELAY_CLMN = "AnimationCellDelay";
			public static string m_cGOB_BLDSTATS_MMOFFENSE_CLMN = "MMOffense";
			public static string m_cGOB_BLDSTATS_MMOFFENSERANGE_CLMN = "Offensive Square Range";
			public static string m_cGOB_BLDSTATS_MMSTRENGTH_CLMN = "MMStrength";
			/// <summary>
			/// Stored on the MMAttack as MMGraphicType, which GetSrcRectForMetalMarine uses to pick
			/// a block of eight direction columns.
			/// </summary>
			public static string m_cGOB_BLDSTATS_MMGRAPHICINDEX_CLMN = "MM Graphic Index";
			public static string m_cGOB_BLDSTATS_INVISIBLE_CLMN = "Invisible To Others";
			public static string m_cGOB_BLDSTATS_UPGRADETO_CLMN = "BuiltUpTo";
			public static string m_cGOB_BLDSTATS_BUILDUPCOST_CLMN = "BuildUpCost";
			public static string m_cGOB_BLDSTATS_REPLACECOST_CLMN = "Replacement Cost";
			public static string m_cGOB_BLDSTATS_CANBEBUILT_CLMN = "Can Be Built";
			public static string m_cGOB_BLDSTATS_SHOWINMAPEDITOR_CLMN = "Show In MapEditor";
			public static string m_cGOB_BLDSTATS_ISARROW_CLMN = "Is Arrow";
			public static string m_cGOB_BLDSTATS_AIATTACKS_CLMN = "AI Will Attack";
			public static string m_cGOB_BLDSTATS_VISIBLEINFOW_CLMN = "Visible Through FOW";
			public static string m_cGOB_BLDSTATS_CANROTTONOTHING_CLMN = "Can Rot To Nothing";
			public static string m_cGOB_BLDSTATS_MMOFFENSEFIRESONCEPERROUNDONLY_CLMN = "MM Offense Fires Only Once Per Round";
			public static string m_cGOB_BLDSTATS_TOOLTIP_CLMN = "Tooltip";
			/// <summary>
			/// ChanceAAFireWillHit compares this both with the square distance to the target and
			/// with the rounded side offset of the target.
			/// </summary>
			public static string m_cGOB_BLDSTATS_AARANGE_CLMN = "AA Range";
			public static string m_cGOB_BLDSTATS_AABASEBOOST_CLMN = "AA Base Boost";
			public static string m_cGOB_BLDSTATS_AALOSSPERSQUARE_CLMN = "AA Loss Per Square";
			public static string m_cGOB_BLDSTATS_RADAREFFECT_CLMN = "Radar Effect";
			public static string m_cGOB_BLDSTATS_GT1SQR_PRNTBLDKEY_CLMN = "GT 1 Square Parent Building Key";
			public static string m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAX_CLMN = "GT 1 Square Parent Delta X";
			public static string m_cGOB_BLDSTATS_GT1SQR_PRNTDELTAY_CLMN = "GT 1 Square Parent Delta Y";
			public static string m_cGOB_BLDSTATS_FIRESANTIMATTER = "Fires Antimatter";
			public static string m_cGOB_BLDSTATS_EXPLOSIONRADIUS = "Explosion Radius";

		/// <summary>
		/// Rows of this table are looked up by terrain key in GetTrnStat.
		/// </summary>
		public static string m_cGOB_TRNSTATS_TABLE = "Terrain Stats";

			public static string m_cGOB_TRNSTATS_TERRAINKEY_CLMN = "Terrain Key";
			public static string m_cGOB_TRNSTATS_GRAPHICINDEX_DIR0_CLMN = "Graphics Index";
			public static string m_cGOB_TRNSTATS_GRAPHICINDEX_DIR1_CLMN = "Dir 1 Terrain Key";
			public static string m_cGOB_TRNSTATS_GRAPHICINDEX_DIR2_CLMN = "Dir 2 Terrain Key";
			public static string m_cGOB_TRNSTATS_GRAPHICINDEX_DIR3_CLMN = "Dir 3 Terrain Key";
			public static string m_cGOB_TRNSTATS_CANBEBUILTON_CLMN = "Can Be Built On";
			/// <summary>
			/// AttackWithMetalMarine refuses to launch when this is false for the target square as
			/// the attacker sees it.
			/// </summary>
			public static string m_cGOB_TRNSTATS_CANBEDAMAGED_CLMN = "Can Be Damaged";

		public static int m_cDEFAULTTERRAINKEY = 14;
		public static int m_cGRIDTERRAINKEY = 0;

			/// <summary>
			/// Texture keys passed to RenderTexture2D and the resource manager. Each A and B pair
			/// holds one strip of cells; the GetSrcRect helpers switch to the B sheet for indices
			/// of 32 or more and subtract 32.
			/// </summary>
			public static string m_cGOB_BUILDINGIMAGE_A_TABLE = "Buildings Image A";
			public static string m_cGOB_BUILDINGIMAGE_B_TABLE = "Buildings Image B";
			public static string m_cGOB_FLATTILEIMG_A_TABLE = "Flat File Image A";
			public static string m_cGOB_FLATTILEIMG_B_TABLE = "Flat File Image B";
			public static string m_cGOB_FORMS_TABLE = "Forms File";
			public static string m_cGOB_MISSLEIMG_TABLE = "Missles Image";
			public static string m_cGOB_AAFIREIMG_TABLE = "AAFire Image";
			public static string m_cGOB_SHIP_TABLE = "MMShip Image";
			public static string m_cGOB_METALMARINE_TABLE = "MetalMarine Image";
			public static string m_cGOB_BLDEXPLOSIONS_TABLE = "Building Explosions Image";
			public static string m_cGOB_MMEXPLOSIONS_TABLE = "Metal Marine Explosions Image";
			public static string m_cGOB_AAEXPLOSIONS_TABLE = "AA Explosions Image";
			public static string m_cGOB_TEAMBORDER_TABLE = "TeamBorder";
			public static string m_cGOB_BULLETPOINT_TABLE = "BulletPoint";
			public static string m_cGOB_MENUBORDER_UPPERLEFT_TABLE = "Menu Border - Upper Left";
			public static string m_cGOB_MENUBORDER_LOWERLEFT_TABLE = "Menu Border - Lower Left";
			public static string m_cGOB_MENUBORDER_UPPERRIGHT_TABLE = "Menu Border - Upper Right";
			public static string m_cGOB_MENUBUTTONS_TABLE = "Menu Buttons - Upper Left";
			public static string m_cGOB_SMOKEPARTICLES_TABLE = "Smoke Particles";
			public static string m_cGOB_ANTIMATERIMGUP_TABLE = "Anti-Matter Missle";
			public static string m_cGOB_ANTIMATERIMGDOWN_TABLE = "Anti-Matter Missle Dropping";
			public static string m_cGOB_MMLAUNCHBAR_TABLE = "MM Launch Bar";
			public static string m_cGOB_BAISHBORDER_UPPERLEFT_TABLE = "BaishBorder_UpperLeft";
			public static string m_cGOB_BAISHBORDER_UPPERMIDDLE_TABLE = "BaishBorder_UpperMiddle";
			public static string m_cGOB_BAISHBORDER_UPPERRIGHT_TABLE = "BaishBorder_UpperRight";
			public static string m_cGOB_BAISHBORDER_MIDDLELEFT_TABLE = "BaishBorder_MiddleLeft";
			public static string m_cGOB_BAISHBORDER_MIDDLERIGHT_TABLE = "BaishBorder_MiddleRight";
			public static string m_cGOB_BAISHBORDER_LOWERLEFT_TABLE = "BaishBorder_LowerLeft";
			public static string m_cGOB_BAISHBORDER_LOWERMIDDLE_TABLE = "BaishBorder_LowerMiddle";
			public static string m_cGOB_BAISHBORDER_LOWERRIGHT_TABLE = "BaishBorder_LowerRight";
			public static string m_cGOB_GRAYBORDER_UPPERLEFT_TABLE = "GrayBorder_UpperLeft";
			public static string m_cGOB_GRAYBORDER_UPPERMIDDLE_TABLE = "GrayBorder_UpperMiddle";
			public static string m_cGOB_GRAYBORDER_UPPERRIGHT_TABLE = "GrayBorder_UpperRight";
			public static string m_cGOB_GRAYBORDER_MIDDLELEFT_TABLE = "GrayBorder_MiddleLeft";
			public static string m_cGOB_GRAYBORDER_MIDDLERIGHT_TABLE = "GrayBorder_MiddleRight";
			public static string m_cGOB_GRAYBORDER_LOWERLEFT_TABLE = "GrayBorder_LowerLeft";
			public static string m_cGOB_GRAYBORDER_LOWERMIDDLE_TABLE = "GrayBorder_LowerMiddle";
			public static string m_cGOB_GRAYBORDER_LOWERRIGHT_TABLE = "GrayBorder_LowerRight";
			public static string m_cGOB_BACKGROUND_BLUECIRCUIT_TABLE = "Background_BlueCircuit";
			public static string m_cGOB_BACKGROUND_INTRO_TABLE = "Menu Background";
			public static string m_cGOB_BACKGROUND_WATERTILE_TABLE = "Menu Water Tile";

		/// <summary>
		/// Sound keys passed to DirectSound.PlaySound.
		/// </summary>
		public static string m_cGOB_SOUND_EXPLOSION = "Explosion";
		public static string m_cGOB_SOUND_CLICK = "Click";
		public static string m_cGOB_SOUND_CANTBUILD = "Can't Build";
		public static string m_cGOB_SOUND_AALAUNCH = "AA Intercept Launch";
		public static string m_cGOB_SOUND_AAEXPLOSION = "AA Intercept Explosion";
		public static string m_cGOB_SOUND_MISLAUNCH = "Missle Launch";
		public static string m_cGOB_SOUND_BULLDOZE = "Bulldoze";
		public static string m_cGOB_SOUND_ANTIMATLAUNCH = "Anti-Matter Launch";
		/// <summary>
		/// Events with several sound variants keep their keys as arrays.
		/// </summary>
		public static string[] m_cGOB_SOUND_CONSTRUCTION = {"Construction 01", "Construction 02", "Construction 03", "Construction 04", "Construction 05", "Construction 06"};
		public static string[] m_cGOB_SOUND_MMFIRING = {"MM Firing 01", "MM Firing 02"};
		public static string m_cGOB_SOUND_MMLAUNCH = "MM Launch";
		public static string m_cGOB_SOUND_BASEPLACE = "Base Place";
		public static string m_cGOB_SOUND_TYPING = "Typing";
		public static string m_cGOB_SOUND_CHEATING = "Cheating";
		public static string m_cGOB_SOUND_WALKONMINES = "Walking On Mines";
		public static string m_cGOB_SOUND_TIPOPEN = "Tip Window Opening";
		public static string m_cGOB_SOUND_TIPCLOSE = "Tip Window Closing";

		/// <summary>
		/// Prefixes put in front of status lines; AddMissleAttacks and AttackWithMetalMarine use
		/// the money prefix for the team pitched in message.
		/// </summary>
		public static string m_cALERT_INFO = "i -  ";
		public static string m_cALERT_MONEY = "$ -  ";
		public static string m_cALERT_ACTION = "A -  ";

		//Fields that define our image offsets and sizes-------------------------------------
		public static long m_cBORDER_GRAY_LEFTWIDTH = 15;
		/// <summary>
		/// The right and bottom gray border pieces differ from the left and top ones by one pixel,
		/// 16 against 15 and 9 against 10.
		/// </summary>
		public static long m_cBORDER_GRAY_RIGHTWIDTH = 16;
		public static long m_cBORDER_GRAY_TOPWIDTH = 10;
		public static long m_cBORDER_GRAY_BOTTOMWIDTH = 9;
		public static long m_cBORDER_BEISH_COLORSTRIP_LEFT = 5;
		public static long m_cBORDER_BEISH_COLORSTRIP_TOP = 31;
		public static long m_cBORDER_BEISH_COLORSTRIP_WIDTH = 11;
		public static long m_cBORDER_BEISH_COLORSTRIP_BOTTOM = 27;
		//-----------------------------------------------------------------------------------

		//Some specific IDs and building keys
		public static long m_cGOB_BASE_KEY = 11;
		public static long m_cGOB_MINEFIELD_KEY = 4;
		public static long m_cGOB_UNDRCONSTR_LVL1_KEY = 15;
		public static long m_cGOB_UNDRCONSTR_LVL2_KEY = 20;
		public static long m_cGOB_UNDRCONSTR_LVL3_KEY = 21;

		//Frame numbers are offsets that start at 0-------------------------------------------
		public static double m_cBLDEXPLO_NUMFRAMES = 4;
		/// <summary>
		/// Advance removes an explosion once its time passes frames times seconds per frame: a
		/// building explosion after 4 × 0.25 = 1 second, and every other type after the metal
		/// marine figures, 7 × 0.25 = 1.75 seconds.
		/// </summary>
		public static double m_cBLDEXPLO_TIMEPERFRAMES = .25;

		public static double m_cMMEXPLO_NUMFRAMES = 7;
		public static double m_cMMEXPLO_TIMEPERFRAMES = .25;

		public static double m_cAAEXPLO_NUMFRAMES = 7;
		/// <summary>
		/// RenderExplosions turns time into a frame number with this: 0.5 seconds into an AA
		/// explosion gives frame (long)(0.5 / 0.15) = 3.
		/// </summary>
		public static double m_cAAEXPLO_TIMEPERFRAMES = .15;

		public static double m_cMAXMISSLEHEIGHT = 200;

		//Camouflage status codes
		public static long m_cCAMO_NOCAMOBUILT = -1;
		public static long m_cCAMO_CAMODESTROYED = -10;

		//Image size of the square, in pixels-------------------------------------------------
			// -- Does not include borders pixels
		public static long m_cSQRW_TRN = 62;
		/// <summary>
		/// Width and height of one cell in each sprite sheet. Most sheets put a one pixel border
		/// around cells, which is why most of the source rectangle helpers step by size + 1 and
		/// start at 1; the terrain helper does not.
		/// </summary>
		public static long m_cSQRH_TRN = 32;
		public static long m_cSQRW_BLD = 62;
		public static long m_cSQRH_BLD = 48;
		public static long m_cSQRW_MM = 33;
		public static long m_cSQRH_MM = 37;
		public static long m_cSQRW_BLDEXPLO = 159;
		public static long m_cSQRH_BLDEXPLO = 127;
		public static long m_cSQRW_MMEXPLO = 64;
		public static long m_cSQRH_MMEXPLO = 62;
		public static long m_cSQRW_AAEXPLO = 82;
		public static long m_cSQRH_AAEXPLO = 84;
		public static int m_cSQRW_SMOKE = 25;
		public static int m_cSQRH_SMOKE = 30;
		public static int m_cSQRW_ANTIMATTER = 33;
		public static int m_cSQRH_ANTIMATTER = 136;
		public static int m_cSQRW_ANTIMATTERDOWN = 32;
		public static int m_cSQRH_ANTIMATTERDOWN = 48;

		/// <summary>
		/// Smoke spacing as fractions of a path leg: puff n trails the item by 0.15 + n × 0.03. At
		/// 0.5 along a leg, puff 0 sits at 0.35 and puff 7 at 0.14; in a missile trail, a puff
		/// whose fraction would fall to 0 or below is left Empty.
		/// </summary>
		public static double m_nSMOKETRAILDIFFERENCE = .03;
		public static double m_nSMOKETRAILINIT = .15;

		public static long m_nLANDCOMBAT_MAXRANGE = 4;//Don't forget to change the half of the range code if I change this

		public static double m_nMMDAMAGEMODIFIER = 1;

		//Names of mettable forms-------------------------------------------------------------
		public static string m_cFRM_BASEPLACE = "BasePlacementForm";
		public static string m_cFRM_PURCHASE = "PurchaseForm";
		public static string m_cFRM_TERRAIN = "TerrainForm";
		public static string m_cFRM_CONSOLE = "ConsoleForm";
		public static string m_cFRM_POPUP = "PopupForm";
		public static string m_cFRM_TEAM = "frmTeam";
		public static string m_cFRM_TEAMDERIVED = "frmTeamDerived";
		public static string m_cFRM_CREATETEAM = "frmNewTeam";
		public static string m_cFRM_GIVERES = "frmGiveResources";

		//Drag and Drop keys------------------------------------------------------------------
		public static string m_cDRAGDROP_BASE = "DragAndDrop_PlaceBase";
		/// <summary>
		/// Keys that mark what is being dragged. m_cDRAGDROP_MMARINE and m_cDRAGDROP_METALMARINE
		/// hold the same string, so a comparison against either matches both.
		/// </summary>
		public static string m_cDRAGDROP_MISSLE = "DragAndDrop_AttackWithMissle";
		public static string m_cDRAGDROP_MMARINE = "DragAndDrop_AttackWithMetalMarine";
		public static string m_cDRAGDROP_METALMARINE = "DragAndDrop_AttackWithMetalMarine";
		public static string m_cDRAGDROP_ANTIMATTER = "DragAndDrop_AttackWithAntiMatter";
		public static string m_cDRAGDROP_TERRAIN = "DragAndDrop_Terrain";

		//Menu prefixes --------------------------------------------------------------------
		public static string m_cISLANDFORMNAME = "mnuPlayer_";
		public static string m_cEDITISLANDFORMNAME = "mnuEditPlayer_";

		//Serialization Helpers--------------------------------------------------------------
			private static string m_cISLAND_SEP = "[GIS]";
			/// <summary>
			/// Serialize joins the game fields with [GS] and, inside the island field, each island
			/// ID and its data with [GIS]; DeSerialize splits on the same strings, so neither may
			/// appear inside island data.
			/// </summary>
			private static string m_cGAME_SEP = "[GS]";

		//Total Debug Fields--------------------------------------------------
			//This one makes all buildings appear instantly
			private bool m_cINSTANTBUILD = false;
			
			//draws a black line border deliniating each square of each player
			private bool m_cRENDERGRID = false;

			//Make all metal marines remain on site forever
			private bool m_cMMNEVERRETURNHOME = false;

			//Makes autowin work for one player, or only if the other players are dead
			private bool m_cAUTOWINFORONEPLAYER = false;

			//Allows you to attack your own islands. Great for power plants
			//placed too too close to a base, or turrets placed too close
			//to a base.
			private bool m_cCANATTACKOURSELVES = false;
		
			//Allows you to zoom the map or not
			private bool m_cALLOWZOOM = true;

			//Shows Frames Per Second
			private bool m_cSHOWFPS = false;

			//Gives full vision
			private bool m_cFULLVISION = false;

		//Fields -------------------------------------------------------------
			//Holds all the islands in the game
			private DSSortedList m_oIslands = new DSSortedList();

			/// <summary>
			/// Missiles in flight keyed by GlobalID. Advance moves them and drops a missile once it
			/// passes 100 percent of its path; Render2DAfterForms draws them.
			/// </summary>
			private DSSortedList m_oMissleAttacks = new DSSortedList();

			/// <summary>
			/// Metal marine attacks keyed by GlobalID. CalculateAAFireForMetalMarines adds them and
			/// MMAttackIsOver removes them.
			/// </summary>
			private DSSortedList m_oMMAttacks = new DSSortedList();

			/// <summary>
			/// Explosions keyed by GlobalID, added by AddExplosion, AddMMExplosion and
			/// AddAAExplosion and removed in Advance when their animation time has run out.
			/// </summary>
			private DSSortedList m_oExplosions = new DSSortedList();

			/// <summary>
			/// AIs keyed by the ID that islands store in AIOwnerGlobalID.
			/// </summary>
			private DSSortedList m_oAIs = new DSSortedList();

			//Holds the application form
			private static MetalMarines m_oApp = null;

			//Holds our DirectX, DSDrill, DSDirectPlay wrapper
			private static DSGameEngine m_oGameEngine = null;

			//Holds information loaded from gob files, on land values, building values, and mettable forms
			private static DSGobFile m_oGameGobFile = null;

			//Debug field
			private bool m_bUseBuildingRot = true;

			private string m_sIslandFileName = "";
	
			/// <summary>
			/// MinValue means no end has been recorded; GameIsOver sets the time only on the first
			/// call that finds the game over.
			/// </summary>
			private System.DateTime m_dtGameEndTime = System.DateTime.MinValue;

			/// <summary>
			/// Last live island GameIsOver saw when it first found the game over.
			/// </summary>
			private Island m_oWinningTeam = null;

			private AlertManager m_oAlertManager = null;

			private int m_nCurrentSinglePlayerLevelID = 0;

			/// <summary>
			/// Next palette index for GetNewIslandColor; it only grows, and GetIndexedColor wraps
			/// it into the palette.
			/// </summary>
			private int m_nNextFreeColor = 0;


		/// <summary>
		/// Collections come from field initializers, so the constructor sets nothing; the
		/// AlertManager only exists once GameEngine or AlertManager has been assigned.
		/// </summary>
		public Game()
		{
		
		}


		//--------------------------------------------------------------------
		public void Render2DAfterForms()
		{
			// Draws the layer above the forms: missile attacks first, anti-matter as a vertical
			// sprite and normal missiles as an arc with smoke and their AA shots, then ships in
			// transit with their AA shots, then explosions and alerts. Missiles have their own
			// try, so a failure there is reported and the ship, explosion and alert drawing still
			// runs.
			String sMissleGraphicKey = "";
			bool bMissleHitSomething = false;
			long nPercAtIdxWhereMissleHits = 0;
			double nGraphicAngleOfMissle = 0;
			double nGraphicAngleOfAAShot = 0;
			Island oAttackedIsland = null;
			Island oAttackingIsland = null;
			Island oMyIsland = null;
			Rectangle[] nsMissleSmokePositions = null;
			Rectangle nMisslePositionRect, nMMShipPositionRect, nAAFirePositionRect, nAntiMatterSrcRect;
			MissleAttack oMissleAttack = null;
			structAAFire oAAFire;
			LoadedTexture oTexture = null;
			MMAttack oMMAttack = null;
			AI oAI = null;

			try
			{				
				for(int lqAttackIdx = 0; lqAttackIdx < m_oMissleAttacks.Count; lqAttackIdx ++)
				{
					try
					{
						if(lqAttackIdx >= m_oMissleAttacks.Count)
							break;
						oMissleAttack = (MissleAttack)m_oMissleAttacks.GetByIndex(lqAttackIdx);
					}
					catch(System.Exception thrown)
					{
						DSMisc.ShowErrors(thrown);
					}

					// Anti-matter missiles are drawn as a vertical sprite with no arc, smoke or AA
					// shots.
					if(oMissleAttack.IsAntiMatter == true)//Drawing Anti-Matter
					{
						nMisslePositionRect = GetAntiMatterMissleScreenPos(oMissleAttack, out sMissleGraphicKey);
						
						// Below 66 percent the source rectangle is the animation frame chosen by
						// DSMisc.GetRnd(0,1), its height cut to the on-screen height, so the
						// sprite grows out of the launch square as it rises; from 66 percent on an
						// empty source rectangle is passed.
						if(oMissleAttack.PercentAlongPath < 66)
						{
							nAntiMatterSrcRect = GetSrcRectForAntiMatter(DSMisc.GetRnd(0,1));
							nAntiMatterSrcRect.Height = nMisslePositionRect.Height;
						}
						else
							nAntiMatterSrcRect = Rectangle.Empty;
						

						// GetAntiMatterMissleScreenPos leaves the key empty from 33 to 66 percent,
						// the stretch where nothing is drawn.
						if(sMissleGraphicKey.Length > 0)
						{

							m_oGameEngine.RenderTexture2D(sMissleGraphicKey,
								nAntiMatterSrcRect,
								nMisslePositionRect,
								new Vector2(),
								0,
								0,
								false,
								Color.White.ToArgb());
							
						}
					}
					else//Drawing normal missle
					{
						// PercentAlongPath runs 0 to 100 while GetMissleScreenPos takes a
						// fraction. The next line shifts later shots of a volley up and left by 10
						// pixels per shot: shot 1 is unmoved and shot 3 moves 20 pixels each way,
						// which fans a volley out on screen.
						nMisslePositionRect = GetMissleScreenPos(oMissleAttack, oMissleAttack.PercentAlongPath / 100, ref nGraphicAngleOfMissle, ref nsMissleSmokePositions);
						nMisslePositionRect = new Rectangle((int)(nMisslePositionRect.X - ((oMissleAttack.ShotNumber - 1) * 10)), 
							(int)(nMisslePositionRect.Y - ((oMissleAttack.ShotNumber - 1) * 10)), 
							nMisslePositionRect.Width, 
							nMisslePositionRect.Height);
						// GetsHit tells whether an AA shot destroys this missile and fills in the
						// percent of the path where that happens.
						bMissleHitSomething = oMissleAttack.GetsHit(ref nPercAtIdxWhereMissleHits);

						// Past the hit percent the missile is no longer drawn. Detonated limits
						// the AA explosion and the vision reveal to the first frame past that
						// point.
						if(bMissleHitSomething == true && nPercAtIdxWhereMissleHits < oMissleAttack.PercentAlongPath)
						{

							if(oMissleAttack.Detonated == false)
							{
								//Play sound
								AddAAExplosion(nMisslePositionRect, oMissleAttack.TargetIslandGlobalID);
								oMissleAttack.Detonated = true;

								//Let all AA around the island see this square
								oAttackedIsland = GetIsland(oMissleAttack.TargetIslandGlobalID);
								oAttackingIsland = GetIsland(oMissleAttack.SourceIslandGlobalID);
								// The attacker's AI is looked up so the reveal below also runs on
								// the machine that manages that AI.
								if(oAttackingIsland.AIOwnerGlobalID != "")
									oAI = (AI)m_oAIs.GetByKey(oAttackingIsland.AIOwnerGlobalID);

								try
								{
									// If this machine shares vision with the attacker or manages
									// its AI, the attacked island reveals a radius of 2 around
									// each AA square that fired, as seen by the local island.
									oMyIsland = m_oApp.GetMyIsland().Island;
									if(oAttackedIsland != null)
									{
										if(HaveSharedVision(oAttackingIsland, oMyIsland) ||
											(oAttackingIsland.AIOwnerGlobalID != "" && oAI != null && oAI.ManagerGlobalID == m_oApp.MyIslandsGlobalID))
										{
											for(int qAAPos = 0; qAAPos < oMissleAttack.AAFire.Count; qAAPos ++)
											{
												oAAFire = (structAAFire)oMissleAttack.AAFire.GetByIndex(qAAPos);
												oAttackedIsland.UpdateSquaresICanSeeFromRefresh(oAAFire.m_nSourceX, oAAFire.m_nSourceY, 2, oMyIsland);
											}
										}
									}
								}
								catch(System.Exception thrown)
								{
									DSMisc.ShowErrors(thrown);
								}
							}

						}
						else
							RenderMissile(m_oGameEngine, nMisslePositionRect, nGraphicAngleOfMissle, oMissleAttack.Color);

						// Smoke is drawn whether or not the missile was shot down, from the
						// positions computed this frame.
						RenderSmokeTrails(nsMissleSmokePositions);
						//Render AA Firing that comes from this missle
						for(int qAAFirePos = 0; qAAFirePos < oMissleAttack.AAFire.Count; qAAFirePos ++)
						{
							if(qAAFirePos >= oMissleAttack.AAFire.Count)
								break;

							oAAFire = (structAAFire)oMissleAttack.AAFire.GetByIndex(qAAFirePos);

							// An AA shot is shown from 20 percent before its hit percent. A hit
							// stops at the hit percent, while a miss flies on to 20 percent past
							// it. With m_nPercToHitAt 80, a hit shows from 60 to 80 and a miss
							// from 60 to 100.
							if(oMissleAttack.PercentAlongPath >= (oAAFire.m_nPercToHitAt - 20) && 
								((oMissleAttack.PercentAlongPath <= oAAFire.m_nPercToHitAt && oAAFire.m_bHits == true) ||
								(oMissleAttack.PercentAlongPath <= (oAAFire.m_nPercToHitAt + 20) && oAAFire.m_bHits == false)))
							{
								
								//Render AA Fire
								nGraphicAngleOfAAShot = 1d - (((double)oAAFire.m_nPercToHitAt - oMissleAttack.PercentAlongPath) / 20);
								nAAFirePositionRect = GetAAScreenPos(oAAFire, oMissleAttack, nGraphicAngleOfAAShot, ref nGraphicAngleOfAAShot, ref nsMissleSmokePositions);
								m_oGameEngine.RenderTexture2D(m_cGOB_AAFIREIMG_TABLE,
									Rectangle.Empty, 
									nAAFirePositionRect,
									new Vector2(),
									nGraphicAngleOfAAShot,
									0,
									false,
									Color.White.ToArgb());
								
								RenderSmokeTrails(nsMissleSmokePositions);
							}
						}
					}
				}

			}
			catch(System.Exception thrown)
			{
				DSMisc.ShowErrors(thrown);
			}

			try
			{
				for(int lqMMAttackIdx = 0; lqMMAttackIdx < m_oMMAttacks.Count; lqMMAttackIdx ++)
				{
					try
					{
						if(lqMMAttackIdx >= m_oMMAttacks.Count)
							break;
						oMMAttack = (MMAttack)m_oMMAttacks.GetByIndex(lqMMAttackIdx);
					}
					catch(System.Exception thrown)
					{
						DSMisc.ShowErrors(thrown);
					}
					//Rendering their ship
					if(oMMAttack.Landed == false && oMMAttack.Launched == true)
					{
						nMMShipPositionRect = GetMMShipScreenPos(oMMAttack, oMMAttack.PercentAlongPath / 100, ref nGraphicAngleOfMissle);
						bMissleHitSomething = oMMAttack.GetsHit(ref nPercAtIdxWhereMissleHits);

						// A ship shot down by AA is ended through MMAttackIsOver, which removes
						// the attack and adds an AA explosion at its hit point.
						if(bMissleHitSomething == true && nPercAtIdxWhereMissleHits < oMMAttack.PercentAlongPath)
						{
							MMAttackIsOver(oMMAttack.GlobalID, false);
						}
						else
						{
							// The ship texture holds two stacked images of equal height: the top
							// half is drawn untinted and the bottom half tinted with the attacking
							// island's color over the same screen rectangle, which colors the ship
							// by team.
							oTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(m_cGOB_SHIP_TABLE);
							nAAFirePositionRect = new Rectangle(0, 0, (int)oTexture.Size.X, (int)(oTexture.Size.Y / 2));//Draw upper ship
							m_oGameEngine.RenderTexture2D(m_cGOB_SHIP_TABLE,
								nAAFirePositionRect, 
								nMMShipPositionRect,
								new Vector2(),
								nGraphicAngleOfMissle,
								0,
								false,
								Color.White.ToArgb());
							nAAFirePositionRect = new Rectangle(0, (int)(oTexture.Size.Y / 2), (int)oTexture.Size.X, (int)(oTexture.Size.Y / 2));//Draw team color on lower ship
							oAttackingIsland = GetIsland(oMMAttack.SourceIslandGlobalID);
							m_oGameEngine.RenderTexture2D(m_cGOB_SHIP_TABLE,
								nAAFirePositionRect, 
								nMMShipPositionRect,
								new Vector2(),
								nGraphicAngleOfMissle,
								0,
								false,
								oAttackingIsland.Color);
						}

						//Checking to see if our missle degrades due to AA
						for(int qAAFirePos = 0; qAAFirePos < oMMAttack.AAFire.Count; qAAFirePos ++)
						{
							// Reset first so a failed read leaves a default struct instead of the
							// previous shot.
							oAAFire = new structAAFire();
							try
							{
								if(qAAFirePos >= oMMAttack.AAFire.Count)
									break;

								oAAFire = (structAAFire)oMMAttack.AAFire.GetByIndex(qAAFirePos);
							}
							catch(System.Exception thrown)
							{
								DSMisc.ShowErrors(thrown);
							}

							// The AA shot at a ship is shown from 20 percent before its hit
							// percent up to the hit percent, for hits and misses alike; the angle
							// variable first carries the travel fraction, as for missiles.
							if(oMMAttack.PercentAlongPath >= (oAAFire.m_nPercToHitAt - 20) && 
								(oMMAttack.PercentAlongPath <= oAAFire.m_nPercToHitAt || (oMMAttack.PercentAlongPath <= (oAAFire.m_nPercToHitAt - 20) && oAAFire.m_bHits == false)))
							{
								//Render AA Fire
								nGraphicAngleOfAAShot = 1d - (((double)oAAFire.m_nPercToHitAt - oMMAttack.PercentAlongPath) / 20);
								nAAFirePositionRect = GetAAScreenPos(oAAFire, oMMAttack, nGraphicAngleOfAAShot, ref nGraphicAngleOfAAShot, ref nsMissleSmokePositions);
								m_oGameEngine.RenderTexture2D(m_cGOB_AAFIREIMG_TABLE,
									Rectangle.Empty, 
									nAAFirePositionRect,
									new Vector2(),
									nGraphicAngleOfAAShot,
									0,
									false,
									Color.White.ToArgb());
							
								RenderSmokeTrails(nsMissleSmokePositions);
							}
						}
					}
				}

				// Explosions and then alerts are drawn after all attacks, so they appear over
				// them.
				RenderExplosions();

				m_oAlertManager.RenderAfterForms();

			}
			catch(System.Exception thrown)
			{
				DSMisc.ShowErrors(thrown);
			}
		}

		//--------------------------------------------------------------------
		private void RenderExplosions()
		{
			// Only AAShot explosions are drawn here. The frame is elapsed time over the AA frame
			// time, and the sprite is centered on PosX, PosY by subtracting half the cell size, 41
			// and 42 pixels.
			long nFrameNum = 0;
			string sTableName = "";
			Rectangle nExploPositionRect;
			nExploPositionRect = Rectangle.Empty;
			Rectangle nAnimSrcRect;
			Explosion oExplosion = null;

			for(int qExplo = 0; qExplo < m_oExplosions.Count; qExplo ++)
			{
				oExplosion = (Explosion)m_oExplosions.GetByIndex(qExplo);

				if(oExplosion.ExplosionType == enumExplosionType.AAShot)//AA
				{
					nFrameNum = (long)(oExplosion.TimeIntoExplosion / Game.m_cAAEXPLO_TIMEPERFRAMES);
					sTableName = Game.m_cGOB_AAEXPLOSIONS_TABLE;
					nAnimSrcRect = Game.GetSrcRectForAAExplosion(nFrameNum );
					nExploPositionRect = new Rectangle((int)oExplosion.PosX - (int)(m_cSQRW_AAEXPLO / 2), (int)oExplosion.PosY - (int)(m_cSQRH_AAEXPLO / 2), 0, 0);
					nExploPositionRect.Width = nAnimSrcRect.Width;
					nExploPositionRect.Height = nAnimSrcRect.Height;

					m_oGameEngine.RenderTexture2D(sTableName,
						nAnimSrcRect,
						nExploPositionRect,
						new Vector2(0, 0),
						0,
						0,
						false,
						Color.White.ToArgb());
				}
			}

			return;
		}

		//--------------------------------------------------------------------
		private void RenderSmokeTrails(Rectangle[] oaSmokePosition)
		{
			// Expects an array of at least eight rectangles, as the screen position methods build;
			// Empty entries are skipped. Puffs 0 and 1 use cells 0 and 1 of the smoke sheet and
			// the rest use cell 2, cells being 31 pixels apart from y = 1. Each puff is centered
			// on its point and given a new random rotation about its middle on every call, so the
			// trail flickers.
			Rectangle oSrcRect = Rectangle.Empty;
			Rectangle oTrgtRect = Rectangle.Empty;
			long nSmokeCell = 0;
			double nDirection;

			for(int smokeCounter = 0; smokeCounter < 8; smokeCounter ++)
			{
				if(oaSmokePosition[smokeCounter] != Rectangle.Empty)
				{
					nDirection = DSMisc.GetRnd() * Math.PI * 2;

					if(smokeCounter == 0)
						nSmokeCell = 0;
					else
						if(smokeCounter == 1)
							nSmokeCell = 1;
						else
							nSmokeCell = 2;
										
					oSrcRect = new Rectangle(1, (int)(1 + nSmokeCell * 31), m_cSQRW_SMOKE, m_cSQRH_SMOKE);
					oTrgtRect = new Rectangle(oaSmokePosition[smokeCounter].X, oaSmokePosition[smokeCounter].Y, m_cSQRW_SMOKE, m_cSQRH_SMOKE);
					oTrgtRect.X -= m_cSQRW_SMOKE / 2;
					oTrgtRect.Y -= m_cSQRH_SMOKE / 2;

					m_oGameEngine.RenderTexture2D(m_cGOB_SMOKEPARTICLES_TABLE,
						oSrcRect, 
						oTrgtRect,
						new Vector2(m_cSQRW_SMOKE / 2, m_cSQRH_SMOKE / 2),
						nDirection,
						0,
						false,
						Color.White.ToArgb());
				}
			}

			return;
		}

		//--------------------------------------------------------------------
		private Point GetIslandFormLocation(string sIslandGlobalID, long nX, long nY)
		{
			// Gives the screen center of a square on its island's form, clamped into that form's
			// render area, so a square scrolled out of view yields the nearest point on the form's
			// edge.
			Point oLoc;
			Rectangle oSrcRect, oClipRect;
			MMIslandForm oIslandForm = null;

			oIslandForm = m_oApp.GetIsland(sIslandGlobalID);
			oSrcRect = oIslandForm.GetScrTerrainPosFromSquare((int)nX, (int)nY);
			oClipRect = oIslandForm.GetWindowRenderArea();
			oLoc = new Point((int)((float)oSrcRect.X + (float)oSrcRect.Width / 2f),
								(int)((float)oSrcRect.Y + (float)oSrcRect.Height / 2f));
						
			oLoc = new Point(DSMisc.Between(oClipRect.X, oLoc.X, oClipRect.Right), DSMisc.Between(oClipRect.Y, oLoc.Y, oClipRect.Bottom));

			return oLoc;
		}

		//--------------------------------------------------------------------
		private Point GetIslandFormAttackLocation(string sIslandGlobalID, long nX, long nY)
		{
			// Computes the same clamped square center as GetIslandFormLocation.
			Point oLoc;
			Rectangle oSrcRect, oClipRect;
			MMIslandForm oIslandForm = null;

			oIslandForm = m_oApp.GetIsland(sIslandGlobalID);
			oSrcRect = oIslandForm.GetScrTerrainPosFromSquare((int)nX, (int)nY);
			oClipRect = oIslandForm.GetWindowRenderArea();
			oLoc = new Point((int)((float)oSrcRect.X + (float)oSrcRect.Width / 2f),
				(int)((float)oSrcRect.Y + (float)oSrcRect.Height / 2f));
						
			oLoc = new Point(DSMisc.Between(oClipRect.X, oLoc.X, oClipRect.Right), DSMisc.Between(oClipRect.Y, oLoc.Y, oClipRect.Bottom));

			return oLoc;
		}
		
		//--------------------------------------------------------------------
		public Rectangle GetMissleScreenPos(MissleAttack oMissleAttack, double nPercToTarget, ref double nAngleOfMissle, ref Rectangle[] oaSmokePositions)
		{
			// The missile flies in two legs through GetScreenPos: the first 60 percent of progress
			// from the launch square to a corner of the target form, the last 40 percent from that
			// corner to the target square. At 0.3 overall the first leg is at 0.3 / 0.6 = 0.5; at
			// 0.8 the second leg is at (0.8 - 0.6) / 0.4 = 0.5.
			Rectangle oMissleTargetPos;
			Rectangle oTargetClipRect;
			Point oMissleSrcLocation;
			Point oMissleTrgtLocation = Point.Empty;
			Point oMissleTrgtLocation_AtOrigin;
			double nAngleOfSmoke = 0;
			double nSmokeLen = 0;
			double nLen;
			Island oTrgtIsland = null;

			//Determining missle arc portion
			oMissleSrcLocation = GetIslandFormLocation(oMissleAttack.SourceIslandGlobalID, oMissleAttack.SourceX, oMissleAttack.SourceY);
			oTrgtIsland = GetIsland(oMissleAttack.TargetIslandGlobalID);
			oMissleTrgtLocation = GetIslandFormLocation(oMissleAttack.TargetIslandGlobalID, oMissleAttack.TargetX, oMissleAttack.TargetY);
			oTargetClipRect = m_oApp.GetIsland(oMissleAttack.TargetIslandGlobalID).GetWindowRenderArea();
			oMissleTrgtLocation_AtOrigin = oTrgtIsland.GetArrowCorner();
			// GetArrowCorner's components are reduced to 0 or 1 and then scaled by the target
			// form's size, picking one of its four corners: any nonzero X with a zero Y gives the
			// top right corner (Left + Width, Top).
			if(oMissleTrgtLocation_AtOrigin.X != 0)
				oMissleTrgtLocation_AtOrigin.X = 1;
			if(oMissleTrgtLocation_AtOrigin.Y != 0)
				oMissleTrgtLocation_AtOrigin.Y = 1;
			oMissleTrgtLocation_AtOrigin = new Point((oMissleTrgtLocation_AtOrigin.X * (oTargetClipRect.Width)) + oTargetClipRect.Left,
				(oMissleTrgtLocation_AtOrigin.Y * (oTargetClipRect.Height)) + oTargetClipRect.Top);
				
			
			if(nPercToTarget < .60)
			{
				nLen = nPercToTarget / .60;
				oMissleTargetPos = GetScreenPos(oMissleSrcLocation, oMissleTrgtLocation_AtOrigin, nLen, ref nAngleOfMissle);
			}
			else
			{
				nLen = (nPercToTarget - .60) / .40;
				oMissleTargetPos = GetScreenPos(oMissleTrgtLocation_AtOrigin, oMissleTrgtLocation, nLen, ref nAngleOfMissle);
			}
			
			// Smoke uses the same leg and leg fraction as the missile, so early in either leg the
			// trailing puffs get a fraction of 0 or less and stay Empty; the trail starts over at
			// the corner.
			oaSmokePositions = new Rectangle[8];
			for(int counter = 0; counter < 8; counter ++)
			{
				oaSmokePositions[counter] = Rectangle.Empty;
				if(nPercToTarget < .60)
				{
					nSmokeLen = nLen - counter * m_nSMOKETRAILDIFFERENCE - m_nSMOKETRAILINIT;
														
					if(nSmokeLen > 0)
						oaSmokePositions[counter] = GetScreenPos(oMissleSrcLocation, oMissleTrgtLocation_AtOrigin, nSmokeLen, ref nAngleOfSmoke);
				}
				else
				{
					nSmokeLen = nLen - counter * m_nSMOKETRAILDIFFERENCE - m_nSMOKETRAILINIT;

					if(nSmokeLen > 0)
						oaSmokePositions[counter] = GetScreenPos(oMissleTrgtLocation_AtOrigin, oMissleTrgtLocation, nSmokeLen, ref nAngleOfSmoke);
				}
			}

			return oMissleTargetPos;
		}

		public Rectangle GetAntiMatterMissleScreenPos(MissleAttack oMissleAttack, out string sGraphic)
		{
			// Anti-matter moves in three phases by PercentAlongPath: below 33 it rises from the
			// launch square, from 33 to 66 nothing is drawn, and above 66 it drops straight onto
			// the target.
			double nYOrigin = 0;
			Rectangle oPos = Rectangle.Empty;
			sGraphic = "";

			Point oSrcPoint = GetIslandFormLocation(oMissleAttack.SourceIslandGlobalID, oMissleAttack.SourceX, oMissleAttack.SourceY);
			Point oTrgtPoint = GetIslandFormLocation(oMissleAttack.TargetIslandGlobalID, oMissleAttack.TargetX, oMissleAttack.TargetY);

			if(oMissleAttack.PercentAlongPath < 33)
			{
				sGraphic = m_cGOB_ANTIMATERIMGUP_TABLE;

				// The top edge moves from the launch point at 0 percent to srcY + 136 pixels
				// higher at 33 percent, which puts the whole sprite above the screen top. Height
				// is the gap down to the launch point, capped at 136, so at first the sprite is
				// clipped at the launcher.
				nYOrigin = oSrcPoint.Y + m_cSQRH_ANTIMATTER;
				oPos = new Rectangle((int)(oSrcPoint.X - m_cSQRW_ANTIMATTER / 2d), 
									(int)(oSrcPoint.Y - ((nYOrigin) * (oMissleAttack.PercentAlongPath / 33))), 
									m_cSQRW_ANTIMATTER, 
									0);
				oPos.Height = DSMisc.Min(oSrcPoint.Y - oPos.Y, m_cSQRH_ANTIMATTER);
			}
			else if(oMissleAttack.PercentAlongPath > 66)
			{
				sGraphic = m_cGOB_ANTIMATERIMGDOWN_TABLE;

				// The falling sprite's top starts one sprite height, 48 pixels, above the screen
				// at 66 percent and reaches the target point at 99 percent, since
				// (PercentAlongPath - 66) / 33 goes from 0 to 1.
				nYOrigin = oTrgtPoint.Y + m_cSQRH_ANTIMATTERDOWN;
				oPos = new Rectangle((int)(oTrgtPoint.X - m_cSQRW_ANTIMATTERDOWN / 2d), 
									(int)((nYOrigin) * ((oMissleAttack.PercentAlongPath - 66) / 33) - m_cSQRH_ANTIMATTERDOWN), 
									m_cSQRW_ANTIMATTERDOWN, 
									m_cSQRH_ANTIMATTERDOWN);
			}
			else
				oPos = new Rectangle(0, 0, 0, 0);


			return oPos;
		}

		//--------------------------------------------------------------------
		private Rectangle GetMMShipScreenPos(MMAttack oMMAttack, double nPercToTarget, ref double nAngleOfShip)
		{
			// A ship uses one leg straight from source square to target square, with no stop at a
			// corner as missiles have.
			Rectangle oShipTargetPos;
			Point oSrcLocation, oTrgtLocation;

			//Determining ship "arc portion"
			oSrcLocation = GetIslandFormLocation(oMMAttack.SourceIslandGlobalID, oMMAttack.SourceX, oMMAttack.SourceY);
			oTrgtLocation = GetIslandFormLocation(oMMAttack.TargetIslandGlobalID, oMMAttack.TargetX, oMMAttack.TargetY);
			oShipTargetPos = GetScreenPos(oSrcLocation, oTrgtLocation, nPercToTarget, ref nAngleOfShip);

			return oShipTargetPos;
		}

		//--------------------------------------------------------------------
		private Rectangle GetScreenPos(Point oStartPos, Point oStopPos, double nPercToTarget, ref double nAngleOfItem)
		{
			// Places an item on a quarter ellipse instead of a straight line. The radii are the
			// horizontal and vertical gaps, the center is a corner of the box the two points span,
			// chosen by which way the target lies, and the progress fraction sweeps a quarter
			// turn. From (0, 100) to (100, 0) the first branch centers on (100, 100): 0 gives (0,
			// 100), 0.5 about (29, 29) and 1 gives (100, 0), so the item climbs first and then
			// levels off. Equal points give zero radii and the stop point. nAngleOfItem gets the
			// matching sprite rotation; the rectangle has zero size.
			Rectangle oMissleTargetPos;
			double nX, nY;
			double nXDif = 0;
			double nYDif = 0;
			double nQuadRad = 0;
			double nQuadXOrigin = 0;
			double nQuadYOrigin = 0;

			nXDif = Math.Abs(oStartPos.X - oStopPos.X);
			nYDif = Math.Abs(oStartPos.Y - oStopPos.Y);

			//In the 45 to 135 degree arc off an X axis (measuring from an offset 1.5 PI angle of the target to the source)
			if(oStartPos.X <= oStopPos.X && oStartPos.Y >= oStopPos.Y)
			{
				nQuadRad = Math.PI - ((Math.PI / 2) * nPercToTarget);
				nAngleOfItem = Math.PI - nQuadRad;

				nQuadXOrigin = oStopPos.X;
				nQuadYOrigin = oStartPos.Y;
			}
				//Ahead of target
			else if(oStartPos.X >= oStopPos.X && oStartPos.Y >= oStopPos.Y)
			{
				nQuadRad = (Math.PI / 2) * nPercToTarget;
				nAngleOfItem = (Math.PI * 2) - nQuadRad;

				nQuadXOrigin = oStopPos.X;
				nQuadYOrigin = oStartPos.Y;
			}
			else if(oStartPos.X <= oStopPos.X && oStartPos.Y <= oStopPos.Y)
			{
				nQuadRad = (Math.PI / 2) - ((Math.PI / 2) * nPercToTarget);
				nAngleOfItem = Math.PI - nQuadRad;

				nQuadXOrigin = oStartPos.X;
				nQuadYOrigin = oStopPos.Y;
			}
			else if(oStartPos.X >= oStopPos.X && oStartPos.Y <= oStopPos.Y)
			{
				nQuadRad = (Math.PI / 2) + ((Math.PI / 2) * nPercToTarget);
				nAngleOfItem = (Math.PI * 3/2) - (nQuadRad - Math.PI/2);

				nQuadXOrigin = oStartPos.X;
				nQuadYOrigin = oStopPos.Y;
			}

			nX = nQuadXOrigin + nXDif * Math.Cos(nQuadRad);
			nY = nQuadYOrigin - nYDif * Math.Sin(nQuadRad);

			oMissleTargetPos = new Rectangle((int)nX, (int)nY, 0, 0);

			return oMissleTargetPos;
		}

		//--------------------------------------------------------------------
		private Rectangle GetAAScreenPos(structAAFire oAAFire, MissleAttack oMissleAttack, double nPercToTarget, ref double nAngleOfAA, ref Rectangle[] oaSmokePositions)
		{
			// The AA shot travels in a straight line from its square on the target island to where
			// the missile will be at the shot's hit percent, moved by the shot's X and Y
			// deviation, which is zero for hits. A nPercToTarget above 1 carries a miss past that
			// point. The rotation adds a quarter turn to the angle between the two points.
			Rectangle oPos;
			Point oSourceIslandLocation, oTargetIslandLocation;
			Rectangle nMissleScreenPos;
			double nMissleAtHitPosAngle = 0;
			double nSmokeAngle = 0;

			oSourceIslandLocation = GetIslandFormLocation(oMissleAttack.TargetIslandGlobalID, oAAFire.m_nSourceX, oAAFire.m_nSourceY);
			
			//Now get the proper place along the angle where the missle would hit
			nMissleScreenPos = GetMissleScreenPos(oMissleAttack, oAAFire.m_nPercToHitAt / 100d, ref nMissleAtHitPosAngle, ref oaSmokePositions);

			oTargetIslandLocation = new Point(nMissleScreenPos.X + (int)oAAFire.m_nXDeviation,
											  nMissleScreenPos.Y + (int)oAAFire.m_nYDeviation);
			
			oPos = new Rectangle((int)(((oTargetIslandLocation.X - oSourceIslandLocation.X) * nPercToTarget) + oSourceIslandLocation.X),
				(int)(((oTargetIslandLocation.Y - oSourceIslandLocation.Y) * nPercToTarget) + oSourceIslandLocation.Y), 0, 0);
						
			nAngleOfAA = DSMath.CalculateRadAngle(oSourceIslandLocation.X, oSourceIslandLocation.Y, oTargetIslandLocation.X, oTargetIslandLocation.Y) + (Math.PI / 2);


			// Puffs that would fall before the AA square are placed at the AA square instead of
			// being left Empty, so all eight are drawn; GetScreenPos places them on its quarter
			// ellipse between the two points.
			oaSmokePositions = new Rectangle[8];
			double nLen = 0;
			for(int counter = 0; counter < 8; counter ++)
			{
				nLen = nPercToTarget - counter * m_nSMOKETRAILDIFFERENCE - m_nSMOKETRAILINIT;
				if(nLen > 0)
					oaSmokePositions[counter] = GetScreenPos(oSourceIslandLocation, oTargetIslandLocation, nLen, ref nSmokeAngle);
				else
					oaSmokePositions[counter] = GetScreenPos(oSourceIslandLocation, oTargetIslandLocation, 0, ref nSmokeAngle);
			}

			return oPos;
		}

		//--------------------------------------------------------------------
		private Rectangle GetAAScreenPos(structAAFire oAAFire, MMAttack oMMAttack, double nPercToTarget, ref double nAngleOfAA, ref Rectangle[] oaSmokePositions)
		{
			// Works like the missile version but aims at the ship's position at the hit percent
			// and adds no quarter turn to the rotation.
			Rectangle oPos;
			Point oSourceIslandLocation, oTargetIslandLocation;
			Rectangle nMMShipScreenPos;
			double nMMShipAtHitPosAngle = 0;
			double nSmokeAngle = 0;
	
			oSourceIslandLocation = GetIslandFormLocation(oMMAttack.TargetIslandGlobalID, oAAFire.m_nSourceX, oAAFire.m_nSourceY);
			//Now get the proper place along the angle where the ship would hit
			nMMShipScreenPos = GetMMShipScreenPos(oMMAttack, oAAFire.m_nPercToHitAt / 100d, ref nMMShipAtHitPosAngle);

			oTargetIslandLocation = new Point(nMMShipScreenPos.X + (int)oAAFire.m_nXDeviation,
											  nMMShipScreenPos.Y + (int)oAAFire.m_nYDeviation);

			oPos = new Rectangle((int)(((oTargetIslandLocation.X - oSourceIslandLocation.X) * nPercToTarget) + oSourceIslandLocation.X),
				(int)(((oTargetIslandLocation.Y - oSourceIslandLocation.Y) * nPercToTarget) + oSourceIslandLocation.Y), 0, 0);

			nAngleOfAA = DSMath.CalculateRadAngle(oSourceIslandLocation.X, oSourceIslandLocation.Y, oTargetIslandLocation.X, oTargetIslandLocation.Y);

			oaSmokePositions = new Rectangle[8];
			double nLen = 0;
			for(int counter = 0; counter < 8; counter ++)
			{
				nLen = nPercToTarget - counter * m_nSMOKETRAILDIFFERENCE - m_nSMOKETRAILINIT;
				if(nLen > 0)
					oaSmokePositions[counter] = GetScreenPos(oSourceIslandLocation, oTargetIslandLocation, nLen, ref nSmokeAngle);
				else
					oaSmokePositions[counter] = GetScreenPos(oSourceIslandLocation, oTargetIslandLocation, 0, ref nSmokeAngle);
			}

			return oPos;
		}

		//---------------------------------------------------------------
		public void Advance(double nElapsedTime)
		{
			// Moves the game on by nElapsedTime seconds in a fixed order: alerts, islands and
			// their AIs, missiles, metal marine attacks, then explosions. Damage from missile
			// impacts is applied wherever this runs, while island and MM updates are sent only by
			// the machine that owns the target island or manages its AI.
			DSSortedList oSquaresAlreadyDamaged = null;
			structAAFire oAAFire;
			MissleAttack oMissleAttack = null;
			MMAttack oMetalMarineAttack = null;
			Island oTrgtIsland = null;
			Island oShootingIsland = null;
			Island oMyIsland = null;
			Explosion oExplosion = null;
			Square oTrgtSqr = null;
			Point[] nSquaresInRadius;
			string sAAFireKey = "";
			string sBldExplosionKey = "";
			long nPercWhereHit = -1;
			double nTimeToDelayBldExplosion = 0;
			AI oTrgtIslandsAI = null;
			AI oSrcIslandsAI = null;
			AI oAI = null;
			bool bFound = false;
			Point oPoint = Point.Empty;

			m_oAlertManager.Advance(nElapsedTime);

			//First we advance all the islands				
			for(int lqIslandIdx = 0; lqIslandIdx < m_oIslands.Count; lqIslandIdx ++)
			{
				oShootingIsland = (Island)m_oIslands.GetByIndex(lqIslandIdx);
				oShootingIsland.Advance(nElapsedTime);

				//AI 
				if(oShootingIsland.AIOwnerGlobalID != "" && oShootingIsland.ImDead == false)
				{
					oAI = (AI)m_oAIs.GetByKey(oShootingIsland.AIOwnerGlobalID);
					if(oAI != null)
					{
						// An AI is advanced only by the machine recorded as its manager or by the
						// host. The host writes its own island ID as manager, so on the host it
						// takes over management of any AI it advances.
						if(oAI.ManagerGlobalID == m_oApp.MyIslandsGlobalID || m_oGameEngine.DirectPlay.IAmTheHost)
						{
							oAI.ManagerGlobalID = m_oApp.MyIslandsGlobalID;
							oAI.Advance(nElapsedTime, oShootingIsland);
						}
					}
				}
			
			}

			//Advancing Missle Attacks intheir arc to targets
			for(int qMissleAttack = 0; qMissleAttack < m_oMissleAttacks.Count; qMissleAttack ++)
			{
				if(qMissleAttack > m_oMissleAttacks.Count)
					break;
				
				oMissleAttack = (MissleAttack)m_oMissleAttacks.GetByIndex(qMissleAttack);
				// SoundIndex -1 means the launch sound has not been tried yet; -2 records that
				// PlaySound failed so it is not tried again on later frames.
				if(oMissleAttack.SoundIndex == -1)
				{
					if(oMissleAttack.IsAntiMatter == false)
						oMissleAttack.SoundIndex = m_oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_MISLAUNCH);
					else
						oMissleAttack.SoundIndex = m_oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_ANTIMATLAUNCH);
	
					if(oMissleAttack.SoundIndex == -1)
						oMissleAttack.SoundIndex = -2;
				}

				oMissleAttack.Advance(nElapsedTime);

				// Past 100 percent the missile arrives. A missile that AA shot down does no
				// damage; otherwise squares within ExplosionRadius of the target are damaged. The
				// attack is removed from the list in both cases.
				if(oMissleAttack.PercentAlongPath > 100)
				{
					if(oMissleAttack.GetsHit(ref nPercWhereHit) == true)
					{
						//Should not have missle explosion on island
					}
					else
					{
						oTrgtIsland = GetIsland(oMissleAttack.TargetIslandGlobalID);

						nSquaresInRadius = GetSquaresInRadius(oMissleAttack.ExplosionRadius, oMissleAttack.TargetX, oMissleAttack.TargetY);
						
						//if there is a ploosion, put it on the target
						if(oMissleAttack.IsAntiMatter == false)
							sBldExplosionKey = AddExplosion("", oMissleAttack.TargetIslandGlobalID, oMissleAttack.TargetX, oMissleAttack.TargetY, enumExplosionType.Building, false, true);
						
						//Damage everything inside the explosion radius
						oSquaresAlreadyDamaged = new DSSortedList();
						oPoint = Point.Empty;
						bFound = false;
						int x = 0;
						for(long qSquaresInRadius = 0; qSquaresInRadius < nSquaresInRadius.Length; qSquaresInRadius++)
						{
							oTrgtSqr = oTrgtIsland.GetSquare(nSquaresInRadius[qSquaresInRadius].X, nSquaresInRadius[qSquaresInRadius].Y);
							if(oTrgtSqr != null)
							{
								// Buildings can span several squares. Once any square of a
								// composite building is hit, every part of that building is
								// recorded in oSquaresAlreadyDamaged, so the building takes damage
								// only once per impact even when several of its squares are in the
								// radius. Keys are just a running counter.
								bFound = false;
								for(int qIdx = 0; qIdx < oSquaresAlreadyDamaged.Count; qIdx++)
								{
									oPoint = (Point)oSquaresAlreadyDamaged.GetByIndex(qIdx);
									if(oTrgtSqr.X == oPoint.X && oTrgtSqr.Y == oPoint.Y)
										bFound = true;
								}

								if(bFound == false)
								{
									DSSortedList oCompositeBldg = oTrgtIsland.GetCompositeBuilding(oTrgtSqr.X, oTrgtSqr.Y);
									for(int qIdx = 0; qIdx < oCompositeBldg.Count; qIdx ++)
									{
										oSquaresAlreadyDamaged.Add(x.ToString(), oCompositeBldg.GetByIndex(qIdx));
										x ++;
									}

									//Only damage that this square can take
									oTrgtSqr.DamageSquare(oMissleAttack.Offensive, oMissleAttack.TargetIslandGlobalID, sBldExplosionKey, oMissleAttack.IsAntiMatter);
								}
							}
						}
						
						//If the shooting island can see any of those around AA...let them see what the attacked square looks like now
						oShootingIsland = GetIsland(oMissleAttack.SourceIslandGlobalID);
						// Cleared first, so an AI found for an earlier missile is not taken for this one.
						oTrgtIslandsAI = null;
						oSrcIslandsAI = null;
						if(oTrgtIsland.AIOwnerGlobalID != "")
							oTrgtIslandsAI = (AI)m_oAIs.GetByKey(oTrgtIsland.AIOwnerGlobalID);
						if(oShootingIsland.AIOwnerGlobalID != "")
							oSrcIslandsAI = (AI)m_oAIs.GetByKey(oShootingIsland.AIOwnerGlobalID);

						oMyIsland = m_oApp.GetMyIsland().Island;
						// When this machine sees through the attacker's eyes, by shared vision or
						// by managing its AI, and also owns the target island or its AI, both the
						// local island's and the attacker's view of the target are refreshed
						// around the impact.
						if(HaveSharedVision(oShootingIsland, oMyIsland) || 
							(oSrcIslandsAI != null && oSrcIslandsAI.ManagerGlobalID == m_oApp.MyIslandsGlobalID))
						{
							if(oTrgtIsland.GlobalID == m_oApp.MyIslandsGlobalID ||
								(oTrgtIslandsAI != null && oTrgtIslandsAI.ManagerGlobalID == m_oApp.MyIslandsGlobalID))
							{
								//Update my memory of what I know of my target
								oTrgtIsland.UpdateSquaresICanSeeFromRefresh(oMissleAttack, oMyIsland);
								oTrgtIsland.UpdateSquaresICanSeeFromRefresh(oMissleAttack, oShootingIsland);
							}
						}

						// Only the machine that owns the target island, or manages its AI, sends
						// the damaged island out.
						if(oMissleAttack.TargetIslandGlobalID == m_oApp.MyIslandsGlobalID || 
							(oTrgtIslandsAI != null && oTrgtIslandsAI.ManagerGlobalID == m_oApp.MyIslandsGlobalID))
						{
							m_oApp.SendIslandUpdate(oTrgtIsland, oMissleAttack);
						}					
					}
					
					m_oMissleAttacks.RemoveAt(qMissleAttack);
				}
				else
				{
					//Start AA futility guns!!!
					for(int qAAShot = 0; qAAShot < oMissleAttack.AAFire.Count;qAAShot ++)
					{
						oAAFire = (structAAFire)oMissleAttack.AAFire.GetByIndex(qAAShot);
										
						// Each AA shot plays its launch sound once, when the missile reaches 20
						// percent before that shot's hit percent. oAAFire is an unboxed copy, so
						// the flag is stored back by removing the entry and adding the copy under
						// the same key.
						if(oAAFire.m_bLaunchSoundFired == false && oMissleAttack.PercentAlongPath >= (oAAFire.m_nPercToHitAt - 20))
						{
							oAAFire.m_bLaunchSoundFired = true;
							sAAFireKey = (string)oMissleAttack.AAFire.GetKey(qAAShot);
							oMissleAttack.AAFire.RemoveAt(qAAShot);
							oMissleAttack.AAFire.Add(sAAFireKey, oAAFire);
							m_oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_AALAUNCH);
						}
					}
				}
			}

			//Advancing metal marine attacks in their ships to their targets
			for(int qMMAttack = 0; qMMAttack < m_oMMAttacks.Count; qMMAttack ++)
			{
				if(qMMAttack > m_oMMAttacks.Count)
					break;
				
				oMetalMarineAttack = (MMAttack)m_oMMAttacks.GetByIndex(qMMAttack);

				// If the target island is gone, the attack ends as one the marines survived.
				oTrgtIsland = GetIsland(oMetalMarineAttack.TargetIslandGlobalID);
				
				if(oTrgtIsland == null)
				{
					MMAttackIsOver(oMetalMarineAttack.GlobalID, true);
					continue;//The person who killed the island has won
				}

				oMetalMarineAttack.Advance(nElapsedTime, oTrgtIsland);
				// The target's AI is looked up because the updates and recalls below are issued
				// only by the machine that owns the target island or manages its AI.
				if(oTrgtIsland.AIOwnerGlobalID != "")
					oTrgtIslandsAI = (AI)m_oAIs.GetByKey(oTrgtIsland.AIOwnerGlobalID);

				//Sending updates about this metal marine attack
				if(oMetalMarineAttack.TargetIslandGlobalID == m_oApp.MyIslandsGlobalID || 
					(oTrgtIsland.AIOwnerGlobalID != "" && oTrgtIslandsAI != null && oTrgtIslandsAI.ManagerGlobalID == m_oApp.MyIslandsGlobalID))
				{
					//Send every two seconds, or if they got destroyed
					if(oMetalMarineAttack.LastSent + 2 <= m_oGameEngine.AppTime || oMetalMarineAttack.MMStrength <= 0)
					{
						// An attack last sent at AppTime 10.0 is sent again once AppTime reaches
						// 12.0, or at once when its strength drops to 0.
						oMetalMarineAttack.LastSent = m_oGameEngine.AppTime;
						m_oApp.SendMMAttackUpdate(oMetalMarineAttack);
						m_oApp.SendIslandUpdate(oTrgtIsland);
					}
											
					//If they landed and were away for too long, send a tell to the recipients to send their metal marines home   
					if(oMetalMarineAttack.Landed == true && (oMetalMarineAttack.PercentAlongPath > 100 || oMetalMarineAttack.TimeSinceLastActed > 10))
					{
						// Landed marines are recalled when PercentAlongPath passes 100 or
						// TimeSinceLastActed exceeds 10; the other machines are told first, then
						// the attack is ended here, as survived on this path and as destroyed on
						// the next.
						m_oApp.SendMMHome(oMetalMarineAttack, true);
						MMAttackIsOver(oMetalMarineAttack.GlobalID, true);
					}
					//If they died, send a tell to the recipients to send their metal marine home
					else if(oMetalMarineAttack.MMStrength <= 0)
					{
						//Send a message to the target island to send its metal marines home immediatley
						m_oApp.SendMMHome(oMetalMarineAttack, false);
						MMAttackIsOver(oMetalMarineAttack.GlobalID, false);
					}
				}
				
				
				// As for missiles, if this machine sees through the attacker's eyes, the target's
				// visible squares are refreshed both for the local island and for the attacker.
				oShootingIsland = GetIsland(oMetalMarineAttack.SourceIslandGlobalID);
				if(oShootingIsland.AIOwnerGlobalID != "")
					oSrcIslandsAI = (AI)m_oAIs.GetByKey(oShootingIsland.AIOwnerGlobalID);

				oMyIsland = m_oApp.GetMyIsland().Island;
				if(HaveSharedVision(oShootingIsland, oMyIsland) || 
					(oShootingIsland.AIOwnerGlobalID != "" && oSrcIslandsAI != null && oSrcIslandsAI.ManagerGlobalID == m_oApp.MyIslandsGlobalID))
				{
					oTrgtIsland = GetIsland(oMetalMarineAttack.TargetIslandGlobalID);
					if(oTrgtIsland != null)
					{
						//Update my memory of what I know of my target
						oTrgtIsland.UpdateSquaresICanSeeFromRefresh(oMetalMarineAttack, oMyIsland);
						oTrgtIsland.UpdateSquaresICanSeeFromRefresh(oMetalMarineAttack, oShootingIsland);
					}	
				}
			}

			for(int qExplosion = 0; qExplosion < m_oExplosions.Count; qExplosion ++)
			{
				//If this explosion has ended
				if(qExplosion > m_oExplosions.Count)
					return;

				oExplosion = (Explosion)m_oExplosions.GetByIndex(qExplosion);
				
				oExplosion.Advance(nElapsedTime, m_oExplosions, m_oGameEngine);

				if(oExplosion.ExplosionType == enumExplosionType.Building)
					nTimeToDelayBldExplosion = Game.m_cBLDEXPLO_NUMFRAMES * Game.m_cBLDEXPLO_TIMEPERFRAMES;
				else
					nTimeToDelayBldExplosion = Game.m_cMMEXPLO_NUMFRAMES * Game.m_cMMEXPLO_TIMEPERFRAMES;

								
				if(oExplosion.TimeIntoExplosion > nTimeToDelayBldExplosion)
					m_oExplosions.RemoveAt(qExplosion);
			}
		}
		
		//--------------------------------------------------------------------
		public bool GameIsOver()
		{
			// Starts from true and turns false when a live island still has a live island not on
			// its team, or when an island has not placed its bases yet. Unless
			// m_cAUTOWINFORONEPLAYER is set, a game holding a single island never ends. The first
			// time it returns true it records the end time and the winner, which is the last live
			// island in list order, or null if none is alive.
			bool bGameIsOver = true;
			Island oTheirIsland = null;
			Island oMyIsland = null;
			Island oIsland = null;

			for(int qIslandIdx = 0; qIslandIdx < m_oIslands.Count; qIslandIdx ++)
			{
				oMyIsland = (Island)m_oIslands.GetByIndex(qIslandIdx);

				//I am dead, don't have to check the others, obviously I lost
				if(oMyIsland.ImDead == false)
				{
					oIsland = oMyIsland;

					if(m_cAUTOWINFORONEPLAYER == false)
					{
						// Example: with islands A and B on one team and C dead, neither A nor B
						// finds a live enemy, so the game is over and B, listed after A, is
						// recorded as the winner.
						if(m_oIslands.Count == 1)
						{
							bGameIsOver = false;
							break;
						}
					}
					
					for(int qIdx = 0; qIdx < m_oIslands.Count; qIdx ++)
					{
						oTheirIsland = (Island)m_oIslands.GetByIndex(qIdx);
						//if they are our enemy, and their island is not dead, game is not over yet!!
						if(OnSameTeam(oMyIsland, oTheirIsland) == false && oTheirIsland.ImDead == false)
						{
							bGameIsOver = false;
							break;
						}
					}//for(int qIdx = 0; qIdx < m_oIslands.Count; qIdx ++)
				}
				if(oMyIsland.BasesPlaced == false)
					bGameIsOver = false;
			}//for(int qIslandIdx = 0; qIslandIdx < m_oIslands.Count; qIslandIdx ++)

			if(bGameIsOver == true && m_dtGameEndTime == System.DateTime.MinValue)
			{
				m_dtGameEndTime = System.DateTime.Now;
				m_oWinningTeam = oIsland;
			}

			return bGameIsOver;
		}
		
		//--------------------------------------------------------------------
		public void MMAttackIsOver(string sMMGlobalID, bool bMMSurvived)
		{
			// Ends one metal marine attack: works out where an explosion would go, adds it if the
			// marines died, frees the source square and removes the attack. An ID not found in
			// MetalMarineAttacks throws.
			Rectangle oAttackLocation = Rectangle.Empty;
			MMAttack oMMAttack = null;
			MMIslandForm oMMAttackGUI = null;
			Island oSrcIsland = null;
			Square oSrcSqr = null;
			long nPercWhereHit = 0;
			double nAngle = 0;

			//Remove the graphic of the attack
			oMMAttack = (MMAttack)MetalMarineAttacks.GetByKey(sMMGlobalID);
			if(oMMAttack != null)
			{//If we are still in the attack...

				//Get location of where to place the explosion
				if(oMMAttack.Launched == true && oMMAttack.Landed == false)
				{//They died in transit
					// In flight, the explosion goes where AA hit the ship, shifted 20 pixels left
					// and 20 down.
					oMMAttack.GetsHit(ref nPercWhereHit);
					oAttackLocation = GetMMShipScreenPos(oMMAttack, nPercWhereHit / 100d, ref nAngle);
					oAttackLocation = new Rectangle(oAttackLocation.X - 20, oAttackLocation.Y + 20, oAttackLocation.Width, oAttackLocation.Height);
				}
				else
				{//They landed
					oMMAttackGUI = m_oApp.GetIsland(oMMAttack.TargetIslandGlobalID);
					oAttackLocation = oMMAttackGUI.GetScrTerrainPosFromSquare(oMMAttack.TargetX, oMMAttack.TargetY);
					// Landed: from the square's top left corner the point moves to the marine
					// sprite's spot and then to where a centered AA explosion cell starts. X moves
					// by (int)(62 - 16.5) = 45 and (int)(16.5 - 41) = -24, Y by 64 - 37 = 27 and
					// (int)(18.5 - 42) = -23, and then both by the landing offset.
					oAttackLocation.X += (int)(m_cSQRW_TRN - m_cSQRW_MM / 2d);
					oAttackLocation.Y += (int)(m_cSQRH_TRN * 2 - m_cSQRH_MM);
					oAttackLocation.X += (int)((m_cSQRW_MM / 2d) - (m_cSQRW_AAEXPLO / 2d));
					oAttackLocation.Y += (int)((m_cSQRH_MM / 2d) - (m_cSQRH_AAEXPLO / 2d));
					//Make it offset from the exact square a little bit
					oAttackLocation.X += (int)oMMAttack.LandedPosOffsetX;
					oAttackLocation.Y += (int)oMMAttack.LandedPosOffsetY;
				}

				//Every metal marine attack gets the same animation
				//Add a missle explosion there
				if(bMMSurvived == false)
				{
					if(oMMAttack.Launched == true && oMMAttack.Landed == false)
						AddAAExplosion(oAttackLocation, oMMAttack.TargetIslandGlobalID);
					else
						AddMMExplosion(oMMAttack.TargetX, oMMAttack.TargetY, oMMAttack.TargetIslandGlobalID);
				}

				//Tell the source MM that the attack is over
				oSrcIsland = GetIsland(oMMAttack.SourceIslandGlobalID);
				// The source square is told the marines are back: MMIsOverseas is cleared and
				// Armed is set only when they survived.
				oSrcSqr = oSrcIsland.GetSquare(oMMAttack.SourceX, oMMAttack.SourceY);
				oSrcSqr.MMIsOverseas = false;
				oSrcSqr.Armed = bMMSurvived;	//They still have mms at home if the attack did not destroy them

				//Remove the record of the attack
				MetalMarineAttacks.Remove(sMMGlobalID);	
			}
			else
				throw new System.Exception("Unable to find attack with GlobalID of <" + sMMGlobalID + ">.");

			return;
		}

		//-------------------------------------------------------------------------------------
		public bool CanIAffordFuel(Island oMyIsland, double nFuelNeeded, ref string sFailureMessage)
		{
			// Checks without spending. If the island's own fuel is short, each approved teammate
			// adds the smaller of its remaining share, FuelSharedPerMinute minus FuelSharedUsed,
			// and the fuel it holds. Needing 100 with 40 of its own and one teammate whose share
			// of 50 has 20 used and who holds 25, the total is 40 + min(30, 25) = 65, so the call
			// fails with "You need 100 fuel but only have access to 65 fuel".
			Island oIsland = null;
			double nFuelCanDispense = 0;
			bool bAccomplished = false;

			sFailureMessage = "";

			if(oMyIsland.Fuel >= nFuelNeeded)
			{
				bAccomplished = true;
			}
			else
			{
				{
					nFuelCanDispense = oMyIsland.Fuel;
					for(int qIslandIdx = 0; qIslandIdx <= m_oIslands.Count - 1; qIslandIdx++)
					{
						oIsland = (Island)m_oIslands.GetByIndex(qIslandIdx);
						if(oIsland != oMyIsland && OnSameTeam(oMyIsland, oIsland) == true && oIsland.TeamJoinApproved == true)
						{
							nFuelCanDispense += DSMisc.Min(oIsland.FuelSharedPerMinute - oIsland.FuelSharedUsed, oIsland.Fuel);
						}
					}

					if(nFuelCanDispense >= nFuelNeeded)
						bAccomplished = true;
					else
						sFailureMessage = "You need " + ((long)nFuelNeeded).ToString() + " fuel but only have access to " + ((long)nFuelCanDispense).ToString() + " fuel";
				}
			}

			return bAccomplished;
		}

		//-------------------------------------------------------------------------------------
		public string PayFuel(Island oMyIsland, double nFuelCost)
		{
			// Spends fuel: own fuel first; if that is short it is emptied and the rest is split
			// evenly over approved teammates, each giving its even part or, if smaller, what
			// remains of its share. Each teammate's payment is sent out with SendTakingResources,
			// a payment of 0 included. With cost 100, own fuel 40 and two teammates with at least
			// 30 share left, each gives 30, own fuel ends at 0 and the message reads "Your team
			// pitched in 60 fuel".
			DSSortedList oIslandsInTeam = new DSSortedList();
			Island oIsland = null;
			string sTeamHasPitched = "";
			double nFuelThisIslandHasFrom = 0;
			double nFuelCanGet = nFuelCost;
			double nFuelPerIsland = 0;
			double nTeamContribution = 0;

			//This is true if your main control source for fuel has enough to fire the MM by itself
			if(oMyIsland.Fuel >= nFuelCost)
			{
				oMyIsland.Fuel = oMyIsland.Fuel - nFuelCost;
			}
			else
			{
				nFuelCanGet = nFuelCanGet - oMyIsland.Fuel;
				oMyIsland.Fuel = 0;

				//Get Teams Islands-------
				for(int qIslandIdx = 0; qIslandIdx <= m_oIslands.Count - 1; qIslandIdx++)
				{
					oIsland = (Island)m_oIslands.GetByIndex(qIslandIdx);
					if(oIsland != oMyIsland && OnSameTeam(oMyIsland, oIsland) == true && oIsland.TeamJoinApproved == true)
					{
						oIslandsInTeam.Add(oIsland.GlobalID, oIsland);
					}
				}

				nFuelPerIsland = nFuelCanGet / oIslandsInTeam.Count;

				//Take the fuel
				for(int qIslandIdx = 0; qIslandIdx <= oIslandsInTeam.Count - 1; qIslandIdx ++)
				{
					oIsland = (Island)oIslandsInTeam.GetByIndex(qIslandIdx);

					// When a teammate's remaining share is under its even part, only that remaining
					// share is taken, and none once it is used up. For example, an even part of 20
					// and a remaining share of 5 gives 5.
					if((oIsland.FuelSharedPerMinute - oIsland.FuelSharedUsed) < nFuelPerIsland)
						nFuelThisIslandHasFrom = DSMisc.Max(oIsland.FuelSharedPerMinute - oIsland.FuelSharedUsed, 0);
					else
						nFuelThisIslandHasFrom = nFuelPerIsland;
					
					oIsland.FuelSharedUsed = oIsland.FuelSharedUsed + nFuelThisIslandHasFrom;
					oIsland.Fuel = oIsland.Fuel - nFuelThisIslandHasFrom;
					nFuelCanGet = nFuelCanGet - nFuelThisIslandHasFrom;
					nTeamContribution = nTeamContribution + nFuelThisIslandHasFrom;

					m_oApp.SendTakingResources(oIsland, 0, nFuelThisIslandHasFrom);
				}

				if(nTeamContribution > 0)
				{
					// The contribution is rounded up for the message: 29.2 shows as 30.
					sTeamHasPitched = "Your team pitched in " + ((long)Math.Ceiling(nTeamContribution)).ToString() + " fuel";
				}

				oMyIsland.Fuel = oMyIsland.Fuel - nFuelCanGet;
			}

			return sTeamHasPitched;
		}

		//-------------------------------------------------------------------------------------
		public bool CanIAffordCredits(Island oMyIsland, double nMoneyNeeded, ref string sFailureMessage)
		{
			// Same check as CanIAffordFuel, using credits and the credit sharing fields.
			Island oIsland = null;
			double nMoneyCanDispense = 0;
			bool bAccomplished = false;

			sFailureMessage = "";

			if(oMyIsland.Credits >= nMoneyNeeded)
			{
				bAccomplished = true;
			}
			else
			{
				{
					nMoneyCanDispense = oMyIsland.Credits;
					for(int qIslandIdx = 0; qIslandIdx <= m_oIslands.Count - 1; qIslandIdx++)
					{
						oIsland = (Island)m_oIslands.GetByIndex(qIslandIdx);
						if(oIsland != oMyIsland && OnSameTeam(oMyIsland, oIsland) == true && oIsland.TeamJoinApproved == true)
						{
							nMoneyCanDispense += DSMisc.Min(oIsland.CreditsSharedPerMinute - oIsland.CreditsSharedUsed, oIsland.Credits);
						}
					}

					if(nMoneyCanDispense >= nMoneyNeeded)
						bAccomplished = true;
					else
						sFailureMessage = "You need " + ((long)nMoneyNeeded).ToString() + " credits but only have access to " + ((long)nMoneyCanDispense).ToString() + " credits";
				}
			}

			return bAccomplished;
		}

		//-------------------------------------------------------------------------------------
		public string PayCredits(Island oMyIsland, double nCost)
		{
			// Same payment scheme as PayFuel, with the amount sent as credits and the message
			// naming the purchase.
			DSSortedList oIslandsInTeam = new DSSortedList();
			Island oIsland = null;
			string sTeamHasPitched = "";
			double nCreditsThisIslandHasFrom = 0;
			double nCreditsCanGet = nCost;
			double nCreditsPerIsland = 0;
			double nTeamContribution = 0;

			//This is true if your main control source for credits has enough by itself
			if(oMyIsland.Credits >= nCost)
			{
				oMyIsland.Credits = oMyIsland.Credits - nCost;
			}
			else
			{
				nCreditsCanGet = nCreditsCanGet - oMyIsland.Credits;
				oMyIsland.Credits = 0;

				//Get Teams Islands-------
				for(int qIslandIdx = 0; qIslandIdx <= m_oIslands.Count - 1; qIslandIdx++)
				{
					oIsland = (Island)m_oIslands.GetByIndex(qIslandIdx);
					if(oIsland != oMyIsland && OnSameTeam(oMyIsland, oIsland) == true && oIsland.TeamJoinApproved == true)
					{
						oIslandsInTeam.Add(oIsland.GlobalID, oIsland);
					}
				}

				nCreditsPerIsland = nCreditsCanGet / oIslandsInTeam.Count;

				//Take the credits
				for(int qIslandIdx = 0; qIslandIdx <= oIslandsInTeam.Count - 1; qIslandIdx ++)
				{
					oIsland = (Island)oIslandsInTeam.GetByIndex(qIslandIdx);
					if((oIsland.CreditsSharedPerMinute - oIsland.CreditsSharedUsed) < nCreditsPerIsland)
						nCreditsThisIslandHasFrom = DSMisc.Max(oIsland.CreditsSharedPerMinute - oIsland.CreditsSharedUsed, 0);
					else
						nCreditsThisIslandHasFrom = nCreditsPerIsland;
					
					oIsland.CreditsSharedUsed = oIsland.CreditsSharedUsed + nCreditsThisIslandHasFrom;
					oIsland.Credits = oIsland.Credits - nCreditsThisIslandHasFrom;
					nCreditsCanGet = nCreditsCanGet - nCreditsThisIslandHasFrom;
					nTeamContribution = nTeamContribution + nCreditsThisIslandHasFrom;

					m_oApp.SendTakingResources(oIsland, nCreditsThisIslandHasFrom, 0);
				}

				if(nTeamContribution > 0)
				{
					sTeamHasPitched = "Your team pitched in " + ((long)Math.Ceiling(nTeamContribution)).ToString() + " credits for that purchase";
				}

				oMyIsland.Credits = oMyIsland.Credits - nCreditsCanGet;
			}

			return sTeamHasPitched;
		}
		
		//---------------------------------------------------------------
		public void AddIsland(Island oIsland)
		{
			// Adding an island whose GlobalID is already present replaces the old entry, keeping
			// one entry per ID.
			if(m_oIslands.ContainsKey(oIsland.GlobalID) == true)
				m_oIslands.Remove(oIsland.GlobalID);

			m_oIslands.Add(oIsland.GlobalID, oIsland);
		}

		//---------------------------------------------------------------
		public void RemoveIsland(string sIslandGlobalID)
		{
			if(m_oIslands.ContainsKey(sIslandGlobalID) == true)
				m_oIslands.Remove(sIslandGlobalID);
		}

		//---------------------------------------------------------------
		public bool HaveSharedVision(Island oPlayer1, Island oPlayer2)
		{
			// Vision is shared only between islands on the same team. An island shares with
			// itself; otherwise the team head is the island player 1 has joined, or player 1
			// itself if it joined none, and that head's TeamSetup.SharedVision decides. Only
			// player 1's side of the pair is consulted.
			bool bVision = false;
			Island oPlayer1Team = null;

			if(OnSameTeam(oPlayer1, oPlayer2) == true)
			{
				if(oPlayer1.GlobalIDOfPlayerWhoseTeamImOn.Length > 0)
					oPlayer1Team = GetIsland(oPlayer1.GlobalIDOfPlayerWhoseTeamImOn);
				else
					oPlayer1Team = oPlayer1;

				//Sharing visions on both the requesters end and the give end (no visions for handicaps!)
				
				if(oPlayer1 == oPlayer2 || (oPlayer1Team != null && oPlayer1Team.TeamSetup != null && oPlayer1Team.TeamSetup.SharedVision == true))
					bVision = true;
				else
					bVision = false;
			}
			else
			{
				bVision = false;
			}
			

			return bVision;
		}

		//---------------------------------------------------------------
		public bool OnSameTeam(Island oPlayer1, Island oPlayer2)
		{
			// The last case requires a non-empty team ID, so two islands that have joined no one
			// are not matched through two empty strings.
			bool bSameTeam = false;

			//Island1 is on island2's team
			//Island2 is on island1's team
			//Island1 and 2 are the same island
			//Both islands belong to the same team
			if(oPlayer1.GlobalID == oPlayer2.GlobalIDOfPlayerWhoseTeamImOn ||
				oPlayer2.GlobalID == oPlayer1.GlobalIDOfPlayerWhoseTeamImOn ||
				oPlayer1.GlobalID == oPlayer2.GlobalID ||
				(oPlayer1.GlobalIDOfPlayerWhoseTeamImOn == oPlayer2.GlobalIDOfPlayerWhoseTeamImOn && oPlayer2.GlobalIDOfPlayerWhoseTeamImOn != ""))
				bSameTeam = true;
			else
				bSameTeam = false;

			return bSameTeam;
		}

		//---------------------------------------------------------------
		public Island GetTeamsIsland(string sGlobalID)
		{
			Island oTeam;
			Island oIsland;

			// An island with a TeamSetup is its own team head; otherwise the head is the island it
			// joined, or null when it joined none.
			oIsland = GetIsland(sGlobalID);
			if(oIsland.TeamSetup != null)
				oTeam = oIsland;
			else
				if(oIsland.GlobalIDOfPlayerWhoseTeamImOn != "")
					oTeam = GetIsland(oIsland.GlobalIDOfPlayerWhoseTeamImOn);
				else
					oTeam = null;


			return oTeam;
		}

		//---------------------------------------------------------------
		public int GetNewIslandColor()
		{
			int lnNewColor = 0;

			// Colors are handed out in palette order and wrap after the last one, so with 23
			// entries the 24th island gets Red again.
			lnNewColor = GetIndexedColor(m_nNextFreeColor);
			m_nNextFreeColor ++;

			return lnNewColor;
		}

		//---------------------------------------------------------------
		public static int GetIndexedColor(int nIndex)
		{
			int nNewColor = 0;
			int nPositionInSerial = 0;
			Color[] oColors = new Color[]  {Color.Red, Color.Blue, Color.Green, Color.Purple, Color.Orange, 
										   Color.Gold, Color.Pink, Color.Silver, Color.Teal, Color.White,
										   Color.Brown, Color.Aqua, Color.Beige, Color.Cyan, Color.DarkBlue,
										   Color.DarkGreen, Color.DarkRed, Color.HotPink, Color.LightBlue,
										   Color.LightSkyBlue, Color.DeepPink, Color.PaleGreen, Color.Black};

			// The modulo wraps the index into the 23 color palette: 0 is Red, 22 is Black and 23
			// is Red again.
			nPositionInSerial = nIndex % oColors.Length;
			nNewColor = oColors[nPositionInSerial].ToArgb();

			return nNewColor;
		}

		//--------------------------------------------------------------------
		public void CalculateAAFireForMissles(DSSortedList oMissles)
		{
			// Plans all AA fire against one volley before it flies. The target island comes from
			// the first missile, so a volley is expected to share one target. Shots go at missiles
			// in list order and move to the next missile only after a hit; once every missile has
			// taken a hit, further shots pick random missiles. A hit lands at 70 to 85 percent of
			// the path with no deviation, a miss at 60 to 100 with up to 20 pixels of deviation
			// each way. Shots with no chance add no fire.
			long nNumShots = 0;
			long lMissleIdx = 0;
			long nMissleToGoAt = 0;
			double nChanceAAHits = 0;
			Island oTargetIsland = null;
			DSSortedList oAAShotsCloseToTarget = null;
			MissleAttack oMissleAttack = null;
			Square oAASquare = null;

			oTargetIsland = GetIsland(((MissleAttack)oMissles.GetByIndex(0)).TargetIslandGlobalID);
			oAAShotsCloseToTarget = oTargetIsland.GetAAShots();
			for(int qIdx = 0; qIdx < oAAShotsCloseToTarget.Count; qIdx ++)
			{
				oAASquare = (Square)oAAShotsCloseToTarget.GetByIndex(qIdx);
				// Convert.ToInt64 turns a null from a failed stat lookup into 0, which means no
				// shots from that square.
				nNumShots = Convert.ToInt64(Game.GetBldStat(oAASquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_NUMSHOTS_CLMN));
				
				//Put a shot at each missle
				for(int qAAShot = 0; qAAShot < nNumShots; qAAShot ++)
				{
					if(lMissleIdx >= oMissles.Count)
						nMissleToGoAt = DSMisc.GetRnd(0, oMissles.Count - 1);
					else
						nMissleToGoAt = lMissleIdx;

					oMissleAttack = (MissleAttack)oMissles.GetByIndex((int)nMissleToGoAt);
					nChanceAAHits = ChanceAAFireWillHit(oAASquare, oTargetIsland, oMissleAttack.TargetX, oMissleAttack.TargetY);

					//This AA has a chance to hit
					if(nChanceAAHits > 0)
					{
						if(DSMisc.GetRnd() <= nChanceAAHits)
						{
							//This allows us to lessen the attack for ones that hit.
							oMissleAttack.AddAAFire(oAASquare.X, oAASquare.Y, true, DSMisc.GetRnd(70, 85), 0, 0);
							lMissleIdx ++;
						}
						else
						{
							oMissleAttack.AddAAFire(oAASquare.X, oAASquare.Y, false, DSMisc.GetRnd(60, 100), DSMisc.GetRnd(-20, 20), DSMisc.GetRnd(-20, 20));
						}
					}
				}
			}
		}

		//--------------------------------------------------------------------
		public void CalculateAAFireForMetalMarines(MMAttack oMetalMarinesAttack)
		{
			// Plans AA fire against one ship: every shot of every AA square aims at it, hits
			// landing at 75 to 100 percent. Adding the attack to MetalMarineAttacks at the end is
			// what makes Advance and Render2DAfterForms see it.
			long nNumShots = 0;
			double nChanceAAHits = 0;
			Island oTargetIsland = null;
			DSSortedList oAAShotsCloseToTarget = null;
			Square oAASquare = null;

			oTargetIsland = GetIsland(oMetalMarinesAttack.TargetIslandGlobalID);
			oAAShotsCloseToTarget = oTargetIsland.GetAAShots();
			for(int qIdx = 0; qIdx < oAAShotsCloseToTarget.Count; qIdx ++)
			{
				oAASquare = (Square)oAAShotsCloseToTarget.GetByIndex(qIdx);
				nNumShots = Convert.ToInt64(Game.GetBldStat(oAASquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_NUMSHOTS_CLMN));

				//Each one gets to shoot at the MM
				for(int qAAShot = 0; qAAShot < nNumShots; qAAShot ++)
				{
					nChanceAAHits = ChanceAAFireWillHit(oAASquare, oTargetIsland, oMetalMarinesAttack.TargetX, oMetalMarinesAttack.TargetY);

					//This AA has a chance to hit
					if(nChanceAAHits > 0)
					{
						if(DSMisc.GetRnd() <= nChanceAAHits)
						{
							oMetalMarinesAttack.AddAAFire(oAASquare.X, oAASquare.Y, true, DSMisc.GetRnd(75, 100), 0, 0);
						}
						else
						{
							oMetalMarinesAttack.AddAAFire(oAASquare.X, oAASquare.Y, false, DSMisc.GetRnd(60, 100), DSMisc.GetRnd(-20, 20), DSMisc.GetRnd(-20, 20));
						}
					}
				}
			}

			//Add the missle
			m_oMMAttacks.Add(oMetalMarinesAttack.GlobalID, oMetalMarinesAttack);
		}

		//--------------------------------------------------------------------
		public double ChanceAAFireWillHit(Square oAASquare, Island oTargetIsland, long nTargetX, long nTargetY)
		{
			double nChanceAAHits = 0;
			double nXTrgt = 0;
			double nYTrgt = 0;
			double nXAASrc = 0;
			double nYAASrc = 0;
			double nYTrgtOddColOffset;
			double nYAASrcOddColOffset;
			double nRadAngle = 0;
			double nRadAngleDiff = 0;
			double nDist = 0;
			double nSqAACanHitExact = 0;
			int nSqAACanHit = 0;

			// Squares are turned into staggered pixel coordinates: x = 31 × column and y = 32 ×
			// row, plus 16 on odd columns, so column 3, row 2 gives (93, 80). The angle between
			// them is adjusted for the island's Direction and compared with that island's
			// reference angle, and the distance is measured with GetDistance.
			nChanceAAHits = 0;
			nYTrgtOddColOffset = 0;
			if(nTargetX % 2 != 0)
				nYTrgtOddColOffset = (float)(Game.m_cSQRH_TRN) / 2f;
			nXTrgt = Game.m_cSQRW_TRN / 2f * nTargetX;
			nYTrgt = Game.m_cSQRH_TRN * nTargetY + nYTrgtOddColOffset;

			nYAASrcOddColOffset = 0;
			if(oAASquare.X % 2 != 0)
				nYAASrcOddColOffset = (float)(Game.m_cSQRH_TRN) / 2f;
			nXAASrc = Game.m_cSQRW_TRN / 2f * oAASquare.X;
			nYAASrc = Game.m_cSQRH_TRN * oAASquare.Y + nYAASrcOddColOffset;

			nRadAngle = DSMath.CalculateRadAngle(nXTrgt, nYAASrc, nXAASrc, nYTrgt);
			if(oTargetIsland.Direction == enumIslandDirection.FacingSouthEast)
				nRadAngle = nRadAngle + 0.3089307169126103;
			if(oTargetIsland.Direction == enumIslandDirection.FacingNorthWest)
				nRadAngle = nRadAngle + 0.3089307169126103;
			if(oTargetIsland.Direction == enumIslandDirection.FacingNorthEast)
				nRadAngle = nRadAngle - 0.5328439215865144;

			nRadAngle = DSMath.NormalizeRadAngle(nRadAngle);
			// The reference angle starts at π/4 and adds a quarter turn per Direction value, so a
			// Direction of 2 gives 5π/4.
			nRadAngleDiff = DSMath.AngleDegDiff(nRadAngle, (.25 * Math.PI) + (Math.PI / 2) * oTargetIsland.Direction);
			nDist = GetDistance(oAASquare.X, oAASquare.Y, nTargetX, nTargetY);

			//Explanation:  the grid orientation is set differently as we travel through different islands.  This
			//screws up our calculations where the angle of where the attack +- a few degrees of where the visual attack would hit.
			//The real differences should be accounted for in the above ifs.  BUT the rotation of our grid is a degree of 22.5.  This is
			//recognized in Physics.
			//Problem:
			//		The real measuring stick for regions is squares-not degrees!  Circles is a good repersentation and
			//		works for itself when the island orientiation is 0 but, when that circle is placed in different dimensions
			//		normal angles defining the circle does not work.  ABCDEA != ABCDEA.  New angle numbers have to be defined to
			//		serve the physics correctly.  Increasing by the 22.5 for a change in island orientation works for
			//		East-West, West-East, but North-South, South-North need to increase in intensity of degrees by the number
			//		pi/ 2.  <<-- Basically I realized my problem is not rotating my dimensional cords on my grid, it is
			//		degrees which I defined as a cartor function.

			//Square offset to attacking square
			nSqAACanHitExact = Math.Sin(nRadAngleDiff) * nDist;

			// The side offset is rounded up unless its fraction is under 0.1: 2.05 gives 2 and 2.3
			// gives 3. AA can fire when the target is within AA Range by distance, or when this
			// rounded offset is under the range and the angle difference is under a quarter turn;
			// the chance itself then comes from the island's CalculateChanceToHit.
			if(nSqAACanHitExact - Math.Floor(nSqAACanHitExact) < .1)
				nSqAACanHit = (int)Math.Floor(nSqAACanHitExact);
			else
				nSqAACanHit = (int)Math.Ceiling(nSqAACanHitExact);
			
			//Out of Range <-- map distance    
			//Not within predefined pie-arc <-- degrees    
			//Not within a square less than the AA unit (verticle)  (DEFINITELY NOT A MAP DISTANCE)
			
			if(nDist <= (int)Game.GetBldStat(oAASquare.GobBuildingKey, m_cGOB_BLDSTATS_AARANGE_CLMN) || 
				(nSqAACanHit < (int)Game.GetBldStat(oAASquare.GobBuildingKey, m_cGOB_BLDSTATS_AARANGE_CLMN) && nRadAngleDiff < (Math.PI / 2)))
				nChanceAAHits = oTargetIsland.CalculateChanceToHit(oAASquare.X, oAASquare.Y, nTargetX, nTargetY);
			else
				nChanceAAHits = 0;

			return nChanceAAHits;
		}

		//---------------------------------------------------------------
		public DSSortedList AddMissleAttacks(string sSourceGlobalID, long nSourceX, long nSourceY, string sTargetGlobalID, long nTargetX, long nTargetY, long nNumAttacks, bool bAddAAFire, bool bIsAntiMatter, long nExplosionRadius, out bool bFiredMissles, out string sFailureMessage)
		{
			// Builds one volley of nNumAttacks missiles if the island and its team can pay the
			// launcher's fuel cost, which is charged once for the whole volley. Offense is split
			// evenly: 300 over 3 shots gives 100 per missile. AA fire is planned here, but the
			// missiles are only returned; this method does not put them in MissleAttacks. When
			// fuel is short, bFiredMissles is false and the returned list is empty.
			DSSortedList oMissles = new DSSortedList();
			MissleAttack oMissle = null;
			Island oMyIsland = null;
			Square oMissleLauncher = null;
			double nOffense = 0;
			double nMissleCost = 0;
			string sTeamPitchedInRecord = "";
			
			sFailureMessage = "";
			oMyIsland = GetIsland(sSourceGlobalID);
			oMissleLauncher = oMyIsland.GetSquare(nSourceX, nSourceY);
			nOffense = Convert.ToDouble(Game.GetBldStat(oMissleLauncher.GobBuildingKey, Game.m_cGOB_BLDSTATS_OFFENSIVE_CLMN));
			nOffense = nOffense / nNumAttacks;
			nMissleCost = Convert.ToDouble(Game.GetBldStat(oMissleLauncher.GobBuildingKey, Game.m_cGOB_BLDSTATS_FUELTOFIRE_CLMN));
				
			if(CanIAffordFuel(oMyIsland, nMissleCost, ref sFailureMessage) == true)
			{
				sTeamPitchedInRecord = PayFuel(oMyIsland, nMissleCost);
				bFiredMissles = true;

				//Must calculate our AA fire BEFORE the missles get launched
				//Add the attack graphics
				for(int qBldgIdx = 0; qBldgIdx < nNumAttacks; qBldgIdx ++)
				{
					oMissle = new MissleAttack();
					oMissle.SourceIslandGlobalID = sSourceGlobalID;
					oMissle.SourceX = nSourceX;
					oMissle.SourceY = nSourceY;
					oMissle.TargetIslandGlobalID = sTargetGlobalID;
					oMissle.TargetX = nTargetX;
					oMissle.TargetY = nTargetY;
					oMissle.ShotNumber = qBldgIdx + 1;
					oMissle.TotalNumberOfShots = nNumAttacks;
					oMissle.Offensive = nOffense;
					oMissle.IsAntiMatter = bIsAntiMatter;
					oMissle.ExplosionRadius = nExplosionRadius;
					oMissle.Color = oMyIsland.Color;
					oMissles.Add(oMissle.GlobalID, oMissle);
				}

				if(bAddAAFire == true)
					CalculateAAFireForMissles(oMissles);
					
				if(sTeamPitchedInRecord.Length > 0)
					m_oApp.UpdateStatus(m_cALERT_MONEY + sTeamPitchedInRecord);
			}
			else
			{
				bFiredMissles = false;
			}

			return oMissles;
		}

		//---------------------------------------------------------------
		public MMAttack AttackWithMetalMarine(string sSourceGlobalID, long nSourceX, long nSourceY, string sTargetGlobalID, long nTargetX, long nTargetY, double nMMStrength, double nMMOffense, out bool bFiredMetalMarine, out string sFailureMessage)
		{
			// The target square is the one the attacker can see, so the water check uses the
			// attacker's knowledge of that island. The landing check comes before payment, so a
			// refused landing costs nothing. On success the attack is created with a zero landing
			// offset and registered through CalculateAAFireForMetalMarines; otherwise null is
			// returned.
			MMAttack oMetalMarineAttack = null;
			Island oMyIsland = null;
			Island oOpponent = null;
			Square oSrcSquare = null;
			Square oTrgtSquare = null;
			double nMissleCost = 0;
			string sTeamPitchedInRecord = "";
			
			sFailureMessage = "";
			oMyIsland = GetIsland(sSourceGlobalID);
			oSrcSquare = oMyIsland.GetSquare(nSourceX, nSourceY);
			oOpponent = GetIsland(sTargetGlobalID);
			oTrgtSquare = oOpponent.GetSquareICanSee(nTargetX, nTargetY, oMyIsland);
			nMissleCost = Convert.ToDouble(Game.GetBldStat(oSrcSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_FUELTOFIRE_CLMN));
			
			if((bool)Game.GetTrnStat(oTrgtSquare.SquareType,Game.m_cGOB_TRNSTATS_CANBEDAMAGED_CLMN) == false)
			{
				bFiredMetalMarine = false;
				sFailureMessage = "You cannot land Metal Marines in the water";
				return oMetalMarineAttack;
			}

			if(CanIAffordFuel(oMyIsland, nMissleCost, ref sFailureMessage) == true)
			{
				sTeamPitchedInRecord = PayFuel(oMyIsland, nMissleCost);
				bFiredMetalMarine = true;
					
				//Add the attack graphics
				oMetalMarineAttack = new MMAttack();
				oMetalMarineAttack.Game = this;
				oMetalMarineAttack.GameEngine = m_oGameEngine;
				oMetalMarineAttack.SourceIslandGlobalID = sSourceGlobalID;
				oMetalMarineAttack.SourceX = nSourceX;
				oMetalMarineAttack.SourceY = nSourceY;
				oMetalMarineAttack.TargetIslandGlobalID = sTargetGlobalID;
				oMetalMarineAttack.TargetX = nTargetX;
				oMetalMarineAttack.TargetY = nTargetY;
				oMetalMarineAttack.LandedPosOffsetX = 0;
				oMetalMarineAttack.LandedPosOffsetY = 0;
				oMetalMarineAttack.MMStrength = nMMStrength;
				oMetalMarineAttack.MMOffense = nMMOffense;
				oMetalMarineAttack.MMGraphicType = (long)Game.GetBldStat(oSrcSquare.GobBuildingKey, Game.m_cGOB_BLDSTATS_MMGRAPHICINDEX_CLMN);
				oMetalMarineAttack.Color = oMyIsland.Color;
			
				this.CalculateAAFireForMetalMarines(oMetalMarineAttack);
					
				if(sTeamPitchedInRecord.Length > 0)
					m_oApp.UpdateStatus(m_cALERT_MONEY + sTeamPitchedInRecord);
			}
			else
			{
				bFiredMetalMarine = false;
			}

			return oMetalMarineAttack;
		}
		
		//--------------------------------------------------------------------
		public string AddExplosion(string sDelayTillExplosionDone, string sIslandGlobalID, long nSquareX, long nSquareY, enumExplosionType nExplosionType, bool bIsAntiMatter, bool bPlaySound)
		{
			// sDelayTillExplosionDone holds the key of another explosion, or empty for none. The
			// new key is returned, which lets a missile impact pass it on to DamageSquare.
			Explosion oExplosion = new Explosion();
			oExplosion.DelayTillThisExploIsDone = sDelayTillExplosionDone;
			oExplosion.IslandGlobalID = sIslandGlobalID;
			oExplosion.SquareX = nSquareX;
			oExplosion.SquareY = nSquareY;
			oExplosion.ExplosionType = nExplosionType;
			oExplosion.IsAntiMatter = bIsAntiMatter;
			oExplosion.PlaySound = bPlaySound;

			m_oExplosions.Add(oExplosion.GlobalID, oExplosion);

			return oExplosion.GlobalID;
		}

		//--------------------------------------------------------------------
		public string AddMMExplosion(long nSquareX, long nSquareY, string sIslandGlobalID)
		{
			// Marks the square where landed marines died and plays the AA explosion sound.
			Explosion oExplosion = new Explosion();
			oExplosion.SquareX = nSquareX;
			oExplosion.SquareY = nSquareY;
			oExplosion.ExplosionType = enumExplosionType.MetalMarine;
			oExplosion.IslandGlobalID = sIslandGlobalID;

			m_oExplosions.Add(oExplosion.GlobalID, oExplosion);
			m_oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_AAEXPLOSION);

			return oExplosion.GlobalID;
		}

		//--------------------------------------------------------------------
		public string AddAAExplosion(Rectangle oMisslePos, string sIslandGlobalID)
		{
			// AA explosions are placed by pixel position rather than by square, and
			// RenderExplosions draws them centered on that point.
			Explosion oExplosion = new Explosion();
			oExplosion.PosX = oMisslePos.X;
			oExplosion.PosY = oMisslePos.Y;
			oExplosion.ExplosionType = enumExplosionType.AAShot;
			oExplosion.IslandGlobalID = sIslandGlobalID;

			m_oExplosions.Add(oExplosion.GlobalID, oExplosion);
			m_oGameEngine.DirectSound.PlaySound(Game.m_cGOB_SOUND_AAEXPLOSION);

			return oExplosion.GlobalID;
		}

		//--------------------------------------------------------------------
		public MMAttack FindClosestMMAttack(string sIslandGlobalID, long nDefendingMMX, long nDefendingMMY, double DefendingMMOffsetX, double DefendingMMOffsetY)
		{	
			// Among landed attacks on the given island, returns the one whose target square is
			// nearest the defender's square, keeping the earlier one on a tie, or null if none has
			// landed there.
			MMAttack oMMAttack, oOldAttack = null;

			for(int qMMAttack = 0; qMMAttack < m_oMMAttacks.Count; qMMAttack ++)
			{
				oMMAttack = (MMAttack)m_oMMAttacks.GetByIndex(qMMAttack);
				if(oMMAttack.TargetIslandGlobalID == sIslandGlobalID && oMMAttack.Landed == true)
				{
					if(oOldAttack == null)
						oOldAttack = oMMAttack;
					else
					{
						//Nearer target??
						if(DSMath.Distance(oMMAttack.TargetX, oMMAttack.TargetY, nDefendingMMX, nDefendingMMY) < 
							DSMath.Distance(oOldAttack.TargetX, oOldAttack.TargetY, nDefendingMMX, nDefendingMMY))
							oOldAttack = oMMAttack;
					}
				}
			}

			return oOldAttack;
		}

		//-------------------------------------------------------------------------------------
		public long GetTeamCount(Island oIsland)
		{
			// Counts islands tied to this island's team: joined to it when it leads a team,
			// leading the team it joined, or joined to the same head. An unapproved member counts
			// twice and a member with a pending quit counts zero, while an approved member counts
			// once.
			long nCount = 0;
			Island oTeammate = null;

			for(int qIdx = 0; qIdx < m_oIslands.Count; qIdx ++)
			{
				oTeammate = (Island)m_oIslands.GetByIndex(qIdx);
				if((oIsland.TeamSetup != null && oTeammate.GlobalIDOfPlayerWhoseTeamImOn == oIsland.GlobalID) ||	//This islands owner is this islands manager
					(oTeammate.TeamSetup != null && oIsland.GlobalIDOfPlayerWhoseTeamImOn == oTeammate.GlobalID) ||			//This player is o this target players manager
					(oTeammate.GlobalIDOfPlayerWhoseTeamImOn == oIsland.GlobalIDOfPlayerWhoseTeamImOn && oIsland.GlobalIDOfPlayerWhoseTeamImOn != ""))//Both on same team
				{
					nCount ++;
					if(oTeammate.TeamJoinApproved == false)
						nCount ++;
					if(oTeammate.TeamQuitPending == true)
						nCount --;
				}
			}

			return nCount;
		}

		//--------------------------------------------------------------------
		public string Serialize()
		{
			// Writes six debug flags and UseBuildingRot joined by [GS], then one field of islands,
			// each as GlobalID [GIS] data [GIS], and a closing [GS]. m_cRENDERGRID and m_cSHOWFPS
			// are not written.
			string sRecord = "";
			string sIslands = "";
			Island oIsland = null;

			sRecord = m_cINSTANTBUILD.ToString() + m_cGAME_SEP +
				m_cMMNEVERRETURNHOME.ToString() + m_cGAME_SEP +
				m_cAUTOWINFORONEPLAYER.ToString() + m_cGAME_SEP +
				m_cCANATTACKOURSELVES.ToString() + m_cGAME_SEP +
				m_cALLOWZOOM.ToString() + m_cGAME_SEP +
				m_cFULLVISION.ToString() + m_cGAME_SEP +
				m_bUseBuildingRot.ToString() + m_cGAME_SEP;
			for(int qIdx = 0; qIdx < m_oIslands.Count; qIdx ++)
			{
				oIsland = (Island)m_oIslands.GetByIndex(qIdx);
				sIslands = sIslands + oIsland.GlobalID + m_cISLAND_SEP + oIsland.Serialize(false) + m_cISLAND_SEP;
			}
			sRecord = sRecord + sIslands + m_cGAME_SEP;

			return sRecord;
		}

		//--------------------------------------------------------------------
		public void DeSerialize(string sRecord)
		{
			string[] saParsedRecord = null;
			string[] saIslands = null;
			Island oIsland = null;

			// Reads fields in Serialize's order: 0 to 6 are the flags and 7 the island field.
			// Island pieces come in ID and data pairs, and the Length - 1 bound keeps the loop
			// from reading an unpaired last piece. A known island is removed and rebuilt from its
			// data, an unknown one is created, and AddIsland puts either back.
			saParsedRecord = DSMisc.Split(sRecord, m_cGAME_SEP);
			m_cINSTANTBUILD = Convert.ToBoolean(saParsedRecord[0]);
			m_cMMNEVERRETURNHOME = Convert.ToBoolean(saParsedRecord[1]);
			m_cAUTOWINFORONEPLAYER = Convert.ToBoolean(saParsedRecord[2]);
			m_cCANATTACKOURSELVES = Convert.ToBoolean(saParsedRecord[3]);
			m_cALLOWZOOM = Convert.ToBoolean(saParsedRecord[4]);
			m_cFULLVISION = Convert.ToBoolean(saParsedRecord[5]);
			m_bUseBuildingRot = Convert.ToBoolean(saParsedRecord[6]);
			saIslands = DSMisc.Split(saParsedRecord[7], m_cISLAND_SEP);
			for(int qIdx = 0; qIdx < saIslands.Length - 1; qIdx += 2)
			{
				oIsland = GetIsland(saIslands[qIdx]);
				if(oIsland == null)
					oIsland = new Island(this);
				else
					//We're rebuilding the island
					this.m_oIslands.Remove(saIslands[qIdx]);
				
				oIsland.DeSerialize(saIslands[qIdx+1]);
				this.AddIsland(oIsland);
			}
		}

		//---------------------------------------------------------------
		public Island GetIsland(string sIslandGlobalID)
		{
			// Callers such as Advance and DeSerialize test the result for null to detect an
			// unknown ID.
			return (Island)m_oIslands.GetByKey(sIslandGlobalID);
		}

		//---------------------------------------------------------------
		public Island GetIslandBySocketID(long nOwnerSocketID)
		{
			// Returns the first island whose OwnerSocketID matches, or null.
			Island oIsland = null;

			for(int qIdx = 0; qIdx < m_oIslands.Count; qIdx ++)
			{
				oIsland = (Island)m_oIslands.GetByIndex(qIdx);
				if(oIsland.OwnerSocketID == nOwnerSocketID)
					return oIsland;
			}

			return null;
		}

		//----------------------------------------------------------------------
		public static object GetBldStat(long nGobBuildingKey, string sColumnName)
		{
			object oRet = null;

			try
			{
				// Lookup errors are shown through DSMisc.ShowErrors and null is returned, so
				// callers get null rather than an exception.
				oRet = GobFile.FindValue(m_cGOB_BLDSTATS_TABLE, (int)nGobBuildingKey, sColumnName);
			}
			catch(System.Exception thrown)
			{
				DSMisc.ShowErrors(thrown);
			}

			return oRet;
		}

		//----------------------------------------------------------------------
		public static object GetTrnStat(long nTerrainKey, string sColumnName)
		{
			object oRet = null;

			try
			{
				// Same error handling as GetBldStat.
				oRet = GobFile.FindValue(m_cGOB_TRNSTATS_TABLE, (int)nTerrainKey, sColumnName);
			}
			catch(System.Exception thrown)
			{
				DSMisc.ShowErrors(thrown);
			}

			return oRet;
		}

		//----------------------------------------------------------------------
		public static object GetCmpgnStat(long nLevelID, string sColumnName)
		{
			object oRet = null;

			try
			{
				// Level IDs start at 1 while rows start at 0, so level 1 reads row 0.
				oRet = GobFile.FindValue(m_cGOB_CAMPAIGN_TABLE, (int)nLevelID - 1, sColumnName);
			}
			catch(System.Exception thrown)
			{
				DSMisc.ShowErrors(thrown);
			}

			return oRet;
		}

		//----------------------------------------------------------------------
		public static Rectangle GetSrcRectForTerrainType(int nSquareType, ref string sImageKey)
		{
			// Terrain types 0 to 31 come from the A sheet and 32 and up from the B sheet, one 62
			// by 32 cell per type in a single row with no border spacing; type 35 gives the B
			// sheet at x = 3 × 62 = 186.
			long nGraphicIndexColNum = 0;

			nGraphicIndexColNum = nSquareType;
			if(nGraphicIndexColNum >= 32)
			{
				nGraphicIndexColNum = nGraphicIndexColNum - 32;
				sImageKey = m_cGOB_FLATTILEIMG_B_TABLE;
			}
			else
				sImageKey = m_cGOB_FLATTILEIMG_A_TABLE;
			
			Rectangle oRect = new Rectangle((int)(nGraphicIndexColNum * Game.m_cSQRW_TRN), 
				0, 
				(int)Game.m_cSQRW_TRN, 
				(int)Game.m_cSQRH_TRN); 

			return oRect;
		}

		//----------------------------------------------------------------------
		public static Rectangle GetSrcRectForBuildingByBuildingKey(long nBuildingGobKey, long nAnimationFrame, ref string sImageKey)
		{
			long nGraphicIndex = 0;

			// Looks up the building's Image Index and cuts its cell with
			// GetSrcRectForBuildingByGraphicIndex.
			nGraphicIndex = (long)Game.GetBldStat(nBuildingGobKey, Game.m_cGOB_BLDSTATS_DIR0GRAPHICINDX_CLMN);

			Rectangle oRect = GetSrcRectForBuildingByGraphicIndex(nGraphicIndex, nAnimationFrame, ref sImageKey);

			return oRect;
		}

		//----------------------------------------------------------------------
		public static Rectangle GetSrcRectForBuildingByGraphicIndex(long nGraphicIndex, long nAnimationFrame, ref string sImageKey)
		{
			// Cells are 62 by 48 with one pixel between them, so column c starts at x = 63c + 1
			// and frame f at y = 49(f + 4) + 1, the animation rows beginning at the fifth row.
			// Index 34 at frame 1 uses the B sheet, column 2: x = 127, y = 246.
			long nGraphicColIndex = 0;

			nGraphicColIndex = nGraphicIndex;
			if(nGraphicIndex >= 32)
			{
				nGraphicColIndex = nGraphicColIndex - 32;
				sImageKey = m_cGOB_BUILDINGIMAGE_B_TABLE;
			}
			else
				sImageKey = m_cGOB_BUILDINGIMAGE_A_TABLE;

			Rectangle oRect = new Rectangle((int)(nGraphicColIndex * m_cSQRW_BLD + 1 + nGraphicColIndex), //1 pixel offset for square selection
				(int)((nAnimationFrame + 4) * m_cSQRH_BLD + 1 + ((nAnimationFrame + 4) /*Bottom border*/)), 
				(int)Game.m_cSQRW_BLD,
				(int)Game.m_cSQRH_BLD);

			return oRect;
		}

		//----------------------------------------------------------------------
		public static Rectangle GetSrcRectForMetalMarine(long nDirection, long nAnimationFrame, bool bFiring, long nMMGraphicType)
		{
			// Each graphic type holds eight direction columns of 33 by 37 cells spaced 34 across
			// and 38 down, frames running down. Direction 2, type 1, frame 3 gives x = 2 × 34 + 1
			// + 1 × 34 × 8 = 341 and y = 3 × 38 + 1 = 115.
			long nGraphicIndexColNum = 0;

			nGraphicIndexColNum = nDirection;
			Rectangle oRect = new Rectangle((int)((nGraphicIndexColNum) * (m_cSQRW_MM + 1) + 1 + (nMMGraphicType) * (m_cSQRW_MM + 1) * 8),//8 is # of directions
				(int)(nAnimationFrame * (m_cSQRH_MM + 1) + 1), 
				(int)Game.m_cSQRW_MM,
				(int)Game.m_cSQRH_MM); //1 pixel offset for square selection

			return oRect;
		}
    
		//----------------------------------------------------------------------
		public static Rectangle GetSrcRectForAntiMatter(long nAnimationFrame)
		{
			// Frames are stacked 137 pixels apart from y = 1, so frame 1 starts at 138.
			Rectangle oRect = new Rectangle(1, 
								(int)(nAnimationFrame * (m_cSQRH_ANTIMATTER + 1) + 1), 
								m_cSQRW_ANTIMATTER,
								m_cSQRH_ANTIMATTER); //1 pixel offset for square selection

			return oRect;
		}
    
		//----------------------------------------------------------------------
		public static Rectangle GetSrcRectForBuildingExplosion(long nFrame)
		{
			// Building explosion frames are 128 pixels apart down the sheet; frame 2 starts at y =
			// 257.
			Rectangle oRect = new Rectangle(1, 
				(int)(nFrame * (m_cSQRH_BLDEXPLO + 1) + 1), 
				(int)m_cSQRW_BLDEXPLO, 
				(int)m_cSQRH_BLDEXPLO);

			return oRect;
		}

		//----------------------------------------------------------------------
		public static Rectangle GetSrcRectForMMExplosion(long nFrame)
		{
			// MM explosion frames are 63 pixels apart; frame 2 starts at y = 127.
			Rectangle oRect = new Rectangle(1, 
				(int)(nFrame * (m_cSQRH_MMEXPLO + 1) + 1), 
				(int)m_cSQRW_MMEXPLO, 
				(int)m_cSQRH_MMEXPLO);

			return oRect;
		}

		//----------------------------------------------------------------------
		public static Rectangle GetSrcRectForAAExplosion(long nFrame)
		{
			// AA explosion frames are 85 pixels apart; frame 3 starts at y = 256.
			Rectangle oRect = new Rectangle(1, 
				(int)(nFrame * (m_cSQRH_AAEXPLO + 1) + 1), 
				(int)m_cSQRW_AAEXPLO, 
				(int)m_cSQRH_AAEXPLO);

			return oRect;
		}

		//----------------------------------------------------------------------
		public static Rectangle GetSrcRectForMenuButton(long nButton, bool bPressed)
		{
			Rectangle oRect;
			// Buttons are 30 by 30 cells spaced 31 apart across, with the pressed state one row
			// down at y = 32; button 2 pressed gives (63, 32).
			long lButtonState = 1;
 
			if(bPressed == true)
				lButtonState = lButtonState + 31;
			
			oRect = new Rectangle((int)(1 + 31 * nButton), (int)lButtonState, 30, 30);
			
			return oRect;
		}

		//----------------------------------------------------------------------
		public static long GetPriceOfBuilding(long nGobBuildingKey)
		{
			long nRet = 0;

			// Convert.ToInt64 turns a null from a failed lookup into 0.
			nRet = System.Convert.ToInt64(Game.GetBldStat(nGobBuildingKey, Game.m_cGOB_BLDSTATS_COST_CLMN));

			return nRet;
		}

		//----------------------------------------------------------------------
		public static DSSortedList GetSquaresInRadiusSortedList(long nRadius, long nSquareX, long nSquareY)
		{
			// Wraps GetSquaresInRadius, keying each point as "x,y", for example "3,5", so a square
			// can be found by its coordinates.
			Point[] oPoint = new Point[0];
			DSSortedList oRet = new DSSortedList();

			oPoint = GetSquaresInRadius(nRadius, nSquareX, nSquareY);
			for(int qIdx = 0; qIdx < oPoint.Length; qIdx ++)
				oRet.Add(oPoint[qIdx].X.ToString() + "," + oPoint[qIdx].Y.ToString(), oPoint[qIdx]);

			return oRet;
		}

		//----------------------------------------------------------------------
		public static long GetDistance(long nSquareX1, long nSquareY1, long nSquareX2, long nSquareY2)
		{
			// Distance on the staggered grid in half row units: the larger of the column gap and
			// twice the row gap, plus one when the two columns differ in parity and the target
			// lies on the offset side. From (2, 3) to (3, 5): column gap 1, row part 2 × 2 + 1 =
			// 5, so 5. From (2, 3) to (2, 1): 4.
			long nLinearDistance1 = 0;
			long nLinearDistance2 = 0;

			nLinearDistance1 = Math.Abs(nSquareX1 - nSquareX2);
			if(nSquareX1 % 2 == 0)
			{
				if(nSquareY2 < nSquareY1)
					nLinearDistance2 = (nSquareY1 - nSquareY2) * 2;
				else
				{
					nLinearDistance2 = Math.Abs(nSquareY1 - nSquareY2) * 2;
					if(nSquareX1 % 2 != nSquareX2 % 2)
						nLinearDistance2 ++;
				}
			}
			else
			{
				if(nSquareY2 > nSquareY1)
					nLinearDistance2 = (nSquareY2 - nSquareY1) * 2;
				else
				{
					nLinearDistance2 = Math.Abs(nSquareY2 - nSquareY1) * 2;
					if(nSquareX1 % 2 != nSquareX2 % 2)
						nLinearDistance2 ++;
				}
			}

			return DSMisc.Max(nLinearDistance1, nLinearDistance2);
		}

		//----------------------------------------------------------------------
		public static Point MoveUpLeft(long nNumSquares, long nSquareX, long nSquareY)
		{
			// Moving n columns changes the row by n / 2, the odd step rounded by the start
			// column's parity. Three columns from (4, 5), an even column, land on (1, 3); from (5,
			// 5) on (2, 4). A negative n, as MoveDownRight passes, moves the other way: -3 from
			// (5, 5) lands on (8, 7), since -3 / 2 truncates to -1 before the adjustment.
			long nNumDiagonalSquares = 0;

			//This moves the given number squares to the left and takes into consideration island
			//diagonal movement
			nNumDiagonalSquares = nNumSquares / 2;

			if(nNumSquares % 2 != 0 && nSquareX % 2 == 0 && nNumSquares > 0)
				nNumDiagonalSquares ++;
			else
				if(nNumSquares % 2 != 0 && nSquareX % 2 != 0 && nNumSquares < 0)
					nNumDiagonalSquares --;

			Point oPoint = new Point((int)(nSquareX - nNumSquares), 
									 (int)(nSquareY - nNumDiagonalSquares));

			return oPoint;
		}

		//----------------------------------------------------------------------
		public static Point MoveUpRight(long nNumSquares, long nSquareX, long nSquareY)
		{
			// Same row rule as MoveUpLeft with the column moving right: three columns from (4, 5)
			// land on (7, 3).
			long nNumDiagonalSquares = 0;

			//This moves the given number squares to the right and takes into consideration island
			//diagonal movement
			nNumDiagonalSquares = nNumSquares / 2;

			if(nNumSquares % 2 != 0 && nSquareX % 2 == 0 && nNumSquares > 0)
				nNumDiagonalSquares ++;
			else
				if(nNumSquares % 2 != 0 && nSquareX % 2 != 0 && nNumSquares < 0)
					nNumDiagonalSquares --;

			Point oPoint = new Point((int)(nSquareX + nNumSquares), 
									 (int)(nSquareY - nNumDiagonalSquares));

			return oPoint;
		}

		//----------------------------------------------------------------------
		public static Point MoveDownRight(long nNumSquares, long nSquareX, long nSquareY)
		{
			Point oPoint;

			// Moving down right is moving up left by a negative count.
			oPoint = Game.MoveUpLeft(nNumSquares * -1, nSquareX, nSquareY);

			return oPoint;
		}

		//----------------------------------------------------------------------
		public static Point MoveDownLeft(long nNumSquares, long nSquareX, long nSquareY)
		{
			Point oPoint;

			// Moving down left is moving up right by a negative count.
			oPoint = Game.MoveUpRight(nNumSquares * -1, nSquareX, nSquareY);

			return oPoint;
		}

		//----------------------------------------------------------------------
		public static Rectangle GetAbsoluteTerrainPosFromSquare(Island oIsland, long nX, long nY)
		{
			// Top left pixel of a square within its island: columns step 31 pixels, half a cell
			// width, and rows 32, with odd columns 16 lower. Square (3, 2) gives (93, 80), size 62
			// by 32.
			Rectangle oScrRect = new Rectangle(0, 0, 0, 0);
			float nSlope = 0;
			float nIslandWidth = oIsland.Width;
			float nLenOfDiagonalStrip = m_cSQRW_TRN / 2;
			float nIslandHeight = oIsland.Height;
			float nLenOfVerticalStrip = m_cSQRH_TRN;
			float nHalfHeightOfScreen = m_cSQRH_TRN / 2;

			//To get the point we want, we need to adjust it the a diagonal line (slope = .5)
			//based on the X point of the screen
			//...the higher X is, the lower in the Y axis it must go
			nSlope = 0;
			if(nX % 2 != 0)
				nSlope = (float)(m_cSQRH_TRN) / 2f;

			oScrRect.X = (int)(m_cSQRW_TRN / 2f * (float)nX);
			oScrRect.Y = (int)((float)m_cSQRH_TRN * (float)nY + nSlope);
			oScrRect.Width = (int)m_cSQRW_TRN;
			oScrRect.Height = (int)m_cSQRH_TRN;

			return oScrRect;
		}

		//----------------------------------------------------------------------
		public static void GetSquareFromScrPos(Island oIsland, Vector2 vScreenPos, ref long nX, ref long nY)
		{
			//Vortex logic x = y2 - y1 / .5
			//				y = .5(x2 - x1)
			Rectangle oScrRect = new Rectangle(0, 0, 0, 0);
			// Inverts GetAbsoluteTerrainPosFromSquare. The point is moved by half a cell, then
			// lines of slope 32/62 and -32/62 are drawn through it; where each meets y = 0,
			// divided by the half width 31, numbers a diagonal strip, and the two strip numbers
			// are turned into column and row. The point (0, 0) becomes (31, 16): the lines meet y
			// = 0 at x = 0 and x = 62, giving strip counts 0 and 1, halved to 0 and 0, so square
			// (0, 0).
			Rectangle oScrRect2 = new Rectangle(0, 0, 0, 0);
			float nSlopeX = 0;
			double nIslandWidth = oIsland.Width;
			double nLenOfDiagonalStrip = m_cSQRW_TRN / 2;
			double nHalfWidthOfScreen, nX1, nY1, nX2, nY2;
			double nIslandHeight = oIsland.Height;
			double nLenOfVerticalStrip = m_cSQRH_TRN;
			double nHalfHeightOfScreen = (float)m_cSQRH_TRN / 2;
			double nAdditionalY = (float)m_cSQRH_TRN / 2;
			double nBdefined = 0;
			double nMdefined = 0;
			double nYDefined = 0;
			double nXDefined = 0;
			long nFoundX = 0;
			long nFoundY = 0;

			nIslandWidth = oIsland.Width;
			nLenOfDiagonalStrip = m_cSQRW_TRN / 2;
			nHalfWidthOfScreen = (double)m_cSQRW_TRN / 2.0;
			nIslandHeight = oIsland.Height;
			nLenOfVerticalStrip = m_cSQRH_TRN;
			nHalfHeightOfScreen = (double)m_cSQRH_TRN / 2;
			nAdditionalY = (double)m_cSQRH_TRN / 2;

			nX1 = vScreenPos.X;
			nX1 = nX1 + nHalfWidthOfScreen;
			nX2 = nX1;
			nY1 = vScreenPos.Y;
			nY1 = nY1 + nHalfHeightOfScreen;
			//Hack    Should be a slope between strips " + nSlopeX + "
			nY1 = nY1 - nSlopeX;
			nY2 = nY1;

			//Find the slopes and translations of the formulas
			nBdefined = (double)m_cSQRH_TRN / (double)m_cSQRW_TRN;
			nMdefined = nY2 - (nBdefined * nX2);

			//Find the horizontal (X) where 
			nYDefined = 0;
			nXDefined = (nYDefined - nMdefined) / nBdefined;
			nFoundX = (long)(nXDefined / nLenOfDiagonalStrip);
			//Account for adding or subtracting one depending on if I'm in the middle of two of the segments
			if(nFoundX % 2 != 0)
			{
				// Odd strip counts are pushed away from zero before halving, so 3 becomes 4 and
				// then 2, and -3 becomes -4 and then -2.
				if(nFoundX > 0)
					nFoundX ++;
				else
					nFoundX --;
			}
			//And need to change the units to squares...
			nFoundX = nFoundX / 2;

			//Find the vertical (Y) where 
			nBdefined = (double)m_cSQRH_TRN / -(double)m_cSQRW_TRN;
			nMdefined = nY2 - (nBdefined * nX2);

			nYDefined = 0;
			nXDefined = (nYDefined - nMdefined) / nBdefined;
			nFoundY = (long)(nXDefined / nLenOfDiagonalStrip) - 1;
			//The vertical squares do not need to change...they are a guarantee over the screen
			//so lets just change it over to square units...
			nFoundY = nFoundY / 2;

			nX = nFoundX * 2 + System.Math.Abs(nFoundX - nFoundY);
			nY = System.Math.Abs(nFoundX - nFoundY)/ 2;
		}

		//----------------------------------------------------------------------
		public static void MoveMMTowordsGoal(Island oIsland,
									 double nElapsedTime, 
									long nCurX, long nCurY, 
									 double nCurXOffset, double nCurYOffset, 
								   long nTrgtX, long nTrgtY,
								   double nTrgtXOffset, double nTrgtYOffset, 
								   ref long nNewX, ref long nNewY, 
								   ref double nNewXOffset, ref double nNewYOffset, ref long nNewDirection)
		{
			// Moves a marine 10 pixels per second toward a target square plus pixel offset.
			// Position is a square plus a pixel offset from that square's corner; when the offset
			// carries the marine into another square, the square changes and the offset is rebased
			// so the pixel position stays put. Inside the target square the offsets settle to 0.
			double nAngle = 0;
			Rectangle oAbsPos, oAbsPos_Target;
			long lSquareX = 0;
			long lSquareY = 0;

			nNewX = nCurX;
			nNewY = nCurY;
			nNewXOffset = nCurXOffset;
			nNewYOffset = nCurYOffset;

			oAbsPos = GetAbsoluteTerrainPosFromSquare(oIsland, nNewX, nNewY);
			oAbsPos_Target = GetAbsoluteTerrainPosFromSquare(oIsland, nTrgtX, nTrgtY);

			nAngle = DSMath.CalculateRadAngle(oAbsPos.X + (nNewXOffset / Game.m_cSQRW_TRN), oAbsPos.Y + (nNewYOffset / Game.m_cSQRH_TRN), oAbsPos_Target.X + (nTrgtXOffset / Game.m_cSQRW_TRN), oAbsPos_Target.Y + (nTrgtYOffset / Game.m_cSQRH_TRN));
			// Direction is one of eight 45 degree sectors centered on multiples of π/4: an angle
			// of 0.3 gives floor((0.3 + 0.39) / 0.785) = 0 and 1.0 gives 1. Angles above 2π - π/8,
			// which would give 8, are folded to 0.
			nNewDirection = (long)Math.Floor((nAngle + (Math.PI / 8)) / (Math.PI / 4));
			//By a quarter away of a revolution, we must be facing the last Quad
			if(nAngle > (Math.PI * 2) - (Math.PI / 8))
				nNewDirection = 0;

			if((nNewX != nTrgtX) || (nNewY != nTrgtY))
			{
				// A call moves 10 × nElapsedTime pixels along the angle, 1 pixel for 0.1 seconds.
				nNewXOffset = nNewXOffset + Math.Cos(nAngle) * (((double)10) * nElapsedTime);
				nNewYOffset = nNewYOffset + Math.Sin(nAngle) * (((double)10) * nElapsedTime);

				oAbsPos = GetAbsoluteTerrainPosFromSquare(oIsland, nNewX, nNewY);
				GetSquareFromScrPos(oIsland, new Vector2((float)(oAbsPos.X + nNewXOffset), (float)(oAbsPos.Y + nNewYOffset)), ref lSquareX, ref lSquareY);
				oAbsPos_Target = GetAbsoluteTerrainPosFromSquare(oIsland, lSquareX, lSquareY);
				if((nNewX != lSquareX) || (nNewY != lSquareY))
				{
					nNewX = lSquareX;
					nNewY = lSquareY;
					// A square at x 93 with offset 40 is at pixel 133; if that lies in a square
					// starting at x 124, the new offset is 93 + 40 - 124 = 9.
					nNewXOffset = oAbsPos.X + nNewXOffset - oAbsPos_Target.X;
					nNewYOffset = oAbsPos.Y + nNewYOffset - oAbsPos_Target.Y;
				}
			}
			else
			{
				// Inside the target square each offset snaps to 0 when it is smaller than one step
				// and otherwise takes one step.
				if(Math.Abs(nNewXOffset) < Math.Abs(Math.Cos(nAngle) * (((double)10) * nElapsedTime)))
					nNewXOffset = 0;
				else
					nNewXOffset = nNewXOffset + Math.Cos(nAngle) * (((double)10) * nElapsedTime);
				if(Math.Abs(nNewYOffset) < Math.Abs(Math.Sin(nAngle) * (((double)10) * nElapsedTime)))
					nNewYOffset = 0;
				else
					nNewYOffset = nNewYOffset + Math.Sin(nAngle) * (((double)10) * nElapsedTime);
			}




		}

		//----------------------------------------------------------------------
		public static void RenderMissile(DSGameEngine oGameEngine, Rectangle oMissleTargetPos, double nAngle, long nColor)
		{
			Rectangle oMissleSrcRect = Rectangle.Empty;

			// The missile sheet has two 16 by 64 cells side by side: the left is drawn white, and
			// the right is drawn over it tinted with nColor for the team color.
			oMissleSrcRect = new Rectangle(0, 0, 16, 64);
	
			oGameEngine.RenderTexture2D(m_cGOB_MISSLEIMG_TABLE,
				oMissleSrcRect,
				oMissleTargetPos,
				new Vector2(),
				nAngle,
				0,
				false,
				Color.White.ToArgb());

			//Draw Team Border Color//
			oMissleSrcRect = new Rectangle(16, 0, 16, 64);

			oGameEngine.RenderTexture2D(m_cGOB_MISSLEIMG_TABLE,
				oMissleSrcRect,
				oMissleTargetPos,
				new Vector2(),
				nAngle,
				0,
				false,
				(int)nColor);
		}

		//---------------------------------------------------------------
                public DSSortedList Islands
                {
                    // Returns the game's own list, so changes made through it act on the game
                    // directly.
                    get
                    {
                        return m_oIslands;
                    }
                }
                
                //---------------------------------------------------------------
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

                //---------------------------------------------------------------
                public DSGameEngine GameEngine
                {
                    get 
                    {
                        return m_oGameEngine;
                    }
                    set 
                    {
                        // The AlertManager is made on the first assignment only; later assignments
                        // keep the manager built with the earlier engine.
                        m_oGameEngine = value;

                        if(m_oAlertManager == null)
                            m_oAlertManager = new AlertManager(value);
                    }
                }

                //---------------------------------------------------------------
                public static DSGobFile GobFile
                {
                    get 
                    {
                        // Static, so every Game shares one gob file, and the static stat lookups
                        // read from it.
                        return m_oGameGobFile;
                    }
                    set 
                    {
                        m_oGameGobFile = value;
                    }
                }

                //---------------------------------------------------------------
                public DSSortedList MissleAttacks
                {
                    get 
                    {
                        return m_oMissleAttacks;
                    }
                    set 
                    {
                        m_oMissleAttacks = value;
                    }
                }

                //---------------------------------------------------------------
                public DSSortedList MetalMarineAttacks
                {
                    get 
                    {
                        return m_oMMAttacks;
                    }
                    set 
                    {
                        m_oMMAttacks = value;
                    }
                }

                //---------------------------------------------------------------
                public DSSortedList Explosions
                {
                    get 
                    {
                        return m_oExplosions;
                    }
                    set 
                    {
                        m_oExplosions = value;
                    }
                }

                //---------------------------------------------------------------
                public DSSortedList AIs
                {
                    get 
                    {
                        return m_oAIs;
                    }
                    set 
                    {
                        m_oAIs = value;
                    }
                }

		//--------------------------------------------------------------
		public System.DateTime GameEndTime
		{
			get
			{
				// MinValue until GameIsOver first finds the game over.
				return m_dtGameEndTime;
			}
		}

		//--------------------------------------------------------------
		public Island Winners
		{
			get
			{
				// Null before the game ends, or when no island was alive at that moment.
				return m_oWinningTeam;
			}
		}

                //--------------------------------------------------------------
                public string IslandFileName
                {
                    get 
                    { 
                        return m_sIslandFileName; 
                    }
                    set 
                    { 
                        m_sIslandFileName = value; 
                    }
                }

                //--------------------------------------------------------------
                public AlertManager AlertManager
                {
                    get 
                    { 
                        return m_oAlertManager; 
                    }
                    set 
                    { 
                        m_oAlertManager = value; 
                    }
                }

                //--------------------------------------------------------------
                public bool UseBuildingRot
                {
                    get 
                    { 
                        return m_bUseBuildingRot; 
                    }
                    set 
                    { 
                        m_bUseBuildingRot = value; 
                    }
                }

                //--------------------------------------------------------------
                public int CurrentSinglePlayerLevelID
                {
                    get 
                    { 
                        return m_nCurrentSinglePlayerLevelID; 
                    }
                    set 
                    { 
                        m_nCurrentSinglePlayerLevelID = value; 
                    }
                }

		//--------------------------------------------------------------
		//  A bunch of defines and or if statements, just to make sure the debug flags
		//are defined how someone intended them to be...
		
		public bool Debug_InstantBuild
		{
			get
			{
				return m_cINSTANTBUILD;
			}
			set
			{
				m_cINSTANTBUILD = value;
			}
		}

		/// <summary>
		/// Not written by Serialize, so it is not carried to other machines with the game record.
		/// </summary>
		public bool Debug_RenderGrid
		{
			get
			{
				return m_cRENDERGRID;
			}
			set
			{
				m_cRENDERGRID = value;
			}
		}

		public bool Debug_MMNeverReturnHome
		{
			get
			{
				return m_cMMNEVERRETURNHOME;
			}
			set
			{
				m_cMMNEVERRETURNHOME = value;
			}
		}

		public bool Debug_AutoWinForOnePlayer
		{
			get
			{
				return m_cAUTOWINFORONEPLAYER;
			}
			set
			{
				m_cAUTOWINFORONEPLAYER = value;
			}
		}

		public bool Debug_CanAttackOurselves
		{
			get
			{
				return m_cCANATTACKOURSELVES;
			}
			set
			{
				m_cCANATTACKOURSELVES = value;
			}
		}

		public bool Debug_AllowZoom
		{
			get
			{
				return m_cALLOWZOOM;
			}
			set
			{
				m_cALLOWZOOM = value;
			}
		}

		public bool Debug_FPS
		{
			get
			{
				return m_cSHOWFPS;
			}
			set
			{
				// When DirectPlay exists, showing FPS sets pings every 5 seconds and hiding it
				// sets the interval to 0. The setter dereferences m_oGameEngine, so GameEngine has
				// to be set first.
				m_cSHOWFPS = value;
				if(m_oGameEngine.DirectPlay != null)
				{
					if(m_cSHOWFPS == true)
					{
						m_oGameEngine.DirectPlay.SecondsBetweenPings = 5;
					}
					else
					{
						m_oGameEngine.DirectPlay.SecondsBetweenPings = 0;
					}
				}
			}
		}
	
		public bool Debug_FullVision
		{
			get
			{
				return m_cFULLVISION;
			}
			set
			{
				m_cFULLVISION = value;
			}
		}		
	}
}
