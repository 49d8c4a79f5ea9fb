/*
 * Static 2D geometry helpers; the Vector3 methods work on the ground plane using only x and z.
 * DistancePointToLines drives the main path: for each consecutive pair of points it projects the
 * point onto that pair's line through PointLineIntersection. That method solves a perpendicular
 * against the line with LineIntersection, and LineSegmentCheck then keeps the result only if it
 * falls between the pair. RotatePoint and Angle stand alone.
 */
using System;
using UnityEngine;

public sealed class GeometryHelper
{
    /// <summary>
    /// Returns whether O lies in the bounding box of P and Q, edges included; for a point already
    /// on the line this means it lies between them. dMin always gets the distance to the nearer
    /// endpoint.
    /// </summary>
    public static bool LineSegmentCheck(Vector2 O, Vector2 P, Vector2 Q, ref float dMin)
    {
        bool check = false;
        float d0 = Vector3.Distance(O, P);
        float d1 = Vector3.Distance(O, Q);
        if (Mathf.Min(P.x, Q.x) <= O.x && Mathf.Max(P.x, Q.x) >= O.x &&
            Mathf.Min(P.y, Q.y) <= O.y && Mathf.Max(P.y, Q.y) >= O.y )
            check = true;

        if (d0 < d1)
            dMin = d0;
        else
            dMin = d1;

        return check;
    }

    public static bool SegmentIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, ref Vector2 intersection)
    {
        // Zero means the lines are parallel or coincident, and intersection is then left
        // unchanged.
        float d = (p1.x - p2.x) * (p3.y - p4.y) - (p1.y - p2.y) * (p3.x - p4.x);
        if (d == 0)
        {
            return false;
        }

        float x = ((p3.x - p4.x) * (p1.x * p2.y - p1.y * p2.x) - (p1.x - p2.x) * (p3.x * p4.y - p3.y * p4.x)) / d;
        float y = ((p3.y - p4.y) * (p1.x * p2.y - p1.y * p2.x) - (p1.y - p2.y) * (p3.x * p4.y - p3.y * p4.x)) / d;
        Vector2 P = new Vector2(x, y);

        // Containment is tested on x and y against the ranges of each segment.
        if (x < Math.Min(p1.x, p2.x) || x > Math.Max(p1.x, p2.x) || y < Math.Min(p1.y, p2.y) || y > Math.Max(p1.y, p2.y))
        {
            return false;
        }

        if (x < Math.Min(p3.x, p4.x) || x > Math.Max(p3.x, p4.x) || y < Math.Min(p3.y, p4.y) || y > Math.Max(p3.y, p4.y))
        {
            return false;
        }
        intersection = P;
        return true;
    }

    public static bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, ref Vector2 intersection)
    {
        float A1 = p2.x - p1.x, B1 = p3.x - p4.x;
        float C1;
        float A2 = p2.y - p1.y, B2 = p3.y - p4.y;
        C1 = p1.x - p3.x;
        float C2 = p1.y - p3.y;
        // Cramer's rule gives the parameter along p1→p2 as det_A1C / det_A1A2. Example: p1 (0,0),
        // p2 (2,0), p3 (1,-1), p4 (1,1) give 2/4 = 0.5, so the result is (1,0). The lines are
        // unbounded here.
        float det_A1C = B2 * C1 - B1 * C2;
        float det_A1A2 = A2 * B1 - A1 * B2;
        float T = det_A1C * A1;
        intersection.x = p1.x + T / det_A1A2;
        T = det_A1C * A2;
        intersection.y = p1.y + T / det_A1A2;
        return true;
    }

    public static float DistancePointToLines(Vector3 point, params Vector3[] linePoints )
    {
        int size = linePoints.Length;
        int count = size - 1;
        float d = 0;
        float dMin = float.MaxValue;

        // With two points the result is the perpendicular distance if its foot lies between them,
        // else float.MaxValue. With more points each pair recurses and the minimum is kept, and
        // fewer than two points return float.MaxValue.
        if (count == 1)
        {
            Vector3 intersec = PointLineIntersection(point, linePoints[0], linePoints[1], ref d);
            Vector2 p = new Vector2(intersec.x, intersec.z);
            Vector2 o0 = new Vector2(linePoints[0].x, linePoints[0].z);
            Vector2 o1 = new Vector2(linePoints[1].x, linePoints[1].z);
            float d0 = 0;
            bool check = LineSegmentCheck(p, o0, o1, ref d0);

            if (check)
                return d;
            else
            {
                return float.MaxValue;
            }
        }
        else
        {
            for (int k = 0; k < count; k++)
            {
                d = DistancePointToLines(point, linePoints[k], linePoints[k + 1]);
                if (d < dMin)
                    dMin = d;

            }
        }
        return dMin;
    }

    public static Vector3 PointLineIntersection(Vector3 point, Ray ray, ref float d)
    {
        Vector3 origin = ray.origin;
        Vector3 direction = ray.direction;

        // Cross with up is (-direction.z, 0, direction.x), which is horizontal and perpendicular
        // to the ray.
        Vector3 perpendicular = Vector3.Cross(direction, Vector3.up);
        
        Vector2 origin2d = new Vector2(origin.x, origin.z);
        Vector2 origin2Pd = new Vector2(origin.x + ray.direction.x, origin.z + direction.z);

        Vector2 point2d = new Vector2(point.x, point.z);
        Vector2 point2Pd = new Vector2(point.x + perpendicular.x, point.z + perpendicular.z);

        Vector2 intersection = Vector2.zero;
        LineIntersection(origin2d, origin2Pd, point2d, point2Pd, ref intersection);

        Vector3 perpIntesection = new Vector3(intersection.x, 0, intersection.y);

        // The foot has y = 0, so d also includes the point's height.
        d = Vector3.Distance(point, perpIntesection);
        return perpIntesection;
    }

    public static Vector3 PointLineIntersection(Vector3 point, Vector3 origin, Vector3 end, ref float d)
    {
        Vector3 direction = end - origin;
        direction.Normalize();
        Ray ray = new Ray(origin, direction);
        return PointLineIntersection(point, ray, ref d); 
    }

    public static Vector2 RotatePoint(Vector2 pivot, float angle, Vector2 p)
    {
        var r = new Vector2();
        var s = Mathf.Sin(angle);
        var c = Mathf.Cos(angle);

        // translate point back to origin:
        p.x -= pivot.x;
        p.y -= pivot.y;


        float xnew = p.x * c - p.y * s;
        float ynew = p.x * s + p.y * c;

        // translate point back:
        r.x = xnew + pivot.x;
        r.y = ynew + pivot.y;
        return r;
    }

    public static float Angle(Vector2 from, Vector2 to)
    {
        float angle = Vector2.Angle(from, to);
        // The cross product's z is positive when to is counter-clockwise from from, so the result
        // is a clockwise angle in 0..360. Example: from (1,0) to (0,1) gives 270, and to (0,-1)
        // gives 90.
        if (Vector3.Cross(from, to).z > 0)
            angle = 360 - angle;
        return angle;
    }
}
