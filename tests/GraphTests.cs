using System.Drawing;
using Library;
using Xunit;

// Windows Forms and GDI+ under Mono are not safe to drive from several test threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Library.Tests
{
    public class GraphTests
    {
        // Dark pixels within 7% of the image around a point given as fractions: the black
        // text of the title or the legend, not the grey lines or the coloured bars.
        private static int Ink(Bitmap b, float fx, float fy)
        {
            int n = 0;
            for (int x = (int)(b.Width * (fx - 0.07f)); x < (int)(b.Width * (fx + 0.07f)); x++)
                for (int y = (int)(b.Height * (fy - 0.07f)); y < (int)(b.Height * (fy + 0.07f)); y++)
                {
                    Color c = b.GetPixel(x, y);
                    if (c.R + c.G + c.B < 150)
                        n++;
                }
            return n;
        }

        private static bool Same(Bitmap a, Bitmap b)
        {
            for (int x = 0; x < a.Width; x++)
                for (int y = 0; y < a.Height; y++)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y))
                        return false;
            return true;
        }

        [Fact]
        public void TitleAndLegendSitAtTheirFractions()
        {
            Graph g = new Graph("Title", new string[] { "A" }, new float[0]);
            Bitmap b = g.Draw(300, 200);
            Assert.Equal(new Size(300, 200), b.Size);
            Assert.True(Ink(b, 0.50f, 0.08f) > 0);
            Assert.True(Ink(b, 0.86f, 0.30f) > 0);

            g.TitleX = 0.3f;
            g.TitleY = 0.6f;
            g.LegendX = 0.7f;
            g.LegendY = 0.8f;
            b = g.Draw(300, 200);
            Assert.Equal(0, Ink(b, 0.50f, 0.08f));
            Assert.Equal(0, Ink(b, 0.86f, 0.30f));
            Assert.True(Ink(b, 0.3f, 0.6f) > 0);
            Assert.True(Ink(b, 0.7f, 0.8f) > 0);
        }

        [Fact]
        public void ViewTurnsOnlyThe3DScene()
        {
            Graph g = new Graph("Title", new string[] { "A", "B" }, new float[] { 3f, 2f });
            Bitmap b1 = g.Draw(300, 200);
            g.ViewX = 20f;
            Assert.False(Same(b1, g.Draw(300, 200)));

            g.ModeRender = 1;
            g.ViewX = 0f;
            Bitmap b2 = g.Draw(300, 200);
            g.ViewX = 20f;
            Assert.True(Same(b2, g.Draw(300, 200)));
        }

        [Fact]
        public void LightShadesTheFrontFace()
        {
            // One bar fills the middle of the plot area, so its front face covers (0.4, 0.6).
            Graph g = new Graph("Title", new string[] { "A" }, new float[] { 1f });
            Color c1 = g.Draw(300, 200).GetPixel(120, 120);
            g.LightX = 0f;
            Color c2 = g.Draw(300, 200).GetPixel(120, 120);
            g.LightY = -25f;
            Color c3 = g.Draw(300, 200).GetPixel(120, 120);
            Assert.NotEqual(c1, c2);
            Assert.NotEqual(c2, c3);
        }

        [Fact]
        public void NegativeValuesHangBelowTheZeroLine()
        {
            // With a value below zero the zero line moves to the middle of the plot area, at 54%
            // of the height; the second bar is centred at 55.5% of the width.
            Graph g = new Graph("Title", new string[] { "A", "B" }, new float[] { 1f, -1f });
            Bitmap b = g.Draw(300, 200);
            Assert.Equal(Color.White.ToArgb(), b.GetPixel(166, 90).ToArgb());
            Assert.NotEqual(Color.White.ToArgb(), b.GetPixel(166, 150).ToArgb());
        }

        [Fact]
        public void NoValuesDrawNoBars()
        {
            Graph g = new Graph("Empty", new string[0], new float[0]);
            Assert.Equal(Color.White.ToArgb(), g.Draw(300, 200).GetPixel(120, 120).ToArgb());
        }
    }
}
