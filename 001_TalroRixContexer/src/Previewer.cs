/*
 * Declares a RECT whose four ints are laid out sequentially as left, top, right, bottom for
 * interop, built from a Rectangle's edges, and a Previewer that pairs a GUID class id with a
 * title.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace TalroRix.Contexer
{
	[StructLayout(LayoutKind.Sequential)]
    public struct RECT {
        public int left;
        public int top;
        public int right;
        public int bottom;

        /// <summary>
        /// Rectangle.Right and Bottom are Left + Width and Top + Height.
        /// </summary>
        public RECT(System.Drawing.Rectangle rect){
            this.top = rect.Top;
            this.bottom = rect.Bottom;
            this.left = rect.Left;
            this.right = rect.Right;
        }
    };

    public class Previewer{
        private Guid clsid;
        private string name;

        public Guid CLSID{
            get{ 
                return this.clsid;
            }
            set{
                this.clsid = value;
            }
        }

        public string Title{
            get{
                return this.name;
            }
            set{
                this.name = value;
            }
        }
    }

}
