using System;
using System.Runtime.InteropServices;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.Drawing.Text;

namespace IxtaLia {
	/// <summary>
	/// DSMesh Class.  The DSMesh class is a utility class for creating and rendering various
	/// meshes that are useful when using the DirectX SDK.
	/// </summary>
	public partial class DSMesh {
		//Private methods and properties
		private struct Vertex {
			/// <summary>
			/// Field order and sizes must match Position | Normal | Texture1: two Vector3 and two
			/// floats, 32 bytes. Resize uses Marshal.SizeOf of this struct as the vertex stride of a
			/// loaded mesh.
			/// </summary>
			public Vector3 p, n;
			public float tu, tv;
			public static readonly VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
		}
		private struct MeshVertex {
			public Vector3 p, n;
			public static readonly VertexFormats Format = VertexFormats.Position | VertexFormats.Normal;
		}
		/// <summary>
		/// Records which method built the current mesh, so OnResetDevice knows which call to
		/// repeat.
		/// </summary>
		private enum enumMeshType {
			Empty,
			Sphere,
			Cylinder,
			Text,
			Rectangle,
			Load
		}
		private const uint						m_cNumberVertsX		= 32;
		private const uint						m_cNumberVertsZ		= 32;
		private const int						m_cNumTriangles		= 1922;

		/// <summary>
		/// m_oMeshMaterials has one entry per subset, and Render draws subset i with material i.
		/// m_oMeshTextures, when not null, is indexed the same way and must be at least as long.
		/// </summary>
		private Mesh							m_oMesh;
		private Material[]						m_oMeshMaterials;
		private Texture[]						m_oMeshTextures;	

		/// <summary>
		/// Every create, load and render call goes through this device, so it must be set before
		/// any of them.
		/// </summary>
		private Device							m_oDevice;
		private Vector3							m_vMeshBounds;

		private enumMeshType						m_nType		= enumMeshType.Empty;
		/// <summary>
		/// Holds the arguments of the last create or load call, in that method's parameter order.
		/// OnResetDevice reads them back by position, so the order here and there must stay the
		/// same.
		/// </summary>
		private object[]						m_oaProperties;

		/// <summary>
		/// Creates an empty mesh that builds, loads and renders through the given device.
		/// </summary>
		public DSMesh(Device oDevice) {
			m_oDevice = oDevice;
		} // DSMesh

		/// <summary>
		/// Call OnResetDevice after you call the Device.Reset method.  This call will reset the
		/// mesh created with this instance.
		/// </summary>
		public void OnResetDevice() {
			// An Empty mesh is left as it is. Every other type is rebuilt by repeating its last
			// create or load call on the current device.
			if(m_nType == enumMeshType.Sphere) {
				// Each cast unboxes, which needs the exact stored type. The radius was boxed as
				// double and the counts as int, so any other cast throws InvalidCastException.
				CreateMeshSphere((double)m_oaProperties[0], (int)m_oaProperties[1], (int)m_oaProperties[2], 
					(Color)m_oaProperties[3], (string)m_oaProperties[4]);
			} else if(m_nType == enumMeshType.Cylinder) {
				CreateMeshCylinder((double)m_oaProperties[0], (double)m_oaProperties[1], (double)m_oaProperties[2], 
					(int)m_oaProperties[3], (int)m_oaProperties[4],
					(Color)m_oaProperties[5], (string)m_oaProperties[6]);
			} else if(m_nType == enumMeshType.Text) {
				// The thickness is stored as a float here, unlike the doubles of the other shapes.
				CreateMeshText((string)m_oaProperties[0], (int)m_oaProperties[1], 
					(float)m_oaProperties[2], (Color)m_oaProperties[3]);
			} else if(m_nType == enumMeshType.Rectangle) {
				CreateMeshRectangle((double)m_oaProperties[0], (double)m_oaProperties[1], 
					(Color)m_oaProperties[2], (string)m_oaProperties[3]);
			} else if(m_nType == enumMeshType.Load) {
				// Load reads materials and textures unless it repeats the last load of the same
				// file, so this rebuild replaces the mesh and keeps the existing material and
				// texture arrays.
				Load((string)m_oaProperties[0]);
			}
		} // OnResetDevice

