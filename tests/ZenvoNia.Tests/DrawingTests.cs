/*
 * Checks the drawing helpers. It covers GlobalInfo's text conversions for colours, font styles,
 * points and rectangles. It also checks how a Shape places its bounds, text area and link points
 * around a centre point, both with an image and without one.
 */
using System.Drawing;
using SolleFen;
using Xunit;

namespace ZenvoNia.Tests
{
    public class DrawingTests
    {
        [Fact]
        public void GlobalInfoParsesColoursStylesAndPoints()
        {
            // A hex string shorter than six digits is read as one number, so #FF fills only blue;
            // with eight digits the last two are dropped. In comma form an empty part counts as 0.
            Assert.Equal(Color.FromArgb(0, 0, 255), GlobalInfo.ColorFromString("#FF"));
            Assert.Equal(Color.FromArgb(0x12, 0x34, 0x56), GlobalInfo.ColorFromString("#12345678"));
            Assert.Equal(Color.FromArgb(255, 0, 10), GlobalInfo.ColorFromString("255,,10"));
            Assert.Equal("#0aff00", GlobalInfo.ColorToString(Color.FromArgb(10, 255, 0)));

            // Styles split on | and ignore case; a comma is not a separator, so "Bold, Italic"
            // keeps only Bold.
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, GlobalInfo.FontStyleFromString("Bold|italic"));
            Assert.Equal(FontStyle.Bold, GlobalInfo.FontStyleFromString("Bold, Italic"));
            Assert.Equal("Regular", GlobalInfo.FontStyleToString(FontStyle.Regular));

            Assert.Equal(new Point(120, 50), GlobalInfo.PointFromString("120,50"));
            // A point string holding one number gives an empty Point.
            Assert.Equal(new Point(), GlobalInfo.PointFromString("120"));
            Rectangle rect = new Rectangle(10, 20, 120, 50);
            Assert.Equal(rect, GlobalInfo.RectFromString(GlobalInfo.RectToString(rect)));
        }

        [Fact]
        public void ShapeGeometryFollowsItsImage()
        {
            Shape shape = ShapeBase.Instance.GetShape("Block");
            Point at = new Point(200, 100);

            // Block's bounds are centred on the point: 150 by 56 at (200,100) gives left
            // 200-75=125 and top 100-28=72. Input sits at the top centre, Main at the bottom
            // centre (72+56=128), Sub at the right middle (125+150=275) and Jump at the left
            // middle.
            Assert.Equal(new Rectangle(125, 72, 150, 56), shape.BoundRect(at));
            Assert.Equal(new Rectangle(165, 77, 105, 46), shape.TextRect(at));
            Assert.Equal(new Point(200, 72), shape.InputPos(at));
            Assert.Equal(new Point(200, 128), shape.OutputPos(at, Shape.OutputStyle.Main));
            Assert.Equal(new Point(275, 100), shape.OutputPos(at, Shape.OutputStyle.Sub));
            Assert.Equal(new Point(125, 100), shape.OutputPos(at, Shape.OutputStyle.Jump));
            Assert.Null(ShapeBase.Instance.GetShape("NoSuchShape"));

            // A shape without an image takes the unit size and is drawn as an outline.
            Shape outline = new Shape("NoSuchShape");
            // The unit size 120 by 50 centred on (200,100) gives (140,75), and the Main output at
            // 75+50=125.
            Assert.Equal(new Rectangle(140, 75, 120, 50), outline.BoundRect(at));
            Assert.Equal(new Point(200, 125), outline.OutputPos(at, Shape.OutputStyle.Main));
            using (Bitmap bmp = new Bitmap(300, 200))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                outline.Draw(g, at, null, "Motor", DrawStyle.Regular);
                // Pixel (140,100) lies on the outline's left edge, so it must carry the front pen
                // colour.
                Assert.Equal(GlobalInfo.FrontPen.Color.ToArgb(), bmp.GetPixel(140, 100).ToArgb());
            }
        }
    }
}
