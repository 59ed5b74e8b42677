using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxtaLia {
	/// <summary>
	/// PreVertexBuffer
	/// </summary>
	public class PreVertexBuffer {
		/// <summary>
		/// Uses positioned, colored and textured Custom Vertices
		/// </summary>
		public CustomVertex.PositionColoredTextured v0, v1, v2, v3;
	}
}
