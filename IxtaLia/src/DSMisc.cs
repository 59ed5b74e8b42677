/*
 * Static helpers for a program that uses DirectX input: Stopwatch timing, ranged random numbers,
 * string splitting and joining, file reads and writes, key-to-text mapping, BinaryFormatter
 * serialization to Base64 or to a file, bit packing, numeric clamps, address lookup and debug
 * logging. The only state is the shared Random instance, which the first GetRnd call creates and
 * every overload then reuses. Key text comes from KeyToChar, whose shift-aware overload starts
 * from the plain mapping and uses IsAlphaKey, IsNumericKey and IsNumPadNumericKey to decide on
 * case and shifted symbols. GetMyIP combines GetMyInternalIP, IsIPInternal (built on Split) and
 * ParseURL, and logs each step through WriteToDebugFile, whose five-argument form swallows its own
 * errors.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.DirectX.Direct3D;
using IxtaLia;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{
	/// <summary>
	/// Holds only static members and an empty constructor, so an instance carries no state of its
	/// own; every helper is called through the class name.
	/// </summary>
	[Serializable()]
	public class DSMisc
	{
		
		// The managed high-resolution counter in place of kernel32's, which Mono on Linux lacks.
		public static bool QueryPerformanceCounter(ref long nPerformanceCount) { nPerformanceCount = System.Diagnostics.Stopwatch.GetTimestamp(); return true; }
		
		/// <summary>
		/// Reports the Stopwatch tick rate, the number of counter units per second, which pairs
		/// with QueryPerformanceCounter.
		/// </summary>
		public static bool QueryPerformanceFrequency(ref long nPerformanceFrequency) { nPerformanceFrequency = System.Diagnostics.Stopwatch.Frequency; return true; }
		
		/// <summary>
		/// Shared generator for every GetRnd overload; it stays null until
		/// InitializeRandomGenerator first runs and is then reused, so all draws come from one
		/// seeded sequence.
		/// </summary>
		static Random m_oRand = null;
		
		/// <summary>
		/// Seed used the last time the generator was built; a new seed equal to it is moved up by
		/// one.
		/// </summary>
		static long m_nLastRandomTick;
    	
    	public DSMisc()
    	{
    	}
    	
    	/// <summary>
    	/// Returns the raw counter value, which is only meaningful as a difference: elapsed seconds
    	/// are the difference of two readings divided by GetQueryPerformanceFrequency, so with a
    	/// frequency of 10,000,000 a difference of 5,000,000 is 0.5 seconds.
    	/// </summary>
    	public static long GetQueryPerformanceCounter()
    	{
    		long nRet = 0;
			if (DSMisc.QueryPerformanceCounter(ref nRet) == false)
			{
				throw new System.Exception("Error:  Unable to process QueryPerformanceCounter.");
			}
			return nRet;
    	}
    	
    	/// <summary>
    	/// Returns counter units per second, for turning GetQueryPerformanceCounter differences
    	/// into time.
    	/// </summary>
    	public static long GetQueryPerformanceFrequency()
    	{
    		long nRet = 0;
			if (DSMisc.QueryPerformanceFrequency(ref nRet) == false)
			{
				throw new System.Exception("Error:  Unable to process QueryPerformanceFrequency.");
			}
			return nRet;
    	}
    	
    	/// <summary>
    	/// Returns an integer with both bounds inclusive, in either argument order. Random.Next
    	/// excludes its upper argument, so one is added to the larger bound: GetRnd(1, 6) and
    	/// GetRnd(6, 1) both draw from 1 to 6.
    	/// </summary>
    	public static int GetRnd(int nLow, int nHigh)
    	{
    		int nRet = 0;
    		try
    		{
	    		// The generator is created on first use, so callers need no setup step.
	    		DSMisc.InitializeRandomGenerator();
	    		// Reversed bounds are handled by passing the smaller value first, because
	    		// Random.Next rejects a lower bound above the upper one.
	    		if (nLow > nHigh)
	    		{
			    	nRet = DSMisc.m_oRand.Next(nHigh, nLow + 1);
	    		}
	    		else
	    		{
			    	nRet = DSMisc.m_oRand.Next(nLow, nHigh + 1);
	    		}	
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.GetRnd Failed.", oErr);
    		}
    		return nRet;
    	}
    	
    	/// <summary>
    	/// Scales NextDouble, which lies in [0, 1), to the span between the two bounds and offsets
    	/// it by the smaller one, so the result can equal the smaller bound but never the larger.
    	/// The four branches differ only in how the span and offset are found when the bounds are
    	/// reversed or straddle zero; equal bounds return that value.
    	/// </summary>
    	public static double GetRnd(double nLow, double nHigh)
    	{
    		double nRet = 0;
    		double nRandJump = 0;
    		try
    		{
	    		DSMisc.InitializeRandomGenerator();
    			if ((nLow < 0) && (nHigh >= 0))
		    	{
			    	// Example:  Low = -5; High = +5;  Range = -(-5) + 5 = 10
			    	nRandJump = (nLow * -1) + nHigh;
			    	// ReturnValue = Rand(0, 10) + -5;
			    	nRet = DSMisc.GetRnd();
					// Example: a draw of 0.25 with bounds -5 and 5 gives 0.25 * 10 + -5 = -2.5.
					nRet = nRet * nRandJump + nLow;
		    	}
		    	else if ((nLow >= 0) && (nHigh < 0))
		    	{
			    	// Example:  Low = 5; High = -5;  Range = 5 - (-5) = 10
			    	nRandJump = (nHigh * -1) + nLow;
			    	// ReturnValue = Rand(0, 10) + -5;
			    	nRet = DSMisc.GetRnd();
			    	// Bounds given high first: the span is nLow - nHigh and the offset is the
			    	// negative nHigh, so the result lies in [nHigh, nLow).
			    	nRet = nRet * nRandJump + nHigh;		    		
		    	}
			    else if (nLow > nHigh) 
			    {
			    	// Example:  Low = 5.324; High = -4.333;  Range = 5.324 - (-4.333) = 9.657
			    	nRandJump = nLow - nHigh;
			    	// ReturnValue = Rand(0, 9.657) + -4.333;
			    	nRet = DSMisc.GetRnd();
			    	// Bounds on the same side of zero but reversed, such as 8 and 2: the span is 6
			    	// and the result is 2 plus up to 6.
			    	nRet = nRet * nRandJump + nHigh;
			    }
			    else if (nHigh >= nLow) 
			    {
			    	// Example:  Low = -3.332; High = 5.5555;  Range = 5.5555 - (-3.332) = 8.8875
			    	nRandJump = nHigh - nLow;
			    	// ReturnValue = Rand(0, 8.8875) + -3.332;
			    	nRet = DSMisc.GetRnd();
			    	nRet = nRet * nRandJump + nLow;
		    	}
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.GetRnd Failed.", oErr);
    		}
			return nRet;
    	}
    	
    	/// <summary>
    	/// Returns a double in [0, 1) from the shared generator; the ranged overload scales this
    	/// value.
    	/// </summary>
    	public static double GetRnd()
    	{
    		double nRet = 0;
    		try
    		{
				DSMisc.InitializeRandomGenerator();
		    	nRet = DSMisc.m_oRand.NextDouble();
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.GetRnd Failed.", oErr);
    		}
    		return nRet;
    	}
    	
    	/// <summary>
    	/// Builds the shared generator only when none exists, so it is seeded once per process and
    	/// later calls leave the sequence untouched.
    	/// </summary>
    	private static void InitializeRandomGenerator()
    	{
    		int nTicks = 0;
    		try
    		{
	    		if (DSMisc.m_oRand == null)
	    		{
	    			// The cast keeps the low 32 bits of the tick count, which may be negative;
	    			// System.Random accepts a negative seed.
	    			nTicks = (int)System.DateTime.Now.Ticks;
	    			// A seed that matches the previous one is moved by one, so two generators
	    			// built within the same tick would not produce identical sequences.
	    			if (nTicks == DSMisc.m_nLastRandomTick)
	    			{
	    				nTicks++;
	    			}
	    			DSMisc.m_nLastRandomTick = nTicks;
		    		DSMisc.m_oRand = new System.Random(nTicks);
	    		}
			}
			catch (System.Exception oErr)
			{
    			throw new System.Exception("IxtaLia.DSMisc.InitializeRandomGenerator Failed.", oErr);
			}
		}
    	
    	/// <summary>
    	/// Concatenates the pieces with the delimiter between them, but adds the delimiter only
    	/// once the result is non-empty, so leading empty pieces vanish: {"", "a", "b"} with ","
    	/// gives "a,b", while {"a", "", "b"} gives "a,,b". A null array throws on the Length read.
    	/// </summary>
    	public static string Join(string[] saPeices, string sDelimiter)
    	{
    		string sRet = "";
    		for (int nCurrInd = 0; nCurrInd < saPeices.Length; nCurrInd++)
    		{
    			if (sRet.Length > 0)
    			{
    				sRet += sDelimiter;
    			}
    			sRet += saPeices[nCurrInd];
    		}
    		return sRet;
    	}
    	
    	/// <summary>
    	/// Cuts the source at each occurrence of the delimiter and keeps empty pieces: "a,b" gives
    	/// {"a", "b"}, "a,,b" gives {"a", "", "b"} and "a," gives {"a", ""}. A null source yields
    	/// an empty array, and a source without the delimiter yields a one-element array holding
    	/// the whole source.
    	/// </summary>
    	public static string[] Split(string sSource, string sDelimiter)
    	{
    		ArrayList oTempArrayList = new ArrayList();
    		string sRemaningString = sSource;
    		string[] saRet = null;
    		string sFirstItem = null;
    		long nNumStrings = 0;
    		int nCurrInd = 0;
    		try
    		{
	    		if (sRemaningString == null)
	    		{
	    			saRet = new string[0];
	    		}
	    		else if (sRemaningString.IndexOf(sDelimiter) == -1)
	    		{// If there are no instances of the separator just add the entire string to the arraylist
	    			saRet = new string[1];
	    			saRet[0] = sRemaningString;
	    		}
	    		else
	    		{// Loop through and pop off each substring and add it to the array list.
		    		// Each pass removes the text up to and including the first delimiter. When the
		    		// remainder has no delimiter left, it is added as the last piece, and that
		    		// also ends the loop.
		    		while (sRemaningString.IndexOf(sDelimiter) > -1)
		    		{
		    			sFirstItem = sRemaningString.Substring(0, sRemaningString.IndexOf(sDelimiter));
		    			sRemaningString = sRemaningString.Substring(sRemaningString.IndexOf(sDelimiter) + sDelimiter.Length);
		    			oTempArrayList.Add(sFirstItem);
		    			if (sRemaningString.IndexOf(sDelimiter) == -1)
		    			{// If there is no more separator, we are done, add the rest.
		    				oTempArrayList.Add(sRemaningString);
		    			}
		    		}
		    		// Copies the collected pieces into the string[] the method returns.
		    		nNumStrings = oTempArrayList.Count;
		    		saRet = new string[nNumStrings];
			    	for (nCurrInd = 0; nCurrInd < nNumStrings; nCurrInd++)
			    	{
			    		saRet[nCurrInd] = (string)oTempArrayList[nCurrInd];
			    	}
	    		}
			}
			catch(System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.Split Failed.", oErr);
    		}
			return saRet;
    	}

    	/// <summary>
    	/// Returns the prefix followed by a new GUID in its default 36-character hyphenated form.
    	/// </summary>
    	public static string GetGUID(string sPreface)
    	{
    		  string sRet = "";
    		  System.Guid oGuidID;
    		try
    		{
	    		  oGuidID = System.Guid.NewGuid();
	    		  sRet = sPreface + oGuidID.ToString();
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.GetGUID Failed.", oErr);
    		}
    		  return sRet;
    	}

    	/// <summary>
    	/// Same as GetGUID with an empty prefix, so the result is the bare GUID text.
    	/// </summary>
    	public static string GetGUID()
    	{
    		  string sRet = "";
    		try
    		{
	    		  sRet = DSMisc.GetGUID("");
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.GetGUID Failed.", oErr);
    		}
    		  return sRet;
    	}

    	/// <summary>
    	/// Shows a modal open dialog for a single file and returns the chosen file's name, or an
    	/// empty string if the user cancels. CheckFileExists makes the dialog refuse names of files
    	/// that do not exist.
    	/// </summary>
    	public static string OpenFile(string sFilters, string sFileName, string sPath, string sTitle)
    	{
			OpenFileDialog oOpenFileDialog = null;
			System.IO.FileInfo oFileInfo =  null;
			string sRet = "";
			try
			{
				oOpenFileDialog = new OpenFileDialog();
				oOpenFileDialog.Filter = sFilters;
				oOpenFileDialog.FileName = sFileName;
				oOpenFileDialog.InitialDirectory = sPath;
				oOpenFileDialog.Title = sTitle;
				oOpenFileDialog.CheckFileExists = true;
				oOpenFileDialog.Multiselect = false;
				oOpenFileDialog.ShowReadOnly = false;
				// A cancelled dialog returns "", as no file was chosen.
				if (oOpenFileDialog.ShowDialog() == DialogResult.OK)
				{
					// FileInfo.Name drops the directory part, so the caller gets only the file
					// name and extension, not the folder it was picked from.
					oFileInfo = new System.IO.FileInfo(oOpenFileDialog.FileName);
					sRet = oFileInfo.Name;
				}
			}
			catch (System.Exception oErr)
			{
	    		throw new System.Exception("IxtaLia.DSMisc.OpenFile Failed.", oErr);
			}
			return sRet;
    	}
    	/// <summary>
    	/// Opens the same dialog with the title fixed to "Open File".
    	/// </summary>
    	public static string OpenFile(string sFilters, string sFileName, string sPath)
    	{
			string sRet = "";
			try
			{
				sRet = DSMisc.OpenFile(sFilters, sFileName, sPath, "Open File");
			}
			catch (System.Exception oErr)
			{
	    		throw new System.Exception("IxtaLia.DSMisc.OpenFile Failed.", oErr);
			}
			return sRet;
		}

		/// <summary>
		/// Reads the whole file into a new MemoryStream and rewinds it to position 0, so the caller
		/// can read it from the start after the file itself has been closed. A missing file makes
		/// the FileStream constructor throw straight to the caller, because nothing here catches
		/// it.
		/// </summary>
		public static MemoryStream GetMemStreamFromFile(string sFileName)
		{
			byte[] baBytes;
			System.IO.FileStream oFileStream = null;
			System.IO.BinaryReader oBinaryReader = null;
			System.IO.MemoryStream oRet = null;
			OpenFileDialog oOpenFileDialog = new OpenFileDialog();

			oFileStream = new System.IO.FileStream(sFileName, System.IO.FileMode.Open);
			oBinaryReader = new BinaryReader(oFileStream);
			baBytes = oBinaryReader.ReadBytes(Convert.ToInt32(oFileStream.Length));
			oFileStream.Close();
			oBinaryReader.Close();
			oRet = new MemoryStream();
			oRet.Write(baBytes, 0, baBytes.Length);
			// Without this rewind the stream would sit at its end after the Write, and a reader
			// would see no data.
			oRet.Seek(0, System.IO.SeekOrigin.Begin);
			return oRet;
		}

		/// <summary>
		/// Reads the entire file as text and returns it; errors such as a missing file reach the
		/// caller unwrapped.
		/// </summary>
		public static string GetFile(string sFileName)
		{
			System.IO.StreamReader oStreamReader;
			string sRet = "";

			oStreamReader = new StreamReader(sFileName);
			sRet = oStreamReader.ReadToEnd();
			oStreamReader.Close();

			return sRet;
		}

		public static void PutFile(string sFileName, string sFileContents)
		{
			System.IO.StreamWriter oStreamWriter;

			// Replaces the file's contents as they are, and a failed write reaches the caller.
			oStreamWriter = new StreamWriter(sFileName, false);
			// The text reads back unchanged through GetFile.
			oStreamWriter.Write(sFileContents);
			oStreamWriter.Close();
		}

		/// <summary>
		/// Reads one length-prefixed string in the format BinaryWriter.Write(string) produces, so
		/// it reads files made by PutBinaryFile. Any bytes after that first string are ignored.
		/// </summary>
		public static string GetBinaryFile(string sFileName)
		{ 
			System.IO.FileStream oFileStream = new System.IO.FileStream(sFileName, System.IO.FileMode.Open);
			System.IO.BinaryReader oBinaryReader = new System.IO.BinaryReader(oFileStream);
			string sRet = "";
			sRet = oBinaryReader.ReadString();
			oBinaryReader.Close();
			oFileStream.Close();
			return sRet;
		}

		/// <summary>
		/// Writes the text as a single length-prefixed string, creating or overwriting the file,
		/// for GetBinaryFile to read back.
		/// </summary>
		public static void PutBinaryFile(string sFileName, string sFileContents)
		{
			System.IO.FileStream oFileStream = null;
			System.IO.BinaryWriter oBinaryWriter = null;
			oFileStream = new System.IO.FileStream(sFileName, System.IO.FileMode.Create);
			oBinaryWriter = new System.IO.BinaryWriter(oFileStream);
			oBinaryWriter.Write(sFileContents);
			// Closing the writer flushes its buffered bytes into the file.
			oBinaryWriter.Close();
			oFileStream.Close();
		}

		public static bool FileExists(string sFileName)
		{
			return System.IO.File.Exists(sFileName);
		}

		/// <summary>
		/// Counts occurrences of sSearchFor, resuming each search one character after the start of
		/// the previous match, so overlapping matches all count: "aa" in "aaaa" gives 3.
		/// </summary>
		public static int NumberOfInstances(string sSource, string sSearchFor)
		{
			int nRet = 0;
			int nNumFound = 0;
			try
			{
				nNumFound = sSource.IndexOf(sSearchFor, 0);
				while (nNumFound >= 0)
				{
					nRet++;
					nNumFound = sSource.IndexOf(sSearchFor, nNumFound + 1);
				}
			}
			catch(System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.NumberOfInstances Failed.", oErr);
    		}
    		return nRet;
		}

		/// <summary>
		/// True when Convert.ToInt64 accepts the text under the current culture; any exception,
		/// including overflow past the long range, counts as not numeric.
		/// </summary>
		public static bool IsNumericLong(string sSource)
		{
			try
			{
				long nVal = System.Convert.ToInt64(sSource);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public static bool IsNumericDouble(string sSource)
		{
			try
			{
				double nVal = System.Convert.ToDouble(sSource);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the first nNum characters, or the whole string when it is shorter; a negative
		/// nNum makes Substring throw, and that error comes back wrapped.
		/// </summary>
		public static string Left(string sSource, int nNum)
		{
			string sRet = "";
			try
			{
				if (sSource.Length < nNum)
				{
					sRet = sSource;
				}
				else
				{
					sRet = sSource.Substring(0, nNum);
				}
			}
			catch(System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.Left Failed.", oErr);
    		}
			return sRet;
		}

		/// <summary>
		/// Widens the count to long and hands off to the long overload.
		/// </summary>
		public static string Repeat(string sSource, int nNum)
		{
			string sRet = "";
			try
			{
				sRet = DSMisc.Repeat(sSource, (long)nNum);
			}
			catch(System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.Repeat Failed.", oErr);
    		}
			return sRet;
		}

		/// <summary>
		/// Appends the source nNum times, so a count of zero or less returns an empty string.
		/// </summary>
		public static string Repeat(string sSource, long nNum)
		{
			string sRet = "";
			try
			{
				for (long nCurrInd = 0; nCurrInd < nNum; nCurrInd++)
				{
					sRet += sSource;
				}
			}
			catch(System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.Repeat Failed.", oErr);
    		}
			return sRet;
		}

		/// <summary>
		/// Shows one message box that lists the exception chain. The outer message is item 1, each
		/// inner exception's message is numbered from 2 with its stack trace under it, and the
		/// outer stack trace comes last. Any failure while building or showing the box falls back
		/// to a short box instead of throwing.
		/// </summary>
		public static void ShowErrors(Exception oError)
		{
			Exception oNext = oError.InnerException;
			string sErrMsg = "";
			long nNumErrors = 2;
			try
			{
				sErrMsg = "1.)   " + oError.Message;
				while (oNext != null)
				{
					sErrMsg = sErrMsg + "\n" + nNumErrors + ".)   " + oNext.Message;
					// An inner exception that was never thrown has no stack trace, so it adds only
					// its message line.
					if (oNext.StackTrace != null)
					{
						sErrMsg = sErrMsg + "\n" + oNext.StackTrace;
					}
					nNumErrors++;
					oNext = oNext.InnerException;
				}
				sErrMsg = sErrMsg + "\n" + oError.StackTrace;
				MessageBox.Show(sErrMsg, "Error Stack");
			}
			catch (System.Exception oErr)
			{
				MessageBox.Show("Critical Error In <IxtaLia.DSMisc.ShowErrors>.  " + oErr.Message);
			}
		}

		/// <summary>
		/// Builds a new chain with the messages of oErrors1 on the outside, in their original
		/// order, and a copy of oErrors2 innermost. With oErrors1 = A(B(C)) and oErrors2 = X(Y),
		/// the result is A(B(C(X(Y)))), where Y is the original inner exception. Only the messages
		/// of oErrors1's chain carry over, not their types or stack traces. Two nulls give null,
		/// and a null oErrors1 gives the copy of oErrors2 alone.
		/// </summary>
		public static Exception MergeErrors(Exception oErrors1, Exception oErrors2)
		{
			Exception oRetError = null;
			Exception oCurrError = null;
			ArrayList aSwap = new ArrayList();
			int nCurrInd = 0;
			try
			{
				if (oErrors2 != null)
				{
					// The copy keeps the message of oErrors2 and its original inner chain, but its
					// type is a plain Exception.
					oRetError = new Exception(oErrors2.Message, oErrors2.InnerException);
				}
				if (oErrors1 != null)
				{
					oCurrError = oErrors1.InnerException;
					aSwap.Add(oErrors1.Message);
					if (oCurrError != null)
					{
						// Collects the remaining messages down to the deepest inner exception, so
						// aSwap holds the whole chain of oErrors1 from outermost to innermost.
						while (oCurrError.InnerException != null)
						{
							aSwap.Add(oCurrError.Message);
							oCurrError = oCurrError.InnerException;
						}
						aSwap.Add(oCurrError.Message);
					}
					// Walking backwards wraps the innermost message first, so each outer message
					// ends up around the ones collected after it: for [A, B, C] the steps give
					// C(X), then B(C(X)), then A(B(C(X))).
					for (nCurrInd = aSwap.Count - 1; nCurrInd >= 0; nCurrInd--)
					{
						oRetError = new Exception((string)aSwap[nCurrInd], oRetError);
					}
				}
			}
			catch (System.Exception oErr)
			{
				MessageBox.Show("Critical Error In <IxtaLia.DSMisc.MergeErrors>.  " + oErr.Message);
			}
			return oRetError;
		}

		/// <summary>
		/// Returns the folder of the running executable with a trailing separator. Under an
		/// attached debugger it also cuts everything from the last bin folder on, so an executable
		/// at proj/bin/Debug/app.exe yields "proj/". Errors are shown in a dialog, and whatever was
		/// built so far is returned.
		/// </summary>
		public static string GetDevelopmentAppPath()
		{
			string sRet = "";
			string[] oCommandLineArgs = null;
			int nLength = 0;
			try
			{
				oCommandLineArgs = Environment.GetCommandLineArgs();
				// The first command-line argument is taken as the program path, and its file name
				// is removed below.
				sRet = oCommandLineArgs[0];
				nLength = sRet.LastIndexOf(Path.DirectorySeparatorChar);
				if (nLength > -1)
				{
					sRet = sRet.Substring(0, nLength);
				}
				if (System.Diagnostics.Debugger.IsAttached)
				{
					// Putting separators on both sides matches only a whole folder named bin, not
					// a name such as "binaries".
					nLength = sRet.LastIndexOf(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar);
					if (nLength > -1)
					{
						sRet = sRet.Substring(0, nLength);
					}
				}
				sRet += Path.DirectorySeparatorChar;
			}
			catch(System.Exception oErr)
    		{
				DSMisc.ShowErrors(new Exception("IxtaLia.DSMisc.GetDevelopmentAppPath Failed.", oErr));
    		}
			return sRet;
		}

		/// <summary>
		/// True only for the 26 letter keys A through Z.
		/// </summary>
		public static bool IsAlphaKey(Microsoft.DirectX.DirectInput.Key oKey)
		{
			bool bRet = false;

			try
			{
				if (oKey == Key.A)
				{
					bRet = true;
				}
				else if (oKey == Key.B)
				{
					bRet = true;
				}
				else if (oKey == Key.C)
				{
					bRet = true;
				}
				else if (oKey == Key.D)
				{
					bRet = true;
				}
				else if (oKey == Key.E)
				{
					bRet = true;
				}
				else if (oKey == Key.F)
				{
					bRet = true;
				}
				else if (oKey == Key.G)
				{
					bRet = true;
				}
				else if (oKey == Key.H)
				{
					bRet = true;
				}
				else if (oKey == Key.I)
				{
					bRet = true;
				}
				else if (oKey == Key.J)
				{
					bRet = true;
				}
				else if (oKey == Key.K)
				{
					bRet = true;
				}
				else if (oKey == Key.L)
				{
					bRet = true;
				}
				else if (oKey == Key.M)
				{
					bRet = true;
				}
				else if (oKey == Key.N)
				{
					bRet = true;
				}
				else if (oKey == Key.O)
				{
					bRet = true;
				}
				else if (oKey == Key.P)
				{
					bRet = true;
				}
				else if (oKey == Key.Q)
				{
					bRet = true;
				}
				else if (oKey == Key.R)
				{
					bRet = true;
				}
				else if (oKey == Key.S)
				{
					bRet = true;
				}
				else if (oKey == Key.T)
				{
					bRet = true;
				}
				else if (oKey == Key.U)
				{
					bRet = true;
				}
				else if (oKey == Key.V)
				{
					bRet = true;
				}
				else if (oKey == Key.W)
				{
					bRet = true;
				}
				else if (oKey == Key.X)
				{
					bRet = true;
				}
				else if (oKey == Key.Y)
				{
					bRet = true;
				}
				else if (oKey == Key.Z)
				{
					bRet = true;
				}
			}
			catch(System.Exception oErr)
    		{
				throw new Exception("IxtaLia.DSMisc.KeyToStringModifier Failed.", oErr);
    		}
    		return bRet;
		}

      /// <summary>
      /// True for the top-row digit keys and the ten number-pad digit keys; the number-pad
      /// operators and the decimal key are not included.
      /// </summary>
      public static bool IsNumericKey(Microsoft.DirectX.DirectInput.Key oKey)
      {
         bool bRet = false;

         try
         {
            if (oKey == Key.D0)
            {
               bRet = true;
            }
            else if (oKey == Key.D1)
            {
               bRet = true;
            }
            else if (oKey == Key.D2)
            {
               bRet = true;
            }
            else if (oKey == Key.D3)
            {
               bRet = true;
            }
            else if (oKey == Key.D4)
            {
               bRet = true;
            }
            else if (oKey == Key.D5)
            {
               bRet = true;
            }
            else if (oKey == Key.D6)
            {
               bRet = true;
            }
            else if (oKey == Key.D7)
            {
               bRet = true;
            }
            else if (oKey == Key.D8)
            {
               bRet = true;
            }
            else if (oKey == Key.D9)
            {
               bRet = true;
            }
				//------------------------------------ NUM PAD NUMBERS ------------------------------------
				//  These numbers just follow the standard number keys.
            else if (oKey == Key.NumPad0)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad1)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad2)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad3)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad4)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad5)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad6)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad7)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad8)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad9)
            {
               bRet = true;
            }
				//------------------------------------ NUM PAD NUMBERS ------------------------------------
         }
			catch(System.Exception oErr)
    		{
				throw new Exception("IxtaLia.DSMisc.KeyToStringModifier Failed.", oErr);
    		}
    		return bRet;
		}

		/// <summary>
		/// True only for NumPad0 through NumPad9, the part of IsNumericKey that the shift-aware
		/// KeyToChar handles separately.
		/// </summary>
		public static bool IsNumPadNumericKey(Microsoft.DirectX.DirectInput.Key oKey)
		{
			bool bRet = false;
			
			try
			{
				if (oKey == Key.NumPad0)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad1)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad2)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad3)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad4)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad5)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad6)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad7)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad8)
            {
               bRet = true;
            }
            else if (oKey == Key.NumPad9)
            {
               bRet = true;
            }
			}
			catch(System.Exception oErr)
    		{
				throw new Exception("IxtaLia.DSMisc.IsNumPadNumericKey Failed.", oErr);
    		}
    		return bRet;			
		}

		/// <summary>
		/// Maps a key to its unshifted text: upper-case letters, digits from both the top row and
		/// the number pad, and common punctuation. Tab becomes five spaces, Return and NumPadEnter
		/// become a newline, and any key not listed, such as an arrow or function key, gives an
		/// empty string. Case and shifted symbols are applied by the overload that takes key state.
		/// </summary>
		public static string KeyToChar(Microsoft.DirectX.DirectInput.Key oKey)
		{
			string sRet = "";


			try
			{
				if (oKey == Key.A)
				{
					sRet = "A";
				}
				else if (oKey == Key.B)
				{
					sRet = "B";
				}
				else if (oKey == Key.C)
				{
					sRet = "C";
				}
				else if (oKey == Key.D)
				{
					sRet = "D";
				}
				else if (oKey == Key.E)
				{
					sRet = "E";
				}
				else if (oKey == Key.F)
				{
					sRet = "F";
				}
				else if (oKey == Key.G)
				{
					sRet = "G";
				}
				else if (oKey == Key.H)
				{
					sRet = "H";
				}
				else if (oKey == Key.I)
				{
					sRet = "I";
				}
				else if (oKey == Key.J)
				{
					sRet = "J";
				}
				else if (oKey == Key.K)
				{
					sRet = "K";
				}
				else if (oKey == Key.L)
				{
					sRet = "L";
				}
				else if (oKey == Key.M)
				{
					sRet = "M";
				}
				else if (oKey == Key.N)
				{
					sRet = "N";
				}
				else if (oKey == Key.O)
				{
					sRet = "O";
				}
				else if (oKey == Key.P)
				{
					sRet = "P";
				}
				else if (oKey == Key.Q)
				{
					sRet = "Q";
				}
				else if (oKey == Key.R)
				{
					sRet = "R";
				}
				else if (oKey == Key.S)
				{
					sRet = "S";
				}
				else if (oKey == Key.T)
				{
					sRet = "T";
				}
				else if (oKey == Key.U)
				{
					sRet = "U";
				}
				else if (oKey == Key.V)
				{
					sRet = "V";
				}
				else if (oKey == Key.W)
				{
					sRet = "W";
				}
				else if (oKey == Key.X)
				{
					sRet = "X";
				}
				else if (oKey == Key.Y)
				{
					sRet = "Y";
				}
				else if (oKey == Key.Z)
				{
					sRet = "Z";
				}
				//------------------------------------ NUMBERS ------------------------------------
				else if (oKey == Key.D0)
				{
					sRet = "0";
				}
				else if (oKey == Key.D1)
				{
					sRet = "1";
				}
				else if (oKey == Key.D2)
				{
					sRet = "2";
				}
				else if (oKey == Key.D3)
				{
					sRet = "3";
				}
				else if (oKey == Key.D4)
				{
					sRet = "4";
				}
				else if (oKey == Key.D5)
				{
					sRet = "5";
				}
				else if (oKey == Key.D6)
				{
					sRet = "6";
				}
				else if (oKey == Key.D7)
				{
					sRet = "7";
				}
				else if (oKey == Key.D8)
				{
					sRet = "8";
				}
				else if (oKey == Key.D9)
				{
					sRet = "9";
				}
				//------------------------------------ NUM PAD NUMBERS ------------------------------------
				//  These numbers just follow the standard number keys.
				else if (oKey == Key.NumPad0)
				{
					sRet = "0";
				}
				else if (oKey == Key.NumPad3)
				{
					sRet = "3";
				}
				else if (oKey == Key.NumPad2)
				{
					sRet = "2";
				}
				else if (oKey == Key.NumPad1)
				{
					sRet = "1";
				}
				else if (oKey == Key.NumPad6)
				{
					sRet = "6";
				}
				else if (oKey == Key.NumPad5)
				{
					sRet = "5";
				}
				else if (oKey == Key.NumPad4)
				{
					sRet = "4";
				}
				else if (oKey == Key.NumPad9)
				{
					sRet = "9";
				}
				else if (oKey == Key.NumPad8)
				{
					sRet = "8";
				}
				else if (oKey == Key.NumPad7)
				{
					sRet = "7";
				}
				//------------------------------------ NUM PAD NUMBERS ------------------------------------

				//------------------------------------ NUM PAD CONTROL WHEN NUMLOCK ON ------------------------------------
				//  These numbers can only be the appropriate numbers when NumLock is on.
				//  NOTE:  When NumLock is off, then they will act as controllers.
				else if (oKey == Key.Period)
				{
					sRet = ".";
				}
				else if (oKey == Key.NumPadPlus)
				{
					sRet = "+";
				}
				else if (oKey == Key.Add)
				{
					sRet = "+";
				}
				else if (oKey == Key.Subtract)
				{
					sRet = "-";
				}
				else if (oKey == Key.Minus)
				{
					sRet = "-";
				}
				else if (oKey == Key.NumPadMinus)
				{
					sRet = "-";
				}
				else if (oKey == Key.NumPadStar)
				{
					sRet = "*";
				}
				else if (oKey == Key.Multiply)
				{
					sRet = "*";
				}
				else if (oKey == Key.RightBracket)
				{
					sRet = "]";
				}
				else if (oKey == Key.LeftBracket)
				{
					sRet = "[";
				}
				else if (oKey == Key.Tab)
				{
					sRet = "     ";
				}
				else if (oKey == Key.NumPadSlash)
				{
					sRet = "/";
				}
				else if (oKey == Key.NumPadPeriod)
				{
					sRet = ".";
				}
				else if (oKey == Key.NumPadComma)
				{
					sRet = ",";
				}
				else if (oKey == Key.NumPadEnter)
				{
					sRet = "\n";
				}
				else if (oKey == Key.Return)
				{
					sRet = "\n";
				}
				else if (oKey == Key.Underline)
				{
					sRet = "_";
				}
				else if (oKey == Key.Colon)
				{
					sRet = ":";
				}
				else if (oKey == Key.Space)
				{
					sRet = " ";
				}
				else if (oKey == Key.Slash)
				{
					sRet = "/";
				}
				else if (oKey == Key.Comma)
				{
					sRet = ",";
				}
				else if (oKey == Key.BackSlash)
				{
					sRet = "\\";
				}
				else if (oKey == Key.Apostrophe)
				{
					sRet = "'";
				}
				else if (oKey == Key.SemiColon)
				{
					sRet = ";";
				}
				else if (oKey == Key.Equals)
				{
					sRet = "=";
				}
				else if (oKey == Key.Grave)
				{
					sRet = "`";
				}
				//------------------------------------ NUM PAD CONTROL WHEN NUMLOCK ON ------------------------------------
         }
			catch(System.Exception oErr)
    		{
				throw new Exception("IxtaLia.DSMisc.KeyToChar Failed.", oErr);
    		}
    		return sRet;
		}

		/// <summary>
		/// Reads caps lock and num lock from the same state array, indexed by each Key's numeric
		/// value, so the array must be long enough for every Key index used. A true entry for
		/// CapsLock or Numlock is taken to mean that lock is on.
		/// </summary>
		public static string KeyToChar(Microsoft.DirectX.DirectInput.Key oKey, bool[] oState)
        {
        	return DSMisc.KeyToChar(oKey, oState, oState[(int)Key.CapsLock], oState[(int)Key.Numlock]);
        }

		/// <summary>
		/// Starts from the plain KeyToChar text. It lowers letters unless shift is in effect, keeps
		/// number-pad digits as digits, and swaps top-row digits and punctuation for their
		/// US-layout shifted symbols when shift is in effect. Keys with no text still return an
		/// empty string.
		/// </summary>
		public static string KeyToChar(Microsoft.DirectX.DirectInput.Key oKey, bool[] oState, bool bCapsToggled, bool bNumLockToggled)
		{
			string sRet = "";
			bool bShift = false;

			try
			{
				// Determine if we have the correct case, first determine if the shift key is pressed.
				bShift = bCapsToggled ^ (oState[(int)Key.LeftShift] == true || oState[(int)Key.RightShift] == true); // XOR
				// NOTE:  XOR says the shift has been pressed if either the caps is on or shift is down,
				// but both cant be true for the shift to have been pressed... confusing I know, but it
				// works... for me atleast.

				sRet = DSMisc.KeyToChar(oKey);

				// Example: Key.Q with caps on and no shift gives "Q" (true XOR false), while caps
				// on with shift held gives "q" (true XOR true).
				if (DSMisc.IsAlphaKey(oKey))
				{
					if (!bShift)
					{
						sRet = sRet.ToLower();
					}
				}
				else if (DSMisc.IsNumericKey(oKey))
				{
					// Number-pad digits never become shifted symbols. With NumLock on they are set
					// to their digit here, and with it off they keep the same digit from the plain
					// mapping.
					if (DSMisc.IsNumPadNumericKey(oKey))
					{
						if (bNumLockToggled == true)
						{ // We have to assign new keyboard layout values.
							if (oKey == Key.NumPad0)
							{
								sRet = "0";
							}
							else if (oKey == Key.NumPad3)
							{
								sRet = "3";
							}
							else if (oKey == Key.NumPad2)
							{
								sRet = "2";
							}
							else if (oKey == Key.NumPad1)
							{
								sRet = "1";
							}
							else if (oKey == Key.NumPad6)
							{
								sRet = "6";
							}
							else if (oKey == Key.NumPad5)
							{
								sRet = "5";
							}
							else if (oKey == Key.NumPad4)
							{
								sRet = "4";
							}
							else if (oKey == Key.NumPad9)
							{
								sRet = "9";
							}
							else if (oKey == Key.NumPad8)
							{
								sRet = "8";
							}
							else if (oKey == Key.NumPad7)
							{
								sRet = "7";
							}
						}
					}
					else if (bShift)
					{
			            // Top-row digits with shift in effect become the symbol printed above
			            // them, so D2 gives "@".
			            if (sRet.CompareTo("0") == 0)
			            {
			               sRet = ")";
			            }
			            else if (sRet.CompareTo("1") == 0)
			            {
			               sRet = "!";
			            }
			            else if (sRet.CompareTo("2") == 0)
			            {
			               sRet = "@";
			            }
			            else if (sRet.CompareTo("3") == 0)
			            {
			               sRet = "#";
			            }
			            else if (sRet.CompareTo("4") == 0)
			            {
			               sRet = "$";
			            }
			            else if (sRet.CompareTo("5") == 0)
			            {
			               sRet = "%";
			            }
			            else if (sRet.CompareTo("6") == 0)
			            {
			               sRet = "^";
			            }
			            else if (sRet.CompareTo("7") == 0)
			            {
			               sRet = "&";
			            }
			            else if (sRet.CompareTo("8") == 0)
			            {
			               sRet = "*";
			            }
			            else if (sRet.CompareTo("9") == 0)
			            {
			               sRet = "(";
			            }
					}
				}
				else if (bShift)
				{
					// NumPadPeriod is kept as "." before the "." to ">" rule can apply, because
					// both Period and NumPadPeriod map to "." in the plain table.
					if (oKey == Key.NumPadPeriod)
					{
						sRet = ".";
					}
			        else if (sRet.CompareTo(".") == 0)
			        {
			           sRet = ">";
			        }
			        else if (sRet.CompareTo("]") == 0)
			        {
			           sRet = "}";
			        }
			        else if (sRet.CompareTo("[") == 0)
			        {
			           sRet = "{";
			        }
			        else if (sRet.CompareTo("/") == 0)
			        {
			           sRet = "?";
			        }
			        else if (sRet.CompareTo(",") == 0)
			        {
			           sRet = "<";
			        }
			        else if (sRet.CompareTo("-") == 0)
			        {
			           sRet = "_";
			        }
			        else if (sRet.CompareTo(";") == 0)
			        {
			           sRet = ":";
			        }
			        else if (sRet.CompareTo("\\") == 0)
			        {
			           sRet = "|";
			        }
			        else if (sRet.CompareTo("`") == 0)
			        {
			           sRet = "~";
			        }
			        else if (sRet.CompareTo("'") == 0)
			        {
			           sRet = "\"";
			        }
			        else if (sRet.CompareTo("=") == 0)
			        {
			           sRet = "+";
			        }
				}
			}
			catch(System.Exception oErr)
    		{
				throw new Exception("IxtaLia.DSMisc.KeyToChar Failed.", oErr);
    		}
    		return sRet;
		}

    	/// <summary>
    	/// Returns bits 16 and up of a positive value, so 0x00030005 gives 3. For zero or a
    	/// negative value, the arithmetic shift keeps the sign and the mask leaves only bit 16 of
    	/// the original, so -1 gives 1.
    	/// </summary>
    	private static int High(int nValue)
    	{
    		if (nValue > 0)
    		{
    			return nValue >> 16;
    		}
    		else
    		{
		        return (nValue >> 16) & 1;
    		}
		}

    	/// <summary>
    	/// Returns the low 16 bits, so 0x00030005 gives 5; for a negative value the mask still
    	/// yields a non-negative result, such as 0xFFFF for -1.
    	/// </summary>
    	private static int Low(int nValue)
    	{
    		return (nValue & 0xFFFF);
		}

		/// <summary>
		/// Encodes the object with BinaryFormatter and returns the bytes as Base64 text, or an
		/// empty string for null; DeSerialize(string) reverses it. The object's type and everything
		/// it references must be serializable, otherwise the formatter throws and the error comes
		/// back wrapped.
		/// </summary>
		public static string Serialize(System.Object oObjectToSerialize)
		{
			string sRet = "";
			BinaryFormatter oBinaryFormatter = null;
			MemoryStream oMemoryStream = null;
			byte[] baBuffer = null;

			try
			{
				if (oObjectToSerialize == null)
				{
					sRet = "";
				}
				else
				{
					oMemoryStream = new MemoryStream();
					oBinaryFormatter = new BinaryFormatter();
					oBinaryFormatter.Serialize(oMemoryStream, oObjectToSerialize);
					baBuffer = oMemoryStream.ToArray();
					// Base64 turns the binary form into text that can be kept in strings or text
					// files.
					sRet = Convert.ToBase64String(baBuffer);
					oMemoryStream.Close();
				}
			}
			catch(System.Exception oErr)
    		{
				throw new Exception("IxtaLia.DSMisc.Serialize Failed.", oErr);
    		}
			return sRet;
		}

		/// <summary>
		/// Decodes Base64 text made by Serialize and rebuilds the object with BinaryFormatter. An
		/// empty string returns null, matching what Serialize gives for null, and a null argument
		/// throws on the Length read and is wrapped.
		/// </summary>
		public static System.Object DeSerialize(string sSerializedObject)
		{
			BinaryFormatter oBinaryFormatter = null;
			MemoryStream oMemoryStream = null;
			System.Object oRetObject = null;
			byte[] baBytes = null;
			
			try
			{
				if (sSerializedObject.Length > 0)
				{
					oMemoryStream = new MemoryStream();
					oBinaryFormatter = new BinaryFormatter();
					// Text that is not valid Base64 throws a FormatException here, which comes
					// back wrapped.
					baBytes = Convert.FromBase64String(sSerializedObject);
					oMemoryStream.Write(baBytes, 0, baBytes.Length);
					// Rewinds the stream after writing, so the formatter reads from the first
					// byte.
					oMemoryStream.Position = 0;
					oRetObject = oBinaryFormatter.Deserialize(oMemoryStream);
					oMemoryStream.Close();
				}
			}
			catch(System.Exception oErr)
    		{
				throw new Exception("IxtaLia.DSMisc.DeSerialize Failed.", oErr);
    		}
    		return oRetObject;
		}

		/// <summary>
		/// Writes the object's BinaryFormatter form straight to the file, creating or replacing it;
		/// the DeSerialize overload that takes a file name reads it back.
		/// </summary>
		public static void Serialize(System.Object oObjectToSerialize, string sFileName)
		{
			BinaryFormatter oBinaryFormatter = null;
			FileStream oFileStream = null;

			try
			{
				oFileStream = new FileStream(sFileName, FileMode.Create, FileAccess.Write, FileShare.Write);
				oBinaryFormatter = new BinaryFormatter();
				oBinaryFormatter.Serialize(oFileStream, oObjectToSerialize);
				oFileStream.Close();
			}
			catch(System.Exception oErr)
    		{
				throw new Exception("IxtaLia.DSMisc.Serialize Failed.", oErr);
    		}
		}

		/// <summary>
		/// Opens the file read-only and rebuilds the first object stored in it with
		/// BinaryFormatter.
		/// </summary>
		public static System.Object DeSerialize(string sSerializedObject, string sFileName)
		{
			BinaryFormatter oBinaryFormatter = null;
			FileStream oFileStream = null;
			System.Object oRetObject = null;
			
			try
			{
				oFileStream = new FileStream(sFileName, FileMode.Open, FileAccess.Read);
				oBinaryFormatter = new BinaryFormatter();
				oRetObject = oBinaryFormatter.Deserialize(oFileStream);
				oFileStream.Close();
			}
			catch(System.Exception oErr)
    		{
				throw new Exception("IxtaLia.DSMisc.DeSerialize Failed.", oErr);
    		}
    		return oRetObject;
		}

		/// <summary>
		/// Turns each character into two upper-case hex digits, so "Hi" gives "4869".
		/// Convert.ToByte throws for characters above 255, and that error comes back wrapped.
		/// </summary>
		public static string StrToHex(string sInput)
		{
			string sRet = "";
			string sSwap = "";
			try
			{
				byte nHex;
				char cSource;
				for (int nInd = 0; nInd < sInput.Length; nInd++)
				{
					cSource = Convert.ToChar(sInput.Substring(nInd, 1));
					nHex = Convert.ToByte(cSource);
					sSwap = nHex.ToString("X");
					// ToString("X") drops leading zeros, so values below 16 are padded to keep
					// every character at exactly two digits, which HexToStr relies on.
					if (sSwap.Length == 1)
					{
						sSwap = "0" + sSwap;
					}
					sRet = sRet + sSwap;
				}
			}
			catch(System.Exception oErr)
    		{
				throw new Exception("IxtaLia.DSMisc.StrToHex Failed.", oErr);
    		}
			return sRet;
		}

		/// <summary>
		/// Reverses StrToHex by reading two hex digits at a time, so "4869" gives "Hi". An
		/// odd-length input makes the last Substring throw and a non-hex digit makes Convert.ToByte
		/// throw; both come back wrapped.
		/// </summary>
		public static string HexToStr(string sInput)
		{
			string sRet = "";
			string sSwap = "";
			try
			{
				byte nHex;
				char cSource;
				for (int nInd = 0; nInd < sInput.Length; nInd = nInd + 2)
				{
					sSwap = sInput.Substring(nInd, 2);
					nHex = Convert.ToByte(sSwap, 16);
					cSource = Convert.ToChar(nHex);
					sRet = sRet + cSource.ToString();
				}
			}
			catch(System.Exception oErr)
    		{
				throw new Exception("IxtaLia.DSMisc.HexToStr Failed.", oErr);
    		}
			return sRet;
		}

		/// <summary>
		/// Packs each character into 8 bits, most significant bit first, at bit offset 8 times its
		/// index. Only the low 8 bits of each character are stored, so characters above 255 do not
		/// survive ConvertBitArrayToString.
		/// </summary>
		public static BitArray ConvertStringToBitArray(string sStringToConvert)
		{
			BitArray oRetBitArray = new BitArray(sStringToConvert.Length * 8);  // Each character is represented by 8 bits
			long nIntValue = 0;
			char sSwap = '0';
			
			for (int i = 0; i < sStringToConvert.Length; i++)
			{
				sSwap = sStringToConvert.ToCharArray(i, 1)[0];
				nIntValue = (long)sSwap;
				// Example: 'A', value 65, fills bits 0 to 7 with 0,1,0,0,0,0,0,1.
				DSMisc.ConvertIntToBitArray(oRetBitArray, i * 8, 8, nIntValue);
			}
			return oRetBitArray;
		}

		/// <summary>
		/// Reads 8 bits at a time back into characters. When the length is not a multiple of 8, the
		/// missing bits of the last group read as zeros in its low positions.
		/// </summary>
		public static string ConvertBitArrayToString(BitArray oValues)
		{
			string sRetString = "";
			long nIntValue = 0;
			char cSwap = '0';
			for (int nCharInd = 0; nCharInd < oValues.Length; nCharInd = nCharInd + 8)
			{
				nIntValue = DSMisc.ConvertBitArrayToInt(oValues, nCharInd, 8);
				// Convert.ToChar takes the value from 0 to 255 as a character code, so characters
				// up to 255 come back exactly.
				cSwap = Convert.ToChar(nIntValue);
				sRetString = sRetString + cSwap.ToString();
			}
			return sRetString;
		}

		/// <summary>
		/// Writes the low nNumBitsToUse bits of nValue into the array starting at nStartPos, most
		/// significant first. Example: value 5 with 4 bits at position 0 sets positions 0 to 3 to
		/// false, true, false, true. Higher bits of the value are ignored, and the array must reach
		/// position nStartPos + nNumBitsToUse - 1.
		/// </summary>
		public static void ConvertIntToBitArray(BitArray oSerialized, int nStartPos, long nNumBitsToUse, long nValue)
		{
			long nCurrValue = nValue;
			for (int nCurrBit = 0; nCurrBit < nNumBitsToUse; nCurrBit++)
			{
				// Bit nCurrBit of the value, counted from the least significant, goes to position
				// nNumBitsToUse - nCurrBit - 1 past the start; this reverses the order, so the
				// array reads from the top bit down.
				oSerialized[(int)(nNumBitsToUse - nCurrBit) - 1 + nStartPos] = (nCurrValue & 0x0001) == 0x0001;
				nCurrValue = nCurrValue >> 1;
			}
		}

		/// <summary>
		/// Reads nNumBitsToUse bits from nStartPos as an unsigned number with the first bit most
		/// significant, the inverse of ConvertIntToBitArray: false, true, false, true gives 5.
		/// Positions past the end of the array count as zero.
		/// </summary>
		public static long ConvertBitArrayToInt(BitArray oSerialized, int nStartPos, long nNumBitsToUse)
		{
			long nRetValue = 0;
			long nSwap = 0;
			for (int nCurrBit = (int)nNumBitsToUse; nCurrBit > 0; nCurrBit--)
			{
				nSwap = 0;
				if ((nCurrBit + nStartPos - 1) >= oSerialized.Length)
				{
					nSwap = 0;
				}
				else if (oSerialized[nCurrBit + nStartPos - 1])
				{
					nSwap = 1;
				}
				// The bit at offset nCurrBit - 1 gets weight 2 to the power nNumBitsToUse -
				// nCurrBit, so the last bit read is worth 1 and the first is worth the highest
				// power.
				nSwap = nSwap << (int)(nNumBitsToUse - nCurrBit);
				nRetValue = nRetValue + nSwap;
			}
			return nRetValue;
		}

		public static int GetNumberOfBitsUsedIn(int nValue)
		{
			return DSMisc.GetNumberOfBitsUsedIn((long)nValue);
		}

		/// <summary>
		/// Counts how many right shifts it takes to bring the value to zero, which is its bit
		/// length: 5 gives 3 and 8 gives 4, while zero and negative values give 0.
		/// </summary>
		public static int GetNumberOfBitsUsedIn(long nValue)
		{
		  long nTempNumber = nValue;
		  int nBitsUsed = 0;

		  while (nTempNumber > 0)
		  {
		    nTempNumber = nTempNumber >> 1;
		    nBitsUsed++;
		  }
		  return nBitsUsed; 
		}
    	
    	/// <summary>
    	/// Returns the smaller value, or the second one on a tie. Every comparison with NaN is
    	/// false, so a NaN second argument is returned and a NaN first argument gives way to the
    	/// second.
    	/// </summary>
    	public static double Min(double dVal1, double dVal2)
    	{
    		double nRet = 0;
    		try
    		{
	    		if (dVal1 < dVal2)
	    		{
	    			nRet = dVal1;
	    		}
	    		else
	    		{
	    			nRet = dVal2;
	    		}
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.Min Failed.", oErr);
    		}
			return nRet;
    	}
    	
    	
    	/// <summary>
    	/// Same rule as the double version: the smaller value, or the second argument on a tie.
    	/// </summary>
    	public static long Min(long nVal1, long nVal2)
    	{
    		long nRet = 0;
    		try
    		{
	    		if (nVal1 < nVal2)
	    		{
	    			nRet = nVal1;
	    		}
	    		else
	    		{
	    			nRet = nVal2;
	    		}
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.Min Failed.", oErr);
    		}
			return nRet;
    	}
    	
    	public static int Min(int nVal1, int nVal2)
    	{
    		int nRet = 0;
    		try
    		{
	    		if (nVal1 < nVal2)
	    		{
	    			nRet = nVal1;
	    		}
	    		else
	    		{
	    			nRet = nVal2;
	    		}
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.Min Failed.", oErr);
    		}
			return nRet;
    	}
    	
    	public static float Min(float nVal1, float nVal2)
    	{
    		float nRet = 0;
    		try
    		{
	    		if (nVal1 < nVal2)
	    		{
	    			nRet = nVal1;
	    		}
	    		else
	    		{
	    			nRet = nVal2;
	    		}
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.Min Failed.", oErr);
    		}
			return nRet;
    	}
    	
    	/// <summary>
    	/// Returns the larger value, or the second one on a tie; as with Min, a NaN second argument
    	/// is returned and a NaN first argument is not.
    	/// </summary>
    	public static double Max(double dVal1, double dVal2)
    	{
    		double nRet = 0;
    		try
    		{
	    		if (dVal1 > dVal2)
	    		{
	    			nRet = dVal1;
	    		}
	    		else
	    		{
	    			nRet = dVal2;
	    		}
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.Max Failed.", oErr);
    		}
			return nRet;
    	}
    	
    	public static long Max(long nVal1, long nVal2)
    	{
    		long nRet = 0;
    		try
    		{
	    		if (nVal1 > nVal2)
	    		{
	    			nRet = nVal1;
	    		}
	    		else
	    		{
	    			nRet = nVal2;
	    		}
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.Max Failed.", oErr);
    		}
			return nRet;
    	}
    	
    	public static int Max(int nVal1, int nVal2)
    	{
    		int nRet = 0;
    		try
    		{
	    		if (nVal1 > nVal2)
	    		{
	    			nRet = nVal1;
	    		}
	    		else
	    		{
	    			nRet = nVal2;
	    		}
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.Max Failed.", oErr);
    		}
			return nRet;
    	}
    	
    	public static float Max(float nVal1, float nVal2)
    	{
    		float nRet = 0;
    		try
    		{
	    		if (nVal1 > nVal2)
	    		{
	    			nRet = nVal1;
	    		}
	    		else
	    		{
	    			nRet = nVal2;
	    		}
    		}
    		catch (System.Exception oErr)
    		{
    			throw new System.Exception("IxtaLia.DSMisc.Max Failed.", oErr);
    		}
			return nRet;
    	}
    	
    	/// <summary>
    	/// Clamps nNewVal to the range by raising it to nMinVal, then lowering it to nMaxVal, so
    	/// Between(0, 15, 10) gives 10. When nMinVal exceeds nMaxVal the maximum wins, because it
    	/// is applied last: Between(10, 5, 0) gives 0.
    	/// </summary>
    	public static long Between(long nMinVal, long nNewVal, long nMaxVal)
    	{
    		long nRet = nNewVal;
    		nRet = DSMisc.Max(nRet, nMinVal);
    		nRet = DSMisc.Min(nRet, nMaxVal);
    		return nRet;
    	}
    	
    	/// <summary>
    	/// Same clamp for int, with the maximum applied last.
    	/// </summary>
    	public static int Between(int nMinVal, int nNewVal, int nMaxVal)
    	{
    		int nRet = nNewVal;
    		nRet = DSMisc.Max(nRet, nMinVal);
    		nRet = DSMisc.Min(nRet, nMaxVal);
    		return nRet;
    	}
    	
    	/// <summary>
    	/// Same clamp for float, with the maximum applied last.
    	/// </summary>
    	public static float Between(float nMinVal, float nNewVal, float nMaxVal)
    	{
    		float nRet = nNewVal;
    		nRet = DSMisc.Max(nRet, nMinVal);
    		nRet = DSMisc.Min(nRet, nMaxVal);
    		return nRet;
    	}
    	
    	/// <summary>
    	/// Same clamp for double, with the maximum applied last.
    	/// </summary>
    	public static double Between(double nMinVal, double nNewVal, double nMaxVal)
    	{
        	double nRet = nNewVal;
    		nRet = DSMisc.Max(nRet, nMinVal);
    		nRet = DSMisc.Min(nRet, nMaxVal);
    		return nRet;
    	}
    	
		/// <summary>
		/// Accepts an optional leading minus sign, digits and at most one decimal point: "-12.5",
		/// ".5" and "7" pass, while "1.2.3", "5." and "--1" fail. The first three patterns reject
		/// any other character, a second dot anywhere and a second minus anywhere; the combined
		/// pattern then checks the overall shape, which an empty string fails.
		/// </summary>
		public static bool IsNumber(string strNumber)
		{
			System.Text.RegularExpressions.Regex objNotWholePattern = new System.Text.RegularExpressions.Regex("[^0-9.-]"); 
			System.Text.RegularExpressions.Regex objTooDotsPattern = new System.Text.RegularExpressions.Regex("[0-9]*[.][0-9]*[.][0-9]*");
			System.Text.RegularExpressions.Regex objTooMinusPattern = new System.Text.RegularExpressions.Regex("[0-9]*[-][0-9]*[-][0-9]*");
			string sPatternPositiveNegativeDecimal = "^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";
			string sPatternPositiveNegativeWhole = "^([-]|[0-9])[0-9]*$";
			System.Text.RegularExpressions.Regex objNumberPattern = 
				new System.Text.RegularExpressions.Regex("(" + sPatternPositiveNegativeDecimal  + ")|(" + sPatternPositiveNegativeWhole  + ")");

			return !objNotWholePattern.IsMatch(strNumber) &&
				!objTooDotsPattern.IsMatch(strNumber) &&
				!objTooMinusPattern.IsMatch(strNumber) &&
				objNumberPattern.IsMatch(strNumber);
		}
		
		/// <summary>
		/// True when every character is an ASCII letter; an empty string has no character to
		/// reject, so it returns true.
		/// </summary>
		public static bool IsAlpha(string strToCheck)
		{
			System.Text.RegularExpressions.Regex objAlphaPattern = new System.Text.RegularExpressions.Regex("[^a-zA-Z]");  
			return !objAlphaPattern.IsMatch(strToCheck); 
		}
		
		/// <summary>
		/// True when every character is an ASCII letter or digit; an empty string also returns
		/// true.
		/// </summary>
		public static bool IsAlphaNumeric(string strToCheck)
		{
			System.Text.RegularExpressions.Regex objAlphaNumericPattern =
				new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9]"); 
			return !objAlphaNumericPattern.IsMatch(strToCheck); 
		}
		
		/// <summary>
		/// Straight-line distance between two points, so (0, 0) and (3, 4) give 5.
		/// </summary>
		public static double Distance(double nX1, double nY1, double nX2, double nY2)
		{
			double nRet = Math.Sqrt((nX1 - nX2) * (nX1 - nX2) + (nY1 - nY2) * (nY1 - nY2));
			return nRet;
		}
		
		public static double Distance(long nX1, long nY1, long nX2, long nY2)
		{
			double nRet = Math.Sqrt((nX1 - nX2) * (nX1 - nX2) + (nY1 - nY2) * (nY1 - nY2));
			return nRet;
		}
		
		public static double Distance(int nX1, int nY1, int nX2, int nY2)
		{
			double nRet = Math.Sqrt((nX1 - nX2) * (nX1 - nX2) + (nY1 - nY2) * (nY1 - nY2));
			return nRet;
		}
		
		/// <summary>
		/// Walks up the base-type chain and stops at the last type before System.Object: for C
		/// deriving from B deriving from A it returns A, and for int it returns System.ValueType. A
		/// type with no base, such as System.Object itself or an interface, is returned unchanged.
		/// </summary>
		public static Type BottomMostBaseType(Type oType)
		{
			Type oRet = oType;
			while (oRet.BaseType != null)
			{
				if (oRet.BaseType.FullName != "System.Object")
				{
					oRet = oRet.BaseType;
				}
				else
				{
					break;
				}
			}
			return oRet;	
		}

		/// <summary>
		/// Runs the address lookup with logging off.
		/// </summary>
		public static string GetMyIP()
		{
			return DSMisc.GetMyIP(false, "");
		}

		/// <summary>
		/// Finds the address other hosts see. A private internal address triggers queries to three
		/// public address-echo pages in turn, and the first non-empty answer wins. If all of them
		/// fail, or the internal address is already public, the internal address is returned. With
		/// debug mode on and no file name, the log goes to a time-stamped file in the application
		/// folder.
		/// </summary>
		public static string GetMyIP(bool bDebugMode, string sDebugFileName)
		{
			string sFileName = sDebugFileName;
			string sIP = "";

			string sInternalIP = "";
			
			if ((bDebugMode == true) && (sFileName.Length == 0))
			{
				sFileName = DSMisc.GetDevelopmentAppPath() + "GetMyIP_" + 
					DateTime.Now.ToString("yyyyMMdd_hhmm") +".log";
			}
			// Log writes go through WriteSafetlyToDebug, so a logging failure does not change the
			// lookup result.
			WriteSafetlyToDebug(sFileName, bDebugMode, "Starting GetMyIP");

			// An internal address that is not four dotted parts, such as an IPv6 one, makes
			// IsIPInternal throw out of this method.
			sInternalIP = GetMyInternalIP();
			WriteSafetlyToDebug(sFileName, bDebugMode, " - Internal IP = " + sInternalIP);
			
			if (IsIPInternal(sInternalIP))
			{
				WriteSafetlyToDebug(sFileName, bDebugMode, " - IP is internal");
				WriteSafetlyToDebug(sFileName, bDebugMode, " - Pinging http://www.whatismyip.com/");
				// Each page is searched for the text between a fixed prefix and terminator; if the
				// page lacks them, the result is an empty string and the next source is tried.
				sIP = ParseURL("http://www.whatismyip.com/", "<TITLE>WhatIsMyIP.com - ", "</TITLE>");
				WriteSafetlyToDebug(sFileName, bDebugMode, "   - IP = " + sIP);

				if (sIP.Length == 0)
				{
					WriteSafetlyToDebug(sFileName, bDebugMode, " - Pinging http://checkip.dyndns.org/");
					sIP = ParseURL("http://checkip.dyndns.org/", "<body>Current IP Address: ", "</body>");
					WriteSafetlyToDebug(sFileName, bDebugMode, "   - IP = " + sIP);
				}

				if (sIP.Length == 0)
				{
					WriteSafetlyToDebug(sFileName, bDebugMode, " - Pinging http://www.ipchicken.com/");
					sIP = ParseURL("http://www.ipchicken.com/", "Address: \n", "</font>");
					WriteSafetlyToDebug(sFileName, bDebugMode, "   - IP = " + sIP);
				}
				
				if (sIP.Length == 0)
				{
					WriteSafetlyToDebug(sFileName, bDebugMode, " - Failed to find external IP, use internal");
					sIP = sInternalIP;
				}				
			}
			else
			{
				WriteSafetlyToDebug(sFileName, bDebugMode, " - IP is external");
				sIP = sInternalIP;
			}

			WriteSafetlyToDebug(sFileName, bDebugMode, " - IP Found: " + sIP);

			return sIP;
		}
		
		/// <summary>
		/// Wraps the three-argument WriteToDebugFile, which adds a time stamp, and reports false
		/// instead of throwing when the write fails.
		/// </summary>
		private static bool WriteSafetlyToDebug(string sFileName, bool bDebugMode, string sMessage)
		{
			try
			{
				DSMisc.WriteToDebugFile(sFileName, bDebugMode, sMessage);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Downloads the page, decodes it as UTF-8, and returns the trimmed text between the first
		/// sPrefix and the next sTerminator after it. If either is missing, or the download fails,
		/// the result is an empty string. For a page containing "Value: abc&lt;/b&gt;" with prefix
		/// "Value: " and terminator "&lt;/b&gt;", it returns "abc".
		/// </summary>
		private static string ParseURL(string sURL, string sPrefix, string sTerminator)
		{
			System.Net.WebClient webC = new System.Net.WebClient();
			string s = "";
			string sRet = "";
			int nBeginning = 0;
			int nEnding = 0;
			byte[] baBuffer = null;
			System.Text.UTF8Encoding utf8Encoder = new UTF8Encoding();
			try
			{
				baBuffer = webC.DownloadData(sURL);
			}
			catch (System.Net.WebException)
			{
				// An unreachable site or an HTTP error finds no address, so GetMyIP tries the
				// next site and then falls back to the internal address.
				baBuffer = new byte[0];
			}
	        s = utf8Encoder.GetString(baBuffer);
			nBeginning = s.IndexOf(sPrefix, 0);
			if (nBeginning != -1)
			{
				nBeginning = nBeginning + sPrefix.Length;
				// The terminator search starts after the prefix, so a terminator that appears
				// earlier in the page is not matched.
				nEnding = s.IndexOf(sTerminator, nBeginning);
				if (nEnding != -1)
				{
					sRet = s.Substring(nBeginning, nEnding - nBeginning);
				}
			}
			return sRet.Trim();
		}

		/// <summary>
		/// Resolves this machine's host name and returns the first address DNS lists for it, or an
		/// empty string when the list is empty; which address comes first depends on the resolver.
		/// </summary>
		public static string GetMyInternalIP()
		{
			string sHostname;
			sHostname = System.Net.Dns.GetHostName();

			System.Net.IPHostEntry ipEntry = 
				System.Net.Dns.GetHostByName (sHostname);

			System.Net.IPAddress [] arr = ipEntry.AddressList;

			for (int i = 0; i < arr.Length; i++) 
			{
				return arr[i].ToString();
			}
			return "";
		}

		/// <summary>
		/// True when the first part is 10, when the first part is 172 and the second is from 16
		/// through 31, or when the first two parts are 192 and 168; any other four-part address
		/// gives false. Text that does not split into exactly four parts, including an empty
		/// string, throws, and a non-numeric second part after 172 makes Convert.ToInt32 throw.
		/// </summary>
		public static bool IsIPInternal(string sIP)
		{
			string[] saParts = null;
			bool bRet = true;

			saParts = DSMisc.Split(sIP, ".");
			if (saParts.Length == 4)
			{
				if ((saParts[0].Trim() == "10") ||
					((saParts[0].Trim() == "172") && (Convert.ToInt32(saParts[1].Trim()) >= 16) && (Convert.ToInt32(saParts[1].Trim()) <= 31)) ||
					((saParts[0].Trim() == "192") && (saParts[1].Trim() == "168")))
				{
					bRet = true;
				}
				else
				{
					bRet = false;
				}
			}
			else
			{
				throw new System.Exception("Invalid IP format <" + sIP + ">.");
			}
			return bRet;
		}

		/// <summary>
		/// Returns a new array of nNewLength with the old elements at the same indexes and the new
		/// slots null. nNewLength must be at least the old length, otherwise the copy runs past the
		/// new array and throws.
		/// </summary>
		public static object[] ReDim1DArray(object[] oaCurArray, long nNewLength)
		{
			object[] oaRetArray = null;
			oaRetArray = new object[nNewLength];
			for (long nCurrX = 0; nCurrX < oaCurArray.GetLength(0); nCurrX++)
			{
				oaRetArray[nCurrX] = oaCurArray[nCurrX];
			}
			return oaRetArray;
		}

		/// <summary>
		/// Same as ReDim1DArray for two dimensions: each new size must be at least the old one in
		/// that dimension, and cells beyond the old bounds start null.
		/// </summary>
		public static object[,] ReDim2DArray(object[,] oaCurArray, long nNewWidth, long nNewHeight)
		{
			object[,] oaRetArray = null;
			oaRetArray = new object[nNewWidth, nNewHeight];
			for (long nCurrX = 0; nCurrX < oaCurArray.GetLength(0); nCurrX++)
			{
				for (long nCurrY = 0; nCurrY < oaCurArray.GetLength(1); nCurrY++)
				{
					oaRetArray[nCurrX, nCurrY] = oaCurArray[nCurrX, nCurrY];
				}
			}
			return oaRetArray;
		}

		/// <summary>
		/// Returns the first registered remoting channel with the given name, cast to TcpChannel,
		/// or null when none matches; a matching channel of another kind makes the cast throw.
		/// </summary>
		public static System.Runtime.Remoting.Channels.Tcp.TcpChannel GetRegisteredChannel(string sChannelName)
		{
			System.Runtime.Remoting.Channels.IChannel[] oChannels = 
				System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels;
			for (int i = 0; i < oChannels.Length; i++)
			{
				if (oChannels[i].ChannelName == sChannelName)
				{
					return (System.Runtime.Remoting.Channels.Tcp.TcpChannel)oChannels[i];
				}
			}
			return null;
		}
		
		/// <summary>
		/// Same name search as GetRegisteredChannel but without the cast, so it works for channels
		/// of any kind.
		/// </summary>
		public static bool IsChannelRegistered(string sChannelName)
		{
			System.Runtime.Remoting.Channels.IChannel[] oChannels = 
				System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels;
			foreach (System.Runtime.Remoting.Channels.IChannel oChannel in oChannels)
			{
				if (oChannel.ChannelName == sChannelName)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Appends the message to the named file with a time stamp and no indent.
		/// </summary>
		public static void WriteToDebugFile(string sDebugFileName, string sDebugMessage)
		{
			try
			{
				WriteToDebugFile(sDebugFileName, true, true, 0, sDebugMessage);
			}
			catch (System.Exception oErr)
			{
				throw new System.Exception("IxtaLia.DSMisc.WriteToDebugFile Failed.", oErr);
			}
		}

		/// <summary>
		/// Appends with a time stamp and no indent, but only when bWriteToFile is true.
		/// </summary>
		public static void WriteToDebugFile(string sDebugFileName, bool bWriteToFile, string sDebugMessage)
		{
			try
			{
				WriteToDebugFile(sDebugFileName, bWriteToFile, true, 0, sDebugMessage);
			}
			catch (System.Exception oErr)
			{
				throw new System.Exception("IxtaLia.DSMisc.WriteToDebugFile Failed.", oErr);
			}
		}

		/// <summary>
		/// Appends with a time stamp and indents the message by nLevel tabs.
		/// </summary>
		public static void WriteToDebugFile(string sDebugFileName, bool bWriteToFile, long nLevel, string sDebugMessage)
		{
			try
			{
				WriteToDebugFile(sDebugFileName, bWriteToFile, true, nLevel, sDebugMessage);
			}
			catch (System.Exception oErr)
			{
				throw new System.Exception("IxtaLia.DSMisc.WriteToDebugFile Failed.", oErr);
			}
		}

		/// <summary>
		/// Appends one line made of an optional time stamp, then nLevel tab characters, then the
		/// message; with level 2 and stamps on, the line is the time, " - ", two tabs and the text.
		/// Every error is caught here, including the exception thrown after repeated open failures,
		/// so the overloads above never see one and the caller simply gets no log line.
		/// </summary>
		public static void WriteToDebugFile(string sDebugFileName, bool bWriteToFile, bool bAddTimeStamp, 
			long nLevel, string sDebugMessage)
		{
    		System.IO.StreamWriter DebugFile = null;
    		string sDebugFileMsg = "";
    		bool bForever = true;
    		long nTimesFailed = 0;
    		try
    		{
    			if (bWriteToFile)
    			{
					// Opening is retried at once while it fails with an IOException, such as when
					// another writer holds the file. The count check lets 21 failures pass and
					// throws on the 22nd, which ends the attempts; any other exception goes
					// straight to the outer catch.
					while (bForever == true)
					{
						try
						{
			    			DebugFile = new System.IO.StreamWriter(sDebugFileName, true);
				    		bForever = false;
						}
			    		catch (System.IO.IOException oErr)
			    		{
							if (nTimesFailed++ > 20)
							{
				    			throw new System.Exception("IxtaLia.DSMisc.WriteToDebugFile Failed.", oErr);
							}
			    		}
					}
		    		if (bAddTimeStamp)
		    		{
		    			// The hh format is the 12-hour clock with no AM or PM marker, and the
		    			// fraction shows seven digits.
		    			sDebugFileMsg = System.DateTime.Now.ToString("hh:mm:ss.fffffff") + " - ";
		    		}
		    		if (nLevel > 0)
		    		{
						for (int nCurrLevel = 0; nCurrLevel < nLevel; nCurrLevel++)
						{
							sDebugFileMsg = sDebugFileMsg + "\t";
						}
		    		}
					sDebugFileMsg = sDebugFileMsg + sDebugMessage;
					DebugFile.WriteLine(sDebugFileMsg);
					DebugFile.Close();
    			}
			}
    		catch
    		{	// Debug file logging is just so we can debug what has happened, we don't need to throw 
   				// errors in it.
			}
		}

	}
}
