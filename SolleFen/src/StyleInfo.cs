/*
 * Holds the pens, brushes, fonts and unit size that drawing code reads, in a lazily created
 * singleton whose fields the static properties wrap. On creation the defaults are built first.
 * Then, if draw.cfg is valid, the front and background pens and brushes, the three fonts and the
 * unit size are replaced from it, while the focus and select styles keep their defaults. Each
 * setter disposes the old object, stores a clone of the new one and raises OnGlobalChange so
 * listeners can redraw. Static helpers convert colours, font styles, points and rectangles to and
 * from the strings the settings use.
 */
using System;
using System.Drawing;

using DorveNia.Global;

namespace SolleFen
{
	/// <summary>
	/// Signature of OnGlobalChange. Listeners get no hint of which style changed and must reread
	/// what they need.
	/// </summary>
	public delegate void GlobalChangeEvent();

	/// <summary>
	/// this class do not care of the content of the item
	/// </summary>
	public class GlobalInfo:IDisposable
	{
		// Never null, so a style set while no canvas listens raises it safely.
		public event GlobalChangeEvent OnGlobalChange = delegate { };

		/// <summary>
		/// Each of these objects is owned by the instance. It is disposed before being replaced by
		/// a setter, LoadSetting or ResetDefault, and again on Dispose.
		/// </summary>
		protected Pen penFront;
		protected Pen penFrontFocus;
		protected Pen penFrontSelect;
		protected Pen penBackground;
		protected Brush brushFocus;
		protected Brush brushSelect;
		protected Brush brushFront;
		protected Brush brushBackground;
		protected Font fontUnitText;
		protected Font fontNote;
		protected Font fontTitle;
		protected Size size; 

		#region Constructor and Init default style

		/// <summary>
		/// Created on the first read of Instance.
		/// </summary>
		private static GlobalInfo instance;
		/// <summary>
		/// ResetDefault must run before LoadSetting, since LoadSetting disposes each field it
		/// replaces without a null check. A missing or invalid draw.cfg leaves all defaults in
		/// place.
		/// </summary>
		protected GlobalInfo()
		{
			//create the default values
			ResetDefault();
			//load the settings from file.
			ConfigTool config=new ConfigTool("draw.cfg");
			if(config.Valid)
				LoadSetting(config);
		}

		#endregion

		#region Global settings properties


		/// <summary>
		/// The setter stores a clone, so the caller keeps ownership of the object it passed. The
		/// getter returns the stored object itself, which this class disposes on the next set or on
		/// Release. Every style property below follows the same pattern.
		/// </summary>
		[System.ComponentModel.DisplayName("前景画笔")]
		public static Pen FrontPen    
		{
			get{return Instance.penFront;}
			set{if(Instance.penFront!=null) Instance.penFront.Dispose();Instance.penFront=(Pen)value.Clone();Instance.OnGlobalChange();}
		}

		[System.ComponentModel.DisplayName("焦点画笔")]
		public static Pen FocusPen    
		{
			get{return Instance.penFrontFocus;}
			set{if(Instance.penFrontFocus!=null) Instance.penFrontFocus.Dispose();Instance.penFrontFocus=(Pen)value.Clone();Instance.OnGlobalChange();}
		}

		[System.ComponentModel.DisplayName("前景焦点画刷")]
		public static Brush FocusBrush    
		{
			get{return Instance.brushFocus;}
			set{if(Instance.brushFocus!=null) Instance.brushFocus.Dispose();Instance.brushFocus=(Brush)value.Clone();Instance.OnGlobalChange();}
		}
		[System.ComponentModel.DisplayName("选择状态画笔")]
		public static Pen SelectPen    
		{
			get{return Instance.penFrontSelect;}
			set{if(Instance.penFrontSelect!=null) Instance.penFrontSelect.Dispose();Instance.penFrontSelect=(Pen)value.Clone();Instance.OnGlobalChange();}
		}

		[System.ComponentModel.DisplayName("选择状态画刷")]
		public static Brush SelectBrush    
		{
			get{return Instance.brushSelect;}
			set{if(Instance.brushSelect!=null) Instance.brushSelect.Dispose();Instance.brushSelect=(Brush)value.Clone();Instance.OnGlobalChange();}
		}

		[System.ComponentModel.DisplayName("背景画笔")]
		public static Pen BackPen    
		{
			get{return Instance.penBackground;}
			set{if(Instance.penBackground!=null) Instance.penBackground.Dispose();Instance.penBackground=(Pen)value.Clone();Instance.OnGlobalChange();}
		}

