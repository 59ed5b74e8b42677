// Stand-in for Managed DirectX 1.1 DirectSound (namespace Microsoft.DirectX.DirectSound): only the
// members the project calls. Plays nothing: a SecondaryBuffer reads the WAV header of its stream and,
// once Play is called, reports Status.Playing until the sound's length (data size / byte rate) has
// passed or Stop is called. Volume keeps what is set on it.
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
	public enum CooperativeLevel
	{
		Priority = 2
	}

	[Flags]
	public enum BufferPlayFlags
	{
		Default = 0
	}

	public struct BufferStatus
	{
		private readonly bool m_bPlaying;
		internal BufferStatus(bool bPlaying) { m_bPlaying = bPlaying; }
		public bool Playing { get { return m_bPlaying; } }
	}

	public class Device
	{
		private Control m_oOwner = null;
		private CooperativeLevel m_eLevel;

		public void SetCooperativeLevel(Control owner, CooperativeLevel level)
		{
			m_oOwner = owner;
			m_eLevel = level;
		}
	}

	public class Buffer
	{
		private readonly object m_oLock = new object();
		private readonly TimeSpan m_oLength;
		private DateTime m_dtEnd = DateTime.MinValue;

		protected Buffer(TimeSpan oLength) { m_oLength = oLength; }

		public int Volume { get; set; }

		public BufferStatus Status
		{
			get { lock (m_oLock) return new BufferStatus(DateTime.UtcNow < m_dtEnd); }
		}

		// A buffer already playing goes on; one that is not starts from the beginning.
		public void Play(int priority, BufferPlayFlags flags)
		{
			lock (m_oLock)
			{
				if (DateTime.UtcNow >= m_dtEnd)
					m_dtEnd = DateTime.UtcNow + m_oLength;
			}
		}

		public void Stop()
		{
			lock (m_oLock)
				m_dtEnd = DateTime.MinValue;
		}
	}

	public class SecondaryBuffer : Buffer
	{
		public SecondaryBuffer(Stream source, Device parent) : base(ReadWavLength(source)) { }

		// Walks the RIFF chunks from the stream's position: "fmt " gives the byte rate, "data" the size.
		private static TimeSpan ReadWavLength(Stream oSource)
		{
			BinaryReader oReader = new BinaryReader(oSource);
			if ((ReadId(oReader) != "RIFF") || (oReader.ReadInt32() < 0) || (ReadId(oReader) != "WAVE"))
				throw new ArgumentException("The stream holds no WAV sound.", "source");
			int nByteRate = 0;
			while (true)
			{
				string sId = ReadId(oReader);
				int nSize = oReader.ReadInt32();
				if (sId == "fmt ")
				{
					oReader.ReadBytes(8);
					nByteRate = oReader.ReadInt32();
					oReader.ReadBytes(nSize - 12 + (nSize & 1));
				}
				else if (sId == "data")
				{
					if (nByteRate <= 0)
						throw new ArgumentException("The WAV sound has no format before its data.", "source");
					return TimeSpan.FromSeconds((double)(uint)nSize / nByteRate);
				}
				else
				{
					oReader.ReadBytes(nSize + (nSize & 1));
				}
			}
		}

		private static string ReadId(BinaryReader oReader)
		{
			byte[] baId = oReader.ReadBytes(4);
			if (baId.Length < 4)
				throw new ArgumentException("The WAV sound ends before its data chunk.", "source");
			return Encoding.ASCII.GetString(baId);
		}
	}
}
