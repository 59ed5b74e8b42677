/*
 * Creates a Direct3D device, a sprite engine and a default font for a WinForms control, then draws
 * sprites, text, vertex-buffer quads, lines and tiled nine-piece borders with them. Initialize
 * must run first, because every drawing method reads the device, sprite or font fields it fills.
 * Textures, vertex buffers and extra fonts are fetched by string key from the global
 * DSResourceManager instance. Sprite work goes through one private RenderTexture2D that applies
 * the world-view offset, transparency, clipping, scaling and rotation; the rectangle, tile and
 * border helpers all call it. The text overloads pick a font, test it against a clip rectangle and
 * draw it through the same sprite engine.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
namespace IxtaLia
{
public class DSGraphicsWrapper {
	/// <summary>
	/// These six fields cache the last sprite's source and target width and height, and the X and Y
	/// scale factors derived from them. RenderTexture2D recomputes the factors only when one of the
	/// four sizes differs from the cached value, so runs of equally sized sprites skip the
	/// divisions.
	/// </summary>
	private double m_n2DSpriteScalingPreCalculation_X = 0;
	private double m_n2DSpriteScalingPreCalculation_CalcSrcWidth = 0;
	private double m_n2DSpriteScalingPreCalculation_CalcTrgWidth = 0;
	private double m_n2DSpriteScalingPreCalculation_Y = 0;
	private double m_n2DSpriteScalingPreCalculation_CalcSrcHeight = 0;
	private double m_n2DSpriteScalingPreCalculation_CalcTrgHeight = 0;
	/// <summary>
	/// RenderTexture2D raises this once for each sprite it actually draws. Nothing in this class
	/// resets it; callers do that through the PolygonsRendered setter.
	/// </summary>
	private long m_nPolygonsRendered = 0;
	#region Member Variables
	/// <summary>
	/// The control the device presents into. The Form property returns it, and TopmostForm walks
	/// upward from it.
	/// </summary>
	private Control m_oWinForm;
	private Device m_oDirect3DDevice;
	private Microsoft.DirectX.Direct3D.Font m_oFontArial;
	private string m_cFontName = "Arial";
	/// <summary>
	/// A fixed character cell of 8 by 17 pixels, set by hand in Initialize and not measured from
	/// the font. The clip tests in the coordinate-based RenderText overloads estimate text width as
	/// length times X and height as Y.
	/// </summary>
	private Vector2 m_oFontSize = new Vector2(0f, 0f);
	/// <summary>
	/// Cleared and set by the top form's Deactivate and Activated events. Nothing in this class
	/// reads it apart from the HasFocus property.
	/// </summary>
	private bool m_bHasFocus = true;
	private Sprite m_oSpriteEngine;
	private Form m_oTopmostForm;
	/// <summary>
	/// Camera offset in screen pixels. RenderTexture2D subtracts it from the target position unless
	/// the caller asks for coordinates relative to the upper-left corner.
	/// </summary>
	private Vector2 m_o2DWorldViewUpperLeft = new Vector2();
	/// <summary>
	/// Text such as "800x600" that Resize rebuilds from the device's presentation parameters. It
	/// stays empty until the device exists.
	/// </summary>
	private string m_sBackBufferSize = "";
	#endregion
	#region Methods - Initialization
	/// <summary>
	/// The handlers are hooked through TopmostForm before the device exists. If the control has no
	/// parent and is not itself a Form, TopmostForm is null and the first += throws
	/// NullReferenceException.
	/// </summary>
	public void Initialize(Control oCtrl)
	{
		m_oWinForm = oCtrl;
		TopmostForm.Disposed += new EventHandler(this.Disposed);
		TopmostForm.Deactivate += new EventHandler(this.Deactivate);
		TopmostForm.Activated += new EventHandler(this.Activated);
		TopmostForm.Resize += new EventHandler(this.Resize);
		PresentParameters oPresentParameters = null;
		oPresentParameters = new PresentParameters();
		oPresentParameters.Windowed = true;
		oPresentParameters.BackBufferCount = 1;
		oPresentParameters.MultiSample = MultiSampleType.None;
		oPresentParameters.MultiSampleQuality = 0;
		oPresentParameters.SwapEffect = SwapEffect.Discard;
		oPresentParameters.EnableAutoDepthStencil = true;
		oPresentParameters.AutoDepthStencilFormat = DepthFormat.D16;
		oPresentParameters.PresentFlag = PresentFlag.None;
		// The back buffer takes the client area's size at this moment; for example, a client
		// rectangle from (0,0) to (800,600) gives 800 by 600. Later resizes of the control do not
		// change these values, because Resize only reformats the size string.
		oPresentParameters.BackBufferWidth = oCtrl.ClientRectangle.Right - oCtrl.ClientRectangle.Left;
		oPresentParameters.BackBufferHeight = oCtrl.ClientRectangle.Bottom - oCtrl.ClientRectangle.Top;
		oPresentParameters.BackBufferFormat = Format.X8R8G8B8;
		oPresentParameters.FullScreenRefreshRateInHz = 0;
		// Immediate presentation shows frames without waiting for the vertical retrace.
		oPresentParameters.PresentationInterval = PresentInterval.Immediate;
		// The device is created on the first adapter with hardware vertex processing. It is not a
		// pure device, because a pure device returns no state from Get calls and the engine reads
		// render states, material, transforms and viewport back.
		this.m_oDirect3DDevice = new Device(0, DeviceType.Hardware, oCtrl, CreateFlags.HardwareVertexProcessing, new PresentParameters[] { oPresentParameters });
		// This single sprite engine is shared by every sprite draw and every text draw in the
		// class.
		m_oSpriteEngine = new Sprite(m_oDirect3DDevice);
		// Called directly with nulls so that BackBufferSize is filled as soon as the device
		// exists. Otherwise it would stay empty until the form's first Resize event.
		Resize(null, null);
		// Height 14 in the chosen face. The 8 by 17 cell set just below is a separate estimate and
		// is not derived from this font.
		m_oFontArial = new Microsoft.DirectX.Direct3D.Font(m_oDirect3DDevice, 14, 0, FontWeight.Normal, 1, false, CharacterSet.Default, Precision.Default, FontQuality.Default, PitchAndFamily.FamilyDoNotCare, this.m_cFontName);
		m_oFontSize.X = 8f;
		m_oFontSize.Y = 17f;
	}
	#endregion
	#region Methods - Event Handling
	/// <summary>
	/// Runs when the top form is disposed. Setting the field to null afterward makes ScreenWidth
	/// and ScreenHeight return 0 and turns Resize into a no-op.
	/// </summary>
	public virtual void Disposed(object sender, EventArgs e)
	{
		try {
			if (this.m_oDirect3DDevice != null) {
				this.m_oDirect3DDevice.Dispose();
				this.m_oDirect3DDevice = null;
			}
		}
		catch {
		}
	}
	public virtual void Deactivate(object sender, EventArgs e)
	{
		this.m_bHasFocus = false;
	}
	public virtual void Activated(object sender, EventArgs e)
	{
		this.m_bHasFocus = true;
	}
	/// <summary>
	/// Ignores sender and e, so Initialize can call it with nulls.
	/// </summary>
	public virtual void Resize(object sender, EventArgs e)
	{
		if (m_oDirect3DDevice != null) {
			m_sBackBufferSize = string.Format("{0}x{1}", m_oDirect3DDevice.PresentationParameters.BackBufferWidth.ToString(), m_oDirect3DDevice.PresentationParameters.BackBufferHeight.ToString());
		}
	}
	#endregion
	#region Methods - GetColorValue
	/// <summary>
	/// Splits nRGB into its three channels and repacks them with the given alpha, so any alpha
	/// already in nRGB is replaced. For example, 0x00FF8040 with alpha 128 gives 0x80FF8040.
	/// </summary>
	public int GetRGBA(int nRGB, int nAlpha)
	{
		int nReturnValue = 0;
		int nRed = 0;
		int nGreen = 0;
		int nBlue = 0;
		nRed = GetRed(nRGB);
		nGreen = GetGreen(nRGB);
		nBlue = GetBlue(nRGB);
		nReturnValue = GetRGBA(nRed, nGreen, nBlue, nAlpha);
		return nReturnValue;
	}
	/// <summary>
	/// Packs the channels as ARGB with alpha in the top byte. Each channel is masked to 8 bits, so
	/// 300 becomes 44 (0x12C &amp; 0xFF) and -1 becomes 255.
	/// </summary>
	public int GetRGBA(int nRed, int nGreen, int nBlue, int nAlpha)
	{
		int nRetValue = 0;
		try {
			nRetValue = (nAlpha & 0xff) << 24 | (nRed & 0xff) << 16 | (nGreen & 0xff) << 8 | nBlue & 0xff;
		}
		catch (Exception e) {
			throw new Exception("IxtaLia.DXGraphcisWrapper.GetRGBA Failed.", e);
		}
		return nRetValue;
	}
	public int GetRGB(int nRed, int nGreen, int nBlue)
	{
		int nRetValue = 0;
		try {
			// -16777216 is 0xFF000000, so the result always carries alpha 255 and is fully opaque.
			nRetValue = (-16777216 | (nRed & 0xff) << 16 | (nGreen & 0xff) << 8 | nBlue & 0xff);
		}
		catch (Exception e) {
			throw new Exception("IxtaLia.DXGraphcisWrapper.GetRGB Failed.", e);
		}
		return nRetValue;
	}
	public int GetBlue(int nColor)
	{
		int nRetValue = 0;
		try {
			// In the default unchecked context, the byte cast keeps only the low 8 bits, so
			// 0x11223344 gives 0x44.
			nRetValue = (int)((byte)nColor);
		}
		catch (Exception e) {
			throw new Exception("IxtaLia.DXGraphcisWrapper.GetBlue Failed.", e);
		}
		return nRetValue;
	}
	public int GetGreen(int nColor)
	{
		int nRetValue = 0;
		try {
			// Shifting right by 8 brings the green byte down, so 0x11223344 gives 0x33.
			nRetValue = (int)((byte)(nColor >> 8));
		}
		catch (Exception e) {
			throw new Exception("IxtaLia.DXGraphcisWrapper.GetGreen Failed.", e);
		}
		return nRetValue;
	}
	public int GetRed(int nColor)
	{
		int nRetValue = 0;
		try {
			// Shifting right by 16 brings the red byte down, so 0x11223344 gives 0x22.
			nRetValue = (int)((byte)(nColor >> 16));
		}
		catch (Exception e) {
			throw new Exception("IxtaLia.DXGraphcisWrapper.GetRed Failed.", e);
		}
		return nRetValue;
	}
	public int GetAlpha(int nColor)
	{
		int nRetValue = 0;
		try {
			// Shifting a negative int right fills the top with sign bits, but the byte cast keeps
			// only the low 8. A color of 0xFF000000 therefore still yields 255.
			nRetValue = (int)((byte)(nColor >> 24));
		}
		catch (Exception e) {
			throw new Exception("IxtaLia.DXGraphcisWrapper.GetAlpha Failed.", e);
		}
		return nRetValue;
	}
	#endregion
	#region Methods - Rendering
	/// <summary>
	/// Unclipped overload. It passes a zero rectangle and false, so the private method skips the
	/// whole clipping block.
	/// </summary>
	public void RenderTexture2D(string sTextureKey, Rectangle oSourceRect, Rectangle oTargetRect, Vector2 vRotateAround, double nAngle, double nPercentTransparent, bool bRelativeToUpperLeftCorner, int nColorARGB)
	{
		Rectangle rcNull = new Rectangle(0, 0, 0, 0);
		RenderTexture2D(sTextureKey, oSourceRect, oTargetRect, rcNull, false, vRotateAround, nAngle, nPercentTransparent, bRelativeToUpperLeftCorner, nColorARGB);
	}
	/// <summary>
	/// Clipped overload. An empty clip rectangle still means no clipping, because the private
	/// method tests it against Rectangle.Empty.
	/// </summary>
	public void RenderTexture2D(string sTextureKey, Rectangle oSourceRect, Rectangle oTargetRect, Rectangle oClippingRegion, Vector2 vRotateAround, double nAngle, double nPercentTransparent, bool bRelativeToUpperLeftCorner, int nColorARGB)
	{
		RenderTexture2D(sTextureKey, oSourceRect, oTargetRect, oClippingRegion, true, vRotateAround, nAngle, nPercentTransparent, bRelativeToUpperLeftCorner, nColorARGB);
	}
	/// <summary>
	/// Resolves the source and target rectangles and applies the camera offset, transparency and
	/// clip trimming in that order. It then draws through the sprite engine with a scale and
	/// rotation matrix, pre-transforming the position so the sprite lands at the intended spot.
	/// </summary>
	private void RenderTexture2D(string sTextureKey, Rectangle oSourceRect, Rectangle oTargetRect, Rectangle oClippingRegion, bool bUseClipRegion, Vector2 vRotateAround, double nAngle, double nPercentTransparent, bool bRelativeToUpperLeftCorner, int nColorARGB)
	{
		bool bRenderIt = true;
		Vector2 vTrgPos;
		Vector2 vSrcPos;
		Vector2 vTrgSize;
		Vector2 vSrcSize;
		Rectangle rcTrg;
		Rectangle rcSrc;
		ColorValue colValue;
		int nTempColor;
		LoadedTexture oLoadedTexture = null;
		double nAngleOfObj = 0;
		double nAngleOfCenter = 0;
		double nXPosCenter = 0;
		double nRadius = 0;
		double nYPosCenter = 0;
		double nTempXPos = 0;
		double nTempYPos = 0;
		float nPosEatenPerc = 0;
		float nPosEatenPixels = 0;
		float nPosEatenRealPixels = 0;
		// The key must name a loaded texture, because the result is dereferenced below.
		oLoadedTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sTextureKey);
		// An empty source means the whole picture: it starts at m_nRealPicLeft and m_nRealPicTop
		// and uses the texture's Size.
		if (oSourceRect == Rectangle.Empty) {
			vSrcPos = new Vector2(oLoadedTexture.m_nRealPicLeft, oLoadedTexture.m_nRealPicTop);
			vSrcSize = new Vector2(oLoadedTexture.Size.X, oLoadedTexture.Size.Y);
		} else {
			vSrcPos = new Vector2(oSourceRect.X, oSourceRect.Y);
			vSrcSize = new Vector2(oSourceRect.Width, oSourceRect.Height);
		}
		// An empty target falls back to the picture's own offset and natural size.
		if (oTargetRect == Rectangle.Empty) {
			vTrgPos = new Vector2(oLoadedTexture.m_nRealPicLeft, oLoadedTexture.m_nRealPicTop);
			vTrgSize = new Vector2(oLoadedTexture.Size.X, oLoadedTexture.Size.Y);
		} else {
			vTrgPos = new Vector2(oTargetRect.X, oTargetRect.Y);
			vTrgSize = new Vector2(oTargetRect.Width, oTargetRect.Height);
		}
		// A target with a position but zero size is drawn at source size. For example, target
		// (50,60,0,0) with a 32x16 source draws 32x16 at (50,60).
		if (vTrgSize.X == 0 && vTrgSize.Y == 0) {
			vTrgSize = vSrcSize;
		}
		// World coordinates are shifted by the camera offset; for example, target X 500 with
		// WorldViewUpperLeft.X 200 draws at 300. Clipping below happens after this shift.
		if (!bRelativeToUpperLeftCorner) {
			vTrgPos -= m_o2DWorldViewUpperLeft;
		}
		// nPercentTransparent is a fraction from 0 to 1 that replaces the color's alpha with 1
		// minus the fraction, so 0.25 gives alpha 0.75. Zero keeps the caller's color and alpha
		// unchanged.
		if (nPercentTransparent != 0d) {
			colValue = ColorValue.FromArgb(nColorARGB);
			colValue.Alpha = 1 - (float)nPercentTransparent;
			nTempColor = colValue.ToArgb();
		} else {
			nTempColor = nColorARGB;
		}
		// Each side is trimmed in turn. Trimmed target pixels are converted to source pixels by
		// the same fraction, so the visible part of the picture keeps its scale. For example,
		// target X 90 width 40 with clip X 100 eats 10 pixels, a quarter; a 64-wide source loses
		// 16, giving source X+16 width 48 and target X 100 width 30.
		if (bUseClipRegion) {
			if (oClippingRegion != Rectangle.Empty) {
				if (vTrgPos.X < oClippingRegion.X) {
					nPosEatenPixels = oClippingRegion.X - vTrgPos.X;
					nPosEatenPerc = nPosEatenPixels / vTrgSize.X;
					// The int cast truncates, so a fraction that works out to 12.8 source pixels
					// trims 12.
					nPosEatenRealPixels = (int)(vSrcSize.X * nPosEatenPerc);
					// A fraction above 1 means this side lies wholly outside the clip. The flag
					// blocks drawing, but the remaining sides are still evaluated.
					if (nPosEatenPerc > 1) {
						bRenderIt = false;
					} else {
						vSrcPos.X = vSrcPos.X + nPosEatenRealPixels;
						vSrcSize.X = vSrcSize.X - nPosEatenRealPixels;
						vTrgSize.X = vTrgSize.X - nPosEatenPixels;
						vTrgPos.X = oClippingRegion.X;
					}
				}
				// The right edge is tested with the already trimmed left values, so a sprite wider
				// than the clip is cut on both sides cumulatively.
				if (vTrgPos.X + vTrgSize.X > oClippingRegion.Right) {
					nPosEatenPixels = (vTrgPos.X + vTrgSize.X) - oClippingRegion.Right;
					nPosEatenPerc = nPosEatenPixels / vTrgSize.X;
					nPosEatenRealPixels = (int)(vSrcSize.X * nPosEatenPerc);
					if (nPosEatenPerc > 1) {
						bRenderIt = false;
					} else {
						vSrcSize.X = vSrcSize.X - nPosEatenRealPixels;
						vTrgSize.X = vTrgSize.X - nPosEatenPixels;
					}
				}
				// Vertical trimming mirrors the horizontal case, with Y, Height and the clip's top
				// edge.
				if (vTrgPos.Y < oClippingRegion.Y) {
					nPosEatenPixels = oClippingRegion.Y - vTrgPos.Y;
					nPosEatenPerc = nPosEatenPixels / vTrgSize.Y;
					nPosEatenRealPixels = (int)(vSrcSize.Y * nPosEatenPerc);
					if (nPosEatenPerc > 1) {
						bRenderIt = false;
					} else {
						vSrcPos.Y = vSrcPos.Y + nPosEatenRealPixels;
						vSrcSize.Y = vSrcSize.Y - nPosEatenRealPixels;
						vTrgSize.Y = vTrgSize.Y - nPosEatenPixels;
						vTrgPos.Y = oClippingRegion.Y;
					}
				}
				// The bottom edge is tested with the already trimmed top values.
				if (vTrgPos.Y + vTrgSize.Y > oClippingRegion.Bottom) {
					nPosEatenPixels = (vTrgPos.Y + vTrgSize.Y) - oClippingRegion.Bottom;
					nPosEatenPerc = nPosEatenPixels / vTrgSize.Y;
					nPosEatenRealPixels = (int)(vSrcSize.Y * nPosEatenPerc);
					if (nPosEatenPerc > 1) {
						bRenderIt = false;
					} else {
						vSrcSize.Y = vSrcSize.Y - nPosEatenRealPixels;
						vTrgSize.Y = vTrgSize.Y - nPosEatenPixels;
					}
				}
			}
		}
		float fHorScalingFactor = vTrgSize.X / vSrcSize.X;
		float fVerScalingFactor = vTrgSize.Y / vSrcSize.Y;
		if (vTrgPos.X + vTrgSize.X > 0 || vTrgPos.X < m_oDirect3DDevice.Viewport.Width) {
			if (vTrgPos.Y + vTrgSize.Y > 0 || vTrgPos.Y < m_oDirect3DDevice.Viewport.Height) {
				if (bRenderIt) {
					// Positions and sizes are truncated to whole pixels here, and the scale
					// factors below come from these integer sizes.
					rcTrg = new Rectangle((int)vTrgPos.X, (int)vTrgPos.Y, (int)vTrgSize.X, (int)vTrgSize.Y);
					rcSrc = new Rectangle((int)vSrcPos.X, (int)vSrcPos.Y, (int)vSrcSize.X, (int)vSrcSize.Y);
					this.PolygonsRendered++;
					// Recompute only on a size change; otherwise the factors from the previous
					// sprite are reused.
					if (m_n2DSpriteScalingPreCalculation_CalcSrcWidth != rcSrc.Width || m_n2DSpriteScalingPreCalculation_CalcSrcHeight != rcSrc.Height || m_n2DSpriteScalingPreCalculation_CalcTrgWidth != rcTrg.Width || m_n2DSpriteScalingPreCalculation_CalcTrgHeight != rcTrg.Height) {
						m_n2DSpriteScalingPreCalculation_CalcSrcWidth = rcSrc.Width;
						m_n2DSpriteScalingPreCalculation_CalcSrcHeight = rcSrc.Height;
						m_n2DSpriteScalingPreCalculation_CalcTrgWidth = rcTrg.Width;
						m_n2DSpriteScalingPreCalculation_CalcTrgHeight = rcTrg.Height;
						m_n2DSpriteScalingPreCalculation_X = (double)rcTrg.Width / (double)rcSrc.Width;
						m_n2DSpriteScalingPreCalculation_Y = (double)rcTrg.Height / (double)rcSrc.Height;
					}
					// Direct3D's row-vector convention makes RotationZ * Scaling rotate first and
					// then scale. The sprite engine applies this matrix to the position passed to
					// Draw, so that position is first multiplied by the inverse. With a scale of 2
					// and no rotation, target (100,50) becomes (50,25) and maps back to (100,50).
					m_oSpriteEngine.Transform = Matrix.RotationZ((float)nAngle) * Matrix.Scaling((float)m_n2DSpriteScalingPreCalculation_X, (float)m_n2DSpriteScalingPreCalculation_Y, 1f);
					Matrix matInverseTransform = Matrix.Invert(m_oSpriteEngine.Transform);
					Vector3 v3TrgPos = new Vector3(vTrgPos.X, vTrgPos.Y, 0f);
					// vRotateAround is a pivot relative to the sprite's top-left. The code rotates
					// the pivot about the origin by nAngle and shifts the drawing origin by how
					// far the pivot moved, so the pivot stays in place. For example, pivot (10,0)
					// at pi/2 moves to (0,10), so the origin shifts by (10,-10).
					if (nAngle != 0) {
						if (vRotateAround.X == 0) {
							nAngleOfObj = 0;
						} else {
							nAngleOfObj = Math.Atan(vRotateAround.Y / vRotateAround.X);
						}
						nAngleOfCenter = nAngleOfObj + nAngle;
						nRadius = Math.Sqrt(vRotateAround.X * vRotateAround.X + vRotateAround.Y * vRotateAround.Y);
						nTempXPos = vRotateAround.X;
						nTempYPos = vRotateAround.Y;
						nXPosCenter = Math.Cos(nAngleOfCenter) * nRadius;
						nYPosCenter = Math.Sin(nAngleOfCenter) * nRadius;
						v3TrgPos = new Vector3((float)(vTrgPos.X + (nTempXPos - nXPosCenter)), (float)(vTrgPos.Y + (nTempYPos - nYPosCenter)), 0f);
					} else {
						v3TrgPos = new Vector3(vTrgPos.X, vTrgPos.Y, 0f);
					}
					Vector3 oPos = Vector3.TransformCoordinate(v3TrgPos, matInverseTransform);
					// The source rectangle selects the texel area, and nTempColor tints the
					// texture and carries its alpha.
					m_oSpriteEngine.Draw(oLoadedTexture.oTexture, rcSrc, Vector3.Empty, oPos, nTempColor);
					// Resets the transform so that later sprite and text draws sharing this engine
					// are not scaled or rotated.
					m_oSpriteEngine.Transform = Matrix.Identity;
				}
			}
		}
	}
	/// <summary>
	/// Looks up both resources by key. Any failure here or in drawing is rewrapped with the
	/// original as the inner exception.
	/// </summary>
	public void RenderVertexBuffer(string sVertexBufferKey, string sTextureKey, Matrix matWorld)
	{
		LoadedTexture oLoadedTexture = null;
		VertexBuffer oVertexBuffer = null;
		try {
			oLoadedTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sTextureKey);
			oVertexBuffer = DSResourceManager.GetGlobalInstance().GetVertexBuffer(sVertexBufferKey);
			RenderVertexBuffer(oVertexBuffer, oLoadedTexture, matWorld);
		}
		catch (Exception e) {
			throw new Exception("IxtaLia.DXGraphcisWrapper.RenderVertexBuffer Failed.", e);
		}
	}
	public void RenderVertexBuffer(string sVertexBufferKey, Matrix matWorld)
	{
		VertexBuffer oVertexBuffer = null;
		try {
			oVertexBuffer = DSResourceManager.GetGlobalInstance().GetVertexBuffer(sVertexBufferKey);
			// Passes no texture, so the buffer is drawn untextured.
			RenderVertexBuffer(oVertexBuffer, null, matWorld);
		}
		catch (Exception e) {
			throw new Exception("IxtaLia.DXGraphcisWrapper.RenderVertexBuffer Failed.", e);
		}
	}
	/// <summary>
	/// Draws one quad as a two-triangle strip from vertex 0, so the buffer must hold at least four
	/// PositionNormalTextured vertices. The material and both alpha states are saved first and
	/// restored after the draw, so later geometry is unaffected.
	/// </summary>
	public void RenderVertexBuffer(VertexBuffer oVertexBuffer, LoadedTexture oLoadedTexture, Matrix matWorld)
	{
		try {
			if (oVertexBuffer == null) {
				throw new Exception("Vertex Buffer cannot be null");
			}
			Material origMaterial;
			Material whiteLights;
			origMaterial = this.m_oDirect3DDevice.Material;
			bool bAlphaTestEnable = this.m_oDirect3DDevice.RenderState.AlphaTestEnable;
			bool bAlphaBlendEnable = this.m_oDirect3DDevice.RenderState.AlphaBlendEnable;
			this.m_oDirect3DDevice.SetStreamSource(0, oVertexBuffer, 0);
			this.m_oDirect3DDevice.VertexFormat = CustomVertex.PositionNormalTextured.Format;
			this.m_oDirect3DDevice.RenderState.AlphaTestEnable = true;
			this.m_oDirect3DDevice.RenderState.AlphaBlendEnable = true;
			// White ambient is the only colour set on this material.
			whiteLights = new Material();
			whiteLights.Ambient = Color.White;
			this.m_oDirect3DDevice.Material = whiteLights;
			this.m_oDirect3DDevice.SetTexture(0, oLoadedTexture == null ? null : oLoadedTexture.oTexture);
			this.m_oDirect3DDevice.Transform.World = matWorld;
			this.m_oDirect3DDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
			// Both alpha states and the material go back to their saved values. The texture stage
			// is unbound and the world matrix is reset to identity rather than to its earlier
			// value.
			this.m_oDirect3DDevice.RenderState.AlphaTestEnable = bAlphaTestEnable;
			this.m_oDirect3DDevice.RenderState.AlphaBlendEnable = bAlphaBlendEnable;
			this.m_oDirect3DDevice.SetTexture(0, null);
			this.m_oDirect3DDevice.Material = origMaterial;
			this.m_oDirect3DDevice.Transform.World = Matrix.Identity;
		}
		catch (Exception e) {
			throw new Exception("IxtaLia.DXGraphcisWrapper.RenderVertexBuffer Failed.", e);
		}
	}
	public void RenderVertexBuffer(VertexBuffer oVertexBuffer, Matrix matWorld)
	{
		try {
			RenderVertexBuffer(oVertexBuffer, null, matWorld);
		}
		catch (Exception e) {
			throw new Exception("IxtaLia.DXGraphcisWrapper.RenderVertexBuffer Failed.", e);
		}
	}
	/// <summary>
	/// A zero-size rectangle with NoClip makes the text start at (nX,nY) without any bounding box.
	/// </summary>
	public void RenderText(double nX, double nY, Color cColor, string sText)
	{
		m_oFontArial.DrawText(m_oSpriteEngine, sText, new Rectangle(Convert.ToInt32(nX), Convert.ToInt32(nY), 0, 0), DrawTextFormat.NoClip, cColor.ToArgb());
	}
	public void RenderText(double nX, double nY, Color cColor, string sText, Rectangle oClipRegion)
	{
		// The clip test uses the estimated extent, length times 8 wide and 17 tall. Ten characters
		// at x=95 span 95 to 175, and text that overlaps the clip at all is drawn whole, never
		// cut.
		if (oClipRegion == Rectangle.Empty || (nX < oClipRegion.Right && nX + sText.Length * m_oFontSize.X > oClipRegion.Left && nY < oClipRegion.Bottom && nY + m_oFontSize.Y > oClipRegion.Top)) {
			m_oFontArial.DrawText(m_oSpriteEngine, sText, new Rectangle(Convert.ToInt32(nX), Convert.ToInt32(nY), 0, 0), DrawTextFormat.NoClip, cColor.ToArgb());
		}
	}
	/// <summary>
	/// Converts to a truncated integer rectangle and hands off to the default-font chain.
	/// </summary>
	public void RenderText(string text, double nX, double nY, double nWidth, double nHeight, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
	{
		Rectangle rect = new Rectangle((int)nX, (int)nY, (int)nWidth, (int)nHeight);
		RenderText(text, rect, shadow, oFontColor, oTextFormat);
	}
	public void RenderText(string text, Rectangle rect, BlendColor oFontColor, DrawTextFormat oTextFormat)
	{
		RenderText(text, rect, false, oFontColor, oTextFormat);
	}
	public void RenderText(string text, Rectangle rect, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
	{
		RenderText(text, rect, Rectangle.Empty, shadow, oFontColor, oTextFormat);
	}
	/// <summary>
	/// All default-font rectangle overloads end here and continue with FontArial.
	/// </summary>
	public void RenderText(string text, Rectangle rect, Rectangle oClipRegion, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
	{
		RenderText(this.FontArial, text, rect, oClipRegion, shadow, oFontColor, oTextFormat);
	}
	/// <summary>
	/// A null font means the default font. Any other font is cached in the resource manager under
	/// its ToString text, so the first use creates and stores it and later uses reuse it. Two fonts
	/// whose text matches share one entry.
	/// </summary>
	private Microsoft.DirectX.Direct3D.Font GetFont(System.Drawing.Font oFont)
	{
		Microsoft.DirectX.Direct3D.Font oRetFont = null;
		string sFontKey = "";
		if (oFont == null) {
			oRetFont = m_oFontArial;
		} else {
			sFontKey = oFont.ToString();
			oRetFont = DSResourceManager.GetGlobalInstance().GetFont(sFontKey);
			if (oRetFont == null) {
				oRetFont = new Microsoft.DirectX.Direct3D.Font(Direct3DDevice, oFont);
				DSResourceManager.GetGlobalInstance().AddFont(sFontKey, oRetFont);
			}
		}
		return oRetFont;
	}
	/// <summary>
	/// Each System.Drawing.Font overload only resolves the font through GetFont and forwards to the
	/// matching Direct3D-font overload.
	/// </summary>
	public void RenderText(System.Drawing.Font oFont, double nX, double nY, Color cColor, string sText)
	{
		RenderText(GetFont(oFont), nX, nY, cColor, sText);
	}
	public void RenderText(System.Drawing.Font oFont, double nX, double nY, Color cColor, string sText, Rectangle oClipRegion)
	{
		RenderText(GetFont(oFont), nX, nY, cColor, sText, oClipRegion);
	}
	public void RenderText(System.Drawing.Font oFont, string text, double nX, double nY, double nWidth, double nHeight, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
	{
		RenderText(GetFont(oFont), text, nX, nY, nWidth, nHeight, shadow, oFontColor, oTextFormat);
	}
	public void RenderText(System.Drawing.Font oFont, string text, Rectangle rect, BlendColor oFontColor, DrawTextFormat oTextFormat)
	{
		RenderText(GetFont(oFont), text, rect, false, oFontColor, oTextFormat);
	}
	public void RenderText(System.Drawing.Font oFont, string text, Rectangle rect, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
	{
		RenderText(GetFont(oFont), text, rect, Rectangle.Empty, shadow, oFontColor, oTextFormat);
	}
	public void RenderText(System.Drawing.Font oFont, string text, Rectangle rect, Rectangle oClipRegion, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
	{
		RenderText(GetFont(oFont), text, rect, oClipRegion, shadow, oFontColor, oTextFormat);
	}
	public void RenderText(Microsoft.DirectX.Direct3D.Font oFont, double nX, double nY, Color cColor, string sText)
	{
		oFont.DrawText(m_oSpriteEngine, sText, new Rectangle(Convert.ToInt32(nX), Convert.ToInt32(nY), 0, 0), DrawTextFormat.NoClip, cColor.ToArgb());
	}
	/// <summary>
	/// This test uses the fixed 8 by 17 cell even for fonts of another size.
	/// </summary>
	public void RenderText(Microsoft.DirectX.Direct3D.Font oFont, double nX, double nY, Color cColor, string sText, Rectangle oClipRegion)
	{
		if (oClipRegion == Rectangle.Empty || (nX < oClipRegion.Right && nX + sText.Length * m_oFontSize.X > oClipRegion.Left && nY < oClipRegion.Bottom && nY + m_oFontSize.Y > oClipRegion.Top)) {
			oFont.DrawText(m_oSpriteEngine, sText, new Rectangle(Convert.ToInt32(nX), Convert.ToInt32(nY), 0, 0), DrawTextFormat.NoClip, cColor.ToArgb());
		}
	}
	public void RenderText(Microsoft.DirectX.Direct3D.Font oFont, string text, double nX, double nY, double nWidth, double nHeight, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
	{
		Rectangle rect = new Rectangle((int)nX, (int)nY, (int)nWidth, (int)nHeight);
		RenderText(oFont, text, rect, shadow, oFontColor, oTextFormat);
	}
	public void RenderText(Microsoft.DirectX.Direct3D.Font oFont, string text, Rectangle rect, BlendColor oFontColor, DrawTextFormat oTextFormat)
	{
		RenderText(oFont, text, rect, false, oFontColor, oTextFormat);
	}
	public void RenderText(Microsoft.DirectX.Direct3D.Font oFont, string text, Rectangle rect, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
	{
		RenderText(oFont, text, rect, Rectangle.Empty, shadow, oFontColor, oTextFormat);
	}
	/// <summary>
	/// Every rectangle-based text call ends here. A colour with zero alpha returns at once, and the
	/// clip test checks whether the whole rectangle overlaps. The black shadow, offset by one pixel
	/// right and down, is drawn before the main text so the text sits on top of it.
	/// </summary>
	public void RenderText(Microsoft.DirectX.Direct3D.Font oFont, string text, Rectangle rect, Rectangle oClipRegion, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
	{
		Rectangle OrigPos;
		if (oFontColor.Current.Alpha == 0f) {
			return;
		}
		OrigPos = rect;
		if (oClipRegion == Rectangle.Empty || (rect.Left < oClipRegion.Right && rect.Right > oClipRegion.Left && rect.Top < oClipRegion.Bottom && rect.Bottom > oClipRegion.Top)) {
			if (shadow) {
				Rectangle ShadowPos = OrigPos;
				ShadowPos.Offset(1, 1);
				oFont.DrawText(m_oSpriteEngine, text, ShadowPos, oTextFormat, Color.Black.ToArgb());
			}
			oFont.DrawText(m_oSpriteEngine, text, OrigPos, oTextFormat, oFontColor.Current.ToArgb());
		}
	}
	/// <summary>
	/// N points become N-1 connected segments of a line strip. The pen material replaces the
	/// current one, and afterward a plain white material is set rather than the earlier one.
	/// </summary>
	public void RenderLine3D(Vector3[] oaLinePoints, Color oLineColor)
	{
		int nLength = 0;
		try {
			Material penMaterial = new Material();
			penMaterial.Diffuse = oLineColor;
			penMaterial.Ambient = oLineColor;
			penMaterial.Emissive = oLineColor;
			Material normalMaterial = new Material();
			normalMaterial.Diffuse = Color.White;
			normalMaterial.Ambient = Color.White;
			this.m_oDirect3DDevice.Material = penMaterial;
			this.m_oDirect3DDevice.VertexFormat = CustomVertex.PositionColored.Format;
			nLength = oaLinePoints.GetLength(0);
			CustomVertex.PositionColored[] VertexArray = new CustomVertex.PositionColored[nLength];
			for (int i = 0; i < nLength; i++) {
				VertexArray[i] = new CustomVertex.PositionColored();
				VertexArray[i].X = oaLinePoints[i].X;
				VertexArray[i].Y = oaLinePoints[i].Y;
				VertexArray[i].Z = oaLinePoints[i].Z;
				VertexArray[i].Color = Color.White.ToArgb();
			}
			m_oDirect3DDevice.DrawUserPrimitives(PrimitiveType.LineStrip, nLength - 1, VertexArray);
			this.m_oDirect3DDevice.Material = normalMaterial;
		}
		catch (Exception e) {
			throw new Exception("IxtaLia.DXGraphcisWrapper.RenderLine Failed.", e);
		}
	}
	/// <summary>
	/// Screen pixels are mapped to the -1 to 1 range by centring on half the back-buffer size. With
	/// width 800, x=0 gives -1, 400 gives 0 and 800 gives 1. Y is mapped the same way without being
	/// flipped.
	/// </summary>
	public void RenderLine2D(Vector2[] oaLinePoints, Color oLineColor)
	{
		int nLength = 0;
		try {
			Material penMaterial = new Material();
			penMaterial.Diffuse = oLineColor;
			penMaterial.Ambient = oLineColor;
			penMaterial.Emissive = oLineColor;
			Material normalMaterial = new Material();
			normalMaterial.Diffuse = Color.White;
			normalMaterial.Ambient = Color.White;
			this.m_oDirect3DDevice.Material = penMaterial;
			this.m_oDirect3DDevice.VertexFormat = CustomVertex.PositionColored.Format;
			nLength = oaLinePoints.GetLength(0);
			CustomVertex.PositionColored[] VertexArray = new CustomVertex.PositionColored[nLength];
			for (int i = 0; i < nLength; i++) {
				VertexArray[i] = new CustomVertex.PositionColored();
				VertexArray[i].X = (oaLinePoints[i].X - (this.ScreenWidth / 2f)) / (this.ScreenWidth / 2f);
				VertexArray[i].Y = (oaLinePoints[i].Y - (this.ScreenHeight / 2f)) / (this.ScreenHeight / 2f);
				VertexArray[i].Z = 0;
				VertexArray[i].Color = oLineColor.ToArgb();
			}
			m_oDirect3DDevice.DrawUserPrimitives(PrimitiveType.LineStrip, nLength - 1, VertexArray);
			this.m_oDirect3DDevice.Material = normalMaterial;
		}
		catch (Exception e) {
			throw new Exception("IxtaLia.DXGraphcisWrapper.RenderLine Failed.", e);
		}
	}
	/// <summary>
	/// Draws with zero transparency, so nColorARGB is used as given.
	/// </summary>
	public void RenderRect2D(Rectangle oTargetRect, int nColorARGB)
	{
		RenderRect2D(oTargetRect, nColorARGB, 0);
	}
	/// <summary>
	/// Stretches the texture stored under "System_NoTexture" over the rectangle in screen
	/// coordinates, with no clip, tinted by the colour and transparency.
	/// </summary>
	public void RenderRect2D(Rectangle oTargetRect, int nColorARGB, double nPercentTransparent)
	{
		RenderTexture2D("System_NoTexture", Rectangle.Empty, oTargetRect, new Vector2(0, 0), 0, nPercentTransparent, true, nColorARGB);
	}
	/// <summary>
	/// Shrinks the corners by default when the border is too small.
	/// </summary>
	public void RenderBorder(Rectangle oBorderPos, string sGraphicKey_UpperLeft, string sGraphicKey_UpperMiddle, string sGraphicKey_UpperRight, string sGraphicKey_MiddleLeft, string sGraphicKey_MiddleRight, string sGraphicKey_LowerLeft, string sGraphicKey_LowerMiddle, string sGraphicKey_LowerRight)
	{
		RenderBorder(oBorderPos, sGraphicKey_UpperLeft, sGraphicKey_UpperMiddle, sGraphicKey_UpperRight, sGraphicKey_MiddleLeft, sGraphicKey_MiddleRight, sGraphicKey_LowerLeft, sGraphicKey_LowerMiddle, sGraphicKey_LowerRight, true);
	}
	/// <summary>
	/// Nine-piece border: each corner is drawn at its natural size, then the four edges are tiled
	/// between the corners. When the border is narrower or shorter than two opposing corners
	/// combined, each corner's share is proportional. For example, two 16-wide corners in a 20-wide
	/// border give 20*16/32 = 10 each, and the right corner starts at X+10. When the flag is false,
	/// corners keep full size and only clipping trims them.
	/// </summary>
	public void RenderBorder(Rectangle oBorderPos, string sGraphicKey_UpperLeft, string sGraphicKey_UpperMiddle, string sGraphicKey_UpperRight, string sGraphicKey_MiddleLeft, string sGraphicKey_MiddleRight, string sGraphicKey_LowerLeft, string sGraphicKey_LowerMiddle, string sGraphicKey_LowerRight, bool bResizeIfTargetIsToSmall)
	{
		LoadedTexture oUpperLeft = null;
		LoadedTexture oUpperRight = null;
		LoadedTexture oLowerLeft = null;
		LoadedTexture oLowerRight = null;
		LoadedTexture oUpperMiddle = null;
		LoadedTexture oLowerMiddle = null;
		LoadedTexture oMiddleLeft = null;
		LoadedTexture oMiddleRight = null;
		Rectangle rcTarget;
		int nNewRight = 0;
		int nNewBottom = 0;
		int nTempTop = 0;
		int nTempLeft = 0;
		int nXPercOrPixel = 0;
		int nYPercOrPixel = 0;
		bool bNeedsXPerc = false;
		bool bNeedsYPerc = false;
		oUpperMiddle = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sGraphicKey_UpperMiddle);
		oUpperRight = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sGraphicKey_UpperRight);
		oUpperLeft = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sGraphicKey_UpperLeft);
		oLowerRight = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sGraphicKey_LowerRight);
		oLowerLeft = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sGraphicKey_LowerLeft);
		oLowerMiddle = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sGraphicKey_LowerMiddle);
		oMiddleLeft = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sGraphicKey_MiddleLeft);
		oMiddleRight = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sGraphicKey_MiddleRight);
		bNeedsXPerc = false;
		bNeedsYPerc = false;
		if (oBorderPos.Width < oUpperLeft.Size.X + oUpperRight.Size.X) {
			nXPercOrPixel = (int)(oBorderPos.Width * ((double)oUpperLeft.Size.X / (double)(oUpperLeft.Size.X + oUpperRight.Size.X)));
			bNeedsXPerc = true;
		}
		if (oBorderPos.Height < oUpperLeft.Size.Y + oLowerLeft.Size.Y) {
			nYPercOrPixel = (int)(oBorderPos.Height * ((double)oUpperLeft.Size.Y / (double)(oUpperLeft.Size.Y + oLowerLeft.Size.Y)));
			bNeedsYPerc = true;
		}
		rcTarget = new Rectangle(oBorderPos.X, oBorderPos.Y, (int)oUpperLeft.Size.X, (int)oUpperLeft.Size.Y);
		
		if (bNeedsXPerc) {
			if (bResizeIfTargetIsToSmall) {
				rcTarget.Width = nXPercOrPixel;
			}
		}
		if (bNeedsYPerc) {
			if (bResizeIfTargetIsToSmall) {
				rcTarget.Height = nYPercOrPixel;
			}
		}
		// Only the upper-left corner uses the unclipped overload; the other three corners are
		// clipped to oBorderPos. Every piece passes false, so the world-view offset applies.
		this.RenderTexture2D(sGraphicKey_UpperLeft, Rectangle.Empty, rcTarget, new Vector2(0, 0), 0d, 0d,  false, System.Drawing.Color.White.ToArgb());

		bNeedsXPerc = false;
		bNeedsYPerc = false;
		if (oBorderPos.Width < oUpperLeft.Size.X + oUpperRight.Size.X) {
			nXPercOrPixel = (int)(oBorderPos.Width * ((double)oUpperLeft.Size.X / (double)(oUpperLeft.Size.X + oUpperRight.Size.X)));
			bNeedsXPerc = true;
		}
		if (oBorderPos.Height < oUpperRight.Size.Y + oLowerRight.Size.Y) {
			nYPercOrPixel = (int)(oBorderPos.Height * ((double)oUpperRight.Size.Y / (double)(oUpperRight.Size.Y + oLowerRight.Size.Y)));
			bNeedsYPerc = true;
		}
		// The upper-right corner is anchored to the border's right edge. When the corners are
		// shrunk, it starts where the left share ends and runs to Right.
		rcTarget = new Rectangle((int)(oBorderPos.Right - oUpperRight.Size.X), oBorderPos.Y, (int)oUpperRight.Size.X, (int)oUpperRight.Size.Y);

		if (bNeedsXPerc) {
			if (bResizeIfTargetIsToSmall) {
				rcTarget.X = oBorderPos.Location.X + nXPercOrPixel;
				rcTarget.Width = oBorderPos.Right - rcTarget.X;
			}
		}
		if (bNeedsYPerc) {
			if (bResizeIfTargetIsToSmall) {
				rcTarget.Height = nYPercOrPixel;
			}
		}

		this.RenderTexture2D(sGraphicKey_UpperRight, Rectangle.Empty, rcTarget, oBorderPos, new Vector2(0, 0), 0d, 0d, false, System.Drawing.Color.White.ToArgb());

		bNeedsXPerc = false;
		bNeedsYPerc = false;
		if (oBorderPos.Width < oLowerLeft.Size.X + oLowerRight.Size.X) {
			nXPercOrPixel = (int)(oBorderPos.Width * ((double)oLowerLeft.Size.X / (double)(oLowerLeft.Size.X + oLowerRight.Size.X)));
			bNeedsXPerc = true;
		}
		if (oBorderPos.Height < oUpperLeft.Size.Y + oLowerLeft.Size.Y) {
			nYPercOrPixel = (int)(oBorderPos.Height * ((double)oLowerLeft.Size.Y / (double)(oUpperLeft.Size.Y + oLowerLeft.Size.Y)));
			bNeedsYPerc = true;
		}
		// The lower-left corner is anchored to the bottom edge. When the corners are shrunk, it
		// starts below the upper share and runs to Bottom.
		rcTarget = new Rectangle(oBorderPos.X, (int)(oBorderPos.Bottom - oLowerLeft.Size.Y), (int)oLowerLeft.Size.X, (int)oLowerLeft.Size.Y);

		if (bNeedsXPerc) {
			if (bResizeIfTargetIsToSmall) {
				rcTarget.Width = nXPercOrPixel;
			}
		}
		if (bNeedsYPerc) {
			if (bResizeIfTargetIsToSmall) {
				rcTarget.Y = oBorderPos.Y + nYPercOrPixel;
				rcTarget.Height = oBorderPos.Bottom - rcTarget.Y;
			}
		}

		this.RenderTexture2D(sGraphicKey_LowerLeft, Rectangle.Empty, rcTarget, oBorderPos, new Vector2(0, 0), 0d, 0d, false, System.Drawing.Color.White.ToArgb());

		bNeedsXPerc = false;
		bNeedsYPerc = false;
		if (oBorderPos.Width < oLowerLeft.Size.X + oLowerRight.Size.X) {
			nXPercOrPixel = (int)(oBorderPos.Width * ((double)oLowerLeft.Size.X / (double)(oLowerLeft.Size.X + oLowerRight.Size.X)));
			bNeedsXPerc = true;
		}
		if (oBorderPos.Height < oLowerLeft.Size.Y + oUpperLeft.Size.Y) {
			nYPercOrPixel = (int)(oBorderPos.Height * ((double)oUpperRight.Size.Y / (double)(oLowerRight.Size.Y + oUpperRight.Size.Y)));
			bNeedsYPerc = true;
		}
		// The lower-right corner is anchored to both the right and bottom edges, with the same
		// shrink rules on each axis.
		rcTarget = new Rectangle((int)(oBorderPos.Right - oLowerRight.Size.X), (int)(oBorderPos.Bottom - oLowerRight.Size.Y), (int)oLowerRight.Size.X, (int)oLowerRight.Size.Y);

		if (bNeedsXPerc) {
			if (bResizeIfTargetIsToSmall) {
				rcTarget.X = oBorderPos.X + nXPercOrPixel;
				rcTarget.Width = oBorderPos.Right - rcTarget.X;
			}
		}
		if (bNeedsYPerc) {
			if (bResizeIfTargetIsToSmall) {
				rcTarget.Y = oBorderPos.Y + nYPercOrPixel;
				rcTarget.Height = oBorderPos.Bottom - rcTarget.Y;
			}
		}

		this.RenderTexture2D(sGraphicKey_LowerRight, Rectangle.Empty, rcTarget, oBorderPos, new Vector2(0, 0), 0d, 0d, false, System.Drawing.Color.White.ToArgb());

		// The top edge spans from the upper-left corner's right side to the upper-right corner's
		// left side, at the upper-middle texture's height. It uses the natural corner sizes, not
		// the shrunk ones.
		nTempLeft = (int)(oBorderPos.X + oUpperLeft.Size.X);
		nTempTop = oBorderPos.Y;
		nNewBottom = (int)(oBorderPos.Y + oUpperMiddle.Size.Y);
		nNewRight = (int)(oBorderPos.Right - oUpperRight.Size.X);
		rcTarget = new Rectangle(nTempLeft, nTempTop, nNewRight - nTempLeft, nNewBottom - nTempTop);
		Tile(rcTarget, sGraphicKey_UpperMiddle);

		nTempLeft = (int)(oBorderPos.X + oLowerLeft.Size.X);
		nTempTop = (int)(oBorderPos.Bottom - oLowerMiddle.Size.Y);
		nNewBottom = oBorderPos.Bottom;
		nNewRight = (int)(oBorderPos.Right - oLowerRight.Size.X);
		rcTarget = new Rectangle(nTempLeft, nTempTop, nNewRight - nTempLeft, nNewBottom - nTempTop);
		Tile(rcTarget, sGraphicKey_LowerMiddle);

		// The left edge runs vertically between the left corners, at the middle-left texture's
		// width.
		nTempLeft = oBorderPos.X;
		nTempTop = (int)(oBorderPos.Y + oUpperLeft.Size.Y);
		nNewBottom = (int)(oBorderPos.Y + oBorderPos.Height - oLowerLeft.Size.Y);
		nNewRight = (int)(oBorderPos.X + oMiddleLeft.Size.X);
		rcTarget = new Rectangle(nTempLeft, nTempTop, nNewRight - nTempLeft, nNewBottom - nTempTop);
		Tile(rcTarget, sGraphicKey_MiddleLeft);

		// The right edge is anchored to the border's right side, at the middle-right texture's
		// width.
		nTempTop = (int)(oBorderPos.Y + oUpperRight.Size.Y);
		nNewBottom = (int)(oBorderPos.Y + oBorderPos.Height - oLowerRight.Size.Y);
		nTempLeft = (int)(oBorderPos.X + oBorderPos.Width - oMiddleRight.Size.X);
		nNewRight = oBorderPos.X + oBorderPos.Width;
		rcTarget = new Rectangle(nTempLeft, nTempTop, nNewRight - nTempLeft, nNewBottom - nTempTop);
		Tile(rcTarget, sGraphicKey_MiddleRight);
	}
	/// <summary>
	/// Tiles the whole texture untinted, clipped to the target itself.
	/// </summary>
	public void Tile(Rectangle oTargetRect, string sGraphicKey)
	{
		Tile(Rectangle.Empty, oTargetRect, Rectangle.Empty, sGraphicKey, Color.White.ToArgb());
	}
	/// <summary>
	/// Repeats the texture at its own size from the target's top-left, left to right, then moves
	/// down a row once X reaches Right. With no clip region the target is used as the clip, so the
	/// last column and row are trimmed. A 50-wide target with a 16-wide texture places tiles at 0,
	/// 16, 32 and 48, and the last one is cut to 2 pixels.
	/// </summary>
	public void Tile(Rectangle oSourceRect, Rectangle oTargetRect, Rectangle oClipRegion, string sGraphicKey, int nColor)
	{
		int nPosX = 0;
		int nPosY = 0;
		Rectangle rcTrg = Rectangle.Empty;
		Rectangle rcClip = Rectangle.Empty;
		LoadedTexture oLoadedTexture = null;
		oLoadedTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sGraphicKey);
		nPosX = oTargetRect.X;
		nPosY = oTargetRect.Y;
		if (oClipRegion != Rectangle.Empty) {
			rcClip = oClipRegion;
		} else {
			rcClip = oTargetRect;
		}
		while (nPosY < oTargetRect.Bottom) {
			rcTrg = new Rectangle(nPosX, nPosY, (int)oLoadedTexture.Size.X, (int)oLoadedTexture.Size.Y);
			RenderTexture2D(sGraphicKey, oSourceRect, rcTrg, rcClip, new Vector2(0, 0), 0d, 0d, false, nColor);
			nPosX = nPosX + rcTrg.Width;
			if (nPosX >= oTargetRect.Right) {
				nPosX = oTargetRect.X;
				nPosY = nPosY + rcTrg.Height;
			}
		}
	}
	#endregion
	#region Properties
	/// <summary>
	/// Null before Initialize and after the top form is disposed.
	/// </summary>
	public Microsoft.DirectX.Direct3D.Device Direct3DDevice {
		get { return m_oDirect3DDevice; }
	}
	public Control Form {
		get { return m_oWinForm; }
	}
	/// <summary>
	/// The first parent that is a Form, however many classes its own derives through, is found
	/// once and cached. A control with no parent that is not a form gives null.
	/// </summary>
	public Form TopmostForm {
		get {
			Control oTempForm = Form;
			if (m_oTopmostForm == null) {
				// The search starts at the parent, so a control that is itself a Form but sits
				// inside another control returns an ancestor form, not itself.
				if (Form.Parent != null) {
					oTempForm = Form.Parent;
					while (!(oTempForm is Form)) {
						oTempForm = oTempForm.Parent;
					}
				} else if (!(oTempForm is Form)) {
					oTempForm = null;
				}
				// When no form is found, the null result is cached as null, so the search runs
				// again on the next read.
				m_oTopmostForm = (Form)oTempForm;
			}
			return m_oTopmostForm;
		}
	}
	/// <summary>
	/// Changing this moves every later RenderTexture2D call that is not marked relative to the
	/// upper-left corner. Text drawing ignores it.
	/// </summary>
	public Vector2 WorldViewUpperLeft {
		get { return m_o2DWorldViewUpperLeft; }
		set { m_o2DWorldViewUpperLeft = value; }
	}
	public Vector2 FontSize {
		get { return m_oFontSize; }
	}
	public Microsoft.DirectX.Direct3D.Font FontArial {
		get { return m_oFontArial; }
	}
	public Sprite SpriteEngine {
		get { return m_oSpriteEngine; }
	}
	public bool HasFocus {
		get { return m_bHasFocus; }
		set { m_bHasFocus = value; }
	}
	/// <summary>
	/// Read and reset by callers. RenderTexture2D adds one for each drawn sprite.
	/// </summary>
	public long PolygonsRendered {
		get { return m_nPolygonsRendered; }
		set { m_nPolygonsRendered = value; }
	}
	public string BackBufferSize {
		get { return m_sBackBufferSize; }
	}
	#endregion
	#region Properties - Read-Only
	/// <summary>
	/// The back-buffer width from the live device, or 0 before Initialize and after disposal.
	/// RenderLine2D divides by half of it.
	/// </summary>
	public int ScreenWidth {
		get {
			if (m_oDirect3DDevice != null) {
				return m_oDirect3DDevice.PresentationParameters.BackBufferWidth;
			}
			return 0;
		}
	}
	/// <summary>
	/// The back-buffer height with the same rules as ScreenWidth. RenderLine2D uses half of it to
	/// map Y.
	/// </summary>
	public int ScreenHeight {
		get {
			if (m_oDirect3DDevice != null) {
				return m_oDirect3DDevice.PresentationParameters.BackBufferHeight;
			}
			return 0;
		}
	}
	#endregion
}}
