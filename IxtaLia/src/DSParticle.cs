using System.Drawing;
using Microsoft.DirectX;

namespace IxtaLia
{
	/// <summary>
	/// Summary description for Particle.
	/// </summary>
	public class DSParticle
	{
		/// <summary>
		/// Instances are pooled and reused; emission reassigns every field.
		/// </summary>
		public Vector3 m_vPosition;
		public Vector3 m_vVelocity;

		public double m_dCreationTime;    // Global time of creation        

		public System.Drawing.Color diffuseColor;
		public System.Drawing.Color fadeColor;
		public double m_dFadeProgression;   // 1.0 at creation,  0.0 at end of lifespan
	}
}
