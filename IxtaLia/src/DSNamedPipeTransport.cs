using System;

namespace IxtaLia
{
    /// <summary>
    /// Wraps any object so that it can be hosted up for communication via 
    /// named pipes, even if the object itself is not remotable.
    /// </summary>
    public class DSNamedPipeTransport	:  MarshalByRefObject 
    {
        private object m_oObjectBeingTransported = null;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public DSNamedPipeTransport(object oObjectBeingTransported)
        {
            m_oObjectBeingTransported = oObjectBeingTransported;
        }

        /// <summary>
        ///  Gets or sets the object this class is transporting. 
        /// </summary>
        public object ObjectBeingTransported
        {
            // Returning this from another application domain hands over the wrapped object itself
            // rather than this wrapper's proxy, so it can cross only if its own type is
            // serializable or remotable.
            get { return m_oObjectBeingTransported; }
            set { m_oObjectBeingTransported = value; }
        }
    }	//  End DSNamedPipeTransport class
}
