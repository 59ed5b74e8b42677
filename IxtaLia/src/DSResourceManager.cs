using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;
using Font = Microsoft.DirectX.Direct3D.Font;

namespace IxtaLia
{
    /// <summary>
    /// This provides a way for the application to wrap up everything 
    /// necessary into a coherent little package.
    /// </summary>
    public class DSResourceManager
    {
        #region Constants

        private const string m_cSTANDARDFONT_KEY = "Arial Standard";

        #endregion Constants

        #region Member Variables

        private Microsoft.DirectX.DirectSound.Device    m_oDirectSoundDevice    = null;
        private Microsoft.DirectX.Direct3D.Device       m_oDirect3DDevice       = null;
        private DSSortedList                            m_oLoadedMeshes         = new DSSortedList();
        private DSSortedList                            m_oLoadedSounds         = new DSSortedList();
        private DSSortedList                            m_oLoadedTextures       = new DSSortedList();
        private DSSortedList                            m_oLoadedGobFiles       = new DSSortedList();
        private DSSortedList                            m_oPreVertexBuffers     = new DSSortedList();
        private DSSortedList                            m_oVertexBuffers        = new DSSortedList();
        private DSSortedList                            m_oLoadedFonts          = new DSSortedList();
        private string                                  m_cSTANDARDFONT_NAME    = "Arial";

        #endregion Member Variables

        /// <summary>  Default constructor. </summary>
        private DSResourceManager()
        {
        }

        #region Static Methods

        /// <summary>
        /// Returns a version of class DSResourceManager with only one instance
        /// of itself.
        /// </summary>
        /// <returns>DSResourceManager - global instance of class.</returns>
        public static DSResourceManager GetGlobalInstance()
        {
            if (m_oSingletonInstanceOfMe == null)
            {
                m_oSingletonInstanceOfMe = new DSResourceManager();
            }
            return m_oSingletonInstanceOfMe;
        }

        #endregion Static Methods

        #region Public Methods

        /// <summary>
        /// Tries to notify this manager that the device has been created.
        /// </summary>
        /// <param name="oDirectSoundDevice">The device being created.</param>
        public void OnCreateDevice(Microsoft.DirectX.DirectSound.Device oDirectSoundDevice)
        {
            m_oDirectSoundDevice = oDirectSoundDevice;
            OnRestoreSoundDeviceObjects();
        }

        /// <summary>
        /// Tries to notify this manager that the device has been created.
        /// </summary>
        /// <param name="oDirect3DDevice">The device being created.</param>
        public void OnCreateDevice(Microsoft.DirectX.Direct3D.Device oDirect3DDevice)
        {
            Microsoft.DirectX.Direct3D.Font      oStandardFont   = null;

            m_oDirect3DDevice = oDirect3DDevice;

            // Restore all the loaded textures and the pre-vertex buffers.
            OnRestore3DDeviceObjects();

            if (this.GetFont() == null)
            {
                oStandardFont = new Microsoft.DirectX.Direct3D.Font(m_oDirect3DDevice, 
                            14, 0, FontWeight.Normal, 1, false, Microsoft.DirectX.Direct3D.CharacterSet.Default, 
                            Microsoft.DirectX.Direct3D.Precision.Default, FontQuality.Default, 
                            PitchAndFamily.FamilyDoNotCare, m_cSTANDARDFONT_NAME);
                this.AddFont(m_cSTANDARDFONT_KEY, oStandardFont);
            }
        }

        /// <summary>
        /// This is called when the device has been created and is ready to go.
        /// </summary>
        /// <remarks>
        /// This will let you Lock and Unlock Vertex Buffers and so forth.
        /// </remarks>
        public void OnRestore3DDeviceObjects()
        {
            DSMesh          oMesh       = null;
            Font            oFont       = null;
            string          sKey        = "";

            for (int nIndex = 0; nIndex < m_oLoadedTextures.Count; nIndex++)
            {
                sKey = (string)m_oLoadedTextures.GetKey(nIndex);
                RestoreLoadedTexture(sKey);
            }

            for (int nIndex = 0; nIndex < m_oLoadedFonts.Count; nIndex++)
            {
                oFont = (Font)m_oLoadedFonts.GetByIndex(nIndex);
                oFont.OnResetDevice();
            }

            for (int nIndex = 0; nIndex < m_oLoadedMeshes.Count; nIndex++)
            {
                oMesh = (DSMesh)m_oLoadedMeshes.GetByIndex(nIndex);
                oMesh.OnResetDevice();
            }

            m_oVertexBuffers = new DSSortedList();
            for (int nIndex = 0; nIndex < m_oPreVertexBuffers.Count; nIndex++)
            {
                sKey = (string)m_oPreVertexBuffers.GetKey(nIndex);
                CreateVertexBufferOffOfPreVertexBuffer(sKey);
            }
        }