		/// <summary>
		/// Ambient and diffuse both get the color, so the object keeps that color under ambient
		/// light as well as under lights. Specular and emissive stay at their defaults.
		/// </summary>
		private Material CreateMaterial(Color cColor) {
			Material			oMaterial;

			try {
				oMaterial = new Material();

				oMaterial.Ambient = cColor;
				oMaterial.Diffuse = cColor;
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMaterial Failed.", excep);
			}
			
			return oMaterial;
		} // CreateMaterial

		/// <summary>
		/// Renders a mesh with a specified world position and orientation (transform.)  This method
		/// will cause the mesh to render.
		/// </summary>
		/// <param name="matWorld">The matrix that indicates the world position/orientation where the
		/// mesh should be rendered.</param>
		public void Render(Matrix matWorld) {
			try {
				// The world transform is set only for this draw and put back to identity
				// afterwards, so later draws that rely on identity are not moved by this mesh.
				m_oDevice.SetTransform(TransformType.World, matWorld);

				Render();

				m_oDevice.SetTransform(TransformType.World, Matrix.Identity);
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.Render Failed.", excep);
			}
		} // Render

		/// <summary>
		/// Renders this mesh at the current world positon using the current device objects. The current world 
		/// position can be set manually.  This method will cause the mesh to render.
		/// </summary>
		public void Render() {
			try {
				// One DrawSubset call per material; subset numbers run from 0 to the material
				// count minus one.
				for(int nLoop=0; nLoop<m_oMeshMaterials.Length; nLoop++) {
					m_oDevice.Material = m_oMeshMaterials[nLoop];

					// With no texture array, stage 0 keeps whatever texture was set before this
					// call. A null entry in the array clears stage 0 instead.
					if(m_oMeshTextures != null) {
						m_oDevice.SetTexture(0, m_oMeshTextures[nLoop]);
					}

					m_oMesh.DrawSubset(nLoop);
				}
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.Render Failed.", excep);
			}
		} // Render	
	
		#region MASTER_SPHERE_METHOD
		/// <summary>
		/// Creates a sphere mesh with no texture applied.  The sphere mesh uses the radius specified,
		/// a white color, 20 slices and 20 stacks.  The mesh can be rendered at any time using
		/// the Render method.
		/// </summary>
		/// <param name="nRadius">The radius of the sphere mesh.  The origin is defined to be the
		/// center of the sphere.</param>
		public void CreateMeshSphere(double nRadius) {
			try {
				CreateMeshSphere(nRadius, 20, 20, Color.White, "");
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshSphere Failed.", excep);
			}
		} // CreateMeshSphere

		/// <summary>
		/// Creates a sphere mesh with no texture applied.  The sphere mesh uses the radius specified,
		/// the color specified, 20 slices and 20 stacks.  The mesh can be rendered at any time using
		/// the Render method.
		/// </summary>
		/// <param name="nRadius">The radius of the sphere mesh.  The origin is defined to be the
		/// center of the sphere.</param>
		/// <param name="cColor">The color of the sphere mesh.</param>
		public void CreateMeshSphere(double nRadius, Color cColor) {
			try {
				CreateMeshSphere(nRadius, 20, 20, cColor, "");
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshSphere Failed.", excep);
			}
		} // CreateMeshSphere

		/// <summary>
		/// Creates a sphere mesh with a texture applied.  The sphere mesh uses the radius specified,
		/// the color specified, the specified texture file, 20 slices and 20 stacks.  The mesh can 
		/// be rendered at any time using the Render method.
		/// </summary>
		/// <param name="nRadius">The radius of the sphere mesh.  The origin is defined to be the
		/// center of the sphere.</param>
		/// <param name="cColor">The color of the sphere mesh.</param>
		/// <param name="sTextureFileName">The file name of the texture to apply to the
		/// sphere mesh.</param>
		public void CreateMeshSphere(double nRadius, Color cColor, string sTextureFileName) {
			try {
				CreateMeshSphere(nRadius, 20, 20, cColor, sTextureFileName);
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshSphere Failed.", excep);
			}
		} // CreateMeshSphere

