/*
 * Distances between two integer grid points, with the squared form computed in integer arithmetic.
 */
using UnityEngine;

namespace ProjectAutomata {
    public static class DistanceMetrics {

        public static float EuclideanSquared(Int2 p1, Int2 p2)
        {
            int x = p1.x - p2.x;
            int y = p1.y - p2.y;
            // For example, (1,2) and (4,6) give 9 + 16 = 25, so Euclidean returns 5.
            return x * x + y * y;
        }

        public static float Euclidean(Int2 p1, Int2 p2)
        {
            return Mathf.Sqrt(EuclideanSquared(p1, p2));
        }
    }
}