		[System.ComponentModel.DisplayName("前景画刷")]
		public static Brush FrontBrush    
		{
			get{return Instance.brushFront;}
			set{if(Instance.brushFront!=null) Instance.brushFront.Dispose();Instance.brushFront=(Brush)value.Clone();Instance.OnGlobalChange();}
		}

		[System.ComponentModel.DisplayName("背景画刷")]
		public static Brush BackBrush    
		{
			get{return Instance.brushBackground;}
			set{if(Instance.brushBackground!=null) Instance.brushBackground.Dispose();Instance.brushBackground=(Brush)value.Clone();Instance.OnGlobalChange();}
		}

		[System.ComponentModel.DisplayName("前景字体")]
		public  static Font FontUnitText    
		{
			get{return Instance.fontUnitText;}
			set{if(Instance.fontUnitText!=null) Instance.fontUnitText.Dispose();Instance.fontUnitText=(Font)value.Clone();Instance.OnGlobalChange();}
		}

		[System.ComponentModel.DisplayName("标题字体")]
		public static Font FontTitle     
		{
			get{return Instance.fontTitle;}
			set{if(Instance.fontTitle!=null) Instance.fontTitle.Dispose();Instance.fontTitle=(Font)value.Clone();Instance.OnGlobalChange();}
		}

		[System.ComponentModel.DisplayName("注释字体")]
		public static Font FontNote     
		{
			get{return Instance.fontNote;}
			set{if(Instance.fontNote!=null) Instance.fontNote.Dispose();Instance.fontNote=(Font)value.Clone();Instance.OnGlobalChange();}
		}

		/// <summary>
		/// Size is a value type, so it is stored as is with no dispose or clone, but it still
		/// raises OnGlobalChange.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public static Size UnitSize     
		{
			get{return Instance.size;}
			set{Instance.size=value;Instance.OnGlobalChange();}
		}
		#endregion

		#region Load and save settings

		/// <summary>
		/// Each key falls back to the given default when draw.cfg lacks it. These defaults differ
		/// in part from ResetDefault's: with a valid file that lacks Background.Brush.Color, the
		/// background brush becomes black rather than white.
		/// </summary>
		private void LoadSetting(ConfigTool config)
		{

			Color clr=ColorFromString((string)config.ReadValue("Front.Pen.Color","#000000"));
			// The value is unboxed as double before the narrowing cast, so ReadValue must return a
			// boxed double here. Any other boxed type throws InvalidCastException.
			float width=(float)(double)config.ReadValue("Front.Pen.Width",1.0);
			penFront.Dispose();
			penFront=new Pen(clr,width);

			clr=ColorFromString((string)config.ReadValue("Front.Brush.Color","#101010"));
			brushFront.Dispose();
			brushFront=new SolidBrush(clr);


			clr=ColorFromString((string)config.ReadValue("Background.Pen.Color","#C0C0C0"));
			width=(float)(double)config.ReadValue("Background.Pen.Width",1.0);
			penBackground.Dispose();
			penBackground=new Pen(clr,width);

			clr=ColorFromString((string)config.ReadValue("Background.Brush.Color","#000000"));
			brushBackground.Dispose();
			brushBackground=new SolidBrush(clr);

			fontUnitText.Dispose();
			fontUnitText=createFont(config,"Fonts.UnitType");
			fontNote.Dispose();
			fontNote=createFont(config,"Fonts.Note");
			fontTitle.Dispose();
			fontTitle=createFont(config,"Fonts.Title");

			// Read as "width,height" through PointFromString. The default "120,50" gives 120 by
			// 50, and a value without a comma gives 0 by 0.
			size=new Size(PointFromString((string)config.ReadValue("Unit.Size","120,50")));
		}

		/// <summary>
		/// Reads Family, Size and Style under the given key prefix. It falls back to the message
		/// box font's family and point size, and to Regular. A Style such as "Bold|Italic" yields
		/// both flags.
		/// </summary>
		private Font createFont(ConfigTool config,string path)
		{
			string FontFamilyName=(string)config.ReadValue(path+".Family",SystemFonts.MessageBoxFont.FontFamily.GetName(0));
			float fontSize=(float)(double)config.ReadValue(path+".Size",(double)SystemFonts.MessageBoxFont.SizeInPoints);
			FontStyle style=GlobalInfo.FontStyleFromString((string)config.ReadValue(path+".Style",FontStyleToString(FontStyle.Regular)));
			return new Font(FontFamilyName,fontSize,style);
		}

		private void SaveSetting()
		{
		}
		#endregion

