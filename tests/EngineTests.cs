/*
 * Runs the engine on a real WinForm and checks its frame loop, its time keeping, the device state
 * it leaves for handlers, and its mesh, particle, GOB-file and sound helpers. EngineForm builds a
 * 2D DSGameEngine after resetting the resource manager, logs each engine event by name and records
 * every FrameMove's AppTime, then closes itself after m_nFramesToRun frames, which is what lets
 * Run return. Tests of the loop call Run; the rest only take the form's engine or device. Tables,
 * meshes and sounds go into the global DSResourceManager and are read back from it by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        private class EngineForm : DSWinForm
        {
            public DSGameEngine m_oEngine;
            public List<string> m_oEvents = new List<string>();
            public List<double> m_oAppTimes = new List<double>();
            /// <summary>
            /// Frames counted by OnFrameMove; the form closes on the frame that brings the count to
            /// this value, so the FrameMove lists end with exactly this many entries.
            /// </summary>
            public int m_nFramesToRun = 4;

            public EngineForm()
            {
                // Called before the engine is made, so the engine is built against the reset
                // resource manager.
                TestSupport.FreshResourceManager();
                m_oEngine = new DSGameEngine(this, RenderMode.TwoD, false);
                m_oEngine.OneTimeSceneInitialization += (s, e) => m_oEvents.Add("Init");
                m_oEngine.SetDeviceStates += (s, e) => m_oEvents.Add("States");
                m_oEngine.Render2DBeforeForms += (s, e) => m_oEvents.Add("2DBefore");
                m_oEngine.Render2DAfterForms += (s, e) => m_oEvents.Add("2DAfter");
                m_oEngine.Render3D += (s, e) => m_oEvents.Add("3D");
                m_oEngine.FrameMove += OnFrameMove;
            }

            private void OnFrameMove(object sender, EventArgs e)
            {
                m_oEvents.Add("Move");
                m_oAppTimes.Add(((DSGameEngineArgs)e).AppTime);
                // Close ends the engine's Run; the test is for equality, so a count already past
                // m_nFramesToRun never closes the form, and the value must be set before Run.
                if (m_oAppTimes.Count == m_nFramesToRun)
                    Close();
            }
        }

        [Fact]
        public void EngineOnWinFormRunsFramesUntilTheFormCloses()
        {
            EngineForm oForm = new EngineForm();

            oForm.m_oEngine.Run();

            // The first frame raises Init and States once, then 2DBefore, 2DAfter, 3D and Move in
            // that order; the seventh entry is 2DBefore again, so the second frame starts without
            // Init or States.
            Assert.Equal(new[] { "Init", "States", "2DBefore", "2DAfter", "3D", "Move", "2DBefore" }, oForm.m_oEvents.GetRange(0, 7));
            Assert.Equal(4, oForm.m_oAppTimes.Count);
            // AppTime rises strictly from frame to frame.
            for (int i = 1; i < 4; i++)
                Assert.True(oForm.m_oAppTimes[i] > oForm.m_oAppTimes[i - 1]);
        }

        [Fact]
        public void FrameCapAdvancesAppTimeWithTheClock()
        {
            EngineForm oForm = new EngineForm();
            Stopwatch oClock = Stopwatch.StartNew();
            List<double> oClockTimes = new List<double>();
            oForm.m_nFramesToRun = 60;
            oForm.m_oEngine.MaxFPS = 20;
            // Added after the form's own handler, so it runs on the same frames and entry i of
            // both lists belongs to frame i.
            oForm.m_oEngine.FrameMove += (s, e) => oClockTimes.Add(oClock.Elapsed.TotalSeconds);

            oForm.m_oEngine.Run();

            // A ratio within the one run, over the same frames: no absolute time on a noisy machine.
            int nLast = oForm.m_nFramesToRun - 1;
            // The ratio of app time to stopwatch time between the first and the 60th frame, about
            // 59 frames or near 3 s at 20 FPS; app times spanning 2.95 s over 3.0 s of clock give
            // 0.98, inside the bounds.
            double dRatio = (oForm.m_oAppTimes[nLast] - oForm.m_oAppTimes[0]) / (oClockTimes[nLast] - oClockTimes[0]);
            Assert.InRange(dRatio, 0.8, 1.25);
        }

        [Fact]
        public void EngineFrameLeaves3DHandlersTheirProjectionAndDepthRange()
        {
            EngineForm oForm = new EngineForm();
            DSGameEngine oEngine = oForm.m_oEngine;
            Matrix oProjection = Matrix.PerspectiveFovLH(1f, 1.3f, 1f, 1000f);
            List<Matrix> oProjections = new List<Matrix>();
            List<Viewport> oViewports = new List<Viewport>();
            // A sphere mesh, registered in the global resource manager under a name, is set as the
            // engine's sky box by that name.
            DSMesh oSky = new DSMesh(oEngine.Direct3DDevice);
            oSky.CreateMeshSphere(50);
            DSResourceManager.GetGlobalInstance().LoadMesh("EngineTests Sky", oSky);
            oEngine.SetSkyBox("EngineTests Sky");
            // The projection is set in SetDeviceStates and read back from the device inside
            // Render3D, together with the viewport.
            oEngine.SetDeviceStates += (s, e) => oEngine.Direct3DDevice.Transform.Projection = oProjection;
            oEngine.Render3D += (s, e) => { oProjections.Add(oEngine.Direct3DDevice.Transform.Projection); oViewports.Add(oEngine.Direct3DDevice.Viewport); };
            // The client area shrinks, so the back buffer's viewport no longer matches it.
            oForm.ClientSize = new Size(oForm.ClientSize.Width - 40, oForm.ClientSize.Height - 30);

            oEngine.Run();

            // With a sky box set and the client area shrunk, the first Render3D still sees the
            // projection from SetDeviceStates, a viewport as wide as the new client area and a
            // MaxZ of 1.
            Assert.Equal(oProjection, oProjections[0]);
            Assert.Equal(oForm.ClientSize.Width, oViewports[0].Width);
            Assert.Equal(1f, oViewports[0].MaxZ);
        }

        [Fact]
        public void RenderVertexBufferDrawsABufferWithNoTexture()
        {
            // The form is never shown or run; only its engine and device are used.
            DSGameEngine oEngine = new EngineForm().m_oEngine;
            VertexBuffer oBuffer = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured), 4, oEngine.Direct3DDevice, Usage.WriteOnly, CustomVertex.PositionColoredTextured.Format, Pool.Default);

            oEngine.RenderVertexBuffer(oBuffer, Matrix.Translation(1f, 2f, 3f));

            // After drawing a buffer with a translation, the device's world transform is back to
            // identity.
            Assert.Equal(Matrix.Identity, oEngine.Direct3DDevice.Transform.World);
        }

        [Fact]
        public void MeshLoadedAfterTextDrawsWithTheModelsMaterials()
        {
            DSGameEngine oEngine = new EngineForm().m_oEngine;
            DSMesh oMesh = new DSMesh(oEngine.Direct3DDevice);
            string sModel = Path.GetTempFileName();     // the stand-in reads a model with no materials
            // Text first, then a model loaded into the same mesh; after Render the device holds
            // the default Material, so the red text's material does not stay on the device.
            oMesh.CreateMeshText("Hi", 12, Color.Red);

            oMesh.Load(sModel);
            oMesh.Render();
            File.Delete(sModel);

            Assert.Equal(new Material(), oEngine.Direct3DDevice.Material);
        }

        private class ParticleCatcher : DSParticleManager
        {
            public List<DSParticle> m_oParticles = new List<DSParticle>();

            public ParticleCatcher(Device oDevice) : base(oDevice, 10, 100) { }

            /// <summary>
            /// Each new particle is kept in m_oParticles for the test to read.
            /// </summary>
            public override void CreateNewParticle(DSParticle oParticle) { m_oParticles.Add(oParticle); }
        }

        [Fact]
        public void ParticlesThatNeverExpireKeepTheirEmitColour()
        {
            ParticleCatcher oManager = new ParticleCatcher(new EngineForm().m_oEngine.Direct3DDevice);
            oManager.NumParticlesToEmit = 10;
            // A lifetime of 0 marks particles that never expire.
            oManager.ParticleLifeTimeInSeconds = 0;

            oManager.Advance(0.1);
            oManager.Advance(0.5);

            // Over two advances totalling 0.6 s, the first particle's fade progression stays at
            // 1.0.
            Assert.Equal(1.0, oManager.m_oParticles[0].m_dFadeProgression);
        }

        [Fact]
        public void SavedGobLoadsBackWithTablesTexturesAndSounds()
        {
            string sFile = Path.GetTempFileName();
            MemoryStream oPng = new MemoryStream();
            // A blank 20 by 10 PNG held in memory serves as the texture file.
            new Bitmap(20, 10).Save(oPng, System.Drawing.Imaging.ImageFormat.Png);
            byte[] baWav = Wav();

            DSGobTable oData = new DSGobTable();
            oData.TableName = "EngineTests Stats";
            oData.TableType = enumTableType.DataTable;
            oData.AddColumn("BldKey", typeof(long));
            oData.AddColumn("Name");
            // SetData takes a column name and a row index; rows 0 and 1 come into being as they
            // are written.
            oData.SetData("BldKey", 0, 3L);
            oData.SetData("Name", 0, "Wall");
            oData.SetData("BldKey", 1, 7L);
            oData.SetData("Name", 1, "Tower");
            DSGobTable oTex = new DSGobTable();
            oTex.TableName = "EngineTests Tex";
            // Read back below as the loaded texture's m_nRealPicLeft.
            oTex.RealPic_Left = 2;
            oTex.AddFile(oPng);
            DSGobTable oSnd = new DSGobTable();
            oSnd.TableName = "EngineTests Snd";
            oSnd.TableType = enumTableType.Sound;
            oSnd.SecondsBetweenPlays = 60;
            oSnd.AddFile(new MemoryStream(baWav));
            DSGobTable oBorder = new DSGobTable();
            oBorder.TableName = "EngineTests Border";
            oBorder.TableType = enumTableType.Border;
            oBorder.BorderFillStretch = true;
            DSGobFile oOut = new DSGobFile();
            oOut.AddTable(oData);
            oOut.AddTable(oTex);
            oOut.AddTable(oSnd);
            oOut.AddTable(oBorder);
            // Written to disk, read into a new DSGobFile, handed to the global resource manager,
            // and the file deleted before any check, so every value below comes from what was
            // loaded.
            oOut.Save(sFile);

            DSGobFile oGob = new DSGobFile(sFile);
            DSResourceManager.GetGlobalInstance().LoadGob(oGob);
            File.Delete(sFile);

            // Finds the Name in the row whose BldKey is 7L; the other overload reads row 0
            // directly.
            Assert.Equal("Tower", oGob.FindValue("EngineTests Stats", "Name", 7L, "BldKey", true));
            Assert.Equal("Wall", oGob.FindValue("EngineTests Stats", 0, "Name"));
            Assert.Null(oGob.GetTable("EngineTests None"));
            // The resource manager hands back the very table object of the loaded file, not a
            // copy.
            Assert.Same(oGob.GetTable("EngineTests Stats"), DSResourceManager.GetGlobalInstance().GetGobTable("EngineTests Stats"));
            Assert.Equal(2, DSResourceManager.GetGlobalInstance().GetLoadedTexture("EngineTests Tex").m_nRealPicLeft);
            // The loaded sound keeps the whole WAV, 52 bytes, header included.
            Assert.Equal(baWav.Length, DSResourceManager.GetGlobalInstance().GetLoadedSound("EngineTests Snd").oStream.Length);
            Assert.True(oGob.GetTable("EngineTests Border").BorderFillStretch);

            // The sound plays once, then the 60 s gap blocks a second play.
            DSSoundWrapper oSound = new DSSoundWrapper(new System.Windows.Forms.Form());
            Assert.Equal(0, oSound.PlaySound("EngineTests Snd"));
            Assert.Equal(-1, oSound.PlaySound("EngineTests Snd"));
        }

        [Fact]
        public void GobTableSetDataAddsTheRowItNames()
        {
            DSGobTable oTable = new DSGobTable();
            oTable.AddColumn("Name");

            oTable.SetData("Name", 0, "a");
            oTable.SetData("Name", 2, "c");

            // Setting row 2 of a table with no rows adds rows 0 to 2; row 1, never set, holds
            // DBNull.Value.
            Assert.Equal(3, oTable.RowCount);
            Assert.Equal("a", oTable.GetData("Name", 0));
            Assert.Equal(DBNull.Value, oTable.GetData("Name", 1));
            Assert.Equal("c", oTable.GetData("Name", 2));
        }

        [Fact]
        public void GobTableReadsTheDataTableGivenToIt()
        {
            DSGobTable oTable = new DSGobTable();
            oTable.AddColumn("Name");
            oTable.SetData("Name", 0, "old");
            System.Data.DataTable oData = new System.Data.DataTable();
            oData.Columns.Add("Name");
            oData.Rows.Add("a");
            oData.Rows.Add("b");

            oTable.DataTable = oData;

            // After the assignment the table reads the new DataTable's rows: row 0 is "a", so the
            // earlier "old" value is no longer there.
            Assert.Equal("a", oTable.GetData("Name", 0));
            Assert.Equal("b", oTable.FindValue(1, "Name"));
        }

        private static byte[] Wav()
        {
            MemoryStream oStream = new MemoryStream();
            BinaryWriter oWriter = new BinaryWriter(oStream);
            // A minimal PCM WAV in RIFF layout; each char is written as one byte, and the RIFF
            // size 36 + 8 = 44 is the total of 52 bytes less the 8 taken by "RIFF" and this field.
            oWriter.Write(new[] { 'R', 'I', 'F', 'F' }); oWriter.Write(36 + 8);
            oWriter.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' }); oWriter.Write(16);
            // Format 1 (PCM), one channel, 8000 samples a second and 16000 bytes a second, which
            // is 8000 times the 2-byte block below.
            oWriter.Write((short)1); oWriter.Write((short)1); oWriter.Write(8000); oWriter.Write(16000);
            // Block align of 2 bytes and 16 bits per sample.
            oWriter.Write((short)2); oWriter.Write((short)16);
            // The data chunk: 8 zero bytes, four silent 16-bit samples.
            oWriter.Write(new[] { 'd', 'a', 't', 'a' }); oWriter.Write(8); oWriter.Write(new byte[8]);
            return oStream.ToArray();
        }
    }
}
