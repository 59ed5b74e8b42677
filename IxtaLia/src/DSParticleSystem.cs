namespace IxtaLia
{
	using System;
	using System.Drawing;
	using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;

	/// <summary>
	///		ParticleSystem implements the Interface to
	///		rendering DSParticleManager objects. 
	/// </summary>
    public class DSParticleSystem
	{
        #region Member Variables
        private Microsoft.DirectX.Direct3D.Device m_oDirect3DDevice = null;
		/// <summary>
		/// Keyed by each manager's GUID, so two managers with the same GUID can't both be added.
		/// </summary>
		private DSSortedList m_oParticleManagers = new DSSortedList();
        private bool m_bDebugMode = false;
        private string m_sDebugPath = "";

        #endregion

        #region Constructors and Destructors
        /// <summary>
        ///		Default constructor.
        ///		<para />
        ///		DX Device is a required paramater in order to create this class.
        /// </summary>
        public DSParticleSystem(Microsoft.DirectX.Direct3D.Device oDevice)
        {
            m_oDirect3DDevice = oDevice;
        }	// Constructor
        #endregion

        #region Methods (Public and Protected)
		/// <summary>
		///		Used to recreate the necessary DX Buffers for storing the 
		///		geometery required to render the particle system.
		/// </summary>
		/// <param name="oDevice">Microsoft.DirectX.Direct3D.Device oDevice: The necessary device to restore all the particle systems with</param>
		public void RestoreDeviceObjects(Microsoft.DirectX.Direct3D.Device oDevice)
		{
			try
			{
				// Walks from the end to the start, the same order that Advance and the render
				// methods use.
				for(int i = m_oParticleManagers.Count - 1; i >= 0; i--)
				{
					DSParticleManager oManager = (DSParticleManager)m_oParticleManagers.GetByIndex(i);

					oManager.RestoreDeviceObjects(oDevice);
				} //for

				// The new device is stored only after every manager has been restored. If a
				// manager throws, the old device stays.
				m_oDirect3DDevice = oDevice;
			}
			catch(Exception ex)
			{
                throw new Exception("IxtaLia.ParticleSystem.RestoreDeviceObjects Failed.",  ex);
			}
		}
		
		/// <summary>
		///		Advances the particle managers by a specified amount of time.
		/// </summary>
		/// <param name="dSecsPerFrame">double dSecsPerFrame: The amount of time in seconds to advance the particle managers by</param>
		public void Advance(double dSecsPerFrame)
		{
			DSParticleManager oManager = null;

			try
			{
                // Iterates backwards so RemoveAt(i) doesn't shift managers that are still
                // unvisited.
                for(int i = m_oParticleManagers.Count - 1; i >= 0; i--)
                {
                    oManager = (DSParticleManager)m_oParticleManagers.GetByIndex(i);

                    oManager.Advance(dSecsPerFrame);

                    // A manager is dropped only when it has finished emitting (RunDown) and its
                    // last particle is gone, so fading particles are still drawn.
                    if(oManager.RunDown && oManager.ParticleCount == 0)
                        m_oParticleManagers.RemoveAt(i);
				} //for
			}
			catch(Exception ex)
			{
				throw new Exception("IxtaLia.ParticleSystem.Advance Failed.",  ex);			
			}
		} // Advance

		/// <summary>
		///		Renders the particle managers as 3D objects.
		/// </summary>
		public void Render3D()
		{
			try
			{
				/*define 3D render state*/
				m_oDirect3DDevice.RenderState.ZBufferWriteEnable = false;	
				m_oDirect3DDevice.RenderState.AlphaBlendEnable = true;  
				// One/One blending adds each particle onto the background, so the result doesn't
				// depend on draw order. That is why Z writes are turned off above.
				m_oDirect3DDevice.RenderState.SourceBlend = Blend.One;		//dont worry about the complexities of this relationship, it makes things look right
				m_oDirect3DDevice.RenderState.DestinationBlend = Blend.One; 
				m_oDirect3DDevice.RenderState.Lighting = false;				//Particles have a unique lighting system

				//render the particle managers as 3D objects
				for(int i = m_oParticleManagers.Count - 1; i >= 0; i--)
				{
					DSParticleManager oManager = (DSParticleManager)m_oParticleManagers.GetByIndex(i);

					oManager.Render3D(m_oDirect3DDevice);
				} //for
	
				//reset the states we changed back to their original
				m_oDirect3DDevice.RenderState.Lighting = true;
				// Point sprite and point scale are reset here even though this method never sets
				// them. The managers presumably enable them while drawing.
				m_oDirect3DDevice.RenderState.PointSpriteEnable = false;
				m_oDirect3DDevice.RenderState.PointScaleEnable = false;
				m_oDirect3DDevice.RenderState.ZBufferWriteEnable = true;
				m_oDirect3DDevice.RenderState.AlphaBlendEnable = false;
			}
			catch(Exception ex)
			{
                throw new Exception("IxtaLia.ParticleSystem.Render3D Failed.",  ex);
			}
		} //Render3D
		
		/// <summary>
		///		Renders the particle managers as 2D objects.  This is 
		///		much slower than Render3D.  Use only for inventory objects etc.
		/// </summary>
		public void Render2D(Microsoft.DirectX.Vector2 oViewUpperLeft)
		{
			try
			{
				/*define render state*/
                IxtaLia.DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "Starting ParticleSystem.Render2D");
				
                // 2D rendering changes only lighting. Z and alpha states are left as the caller
                // set them, but they are still reset afterwards.
                m_oDirect3DDevice.RenderState.Lighting = false;		//particles have a unique lighting system

				/*render the particles systems as 2D objects*/
				for(int i = m_oParticleManagers.Count - 1; i >= 0; i--)
				{
					DSParticleManager oManager = (DSParticleManager)m_oParticleManagers.GetByIndex(i);

                    oManager.Render2D(m_oDirect3DDevice, oViewUpperLeft);
				} //for

				/*reset the states we changed back to their original*/
				m_oDirect3DDevice.RenderState.Lighting = true;
				m_oDirect3DDevice.RenderState.PointSpriteEnable = false;
				m_oDirect3DDevice.RenderState.PointScaleEnable = false;
				m_oDirect3DDevice.RenderState.ZBufferWriteEnable = true;
				m_oDirect3DDevice.RenderState.AlphaBlendEnable = false;
				
                IxtaLia.DSMisc.WriteToDebugFile(m_sDebugPath, m_bDebugMode, 2, "Stoping ParticleSystem.Render2D");
			}
			catch(Exception ex)
			{
			   throw new Exception("IxtaLia.ParticleSystem.Render2D Failed.",  ex);
			}
		} //Render2D

		/// <summary>
		///		Retrieves the first instance of a matching GUID that was used to
		///		create the ParticleManager.
		/// </summary>
		/// <returns>DSParticleManager: a particle manager identified by a string guid</returns>
		public DSParticleManager GetParticleManager(string sGUID)
		{
			DSParticleManager oManager = null;
			bool bFound = false;

			try
			{
				for(int i = 0; i < m_oParticleManagers.Count; i++)
				{
					oManager = (DSParticleManager)m_oParticleManagers.GetByIndex(i);
				
					// Returns the first match in key order. If nothing matches, the loop variable
					// still holds the last manager, which is why it is cleared.
					if(oManager.GUID.Equals(sGUID))
					{
						bFound = true;
						break;
					}
				}

				if(!bFound)
					oManager = null;
			}
			catch(Exception ex)
			{
				throw new Exception("IxtaLia.ParticleSystem.GetParticleManager Failed.",  ex);			
			}

			return oManager;
		}

		/// <summary>
		///		GenerateParticleSystem creates a new ParticleManager and automatically
		///		adds it to the ParticleSystem list to be managed.
		/// </summary>
		/// <returns>DSParticleManager object</returns>
		public DSParticleManager CreateParticleSystem()
		{
			DSParticleManager oManager = null;

			try
			{
				// Unlike the other overloads, this one doesn't set ParticleSystem on the new
				// manager.
				oManager = new DSParticleManager(m_oDirect3DDevice, 512, 2048);
				
                m_oParticleManagers.Add(oManager.GUID, oManager);
			}
			catch(Exception ex)
			{
                throw new Exception("IxtaLia.ParticleSystem.CreateParticleSystem Failed.",  ex);
			}

			return oManager;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="clrEmitColor"></param>
		/// <param name="clrFadeColor"></param>
		/// <param name="fEmitVel"></param>
		/// <param name="NumParticlesToEmit"></param>
		/// <param name="vEmitterPosition"></param>
		/// <param name="vEmitterDirection"></param>
		/// <returns></returns>
		public DSParticleManager CreateParticleSystem(Color clrEmitColor, Color clrFadeColor, float fEmitVel, int NumParticlesToEmit,  Vector3 vEmitterPosition, Vector3 vEmitterDirection)
		{
			DSParticleManager oManager = null;

			try
			{
				// 512 and 2048 are passed to the manager constructor unchanged in every creating
				// overload.
				oManager = new DSParticleManager(m_oDirect3DDevice, 512, 2048, clrEmitColor, clrFadeColor, fEmitVel, ((double)(NumParticlesToEmit)), vEmitterPosition, vEmitterDirection);

				oManager.ParticleSystem = this;
				
                m_oParticleManagers.Add(oManager.GUID, oManager);
			}
			catch(Exception ex)
			{
				throw new Exception("IxtaLia.ParticleSystem.CreateParticleSystem Failed.",  ex);
			}

			return oManager;
		}


		/// <summary>
		/// 
		/// </summary>
		/// <param name="clrEmitColor"></param>
		/// <param name="clrFadeColor"></param>
		/// <param name="fEmitVel"></param>
		/// <param name="NumParticlesToEmit"></param>
		/// <param name="vEmitterPosition"></param>
		/// <param name="vEmitterDirection"></param>
		/// <param name="sTexture"></param>
		/// <returns></returns>
		public DSParticleManager CreateParticleSystem(Color clrEmitColor, Color clrFadeColor, float fEmitVel, int NumParticlesToEmit,  Vector3 vEmitterPosition, Vector3 vEmitterDirection, string sTexture)
		{
			DSParticleManager oManager = null;

			try
			{
				oManager = new DSParticleManager(m_oDirect3DDevice, 512, 2048, clrEmitColor, clrFadeColor, fEmitVel, ((double)(NumParticlesToEmit)), vEmitterPosition, vEmitterDirection);
				
				oManager.ParticleSystem = this;
				
				oManager.ParticleTexture = sTexture;

				m_oParticleManagers.Add(oManager.GUID, oManager);
			}
			catch(Exception ex)
			{
				throw new Exception("IxtaLia.ParticleSystem.CreateParticleSystem Failed.",  ex);			
			}
			return oManager;
		}

        /// <summary>
        /// Method to create a particle system by sending an outside particle manager
        /// </summary>
        /// <param name="oParticleManager"></param>
        /// <returns></returns>
        public DSParticleManager CreateParticleSystem(DSParticleManager oParticleManager)
        {
            try
            {
                oParticleManager.ParticleSystem = this;
                // The outside manager is rebuilt on this system's device before it is added, so
                // its buffers match the device used for rendering.
                oParticleManager.RestoreDeviceObjects(m_oDirect3DDevice);
                m_oParticleManagers.Add(oParticleManager.GUID, oParticleManager);
            }
            catch(Exception ex)
            {
                throw new Exception("IxtaLia.ParticleSystem.CreateParticleSystem Failed.",  ex);
            }

            return oParticleManager;
        }

		/// <summary>
		///		Disposes of all resources and memory in use by the particle system.
		/// </summary>
		public virtual void Dispose()
		{
			try
			{
				m_oDirect3DDevice = null;
				// After Dispose, every other method dereferences null and throws.
				m_oParticleManagers = null;
			}
			catch(Exception ex)
			{
				throw new Exception("IxtaLia.ParticleSystem.Dispose Failed.",  ex);
			}
		} // Dispose

        #endregion

        #region Properties
        
        /// <summary>
        ///		Gets or sets the 3D graphics device object associated with the
        ///		particle system.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Device Device
        {
            get
            {
                return m_oDirect3DDevice;
            }
            set
            {
                m_oDirect3DDevice = value;
            }
        } // Device
		
        public bool DebugMode
        {
            get
            {
                return m_bDebugMode;
            }
            set
            {
                DSParticleManager oManager = null;

                //This is the first time its being set? we need to create a debug file
                if(!m_bDebugMode && value != false)
                {
                    if(m_sDebugPath.Length == 0)
                    {
                        // The debug file is named only when debug mode first turns on with no path
                        // set. The name has hour-level format "hh", which is 12-hour with no
                        // AM/PM.
                        this.m_sDebugPath  = IxtaLia.DSMisc.GetDevelopmentAppPath() + "DSParticleSystem_DebugFile_" +
                            System.DateTime.Now.ToString("yyyy-MM-dd hh") + "h"  +
                            System.DateTime.Now.ToString("mm") + "m" +
                            System.DateTime.Now.ToString("ss") + "s.OUT";

                        DSMisc.WriteToDebugFile(m_sDebugPath, value, false, 0, "\r\n\r\nStarting Debug Log File For DSParticleSystem\r\n--------------------------------------------");
                    }
                }
                else if(m_bDebugMode && value == false)
                {
                    //turned it off
                    this.m_sDebugPath = "";
                }

                // Set before the loop, so each manager gets the final path and flag. When debug
                // mode turns off, the path is "" for the managers too.
                this.m_bDebugMode = value;

                //Set the the DSParticleManager(s) to the same settings as the partaicle system
                for(int i=0; i < m_oParticleManagers.Count; i++)
                {
                    oManager = (DSParticleManager)m_oParticleManagers.GetByIndex(i);
                    oManager.DebugPath = this.m_sDebugPath;
                    oManager.DebugMode = value;
                }
            }
        }

        public string DebugPath
        {
            get
            {
                return m_sDebugPath;
            }
            set
            {
                m_sDebugPath = value;

                //Set the debug mode off and on again to trickle the path down
                if(m_bDebugMode)
                {
                    // Turning it off clears m_sDebugPath, so the value is set again before turning
                    // it back on. The path set this way is then passed to every manager.
                    DebugMode = false;
                    m_sDebugPath = value;
                    DebugMode = true;
                }
            }
        }

        #endregion
    }	// ParticleSystem
}
