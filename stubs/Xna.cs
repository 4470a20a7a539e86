// Stand-in for the game's API: the XNA math types that the mod and its host use.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public static readonly Vector2 Zero = new Vector2(0f, 0f);

        public float X;

        public float Y;

        public Vector2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public float Length() => (float)Math.Sqrt(this.X * this.X + this.Y * this.Y);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);

        public static Vector2 operator *(Vector2 a, float scale) => new Vector2(a.X * scale, a.Y * scale);

        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;

        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector2 && (Vector2)obj == this;

        public override int GetHashCode() => this.X.GetHashCode() * 31 + this.Y.GetHashCode();

        /// <summary>
        /// Gives "(x, y)", whereas XNA writes a Vector2 as {X:x Y:y}.
        /// </summary>
        public override string ToString() => "(" + this.X + ", " + this.Y + ")";
    }

    public struct Point
    {
        public int X;

        public int Y;
    }

    public struct Rectangle
    {
        public int X;

        public int Y;

        public int Width;

        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public int Top => this.Y;

        public Point Center => new Point { X = this.X + this.Width / 2, Y = this.Y + this.Height / 2 };
    }

    public struct Color
    {
        public static readonly Color White = new Color { R = 255, G = 255, B = 255 };

        /// <summary>
        /// All zeros here; XNA's Color also has an alpha byte, which is 255 in both Black and
        /// White.
        /// </summary>
        public static readonly Color Black = new Color();

        public byte R;

        public byte G;

        public byte B;
    }
}
