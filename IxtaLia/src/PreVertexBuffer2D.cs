using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxtaLia {
	/// <summary>
	/// PreVertexBuffer2D - specifically used for 2D rendering
	/// </summary>
	public class PreVertexBuffer2D {
		/// <summary>
		/// Uses Custom Vertices specifically for 2D rendering
		/// </summary>
		public CustomVertex.TransformedTextured v0, v1, v2, v3;
	}
}
