using System;
using System.Collections;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;

using IxtaLia;

namespace IxtaLia
{
	public class LoadedTexture
	{
		public Texture oTexture;
		public string sFileName;
		public System.Drawing.Color oAlphaColor;
		public bool bIsSystemResource;
		public Stream oStream = null;
		
		//Check to see if we have a cropped aliased text grid.  If so we need to adjust the location of the grid.
		public long m_nRealPicLeft = 0;
		public long m_nRealPicTop = 0;
		public long m_nRealPicRight = 0;
		public long m_nRealPicBottom = 0;
        
        private Vector2 vSize;

		public Vector2 Size
		{
			get
			{
				// Size is the picture minus its crop margins. A width of 256 with left and right
				// margins of 8 gives 240.
				Vector2 vTempSize = new Vector2( vSize.X - m_nRealPicLeft - m_nRealPicRight, vSize.Y - m_nRealPicTop - m_nRealPicBottom );
				return vTempSize;
			}
		}
		public Vector2 UnModifiedSize
		{
			get
			{
				return vSize;
			}
            set
            {
                vSize = value;
            }
		}
	} // end of class LoadedTexture
	public class LoadedSound
	{
		public DateTime dtLastPlayed = System.DateTime.MinValue;
		public double nSecondsBetweenPlays = 0;
		public long nMaxSoundBuffers = 0;
		public string sKey = "";
		public string sFileName = "";
		public bool bIsSystemResource = false;
		public Stream oStream = null;
		public ArrayList m_oSoundInstances = new ArrayList();

	} // end of class LoadedSound

}
