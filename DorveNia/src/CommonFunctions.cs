/*
 * Geometry helpers for axis-aligned lines and rectangles, plus a cached install folder lookup and
 * a layered-window check. GetLineRect turns a segment into a hit-test rectangle through
 * NormalRect. RectangleCollection uses that rectangle to test segments and polylines against its
 * rectangles, stopping at the first hit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;
using System.IO;

namespace DorveNia
{
	/// <summary>
	/// comman function collection.
	/// </summary>
	public class CommonFunctions
	{
		/// <summary>
		/// Pads across the line by width on each side and trims 2 from each end along it; e.g.
		/// (10,0) to (10,50) with width 2 gives X 8, Y 2, width 4, height 46. A diagonal is padded
		/// by width both ways.
		/// </summary>
		public static Rectangle GetLineRect(Point from, Point to, int width)
		{
			Size size = new Size(to.X-from.X,to.Y-from.Y);
			Rectangle rt = NormalRect(new Rectangle(from,size));
			if(from.X==to.X)
			{
				rt.Inflate(width,-2);
			}
			else if(from.Y==to.Y)
			{
				rt.Inflate(-2,width);
			}
			else
				rt.Inflate(width,width);

			return rt;
		}
		public static Rectangle GetLineRect(Point from, Point to)
		{
			return GetLineRect(from,to,2);
		}
		///<!---------------------------------------------->
		///<summary>change rect width and height to positive.</summary>
		public static Rectangle NormalRect(Rectangle rt)
		{
			// A negative size means the rectangle was built from its far corner; e.g. X 10 with
			// width -5 becomes X 5 (the old Right) with width 5.
			Rectangle n = rt;
			if(n.Width<0)
			{
				n.X = n.Right;
				n.Width = -n.Width;
			}
			if(n.Height<0)
			{
				n.Y = n.Bottom;			
				n.Height = -n.Height;
			}
			return n;
		}
		public static int LineLength(Point[] polyline)
		{
			if(polyline == null || polyline.Length < 2)
			{
				return 0;
			}
			int len = 0;
			// Each segment is treated as axis-aligned: vertical ones count their Y span and all
			// others only their X span, so (0,0) to (3,4) adds 3.
			for(int i=0;i<polyline.Length-1;i++)
			{
				if(polyline[i].X == polyline[i+1].X)
				{
					len += Math.Abs(polyline[i].Y - polyline[i+1].Y);
				}
				else
				{
					len += Math.Abs(polyline[i].X - polyline[i+1].X);
				}
			}
			return len;
		}
		///////////////////////////////////////////////////////////////////////////////////
		static string _InstallPath = null;
		public static bool AdvanceFeature
		{
			get
			{
				// True when the platform reports support for layered windows.
				return OSFeature.Feature.GetVersionPresent(OSFeature.LayeredWindows)!=null;
			}
		}

		public static String InstallPath
		{
			get
			{
				// Computed once, on first read, as the parent of the working directory at that
				// moment plus a trailing backslash; e.g. a working folder App\bin yields App\ as a
				// full path.
				if(_InstallPath == null)
				{
					_InstallPath = Directory.GetCurrentDirectory();
					DirectoryInfo info = new DirectoryInfo(_InstallPath);

					_InstallPath = info.Parent.FullName;

                    _InstallPath += "\\";
                }
				return _InstallPath;
			}
		}



	}

	///<!---------------------------------------------->
	///<summary>class represent a collection of rectangles.</summary>
	public class RectangleCollection: List<Rectangle>
	{
		public RectangleCollection()
		{
		}
		public RectangleCollection(List<Rectangle> rects)
		{
			if(rects!=null && rects.Count > 0)
				this.AddRange(rects);
		}
		public bool IsIntersect(Rectangle rt)
		{
			foreach(Rectangle rect in this)
			{
				if(rect.IntersectsWith(rt))
				{
					return true;
				}
			}
			return false;
		}
		public bool IsIntersect(Point from,Point to)
		{
			Rectangle rt = CommonFunctions.GetLineRect(from,to,2);
			return IsIntersect(rt);
		}
		public bool IsIntersect(Point[] polyline)
		{
			if(polyline == null || polyline.Length < 2)
			{
				return false;
			}

			// Each pair of consecutive points is tested as a segment with 2 pixel padding, and the
			// first hit ends the search.
			for(int i=0;i<polyline.Length;i++)
			{
				if(i+1 < polyline.Length)
				{
					if(IsIntersect(polyline[i],polyline[i+1]))
						return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Hides List.Contains, so this tests whether any rectangle contains the point rather than
        /// whether an equal rectangle is stored.
        /// </summary>
        public new bool Contains(Point pos)
        {
            bool ret = false;
            foreach (Rectangle rt in this)
            {
                if (rt.Contains(pos))
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

	}


}
