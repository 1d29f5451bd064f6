/*
 * Drives a CtrlFloatGraph through Probe, which calls its protected mouse handlers and paints it to
 * a bitmap. Make gives each test a fresh 424x324 control with a two-bar graph, and At turns
 * fractions of the fitted image into control pixels, so handles are placed by the graph's own
 * fractions. The tests cover fitting, alignment and redrawing of the image, hover cursors, handle
 * drags and their bounds, the view reset, the render toggle and custom graphs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Library;
using Xunit;

namespace Library.Tests
{
    public class CtrlFloatGraphTests
    {
        // Raises the mouse events that a form would send, and gives the painted pixels.
        private class Probe : CtrlFloatGraph
        {
            /// <summary>
            /// The button passes through, so the same call is a hover with None and a drag with
            /// Left; a click count of 0 marks a plain move.
            /// </summary>
            public void MoveTo(Point p, MouseButtons button)
            {
                OnMouseMove(new MouseEventArgs(button, 0, p.X, p.Y, 0));
            }

            public void Press(Point p)
            {
                // Moving to p first mirrors the move a form sends before a press, so the control
                // sees the pointer over p before the button goes down.
                MoveTo(p, MouseButtons.None);
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
            }

            public void Release(Point p)
            {
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
            }

            public void ClickAt(Point p)
            {
                Press(p);
                Release(p);
            }

            public void LeaveControl()
            {
                OnMouseLeave(EventArgs.Empty);
            }

            public Bitmap Shot()
            {
                // DrawToBitmap paints the whole control, margins and background included, so tests
                // can read pixels outside the fitted image.
                Bitmap b = new Bitmap(Width, Height);
                DrawToBitmap(b, new Rectangle(0, 0, Width, Height));
                return b;
            }
        }

        // A 424x324 control leaves 400x300 inside its 12 px margins, so the image of Ratio 1.5
        // is 400x266 at (12, 12), and each handle is a 53 px square.
        private static Probe Make(bool canRender)
        {
            Probe c = new Probe();
            c.Size = new Size(424, 324);
            c.CanRender = canRender;
            Graph g = new Graph("Title", new string[] { "A", "B" }, new float[] { 3f, 2f });
            // This puts the light handle at (0.5, 0.475), clear of the others.
            g.LightX = 0f;
            g.LightY = -30f;
            c.TheGraph = g;
            return c;
        }

        // The point at fractions of the image.
        private static Point At(float fx, float fy)
        {
            // Casts truncate, so At(0.86f, 0.3f) gives (12 + 344, 12 + 79) = (356, 91), the
            // default legend position.
            return new Point(12 + (int)(400f * fx), 12 + (int)(266f * fy));
        }

        private static int Pixel(Probe c, int x, int y)
        {
            return c.Shot().GetPixel(x, y).ToArgb();
        }

        [Fact]
        public void ShowsTheGraphFittedOnItsShadow()
        {
            Probe c = Make(false);
            c.ColorOfBackground = Color.Navy;
            int back = Color.Navy.ToArgb();
            Bitmap b = c.Shot();
            // (6, 6) is in the margin, (14, 14) just inside the image at (12, 12), and (414, 14)
            // past its right edge at 412.
            Assert.Equal(back, b.GetPixel(6, 6).ToArgb());
            Assert.Equal(Color.White.ToArgb(), b.GetPixel(14, 14).ToArgb());
            Assert.Equal(back, b.GetPixel(414, 14).ToArgb());
            // (415, 281) lies past the right edge at 412 and the bottom at 278, where only the
            // shadow shows, darker than the navy.
            Color shadow = b.GetPixel(415, 281);
            Assert.NotEqual(back, shadow.ToArgb());
            Assert.True(shadow.B < Color.Navy.B);

            // Aligned to the bottom, the 266 px image starts at 12 + 300 - 266 = 46, so y 40 is
            // background and y 50 is image.
            c.YAlign = GraphYAlign.Bottom;
            Assert.Equal(back, Pixel(c, 14, 40));
            Assert.Equal(Color.White.ToArgb(), Pixel(c, 14, 50));

            // 500x300 inside the margins is wider than Ratio 1.5, so the image becomes 450x300.
            c.Size = new Size(524, 324);
            // Aligned right, the 450 px image spans x 62 to 512.
            c.XAlign = GraphXAlign.Right;
            Assert.Equal(back, Pixel(c, 50, 100));
            Assert.Equal(Color.White.ToArgb(), Pixel(c, 509, 14));

            // Changing LightX leaves the shown image as it was until Redraw is called.
            c.TheGraph.LightX = 45f;
            int before = Pixel(c, 160, 200);
            Assert.Equal(before, Pixel(c, 160, 200));
            c.Redraw();
            Assert.NotEqual(before, Pixel(c, 160, 200));

            c.Size = new Size(20, 20);
            Assert.Equal(back, Pixel(c, 10, 10));
            // Just past the margins the fitted height is 4 px at 30x30 (glyphs round to 0) and
            // rounds to 0 at 25x25; neither may make a zero-size bitmap.
            c.Size = new Size(30, 30);
            c.Size = new Size(25, 25);
            Assert.Equal(back, Pixel(c, 2, 2));
            c.Size = new Size(424, 324);
            c.TheGraph = null;
            Assert.Equal(back, Pixel(c, 100, 100));
        }

        [Fact]
        public void HoverShowsTheHandCursorOverHandlesOnly()
        {
            Probe c = Make(false);
            c.MoveTo(At(0.3f, 0.5f), MouseButtons.None);
            Assert.Equal(Cursors.Default, c.Cursor);
            // (0.5, 0.08) is the title's default TitleX and TitleY, where its handle sits.
            c.MoveTo(At(0.5f, 0.08f), MouseButtons.None);
            Assert.Equal(Cursors.Hand, c.Cursor);
            c.LeaveControl();
            Assert.Equal(Cursors.Default, c.Cursor);
        }

        [Fact]
        public void DraggingTheTitleAndTheLegendMovesThem()
        {
            Probe c = Make(false);
            c.Press(At(0.5f, 0.08f));
            c.MoveTo(At(0.3f, 0.6f), MouseButtons.Left);
            c.Release(At(0.3f, 0.6f));
            // The drop point is truncated to a pixel, 159 / 266 = 0.598, hence the two-place
            // comparison.
            Assert.Equal(0.3f, c.TheGraph.TitleX, 2);
            Assert.Equal(0.6f, c.TheGraph.TitleY, 2);

            c.Press(At(0.86f, 0.3f));
            // No release here: the legend fractions already follow the pointer during the drag.
            c.MoveTo(At(0.6f, 0.5f), MouseButtons.Left);
            Assert.Equal(0.6f, c.TheGraph.LegendX, 2);
            Assert.Equal(0.5f, c.TheGraph.LegendY, 2);
        }

        [Fact]
        public void DraggingTheViewTurnsItWithinItsBounds()
        {
            // The view handle runs on an arc of radius 0.45 about (0.5, 0.7), its x travel
            // divided by Ratio.
            Probe c = Make(false);
            c.Press(At(0.5f, 0.7f));
            c.MoveTo(At(0.6f, 0.75f), MouseButtons.Left);
            Assert.InRange(c.TheGraph.ViewX, 19.0f, 20.0f);
            Assert.InRange(c.TheGraph.ViewY, 6.0f, 6.5f);
            // Far past the arc the angles stop at their bounds, ViewX within ±25 degrees and ViewY
            // from 0 to 20.
            c.MoveTo(At(0.95f, 0.95f), MouseButtons.Left);
            Assert.Equal(25f, c.TheGraph.ViewX, 2);
            Assert.Equal(20f, c.TheGraph.ViewY, 2);
            c.MoveTo(At(0.05f, 0.3f), MouseButtons.Left);
            Assert.Equal(-25f, c.TheGraph.ViewX, 2);
            Assert.Equal(0f, c.TheGraph.ViewY, 2);
        }

        [Fact]
        public void DraggingTheLightMovesItWithinItsBounds()
        {
            // The light handle runs on an arc of radius 0.55 about (0.5, 0.75).
            Probe c = Make(false);
            // With LightY at -30 the handle sits at 0.75 - 0.55 * sin 30° = 0.475.
            c.Press(At(0.5f, 0.475f));
            c.MoveTo(At(0.6f, 0.4f), MouseButtons.Left);
            Assert.InRange(c.TheGraph.LightX, 10.0f, 11.0f);
            Assert.InRange(c.TheGraph.LightY, -40.0f, -39.0f);
            // Points out of range stop LightX within ±45 and LightY from -75 to -25.
            c.MoveTo(At(0.99f, 0.01f), MouseButtons.Left);
            Assert.Equal(45f, c.TheGraph.LightX, 2);
            Assert.Equal(-75f, c.TheGraph.LightY, 2);
            c.MoveTo(At(0.01f, 0.9f), MouseButtons.Left);
            Assert.Equal(-45f, c.TheGraph.LightX, 2);
            Assert.Equal(-25f, c.TheGraph.LightY, 2);
        }

        [Fact]
        public void ClickingTheCentreResetsTheView()
        {
            Probe c = Make(false);
            c.TheGraph.ViewX = 10f;
            c.TheGraph.ViewY = 5f;
            // The handle at (0.95, 0.95) sets both view angles back to zero, whatever they were.
            c.ClickAt(At(0.95f, 0.95f));
            Assert.Equal(0f, c.TheGraph.ViewX);
            Assert.Equal(0f, c.TheGraph.ViewY);
        }

        [Fact]
        public void RenderToggleSwitchesModeAndHidesThe3DHandles()
        {
            Probe c = Make(true);
            // (0.05, 0.95) is the render toggle; it acts only with CanRender, as the second half
            // with Make(false) shows.
            c.ClickAt(At(0.05f, 0.95f));
            Assert.Equal(1, c.TheGraph.ModeRender);
            // In mode 1 the view, light and reset handles no longer give the hand cursor.
            foreach (Point p in new Point[] { At(0.5f, 0.7f), At(0.5f, 0.475f), At(0.95f, 0.95f) })
            {
                c.MoveTo(p, MouseButtons.None);
                Assert.Equal(Cursors.Default, c.Cursor);
            }
            c.ClickAt(At(0.05f, 0.95f));
            Assert.Equal(0, c.TheGraph.ModeRender);

            c = Make(false);
            c.ClickAt(At(0.05f, 0.95f));
            Assert.Equal(0, c.TheGraph.ModeRender);
            Assert.Equal(Cursors.Default, c.Cursor);
        }

        [Fact]
        public void CustomGraphHasNoHandles()
        {
            Probe c = Make(false);
            c.TheGraph.IsCustom = true;
            // With IsCustom set, the title shows no hand cursor and a drag leaves TitleX at its
            // default.
            c.Press(At(0.5f, 0.08f));
            Assert.Equal(Cursors.Default, c.Cursor);
            c.MoveTo(At(0.3f, 0.6f), MouseButtons.Left);
            Assert.Equal(0.5f, c.TheGraph.TitleX);
        }
    }
}
