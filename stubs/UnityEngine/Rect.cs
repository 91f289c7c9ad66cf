// Stand-in for the Unity engine's Rect: a 2D rectangle (x, y, width, height) with edges and containment.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        public float x;

        public float y;

        public float width;

        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Vector2 position, Vector2 size)
        {
            x = position.x;
            y = position.y;
            width = size.x;
            height = size.y;
        }

        /// <summary>
        /// Read-only in this stub, unlike Unity, where setting xMin or xMax moves that edge and
        /// keeps the other in place; size and position likewise have no setters here.
        /// </summary>
        public float xMin => x;

        public float xMax => x + width;

        public Vector2 size => new Vector2(width, height);

        public Vector2 position => new Vector2(x, y);

        public static bool operator ==(Rect a, Rect b)
        {
            return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
        }

        public static bool operator !=(Rect a, Rect b)
        {
            return !(a == b);
        }

        public bool Equals(Rect other)
        {
            return this == other;
        }

        public override bool Equals(object other)
        {
            return other is Rect r && Equals(r);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, width, height);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
