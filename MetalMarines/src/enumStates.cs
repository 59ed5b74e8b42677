/*
 * Names the program's top-level states, from splash screen and GOB loading to menus, map editor
 * and game; comments give values 0 through 7.
 */
namespace MetalMarines
{
	/// <summary>
	/// Summary description for enumStates.
	/// </summary>
	public enum enumStates
	{
        SplashScreen,				//0
        WaitingToLoadMenuGOB,		//1
        MainMenu,					//2
        LoadingGOBForMapEditor,		//3
        LoadingGOBForGame,			//4
        MapEditor,					//5
        InGame,						//6
        ResumeMenu					//7
	}
}