		/// <summary>
		/// Creates a sphere mesh with no texture applied.  The sphere mesh uses the radius specified,
		/// the color specified, the specified number of slices and the specified number of
		/// stacks.  The mesh can be rendered at any time using the Render method.
		/// </summary>
		/// <param name="nRadius">The radius of the sphere mesh.  The origin is defined to be the
		/// center of the sphere.</param>
		/// <param name="nSlices">The number of divisions along the + Z axis.  That is, the higher
		/// the number the more vertical curvature the sphere will have.</param>
		/// <param name="nStacks">The number of divisions around the Z axis.  That is, the higher
		/// the number the more horizontal curvature the sphere will have.</param>
		/// <param name="cColor">The color of the sphere mesh.</param>
		public void CreateMeshSphere(double nRadius, int nSlices, int nStacks, Color cColor) {
			try {
				CreateMeshSphere(nRadius, nSlices, nStacks, cColor, "");
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshSphere Failed.", excep);
			}
		} // CreateMeshSphere

		/// <summary>
		/// Creates a sphere mesh with no texture applied.  The sphere mesh uses the radius specified,
		/// the color specified, the specified number of slices and stacks and the specified texture.  
		/// The mesh can be rendered at any time using the Render method.
		/// </summary>
		/// <param name="nRadius">The radius of the sphere mesh.  The origin is defined to be the
		/// center of the sphere.</param>
		/// <param name="nSlices">The number of divisions along the + Z axis.  That is, the higher
		/// the number the more vertical curvature the sphere will have.</param>
		/// <param name="nStacks">The number of divisions around the Z axis.  That is, the higher
		/// the number the more horizontal curvature the sphere will have.</param>
		/// <param name="cColor">The color of the sphere mesh.</param>
		/// <param name="sTextureFileName">The file name of the texture to apply to the
		/// sphere mesh.</param>
		public void CreateMeshSphere(double nRadius, int nSlices, int nStacks, Color cColor, string sTextureFileName) {
			try {
				// The type and arguments are recorded before the mesh is built so OnResetDevice
				// repeats exactly this call.
				m_nType = enumMeshType.Sphere;
				m_oaProperties = new object[] {nRadius, nSlices, nStacks, cColor, sTextureFileName};

				m_oMesh = Mesh.Sphere(m_oDevice, (float)nRadius, nSlices, nStacks);
				m_oMeshMaterials = new Material[1];
				m_oMeshMaterials[0] = CreateMaterial(cColor);

				// An empty name means no texture. A null name throws here and comes back wrapped
				// in the outer exception.
				if(sTextureFileName.Length>0) {
					m_oMeshTextures = new Texture[1];
					m_oMeshTextures[0] = TextureLoader.FromFile(m_oDevice, sTextureFileName);
				} else {
					m_oMeshTextures = null;
				}
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshSphere Failed.", excep);
			}
		} // CreateMeshSphere
		#endregion

		/// <summary>
		/// Creates a cone mesh that is white and has no texture applied.  The cone is
		/// created with a default bottom radius of 0.25f and a length of 1.0f and a default
		/// white color, 20 slices and 20 stacks.  
		/// The mesh can be rendered at any time using the Render method.
		/// </summary>
		/// <param name="nBottomRadius">The radius of the cone.</param>
		/// <param name="nLength">The length of the cone.</param>
		public void CreateMeshCylinder(double nBottomRadius, double nLength) {
			try {
				CreateMeshCylinder(0, nBottomRadius, nLength, 20, 20, Color.White, "");
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshCylinder Failed.", excep);
			}
		} // CreateMeshCylinder

		/// <summary>
		/// Creates a cone mesh with no texture applied.  The cone is
		/// created with the specified bottom radius, length and color, 20 slices and 20 stacks.  
		/// The mesh can be rendered at any time using the Render method.
		/// </summary>
		/// <param name="nBottomRadius">The radius of the cone.</param>
		/// <param name="nLength">The length of the cone.</param>
		/// <param name="cColor">The color of the cone mesh.</param>
		public void CreateMeshCylinder(double nBottomRadius, double nLength, Color cColor) {
			try {
				CreateMeshCylinder(0, nBottomRadius, nLength, 20, 20, cColor, "");
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshCylinder Failed.", excep);
			}
		} // CreateMeshCylinder