        /// <summary>
        /// This is called when the device has been created and is ready to go.
        /// </summary>
        /// <remarks>
        /// This will let you Lock and Unlock Vertex Buffers and so forth.
        /// </remarks>
        public void OnRestoreSoundDeviceObjects()
        {
            string          sKey        = "";

            for (int nIndex = 0; nIndex < m_oLoadedSounds.Count; nIndex++)
            {
                sKey = (string)m_oLoadedSounds.GetKey(nIndex);
                RestoreLoadedSound(sKey);
            }
        }

        #endregion Public Methods

        #region Resource Loading and Retrieval

        #region Texture Loading

        /// <summary>
        /// This loads a texture.  You should pass the global instance as the first
        /// parameter.
        /// </summary>
        /// <param name="sKey">The key you will retrieve this texture by.</param>
        /// <param name="oImageStream">Texture Image.</param>
        /// <param name="oAlphaColor">The color that should be shown as transparent</param>
        public LoadedTexture LoadTexture(string sKey, System.IO.Stream oImageStream, System.Drawing.Color oAlphaColor)
        {
            LoadedTexture      oEntry      = null;      // Used for insertion.

            try
            {
                oEntry = new LoadedTexture();
                oEntry.UnModifiedSize       = new Vector2(0, 0);
                oEntry.sFileName            = "";
                oEntry.oStream              = oImageStream;
                oEntry.oAlphaColor          = oAlphaColor;
                oEntry.bIsSystemResource    = false;

                m_oLoadedTextures.Add(sKey, oEntry);

                if (m_oDirect3DDevice != null)
                {
                    RestoreLoadedTexture(sKey);
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSResourceManager.LoadTexture Failed loading <" + sKey + ">.",
                    oException);
            }
            return oEntry;
        }

        /// <summary>
        /// Loads a texture from a file.  This version uses no alpha color.
        /// </summary>
        /// <param name="sKey">The Lookup Key for this texture.</param>
        /// <param name="sFileName">The file name containing the texture to load.</param>
        /// <returns>The Texture object created..</returns>
        public LoadedTexture LoadTexture(string sKey, string sFileName)
        {
            LoadedTexture   oLoadedTexture = null;

            oLoadedTexture = LoadTexture(sKey, sFileName, System.Drawing.Color.Transparent);

            return oLoadedTexture;
        }

        /// <summary>
        /// Calls the overloaded version with the IsSystemResource being passed
        /// as false.
        /// </summary>
        public LoadedTexture LoadTexture(string sKey, string sFileName, System.Drawing.Color oAlphaColor)
        {
            LoadedTexture   oLoadedTexture = null;

            oLoadedTexture = LoadTexture(sKey, sFileName, oAlphaColor, false);

            return oLoadedTexture;
        }

        /// <summary>
        /// Calls the overloaded version with default for oAlphaColor.
        /// </summary>
        public LoadedTexture LoadTexture(string sKey, string sSysResName, bool bIsSystemResource)
        {
            LoadedTexture      oLoadedTexture = null;

            oLoadedTexture = LoadTexture(sKey, sSysResName, System.Drawing.Color.Transparent, bIsSystemResource);

            return oLoadedTexture;
        }

        /// <summary>
        /// Loads a texture from a file.  This version allows you to specify 
        /// an alpha color to use.
        /// </summary>
        /// <param name="sKey">The Lookup Key for this texture.</param>
        /// <param name="sSysResName">The file name containing the texture to load.</param>
        /// <param name="bIsSystemResource">
        /// IF this is true then sSysResName is the resource name of an embedded resource.
        /// </param>
        /// <returns>The Texture object created.</returns>
        public LoadedTexture LoadTexture(string sKey, string sSysResName, System.Drawing.Color oAlphaColor, bool bIsSystemResource)
        {
            LoadedTexture      oEntry      = null;      // Used for insertion.

            try
            {
                oEntry = new LoadedTexture();
                oEntry.UnModifiedSize = new Vector2(0,0);
                oEntry.sFileName            = sSysResName;
                oEntry.oAlphaColor          = oAlphaColor;
                oEntry.bIsSystemResource    = bIsSystemResource;
                m_oLoadedTextures.Add(sKey, oEntry);

                if (m_oDirect3DDevice != null)
                {
                    RestoreLoadedTexture(sKey);
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSResourceManager.LoadTexture Failed loading <" + sKey + ">.",
                    oException);
            }
            return oEntry;
        }

