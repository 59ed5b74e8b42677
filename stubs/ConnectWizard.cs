// Stand-in for the DirectPlay sample ConnectWizard dialog that DSNetworkWrapper.Initialize runs.
// There is no dialog: StartWizard hosts a session named after the sample on DefaultPort over the
// TCP/IP provider, with the user's login name as our player name.
using System;
using Microsoft.DirectX.DirectPlay;

public class ConnectWizard
{
    private Peer m_oPeer;
    private Guid m_oAppGuid;
    private string m_sSampleName;

    public ConnectWizard(Peer oPeer, Guid oAppGuid, string sSampleName)
    {
        m_oPeer = oPeer;
        m_oAppGuid = oAppGuid;
        m_sSampleName = sSampleName;
    }

    public int DefaultPort { get; set; }

    /// <summary>False when the session can't be started (the port is taken).</summary>
    public bool StartWizard()
    {
        PlayerInformation oMe = new PlayerInformation();
        oMe.Name = Environment.UserName;
        m_oPeer.SetPeerInformation(oMe, SyncFlags.PeerInformation);

        ApplicationDescription oAppDesc = new ApplicationDescription();
        oAppDesc.GuidApplication = m_oAppGuid;
        oAppDesc.SessionName = m_sSampleName;
        Address oAddress = new Address();
        oAddress.ServiceProvider = m_oPeer.GetServiceProviders(false)[0].Guid;
        oAddress.Port = DefaultPort;
        try
        {
            m_oPeer.Host(oAppDesc, oAddress);
        }
        catch (System.Net.Sockets.SocketException)
        {
            return false;
        }
        return true;
    }
}
