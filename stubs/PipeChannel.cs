// Stands in for PipeChannel, the outside named-pipe .NET remoting channel that DSNamedPipe uses
// (DSNamedPipe.cs). It hands the work on to Mono's own IpcChannel: the "pipe" property becomes
// IpcChannel's "portName", "name" stays the channel name, and pipe://name/uri URLs are read as
// ipc://name/uri. Given no server sink provider it only sends (an IpcClientChannel), so a caller
// fetching from a pipe does not also listen on that pipe.
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Messaging;

public class PipeChannel : IChannelSender, IChannelReceiver
{
    private IChannelSender m_oChannel = null;

    public PipeChannel(IDictionary oProperties, IClientChannelSinkProvider oClientProvider, IServerChannelSinkProvider oServerProvider)
    {
        Hashtable oIpcProperties = new Hashtable();
        oIpcProperties["portName"] = oProperties["pipe"];
        if (oProperties["name"] != null)
            oIpcProperties["name"] = oProperties["name"];

        if (oServerProvider == null)
            m_oChannel = new IpcClientChannel(oIpcProperties, oClientProvider);
        else
            m_oChannel = new IpcChannel(oIpcProperties, oClientProvider, oServerProvider);
    }

    private static string ToIpcUrl(string sUrl)
    {
        return (sUrl != null && sUrl.StartsWith("pipe://")) ? "ipc://" + sUrl.Substring(7) : null;
    }

    public string ChannelName { get { return m_oChannel.ChannelName; } }
    public int ChannelPriority { get { return m_oChannel.ChannelPriority; } }

    public string Parse(string sUrl, out string sObjectUri)
    {
        sObjectUri = null;
        string sIpcUrl = ToIpcUrl(sUrl);
        return sIpcUrl == null ? null : m_oChannel.Parse(sIpcUrl, out sObjectUri);
    }

    public IMessageSink CreateMessageSink(string sUrl, object oRemoteChannelData, out string sObjectUri)
    {
        sObjectUri = null;
        string sIpcUrl = ToIpcUrl(sUrl);
        if (sIpcUrl == null && oRemoteChannelData == null)
            return null;
        IMessageSink oSink = m_oChannel.CreateMessageSink(sIpcUrl, oRemoteChannelData, out sObjectUri);
        return oSink == null ? null : new PipeUrlSink(oSink);
    }

    // Calls carry the URL the proxy was made from (pipe://); IpcChannel routes only ipc:// ones.
    private class PipeUrlSink : IMessageSink
    {
        private IMessageSink m_oNext;

        public PipeUrlSink(IMessageSink oNext) { m_oNext = oNext; }

        public IMessageSink NextSink { get { return m_oNext; } }

        private static IMessage ToIpc(IMessage oMessage)
        {
            string sIpcUrl = ToIpcUrl(oMessage.Properties["__Uri"] as string);
            if (sIpcUrl != null)
                oMessage.Properties["__Uri"] = sIpcUrl;
            return oMessage;
        }

        public IMessage SyncProcessMessage(IMessage oMessage) { return m_oNext.SyncProcessMessage(ToIpc(oMessage)); }
        public IMessageCtrl AsyncProcessMessage(IMessage oMessage, IMessageSink oReplySink) { return m_oNext.AsyncProcessMessage(ToIpc(oMessage), oReplySink); }
    }

    // The receiving side exists only when a server sink provider was given.
    private IChannelReceiver Receiver { get { return m_oChannel as IChannelReceiver; } }

    public object ChannelData { get { return Receiver == null ? null : Receiver.ChannelData; } }
    public string[] GetUrlsForUri(string sObjectUri) { return Receiver == null ? new string[0] : Receiver.GetUrlsForUri(sObjectUri); }
    public void StartListening(object oData) { if (Receiver != null) Receiver.StartListening(oData); }
    public void StopListening(object oData) { if (Receiver != null) Receiver.StopListening(oData); }
}
