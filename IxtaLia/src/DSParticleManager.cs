using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.CSharp;

namespace IxtaLia
{
	/// <summary>
	/// Summary description for ParticleManager.
	/// </summary>
	public class DSParticleManager
	{
		/// <summary>
		/// Owns every particle it emits. Live particles sit in particlesList and expired ones in
		/// freeParticles for reuse, and `particles` must always equal particlesList.Count. Fields
		/// have no initial values here, so they must be set before the first Advance.
		/// </summary>
		private Vector3 m_vGravity;
		private Vector3 m_vEmitterPosition;
		private Vector3 m_vEmitterDirection;
		private double m_nEmitterRangeInRad;
		private double m_dParticleLifeTimeInSeconds;
		private string m_sGUID;
		private double m_dCurrentTime;
		private float m_fParticleSize;
		private System.Drawing.Color m_clrEmitColor;
		private System.Drawing.Color m_clrFadeColor;
		private bool m_bEmitParticles;
		private bool m_bRunDown;
		private bool m_bOneShot;
		private float m_fEmitVel;
		private double m_nNumParticlesToEmit;
		private double m_nNumPartialParticlesEmmitedLastClick;  //subclicks
		private long m_nMaxNumParticlesToEmit;
		private long m_nNumParticlesEmmited;

		private int baseParticle;
		private int flush;
		private int discard;
		private int particles;
		private int m_nParticlesLimit;

		private ArrayList particlesList;
		private ArrayList freeParticles;
		private Random rand;

		private VertexBuffer vertexBuffer;

		//Debug variables
		private bool m_bDebugMode;
		private string m_sDebugPath;

		private DSParticleSystem m_oParticleSystem;

		private string m_sParticleTexture;
		private Texture m_oDefaultParticleTexture;

		/// <summary>
		/// Draws through the device in chunks of nNumFlush vertices from a buffer of nNumDiscard,
		/// and holds at most nNumDiscard live particles. Emission starts switched on.
		/// </summary>
		public DSParticleManager(Device oDevice, int nNumFlush, int nNumDiscard)
		{
			flush = nNumFlush;
			discard = nNumDiscard;
			m_nParticlesLimit = nNumDiscard;
			m_bEmitParticles = true;
			m_sGUID = DSMisc.GetGUID();
			particlesList = new ArrayList();
			freeParticles = new ArrayList();
			rand = new Random();

			RestoreDeviceObjects(oDevice);
		}

		public DSParticleManager(Device oDevice, int nNumFlush, int nNumDiscard, System.Drawing.Color clrEmitColor, System.Drawing.Color clrFadeColor, float fEmitVel, double nNumParticlesToEmit, Vector3 vEmitterPosition, Vector3 vEmitterDirection)
			: this(oDevice, nNumFlush, nNumDiscard)
		{
			m_clrEmitColor = clrEmitColor;
			m_clrFadeColor = clrFadeColor;
			m_fEmitVel = fEmitVel;
			m_nNumParticlesToEmit = nNumParticlesToEmit;
			m_vEmitterPosition = vEmitterPosition;
			m_vEmitterDirection = vEmitterDirection;
		}

		/// <summary>
		/// The buffer is in Pool.Default, so it has to be rebuilt after every device reset. It
		/// holds `discard` vertices, and Dynamic|WriteOnly allows the Discard/NoOverwrite locks
		/// used by both render methods. One/One blending is additive, so particle draw order does
		/// not matter. The embedded particle texture is dropped, so Render2D loads it again.
		/// </summary>
		public virtual void RestoreDeviceObjects(  Device oDevice )
		{
			try
			{
				oDevice.RenderState.SourceBlend = Blend.One;
				oDevice.RenderState.DestinationBlend = Blend.One;
				vertexBuffer = new VertexBuffer(typeof(PointVertex), discard, oDevice, Usage.Dynamic | Usage.Points | Usage.WriteOnly, PointVertex.Format, Pool.Default);
				m_oDefaultParticleTexture = null;
			}
			catch (Exception err)
			{
				throw new Exception("IxtaLia.ParticleManager.RestoreDeviceObjects Failed.", err);
			}
		}

        /// <summary>
        /// Field order must match Format: position first, then diffuse as a packed ARGB int.
        /// </summary>
        public struct PointVertex
        {
            public Vector3 v;
			public int color;