        /// <summary>
        /// Restores a loaded texture by putting all of its values back into its
        /// fancy texture object.
        /// </summary>
        /// <param name="sKey">The lookup key for the corresponding loaded texture</param>
        private void RestoreLoadedTexture(string sKey)
        {
            LoadedTexture              oEntry      = null;      // Used for insertion.
            SurfaceDescription                  oSurfDesc;
            System.Reflection.Assembly          oAssembly   = null;
            System.IO.Stream                    oStream     = null;

            oEntry = (LoadedTexture)m_oLoadedTextures.GetByKey(sKey);
            m_oLoadedTextures.Remove(sKey);
            if (!oEntry.bIsSystemResource)
            {
                if (oEntry.oAlphaColor == System.Drawing.Color.Transparent)
                {
                    if (oEntry.oStream == null)
                    {
                        oEntry.oTexture = TextureLoader.FromFile(m_oDirect3DDevice, oEntry.sFileName);
                    }
                    else
                    {
                        oEntry.oStream.Seek(0, System.IO.SeekOrigin.Begin);
                        oEntry.oTexture = TextureLoader.FromStream(m_oDirect3DDevice, oEntry.oStream);
                    }
                }
                else
                {
                    if (oEntry.oStream == null)
                    {
                        // Normal file option.
                        oEntry.oTexture = TextureLoader.FromFile(m_oDirect3DDevice, oEntry.sFileName,
                                            (int)oEntry.UnModifiedSize.X, (int)oEntry.UnModifiedSize.Y, 1, 
                                            0, Microsoft.DirectX.Direct3D.Format.A8B8G8R8, Pool.Managed, Filter.None,
                                            Filter.None, oEntry.oAlphaColor.ToArgb());

                    }
                    else
                    {
                        // Memory stream option.
                        oEntry.oStream.Seek(0, System.IO.SeekOrigin.Begin);
                        oEntry.oTexture = TextureLoader.FromStream(m_oDirect3DDevice, oEntry.oStream,
                                            (int)oEntry.UnModifiedSize.X, (int)oEntry.UnModifiedSize.Y, 1, 
                                            0, Microsoft.DirectX.Direct3D.Format.A8B8G8R8, Pool.Managed, Filter.None,
                                            Filter.None, oEntry.oAlphaColor.ToArgb());
                    }
                }
            }
            else
            {
                oAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                oStream = oAssembly.GetManifestResourceStream(oEntry.sFileName);
                if (oEntry.oAlphaColor == System.Drawing.Color.Transparent)
                {
                    oEntry.oTexture = TextureLoader.FromStream(m_oDirect3DDevice, oStream);
                }
                else
                {
                    oEntry.oTexture = TextureLoader.FromStream(m_oDirect3DDevice, oStream, (int)oStream.Length,
                                        (int)oEntry.UnModifiedSize.X, (int)oEntry.UnModifiedSize.Y, 1, 
                                        0, Microsoft.DirectX.Direct3D.Format.A8B8G8R8, Pool.Managed, Filter.None,
                                        Filter.None, oEntry.oAlphaColor.ToArgb());

                }
            }

            oSurfDesc = oEntry.oTexture.GetLevelDescription(0);
            oEntry.UnModifiedSize = new Vector2(oSurfDesc.Width, oSurfDesc.Height);

            m_oLoadedTextures.Add(sKey, oEntry);
        }

        /// <summary>
        /// Returns a texture from its string key.
        /// </summary>
        /// <param name="sKey">Lookup Key.</param>
        /// <returns>The texture for the specified key.</returns>
        public Microsoft.DirectX.Direct3D.Texture GetTexture(string sKey)
        {
            LoadedTexture      oEntry      = null;      // Used for retrieval.

            oEntry = (LoadedTexture)m_oLoadedTextures.GetByKey(sKey);
            if (oEntry == null)
            {
                throw new Exception("Texture for key <" + sKey + "> not found.");
            }
            return oEntry.oTexture;
        }

