/*
 * A serializable pair of ints used as a 2D integer vector. It has component-wise add and subtract,
 * scalar multiply in either order, a float length, and value equality. GetHashCode and Equals both
 * use only x and y.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    public struct Int2
    {
        /// <summary>
        /// A static field, not a constant or readonly, so code that assigns to it changes "zero"
        /// for every user.
        /// </summary>
        public static Int2 zero = new Int2(0, 0);

        public int x;
        public int y;

        public Int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static float Length(int x, int y)
        {
            // The components are cast before squaring, so large values do not overflow int
            // arithmetic. Length(3, 4) = 5.
            float fx = (float)x;
            float fy = (float)y;

            return Mathf.Sqrt(fx * fx + fy * fy);
        }

        public void Set(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public float length
        {
            get { return Int2.Length(x, y); }
        }

        public static Int2 operator +(Int2 l, Int2 r)
        {
            return new Int2(l.x + r.x, l.y + r.y);
        }

        public static Int2 operator -(Int2 l, Int2 r)
        {
            return new Int2(l.x - r.x, l.y - r.y);
        }

        public static Int2 operator *(int c, Int2 v)
        {
            return new Int2(c * v.x, c * v.y);
        }

        /// <summary>
        /// Gives the same result as `c * v`, so a scalar works on either side.
        /// </summary>
        public static Int2 operator *(Int2 v, int c)
        {
            return new Int2(c * v.x, c * v.y);
        }

        public static bool operator ==(Int2 l, Int2 r)
        {
            return l.x == r.x && l.y == r.y;
        }

        public static bool operator !=(Int2 l, Int2 r)
        {
            return l.x != r.x || l.y != r.y;
        }

        public override string ToString()
        {
            return "{ " + x + ", " + y + " }";
        }

        /// <summary>
        /// Equal x and y give equal inputs to the combiner, so values that are equal hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return Utils.CombineHashCodes(x.GetHashCode(), y.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            // Any non-Int2 object, null included, compares unequal.
            if (!(obj is Int2))
                return false;

            Int2 o = (Int2)obj;

            return x == o.x && y == o.y;
        }
    }
}
