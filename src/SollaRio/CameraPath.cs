/*
 * Moves a camera along time-keyed position and rotation curves. Fill it with AddEntry, call
 * Compile once to set tangents, then call Update each frame to advance the accumulated time and
 * read Position and Rotation.
 */
using Microsoft.Xna.Framework;

namespace SollaRio
{
    public class CameraPath
    {
        Curve3D cameraCurvePosition = new Curve3D();
        Curve3D cameraCurveRotation = new Curve3D();

        public Vector3 Position;
        public Vector3 Rotation;
        public float MSec;

        public void AddEntry(Vector3 pos, Vector3 rot, float time)
        {
            cameraCurvePosition.AddPoint(pos, time);
            cameraCurveRotation.AddPoint(rot, time);
        }

        public void Update(float msec)
        {
            // Time accumulates from zero, so a path replays only by resetting MSec.
            MSec += msec;
            Position = cameraCurvePosition.GetPointOnCurve(MSec);
            Rotation = cameraCurveRotation.GetPointOnCurve(MSec);
        }

        public void Compile()
        {
            cameraCurvePosition.SetTangents();
            cameraCurveRotation.SetTangents();
        }
    }
}
