/*
 * A serializable description of a peer: name, endpoint, GUID, status, buddies, online time,
 * activity and software versions. Two local timestamps are excluded from serialization.
 * UpdateUserFrom overwrites every serialized field from another copy, and UpdateMyUser refreshes
 * the info time and online seconds for the local user. UserActivity is a small serializable record
 * kept in the activity list.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace IxtaLia
{
	[Serializable]
	public class User
	{
		#region Class Variables
		private string m_sSoftwareVersion = "";
		private DSSortedList m_oOtherVersions = new DSSortedList();
		private string m_sName = "";
		private string m_sIP = "";
		private long m_nPort = 0;
		private string m_sGUID = "";
		/// <summary>
		/// Compared when merging pending users, where the copy with the later value is kept.
		/// </summary>
		private DateTime m_nTimeOfLatestInfo = DateTime.MinValue;
		private string[] m_saBuddies = new string[0];
		private double m_nTimeOnline = 0;
		private DSSortedList m_oUserActivity = new DSSortedList();

		/// <summary>
		/// Excluded from serialization, so a received copy reads DateTime.MinValue here.
		/// </summary>
		[NonSerialized]
		private DateTime m_nTimeILastTriedToConnectedToThem = DateTime.MinValue;
		[NonSerialized]
		private DateTime m_nTimeILoggedOn = DateTime.MinValue;


		private enumStatus m_oStatus = enumStatus.Unknown;
		private string m_sClientingToGUID = "";

		#endregion

		public User()
		{
		}

		/// <summary>
		/// TimeOnline becomes the seconds between TimeILoggedOn and now; if TimeILoggedOn was never
		/// set it is DateTime.MinValue, so the result is very large.
		/// </summary>
		public void UpdateMyUser()
		{
			TimeSpan ts = TimeSpan.MinValue;
			this.TimeOfLatestInfo = DateTime.Now;
			ts = DateTime.Now - this.TimeILoggedOn;
			this.TimeOnline = ts.TotalSeconds;
		}

		/// <summary>
		/// Copies all twelve serialized fields, but not the two local timestamps, so local
		/// connect-attempt and login times survive. Arrays and lists are assigned by reference and
		/// so stay shared with the source user.
		/// </summary>
		public void UpdateUserFrom(User oPendingUser)
		{
			m_sName = oPendingUser.Name;
			m_sIP = oPendingUser.IP;
			m_nPort = oPendingUser.Port;
			m_sGUID = oPendingUser.GUID;
			m_nTimeOfLatestInfo = oPendingUser.TimeOfLatestInfo;
			m_saBuddies = oPendingUser.Buddies;
			m_nTimeOnline = oPendingUser.TimeOnline;
			m_oUserActivity = oPendingUser.UserActivity;
			m_oStatus = oPendingUser.Status;
			m_sClientingToGUID = oPendingUser.ClientingToGUID;
			m_sSoftwareVersion = oPendingUser.SoftwareVersion;
			m_oOtherVersions = oPendingUser.OtherVersions;
		}

		public override string ToString()
		{
			return m_sName;
		}

		#region Getters/Setters

		public string Name
		{
			get { return m_sName; }
			set { m_sName = value; }
		}

		public string IP
		{
			get { return m_sIP; }
			set { m_sIP = value; }
		}

		public long Port
		{
			get { return m_nPort; }
			set { m_nPort = value; }
		}

		public DateTime TimeOfLatestInfo
		{
			get { return m_nTimeOfLatestInfo; }
			set { m_nTimeOfLatestInfo = value; }
		}

		public DateTime TimeILastTriedToConnectedToThem
		{
			get { return m_nTimeILastTriedToConnectedToThem; }
			set { m_nTimeILastTriedToConnectedToThem = value; }
		}

		public enumStatus Status
		{
			get { return m_oStatus; }
			set { m_oStatus = value; }
		}

		public string[] Buddies
		{
			get { return m_saBuddies; }
			set { m_saBuddies = value; }
		}

		public string GUID
		{
			get { return m_sGUID; }
			set { m_sGUID = value; }
		}

		public double TimeOnline
		{
			get { return m_nTimeOnline; }
			set { m_nTimeOnline = value; }
		}

		public DateTime TimeILoggedOn
		{
			get { return m_nTimeILoggedOn; }
			set { m_nTimeILoggedOn = value; }
		}

		public string ClientingToGUID
		{
			get { return m_sClientingToGUID; }
			set { m_sClientingToGUID = value; }
		}

		public DSSortedList UserActivity
		{
			get { return m_oUserActivity; }
			set { m_oUserActivity = value; }
		}

		public string SoftwareVersion
		{
			get { return m_sSoftwareVersion; }
			set { m_sSoftwareVersion = value; }
		}

		public DSSortedList OtherVersions
		{
			get { return m_oOtherVersions; }
			set { m_oOtherVersions = value; }
		}
		#endregion
	}

	/// <summary>
	/// Serializable activity entry with a description, a GUID and arbitrary Data, which must itself
	/// be serializable for the owning User to serialize.
	/// </summary>
	[Serializable]
	public class UserActivity
	{
		#region Class Variables
		private string m_sDesc = "";
		private string m_sGUID = "";
		private object m_oData = null;
		#endregion

		public UserActivity()
		{
		}

		#region Getter / Setter
		public string Desc
		{
			get { return m_sDesc; }
			set { m_sDesc = value; }
		}

		public string GUID
		{
			get { return m_sGUID; }
			set { m_sGUID = value; }
		}

		public object Data
		{
			get { return m_oData; }
			set { m_oData = value; }
		}
		#endregion
	}
}