            public static readonly VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
        }
		
		/// <summary>
		/// Moves and ages existing particles first, then emits new ones from the rate accumulated
		/// over dElapsedTime.
		/// </summary>
		public virtual void Advance(double dElapsedTime)
		{
			DSParticle oParticle = null;
			double newPartPerSecToEmit;
			int nRealNumberOfParticlesToPutUp;

			try
			{
				//Advance global clock
				m_dCurrentTime += dElapsedTime;

				//Animate Particles
				for (int i = particlesList.Count - 1; i >= 0; i--)
				{
					// The walk runs from the end, so RemoveAt(i) does not shift particles not yet
					// visited.
					oParticle = (DSParticle)particlesList[i];
				
					// Each particle moves before the age test, so one that expires this tick still
					// takes its last step.
					AdvanceParticle(dElapsedTime, oParticle);  //Advance the particle physically

					// Remove expired particles from the list
					if ((m_dCurrentTime - oParticle.m_dCreationTime) > m_dParticleLifeTimeInSeconds &&
						m_dParticleLifeTimeInSeconds > 0)
					{
						// A lifetime of zero or less never reaches this branch, so such particles
						// never expire.
						KillParticle(oParticle);

						freeParticles.Add(oParticle);
					
						// The list and the `particles` counter are updated together to keep them
						// equal.
						particlesList.RemoveAt(i);

						particles--;
					}
					else
						particlesList[i] = oParticle;
				}
				
				// The fractional remainder carries over between ticks. At 30 per second and 0.05
				// s, the first tick gives 1.5, so 1 is emitted and 0.5 is kept. The next tick
				// gives 2.0, so 2 are emitted.
				newPartPerSecToEmit = (m_nNumParticlesToEmit * dElapsedTime) 
					+ m_nNumPartialParticlesEmmitedLastClick;  //to press down

				// The remainder accumulates even while emission is off or run down.
				m_nNumPartialParticlesEmmitedLastClick = newPartPerSecToEmit - Math.Floor(newPartPerSecToEmit);

				// This is the live count to reach this tick, before the ParticlesLimit cap.
				nRealNumberOfParticlesToPutUp = particles + (int)Math.Floor(newPartPerSecToEmit);

				// Existing particles still animate and expire while emission is blocked.
				if (!m_bRunDown && m_bEmitParticles)
				{
					// ParticlesLimit caps the live count at once. A MaxNumParticlesToEmit of zero
					// removes the lifetime total cap.
					while (particles < m_nParticlesLimit && 
						particles < nRealNumberOfParticlesToPutUp &&
						(m_nNumParticlesEmmited < m_nMaxNumParticlesToEmit ||
						 m_nMaxNumParticlesToEmit == 0) )
					{
						
						m_nNumParticlesEmmited += 1;
						// Once the running total reaches the cap, RunDown blocks later ticks, and
						// the while test ends this one.
						if (m_nNumParticlesEmmited >= m_nMaxNumParticlesToEmit &&
							m_nMaxNumParticlesToEmit > 0)
							RunDown = true;
                
						// See if we can reuse an old particle
						if (freeParticles.Count > 0)
						{
							// Recycled particles carry no stale state, because every DSParticle
							// field is reassigned below.
							oParticle = (DSParticle)freeParticles[0];
							freeParticles.RemoveAt(0);
						}
						else
						{
							oParticle = new DSParticle();
						}
                
						double a = (rand.Next(Int32.MaxValue) / (float)Int32.MaxValue);
						double b = (rand.Next(Int32.MaxValue) / (float)Int32.MaxValue);

						// Emit new particle
						oParticle.m_vPosition = this.m_vEmitterPosition;

						//Get a random normal vector
						Vector3 vRandNorm = new Vector3((float)DSMisc.GetRnd(-10, 10), (float)DSMisc.GetRnd(-10, 10), (float)DSMisc.GetRnd(-10, 10));
						vRandNorm.Normalize();
						float t = 1;
	
						//Get vRandNorm's projection onto vDirection and assign it to oParticle.m_vVelocity (it might just be a problem of perspective visualization)
						float projection = vRandNorm.X*m_vEmitterDirection.X + vRandNorm.Y*m_vEmitterDirection.Y + vRandNorm.Z*m_vEmitterDirection.Z;
	
						// The part of the random unit vector perpendicular to the direction is
						// added to the direction itself. With direction (0,1,0) and random
						// (1,0,0), the result is (1,1,0), which is 45 degrees off axis.
						oParticle.m_vVelocity.X = ((vRandNorm.X - (m_vEmitterDirection.X) * projection) * t) + m_vEmitterDirection.X;
						oParticle.m_vVelocity.Y = ((vRandNorm.Y - (m_vEmitterDirection.Y) * projection) * t) + m_vEmitterDirection.Y;
						oParticle.m_vVelocity.Z = ((vRandNorm.Z - (m_vEmitterDirection.Z) * projection) * t) + m_vEmitterDirection.Z;
	
						// Normalizing first makes the speed exactly EmitVelocity, whatever the
						// length of EmitterDirection.
						oParticle.m_vVelocity.Normalize();
						oParticle.m_vVelocity.Multiply(m_fEmitVel);
						
						oParticle.diffuseColor = m_clrEmitColor;
						oParticle.fadeColor = m_clrFadeColor;
						// A value of 1 gives the pure emit colour in the render Lerp.
						oParticle.m_dFadeProgression = 1.0f;
						
						// The clock has already been advanced, so a new particle starts with age
						// zero and first moves on the next Advance.
						oParticle.m_dCreationTime = m_dCurrentTime;

						// The hook runs after all fields are set and before the particle is
						// listed.
						CreateNewParticle(oParticle);

						particlesList.Add(oParticle);

						particles++;
					}
				}
				

				// OneShot allows a single emitting call. RunDown is set even if that call emitted
				// nothing.
				if (OneShot)
					RunDown = true;

			}
			catch (Exception err)
			{
				throw new Exception("IxtaLia.ParticleManager.Advance Failed.", err);
			}
		}