		/// <summary>
		/// Creates a cone mesh with no texture applied.  The cone is
		/// created with the specified top and bottom radii, length and color, 20 slices and 20 stacks.  
		/// The mesh can be rendered at any time using the Render method.
		/// </summary>
		/// <param name="nTopRadius">The top radius of the cone.  If this value is
		/// 0 a true cone is created.</param>
		/// <param name="nBottomRadius">The bottom radius of the cone.</param>
		/// <param name="nLength">The length of the cone.</param>
		/// <param name="cColor">The color of the cone mesh.</param>
		public void CreateMeshCylinder(double nTopRadius, double nBottomRadius, double nLength, Color cColor) {
			try {
				CreateMeshCylinder(nTopRadius, nBottomRadius, nLength, 20, 20, cColor, "");
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshCylinder Failed.", excep);
			}
		} // CreateMeshCylinder

		/// <summary>
		/// Creates a cone mesh with the specified texture applied.  The cone is
		/// created with the specified top and bottom radii, length and color, 20 slices 
		/// and 20 stacks and the specified texture.
		/// The mesh can be rendered at any time using the Render method.
		/// </summary>
		/// <param name="nTopRadius">The top radius of the cone.  If this value is
		/// 0 a true cone is created.</param>
		/// <param name="nBottomRadius">The bottom radius of the cone.</param>
		/// <param name="nLength">The length of the cone.</param>
		/// <param name="cColor">The color of the cone mesh.</param>
		/// <param name="sTextureFileName">The file name of the texture to apply to the
		/// cone mesh.</param>
		public void CreateMeshCylinder(double nTopRadius, double nBottomRadius, double nLength, 
				Color cColor, string sTextureFileName) {
			try {
				CreateMeshCylinder(nTopRadius, nBottomRadius, nLength, 20, 20, cColor, sTextureFileName);
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshCylinder Failed.", excep);
			}
		} // CreateMeshCylinder

		/// <summary>
		/// Creates a cone mesh with no texture applied.  The cone is
		/// created with the specified top and bottom radii, length, color, slices and stacks.  
		/// The mesh can be rendered at any time using the Render method.
		/// </summary>
		/// <param name="nTopRadius">The top radius of the cone.  If this value is
		/// 0 a true cone is created.</param>
		/// <param name="nBottomRadius">The bottom radius of the cone.</param>
		/// <param name="nLength">The length of the cone.</param>
		/// <param name="cColor">The color of the cone mesh.</param>
		public void CreateMeshCylinder(double nTopRadius, double nBottomRadius, double nLength, 
									   int nSlices, int nStacks, Color cColor) {
			try {
				CreateMeshCylinder(nTopRadius, nBottomRadius, nLength, nSlices, nStacks, cColor, "");
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshCylinder Failed.", excep);
			}
		} // CreateMeshCylinder

		/// <summary>
		/// Creates a cone mesh with the specified texture applied.  The cone is
		/// created with the specified top and bottom radii, length and color, the specified 
		/// slices and stacks and the specified texture.
		/// The mesh can be rendered at any time using the Render method.
		/// </summary>
		/// <param name="nTopRadius">The top radius of the cone.  If this value is
		/// 0 a true cone is created.</param>
		/// <param name="nBottomRadius">The bottom radius of the cone.</param>
		/// <param name="nLength">The length of the cone.</param>
		/// <param name="cColor">The color of the cone mesh.</param>
		/// <param name="sTextureFileName">The file name of the texture to apply to the
		/// cone mesh.</param>
		public void CreateMeshCylinder(double nTopRadius, double nBottomRadius, double nLength, 
									   int nSlices, int nStacks, Color cColor, string sTextureFileName) {
			try {
				m_nType = enumMeshType.Cylinder;
				// Kept in the seven-argument order that OnResetDevice reads back.
				m_oaProperties = new object[] {nTopRadius, nBottomRadius, nLength, 
                                               nSlices, nStacks, cColor, sTextureFileName};

				m_oMesh = Mesh.Cylinder(m_oDevice, (float)nTopRadius, (float)nBottomRadius, (float)nLength,
					nSlices, nStacks);
				m_oMeshMaterials = new Material[1];
				m_oMeshMaterials[0] = CreateMaterial(cColor);

				if(sTextureFileName.Length>0) {
					m_oMeshTextures = new Texture[1];
					m_oMeshTextures[0] = TextureLoader.FromFile(m_oDevice, sTextureFileName);
				} else {
					m_oMeshTextures = null;
				}
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshCylinder Failed.", excep);
			}
		} // CreateMeshCylinder

