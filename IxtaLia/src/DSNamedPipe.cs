using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;

namespace IxtaLia
{
    /// <summary>
    /// Hosts and retrieves objects over named pipes.
    /// </summary>
    public class DSNamedPipe
    {
        private const string m_sChannelName = "DSNamedPipe";

        public DSNamedPipe()
        {
        }

        /// <summary>
        /// Uses the DS named pipe to send the object being handed in.  
        /// </summary>
        /// <param name="sPipeName">The name of the pipe.</param>
        /// <param name="oObjectToHost">The object to host.</param>
        public void SetPipe(string sPipeName, object oObjectToHost)
        {
            DSNamedPipeTransport    oTransport  = null;

            oTransport = new DSNamedPipeTransport(oObjectToHost);
            SetPipe(sPipeName, oTransport);
        }

        /// <summary>
        /// Hosts a remotable object on the named pipe.
        /// </summary>
        /// <param name="sPipeName">The name of the pipe.</param>
        /// <param name="oObjectToHost">The object to host.</param>
        public void SetPipe(string sPipeName, MarshalByRefObject oObjectToHost)
        {
            PipeChannel                 oChannel    = null;
            BinaryServerFormatterSinkProvider oProvider = null;
            IDictionary                     oProps      = null;

            try
            {
                // Create the provider, and specify TypeFilterLevel = Low (it still processes remote methods)
                oProps = new Hashtable();
                oProps["pipe"] = sPipeName;    // REQUIRED #1!

                oProps["securityDescriptor"] = (IntPtr)0; // To cooperate with ACL permissions

                oProvider = new BinaryServerFormatterSinkProvider();
                oProvider.TypeFilterLevel = TypeFilterLevel.Low;     // Not Full: that deserializes any type a caller sends
                oChannel = new PipeChannel(oProps, null, oProvider);

                if (!DSMisc.IsChannelRegistered(oChannel.ChannelName))
                {
                    ChannelServices.RegisterChannel(oChannel);
                }
                // Marshal alone publishes this instance; Mono refuses a URI that is also registered as a well-known type.
                RemotingServices.Marshal(oObjectToHost, sPipeName);
            }
            catch (Exception oException)
            {
                throw new Exception("Error Trying To Connect To named pipe (" + oException.Message + ")");
            }
        }

        /// <summary>
        /// This gets the object being hosted on the other end of the named pipe.
        /// This needs to know the named pipe new object type to get.
        /// </summary>
        /// <param name="sPipeName">The name of the pipe.</param>
        /// <param name="oTypeToGet">The type to get back from the other process.</param>
        /// <returns>The hosted object, or null if it could not be retrieved.</returns>
        public object GetPipe(string sPipeName, Type oTypeToGet)
        {
            object                          oRetVal     = null;
            DSNamedPipeTransport            oTransport  = null;
            IDictionary                     oProps      = null;
            PipeChannel                oChannel    = null;
            BinaryClientFormatterSinkProvider        oProvider   = null;

            try
            {
                oProvider   = new BinaryClientFormatterSinkProvider();
                oProps = new Hashtable();
                oProps["pipe"] = sPipeName;    // REQUIRED !!!
                oProps["name"] = "DSNamed Pipe GetPipe Channel (" + DSMisc.GetGUID() + ")";

                oProps["securityDescriptor"] = (IntPtr) 0;   // For ACL support
                oChannel = new PipeChannel(oProps, null, null);

                if (!DSMisc.IsChannelRegistered(oChannel.ChannelName))
                {
                    ChannelServices.RegisterChannel(oChannel);
                }

                if (oTypeToGet.IsSubclassOf(typeof(System.MarshalByRefObject)))
                {
                    // This assumes the object being transfered was a type that can transport.
                    oRetVal = Activator.GetObject(oTypeToGet, "pipe://" + sPipeName + "/" + sPipeName);
                }
                else
                {
                    oTransport  = (DSNamedPipeTransport)Activator.GetObject(typeof(DSNamedPipeTransport),
                                "pipe://" + sPipeName + "/" + sPipeName);
                    oRetVal     = oTransport.ObjectBeingTransported;
                }
            }
            catch
            {
                oRetVal = null;
            }
            
            finally
            {
                oTransport = null;

                if (oChannel != null)
                {
                    if (DSMisc.IsChannelRegistered(oChannel.ChannelName))
                    {
                        ChannelServices.UnregisterChannel(oChannel);
                    }
                }
            }

            return oRetVal;
        }
    }
}
