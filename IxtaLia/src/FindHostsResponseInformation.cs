using System;

namespace IxtaLia
{
	/// <summary>
	/// This struct is used to store a nice packaged group of all the items
	/// needed to connect to a host for a specific game.
	/// </summary>
	public struct FindHostsResponseInformation
	{
		//
		// Paramaters for DSNetworkWrapper.GameListUpdate
		//
		public int LastFoundTime;	//Probably never get set, generic timing variable
		public Microsoft.DirectX.DirectPlay.ApplicationDescription ApplicationDesc;
		public int RoundTripLatencyMs;	//ms
		public Microsoft.DirectX.DirectPlay.Address sender;	//IDirectPlay8Address	sent a request
		public Microsoft.DirectX.DirectPlay.Address device;	//IDirectPlay8Address	port ?

		/// <summary>
		/// Overridden to_string() method.  Gets a string equivalent of the 
		/// object informatio within the struct. 
		/// <para />
		/// USAGE: string sObj = FindHostsResponseInformation.ToString()
		/// </summary>
		/// <returns>System.String containing the session name, player counts and latency</returns>
		public override string ToString()
		{
			// Shows "current/max" when MaxPlayers is above zero, otherwise only the current count.
			// Example: "Game (2/8) (40ms)".
			if(ApplicationDesc.MaxPlayers > 0)
                return ApplicationDesc.SessionName + " (" + ApplicationDesc.CurrentPlayers + "/" + ApplicationDesc.MaxPlayers + ")" + " (" + RoundTripLatencyMs + "ms)";
			else
                return ApplicationDesc.SessionName + " (" + ApplicationDesc.CurrentPlayers + ")" + " (" + RoundTripLatencyMs + "ms)";
		}
	}
}
