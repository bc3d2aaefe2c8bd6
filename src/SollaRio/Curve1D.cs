/*
 * Wraps an XNA Curve that repeats its key range before and after its ends. After all points are
 * added, SetTangents derives smooth tangents from each key's neighbours, and GetPointOnCurve then
 * evaluates the curve at a time.
 */
using SollaRio;
using System;
using Microsoft.Xna.Framework;


namespace SollaRio
{
    class Curve1D
    {
        public Curve curveX = new Curve();

        public Curve1D()
        {
            curveX.PostLoop = CurveLoopType.Cycle;
            curveX.PreLoop = CurveLoopType.Cycle;
        }

        public void SetTangents()
        {
            // An end key uses itself as its missing neighbour. A single key therefore gets dt = 0
            // and dv = 0, takes the flat branch and never divides by zero.
            for (int i = 0; i < curveX.Keys.Count; i++)
            {
                int prev = i - 1;
                if (prev < 0)
                {
                    prev = i;
                }

                int next = i + 1;
                if (next == curveX.Keys.Count)
                {
                    next = i;
                }

                CurveKey prevK = curveX.Keys[prev];
                CurveKey nextK = curveX.Keys[next];
                CurveKey cur = curveX.Keys[i];

                SetCurveKeyTangent(ref prevK, ref cur, ref nextK);
                curveX.Keys[i] = cur;
            }
        }

        static void SetCurveKeyTangent(ref CurveKey prev, ref CurveKey cur, ref CurveKey next)
        {
            // The value change across both neighbours is split in proportion to each side's time
            // span. For keys (0,0), (10,5), (30,5), the middle key gets dt = 30 and dv = 5, so
            // TangentIn = 5*10/30 ≈ 1.67 and TangentOut = 5*20/30 ≈ 3.33.
            float dt = next.Position - prev.Position;
            float dv = next.Value - prev.Value;

            // When the neighbours hold equal values, both tangents are 0, so the curve is flat
            // through this key.
            if (Math.Abs(dv) < Single.Epsilon)
            {
                cur.TangentIn = 0;
                cur.TangentOut = 0;
            }
            else
            {
                cur.TangentIn = dv * (cur.Position - prev.Position) / dt;
                cur.TangentOut = dv * (next.Position - cur.Position) / dt;
            }
        }

        public void AddPoint(float value, float time)
        {
            curveX.Keys.Add(new CurveKey(time, value));
        }

        public float GetPointOnCurve(float time)
        {
            return curveX.Evaluate(time);
        }
    }
}
