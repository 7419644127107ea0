/*
 * Borderless, centred splash form that shows a configured image and closes itself after three
 * seconds or on the first click. The image file name comes from the "splash" key of the "ui"
 * section in the install's config file. The form is sized to whichever image ends up as its
 * background. Both the timer tick and a click go through Splash_Click, which stops the timer
 * before closing the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.IO;

using DorveNia.SimpleConfig;
using DorveNia;

namespace AllaRia
{
	internal class Splash: System.Windows.Forms.Form
	{
        private Timer _timer = null;
        private EventHandler _timerHandle;
        private Image bmpCover = null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Splash()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            this.Click += new EventHandler(Splash_Click);
            this._timerHandle = new EventHandler(_timer_Elapsed);
            _timer = new Timer();
            _timer.Interval = 3000;
            _timer.Tick += this._timerHandle;
            _timer.Start();
		}

        private void _timer_Elapsed(object sender, EventArgs e)
        {
            this.Splash_Click(this,new EventArgs());
        }
        private void DeleteTimer()
        {
            // The handler is kept in _timerHandle so that the same delegate instance can be
            // detached here.
            _timer.Tick -= this._timerHandle;
            _timer.Stop();
            _timer.Dispose();
            _timer = null;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// bmpCover holds only the image loaded from file; the built-in resource image is not
			// disposed here.
			if(bmpCover!=null)
			{
				bmpCover.Dispose();
			}
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{

            string strImage = ConfigFile.Create(DorveNia.CommonFunctions.InstallPath + "Config\\ZenvoNia.ini").GetValue<string>("ui", "splash");
            strImage = DorveNia.CommonFunctions.InstallPath + "\\images\\ui\\" + strImage;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
			// A missing or unreadable image leaves bmpCover null, and the built-in splash is shown.
			try
			{
				this.bmpCover = Image.FromStream(File.OpenRead(strImage));
			}
			catch (Exception)
			{
				this.bmpCover = null;
			}
			if(this.bmpCover==null)
			{
                this.BackgroundImage = AllaRia.Properties.Resources.splash;
			}
			else
			{
				this.BackgroundImage = this.bmpCover;
			}
			this.ClientSize = this.BackgroundImage.Size;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Splash";
			this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "splash";
		}
		#endregion

        private void Splash_Click(object sender, EventArgs e)
        {
            this.DeleteTimer();
            this.Close();
            this.Dispose();
        }
	}
}
