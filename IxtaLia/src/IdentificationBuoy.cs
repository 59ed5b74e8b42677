/*
 * A remotable object, deriving from MarshalByRefObject, that holds a node's known users and a
 * separate pending list. Peers call UpdateUserList with their lists. Incoming users go only to
 * pending, where for the same key the copy with the later TimeOfLatestInfo wins. The caller's own
 * entry is refreshed in the known list when it is already there, and the update event is raised.
 * Users become known only through AddUser.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;


namespace IxtaLia
{
	public class IdentificationBuoy : MarshalByRefObject
	{
		#region Events
		public event EventHandler UpdateUserListEvent;
		/// <summary>
		/// Raises the event with a null sender; an exception from a handler is shown through
		/// DSMisc.ShowErrors and does not reach the caller.
		/// </summary>
		protected void RaiseUpdateUserList()
		{
			EventArgs oEventArgs = null;
			try
			{
				if (UpdateUserListEvent != null)
				{
					oEventArgs = new EventArgs();
					UpdateUserListEvent(null, oEventArgs);
				}
			}
			catch (Exception ex) { DSMisc.ShowErrors(ex); }
		}
		#endregion

		#region Class Variables
		private DSSortedList m_oKnownUsers = new DSSortedList();
		private DSSortedList m_oPendingUsers = new DSSortedList();
		private User m_oMyUser = null;
		#endregion

		public IdentificationBuoy()
		{
		}
		
		public void UpdateUserList(DSSortedList oTheirUsers, User oUserUpdatingMe)
		{
			User oCurrentUser = null;
			User oNewUser = null;
			User oKnownUser = null;

			try
			{
				//update anything pending.
				lock (m_oPendingUsers) //pending users may still be trying to update and have nowhere to put things.
				{
					for (int iCount = 0; iCount < oTheirUsers.Count; iCount++)
					{
						oNewUser = (User)oTheirUsers.GetByIndex(iCount);

						// Example: if pending holds the key with info time 10:00 and the incoming
						// copy has 10:05, the old one is replaced; if the incoming time is equal
						// or older, the existing entry stays.
						if (m_oPendingUsers.ContainsKey(oTheirUsers.GetKey(iCount)))
						{   // if there is already the same computer in the pending, this check to see which one is newer
							oCurrentUser = (User)m_oPendingUsers.GetByKey(oTheirUsers.GetKey(iCount));
							if (oCurrentUser.TimeOfLatestInfo < oNewUser.TimeOfLatestInfo)
							{
								m_oPendingUsers.Remove(oCurrentUser.GUID);
							}
							else
							{
								oNewUser = null;
							}
						}
						if (oNewUser != null)
						{
							m_oPendingUsers.Add(oNewUser.GUID, oNewUser);
						}
					}
				}
				//update ourself.
				oKnownUser = (User)m_oKnownUsers.GetByKey(oUserUpdatingMe.GUID);
				// Only a caller already in the known list is refreshed; an unknown caller is not
				// added here.
				if (oKnownUser != null)
				{  // if we were not unloaded then the remote computer should know me, so reflesh to newest version of my self.
					oKnownUser.UpdateUserFrom(oUserUpdatingMe);
				}
				RaiseUpdateUserList();
			}
			catch (Exception ex)
			{
				DSMisc.ShowErrors(ex);
			}
		}


		public void RemovePendingUser(string sGUID)
		{
			m_oPendingUsers.Remove(sGUID);
		}
		

		/// <summary>
		/// Counts only known users; pending users are not included.
		/// </summary>
		public long GetNumberOfUsersofType(enumStatus nType)
		{
			User oUser = null;
			long nNumberOfUsers = 0;
			for (int iCount = 0; iCount < m_oKnownUsers.Count; iCount++)
			{	
				oUser = (User)m_oKnownUsers.GetByIndex(iCount);
				if (oUser.Status == nType)
				{
					nNumberOfUsers++;
				}
			}
			return nNumberOfUsers;
		}

		/// <summary>
		/// Adding a user whose GUID is already known replaces the old entry.
		/// </summary>
		public void AddUser(User oUser)
		{
			if (m_oKnownUsers.ContainsKey(oUser.GUID))
			{
				m_oKnownUsers.Remove(oUser.GUID);
			}
			m_oKnownUsers.Add(oUser.GUID, oUser);
		}

		#region Getters/Setters
		/// <summary>
		/// Returns the list object itself, so changes made through it change this buoy's known
		/// users.
		/// </summary>
		public DSSortedList Users
		{
			get { return m_oKnownUsers; }
		}

		public DSSortedList PendingUsers
		{
			get { return m_oPendingUsers; }
			set { m_oPendingUsers = value; }
		}

		public User MyUser
		{
			get { return m_oMyUser; }
			set { m_oMyUser = value; }
		}
		#endregion
	}
}
