/*
 * Holds a polyline for a vehicle to follow, precomputed into segments that carry cumulative start
 * and end distances and a unit direction. It converts between distance along the path and world
 * position. The constructor builds the points and segments once. GetPositionRotationAtPoint finds
 * the segment covering a distance, starting from a hint index the caller keeps, then interpolates
 * the position and blends headings near segment joints. GetClosestPointOnPathToPoint maps a world
 * point back to a distance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata;

[SavegameSpecialSerialized]
public class VehiclePath
{
    [SavegameSerialized] public List<Vector3> path;

    [SavegameSerialized] public PathSegment[] segments;

    [SavegameSerialized] public float length;

    public VehiclePath()
    {
        //empty
    }

    public VehiclePath(IEnumerable<Vector3> path, bool isReversed = true)
    {
        IEnumerable<Vector3> points = path;
        // Points are reversed by default, so the last input point becomes the start of the path.
        if (isReversed)
            points = points.Reverse();
        this.path = points.ToList();

        List<PathSegment> pathSegmentList = ListPool<PathSegment>.Get();
        float distanceSoFar = 0.0f;
        // One segment is made per consecutive pair of points; with fewer than two points there are
        // no segments and length stays 0.
        for (int index = 0; index < this.path.Count - 1; ++index)
        {
            PathSegment pathSegment;
            int segmentEnd;
            // d1 and d2 are cumulative distances: for points (0,0,0), (3,0,0), (3,4,0) the
            // segments span 0–3 and 3–7, and length is 7.
            PathSegment item = new PathSegment()
            {
                index1 = index,
                index2 = segmentEnd = index + 1,
                d1 = distanceSoFar,
                d2 = distanceSoFar + (this.path[index] - this.path[segmentEnd]).magnitude,
            };
            pathSegment = item;
            // A zero-length segment gets a zero direction vector.
            pathSegment.direction = (this.path[pathSegment.index2] - this.path[pathSegment.index1]).normalized;
            pathSegmentList.Add(pathSegment);
            distanceSoFar = pathSegment.d2;
        }
        this.segments = pathSegmentList.ToArray();
        this.length = distanceSoFar;
        // The pooled list is returned only after it has been copied into the array.
        ListPool<PathSegment>.Return(pathSegmentList);
    }

    public float GetClosestPointOnPathToPoint(Vector3 p)
    {
        float minDistance = float.MaxValue;
        // Stays float.MaxValue when there are no segments.
        float result = float.MaxValue;

        float d = 0;
        for (int i = 0; i < segments.Length; i++)
        {
            PathSegment seg = segments[i];
            Vector3 start = this.path[seg.index1];
            Vector3 end = this.path[seg.index2];
            Vector3 nearestPointOfSegment = GetClosestPointOnLineSegment(start, end, p);

            float distance = Vector3.Distance(p, nearestPointOfSegment);
            if (minDistance > distance)
            {
                minDistance = distance;
                // Gives the distance from the segment start to the nearest point added to the
                // prior length.
                result = d + (nearestPointOfSegment - start).magnitude;
            }

            // d holds the start distance of the next segment, which matches that segment's d1.
            d += (end - start).magnitude;
        }

        return result;
    }

    private static Vector3 GetClosestPointOnLineSegment(Vector3 A, Vector3 B, Vector3 P)
    {
        Vector3 AP = P - A;       //Vector from A to P   
        Vector3 AB = B - A;       //Vector from A to B  

        float magnitudeAB = AB.sqrMagnitude;     //Magnitude of AB vector (it's length squared)     
        float ABAPproduct = Vector3.Dot(AP, AB);    //The DOT product of a_to_p and a_to_b     
        // Projection parameter of P on AB, clamped to the endpoints: for A=(0,0,0), B=(10,0,0),
        // P=(4,3,0) it is 40/100 = 0.4, which gives (4,0,0).
        float distance = ABAPproduct / magnitudeAB; //The normalized "distance" from a to your closest point  

        if (distance < 0)     //Check if P projection is over vectorAB     
        {
            return A;

        }
        else if (distance > 1f)
        {
            return B;
        }
        else
        {
            return A + AB * distance;
        }
    }

    /// <summary>
    /// Returns the index of a segment whose [d1, d2] range includes p, or -1. It checks the hint
    /// first, then walks only forward or only backward depending on which side of the hint p lies,
    /// so repeated queries at nearby distances stay short.
    /// </summary>
    private int FindSegmentContainingPoint(float p, int searchHint)
    {
        if (ReferenceEquals(segments, null) || segments.Length == 0)
            return -1;

        // An out-of-range hint falls back to the first segment.
        if (searchHint < 0 || searchHint >= this.segments.Length)
            searchHint = 0;

        PathSegment start = this.segments[searchHint];
        // Both ends are inclusive, so a distance that sits exactly on a joint matches the hint
        // segment first.
        if (start.d1 <= p && start.d2 >= p)
            return searchHint;

        // Distances below 0 or beyond the path length match no segment, and the walk returns -1.
        int increment = p > start.d2 ? 1 : -1;
        int i = searchHint + increment;
        while (i >= 0 && i < this.segments.Length)
        {
            PathSegment segment = this.segments[i];
            if (segment.d1 <= p && segment.d2 >= p)
                return i;
            i += increment;
        }
        return -1;
    }

    public Vector3 GetPositionAtPoint(float p, ref int segmentSearchIndexHint)
    {
        this.GetPositionRotationAtPoint(p, out Vector3 position, out _, ref segmentSearchIndexHint);
        return position;
    }

    public bool GetPositionRotationAtPoint(
      float p,
      out Vector3 position,
      out Quaternion rotation,
      ref int segmentSearchIndexHint)
    {
        int index = this.FindSegmentContainingPoint(p, segmentSearchIndexHint);
        if (index == -1)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            return false;
        }
        // The hint is updated on success, so a caller moving along the path keeps searching near
        // its last segment.
        segmentSearchIndexHint = index;
        float point01 = this.segments[index].GetNormalizedPoint01(p);
        // The first and last segments use their own direction, because the blending below needs a
        // segment on both sides.
        if (index == 0 || index == this.segments.Length - 1)
        {
            rotation = Quaternion.LookRotation(this.segments[index].direction);
        }
        else
        {
            Vector3 previousDirection = this.segments[index - 1].direction;
            Vector3 currentDirection = this.segments[index].direction;
            Vector3 nextDirection = this.segments[index + 1].direction;
            // In the first 10% of a segment the heading blends from halfway between the previous
            // and current directions toward the current one; point01 0.05 remaps to 0.25, which
            // gives a lerp factor of 0.75.
            if (point01 < 0.1f)
            {
                rotation = Quaternion.LookRotation(Vector3.Lerp(previousDirection, currentDirection, 0.5f + FloatRemap.Remap(point01, 0.0f, 0.1f, 0.0f, 0.5f)), Vector3.up);
            }
            else if (point01 > 0.9f)
            {
                // In the last 10% the heading blends from the current direction toward halfway to
                // the next one, so headings on both sides of a joint meet at the midpoint.
                rotation = Quaternion.LookRotation(Vector3.Lerp(currentDirection, nextDirection, FloatRemap.Remap(point01, 0.9f, 1f, 0.0f, 0.5f)), Vector3.up);
            }
            else
            {
                rotation = Quaternion.LookRotation(this.segments[index].direction);
            }
        }
        // Position is a straight interpolation between the segment's two points.
        position = Vector3.Lerp(this.path[this.segments[index].index1], this.path[this.segments[index].index2], point01);
        return true;
    }

    [SavegameSpecialSerialized]
    public class PathSegment : ISavegameSerializable
    {
        [SavegameSerialized] public int index1;
        [SavegameSerialized] public int index2;
        [SavegameSerialized] public Vector3 direction;
        [SavegameSerialized] public float d1;
        [SavegameSerialized] public float d2;

        public PathSegment()
        {
        }

        public float GetNormalizedPoint01(float p)
        {
            // Fraction of the way through the segment; a zero-length segment gives 0/0 = NaN,
            // which is mapped to 0.
            float point01 = (p - this.d1) / (this.d2 - this.d1);
            if (float.IsNaN(point01))
                point01 = 0.0f;
            return point01;
        }

        public void Deserialize(BinaryReader reader)
        {
            // Read order must match Serialize exactly: two ints, three direction floats, then d1
            // and d2.
            this.index1 = reader.ReadInt32();
            this.index2 = reader.ReadInt32();
            this.direction = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            this.d1 = reader.ReadSingle();
            this.d2 = reader.ReadSingle();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(this.index1);
            writer.Write(this.index2);
            writer.Write(this.direction.x);
            writer.Write(this.direction.y);
            writer.Write(this.direction.z);
            writer.Write(this.d1);
            writer.Write(this.d2);
        }
    }
}
