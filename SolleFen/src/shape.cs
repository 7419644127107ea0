/*
 * Defines a node template backed by an optional PNG image, with its geometry computed around a
 * centre point that the caller supplies. The size used everywhere comes from the image, or from
 * GlobalInfo's unit size when there is none. The bound, icon and text rectangles and the
 * connection points all follow that size. Draw paints the image, an outline coloured by the draw
 * style, an icon and a text label, using GlobalInfo's shared pens, brushes and fonts.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using DorveNia;
using DorveNia.Global;

namespace SolleFen
{
	public class Shape : IDisposable
	{
	
		/// <summary>
		/// Null means no usable image was found, and ImageSize then falls back to the unit size.
		/// </summary>
		private Bitmap backimg=null;
		private string shapename;

		/// <summary>
		/// Chooses the connection point in OutputPos: Main is the bottom centre, Sub the middle of
		/// the right edge, and any other value the middle of the left edge.
		/// </summary>
		public enum OutputStyle{
			Main,
			Sub,
			Jump
		}

		#region the constructor

		/// <summary>
		/// Looks for name.png in the current directory first, then under the install folder's
		/// images\shapes. If neither exists, no image is loaded.
		/// </summary>
		public Shape(string name)
		{

			string filename=name+".png";
			if(!File.Exists(filename)){
				filename=CommonFunctions.InstallPath+@"images\shapes\"+filename;
			}
			if(File.Exists( filename)){
				using(FileStream fs=new FileStream(filename,FileMode.Open,FileAccess.Read))
				using(Bitmap img=new Bitmap(fs))
				{
					// A copy, so the file is closed. A zero-sized image counts as no image, so Draw
					// outlines the bounds instead.
					if (img.Height != 0 && img.Width != 0)
						backimg = new Bitmap(img);
				}
			}
			shapename=name;
		}

		/// <summary>
		/// The image's size, or the unit size of the drawing style when there is no image.
		/// </summary>
		private Size ImageSize{get{return backimg!=null ? backimg.Size : GlobalInfo.UnitSize;}}

		/// <summary>
		/// Halves with integer division: a 121 by 51 shape centred at (200,100) has its top left at
		/// (140,75).
		/// </summary>
		public Point TopLeft(Point location)
		{
			Size sz=new Size();
			sz.Width=ImageSize.Width/2;
			sz.Height=ImageSize.Height/2;
			return location-sz;
		}

		public Rectangle BoundRect(Point location){
			return new Rectangle(TopLeft(location),ImageSize);
		}

		/// <summary>
		/// A fixed 32 by 32 square, 5 pixels in from the left edge and centred vertically on
		/// location, independent of the shape's height.
		/// </summary>
		public Rectangle IconRect(Point location)
		{
			return new Rectangle(){X=BoundRect(location).X+5,Y=location.Y-16,Size=new Size(32,32)};
		}

		/// <summary>
		/// Leaves 40 pixels on the left for the icon and 5-pixel margins elsewhere. A 120 by 50
		/// shape at (200,100) gives a text box at (180,80), 75 by 40.
		/// </summary>
		public Rectangle TextRect(Point location)
		{
			Rectangle ret=new Rectangle();
			Rectangle rect=this.BoundRect(location);
			ret.X=rect.Left+40;
			ret.Y=rect.Top + 5;
			ret.Size=new Size(rect.Width-45,rect.Height-10);
			return ret;
		}

		#endregion

		public string Name{get{return  shapename;}}


		#region draw the shape

		/// <summary>
		/// The outline is drawn when there is no image or the style is not Regular, so a regular
		/// shape with an image shows no border. Pens, brushes and fonts come from GlobalInfo and
		/// are not disposed here. Text is centred vertically and left-aligned in TextRect.
		/// </summary>
		public virtual void Draw(Graphics gra,Point pos,Bitmap icon,string text,DrawStyle style)
		{
			Rectangle rect=BoundRect(pos);
			if(backimg!=null)
				gra.DrawImage(backimg,rect);
			Pen pen;
			switch(style)
			{
				case DrawStyle.Regular:
					pen=GlobalInfo.FrontPen;
					break;
				case DrawStyle.Focus:
					pen=GlobalInfo.FocusPen;
					break;
				case DrawStyle.Select:
					pen=GlobalInfo.SelectPen;
					break;
				default:
					pen=GlobalInfo.FrontPen;
					break;
			}
			if( backimg==null || style!=DrawStyle.Regular)
				gra.DrawRectangle(pen,rect);

			if(icon!=null)
				gra.DrawImage(icon,this.IconRect(pos));

			StringFormat strFor = new StringFormat(StringFormatFlags.DisplayFormatControl);
			strFor.LineAlignment = StringAlignment.Center;
			strFor.Alignment = StringAlignment.Near;
			gra.DrawString(text,GlobalInfo.FontUnitText,GlobalInfo.FrontBrush,this.TextRect(pos),strFor);
			strFor.Dispose();
		}
		#endregion

		#region get the connect position
		/// <summary>
		/// Top centre of the bound: for a 50-high shape at (200,100) this is (200,75).
		/// </summary>
		public virtual Point InputPos(Point pos)
		{
			return new Point(pos.X,pos.Y-ImageSize.Height/2);
		}

		public virtual Point OutputPos(Point pos,OutputStyle output)
		{
			if(output==OutputStyle.Main)
				return new Point(pos.X,pos.Y+ImageSize.Height/2);
			else if(output==OutputStyle.Sub)
				return new Point(pos.X+ImageSize.Width/2,pos.Y);
			else
				return new Point(pos.X-ImageSize.Width/2,pos.Y);
		}
		#endregion

		#region Dispose part
		/// <summary>
		/// Implemented explicitly, so callers must cast to IDisposable, as ShapeBase does.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				shapename=null;
			}
			if(backimg!=null)
				backimg.Dispose();
		}

		~Shape()
		{
			Dispose(false);
		}

		#endregion
	}
}