		#region Default values
		/// <summary>
		/// Disposes the current objects and builds fresh ones. It does not raise OnGlobalChange, so
		/// listeners are not told. Focus and select brushes use alpha 80 so they tint rather than
		/// cover what lies beneath. The fonts are clones of SystemFonts so the instance owns them
		/// and ReleaseRes can dispose them.
		/// </summary>
		public void ResetDefault()
		{
			//release the resource.
			ReleaseRes();
			//create the items again.
			penFront=new Pen(Color.FromArgb(000,000,000));
			penBackground=new Pen(Color.FromArgb(192,192,192));
			penFrontFocus=new Pen(Color.FromArgb(157,8,13));           
			penFrontSelect=new Pen(Color.FromArgb(46,48,146));
			brushFront=new SolidBrush(Color.FromArgb(050,050,050));
			brushFocus=new SolidBrush(Color.FromArgb(80,157,8,13));
			brushSelect=new SolidBrush(Color.FromArgb(80,46,48,146));
			brushBackground=new SolidBrush(Color.FromArgb(255,255,255));
			fontUnitText=(Font)SystemFonts.IconTitleFont.Clone();           
			fontNote=(Font)SystemFonts.MessageBoxFont.Clone();              
			fontTitle=(Font)SystemFonts.CaptionFont.Clone();
			size=new Size(120,50);
		}


		#endregion

		#region load and unload the styles
		/// <summary>
		/// The first read runs the constructor, including the draw.cfg load. Every static style
		/// property goes through here.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public static GlobalInfo Instance
		{
			get
			{
				if( instance== null)
					instance=new GlobalInfo();
				return instance;
			}
		}
		/// <summary>
		/// Does nothing if Instance was never read, so it never creates the singleton just to
		/// dispose it.
		/// </summary>
		public static void Release()
		{
			if(instance!=null)
				instance.Dispose();
		}
		#endregion

		#region Convert to/from string functions
		/// <summary>
		/// Accepts "#RRGGBB", "r,g,b" or a colour name. Null or blank gives black. Short hex is left-padded
		/// with zeros, so "#FF" becomes "0000FF". Longer hex keeps the first six digits, so
		/// "#12345678" becomes "123456".
		/// </summary>
		public static Color ColorFromString(string name)
		{
			if(name==null) return Color.FromArgb(000,000,000);	

			name=name.Trim();
			if(name.Length==0) return Color.FromArgb(000,000,000);

			if(name[0]=='#')
			{
				name = name.Remove(0,1);
				while(name.Length<6)
					name = '0' + name;
				if(name.Length>6)
					name = name.Substring(0,6);

				// A non-hex digit makes Convert.ToInt32 throw FormatException.
				int r = System.Convert.ToInt32(name.Substring(0,2),16);
				int g = System.Convert.ToInt32(name.Substring(2,2),16);
				int b = System.Convert.ToInt32(name.Substring(4,2),16);
				return Color.FromArgb(r,g,b);
			}
			else if(name.IndexOf(',')>=0)
			{
				string sR = "0";
				string sG = "0";
				string sB = "0";
				int i = 0;
				string[] rs = name.Split(',');
				foreach(string str in rs)
				{
					if(str != null && str != "")
					{
						if(i==0)       sR = str.Trim();
						else if(i==1)  sG = str.Trim();
						else if(i==2)  sB = str.Trim();
					}
					i++;
					if(i >= 3) break;
				}
				int r = System.Convert.ToInt32(sR);
				int g = System.Convert.ToInt32(sG);
				int b = System.Convert.ToInt32(sB);
				return Color.FromArgb(r,g,b);
			}
			else
			{
				// An unknown name gives a Color whose ARGB components are all zero.
				return Color.FromName(name);
			}
		}
		/// <summary>
		/// Writes "#rrggbb" in lowercase hex, padding each part to two digits and dropping alpha,
		/// so (255,8,13) becomes "#ff080d". ColorFromString reads this back as an opaque colour.
		/// </summary>
		public static string ColorToString(Color clr)
		{
			string ret = "#";
			string s = System.Convert.ToString((long)clr.R,16);
			if(s.Length == 1) s = "0" + s;
			ret += s;

			s = System.Convert.ToString((long)clr.G,16);
			if(s.Length == 1) s = "0" + s;
			ret += s;

			s = System.Convert.ToString((long)clr.B,16);
			if(s.Length == 1) s = "0" + s;
			ret += s;

			return ret;
		}

