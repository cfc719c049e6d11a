/*
 * A floating-point rectangle stored as its four edges, with position, size and center computed
 * from them on each read. The geometry tests do their work in ref/out overloads, and the by-value
 * overloads copy their arguments and forward to them. Equality compares the four edges exactly,
 * with no tolerance.
 */
using System ;
using Microsoft.Xna.Framework ;

namespace Boost.Engine.Calculate
{
    public struct RectangleF
    {
        public float Left ;
        public float Top ;
        public float Right ;
        public float Bottom ;

        public RectangleF ( float left , float top , float right , float bottom )
        {
            this.Left = left ;
            this.Top = top ;
            this.Right = right ;
            this.Bottom = bottom ;
        }

        public override string ToString ()
        {
            // Prints the derived position and size rather than the stored edges, so (2,3,12,8)
            // shows as X:2 Y:3 Width:10 Height:5.
            return String.Format( "X:{0} Y:{1} Width:{2} Height:{3}" , new object[] { this.X , this.Y , this.Width , this.Height } ) ;
        }

        public override bool Equals ( object obj )
        {
            return ( obj is RectangleF ) &&
                   ( this == ( RectangleF )obj ) ;
        }

        public override int GetHashCode ()
        {
            // XOR of the edge hashes gives equal rectangles equal hashes, as == requires, but
            // mirrored values such as (1,2,2,1) and (2,1,1,2) collide.
            return Left.GetHashCode() ^ Top.GetHashCode() ^ Right.GetHashCode() ^ Bottom.GetHashCode() ;
        }

        public float X
        {
            get
            {
                return Left ;
            }
        }

        public float Y
        {
            get
            {
                return Top ;
            }
        }

        public float Width
        {
            get
            {
                return Right - Left ;
            }
        }

        public float Height
        {
            get
            {
                return Bottom - Top ;
            }
        }

        public Vector2 Location
        {
            get
            {
                return new Vector2( Left , Top ) ;
            }
            // Moves only the top-left corner while Right and Bottom stay, so the size changes:
            // (0,0,10,10) with Location (4,4) becomes (4,4,10,10), Width 6. Offset moves without
            // resizing.
            set
            {
                Left = value.X ;
                Top = value.Y ;
            }
        }

        public Vector2 Center
        {
            get
            {
                return new Vector2( X + Width * 0.5f , Y + Height * 0.5f ) ;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // True only when all four edges are zero, which is the value Empty returns and
                // Intersect gives for no overlap; a zero-size rectangle away from the origin is
                // not empty.
                return X == 0.0f && Y == 0.0f && Width == 0.0f && Height == 0.0f ;
            }
        }

        public void Offset ( Vector2 offset )
        {
            Offset( offset.X , offset.Y ) ;
        }

        public void Offset ( float x , float y )
        {
            Left += x ;
            Top += y ;
            Right += x ;
            Bottom += y ;
        }

        /// <summary>
        /// Each side moves outward by the given amount, so Width grows by twice horizontally;
        /// negative values shrink, and shrinking by more than half the size leaves Right below
        /// Left.
        /// </summary>
        public void Inflate ( float horizontally , float vertically )
        {
            Left -= horizontally ;
            Top -= vertically ;
            Right += horizontally ;
            Bottom += vertically ;
        }

        public bool Contains ( float x , float y )
        {
            return Contains( new Vector2( x , y ) ) ;
        }

        public bool Contains ( Vector2 point )
        {
            bool result ;

            this.Contains( ref point , out result ) ;

            return result ;
        }

        public void Contains ( ref Vector2 point , out bool result )
        {
            // Half-open test: the left and top edges count as inside, the right and bottom edges
            // do not, so (10,5) is outside (0,0,10,10).
            result = point.X >= Left && point.Y >= Top && point.X < Right && point.Y < Bottom ;
        }

        public bool Contains ( RectangleF rectangle )
        {
            bool result ;

            Contains( ref rectangle , out result ) ;

            return result ;
        }

        public void Contains ( ref RectangleF rectangle , out bool result )
        {
            // Unlike the point test, all four edges are inclusive here, so a rectangle contains
            // itself.
            result = ( rectangle.Left >= Left ) && ( rectangle.Top >= Top ) && ( rectangle.Right <= Right ) && ( rectangle.Bottom <= Bottom ) ;
        }

        public static RectangleF Empty
        {
            get
            {
                return new RectangleF( 0f , 0f , 0f , 0f ) ;
            }
        }

        public static RectangleF Intersect ( RectangleF a , RectangleF b )
        {
            RectangleF result ;

            Intersect( ref a , ref b , out result ) ;

            return result ;
        }

        public static void Intersect ( ref RectangleF a , ref RectangleF b , out RectangleF result )
        {
            // Takes the larger left/top and the smaller right/bottom: (0,0,10,10) and (5,5,20,20)
            // give (5,5,10,10).
            float left = Math.Max( a.Left , b.Left ) ;
            float right = Math.Min( a.Right , b.Right ) ;
            float top = Math.Max( a.Top , b.Top ) ;
            float bottom = Math.Min( a.Bottom , b.Bottom ) ;

            // The overlap must have positive area; rectangles that only touch, such as (0,0,10,10)
            // and (10,0,20,10), give right == left and return Empty.
            if ( ( right > left ) && ( bottom > top ) )
            {
                result = new RectangleF( left , top , right , bottom ) ;
            }
            else
            {
                result = RectangleF.Empty ;
            }
        }

        public static RectangleF Union ( RectangleF a , RectangleF b )
        {
            RectangleF result ;

            Union( ref a , ref b , out result ) ;

            return result ;
        }

        public static void Union ( ref RectangleF a , ref RectangleF b , out RectangleF result )
        {
            // Bounding box of both inputs with no special case for Empty, which counts as a real
            // rectangle at the origin: the union of (2,2,4,4) with Empty is (0,0,4,4).
            float left = Math.Min( a.Left , b.Left ) ;
            float right = Math.Max( a.Right , b.Right ) ;
            float top = Math.Min( a.Top , b.Top ) ;
            float bottom = Math.Max( a.Bottom , b.Bottom ) ;

            result = new RectangleF( left , top , right , bottom ) ;
        }

        public static bool operator ==( RectangleF a , RectangleF b )
        {
            return ( a.Left == b.Left ) && ( a.Top == b.Top ) && ( a.Right == b.Right ) && ( a.Bottom == b.Bottom ) ;
        }

        public static bool operator !=( RectangleF a , RectangleF b )
        {
            return !( a == b ) ;
        }

        public static bool RectangleCircle ( RectangleF r , Vector2 center , float radius )
        {
            // Tests the center against the rectangle grown by radius on every side, with strict
            // bounds, so the corners are square: for (0,0,10,10) and radius 1, a center at
            // (10.9,10.9) counts as a hit.
            return ( center.X > r.Left - radius && center.X < r.Right + radius ) &&
                   ( center.Y > r.Top - radius && center.Y < r.Bottom + radius ) ;
        }
    }
}
