using Microsoft.Xna.Framework;

namespace SollaRio
{
    /// <summary>
    /// A looping curve through points in space: one Curve1D per axis.
    /// </summary>
    public class Curve3D
    {
        Curve1D mCurveX = new Curve1D();
        Curve1D mCurveY = new Curve1D();
        Curve1D mCurveZ = new Curve1D();

        public void AddPoint(Vector3 point, float time)
        {
            mCurveX.AddPoint(point.X, time);
            mCurveY.AddPoint(point.Y, time);
            mCurveZ.AddPoint(point.Z, time);
        }

        /// <summary>
        /// Call after all points are added.
        /// </summary>
        public void SetTangents()
        {
            mCurveX.SetTangents();
            mCurveY.SetTangents();
            mCurveZ.SetTangents();
        }

        public Vector3 GetPointOnCurve(float time)
        {
            return new Vector3(mCurveX.GetPointOnCurve(time), mCurveY.GetPointOnCurve(time), mCurveZ.GetPointOnCurve(time));
        }
    }
}
