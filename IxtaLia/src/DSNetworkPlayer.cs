using System;

namespace IxtaLia
{
	/// <summary>
	/// 
	/// </summary>
    public class DSNetworkPlayer
	{
        #region member variables

        private string m_sName = "";
        /// <summary>
        /// -1 means no socket id has been assigned yet.
        /// </summary>
        private long m_nSocketID = -1;
        private bool m_bIAmHost = false;
        private bool m_bIsMe = false;
        private double m_nLastPingInSeconds = 0;
        /// <summary>
        /// DateTime.MinValue means this player has never been pinged.
        /// </summary>
        private DateTime m_dtLastPingTime = DateTime.MinValue;
        /// <summary>
        /// Raw performance-counter values; DSNetworkWrapper turns their difference into
        /// LastPingInSeconds.
        /// </summary>
        private long m_nPingStartCounter = 0;
        private long m_nPingStopCounter = 0;
        #endregion

        #region constructors and destructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DSNetworkPlayer()
		{
		}

        #endregion

        #region properties

        /// <summary>
        /// Name gets and sets the name of a player contained within a 
        /// DSNetworkWrapper object (also contained here) 
        /// <para />
        /// Example: DSNetworkPlayer.Name
        /// </summary>
        public string Name
        {
            get
            {
                return m_sName;
            }
            set
            {
                m_sName = value;
            }
        }

        /// <summary>
        /// SocketID gets and sets a players socket id, which is unique. The Player which contains 
        /// this variable is within a DSNetworkWrapper object. <para />
        /// Example: DSNetworkPlayer.SocketID
        /// </summary>
        public long SocketID
        {
            get
            {
                return m_nSocketID;
            }
            set
            {
                m_nSocketID = value;
            }
        }

        /// <summary>
        /// IAmHost gets and sets whether or not this player is a host, 
        /// which is contained in a DSNetworkWrapper.(also contained here).<para />
        /// 
        /// NOTE:	This could cause some conflict with games that want to migrate their host.  
        ///			
        /// Example: DSNetworkPlayer.IAmHost
        /// </summary>
        public bool IAmHost
        {
            get
            {
                return m_bIAmHost;
            }
            set
            {
                m_bIAmHost = value;
            }
        }

        /// <summary>
        /// IsMe gets and sets whether or not this player is a this player, aka me, 
        /// which is contained in a DSNetworkWrapper.(also contained here).<para />
        /// Example: DSNetworkPlayer.IsMe 
        /// </summary>
        public bool IsMe
        {
            get
            {
                return m_bIsMe;
            }
            set
            {
                m_bIsMe = value;
            }
        }

        /// <summary>
        /// Gets and sets the last ping of a player in seconds, which 
        /// is contained in a DSNetworkWrapper.(also contained here).<para />
        /// Example: DSNetworkPlayer.LastPingInSeconds <para />
        /// </summary>
        public double LastPingInSeconds
        {
            get
            {
                return m_nLastPingInSeconds;
            }
            set
            {
                m_nLastPingInSeconds = value;
            }
        }

        /// <summary>
        /// Gets and sets the LastPingTime of a player, which is contained in a 
        /// DSNetworkWrapper.(also contained here).  <para />
        /// Example: DSNetworkPlayer.LastPingTime 
        /// </summary>
        public DateTime LastPingTime
        {
            get
            {
                return m_dtLastPingTime;
            }
            set
            {
                m_dtLastPingTime = value;
            }
        }

        /// <summary>
        /// Gets and sets the PingStartCounter of a player, which 
        /// is contained in a DSNetworkWrapper.(also contained here).<para />
        /// Example: DSNetworkPlayer.PingStartCounter <para />
        /// </summary>
        public long PingStartCounter
        {
            get
            {
                return m_nPingStartCounter;
            }
            set
            {
                m_nPingStartCounter = value;
            }
        }

        /// <summary>
        /// Gets and sets the PingStopCounter of a player, which 
        /// is contained in a DSNetworkWrapper.(also contained here).<para />
        /// Example: DSNetworkPlayer.PingStopCounter <para />
        /// </summary>
        public long PingStopCounter
        {
            get
            {
                return m_nPingStopCounter;
            }
            set
            {
                m_nPingStopCounter = value;
            }
        }
        
        #endregion properties

	}
}