		/// <summary>
		/// Allows the Particle Manager to, if desired, alter the properties of the Particle, 
		/// things like changing colors and velocity over time.
		/// </summary>
		/// <param name="dElapsedTime"></param>
		/// <param name="oParticle"></param>
		public virtual void AdvanceParticle( double dElapsedTime, DSParticle oParticle )
		{
			try
			{
				// Fade is linear over the lifetime: with a 2 s life, a 0.5 s step removes 0.25. A
				// lifetime of zero or less never expires, so such particles do not fade.
				if( m_dParticleLifeTimeInSeconds > 0 )
					oParticle.m_dFadeProgression -= dElapsedTime /
						m_dParticleLifeTimeInSeconds;

				// The clamp keeps the colour Lerp weight from going below zero.
				if( oParticle.m_dFadeProgression < 0 )
					oParticle.m_dFadeProgression = 0;

				// Advance physics
				oParticle.m_vPosition	+= oParticle.m_vVelocity * (float)dElapsedTime;
				// Gravity is applied after the move, so this tick's position uses last tick's
				// velocity.
				oParticle.m_vVelocity   += m_vGravity * ( float )dElapsedTime;
			}
			catch (Exception err)
			{
				throw new Exception("IxtaLia.ParticleManager.AdvanceParticle Failed.", err);
			}
		}

		/// <summary>
		/// This function is called when a particular particle is about to be removed, so that
		/// the ParticleManager can clean up any custom structures.
		/// </summary>
		/// <param name="oParticle">Particle to be removed.</param>
		public virtual void KillParticle(DSParticle oParticle)
		{}

		/// <summary>
		/// This function is called when a particular particle is about to be put on the screen, 
		/// so that the ParticleManager can set up any custom structures properly.
		/// </summary>
		/// <param name="oParticle">Particle to be put on the screen.</param>
		public virtual void CreateNewParticle(DSParticle oParticle)
		{
		}


