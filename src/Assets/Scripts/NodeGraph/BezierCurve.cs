/*
 * A 2D cubic Bezier curve built from start and end points and two tangent directions, which are
 * scaled by the points' spacing before being stored. GetPoint evaluates the curve at t, placing
 * the control points at the endpoints offset by the stored tangents times a caller-given
 * magnitude.
 */
using UnityEngine;

namespace NodeGraph {
    public struct BezierCurve
    {
        public Vector2 tangent1;
        public Vector2 tangent2;
        public Vector2 startPos;
        public Vector2 endPos;


        const float TAN_SCALE = 1.0f;

        public BezierCurve(Vector2 _tangent1, Vector2 _tangent2, Vector2 _startPos, Vector2 _endPos)
        {
            float x_Len = Mathf.Abs(_endPos.x - _startPos.x);
            float y_Len = Mathf.Abs(_endPos.y - _startPos.y);
            
            // The scale is min(|dx|,100)/max(|dy|,100). For dx=50 and dy=400 it gives 0.125, and
            // for dx=300 and dy=20 it gives 1, so it never exceeds 1. When the ends share x it is
            // 0, and the control points collapse onto the endpoints.
            x_Len = Mathf.Min(x_Len, 100.0f);
            y_Len = Mathf.Max(y_Len, 100.0f);
            float tanMag = 1.0f / y_Len;
            tanMag *= x_Len;
            tanMag *= TAN_SCALE;

            tangent1 = _tangent1 * tanMag;
            tangent2 = _tangent2 * tanMag;
            startPos = _startPos;
            endPos = _endPos;
        }

        /// <summary>
        /// Repeats the constructor's scaling so an existing curve can be reshaped in place.
        /// </summary>
        public void SetCurve(Vector2 _tangent1, Vector2 _tangent2, Vector2 _startPos, Vector2 _endPos)
        {
            float x_Len = Mathf.Abs(_endPos.x - _startPos.x);
            float y_Len = Mathf.Abs(_endPos.y - _startPos.y);
            
            x_Len = Mathf.Min(x_Len, 100.0f);
            y_Len = Mathf.Max(y_Len, 100.0f);
            float tanMag = 1.0f / y_Len;
            tanMag *= x_Len;
            tanMag *= TAN_SCALE;

            tangent1 = _tangent1 * tanMag;
            tangent2 = _tangent2 * tanMag;
            startPos = _startPos;
            endPos = _endPos;
        }

        public Vector2 GetPoint(float t, float tangentMag)
        {
            Vector2 controlPoint1 = startPos + tangent1 * tangentMag;
            // The second control point is offset from endPos, so callers pass the end tangent
            // already facing the direction the curve should arrive from.
            Vector2 controlPoint2 = endPos + tangent2 * tangentMag;

            // The four coefficients sum to 1 for any t; t=0 returns startPos and t=1 returns
            // endPos.
            float firstCoef   =   Mathf.Pow(1.0f - t, 3.0f);
            float secondCoef  = 3*Mathf.Pow(1.0f - t, 2.0f) * (              t );
            float thirdCoef   = 3*(1.0f -              t  ) * (Mathf.Pow(t, 2.0f));
            float fourthCoef  =   Mathf.Pow(              t, 3.0f);            

            return 
                firstCoef  * startPos     + //start
                secondCoef * controlPoint1 + //t1
                thirdCoef  * controlPoint2 + //t2
                fourthCoef * endPos        ; //end
        }
    }

}
