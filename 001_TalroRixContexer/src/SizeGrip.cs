/*
 * Holds a generic old/new value pair for change events and a static renderer that draws the system
 * size grip. GripRenderer paints the grip once into a cached bitmap, and for the TopLeft, TopRight
 * and BottomLeft modes it mirrors that bitmap by drawing with negative sizes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace TalroRix.Contexer {
    // ReSharper disable once MemberCanBeInternal
    public class OldNewEventArgs<T>: EventArgs
        {
        T oldValue;
        T newValue;
        public OldNewEventArgs( T oldValue, T newValue )
            {
            OldValue = oldValue;
            NewValue = newValue;
            }
        public T OldValue
            {
            get { return oldValue; }
            protected set { oldValue = value; }
            }
        public T NewValue
            {
            get { return newValue; }
            protected set { newValue = value; }
            }
        }

    // ReSharper disable once MemberCanBeInternal
    public sealed class GripRenderer
        {
        /// <summary>
        /// Shared by all calls and rebuilt when it is missing, when colors are refreshed, or when a
        /// different size is requested, so alternating sizes redraw it every time.
        /// </summary>
        static Bitmap bitmap;
        /// <summary>
        /// The constructor is private because every member is static.
        /// </summary>
        GripRenderer()
            { }
        static void CreateBitmap( Graphics graphics, Size size, bool refreshColors )
            {
            if( bitmap == null || refreshColors || size != bitmap.Size )
                {
                bitmap = new Bitmap( size.Width, size.Height, graphics );
                using( Graphics g = Graphics.FromImage( bitmap ) )
                    {
                    ControlPaint.DrawSizeGrip( g, SystemColors.ButtonFace,
                        0, 0, size.Width, size.Height );
                    }
                }
            }

        public static void RefreshSystemColors( Graphics g, Size size )
            {
            CreateBitmap( g, size, true );
            }

        public static void Render( Graphics g, Point location, Size size, GripAlignMode mode )
            {
            CreateBitmap( g, size, false );

            switch( mode )
                {
                case GripAlignMode.TopLeft:
                    size.Height = -size.Height;
                    size.Width = -size.Width;
                    break;
                case GripAlignMode.TopRight:
                    size.Height = -size.Height;
                    break;
                case GripAlignMode.BottomLeft:
                    size.Width = -size.Width;
                    break;
                }

            // A negative size makes DrawImage mirror the bitmap, drawing leftward or upward from
            // the point, and shifting the point by the size keeps the same rectangle. For TopLeft
            // at (100, 50) with 16 × 16, the size becomes -16 × -16 and drawing starts at (116,
            // 66), covering 100–116 and 50–66.
            if( size.Width < 0 )
                {
                location.X -= size.Width;
                }
            if( size.Height < 0 )
                {
                location.Y -= size.Height;
                }

            g.DrawImage( Bitmap, location.X, location.Y, size.Width, size.Height );
            }

        public static void Render( Graphics g, Point location, GripAlignMode mode )
            {
            // A 16 × 16 grip is used when no size is given.
            Render( g, location, new Size( 16, 16 ), mode );
            }

        static Bitmap Bitmap => bitmap;
        }

    }