		/// <summary>
		/// Put the particles up on the 3D screen
		/// </summary>
		/// <param name="dev"></param>
		public virtual void Render3D( Device dev )
		{
			PointVertex[] verts = null;
			int curNum = 0;
			int varyCountInClick = 0;
			Vector3 vPosition;
			Vector3 vVelocity;
			System.Drawing.Color particleColor;
	
			try
			{
                dev.SetStreamSource( 0, vertexBuffer, 0 );                                       
                dev.VertexFormat = PointVertex.Format;
				// With scaling on and A=B=0, C=1, sprite size falls off in inverse proportion to
				// eye distance.
				dev.RenderState.PointSpriteEnable = true;
                dev.RenderState.PointScaleEnable = true;
                dev.RenderState.PointSize	= m_fParticleSize;
				dev.RenderState.PointSizeMin = 0.0f;                              
                dev.RenderState.PointScaleA   = 0.0f;                             
                dev.RenderState.PointScaleB   = 0.0f;                             
                dev.RenderState.PointScaleC   = 1.0f;
                
                // The buffer is used as a ring of flush-sized chunks that wraps to 0 at `discard`.
                // `discard` needs to be a multiple of flush so a chunk never runs past the buffer
                // end.
                baseParticle += flush;
				if (baseParticle >= discard) 
					baseParticle = 0;

				// The offset is in bytes. A Discard lock at chunk 0 hands back fresh memory while
				// the GPU may still read the old contents. NoOverwrite elsewhere promises
				// untouched vertices stay intact.
				verts = (PointVertex[])vertexBuffer.Lock(baseParticle * DXHelp.GetTypeSize(typeof(PointVertex)), typeof(PointVertex), baseParticle != 0 ? LockFlags.NoOverwrite : LockFlags.Discard, flush);
                
				foreach (DSParticle particle in particlesList)
				{
					vPosition = particle.m_vPosition;
					vVelocity = particle.m_vVelocity;
					float length2 = vVelocity.LengthSq();

					// A weight of 1 yields diffuseColor and 0 yields fadeColor.
					particleColor = ColorOperator.Lerp( particle.fadeColor, particle.diffuseColor, (float)particle.m_dFadeProgression );

					verts[varyCountInClick].v = vPosition;
					verts[varyCountInClick].color = particleColor.ToArgb();
					varyCountInClick++;
					
					// When a chunk is full it is drawn, and the next chunk is locked before
					// writing continues.
					if (++curNum == flush) 
					{
						vertexBuffer.Unlock();
						dev.DrawPrimitives( PrimitiveType.PointList, baseParticle, curNum);
						baseParticle += flush;

						if (baseParticle >= discard) 
							baseParticle = 0;
						
						verts = (PointVertex[])vertexBuffer.Lock(baseParticle * DXHelp.GetTypeSize(typeof(PointVertex)), typeof(PointVertex), baseParticle != 0 ? LockFlags.NoOverwrite : LockFlags.Discard, flush);

						varyCountInClick = 0;
						curNum = 0;
					}
				}
				// The buffer is always unlocked, even with no particles. Only a partial remainder
				// is drawn here.
				vertexBuffer.Unlock();
				if (curNum > 0) 
					dev.DrawPrimitives( PrimitiveType.PointList, baseParticle, curNum);

				
				// Reset render states
				dev.RenderState.PointSpriteEnable = false;
				dev.RenderState.PointScaleEnable  = false;
			}
			catch (Exception err)
			{
				throw new Exception("IxtaLia.ParticleManager.Render Failed.", err);
			}
		}