		/// <summary>
		/// Creates a text mesh from the specified string of text and using the specified
		/// point size with a thickness of 0.3.  The mesh can be rendered at any time using the Render method.
		/// </summary>
		/// <param name="sText">The string of text to use for the text mesh.</param>
		/// <param name="nFontSize">The point size for the generated text.</param>
		public void CreateMeshText(string sText, int nFontSize, Color oColor) {
			CreateMeshText(sText, nFontSize, 0.3f, oColor);
		} // CreateMeshText

		/// <summary>
		/// Creates a text mesh from the specified string of text and using the specified
		/// point size with a thickness defined by the user.  The mesh can be rendered at any time 
		/// using the Render method.
		/// </summary>
		/// <param name="sText">The string of text to use for the text mesh.</param>
		/// <param name="nFontSize">The point size for the generated text.</param>
		/// <param name="nThickness">The thickness of the text mesh.</param>
		public void CreateMeshText(string sText, int nFontSize, float nThickness, Color oColor) {
			System.Drawing.Font			oFont = null;
			GlyphMetricsFloat[]			oaMeshGlyphMetrics;

			m_nType = enumMeshType.Text;
			m_oaProperties = new object[] {sText, nFontSize, nThickness, oColor};

			oFont = new System.Drawing.Font("Arial", (float)nFontSize);
			// The 0.001 deviation bounds how far the curved glyph outlines may stray from the
			// font; smaller values give more triangles. nThickness is the extrusion depth.
			m_oMesh = Mesh.TextFromFont(m_oDevice, oFont, sText, 0.001f, nThickness, out oaMeshGlyphMetrics);
			m_vMeshBounds = ComputeMeshBounds(oaMeshGlyphMetrics);
			oFont.Dispose();
			// Glyph metrics carry no depth, so Z is taken from the extrusion thickness.
			m_vMeshBounds.Z = nThickness;

			m_oMeshMaterials = new Material[1];
			m_oMeshMaterials[0] = CreateMaterial(oColor);
			// A single null texture makes Render clear stage 0, so a texture left by an earlier
			// draw does not show on the text.
			m_oMeshTextures = new Texture[1];
		} // CreateMeshText

		/// <summary>
		/// Width is the sum of each glyph's CellIncX. Height is the largest BlackBoxY measured from
		/// the running sum of earlier CellIncY values. Take glyphs with CellIncX 0.6 and 0.5,
		/// CellIncY 0, and BlackBoxY 0.7 and 0.5: the bounds are (1.1, 0.7, 0). An empty glyph
		/// array gives a zero vector.
		/// </summary>
		private Vector3 ComputeMeshBounds(GlyphMetricsFloat[] oaGlyphs) { 
			float fWidth = 0;
			float fHeight = 0;
			float nGlyphOffsetY = 0;
			float nGlyphHeight = 0;

			foreach(Microsoft.DirectX.Direct3D.GlyphMetricsFloat oGlyph in oaGlyphs) {
				fWidth  += oGlyph.CellIncX;		//Differential between the origins' of any two glyphs.
												//This value also identifies the width of each glyph.
                nGlyphHeight = nGlyphOffsetY + oGlyph.BlackBoxY;   //The height of the black box enclosing the glyph.
                if (nGlyphHeight > fHeight)
                {
                    fHeight = nGlyphHeight;  //The total height of the mesh glyph box.
                }

                nGlyphOffsetY += oGlyph.CellIncY;         //Differential between the origins' of any two glyphs.
			}

			return new Vector3(fWidth, fHeight, 0);
		} // ComputeMeshBounds

