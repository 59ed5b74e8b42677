/*
 * Draws a text mesh that sways about three axes. The constructor builds the mesh once. Each
 * Advance call nudges three rotation angles back and forth between fixed limits. Render3D turns
 * those angles into a world matrix, sets its own camera on the shared device and draws the mesh.
 */
using System;
using System.Drawing;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace MetalMarines
{
    public class DSBouncingText
    {
        /// <summary>
        /// Each axis keeps a signed step (the Dir field) and an accumulated angle in radians;
        /// Advance flips the step's sign once the angle passes a limit.
        /// </summary>
        private double m_nLoadingMsg_XRotateDir = m_cLOADINGMSG_XROTATESPEED;
        private double m_nLoadingMsg_XRotateAngle = 0.0;

        private double m_nLoadingMsg_YRotateDir = m_cLOADINGMSG_YROTATESPEED;
        private double m_nLoadingMsg_YRotateAngle = 0.0;

        private double m_nLoadingMsg_ZRotateDir = m_cLOADINGMSG_ZROTATESPEED;
        private double m_nLoadingMsg_ZRotateAngle = 0.0;

        private System.Drawing.Color m_oColor = System.Drawing.Color.White;

        private const double m_cLOADINGMSG_XROTATESPEED = 0.01;
        private const double m_cLOADINGMSG_YROTATESPEED = 0.05;
        private const double m_cLOADINGMSG_ZROTATESPEED = 0.001;

        DSGraphicsWrapper m_oGraphicsWrapper = null;

        DSMesh m_oLoadingMesh = null;

        public DSBouncingText(DSGraphicsWrapper oGraphicsWrapper, System.Drawing.Color oColor, string sMessage)
        {
            m_oGraphicsWrapper = oGraphicsWrapper;
            m_oColor = oColor;

            m_oLoadingMesh = new DSMesh(oGraphicsWrapper.Direct3DDevice);

            m_oLoadingMesh.CreateMeshText(sMessage, 10, m_oColor);
        }

        public void Advance(double nElapsedTime)
        {
            //Text jiggle
            if (m_nLoadingMsg_XRotateAngle > 0.1)
            {
                m_nLoadingMsg_XRotateDir = m_cLOADINGMSG_XROTATESPEED * -1;
            }

            if (m_nLoadingMsg_XRotateAngle < -0.1)
            {
                m_nLoadingMsg_XRotateDir = m_cLOADINGMSG_XROTATESPEED;
            }

            m_nLoadingMsg_XRotateAngle += m_nLoadingMsg_XRotateDir / 2;


            if (m_nLoadingMsg_YRotateAngle > 1.000f)
            {
                m_nLoadingMsg_YRotateDir = m_cLOADINGMSG_YROTATESPEED * -1;
            }

            // The lower Y limit is 0.05 * -2 * 10 = -1.0, which mirrors the 1.0 upper limit; Y
            // moves 0.025 per call.
            if (m_nLoadingMsg_YRotateAngle < (m_cLOADINGMSG_YROTATESPEED * -2 * 10))
            {
                m_nLoadingMsg_YRotateDir = m_cLOADINGMSG_YROTATESPEED;
            }

            m_nLoadingMsg_YRotateAngle += (m_nLoadingMsg_YRotateDir / 2);


            if (m_nLoadingMsg_ZRotateAngle > 0.1)
            {
                m_nLoadingMsg_ZRotateDir = m_cLOADINGMSG_ZROTATESPEED * -1;
            }

            if (m_nLoadingMsg_ZRotateAngle < -0.1)
            {
                m_nLoadingMsg_ZRotateDir = m_cLOADINGMSG_ZROTATESPEED;
            }

            // Z adds the full 0.001 step rather than half, so it drifts slowest.
            m_nLoadingMsg_ZRotateAngle += m_nLoadingMsg_ZRotateDir;
        }

        public void Render3D()
        {
            Vector3 vecCamFrom = new Vector3(0.0f, -0.0f,  -20.0F);
            Vector3 vecCamAt = new Vector3(0.0f, 0.0f, 0.0f);
            Matrix mat = Matrix.Identity;

            // The half-bounds translation comes first, so the X, Y and Z rotations turn the mesh
            // about that offset point.
            mat = Matrix.Translation(-m_oLoadingMesh.MeshBounds.X / 2f, -m_oLoadingMesh.MeshBounds.Y / 2f, m_oLoadingMesh.MeshBounds.Z / 2f) *
                Matrix.RotationX(Convert.ToSingle(m_nLoadingMsg_XRotateAngle)) * Matrix.RotationY(Convert.ToSingle(m_nLoadingMsg_YRotateAngle)) * Matrix.RotationZ(Convert.ToSingle(m_nLoadingMsg_ZRotateAngle));

            // View and projection are overwritten on every call, so later drawing inherits this
            // camera at z = -20 aimed at the origin.
            m_oGraphicsWrapper.Direct3DDevice.Transform.View = Matrix.LookAtLH(vecCamFrom, vecCamAt, new Vector3(0, 1, 0));
            m_oGraphicsWrapper.Direct3DDevice.Transform.Projection = Matrix.PerspectiveFovLH(0.78f, 1, 1.0F, 1000.0F);
            m_oLoadingMesh.Render(mat);
        }


    }
}