		/// <summary>
		/// Tokens split on , | ; or + are matched case-insensitively, and unknown tokens, including
		/// "Regular", add nothing. Tokens are not trimmed, so "Bold, Italic" yields only Bold. A
		/// null value throws.
		/// </summary>
		public static FontStyle FontStyleFromString(string value)
		{
			FontStyle fs_ret = FontStyle.Regular;
			string[] fs = value.Split(new char[]{',','|',';','+'});
			foreach(string str in fs)
			{
				string lstr = str.ToLower();
				switch(lstr)
				{
					case "bold":
						fs_ret |= FontStyle.Bold;
						break;
					case "italic":
						fs_ret |= FontStyle.Italic;
						break;
					case "strikeout":
						fs_ret |= FontStyle.Strikeout;
						break;
					case "underline":
						fs_ret |= FontStyle.Underline;
						break;
				}
			}
			return fs_ret;
		}

		/// <summary>
		/// Joins the set flags with '|' and writes "Regular" when none is set. Bold plus Underline
		/// gives "Bold|Underline", which FontStyleFromString reads back.
		/// </summary>
		public static string FontStyleToString(FontStyle value)
		{
			string ret = "";
			if((value&FontStyle.Bold)!=0)
				ret += "Bold|";
			if((value&FontStyle.Italic)!=0)
				ret += "Italic|";
			if((value&FontStyle.Strikeout)!=0)
				ret += "Strikeout|";
			if((value&FontStyle.Underline)!=0)
				ret += "Underline|";
			ret = ret.Trim(new char[]{'|'});
			if(ret.Length == 0) ret = "Regular";
			return ret;
		}

		public static string PointToString(Point value)
		{
			string ret= value.X+","+value.Y;
			return ret;
		}

		/// <summary>
		/// Fewer than two comma-separated parts give (0,0), and parts after the second are ignored,
		/// so "3,4,5" gives (3,4).
		/// </summary>
		public static Point PointFromString(string value)
		{
			Point ret=new Point();
			string[] pt=value.Split(new char[]{','});
			if(pt.Length>1)
			{
				ret.X=Convert.ToInt32(pt[0]);
				ret.Y=Convert.ToInt32(pt[1]);
			}
			return ret;
		}

		/// <summary>
		/// Writes right and bottom rather than width and height: a 10 by 5 rectangle at (2,3) gives
		/// "2,3,12,8".
		/// </summary>
		public static string RectToString(Rectangle value)
		{
			string ret= value.Left+","+value.Top+","+value.Right+","+value.Bottom;
			return ret;
		}

		/// <summary>
		/// Parts are read as left,top,right,bottom, as RectToString writes them. Fewer than four
		/// parts give an empty rectangle.
		/// </summary>
		public static Rectangle RectFromString(string value)
		{
			Rectangle ret=new Rectangle();
			string[] pt=value.Split(new char[]{','});  
			if(pt.Length>3)
			{
				ret=Rectangle.FromLTRB(Convert.ToInt32(pt[0]),Convert.ToInt32(pt[1]),Convert.ToInt32(pt[2]),Convert.ToInt32(pt[3]));  
			}
			return ret;
		}
		#endregion

		#region Dispose part
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The disposing flag is not consulted: both the explicit path and the finalizer save and
		/// then release the style objects. SuppressFinalize in Dispose keeps the finalizer from
		/// running this a second time.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
			}
			SaveSetting();
			ReleaseRes();
		}

		/// <summary>
		/// The null checks let ResetDefault call this during construction, before any field has
		/// been set.
		/// </summary>
		protected void ReleaseRes()
		{
			//release the resource.
			if(penFront != null) 
			{
				penFront.Dispose();
			}
			if(penBackground != null) 
			{
				penBackground.Dispose();
			}
			if(penFrontFocus != null) 
			{
				penFrontFocus.Dispose();
			}
			if(penFrontSelect != null) 
			{
				penFrontSelect.Dispose();
			}
			if(brushFocus != null) 
			{
				brushFocus.Dispose();
			}
			if(brushSelect != null) 
			{
				brushSelect.Dispose();
			}
			if(brushFront != null) 
			{
				brushFront.Dispose();
			}
			if(brushBackground != null) 
			{
				brushBackground.Dispose();
			}
			if(fontTitle != null) 
			{
				fontTitle.Dispose();
			}
			if(fontNote != null) 
			{
				fontNote.Dispose();
			}
			if(fontUnitText != null) 
			{
				fontUnitText.Dispose();
			}
		}
		~GlobalInfo()
		{
			Dispose(false);
		}
		#endregion
	}
}