		/// <summary>
		/// Creates a rectangular polygonal mesh with no texture applied.  The rectangular mesh is
		/// created with the specified width and height and is white.
		/// The mesh can be rendered at any time using the Render method.
		/// </summary>
		/// <param name="nWidth">The width of the rectangle.</param>
		/// <param name="nHeight">The height of the rectangle.</param>
		public void CreateMeshRectangle(double nWidth, double nHeight) {
			try {
				CreateMeshRectangle(nWidth, nHeight, System.Drawing.Color.White, "");
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshRectangle Failed.", excep);
			}
		} // CreateMeshRectangle

		/// <summary>
		/// Creates a rectangular polygonal mesh with no texture applied.  The rectangular mesh is
		/// created with the specified width and height and color.
		/// The mesh can be rendered at any time using the Render method.
		/// </summary>
		/// <param name="nWidth">The width of the rectangle.</param>
		/// <param name="nHeight">The height of the rectangle.</param>
		/// <param name="cColor">The color of the rectangle mesh.</param>
		public void CreateMeshRectangle(double nWidth, double nHeight, Color cColor) {
			try {
				CreateMeshRectangle(nWidth, nHeight, cColor, "");
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshRectangle Failed.", excep);
			}
		} // CreateMeshRectangle

		/// <summary>
		/// Creates a flat rectangular mesh (a box of no depth) with the specified width, height,
		/// color and texture.  The mesh can be rendered at any time using the Render method.
		/// </summary>
		/// <param name="nWidth">The width of the rectangle.</param>
		/// <param name="nHeight">The height of the rectangle.</param>
		/// <param name="cColor">The color of the rectangle mesh.</param>
		/// <param name="sTextureFileName">The file name of the texture to apply to the
		/// rectangle mesh.</param>
		public void CreateMeshRectangle(double nWidth, double nHeight, Color cColor, string sTextureFileName) {
			try {
				m_nType = enumMeshType.Rectangle;
				m_oaProperties = new object[] {nWidth, nHeight, cColor, sTextureFileName};

				m_oMesh = Mesh.Box(m_oDevice, (float)nWidth, (float)nHeight, 0f);
				m_oMeshMaterials = new Material[1];
				m_oMeshMaterials[0] = CreateMaterial(cColor);

				if(sTextureFileName.Length>0) {
					m_oMeshTextures = new Texture[1];
					m_oMeshTextures[0] = TextureLoader.FromFile(m_oDevice, sTextureFileName);
				} else {
					m_oMeshTextures = null;
				}
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.CreateMeshRectangle Failed.", excep);
			}
		} // CreateMeshRectangle

		/// <summary>
		/// Loads a mesh from the specified filename.
		/// </summary>
		/// <param name="sMeshFileName">The filename (including path) of the mesh to load.</param>
		public void Load(string sMeshFileName) {
			string						sDirectory = "";
			int							nIndex = -1;
			ExtendedMaterial[]			oMaterials = null;
			bool						bReload = (m_nType == enumMeshType.Load && (string)m_oaProperties[0] == sMeshFileName);

			try {
				m_nType = enumMeshType.Load;
				m_oaProperties = new object[] {sMeshFileName};

				//First load the specified mesh
				m_oMesh = Mesh.FromFile(sMeshFileName, MeshFlags.SystemMemory, m_oDevice, out oMaterials);
				// Texture names in the file are taken relative to the mesh's folder. Only a
				// backslash counts as a separator. With none, nIndex is -1, the directory is
				// empty, and the names resolve against the current directory.
				nIndex = sMeshFileName.LastIndexOf("\\");
				sDirectory = sMeshFileName.Substring(0, nIndex+1);

				// Materials and textures come from the file unless this repeats the last load of
				// the same file (as OnResetDevice does), whose arrays are kept.
				if(m_oMeshTextures == null || !bReload) {
					m_oMeshTextures = new Texture[oMaterials.Length];
					m_oMeshMaterials = new Material[oMaterials.Length];

					for(int nLoop=0; nLoop<oMaterials.Length; nLoop++) {
						m_oMeshMaterials[nLoop] = oMaterials[nLoop].Material3D;

						// Ambient copies diffuse, as CreateMaterial does, so ambient light shows
						// the model in its own colors.
						m_oMeshMaterials[nLoop].Ambient = m_oMeshMaterials[nLoop].Diffuse;

						// A material with no texture file leaves a null entry, and Render then
						// clears stage 0 for that subset.
						if(oMaterials[nLoop].TextureFilename != null) {
							m_oMeshTextures[nLoop] = TextureLoader.FromFile(m_oDevice, sDirectory + 
								oMaterials[nLoop].TextureFilename);	
						} // if							
					} // for
				}
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.Load Failed.", excep);
			}
		} // Load
		
