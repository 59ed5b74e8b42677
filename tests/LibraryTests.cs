/*
 * Exercises engine library jobs outside the game's own path. Each test instance works in its own
 * temporary folder: the constructor creates it, and Dispose deletes it after unloading every
 * second application domain that FarEnd made. Two-sided tests start the far end (a file server,
 * pipe host or peer buoy) inside such a domain through DoCallBack, handing it settings with
 * SetData. They then drive the near end here and use WaitFor to poll for events that arrive on
 * other threads. File transfer tests share ConnectToFileServer and a TransferLog that records
 * client events in order, and presence tests share one static buoy published on first use.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using IxtaLia;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Engine library jobs the game does not call: INI files, compact serialization, script
    /// compiling, file transfer, named pipes, presence, database and debug files. The two-sided
    /// jobs run their far end in a second application domain, talking over 127.0.0.1.
    /// </summary>
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance, and xUnit builds one instance per test, so concurrent or
        /// repeated tests never write into the same folder.
        /// </summary>
        private readonly string m_sDir = Path.Combine(Path.GetTempPath(), "LibraryTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every domain FarEnd creates is listed here so that Dispose can unload it and stop the
        /// servers, pipes and channels hosted there.
        /// </summary>
        private readonly List<AppDomain> m_oDomains = new List<AppDomain>();

        public LibraryTests()
        {
            Directory.CreateDirectory(m_sDir);
        }

        public void Dispose()
        {
            // Domains are unloaded before the folder is deleted, because a far end such as the
            // file server may still hold files in that folder.
            foreach (AppDomain oDomain in m_oDomains)
                AppDomain.Unload(oDomain);
            // The delete is recursive, so the copies, logs and INI files the tests wrote go with
            // the folder.
            Directory.Delete(m_sDir, true);
        }

        private string TempFile(string sName)
        {
            return Path.Combine(m_sDir, sName);
        }

        /// <summary>A second application domain from the test's own folder, the far end of a
        /// two-sided job. Its remoting channels are its own, so calls go over the socket.</summary>
        private AppDomain FarEnd(string sName, params object[] oaNameValues)
        {
            // The new domain's base is the test assembly's folder, so DoCallBack can load this
            // class and the engine there; CodeBase is a URI, hence the conversion through
            // Uri.LocalPath.
            AppDomainSetup oSetup = new AppDomainSetup();
            oSetup.ApplicationBase = Path.GetDirectoryName(new Uri(typeof(LibraryTests).Assembly.CodeBase).LocalPath);
            AppDomain oDomain = AppDomain.CreateDomain(sName, null, oSetup);
            // Arguments come as name, value pairs: for FarEnd("FileServer", "port", 5000, "file",
            // path), i = 0 stores port as 5000 and i = 2 stores file as path.
            for (int i = 0; i < oaNameValues.Length; i += 2)
                oDomain.SetData((string)oaNameValues[i], oaNameValues[i + 1]);
            m_oDomains.Add(oDomain);
            return oDomain;
        }

        private static void WaitFor(Func<bool> oDone)
        {
            // Polls every 20 ms for at most 20 seconds, then asserts the condition once more so
            // that a timeout fails the test instead of returning quietly.
            DateTime dEnd = DateTime.Now.AddSeconds(20);
            while (!oDone() && DateTime.Now < dEnd)
                Thread.Sleep(20);
            Assert.True(oDone());
        }

        #region INI files

        [Fact]
        public void IniFileSavesClustersAndReadsBackChanges()
        {
            string sFile = TempFile("game.ini");
            DSINIFile oIni = new DSINIFile();
            // The file does not exist yet, and this one-argument open still succeeds; the next
            // test shows that passing false on a missing file throws instead.
            oIni.OpenINIFile(sFile);
            oIni.AddKey("Volume", "7");
            // A value of a single space checks that values come back untrimmed.
            oIni.AddKey("Name", " ");
            DSSortedList oAlpha = new DSSortedList();
            // Keys added to their own sorted list become cluster entry Alpha under Ship, which
            // GetClusterForKey finds on reading; the comma checks that a comma inside a value is
            // kept.
            oIni.AddKey(oAlpha, "Speed", "3,5");
            oIni.AddCluster("Ship").Add("Alpha", oAlpha);
            oIni.SaveINIFile();

            DSINIFile oRead = new DSINIFile();
            oRead.OpenINIFile(sFile, false);
            Assert.Equal("7", oRead.GetValueForKey("Volume"));
            Assert.Equal(" ", oRead.GetValueForKey("Name"));
            Assert.Equal("3,5", oRead.GetValueForKey(oRead.GetClusterForKey("Ship", "Alpha"), "Speed"));
            // Changing an existing key and saving again must rewrite the value in place, so the
            // third reader sees 9 and not the old 7.
            oRead.AddKey("Volume", "9");
            oRead.SaveINIFile();

            DSINIFile oChanged = new DSINIFile();
            oChanged.OpenINIFile(sFile, false);
            Assert.Equal("9", oChanged.GetValueForKey("Volume"));
            // The first line of the saved file must be the format header.
            Assert.Equal("IxtaLia INI v1.1", File.ReadAllLines(sFile)[0]);
        }

        [Fact]
        public void IniFileMissingThrowsOnlyWhenNotToBeCreated()
        {
            DSINIFile oIni = new DSINIFile();
            Assert.Throws<FileNotFoundException>(() => oIni.OpenINIFile(TempFile("none.ini"), false));
        }

        #endregion

        #region File helpers and key characters

        [Fact]
        public void PutFileReplacesTheFileWhichReadsBackFromTheStart()
        {
            string sFile = TempFile("notes.txt");
            DSMisc.PutFile(sFile, "first");
            // The second write replaces the file instead of appending, so both readers see only
            // "second".
            DSMisc.PutFile(sFile, "second");

            Assert.Equal("second", DSMisc.GetFile(sFile));
            // The memory stream reads back the whole text, so it is positioned at its start.
            Assert.Equal("second", new StreamReader(DSMisc.GetMemStreamFromFile(sFile)).ReadToEnd());
            // The folder "none" does not exist, so the write throws an IOException or a subclass
            // of it.
            Assert.ThrowsAny<IOException>(() => DSMisc.PutFile(TempFile("none/notes.txt"), "lost"));
        }

        [Fact]
        public void CancelledOpenFileDialogChoosesNoFile()
        {
            // A Windows Forms timer ticks through the message loop that the modal dialog runs, so
            // the handler can reach the dialog while OpenFile is blocked in it.
            System.Windows.Forms.Timer oTimer = new System.Windows.Forms.Timer();
            oTimer.Interval = 100;
            // The user cancels the open dialog once it shows.
            oTimer.Tick += (s, e) =>
            {
                foreach (System.Windows.Forms.Form oForm in System.Windows.Forms.Application.OpenForms)
                {
                    if (oForm.Modal)
                    {
                        oForm.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        break;
                    }
                }
            };
            oTimer.Start();

            string sChosen = DSMisc.OpenFile("Maps|*.map", "level1.map", m_sDir, "Open map");
            // The timer is disposed once the dialog has returned, so it stops closing later forms.
            oTimer.Dispose();

            Assert.Equal("", sChosen);
        }

        [Fact]
        public void SemiColonKeyTypesASemicolonAndWithShiftAColon()
        {
            // The state array is indexed by Key value; with every entry false, no modifier is
            // held.
            bool[] baState = new bool[256];
            Assert.Equal(";", DSMisc.KeyToChar(Key.SemiColon, baState, false, false));

            // Only the LeftShift entry changes between the two calls, so the colon comes from
            // Shift alone.
            baState[(int)Key.LeftShift] = true;
            Assert.Equal(":", DSMisc.KeyToChar(Key.SemiColon, baState, false, false));
        }

        #endregion

        #region Compact serialization

        [Fact]
        public void SerializedValuesReadBackWithTheirVersion()
        {
            // Values are stored by index; index 6 is left empty so that GetTypeEnum can report
            // NotSet, and SetList must create list 7 before items are added to it.
            DSSerialize oOut = new DSSerialize();
            oOut.Set(0, 123456789012L);
            oOut.Set(1, 42);
            oOut.Set(2, 2.5);
            oOut.Set(3, 1.25f);
            oOut.Set(4, "Marines");
            oOut.Set(5, true);
            oOut.SetList(7);
            oOut.SetListItem(7, 3);
            oOut.SetListItem(7, "x");

            DSSerialize oIn = new DSSerialize();
            int nVersion = 0;
            // Serialize(5) embeds version 5, and DeSerialize hands it back through the ref
            // argument.
            oIn.DeSerialize(oOut.Serialize(5), ref nVersion);

            Assert.Equal(5, nVersion);
            Assert.Equal(123456789012L, oIn.GetLong(0));
            Assert.Equal(42, oIn.GetInt(1));
            Assert.Equal(2.5, oIn.GetDouble(2));
            Assert.Equal(1.25f, oIn.GetFloat(3));
            Assert.Equal("Marines", oIn.GetString(4));
            Assert.True(oIn.GetBool(5));
            Assert.Equal(enumType.NotSet, oIn.GetTypeEnum(6));
            // List items keep their own types: the int 3 and the string "x".
            Assert.Equal(new object[] { 3, "x" }, oIn.GetList(7).ToArray());
        }

        [Fact]
        public void SerializedNegativeNumbersKeepTheirValue()
        {
            DSSerialize oOut = new DSSerialize();
            oOut.Set(0, -5);
            oOut.Set(1, -7L);
            oOut.Set(2, -3.25);
            oOut.Set(3, -3.25f);

            // This constructor deserializes its argument directly, and the no-argument Serialize
            // is used here.
            DSSerialize oIn = new DSSerialize(oOut.Serialize());

            Assert.Equal(-5, oIn.GetInt(0));
            Assert.Equal(-7L, oIn.GetLong(1));
            Assert.Equal(-3.25, oIn.GetDouble(2));
            Assert.Equal(-3.25f, oIn.GetFloat(3));
        }

        [Fact]
        public void InternalBitArrayKeepsTheLastBitUsed()
        {
            // The array starts empty; setting bit 2 grows it to exactly three bits, indexes 0 to
            // 2.
            DSBitArray oBits = new DSBitArray(0);
            oBits.Set(2, true);

            BitArray oInternal = oBits.GetInternalBitArray();

            Assert.Equal(3, oInternal.Length);
            Assert.True(oInternal[2]);
        }

        [Fact]
        public void SortedListWithAKeyOnlyEntrySerializes()
        {
            DSSortedList oList = new DSSortedList();
            // A key added without a value must survive serialization as a present key whose value
            // is null.
            oList.Add("Alpha");
            oList.Add("Beta", 12);

            DSSortedList oRead = new DSSortedList();
            oRead.DeSerialize(oList.Serialize());

            Assert.True(oRead.ContainsKey("Alpha"));
            Assert.Null(oRead.GetByKey("Alpha"));
            Assert.Equal(12, oRead.GetByKey("Beta"));
        }

        #endregion

        #region Script compiling

        [Fact]
        public void CSharpScriptCompilesAndItsMethodsRun()
        {
            DSCompiler oCompiler = new DSCompiler(DSCompiler.Languages.CSharp);
            CompilerErrorCollection oErrors = null;
            // The instance method Add appends its number, and the static AddCount appends the
            // list's current count.
            string sCode = "namespace Scripts { public class Tally {" +
                " public void Add(System.Collections.ArrayList a, int n) { a.Add(n); }" +
                " public static void AddCount(System.Collections.ArrayList a) { a.Add(a.Count); } } }";

            Assert.True(oCompiler.Compile("tally", sCode, ref oErrors));
            object oTally = oCompiler.GetClassInstance("tally", "Scripts.Tally");
            ArrayList oSeen = new ArrayList();
            // Trace: Add appends 7, giving [7]; AddCount sees count 1, giving [7, 1]; Execute with
            // a null instance calls the same static method, which sees count 2, giving [7, 1, 2].
            oCompiler.ExecuteMethod("tally", oTally, "Add", new object[] { oSeen, 7 });
            oCompiler.ExecuteStaticMethod("tally", "Scripts.Tally", "AddCount", new object[] { oSeen });
            oCompiler.Execute("tally", null, "Scripts.Tally", "AddCount", new object[] { oSeen });

            Assert.Equal(new object[] { 7, 1, 2 }, oSeen.ToArray());
        }

        [Fact]
        public void ScriptCompiledWithoutAKeyRuns()
        {
            DSCompiler oCompiler = new DSCompiler(DSCompiler.Languages.CSharp);
            CompilerErrorCollection oErrors = null;
            ArrayList oSeen = new ArrayList();

            // Compiled without a key, the class is then found by its type name alone; AddCount
            // appends 0 to the empty list.
            Assert.True(oCompiler.Compile("public class Tally { public static void AddCount(System.Collections.ArrayList a) { a.Add(a.Count); } }", ref oErrors));
            oCompiler.ExecuteStaticMethod("Tally", "AddCount", new object[] { oSeen });

            Assert.Equal(new object[] { 0 }, oSeen.ToArray());
        }

        [Fact]
        public void VBScriptReachesTheCompileErrorPath()
        {
            DSCompiler oCompiler = new DSCompiler(DSCompiler.Languages.VB);
            CompilerErrorCollection oErrors = null;

            // Record.Exception captures the throw instead of failing the test; Compile wraps the
            // failure in an exception named after itself, and the inner exception carries the
            // compiler's message.
            Exception oEx = Record.Exception(() => oCompiler.Compile("tally", "Public Class Tally\nEnd Class", ref oErrors));

            Assert.Equal("IxtaLia.DSCompiler.Compile", oEx.Message);
            Assert.Contains("vbnc", oEx.InnerException.Message);
        }

        [Fact]
        public void JScriptCompileErrorsBecomeAnException()
        {
            DSCompiler oCompiler = new DSCompiler(DSCompiler.Languages.JScript);
            CompilerErrorCollection oErrors = null;

            // JScript compiling returns false and fills oErrors; ConvertCompileErrorsToExceptions
            // then folds that collection into one exception whose message holds the error text.
            Assert.False(oCompiler.Compile("var n = 1;", ref oErrors));
            Exception oEx = DSCompiler.ConvertCompileErrorsToExceptions(oErrors);

            Assert.Contains("Error", oEx.Message);
            Assert.Contains("No JScript compiler", oEx.Message);
        }

        #endregion

        #region File transfer

        /// <summary>
        /// Runs inside the far domain: it reads the port and file from that domain's data, and it
        /// stores the started server there under "server" so that a test can stop hosting through
        /// it.
        /// </summary>
        private static void HostFileServer()
        {
            AppDomain oMe = AppDomain.CurrentDomain;
            DSFileServer oServer = new DSFileServer();
            oServer.StartFileServer("127.0.0.1", (int)oMe.GetData("port"));
            oServer.HostFile((string)oMe.GetData("file"), "level", "A level");
            oMe.SetData("server", oServer);
        }

        private class TransferLog
        {
            /// <summary>
            /// Events may arrive on transfer threads, so Add and Has lock the list; tests read it
            /// directly only after WaitFor has seen the last event.
            /// </summary>
            public readonly List<string> m_oEvents = new List<string>();
            public string m_sError = null;

            public TransferLog(DSFileClient oClient)
            {
                oClient.FileTransferStarted += (s, e) => Add("Started");
                oClient.FileTransferUpdate += (s, e) => Add("Update");
                oClient.FileTransferCompleted += (s, e) => Add("Completed");
                // The error text is kept before the event is recorded, so once Has("Failed") is
                // true, m_sError is already set.
                oClient.FileTransferFailed += (s, e) => { m_sError = ((DSFileTransferErrorEventArgs)e).Error; Add("Failed"); };
            }

            public void Add(string sEvent)
            {
                lock (m_oEvents)
                    m_oEvents.Add(sEvent);
            }

            public bool Has(string sEvent)
            {
                lock (m_oEvents)
                    return m_oEvents.Contains(sEvent);
            }
        }

        private DSFileClient ConnectToFileServer(out TransferLog oLog, out byte[] baFile)
        {
            // 3000 bytes from a Random seeded with 1 give the same content on every run, and the
            // file is written before the far end starts hosting it.
            int nPort = TestSupport.FreePort();
            baFile = new byte[3000];
            new Random(1).NextBytes(baFile);
            File.WriteAllBytes(TempFile("level.dat"), baFile);
            FarEnd("FileServer", "port", nPort, "file", TempFile("level.dat")).DoCallBack(HostFileServer);

            DSFileClient oClient = new DSFileClient();
            oLog = new TransferLog(oClient);
            oClient.ConnectToFileServer("127.0.0.1", nPort);
            return oClient;
        }

        [Fact]
        public void FileClientListsAndDownloadsAFileInChunks()
        {
            TransferLog oLog;
            byte[] baFile;
            DSFileClient oClient = ConnectToFileServer(out oLog, out baFile);
            try
            {
                ArrayList oFiles = oClient.GetFileList();
                Assert.Equal("level", ((DSSharedFile)oFiles[0]).UniqueFileName);
                Assert.Equal(3000L, ((DSSharedFile)oFiles[0]).FileSize);

                oClient.StartFileTransfer("level", TempFile("copy.dat"));
                WaitFor(() => oLog.Has("Completed"));

                // The exact order Started, two Updates, Completed is checked, along with a
                // byte-for-byte copy.
                Assert.Equal(new[] { "Started", "Update", "Update", "Completed" }, oLog.m_oEvents);
                Assert.Equal(baFile, File.ReadAllBytes(TempFile("copy.dat")));
                // A finished transfer no longer appears among the file's transfers in progress.
                Assert.Empty(((DSSharedFile)oClient.GetFileList()[0]).TransfersInProgress);
            }
            finally { oClient.Dispose(); }
        }

        [Fact]
        public void ChunksThatCannotBeWrittenFailTheTransfer()
        {
            TransferLog oLog;
            byte[] baFile;
            DSFileClient oClient = ConnectToFileServer(out oLog, out baFile);
            try
            {
                oClient.StartFileTransfer("level", "/dev/full");   // every write fails: the disk is full
                WaitFor(() => oLog.Has("Failed"));

                Assert.Equal(new[] { "Started", "Update", "Update", "Failed" }, oLog.m_oEvents);
            }
            finally { oClient.Dispose(); }
        }

        [Fact]
        public void FileNoLongerServedFailsTheTransfer()
        {
            TransferLog oLog;
            byte[] baFile;
            DSFileClient oClient = ConnectToFileServer(out oLog, out baFile);
            try
            {
                DSFileServer oServer = (DSFileServer)m_oDomains[0].GetData("server");
                // Hosting stops at the first Update, so the next request for the file fails and
                // only one Update is logged before Failed.
                oClient.FileTransferUpdate += (s, e) => oServer.StopHostingFile("level");

                oClient.StartFileTransfer("level", TempFile("copy.dat"));
                WaitFor(() => oLog.Has("Failed"));

                Assert.Equal(new[] { "Started", "Update", "Failed" }, oLog.m_oEvents);
                // The failure text names the file in angle brackets and says it is no longer
                // served.
                Assert.Contains("<level> but that file is not currently being served", oLog.m_sError);
            }
            finally { oClient.Dispose(); }
        }

        #endregion

        #region Named pipes

        private static void HostOnPipe()
        {
            // Hosts a plain string under the pipe name that the test passed in through the
            // domain's data.
            new DSNamedPipe().SetPipe((string)AppDomain.CurrentDomain.GetData("pipe"), (object)"level data");
        }

        [Fact]
        public void ObjectHostedOnANamedPipeIsFetchedByAnother()
        {
            // A GUID in the pipe name keeps concurrent runs from sharing a pipe.
            string sPipe = "LibraryTests" + Guid.NewGuid().ToString("N");
            FarEnd("PipeHost", "pipe", sPipe).DoCallBack(HostOnPipe);

            object oFetched = new DSNamedPipe().GetPipe(sPipe, typeof(string));
            File.Delete(Path.Combine(Path.GetTempPath(), sPipe)); // the socket Mono's IpcChannel leaves

            Assert.Equal("level data", oFetched);
        }

        /// <summary>
        /// Derives from MarshalByRefObject, so instances cross domains as proxies instead of
        /// copies.
        /// </summary>
        public class PipeHosted : MarshalByRefObject { }

        /// <summary>A remotable type that derives from the remotable base class through another.</summary>
        public class PipeLevel : PipeHosted
        {
            private object m_oLevel = "level data";
            public object Level { get { return m_oLevel; } set { m_oLevel = value; } }
        }

        private static void HostRemotableOnPipe()
        {
            new DSNamedPipe().SetPipe((string)AppDomain.CurrentDomain.GetData("pipe"), new PipeLevel());
        }

        [Fact]
        public void RemotableObjectOnANamedPipeIsFetchedAsItsProxyAndTakesNoObjectReference()
        {
            string sPipe = "LibraryTests" + Guid.NewGuid().ToString("N");
            FarEnd("PipeHost", "pipe", sPipe).DoCallBack(HostRemotableOnPipe);

            PipeLevel oFetched = (PipeLevel)new DSNamedPipe().GetPipe(sPipe, typeof(PipeLevel));
            Assert.NotNull(oFetched);
            Assert.Equal("level data", oFetched.Level);
            // Passing a PipeHosted, itself a remotable object, back through the proxy throws;
            // afterwards the property still reads the hosted string.
            Assert.ThrowsAny<Exception>(() => oFetched.Level = new PipeHosted());
            File.Delete(Path.Combine(Path.GetTempPath(), sPipe));

            Assert.Equal("level data", oFetched.Level);
        }

        #endregion

        #region Presence

        private static User NewUser(string sName, int nPort)
        {
            User oUser = new User();
            oUser.Name = sName;
            // The GUID is set to the name, so a user can be looked up by either of them.
            oUser.GUID = sName;
            oUser.IP = "127.0.0.1";
            oUser.Port = nPort;
            return oUser;
        }

        /// <summary>Publishes a buoy whose known users are its own user, as a caller must.</summary>
        private static IdentificationBuoy PublishBuoy(string sName, int nPort)
        {
            Hashtable oProperties = new Hashtable();
            oProperties["port"] = nPort;
            oProperties["name"] = "Buoy " + sName;
            // Each buoy's channel gets its own name from the user, because two channels registered
            // in one domain under the same name conflict.
            ChannelServices.RegisterChannel(new TcpChannel(oProperties, null, new BinaryServerFormatterSinkProvider()), false);
            IdentificationBuoy oBuoy = new IdentificationBuoy();
            oBuoy.MyUser = NewUser(sName, nPort);
            oBuoy.AddUser(oBuoy.MyUser);
            RemotingServices.Marshal(oBuoy, "IdentificationBuoy");
            return oBuoy;
        }

        private static void PublishPeerBuoy()
        {
            PublishBuoy("Bob", (int)AppDomain.CurrentDomain.GetData("port"));
        }

        /// <summary>
        /// Static, so that all presence tests in this domain share one published buoy and one
        /// channel; the URI is fixed, so a second buoy could not be published here.
        /// </summary>
        private static IdentificationBuoy m_oMyBuoy = null;

        private static IdentificationBuoy MyBuoy()
        {
            if (m_oMyBuoy == null)
                m_oMyBuoy = PublishBuoy("Ann", TestSupport.FreePort());
            return m_oMyBuoy;
        }

        [Fact]
        public void BuoysExchangeTheirUserLists()
        {
            int nPeerPort = TestSupport.FreePort();
            FarEnd("PeerBuoy", "port", nPeerPort).DoCallBack(PublishPeerBuoy);
            User oBob = NewUser("Bob", nPeerPort);

            // The update thread contacts the peer at oBob's address and port, and UpdateDone
            // signals that it has finished.
            IDBuoyUpdateThread oUpdate = new IDBuoyUpdateThread(MyBuoy(), oBob);
            WaitFor(() => oUpdate.UpdateDone);

            Assert.True(oUpdate.ConnectedSuccessfully);
            Assert.Equal(enumStatus.Online, oBob.Status);
            // After the exchange, each buoy holds the other's user among its pending users.
            Assert.Equal("Bob", ((User)MyBuoy().PendingUsers.GetByKey("Bob")).Name);
            IdentificationBuoy oPeer = (IdentificationBuoy)Activator.GetObject(typeof(IdentificationBuoy),
                "tcp://127.0.0.1:" + nPeerPort + "/IdentificationBuoy");
            Assert.Equal("Ann", ((User)oPeer.PendingUsers.GetByKey("Ann")).Name);
        }

        [Fact]
        public void UnreachablePeerIsMarkedOffline()
        {
            // A free port with nothing listening on it, so the connection attempt fails.
            User oGone = NewUser("Gone", TestSupport.FreePort());

            IDBuoyUpdateThread oUpdate = new IDBuoyUpdateThread(MyBuoy(), oGone);
            WaitFor(() => oUpdate.UpdateDone);

            Assert.False(oUpdate.ConnectedSuccessfully);
            Assert.Equal(enumStatus.Offline, oGone.Status);
        }

        #endregion

        #region Database

        [Fact]
        public void OpenDBWithoutAJetProviderReturnsFalseAndTheProcessLives()
        {
            Assert.False(new DB().OpenDB(TempFile("game.mdb")));

            // Forcing a collection and running finalizers here means any finalizer trouble in DB
            // shows up during this test and not during a later one.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion

        #region Debug files

        /// <summary>
        /// Pattern for the time stamp, hh:mm:ss with seven fractional digits, followed by " - ".
        /// </summary>
        private const string m_cTIME = @"\d\d:\d\d:\d\d\.\d{7} - ";

        [Fact]
        public void DebugFileOverloadsWriteTheirLines()
        {
            string sFile = TempFile("debug.log");

            // Trace: the plain overload writes a stamped line; false writes nothing; true with 2
            // stamps and indents two tabs; true, false with 1 writes one tab and no stamp, giving
            // three lines.
            DSMisc.WriteToDebugFile(sFile, "one");
            DSMisc.WriteToDebugFile(sFile, false, "skipped");
            DSMisc.WriteToDebugFile(sFile, true, 2, "two");
            DSMisc.WriteToDebugFile(sFile, true, false, 1, "three");

            string[] saLines = File.ReadAllLines(sFile);
            Assert.Equal(3, saLines.Length);
            Assert.Matches("^" + m_cTIME + "one$", saLines[0]);
            Assert.Matches("^" + m_cTIME + "\t\ttwo$", saLines[1]);
            Assert.Equal("\tthree", saLines[2]);
        }

        [Fact]
        public void MemoryDebugFileDumpsTheLastTenThousandLinesOldestFirst()
        {
            string sFile = TempFile("memory.log");
            DSMemoryDebugFile oMemory = new DSMemoryDebugFile();

            // 10002 lines go into a buffer of 10000, so m0 and m1 drop out and the dump runs from
            // m2 to m10001.
            for (int i = 0; i < 10002; i++)
                oMemory.WriteToDebugFile(true, false, 0, "m" + i);
            oMemory.DumpToFile(sFile);

            string[] saLines = File.ReadAllLines(sFile);
            Assert.Equal(10000, saLines.Length);
            Assert.Equal("m2", saLines[0]);
            Assert.Equal("m10001", saLines[9999]);
        }

        [Fact]
        public void DebugFileThreadWritesItsLine()
        {
            string sFile = TempFile("thread.log");

            // The constructor alone starts the write on another thread; the wait checks the file's
            // ending, because the file can exist before the line is in it.
            new WriteToDebugFileThreadManager(sFile, true, true, 1, "threaded");
            WaitFor(() => File.Exists(sFile) && File.ReadAllText(sFile).EndsWith("threaded" + Environment.NewLine));

            Assert.Matches("^" + m_cTIME + "\tthreaded$", File.ReadAllLines(sFile)[0]);
        }

        #endregion
    }
}