		/// <summary>
		/// Put the particles up on the 2D screen, relative to the upper left corner of the view.
		/// </summary>
		/// <param name="dev"></param>
		public virtual void Render2D( 
			Device dev, 
			Vector2 oViewUpperLeft)
		{
			PointVertex[] verts = null;
			int curNum = 0;
			int varyCountInClick = 0;

			Vector3 vPosition;
			Vector3 vVelocity;
			
			System.Drawing.Color particleColor;
			Texture pTexture = null;
				
			try
			{
				DSMisc.WriteToDebugFile( this.m_sDebugPath, this.m_bDebugMode, 3, "Starting ParticleManager.Render" );
				// With no texture name, the bitmap embedded in this assembly is loaded on the
				// first call and kept for the later ones.
				if( m_sParticleTexture != null && m_sParticleTexture.Length > 0 )
					pTexture = DSResourceManager.GetGlobalInstance().GetTexture( m_sParticleTexture );
				else
				{
					if( m_oDefaultParticleTexture == null )
					{
						System.Reflection.Assembly thisExeAssem = System.Reflection.Assembly.GetExecutingAssembly();
						System.IO.Stream oStream = thisExeAssem.GetManifestResourceStream("IxtaLia.Graphics.Particle.bmp");
						m_oDefaultParticleTexture = TextureLoader.FromStream(dev, oStream);
						oStream.Close();
					}
					pTexture = m_oDefaultParticleTexture;
				}

				dev.SetTexture(0, pTexture);

                dev.SetStreamSource( 0, vertexBuffer, 0 );  
                dev.VertexFormat = PointVertex.Format;
                // Depth writes stay off so overlapping additive sprites do not hide each other.
                dev.RenderState.ZBufferWriteEnable = false;
				dev.RenderState.AlphaBlendEnable = true;
				dev.RenderState.SourceBlend = Blend.One;
				dev.RenderState.DestinationBlend = Blend.One;
                dev.RenderState.PointSpriteEnable = true;
                // There is no distance scaling in 2D, so PointSize applies unscaled.
                dev.RenderState.PointScaleEnable = false;
                dev.RenderState.PointSize	= m_fParticleSize;
				dev.RenderState.PointSizeMin = 0.0f;                              
                dev.RenderState.PointScaleA   = 0.0f;                             
                dev.RenderState.PointScaleB   = 0.0f;                             
                dev.RenderState.PointScaleC   = 1.0f;

                baseParticle += flush;
				if (baseParticle >= discard) 
					baseParticle = 0;

				verts = (PointVertex[])vertexBuffer.Lock(baseParticle * DXHelp.GetTypeSize(typeof(PointVertex)), typeof(PointVertex), baseParticle != 0 ? LockFlags.NoOverwrite : LockFlags.Discard, flush);
                
				foreach (DSParticle particle in particlesList)
				{
					// Maps view pixels to clip space. With an 800x600 viewport and upper-left
					// (0,0), (400,300) maps to (0,0), (0,0) maps to (-1,1) and (800,600) maps to
					// (1,-1).
					vPosition = new Vector3( (  -1 * ( ( oViewUpperLeft.X + ( ( float )( dev.Viewport.Width ) / 2.0f ) ) - ( particle.m_vPosition.X )    ) / ( ( float )dev.Viewport.Width / 2.0f ) ),
											 (    1 * ( ( oViewUpperLeft.Y + ( ( float )( dev.Viewport.Height ) / 2.0f ) ) - ( particle.m_vPosition.Y )    ) / ( ( float )dev.Viewport.Height / 2.0f ) ),
											 0  );


					vVelocity = particle.m_vVelocity;
					float length2 = vVelocity.LengthSq();

					particleColor = ColorOperator.Lerp( particle.fadeColor, particle.diffuseColor, (float)particle.m_dFadeProgression );

					verts[varyCountInClick].v = vPosition;
					verts[varyCountInClick].color = particleColor.ToArgb();
					varyCountInClick++;
					
					if (++curNum == flush) 
					{
						DSMisc.WriteToDebugFile( this.m_sDebugPath, this.m_bDebugMode, 4, "Flush the buffer" );
						vertexBuffer.Unlock();
						dev.DrawPrimitives( PrimitiveType.PointList, baseParticle, curNum);
						baseParticle += flush;

						if (baseParticle >= discard) 
							baseParticle = 0;
						
						verts = (PointVertex[])vertexBuffer.Lock(baseParticle * DXHelp.GetTypeSize(typeof(PointVertex)), typeof(PointVertex), baseParticle != 0 ? LockFlags.NoOverwrite : LockFlags.Discard, flush);

						varyCountInClick = 0;
						curNum = 0;
					}
				}
				vertexBuffer.Unlock();
				if (curNum > 0) 
					dev.DrawPrimitives( PrimitiveType.PointList, baseParticle, curNum);

				
				// Reset render states
				dev.RenderState.PointSpriteEnable = false;
				dev.RenderState.PointScaleEnable  = false;
			}
			catch (Exception err)
			{
				throw new Exception("IxtaLia.ParticleManager.Render Failed.", err);
			}
		}

		public long ParticleCount
		{
			get
			{
				return particlesList.Count;
			}
		}

		public Vector3 Gravity
		{
			get
			{
				return m_vGravity;
			}
			set
			{
				m_vGravity = value;
			}
		}

		public Vector3 EmitterPosition
		{
			get
			{
				return m_vEmitterPosition;
			}
			set
			{
				m_vEmitterPosition = value;
			}
		}

		public Vector3 EmitterDirection
		{
			get
			{
				return m_vEmitterDirection;
			}
			set
			{
				m_vEmitterDirection = value;
			}
		}

