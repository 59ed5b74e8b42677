// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX.Direct3D) and its D3DX types (Sprite, Font, Mesh,
// TextureLoader): a renderer that keeps what is set on it and draws nothing. Textures and surfaces read the
// image with System.Drawing for their real size; Font measures text with System.Drawing; vertex buffers keep
// a managed array. Written from the project's call sites; only the members the project calls.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum MultiSampleType { None = 0 }
    public enum SwapEffect { Discard = 1 }
    public enum DepthFormat { D16 = 80 }
    [Flags] public enum PresentFlag { None = 0 }
    public enum Format { X8R8G8B8 = 22, A8B8G8R8 = 32 }
    [Flags] public enum PresentInterval { Immediate = unchecked((int)0x80000000) }
    public enum DeviceType { Hardware = 1 }
    [Flags] public enum CreateFlags { HardwareVertexProcessing = 0x40 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    public enum TransformType { View = 2, Projection = 3, World = 256 }
    public enum PrimitiveType { PointList = 1, LineStrip = 3, TriangleStrip = 5 }
    [Flags] public enum VertexFormats { Position = 0x2, Normal = 0x10, Diffuse = 0x40, Texture1 = 0x100 }
    [Flags] public enum Usage { WriteOnly = 0x8, Points = 0x40, Dynamic = 0x200 }
    public enum Pool { Default = 0, Managed = 1 }
    [Flags] public enum LockFlags { None = 0, NoOverwrite = 0x1000, Discard = 0x2000 }
    [Flags] public enum Filter { None = 1 }
    [Flags] public enum MeshFlags { SystemMemory = 0x110 }
    public enum Blend { One = 2 }
    public enum FontWeight { Normal = 400, Bold = 700 }
    public enum CharacterSet { Default = 1 }
    public enum Precision { Default = 0 }
    public enum FontQuality { Default = 0 }
    [Flags] public enum PitchAndFamily { DefaultPitch = 0, FamilyDoNotCare = 0 }
    [Flags] public enum DrawTextFormat { Left = 0, Center = 0x1, VerticalCenter = 0x4, NoClip = 0x100 }
    public enum StateBlockType { All = 1 }
    [Flags] public enum SpriteFlags { AlphaBlend = 0x10 }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinZ { get; set; }
        public float MaxZ { get; set; }
    }

    public struct Material
    {
        public Color Diffuse { get; set; }
        public Color Ambient { get; set; }
        public Color Emissive { get; set; }
    }

    public struct ColorValue
    {
        private float m_fRed, m_fGreen, m_fBlue;
        public float Alpha;

        public ColorValue(float r, float g, float b, float a) { m_fRed = r; m_fGreen = g; m_fBlue = b; Alpha = a; }

        public static ColorValue FromArgb(int argb)
        {
            Color c = Color.FromArgb(argb);
            return new ColorValue(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
        }

        private static int ToByte(float f) { return (int)(Math.Max(0f, Math.Min(1f, f)) * 255f + 0.5f); }

        public int ToArgb() { return Color.FromArgb(ToByte(Alpha), ToByte(m_fRed), ToByte(m_fGreen), ToByte(m_fBlue)).ToArgb(); }

        internal static ColorValue Lerp(ColorValue c1, ColorValue c2, float s)
        {
            return new ColorValue(c1.m_fRed + s * (c2.m_fRed - c1.m_fRed), c1.m_fGreen + s * (c2.m_fGreen - c1.m_fGreen),
                c1.m_fBlue + s * (c2.m_fBlue - c1.m_fBlue), c1.Alpha + s * (c2.Alpha - c1.Alpha));
        }
    }

    public class ColorOperator
    {
        public static ColorValue Lerp(ColorValue c1, ColorValue c2, float s) { return ColorValue.Lerp(c1, c2, s); }

        public static Color Lerp(Color c1, Color c2, float s)
        {
            return Color.FromArgb(LerpByte(c1.A, c2.A, s), LerpByte(c1.R, c2.R, s), LerpByte(c1.G, c2.G, s), LerpByte(c1.B, c2.B, s));
        }

        private static int LerpByte(int a, int b, float s) { return Math.Max(0, Math.Min(255, (int)(a + s * (b - a)))); }
    }

    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public int BackBufferCount { get; set; }
        public MultiSampleType MultiSample { get; set; }
        public int MultiSampleQuality { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
        public PresentFlag PresentFlag { get; set; }
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public Format BackBufferFormat { get; set; }
        public int FullScreenRefreshRateInHz { get; set; }
        public PresentInterval PresentationInterval { get; set; }

        internal PresentParameters Clone() { return (PresentParameters)MemberwiseClone(); }
    }

    public sealed class RenderStateManager
    {
        public bool AlphaTestEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool ZBufferWriteEnable { get; set; }
        public bool Lighting { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool PointSpriteEnable { get; set; }
        public bool PointScaleEnable { get; set; }
        public float PointSize { get; set; }
        public float PointSizeMin { get; set; }
        public float PointScaleA { get; set; }
        public float PointScaleB { get; set; }
        public float PointScaleC { get; set; }

        internal RenderStateManager Clone() { return (RenderStateManager)MemberwiseClone(); }
    }

    public sealed class Transforms
    {
        public Matrix World { get; set; } = Matrix.Identity;
        public Matrix View { get; set; } = Matrix.Identity;
        public Matrix Projection { get; set; } = Matrix.Identity;

        internal Transforms Clone() { return (Transforms)MemberwiseClone(); }
    }

    public class Device : IDisposable
    {
        private Control m_oRenderWindow;
        private PresentParameters m_oPresentParameters;
        internal RenderStateManager m_oRenderState = new RenderStateManager();
        internal Transforms m_oTransforms = new Transforms();

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
            m_oRenderWindow = renderWindow;
            Reset(presentationParameters);
        }

        // The device keeps its own copy; a zero back buffer size takes the window's client size.
        public void Reset(params PresentParameters[] presentationParameters)
        {
            PresentParameters oParams = presentationParameters[0].Clone();
            if (oParams.BackBufferWidth == 0) oParams.BackBufferWidth = m_oRenderWindow.ClientSize.Width;
            if (oParams.BackBufferHeight == 0) oParams.BackBufferHeight = m_oRenderWindow.ClientSize.Height;
            m_oPresentParameters = oParams;
            Viewport oViewport = new Viewport();
            oViewport.Width = oParams.BackBufferWidth;
            oViewport.Height = oParams.BackBufferHeight;
            oViewport.MaxZ = 1f;
            Viewport = oViewport;
        }

        public PresentParameters PresentationParameters { get { return m_oPresentParameters.Clone(); } }
        public Viewport Viewport { get; set; }
        public Material Material { get; set; }
        public VertexFormats VertexFormat { get; set; }
        public RenderStateManager RenderState { get { return m_oRenderState; } }
        public Transforms Transform { get { return m_oTransforms; } }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) { }
        public void SetTexture(int stage, BaseTexture texture) { }

        public void SetTransform(TransformType state, Matrix matrix)
        {
            if (state == TransformType.World) m_oTransforms.World = matrix;
            else if (state == TransformType.View) m_oTransforms.View = matrix;
            else m_oTransforms.Projection = matrix;
        }

        /// <summary>
        /// DrawPrimitives, DrawUserPrimitives, Clear and Present do nothing in this stub, unlike
        /// Direct3D, where they render into the back buffer and show it; the transforms, render
        /// states and viewport set above are only stored.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
        public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData) { }
        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }
        public void SetCursorProperties(int hotSpotX, int hotSpotY, Surface cursorBitmap) { }
        public void ShowCursor(bool canShow) { }
        public void Dispose() { }
    }

    public class StateBlock : IDisposable
    {
        private Device m_oDevice;
        private RenderStateManager m_oRenderState;
        private Transforms m_oTransforms;
        private Viewport m_oViewport;
        private Material m_oMaterial;
        private VertexFormats m_oVertexFormat;

        public StateBlock(Device device, StateBlockType type) { m_oDevice = device; Capture(); }

        /// <summary>
        /// Capture copies only the render states, transforms, viewport, material and vertex format
        /// that this stub Device keeps; textures and stream sources are not recorded, unlike a
        /// Direct3D state block of type All.
        /// </summary>
        public void Capture()
        {
            m_oRenderState = m_oDevice.m_oRenderState.Clone();
            m_oTransforms = m_oDevice.m_oTransforms.Clone();
            m_oViewport = m_oDevice.Viewport;
            m_oMaterial = m_oDevice.Material;
            m_oVertexFormat = m_oDevice.VertexFormat;
        }

        public void Apply()
        {
            m_oDevice.m_oRenderState = m_oRenderState.Clone();
            m_oDevice.m_oTransforms = m_oTransforms.Clone();
            m_oDevice.Viewport = m_oViewport;
            m_oDevice.Material = m_oMaterial;
            m_oDevice.VertexFormat = m_oVertexFormat;
        }

        public void Dispose() { }
    }

    public class Resource : IDisposable
    {
        public void Dispose() { }
    }

    public class BaseTexture : Resource
    {
    }

    public class SurfaceDescription
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    public class Texture : BaseTexture
    {
        private int m_nWidth, m_nHeight;

        internal Texture(int nWidth, int nHeight) { m_nWidth = nWidth; m_nHeight = nHeight; }

        public SurfaceDescription GetLevelDescription(int level)
        {
            SurfaceDescription oDesc = new SurfaceDescription();
            oDesc.Width = Math.Max(1, m_nWidth >> level);
            oDesc.Height = Math.Max(1, m_nHeight >> level);
            return oDesc;
        }
    }

    public class Surface : Resource
    {
        private Size m_oSize;

        public static Surface FromStream(Device device, Stream stream, Pool pool)
        {
            Surface oSurface = new Surface();
            oSurface.m_oSize = TextureLoader.ReadImageSize(stream, -1);
            return oSurface;
        }

        public void ReleaseGraphics() { }
    }

    public sealed class TextureLoader
    {
        private TextureLoader() { }

        // Decodes the image with System.Drawing for its size. A seekable stream is read from its start
        // (the same stream is loaded again when the device is restored); readBytes < 0 reads to the end.
        internal static Size ReadImageSize(Stream stream, int readBytes)
        {
            if (stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
            MemoryStream oCopy = new MemoryStream();
            byte[] aBuffer = new byte[81920];
            int nLeft = readBytes < 0 ? int.MaxValue : readBytes, nRead;
            while (nLeft > 0 && (nRead = stream.Read(aBuffer, 0, Math.Min(aBuffer.Length, nLeft))) > 0)
            {
                oCopy.Write(aBuffer, 0, nRead);
                nLeft -= nRead;
            }
            oCopy.Position = 0;
            using (Image oImage = Image.FromStream(oCopy))
                return oImage.Size;
        }

        /// <summary>
        /// A width or height of zero keeps the image's own size in this stub, where D3DX takes the
        /// size from the file and rounds it up to a power of two, so GetLevelDescription can report
        /// other sizes for such images; the format, pool, filters, mip levels and colour key passed
        /// to the loaders are ignored.
        /// </summary>
        private static Texture Create(Size oImageSize, int width, int height)
        {
            return new Texture(width > 0 ? width : oImageSize.Width, height > 0 ? height : oImageSize.Height);
        }

        public static Texture FromFile(Device device, string srcFile)
        {
            using (FileStream oStream = File.OpenRead(srcFile))
                return Create(ReadImageSize(oStream, -1), 0, 0);
        }

        public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            using (FileStream oStream = File.OpenRead(srcFile))
                return Create(ReadImageSize(oStream, -1), width, height);
        }

        public static Texture FromStream(Device device, Stream stream)
        {
            return Create(ReadImageSize(stream, -1), 0, 0);
        }

        public static Texture FromStream(Device device, Stream stream, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            return Create(ReadImageSize(stream, -1), width, height);
        }

        public static Texture FromStream(Device device, Stream stream, int readBytes, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            return Create(ReadImageSize(stream, readBytes), width, height);
        }
    }

    public class VertexBuffer : Resource
    {
        private int m_nSizeInBytes;
        private Array m_aData;
        private Array m_aLocked;
        private int m_nLockStart;

        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            m_nSizeInBytes = numVerts * Marshal.SizeOf(typeVertexType);
            m_aData = Array.CreateInstance(typeVertexType, numVerts);
        }

        // The managed array is typed on first use by another vertex type (contents are not reinterpreted).
        private void EnsureType(Type typeVertex)
        {
            if (m_aData.GetType().GetElementType() != typeVertex)
                m_aData = Array.CreateInstance(typeVertex, m_nSizeInBytes / Marshal.SizeOf(typeVertex));
        }

        private int CheckRange(int offsetInBytes, Type typeVertex, int nCount)
        {
            int nStart = offsetInBytes / Marshal.SizeOf(typeVertex);
            if (nStart < 0 || nCount < 0 || nStart + nCount > m_aData.Length)
                throw new InvalidOperationException("The locked range runs past the end of the vertex buffer.");
            return nStart;
        }

        public void SetData(object data, int lockAtOffset, LockFlags flags)
        {
            Array aData = (Array)data;
            Type typeVertex = aData.GetType().GetElementType();
            EnsureType(typeVertex);
            Array.Copy(aData, 0, m_aData, CheckRange(lockAtOffset, typeVertex, aData.Length), aData.Length);
        }

        // Hands back a copy of the range (ranks[0] vertices, or the rest of the buffer); Unlock writes it back.
        public Array Lock(int offsetToLock, Type typeVertex, LockFlags flags, params int[] ranks)
        {
            EnsureType(typeVertex);
            int nCount = ranks != null && ranks.Length > 0 ? ranks[0] : m_aData.Length - offsetToLock / Marshal.SizeOf(typeVertex);
            m_nLockStart = CheckRange(offsetToLock, typeVertex, nCount);
            m_aLocked = Array.CreateInstance(typeVertex, nCount);
            Array.Copy(m_aData, m_nLockStart, m_aLocked, 0, nCount);
            return m_aLocked;
        }

        public void Unlock()
        {
            if (m_aLocked != null)
                Array.Copy(m_aLocked, 0, m_aData, m_nLockStart, m_aLocked.Length);
            m_aLocked = null;
        }
    }

    public sealed class CustomVertex
    {
        private CustomVertex() { }

        public struct PositionColored
        {
            public float X;
            public float Y;
            public float Z;
            public int Color;
            public static readonly VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
        }

        public struct PositionNormalTextured
        {
            public static readonly VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
        }

        public struct PositionColoredTextured
        {
            public static readonly VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;
        }

        public struct TransformedTextured
        {
        }
    }

    public class Sprite
    {
        public Sprite(Device device) { }

        public Matrix Transform { get; set; } = Matrix.Identity;

        public void Begin(SpriteFlags flags) { }
        public void End() { }
        /// <summary>
        /// Draws nothing in this stub, unlike the D3DX sprite, which queues the texture rectangle
        /// and draws it by End.
        /// </summary>
        public void Draw(Texture srcTexture, Rectangle srcRectangle, Vector3 center, Vector3 position, int color) { }
    }

    public class Font
    {
        private static Graphics s_oMeasure;
        private System.Drawing.Font m_oFont;

        public Font(Device device, int height, int width, FontWeight weight, int miplevels, bool italic, CharacterSet charset, Precision outputPrecision, FontQuality quality, PitchAndFamily pitchFamily, string faceName)
        {
            FontStyle oStyle = (weight >= FontWeight.Bold ? FontStyle.Bold : FontStyle.Regular) | (italic ? FontStyle.Italic : FontStyle.Regular);
            // A negative height (the callers' -points * dpi / 72) asks for that character height.
            m_oFont = new System.Drawing.Font(faceName, Math.Abs(height), oStyle, GraphicsUnit.Pixel);
        }

        public Font(Device device, System.Drawing.Font font) { m_oFont = font; }

        internal static Graphics MeasureGraphics
        {
            get
            {
                if (s_oMeasure == null) s_oMeasure = Graphics.FromImage(new Bitmap(1, 1));
                return s_oMeasure;
            }
        }

        // Draws nothing; returns the height of the text in pixels, as measured by System.Drawing.
        public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, int color)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            return (int)Math.Ceiling(MeasureGraphics.MeasureString(text, m_oFont).Height);
        }

        public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
        {
            return DrawText(sprite, text, rect, format, color.ToArgb());
        }

        public void OnResetDevice() { }
    }

    public struct GlyphMetricsFloat
    {
        public float BlackBoxY { get; internal set; }
        public float CellIncX { get; internal set; }
        public float CellIncY { get; internal set; }
    }

    public struct ExtendedMaterial
    {
        public Material Material3D { get; set; }
        public string TextureFilename { get; set; }
    }

    public class BaseMesh
    {
        private VertexBuffer m_oVertexBuffer;

        // The stand-in meshes carry no geometry: no vertices.
        internal BaseMesh(Device device) { m_oVertexBuffer = new VertexBuffer(typeof(Vector3), 0, device, 0, VertexFormats.Position, Pool.Default); }

        public VertexBuffer VertexBuffer { get { return m_oVertexBuffer; } }
        public int NumberVertices { get { return 0; } }

        public void DrawSubset(int attributeID) { }
    }

    public class Mesh : BaseMesh
    {
        private Mesh(Device device) : base(device) { }

        public static Mesh Sphere(Device device, float radius, int slices, int stacks) { return new Mesh(device); }

        public static Mesh Box(Device device, float width, float height, float depth) { return new Mesh(device); }

        public static Mesh Cylinder(Device device, float radius1, float radius2, float length, int slices, int stacks) { return new Mesh(device); }

        // Glyph metrics are measured with System.Drawing in em units (the font's em height is 1).
        public static Mesh TextFromFont(Device device, System.Drawing.Font font, string text, float deviation, float extrusion, out GlyphMetricsFloat[] glyphMetrics)
        {
            Graphics g = Font.MeasureGraphics;
            float fEm = font.SizeInPoints * g.DpiY / 72f;
            float fAscent = (float)font.FontFamily.GetCellAscent(font.Style) / font.FontFamily.GetEmHeight(font.Style);
            glyphMetrics = new GlyphMetricsFloat[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                string sChar = text[i].ToString();
                glyphMetrics[i].CellIncX = g.MeasureString(sChar, font, PointF.Empty, StringFormat.GenericTypographic).Width / fEm;
                // Every character that is not white space gets the font's ascent as its box height
                // here, where D3DX gives each glyph its own black-box height.
                glyphMetrics[i].BlackBoxY = char.IsWhiteSpace(text[i]) ? 0f : fAscent;
            }
            return new Mesh(device);
        }

        public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            // Only the file's existence is checked and no mesh data is read, so materials is
            // always empty here, while D3DX returns one entry per material stored in the file.
            if (!File.Exists(filename)) throw new FileNotFoundException("Mesh file not found.", filename);
            materials = new ExtendedMaterial[0];
            return new Mesh(device);
        }
    }
}