		/// <summary>
		/// Resizes the current mesh by altering each vertex by the indicated value.
		/// </summary>
		/// <param name="nResize">Operand to resize each vertex by.</param>
		public void Resize(double nResize) {
			// Positions and normals are multiplied in place by the same factor, and the normals are
			// then brought back to unit length. A loaded mesh is taken to have the Vertex layout;
			// the sphere, cylinder, text and rectangle meshes have the MeshVertex layout.
			VertexBuffer						oVertexBuffer = m_oMesh.VertexBuffer;
			Vertex[]							oaVertices = null;
			MeshVertex[]						oaMeshVertices = null;
			Vertex								oVertex = new Vertex();
			int									nNumVertsInLock = m_oMesh.NumberVertices;
			int									nVertexSize = (m_nType == enumMeshType.Load) ? Marshal.SizeOf(oVertex) : Marshal.SizeOf(typeof(MeshVertex));
			int									nVertexOffset = 0;

			try {
				// The first pass locks all NumberVertices vertices from offset 0, so the loop ends
				// after one pass. With 100 vertices the offset goes from 0 to 100 and the
				// condition fails.
				while(nVertexOffset<m_oMesh.NumberVertices) {
					// The lock offset is in bytes: the vertex index times the vertex stride. The
					// one-element rank array asks for an array of nNumVertsInLock vertices.
					if(m_nType == enumMeshType.Load) {
						oaVertices = (Vertex[])oVertexBuffer.Lock(nVertexSize*nVertexOffset, typeof(Vertex), 
							0, new Int32[] {nNumVertsInLock});

						for(int nLoop=0; nLoop<oaVertices.Length; nLoop++) {
							// Vector3 is a struct, but Multiply called directly on the array element
							// changes the element itself. On a local copy the change would be lost.
							oaVertices[nLoop].n.Multiply((float)nResize);
							oaVertices[nLoop].n.Normalize();
							oaVertices[nLoop].p.Multiply((float)nResize);
						}
					} else {
						oaMeshVertices = (MeshVertex[])oVertexBuffer.Lock(nVertexSize*nVertexOffset, typeof(MeshVertex), 
							0, new Int32[] {nNumVertsInLock});

						for(int nLoop=0; nLoop<oaMeshVertices.Length; nLoop++) {
							oaMeshVertices[nLoop].n.Multiply((float)nResize);
							oaMeshVertices[nLoop].n.Normalize();
							oaMeshVertices[nLoop].p.Multiply((float)nResize);
						}
					}

					oVertexBuffer.Unlock();

					nVertexOffset += nNumVertsInLock;

					if((nVertexOffset+nNumVertsInLock)>m_oMesh.NumberVertices) {
						nNumVertsInLock = (nVertexOffset + nNumVertsInLock) - m_oMesh.NumberVertices;
					}
				}
			}
			catch(Exception excep) {
				throw new Exception("IxtaLia.DSMesh.Resize Failed.", excep);
			}
		} // Resize

		public Vector3 MeshBounds {
			get {
				// Bounds exist only for text meshes, with X and Y from the glyph metrics and Z the
				// thickness. Any other type throws.
				if(m_nType == enumMeshType.Text) {
					return m_vMeshBounds;
				} else {
					throw new Exception("MeshBounds are not implimented yet for this mesh type.");
				}
			}
		}
	}
}
