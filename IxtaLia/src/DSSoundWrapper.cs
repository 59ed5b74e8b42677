using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;

namespace IxtaLia
{
    /// <summary>
    /// This class encapsulates everything the user needs to play Direct X 
    /// sounds.  It is built on the MP3 to WAV converter code in Q225911 of 
    /// the Microsoft Knowledge Base and on the code in Q238374 for playing 
    /// MP3 files using raw DirectShow.  This class is built to be 
    /// as encapsulated as possible.
    /// </summary>
    /// <remarks>
    /// <seealso cref="http://support.microsoft.com/default.aspx?scid=kb;en-us;Q225911">
    ///     Q225911 DirectSound Sample Converts MP3 Files to WAV Format </seealso>
    /// <seealso cref="http://support.microsoft.com/default.aspx?scid=kb;en-us;Q238374">
    ///     Q238374 How To Load an MP3-Encoded Sound and Play the Resulting File</seealso>
    /// </remarks>
    public class DSSoundWrapper
    {
        /// <summary>
        /// Default constructor.  Sets up the environment to play sounds.
        /// </summary>
        /// <param name="oControl">The control we are playing sounds for.</param>
        public DSSoundWrapper(Control oControl)
        {
            try
            {
                m_oDirectSoundDevice = new Device();
                // Priority level binds the device to the control's window and lets it set the
                // primary buffer format. Setting it before registering means a device is only
                // registered once this succeeds.
                m_oDirectSoundDevice.SetCooperativeLevel(oControl, CooperativeLevel.Priority);
                DSResourceManager.GetGlobalInstance().OnCreateDevice(m_oDirectSoundDevice);
            }
            catch (Exception oException)
            {
                // Failures in creating, configuring or registering the device all surface as this
                // single exception, with the original kept as the inner exception.
                throw new Exception("Unable to instantiate your sound card.", oException);
            }
        }

        #region Private Variables

        /// <summary>
        /// The DirectSound device.
        /// </summary>
        private Microsoft.DirectX.DirectSound.Device m_oDirectSoundDevice = null;

        private bool m_bMuted = false;

        private double m_nVolume = 1;
        #endregion Private Variables

        #region Public Methods

        /// <summary>
        /// Plays a sound.
        /// </summary>
        /// <param name="sKey">The Key to identify the sound with.</param>
        /// <returns>The index for the sound buffer.</returns>
        public int PlaySound(string sKey)
        {
            TimeSpan                        dtLast              = TimeSpan.MinValue;
            LoadedSound                     oLoadedSound        = null;
            SecondaryBuffer                 oBuffer             = null;
            bool                            bNewBufferFound     = false;
            int                             nBufferVolume       = 0;
            int                             nIndex              = -1;
                
            oLoadedSound = DSResourceManager.GetGlobalInstance().GetLoadedSound(sKey);
            dtLast = DateTime.Now - oLoadedSound.dtLastPlayed;
             

            // Throttle: with nSecondsBetweenPlays at 2 and the last start 1.5 seconds ago, nothing
            // plays and -1 is returned. A sound still at DateTime.MinValue has never played and
            // always passes.
            if ((oLoadedSound.dtLastPlayed == DateTime.MinValue) || (dtLast.TotalSeconds >= oLoadedSound.nSecondsBetweenPlays))
            {
                // The first idle buffer is reused. The returned index is its position in
                // m_oSoundInstances, which SoundIsStillPlaying and StopPlayingSound take back.
                for (int nCurrIndex = 0; nCurrIndex < oLoadedSound.m_oSoundInstances.Count; nCurrIndex++)
                {
                    if (nCurrIndex >= oLoadedSound.m_oSoundInstances.Count)
                    {
                        break;
                    }

                    oBuffer = (SecondaryBuffer)oLoadedSound.m_oSoundInstances[nCurrIndex];
                    // if the buffer isnt playing, use it
                    if (!oBuffer.Status.Playing)
                    {
                        nIndex = nCurrIndex;
                        bNewBufferFound = true;
                        break;
                    }
                }

                // If we didnt find a buffer that isnt playing, create a new one
                if (!bNewBufferFound)
                {
                    // A limit of -1 means unlimited buffers. When every buffer is busy and the
                    // limit is reached, oBuffer stays null and -1 is returned.
                    if ((oLoadedSound.m_oSoundInstances.Count < oLoadedSound.nMaxSoundBuffers) || (oLoadedSound.nMaxSoundBuffers == -1))
                    {
                        // The stream position is left at its end by earlier buffer creation, so
                        // each new buffer must read from the start.
                        oLoadedSound.oStream.Seek(0, System.IO.SeekOrigin.Begin);
                        oBuffer = new SecondaryBuffer(oLoadedSound.oStream, m_oDirectSoundDevice); 
                        oLoadedSound.m_oSoundInstances.Add(oBuffer);
                        nIndex = oLoadedSound.m_oSoundInstances.Count - 1;
                    }
                    else
                    {
                        oBuffer = null;
                        nIndex = -1;
                    }
                }

                if (oBuffer != null)
                {
                    // The timestamp only moves when a buffer actually starts, so a refused play
                    // does not restart the throttle interval.
                    oLoadedSound.dtLastPlayed = System.DateTime.Now;
                    // ResetVolumes skips idle buffers, so a reused buffer may still hold an old
                    // volume. Setting it here applies the current setting.
                    nBufferVolume = GetBufferVolume();
                    // set the volume on the buffer
                    oBuffer.Volume = nBufferVolume;

                    // play the buffer
                    oBuffer.Play(0, BufferPlayFlags.Default);
                }
            }
            else
            {
                nIndex = -1;
            }

            return nIndex;
        }