		public double EmitterRangeInRad
		{
			get
			{
				return m_nEmitterRangeInRad;
			}
			set
			{
				m_nEmitterRangeInRad = value;
			}
		}

		/// <summary>
		/// Zero or less means particles never expire.
		/// </summary>
		public double ParticleLifeTimeInSeconds
		{
			get
			{
				return m_dParticleLifeTimeInSeconds;
			}
			set
			{
				m_dParticleLifeTimeInSeconds = value;
			}
		}

		public virtual string GUID
		{
			get
			{
				return m_sGUID;
			}
			set
			{
				m_sGUID = value;
			}
		}

		public float ParticleSize
		{
			get
			{
				return m_fParticleSize;
			}
			set
			{
				m_fParticleSize = value;
			}
		}

		public System.Drawing.Color EmitColor
		{
			get
			{
				return m_clrEmitColor;
			}
			set
			{
				m_clrEmitColor = value;
			}
		}

		public System.Drawing.Color FadeColor
		{
			get
			{
				return m_clrFadeColor;
			}
			set
			{
				m_clrFadeColor = value;
			}
		}

		/// <summary>
		/// True blocks new emission only. Live particles keep running until they expire.
		/// </summary>
		public bool RunDown
		{
			get
			{
				return m_bRunDown;
			}
			set
			{
				m_bRunDown = value;
			}
		}

		public bool OneShot
		{
			get
			{
				return m_bOneShot;
			}
			set
			{
				m_bOneShot = value;
			}
		}

		public bool EmitParticles
		{
			get
			{
				return m_bEmitParticles;
			}
			set
			{
				m_bEmitParticles = value;
			}
		}

		public float EmitVelocity
		{
			get
			{
				return m_fEmitVel;
			}
			set
			{
				m_fEmitVel = value;
			}
		}

		/// <summary>
		/// Turning on with an empty path creates a timestamped file and writes a header. Turning
		/// off clears the path, so the next enable starts a new file.
		/// </summary>
		public bool DebugMode
		{
			get
			{
				return m_bDebugMode;
			}
			set
			{
				//On-going Case
                if( !m_bDebugMode && value != false )
				{
					// A path set beforehand is kept and receives no header line.
					if( m_sDebugPath.Length == 0 )
					{
						m_sDebugPath = DSMisc.GetDevelopmentAppPath() +
							@"DSParticleMgr_DebugFile_" +
							DateTime.Now.ToString("yyyy-MM-dd hh") +
							"h" +
							DateTime.Now.ToString("mm") +
							"m" +
							DateTime.Now.ToString("ss") +
							"s.OUT";

						DSMisc.WriteToDebugFile( this.m_sDebugPath, value, false, 0, "\r\n\r\nStarting Debug Log File For DSParticleManager\r\n--------------------------------------------");
					}
				}
                //On-Off Case
				else if( m_bDebugMode && m_bDebugMode == true && value == false)
				{
					m_sDebugPath = "";
				}
                
                m_bDebugMode = value;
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
                
                if( this.DebugMode )
                {
                    // Turning it off clears m_sDebugPath, so the value is set again before
                    // turning it back on.
                    this.DebugMode = false;
                    m_sDebugPath = value;
                    this.DebugMode = true;
                }
			}
		}

		public double CurrentTime
		{
			get
			{
				return m_dCurrentTime;
			}
		}

		/// <summary>
		/// Particles per second, and fractions are allowed.
		/// </summary>
		public double NumParticlesToEmit
		{
			get
			{
				return m_nNumParticlesToEmit;
			}
			set
			{
				m_nNumParticlesToEmit = value;
			}
		}

		public DSParticleSystem ParticleSystem
		{
			get
			{
				return m_oParticleSystem;
			}
			set
			{
				m_oParticleSystem = value;
			}
		}

		/// <summary>
		/// Zero means no total limit.
		/// </summary>
		public long MaxNumParticlesToEmit
		{
			get
			{
				return m_nMaxNumParticlesToEmit;
			}
			set
			{
				m_nMaxNumParticlesToEmit = value;
			}
		}

		public int ParticlesLimit
		{
			get
			{
				return m_nParticlesLimit;
			}
			set
			{
				m_nParticlesLimit = value;
			}
		}

		public string ParticleTexture
		{
			get
			{
                return this.m_sParticleTexture;
			}
			set
			{
				this.m_sParticleTexture = value;
			}
		}
	}
}
