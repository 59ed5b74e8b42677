/*
 * Lists the kinds of network message, from lobby chat through in-game attacks and resource
 * transfers to lobby setup changes; trailing comments give each member's implicit value, 0 through
 * 16.
 */
namespace MetalMarines
{
	/// <summary>
	/// Summary description for enumNetMsg.
	/// </summary>
	public enum enumNetMsg
	{
        LobbyMessage,	//0,
        FullGameRefresh,//1,
        StartGame,		//2
        IslandRefresh,	//3,
        MissleAttack,		//4,
        MMAttack,			//5,
        Explosion,			//6,
        MMReturnHome,		//7,
        DisbandTeam,		//8
        KickFromTeam,		//9
        ApprovePlayer,		//10
        SendingResources,   //11
        TakingResources,    //12
        AddAI,              //13
        LobbyBuildingRotChecked, //14
        ReadyToStartRequest, //15
        LobbyMapFileChanged   //16
	}
}