        /// <summary>
        /// Returns a loadedtexture object from its string key.
        /// </summary>
        public LoadedTexture GetLoadedTexture(string sKey)
        {
            LoadedTexture   oEntry  = null;

            oEntry = (LoadedTexture)m_oLoadedTextures.GetByKey(sKey);
            if (oEntry == null)
            {
                throw new Exception("Texture for key <" + sKey + "> not found.");
            }

            return oEntry;
        }

        #endregion Texture Loading

        #region Vertex Buffer Loading

        /// <summary>
        /// Used for restoring d3d objects.
        /// </summary>
        /// <param name="sKey">The key of the pre-vertex buffer to build from.</param>
        private void CreateVertexBufferOffOfPreVertexBuffer(string sKey)
        {
            PreVertexBuffer                                 oPreBuffer      = null;
            VertexBuffer                                    oVertexBuffer   = null;
            Microsoft.DirectX.Direct3D.CustomVertex.PositionColoredTextured[]    aVerticies      = null;
            
            try
            {
                oPreBuffer      = (PreVertexBuffer)m_oPreVertexBuffers.GetByKey(sKey);
                DirectXException.IgnoreExceptions();
                oVertexBuffer   = new VertexBuffer(typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionColoredTextured),
                                                        4, m_oDirect3DDevice, Usage.WriteOnly, 
                                                        Microsoft.DirectX.Direct3D.CustomVertex.PositionColoredTextured.Format, Pool.Default);
                DirectXException.EnableExceptions();
                aVerticies      = new Microsoft.DirectX.Direct3D.CustomVertex.PositionColoredTextured[]{
                                        oPreBuffer.v0, oPreBuffer.v1, oPreBuffer.v2, oPreBuffer.v3};
                oVertexBuffer.SetData(aVerticies, 0, LockFlags.None);
                if (m_oVertexBuffers.ContainsKey(sKey))
                {
                    m_oVertexBuffers.Remove(sKey);
                }
                m_oVertexBuffers.Add(sKey, oVertexBuffer);
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DXGraphcisWrapper.CreateVertexBufferOffOfPreVertexBuffer Failed.",
                    oException);
            }
        }

        /// <summary>
        /// Retrieves a vertex buffer from memory and returns it.
        /// </summary>
        /// <param name="sKey">The Key the Resource is stored under.</param>
        /// <returns>
        /// The Vertex buffer object for the corresponding key if the key exists
        /// or null otherwise.
        /// </returns>
        public VertexBuffer GetVertexBuffer(string sKey)
        {
            VertexBuffer        oVertexBuffer = null;

            oVertexBuffer = (VertexBuffer)m_oVertexBuffers.GetByKey(sKey);
            return oVertexBuffer;
        }
        #endregion Vertex Buffer Loading

        #region Mesh Loading

        /// <summary>
        /// Loads a mesh from a file on disk.
        /// </summary>
        /// <param name="sKey">The Key the Resource is stored under.</param>
        /// <param name="sFileName">The file name the X file is stored in.</param>
        public void LoadMesh(string sKey, string sFileName)
        {
            LoadMesh(sKey, sFileName, 1);
        }

        /// <summary>
        /// Loads a mesh from a file on disk and resizes is by the given factor.
        /// </summary>
        /// <param name="sKey">The Key the Resource is stored under.</param>
        /// <param name="sFileName">The file name the X file is stored in.</param>
        /// <param name="nResizeFactor">The amount to resize the model by.</param>
        public void LoadMesh(string sKey, string sFileName, float nResizeFactor)
        {
            DSMesh          oMesh       = null;

            oMesh = new DSMesh(m_oDirect3DDevice);
            oMesh.Load(sFileName);
            if (nResizeFactor > 1.1 || nResizeFactor < 0.9)
            {
                oMesh.Resize(nResizeFactor);
            }

            LoadMesh(sKey, oMesh);
        }

        /// <summary>
        /// This hooks a mesh into the list under the given key so it can easily 
        /// be retrieved later.
        /// </summary>
        /// <param name="sKey">The Key of the lookup table to use for storing/retrieving the mesh.</param>
        /// <param name="oMesh">The mesh to insert in the lookup table.</param>
        public void LoadMesh(string sKey, DSMesh oMesh)
        {
            if (!m_oLoadedMeshes.ContainsKey(sKey))
            {
                m_oLoadedMeshes.Add(sKey, oMesh);
            }
        }

        /// <summary>
        /// Returns a DSMesh from the specified key.
        /// </summary>
        /// <param name="sKey">Lookup Key.</param>
        /// <returns>DSMesh for the specified key.</returns>
        public DSMesh GetMesh(string sKey)
        {
            DSMesh         oMesh       = null;      // Used for retrieval.

            oMesh = (DSMesh)m_oLoadedMeshes.GetByKey(sKey);
            if (oMesh == null)
            {
                throw new Exception("DSMesh for key <" + sKey + "> not found.");
            }
            return oMesh;
        }

        #endregion Mesh Loading

        #region Sound Loading

        /// <summary>
        /// Loads a sound from a memory stream.
        /// </summary>
        /// <param name="sKey">The key to lookup the sound with.</param>
        /// <param name="oSoundStream">The memory stream where the sound data is stored.</param>
        public LoadedSound LoadSound(string sKey, System.IO.Stream oSoundStream)
        {
            return LoadSound(sKey, oSoundStream, -1, 0);
        }
        
        /// <summary>
        /// Loads a sound from a memory stream.
        /// </summary>
        /// <param name="sKey">The key to lookup the sound with.</param>
        /// <param name="oSoundStream">The memory stream where the sound data is stored.</param>
        /// <param name="nMaxSoundBuffers">The maximum amount of sound buffers to create for sounds stored here.</param>
        public LoadedSound LoadSound(string sKey, System.IO.Stream oSoundStream, long nMaxSoundBuffers,
                                    double nSecondsBetweenPlays)
        {
            LoadedSound     oLoadedSound    = null;
            
            oLoadedSound = new LoadedSound();
            oLoadedSound.sKey = sKey;
            oLoadedSound.sFileName = "";
            oLoadedSound.oStream = oSoundStream;
            oLoadedSound.bIsSystemResource = false;               
            oLoadedSound.nMaxSoundBuffers = nMaxSoundBuffers;
            oLoadedSound.nSecondsBetweenPlays = nSecondsBetweenPlays;

            m_oLoadedSounds.Add(sKey, oLoadedSound);

            RestoreLoadedSound(sKey);

            return oLoadedSound;
        }

        /// <summary>
        /// Loads a sound from a file on disk.
        /// </summary>
        /// <param name="sKey">The key to lookup the sound with.</param>
        /// <param name="sFileName">The file name holding the sound data.</param>
        public LoadedSound LoadSound(string sKey, string sFileName)
        {
            return LoadSound(sKey, sFileName, false, -1);
        }

        /// <summary>
        /// Loads a sound from a file on disk or a memory stream.
        /// </summary>
        /// <param name="sKey">The key to lookup the sound with.</param>
        /// <param name="sFileName">The file name holding the sound data.</param>
        /// <param name="nMaxSoundBuffers">The maximum amount of sound buffers to create for sounds stored here.</param>
        public LoadedSound LoadSound(string sKey, string sFileName, long nMaxSoundBuffers)
        {
            return LoadSound(sKey, sFileName, false, nMaxSoundBuffers);
        }

        /// <summary>
        /// Loads a sound from a file on disk or a memory stream.
        /// </summary>
        /// <param name="sKey">The key to lookup the sound with.</param>
        /// <param name="sFileName">The file name holding the sound data OR the sound resource name.</param>
        /// <param name="bIsASystemResource">
        /// If true, sFileName is assumed to be a system resource, if false it is 
        /// assumed to be a file name.
        /// </param>
        public LoadedSound LoadSound(string sKey, string sFileName, bool bIsASystemResource)
        {
            return LoadSound(sKey, sFileName, bIsASystemResource, -1);
        }

        /// <summary>
        /// Loads a sound from a file on disk or a memory stream.
        /// </summary>
        /// <param name="sKey">The key to lookup the sound with.</param>
        /// <param name="sFileName">The file name holding the sound data OR the sound resource name.</param>
        /// <param name="bIsASystemResource">
        /// If true, sFileName is assumed to be a system resource, if false it is 
        /// assumed to be a file name.
        /// </param>
        /// <param name="nMaxSoundBuffers">The maximum amount of sound buffers to create for sounds stored here.</param>
        public LoadedSound LoadSound(string sKey, string sFileName, bool bIsASystemResource, long nMaxSoundBuffers)
        {
            LoadedSound     oLoadedSound    = null;

            oLoadedSound = new LoadedSound();
            oLoadedSound.oStream = null;
            oLoadedSound.sKey = sKey;
            oLoadedSound.sFileName = sFileName;
            oLoadedSound.bIsSystemResource = bIsASystemResource;
            oLoadedSound.nMaxSoundBuffers = nMaxSoundBuffers;

            m_oLoadedSounds.Add(sKey, oLoadedSound);

            RestoreLoadedSound(sKey);

            return oLoadedSound;
        }

        /// <summary>
        /// Restores the stream of a sound from a file on disk or an embedded resource.
        /// </summary>
        /// <param name="sKey">The key to lookup the sound with.</param>
        public void RestoreLoadedSound(string sKey)
        {
            Assembly            oAssembly       = null;
            System.IO.Stream    oStream         = null;
            LoadedSound         oLoadedSound    = null;

            oLoadedSound = (LoadedSound)m_oLoadedSounds.GetByKey(sKey);
            m_oLoadedSounds.Remove(sKey);

            if (!oLoadedSound.bIsSystemResource)
            {
                if (oLoadedSound.oStream == null)
                {
                    oLoadedSound.oStream = DSMisc.GetMemStreamFromFile(oLoadedSound.sFileName);
                }
            }
            else
            {
                oAssembly = Assembly.GetExecutingAssembly();
                oStream = oAssembly.GetManifestResourceStream(oLoadedSound.sFileName);
                oLoadedSound.oStream = oStream;
            }

            m_oLoadedSounds.Add(sKey, oLoadedSound);
        }

        /// <summary>
        /// Returns the Loaded Sound Object from a key lookup.
        /// </summary>
        /// <param name="sKey">The Key to look it up with.</param>
        public LoadedSound GetLoadedSound(string sKey)
        {
            LoadedSound     oLoadedSound    = null;

            oLoadedSound = (LoadedSound)m_oLoadedSounds.GetByKey(sKey);
            return oLoadedSound;
        }

        /// <summary>
        /// Returns the Sound Buffer object from a key lookup.
        /// </summary>
        /// <param name="sKey">The Key to look it up with.</param>
        /// <param name="nIndex">Which sound buffer to retrieve.</param>
        public Microsoft.DirectX.DirectSound.SecondaryBuffer GetSoundBuffer(string sKey, int nIndex)
        {
            LoadedSound     oLoadedSound    = null;
            SecondaryBuffer oBuffer         = null;

            oLoadedSound = (LoadedSound)m_oLoadedSounds.GetByKey(sKey);
            if (oLoadedSound != null && oLoadedSound.m_oSoundInstances.Count > nIndex)
            {
                oBuffer = (SecondaryBuffer)oLoadedSound.m_oSoundInstances[nIndex];
            }
            return oBuffer;
        }
        #endregion Sound Loading

        #region GOB File Loading

        /// <summary>
        /// Loads a GOB File.
        /// </summary>
        /// <param name="oGobFile">The object instantiated for the Gob File to load.</param>
        public void LoadGob(DSGobFile oGobFile)
        {
            LoadGob(oGobFile, oGobFile.FileName);
        }

        /// <summary>
        /// Loads a GOB File , giving a spefific key for tables that are textures.
        /// </summary>
        /// <param name="oGobFile">The object instantiated for the Gob File to load.</param>
        /// <param name="sKey">The Key for texture tables in th GOB file.</param>
        public void LoadGob(DSGobFile oGobFile, string sKey)
        {
            LoadedTexture  oLoadedTexture   = null;
            DSGobTable     oCurrTable       = null;

            if (m_oLoadedGobFiles.Contains(oGobFile.FileName))
            {
                m_oLoadedGobFiles.Remove(oGobFile.FileName);
            }

            m_oLoadedGobFiles.Add(oGobFile.FileName, oGobFile);

            // Go thru and load the GOB file.
            for (int nIndex = 0; nIndex < oGobFile.Tables.Count; nIndex++)
            {
                oCurrTable = (DSGobTable)oGobFile.Tables.GetByIndex(nIndex);
                if (oCurrTable.TableType == enumTableType.Graphic)
                {
                    oLoadedTexture  = LoadTexture(oCurrTable.TableName, oCurrTable.File, 
                                            Color.FromArgb(oCurrTable.AlphaColor));
                    oLoadedTexture.m_nRealPicLeft = oCurrTable.RealPic_Left;
                    oLoadedTexture.m_nRealPicTop = oCurrTable.RealPic_Top;
                    oLoadedTexture.m_nRealPicRight = oCurrTable.RealPic_Right;
                    oLoadedTexture.m_nRealPicBottom = oCurrTable.RealPic_Bottom;
                }
                else if (oCurrTable.TableType == enumTableType.Sound)
                {
                    LoadSound(oCurrTable.TableName, oCurrTable.File, 
                            oCurrTable.MaxSoundInstances, oCurrTable.SecondsBetweenPlays);
                }
            }
        }

        /// <summary>
        /// Removes a Gob file from memory.
        /// </summary>
        /// <param name="sFileName">The Gob file to remove.</param>
        public void RemoveGob(string sFileName)
        {
            m_oLoadedGobFiles.Remove(sFileName);
        }

        /// <summary>
        /// Gets a Gob Table from the loaded gob files.
        /// </summary>
        /// <param name="sTableName">The Table to get from the gob files.</param>
        public DSGobTable GetGobTable(string sTableName)
        {
            DSGobTable      oGobTable   = null;
            DSGobFile       oGobFile    = null;

            for (int nIndex = 0; nIndex < m_oLoadedGobFiles.Count && oGobTable == null; nIndex++)
            {
                oGobFile    = (DSGobFile)m_oLoadedGobFiles.GetByIndex(nIndex);
                oGobTable   = oGobFile.GetTable(sTableName);
                if (oGobTable != null)
                {
                    break;
                }
            }
            return oGobTable;
        }

        #endregion GOB File Loading

        #region Font Loading

        /// <summary>
        /// Adds a font to the list of fonts.
        /// </summary>
        /// <param name="sKey">The key to save the font as.</param>
        /// <param name="oNewFont">The new font to add to the collection.</param>
        /// <para>Making sure you are using the up to date DirectX Assemblies.</para>
        public void AddFont(string sKey, Font oNewFont)
        {
            if (oNewFont.GetType() != typeof(Font))
            {
                throw new Exception("Font being passed in is not the proper version.  This usually indicates a " +
                    "mismatch in the version of Direct3DX included in the project.");
            }

            if (!m_oLoadedFonts.ContainsKey(sKey))
            {
                m_oLoadedFonts.Add(sKey, oNewFont);
            }
        }

        /// <summary>
        /// Returns an Font object for the given key.
        /// </summary>
        /// <param name="sKey">Look up Key.</param>
        /// <returns>Font object.</returns>
        public Font GetFont(string sKey)
        {
            return (Font)m_oLoadedFonts.GetByKey(sKey);
        }

        /// <summary>
        /// Gets the standard font.
        /// </summary>
        /// <returns>The font object that is pre-loaded at runtime.</returns>
        public Font GetFont()
        {
            return GetFont(m_cSTANDARDFONT_KEY);
        }

        /// <summary>
        /// Returns the size of a font name.  Right now it only works for the default font.
        /// </summary>
        /// <returns>Vector2 where X is width and Y is height.</returns>
        public Vector2 GetFontSize()
        {
            Vector2         oFontSize       = new Vector2(8, 14);

            return oFontSize;
        }

        /// <summary>
        /// Returns the size of a font name.  Right now it only works for the default font.
        /// </summary>
        /// <returns>Vector2 where X is width and Y is height.</returns>
        public Vector2 GetFontSize(string sKey)
        {
            throw new Exception("Font size calculations currently only work for the default font.");
        }

        #endregion Font Loading

        #endregion Resource Loading and Retrieval

        #region Accessors

        /// <summary>
        /// The global variable that stores the direct 3d device.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Device oDirect3DDevice
        {
            get { return m_oDirect3DDevice; }
        }

        /// <summary>
        /// Returns a list of the gob files currently loaded.
        /// </summary>
        public DSSortedList GobFiles
        {
            get { return m_oLoadedGobFiles; }
        }

        /// <summary>
        /// Returns a list of the LoadedSounds.
        /// </summary>
        public DSSortedList LoadedSounds
        {
            get { return m_oLoadedSounds; }
        }

        /// <summary>
        /// Returns a sorted list of the fonts loaded.
        /// </summary>
        public DSSortedList LoadedFonts
        {
            get { return m_oLoadedFonts; }
        }

        #endregion Accessors

        #region member variables

        private static DSResourceManager m_oSingletonInstanceOfMe = null;

        #endregion member variable

    }
}