        /// <summary>
        /// Checks to see if a sound is playing.
        /// </summary>
        /// <param name="sKey">The key for the corresponding Loaded Sound.</param>
        /// <param name="nIndex">Which Buffer to check if its playing.</param>
        /// <returns>
        /// True if the sound for that particular key and instance is playing, 
        /// false if it isn't playing.
        /// </returns>
        public bool SoundIsStillPlaying(string sKey, int nIndex)
        {
            SecondaryBuffer     oBuffer     = null;
            bool                bIsPlaying  = false;

            oBuffer = DSResourceManager.GetGlobalInstance().GetSoundBuffer(sKey, nIndex);
            // An index with no buffer counts as not playing instead of failing.
            bIsPlaying = (oBuffer != null && oBuffer.Status.Playing);

            return bIsPlaying;
        }

        /// <summary>
        /// Stops playing a specific sound buffer.
        /// </summary>
        /// <param name="sKey">The key for the corresponding Loaded Sound.</param>
        /// <param name="nIndex">Which Buffer to stop playing.</param>
        public void StopPlayingSound(string sKey, int nIndex)
        {
            SecondaryBuffer     oBuffer     = null;

            oBuffer = DSResourceManager.GetGlobalInstance().GetSoundBuffer(sKey, nIndex);
            oBuffer.Stop();
        }

        /// <summary>
        /// Goes through all currently playing sounds and resets their volumes
        /// based on the settings contained in this class.
        /// </summary>
        private void ResetVolumes()
        {
            DSSortedList        oLoadedSounds   = null;
            LoadedSound         oLoadedSound    = null;
            SecondaryBuffer     oBuffer         = null;

            // Go thru and reset the volume of all the playing sounds.
            oLoadedSounds = DSResourceManager.GetGlobalInstance().LoadedSounds;
            for (int nLoadCount = 0; nLoadCount < oLoadedSounds.Count; nLoadCount++)
            {
                oLoadedSound = (LoadedSound)oLoadedSounds.GetByIndex(nLoadCount);
                for (int nSoundInstCount = 0; nSoundInstCount < oLoadedSound.m_oSoundInstances.Count; nSoundInstCount++)
                {
                    oBuffer = (SecondaryBuffer)oLoadedSound.m_oSoundInstances[nSoundInstCount];
                    // Only playing buffers are updated. Idle ones get the current volume when
                    // PlaySound next starts them.
                    if (oBuffer.Status.Playing)
                    {
                        oBuffer.Volume = GetBufferVolume();
                    }
                }
            }
        }
        
        private int GetBufferVolume()
        {
            int nBufferVolume = 0;
            
            if (m_bMuted)
            {
                // -10000 is the DirectSound minimum, in hundredths of a decibel, and is silent.
                nBufferVolume = -10000;
            }
            else
            {
                // Fourth-power curve onto hundredths of a decibel. 1.0 gives 0 (full), 0.5 gives
                // -9375 and 0 gives -10000. The check throws only when the magnitude of m_nVolume
                // exceeds about 1.19.
                nBufferVolume = (int)((Math.Pow(m_nVolume, 4) * 10000) - 10000);
                if (nBufferVolume < -10000 || nBufferVolume > 10000)
                {
                    throw new Exception("Volume comes out to be wrong..." + m_nVolume.ToString() + "," + 
                                            nBufferVolume.ToString());
                }
            }

            return nBufferVolume;
        }
        #endregion Public Methods

        #region Accessors

        /// <summary>
        /// Returns the DirectSound device being used.
        /// </summary>
        public Microsoft.DirectX.DirectSound.Device DirectSoundDevice
        {
            get { return m_oDirectSoundDevice; }
        }

        /// <summary>
        /// Returns true if the sound is muted, false if its not muted.
        /// </summary>
        public bool Muted
        {
            get { return m_bMuted; }
            set
            {
                if (value != m_bMuted)
                {
                    m_bMuted = value;
                    // Muting leaves m_nVolume untouched, so unmuting restores the previous level.
                    ResetVolumes();
                }
            }
        }

        /// <summary>
        /// Returns the volume as a value from 0.00 to 1.00 
        /// </summary>
        public double Volume
        {
            get { return m_nVolume; }
            set 
            {
                // Exact comparison: only a changed value triggers the scan of every loaded sound's
                // buffers.
                if (value != m_nVolume)
                {
                    m_nVolume = value;
                    ResetVolumes();
                }
            }
        }
        #endregion Accessors
    }
}
