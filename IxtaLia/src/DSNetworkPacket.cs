using System;
using System.Collections;

namespace IxtaLia
{
    /// <summary>
    /// Summary description for DSNetworkPacket.
    /// </summary>
    public class DSNetworkPacket
	{
        #region Member Variables
        /// <summary>
        /// string m_cPARAM_SEPERATOR
        /// </summary>
        private const string m_cPARAM_SEPERATOR = "[°]";
        /// <summary>
        /// Holds parameters in the order they were added, which is their order on the wire after
        /// the type and the system flag.
        /// </summary>
        private System.Collections.ArrayList m_oParamaters = new System.Collections.ArrayList();
        private long m_nMsgType = 0;
        private bool m_bSystemMessage = false;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Constructor: DSNetworkPacket initializes members, 
        /// use NetworkPacket.AddParamater to add paramaters
        /// </summary>
        public DSNetworkPacket()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="nMsgType"></param>
        public DSNetworkPacket(long nMsgType)
        {
            this.MsgType = nMsgType;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="nMsgType"></param>
        /// <param name="sParam1"></param>
        public DSNetworkPacket(long nMsgType, string sParam1)
        {
            try
            {
                this.MsgType = nMsgType;
                this.m_oParamaters.Add(sParam1);
            }catch(Exception ex)
            {
                throw new Exception("IxtaLia.NetworkPacket.NetworkPacket Failed.",  ex);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="nMsgType"></param>
        /// <param name="sParam1"></param>
        /// <param name="sParam2"></param>
        public DSNetworkPacket(long nMsgType, string sParam1, string sParam2)
        {
            try
            {
                this.MsgType = nMsgType;
                this.m_oParamaters.Add(sParam1);
                this.m_oParamaters.Add(sParam2);
            }catch(Exception ex)
            {
                throw new Exception("IxtaLia.NetworkPacket.NetworkPacket Failed.",  ex);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="nMsgType"></param>
        /// <param name="sParam1"></param>
        /// <param name="sParam2"></param>
        /// <param name="sParam3"></param>
        public DSNetworkPacket(long nMsgType, string sParam1, string sParam2, string sParam3)
        {
            try
            {
                this.MsgType = nMsgType;
                this.m_oParamaters.Add(sParam1);
                this.m_oParamaters.Add(sParam2);
                this.m_oParamaters.Add(sParam3);
            }catch(Exception ex)
            {
                throw new Exception("IxtaLia.NetworkPacket.NetworkPacket Failed.",  ex);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="nMsgType"></param>
        /// <param name="sParam1"></param>
        /// <param name="sParam2"></param>
        /// <param name="sParam3"></param>
        /// <param name="sParam4"></param>
        public DSNetworkPacket(long nMsgType, string sParam1, string sParam2, string sParam3, string sParam4)
        {
            try
            {
                this.MsgType = nMsgType;
                this.m_oParamaters.Add(sParam1);
                this.m_oParamaters.Add(sParam2);
                this.m_oParamaters.Add(sParam3);
                this.m_oParamaters.Add(sParam4);
            }catch(Exception ex)
            {
                throw new Exception("IxtaLia.NetworkPacket.NetworkPacket Failed.",  ex);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="nMsgType"></param>
        /// <param name="sParam1"></param>
        /// <param name="sParam2"></param>
        /// <param name="sParam3"></param>
        /// <param name="sParam4"></param>
        /// <param name="sParam5"></param>
        public DSNetworkPacket(long nMsgType, string sParam1, string sParam2, string sParam3, string sParam4, string sParam5)
        {
            try
            {
                this.MsgType = nMsgType;
                this.m_oParamaters.Add(sParam1);
                this.m_oParamaters.Add(sParam2);
                this.m_oParamaters.Add(sParam3);
                this.m_oParamaters.Add(sParam4);
                this.m_oParamaters.Add(sParam5);
            }catch(Exception ex)
            {
                throw new Exception("IxtaLia.NetworkPacket.NetworkPacket Failed.",  ex);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="nMsgType"></param>
        /// <param name="saParams"></param>
        public DSNetworkPacket(long nMsgType, string[] saParams)
        {
            try
            {
                this.MsgType = nMsgType;
                for(int i = 0; i < saParams.GetLength(0); i++)
                { 
                    this.m_oParamaters.Add(saParams[i]);
                }
            }catch(Exception ex)
            {
                throw new Exception("IxtaLia.NetworkPacket.NetworkPacket Failed.",  ex);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="oPacket"></param>
        public DSNetworkPacket(Microsoft.DirectX.DirectPlay.ReceiveEventArgs oPacket)
        {
            try
            {
                this.ParsePacket(oPacket);
            }catch(Exception ex)
            {
                throw new Exception("IxtaLia.NetworkPacket.NetworkPacket Failed.",  ex);
            }
        }
        #endregion
        
        #region Methods (public and protected)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="e"></param>
        public void ParsePacket(Microsoft.DirectX.DirectPlay.ReceiveEventArgs e)
        {
            string sMessage = "";

            try
            {
                sMessage = e.Message.ReceiveData.ReadString();
                this.ParsePacket(sMessage); 
            }catch(Exception ex)
            {
                throw new Exception("IxtaLia.NetworkPacket.ParsePacket Failed.",  ex);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        public long ParsePacket(string sMessage)
        {
            long nArrayIndex = 0;
            string[] sTemp = null;
            long nMsgType = 0;

            try
            {        
                // The wire format is msgType, separator, True/False flag, separator, then each
                // parameter followed by a separator. With two parameters, "7[°]False[°]a[°]b[°]"
                // splits into 5 items.
                sTemp = IxtaLia.DSMisc.Split(sMessage, m_cPARAM_SEPERATOR);

                //first itteration is the msg type
                if(sTemp.Length == 0)
                {
                    MsgType = 0;
                    throw new System.MissingFieldException("This packet contains no paramaters and no packet type");
                }

                // Throws if the first field isn't numeric. It is wrapped in the outer "ParsePacket
                // Failed" exception.
                MsgType = System.Convert.ToInt64(sTemp[0]);
                // Item 1 must be "True" or "False", as written by bool.ToString() in GetPacket. If
                // it is absent, sTemp[1] throws.
                SystemMessage = System.Convert.ToBoolean(sTemp[1]);
                
                //second itteration is a boolean script to see if this is a system 
                //message or a user generated msg.  its just true of false.

                //Range this from the next item to the n-1 item, 5
                //items being an example
                nArrayIndex = 2; //move to the next item

                // Stops before the last item because GetPacket ends every packet with a separator,
                // which leaves an empty final item. In the 5-item example only indexes 2 and 3
                // become parameters.
                for(; nArrayIndex < sTemp.Length-1; nArrayIndex++) //-1 seperator 0-4 real items, 4 business, seperator 
                {
                    // Parameters are appended to any already present, so calling ParsePacket twice
                    // on one packet accumulates them.
                    this.m_oParamaters.Add(sTemp[nArrayIndex]);
                }

                nMsgType = MsgType;

            }catch(Exception ex)
            {
                throw new Exception("IxtaLia.NetworkPacket.ParsePacket Failed.",  ex);
            }

            return nMsgType;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public Microsoft.DirectX.DirectPlay.NetworkPacket GetPacket()
        {
            string sPacket = ""; 
            Microsoft.DirectX.DirectPlay.NetworkPacket oPktToSend = null;
            
            //create packet
            try
            {        
                oPktToSend = new Microsoft.DirectX.DirectPlay.NetworkPacket();
                
                //Add Msg Type
                sPacket = m_nMsgType + m_cPARAM_SEPERATOR;
                
                //Add System Message Marker to packet
                sPacket += m_bSystemMessage.ToString() + m_cPARAM_SEPERATOR;

                //add all paramaters
                for(int i=0; i < m_oParamaters.Count; i++)
                {
                    // The separator is not checked here. Values that came in through the
                    // constructors rather than AddParamater could hold "[°]" and would split into
                    // extra parameters when parsed.
                    sPacket += System.Convert.ToString(m_oParamaters[i]) + m_cPARAM_SEPERATOR;
                }

                oPktToSend.Write(sPacket);

            }//try
            catch(Exception ex)
            {
                throw new Exception("IxtaLia.NetworkPacket.GetPacket Failed.",  ex);
            }
        
            return oPktToSend;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        public string GetParamater(long nIndex)
        {
            string sValue = "";

            try
            {
                // Throws, wrapped, when nIndex is outside 0..ParamaterCount-1. The long is cast to
                // int for ArrayList.
                sValue = System.Convert.ToString(this.m_oParamaters[(int)nIndex]);
            }catch(Exception ex)
            {
                throw new Exception("IxtaLia.NetworkPacket.GetParamater Failed.",  ex);
            }
        
            return sValue;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sValue"></param>
        public void AddParamater(string sValue)
        {
            try
            {
                // A parameter containing the separator would be split into extra fields on parse,
                // so it is rejected.
                if(sValue.IndexOf(DSNetworkPacket.m_cPARAM_SEPERATOR) > -1)
                    throw new System.SystemException("Paramater passed in contains an illegal string, [°]");
                this.m_oParamaters.Add(sValue);
            }catch(Exception ex)
            {
                throw new Exception("IxtaLia.NetworkPacket.AddParamater Failed.",  ex);
            }
        }
        #endregion
        
        #region Properties

        /// <summary>
        /// ParamaterCount returns how many paramaters are contained 
        /// within the NetworkPacket.
        /// <para />
        /// The purpose was to protect the paramater array while still
        /// letting you see how many paramaters the packet holds.
        /// </summary>
        public long ParamaterCount
        {
            get
            {
                return this.m_oParamaters.Count;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public long MsgType
        {
            get
            {
                return this.m_nMsgType;
            }
            set
            {
                this.m_nMsgType = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool SystemMessage
        {
            get
            {
                return this.m_bSystemMessage;
            }
            set
            {
                this.m_bSystemMessage = value;
            }
        }

        #endregion
	}
}
