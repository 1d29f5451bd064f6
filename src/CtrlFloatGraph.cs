/*
 * A Windows Forms control that shows a bitmap drawn by a Graph object, fitted to the control's
 * aspect ratio inside a fixed margin and aligned by XAlign and YAlign, with a drop shadow behind
 * it and translucent handle glyphs on top. ImageMake disposes and rebuilds the graph bitmap and
 * the four glyph bitmaps whenever the graph, the control size or a dragged value changes, and the
 * Paint handler composes background, shadow, image and handles into one off-screen bitmap. Mouse
 * handlers route hover and press positions through MouseTarget, which hit-tests the handles and
 * records the chosen one in m_focus together with the pointer's offset from its centre. A
 * left-button drag then turns the pointer position into fractions of the image rectangle or into
 * angles, writes them into the graph and calls ImageMake. The Get* rectangle methods are used by
 * both painting and hit-testing, so what is drawn and what is clickable always match.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Library
{
    /// <summary>
    /// Horizontal placement used by ImageRectangle: Left and Right keep p_edge pixels from that
    /// side, while Center splits the leftover width evenly and ignores p_edge.
    /// </summary>
    public enum GraphXAlign {
        Left,
        Center,
        Right,
    }
    /// <summary>
    /// Vertical counterpart of GraphXAlign, applied the same way to the control height.
    /// </summary>
    public enum GraphYAlign {
        Top,
        Center,
        Bottom,
    }

    /// <summary>
    /// Derives from Control directly and paints every pixel itself: OnPaintBackground is overridden
    /// to do nothing, and the Paint handler draws one finished bitmap.
    /// </summary>
    public class CtrlFloatGraph : Control
    {
        /// <summary>
        /// Margin in pixels around the image; ImageMake subtracts it from both sides of each
        /// dimension before fitting the graph.
        /// </summary>
        private int p_edge;
        /// <summary>
        /// Distance in pixels that the shadow rectangle is moved right and down from the image.
        /// </summary>
        private int p_shadow;
        private Color c_back;
        /// <summary>
        /// Black at alpha 64 of 255, so the shadow darkens the background without hiding it.
        /// </summary>
        private Color c_shadow;
        /// <summary>
        /// Pen and text colour for all four handle glyphs.
        /// </summary>
        private Color c_glyph;
        private GraphXAlign x_align;
        private GraphYAlign y_align;
        /// <summary>
        /// When true, the render toggle handle is both drawn and hit-tested.
        /// </summary>
        private bool can_render;
        private Graph the_graph;
        /// <summary>
        /// Bitmap returned by the_graph.Draw; null when there is no graph or the control is too
        /// small. The control disposes it in ImageDump.
        /// </summary>
        private Bitmap the_image;
        /// <summary>
        /// Where the_image sits in control coordinates; it is reset to Empty together with the
        /// image.
        /// </summary>
        private Rectangle the_rect;
        /// <summary>
        /// Glyph bitmaps, all the same square size, built and disposed together with the_image.
        /// </summary>
        private Bitmap b_move;
        private Bitmap b_light;
        private Bitmap b_center;
        private Bitmap b_render;
        /// <summary>
        /// Last position given to MouseTarget, with -1,-1 meaning the pointer is outside.
        /// MouseTarget does nothing when called again with the same point.
        /// </summary>
        private int x_mouse;
        private int y_mouse;
        /// <summary>
        /// Handle chosen by the last hit-test. While the left button is held, MouseMove does not
        /// call MouseTarget, so this stays fixed for the whole drag.
        /// </summary>
        private MouseFocus m_focus;
        /// <summary>
        /// Pointer offset from the centre of the focused handle at hit time. Drags subtract it so
        /// the handle keeps its grab point instead of jumping to centre on the pointer.
        /// </summary>
        private Point m_offset;

        // Constructors
        public CtrlFloatGraph()
        {
            // The control can take focus on click, but not through the Tab key.
            TabStop = false;
            Paint += new PaintEventHandler(GraphView_Paint);
            Resize += new EventHandler(GraphView_Resize);
            MouseMove += new MouseEventHandler(GraphView_MouseMove);
            MouseDown += new MouseEventHandler(GraphView_MouseDown);
            MouseUp += new MouseEventHandler(GraphView_MouseUp);
            MouseLeave += new EventHandler(GraphView_MouseLeave);

            p_edge = 12;
            p_shadow = 6;
            c_back = Color.DarkGray;
            c_shadow = Color.FromArgb(64, Color.Black);
            c_glyph = Color.LightGray;
            x_align = GraphXAlign.Left;
            y_align = GraphYAlign.Top;
            can_render = false;
            the_graph = null;
            the_image = null;
            the_rect = Rectangle.Empty;
            b_move = null;
            b_light = null;
            b_center = null;
            b_render = null;
            x_mouse = -1;
            y_mouse = -1;
            m_focus = MouseFocus.None;
            m_offset = Point.Empty;

            // A null Cursor makes the control fall back to its default cursor; MouseTarget later
            // switches between Hand and null.
            Cursor = null;
        }

        ~CtrlFloatGraph()
        {
            // Finalization disposes the image and glyph bitmaps through Free.
            Free();
        }

        // Public Properties
        public Color ColorOfBackground
        {
            get { return c_back; }
            set {
                // Only the background fill in the Paint handler uses this colour, so a repaint is
                // enough and no bitmaps are rebuilt.
                c_back = value;
                DisplayDraw();
            }
        }

        public GraphXAlign XAlign
        {
            get { return x_align; }
            set {
                // Alignment changes only the position of the image, not its size, so the_rect is
                // recomputed without calling ImageMake. With no image, the value is just stored
                // and the next ImageMake applies it.
                x_align = value;
                if (the_image != null)
                {
                    the_rect = ImageRectangle();
                    DisplayDraw();
                }
            }
        }

        public GraphYAlign YAlign
        {
            get { return y_align; }
            set {
                // Same as XAlign: repositions the existing image without redrawing the graph.
                y_align = value;
                if (the_image != null)
                {
                    the_rect = ImageRectangle();
                    DisplayDraw();
                }
            }
        }

        public bool CanRender
        {
            get { return can_render; }
            set {
                // The render glyph is built whether or not this is set, so only a repaint is
                // needed here.
                can_render = value;
                DisplayDraw();
            }
        }

        public Graph TheGraph
        {
            get { return the_graph; }
            set {
                // Any new graph, null included, rebuilds everything. Null leaves the_image null,
                // so only the background is painted.
                the_graph = value;
                ImageMake();
            }
        }

        // Painting
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Do nothing.
        }

        /// <summary>
        /// Draws the whole client area into a temporary bitmap and copies it to the screen in a
        /// single DrawImage call, so the screen receives one finished frame.
        /// </summary>
        private void GraphView_Paint(
            object sender,
            PaintEventArgs e)
        {
            int w;
            int h;
            w = Size.Width;
            h = Size.Height;

            Bitmap img = new Bitmap(w, h);
            Graphics g1 = Graphics.FromImage(img);

            Brush b1 = new SolidBrush(c_back);
            g1.FillRectangle(b1, 0, 0, w, h);
            b1.Dispose();

            // The shadow goes down first at a p_shadow offset, and the image then covers all of it
            // except a 6-pixel strip along the right and bottom edges.
            if (the_image != null)
            {
                Brush b2 = new SolidBrush(c_shadow);
                g1.FillRectangle(b2, the_rect.X + p_shadow, the_rect.Y + p_shadow, the_rect.Width, the_rect.Height);
                b2.Dispose();

                g1.DrawImage(the_image, the_rect.X, the_rect.Y);

                // Handles are drawn only when the pointer is over the image or a handle (focus
                // Image or higher). The hovered handle is drawn at 70% alpha and the others at 35%,
                // set through the alpha term Matrix33.
                if (!the_graph.IsCustom && m_focus >= MouseFocus.Image)
                {
                    ColorMatrix m1 = new ColorMatrix();
                    m1.Matrix00 = 1.0f;
                    m1.Matrix11 = 1.0f;
                    m1.Matrix22 = 1.0f;
                    m1.Matrix33 = 0.35f;
                    m1.Matrix44 = 1.0f;
                    ImageAttributes i1 = new ImageAttributes();
                    i1.SetColorMatrix(m1, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                    ColorMatrix m2 = new ColorMatrix();
                    m2.Matrix00 = 1.0f;
                    m2.Matrix11 = 1.0f;
                    m2.Matrix22 = 1.0f;
                    m2.Matrix33 = 0.70f;
                    m2.Matrix44 = 1.0f;
                    ImageAttributes i2 = new ImageAttributes();
                    i2.SetColorMatrix(m2, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                    // Each handle is drawn into the same rectangle that MouseTarget tests, so the
                    // glyph under the pointer is the one that reacts.
                    Rectangle r = Rectangle.Empty;

                    r = GetTitle();
                    if (m_focus == MouseFocus.Title)
                        g1.DrawImage(b_move, r, 0, 0, b_move.Width, b_move.Height, GraphicsUnit.Pixel, i2);
                    else
                        g1.DrawImage(b_move, r, 0, 0, b_move.Width, b_move.Height, GraphicsUnit.Pixel, i1);

                    r = GetLegend();
                    if (m_focus == MouseFocus.Legend)
                        g1.DrawImage(b_move, r, 0, 0, b_move.Width, b_move.Height, GraphicsUnit.Pixel, i2);
                    else
                        g1.DrawImage(b_move, r, 0, 0, b_move.Width, b_move.Height, GraphicsUnit.Pixel, i1);

                    // The view, light and center handles appear only in ModeRender 0; MouseTarget
                    // applies the same condition.
                    if (the_graph.ModeRender == 0)
                    {
                        r = GetView();
                        if (m_focus == MouseFocus.View)
                            g1.DrawImage(b_move, r, 0, 0, b_move.Width, b_move.Height, GraphicsUnit.Pixel, i2);
                        else
                            g1.DrawImage(b_move, r, 0, 0, b_move.Width, b_move.Height, GraphicsUnit.Pixel, i1);

                        r = GetLight();
                        if (m_focus == MouseFocus.Light)
                            g1.DrawImage(b_light, r, 0, 0, b_light.Width, b_light.Height, GraphicsUnit.Pixel, i2);
                        else
                            g1.DrawImage(b_light, r, 0, 0, b_light.Width, b_light.Height, GraphicsUnit.Pixel, i1);

                        r = GetCenter();
                        if (m_focus == MouseFocus.Center)
                            g1.DrawImage(b_center, r, 0, 0, b_center.Width, b_center.Height, GraphicsUnit.Pixel, i2);
                        else
                            g1.DrawImage(b_center, r, 0, 0, b_center.Width, b_center.Height, GraphicsUnit.Pixel, i1);
                    }

                    // The render toggle is shown in either render mode, as long as CanRender is
                    // set.
                    if (can_render)
                    {
                        r = GetRender();
                        if (m_focus == MouseFocus.Render)
                            g1.DrawImage(b_render, r, 0, 0, b_render.Width, b_render.Height, GraphicsUnit.Pixel, i2);
                        else
                            g1.DrawImage(b_render, r, 0, 0, b_render.Width, b_render.Height, GraphicsUnit.Pixel, i1);
                    }

                    i1.Dispose();
                    i2.Dispose();
                }
            }

            g1.Dispose();
            // Copies the finished frame to the screen at the control's origin.
            e.Graphics.DrawImage(img, 0, 0);
            img.Dispose();
        }

        // Resizing
        private void GraphView_Resize(
            object sender,
            EventArgs e)
        {
            // The fitted image size depends on the control size, so every resize redraws the graph
            // and rebuilds the glyphs.
            ImageMake();
        }

        // Mouse
        private void GraphView_MouseMove(
            object sender,
            MouseEventArgs e)
        {
            // Dragging acts on the handle fixed at the press; with no button held, the move only
            // updates the hover state.
            if (e.Button == MouseButtons.Left)
            {
                switch (m_focus)
                {
                    case MouseFocus.Title:
                        // Pointer minus grab offset minus image origin, divided by image size,
                        // gives a fraction of the image. For example, with the_rect at X 12 and
                        // Width 400, pointer x 212 and offset 0, the result is (212-0-12)/400 =
                        // 0.5. GetTitle maps it back to 212.
                        the_graph.TitleX = (float)(e.X - m_offset.X - the_rect.X) / the_rect.Width;
                        the_graph.TitleY = (float)(e.Y - m_offset.Y - the_rect.Y) / the_rect.Height;
                        ImageMake();
                        break;

                    case MouseFocus.Legend:
                        the_graph.LegendX = (float)(e.X - m_offset.X - the_rect.X) / the_rect.Width;
                        the_graph.LegendY = (float)(e.Y - m_offset.Y - the_rect.Y) / the_rect.Height;
                        ImageMake();
                        break;

                    case MouseFocus.View:
                        {
                            // Converts the pointer to image fractions, clamps them onto an arc of
                            // radius r around (p,q), and turns them into angles with Asin; GetView
                            // applies the inverse Sin. Dividing by Ratio measures the horizontal
                            // swing in image heights. Clamping limits ViewX to -25..25 and ViewY
                            // to 0..20 degrees and keeps Asin's argument inside -1..1. For
                            // example, with Ratio 1.5 and x1 0.6, (0.6-0.5)*1.5/0.45 = 0.333,
                            // which gives about 19.5 degrees.
                            float x1 = (float)(e.X - m_offset.X - the_rect.X) / the_rect.Width;
                            float y1 = (float)(e.Y - m_offset.Y - the_rect.Y) / the_rect.Height;

                            float p = 0.50f;
                            float q = 0.70f;
                            float r = 0.45f;
                            float s = the_graph.Ratio;

                            float xmin = p + r * (float)Math.Sin(-25.0 / 180.0 * Math.PI) / s;
                            float xmax = p + r * (float)Math.Sin(+25.0 / 180.0 * Math.PI) / s;
                            x1 = Math.Max(xmin, Math.Min(xmax, x1));

                            float ymin = q + r * (float)Math.Sin(+0.0 / 180.0 * Math.PI);
                            float ymax = q + r * (float)Math.Sin(20.0 / 180.0 * Math.PI);
                            y1 = Math.Max(ymin, Math.Min(ymax, y1));

                            float vx = (float)(Math.Asin((x1 - p) * s / r) / Math.PI) * 180f;
                            float vy = (float)(Math.Asin((y1 - q) / r) / Math.PI) * 180f;

                            the_graph.ViewX = vx;
                            the_graph.ViewY = vy;
                            ImageMake();
                        }
                        break;

                    case MouseFocus.Light:
                        {
                            // Same mapping as the view handle, with a larger arc centred lower and
                            // no Ratio scaling. It clamps LightX to -45..45 and LightY to -75..-25
                            // degrees; the y range works out to about 0.22..0.52 of the image
                            // height.
                            float x1 = (float)(e.X - m_offset.X - the_rect.X) / the_rect.Width;
                            float y1 = (float)(e.Y - m_offset.Y - the_rect.Y) / the_rect.Height;

                            float p = 0.50f;
                            float q = 0.75f;
                            float r = 0.55f;
                            float s = 1.00f;

                            float xmin = p + r * (float)Math.Sin(-45.0 / 180.0 * Math.PI) / s;
                            float xmax = p + r * (float)Math.Sin(+45.0 / 180.0 * Math.PI) / s;
                            x1 = Math.Max(xmin, Math.Min(xmax, x1));

                            float ymin = q + r * (float)Math.Sin(-75.0 / 180.0 * Math.PI);
                            float ymax = q + r * (float)Math.Sin(-25.0 / 180.0 * Math.PI);
                            y1 = Math.Max(ymin, Math.Min(ymax, y1));

                            float lx = (float)(Math.Asin((x1 - p) * s / r) / Math.PI) * 180f;
                            float ly = (float)(Math.Asin((y1 - q) / r) / Math.PI) * 180f;

                            the_graph.LightX = lx;
                            the_graph.LightY = ly;
                            ImageMake();
                        }
                        break;
                }
            }
            else
            {
                // With no button held, the move only refreshes which handle is hovered.
                MouseTarget(e.X, e.Y);
            }
        }

        private void GraphView_MouseDown(
            object sender,
            MouseEventArgs e)
        {
            // Takes keyboard focus on click, since TabStop is off and Tab never gives it focus.
            if (!Focused)
                Focus();

            // Hit-tests at the press point so that m_focus and m_offset are current before any
            // drag starts.
            MouseTarget(e.X, e.Y);

            if (e.Button == MouseButtons.Left)
            {
                switch (m_focus)
                {
                    // The center handle acts on press instead of on drag, putting both view angles
                    // back to 0 degrees.
                    case MouseFocus.Center:
                        the_graph.ViewX = 0f;
                        the_graph.ViewY = 0f;
                        ImageMake();
                        break;

                    case MouseFocus.Render:
                        // Zero becomes 1 and any other value becomes 0. In mode 1 the view, light
                        // and center handles are hidden.
                        if (the_graph.ModeRender == 0)
                        {
                            the_graph.ModeRender = 1;
                        }
                        else
                        {
                            the_graph.ModeRender = 0;
                        }
                        ImageMake();
                        break;
                }
            }
        }

        private void GraphView_MouseUp(
            object sender,
            MouseEventArgs e)
        {
            // No hit-tests run during a drag, so x_mouse still holds the press point and a release
            // elsewhere triggers a fresh hit-test.
            MouseTarget(e.X, e.Y);
        }

        private void GraphView_MouseLeave(
            object sender,
            EventArgs e)
        {
            // The -1,-1 sentinel clears the focus, which removes the handles and resets the
            // cursor.
            MouseTarget(-1, -1);
        }

        /// <summary>
        /// Lets callers rebuild the image after changing the graph's own properties, which the
        /// control does not observe.
        /// </summary>
        public void Redraw()
        {
            ImageMake();
        }

        // Private methods
        private void Free()
        {
            ImageDump();
        }

        /// <summary>
        /// Hit-tests the handles in a fixed order where each later match overwrites the earlier
        /// ones. Precedence from highest is Render, Center, Light, View, Legend, Title, Image. The
        /// offset is taken from the centre of the winning rectangle, using integer halves of its
        /// size.
        /// </summary>
        private void MouseTarget(int x, int y)
        {
            if (x_mouse != x || y_mouse != y)
            {
                x_mouse = x;
                y_mouse = y;

                MouseFocus focus = MouseFocus.None;
                Point offset = Point.Empty;

                // With the pointer outside, no image, or a custom graph, the focus falls back to
                // None and no handle can be grabbed.
                if (x_mouse != -1 && y_mouse != -1 && the_image != null && !the_graph.IsCustom)
                {
                    Rectangle r = Rectangle.Empty;

                    r = the_rect;
                    if (r.Contains(x_mouse, y_mouse))
                    {
                        focus = MouseFocus.Image;
                        // Image focus records an offset from the image centre. For example, a
                        // 400x200 rectangle at 12,12 with the pointer at 100,50 gives an offset of
                        // (100-212, 50-112) = (-112, -62).
                        offset = new Point(
                            x_mouse - (r.X + r.Width / 2),
                            y_mouse - (r.Y + r.Height / 2));
                    }

                    r = GetTitle();
                    if (r.Contains(x_mouse, y_mouse))
                    {
                        focus = MouseFocus.Title;
                        offset = new Point(
                            x_mouse - (r.X + r.Width / 2),
                            y_mouse - (r.Y + r.Height / 2));
                    }

                    r = GetLegend();
                    if (r.Contains(x_mouse, y_mouse))
                    {
                        focus = MouseFocus.Legend;
                        offset = new Point(
                            x_mouse - (r.X + r.Width / 2),
                            y_mouse - (r.Y + r.Height / 2));
                    }

                    if (the_graph.ModeRender == 0)
                    {
                        r = GetView();
                        if (r.Contains(x_mouse, y_mouse))
                        {
                            focus = MouseFocus.View;
                            offset = new Point(
                                x_mouse - (r.X + r.Width / 2),
                                y_mouse - (r.Y + r.Height / 2));
                        }

                        r = GetLight();
                        if (r.Contains(x_mouse, y_mouse))
                        {
                            focus = MouseFocus.Light;
                            offset = new Point(
                                x_mouse - (r.X + r.Width / 2),
                                y_mouse - (r.Y + r.Height / 2));
                        }

                        r = GetCenter();
                        if (r.Contains(x_mouse, y_mouse))
                        {
                            focus = MouseFocus.Center;
                            offset = new Point(
                                x_mouse - (r.X + r.Width / 2),
                                y_mouse - (r.Y + r.Height / 2));
                        }
                    }

                    if (can_render)
                    {
                        r = GetRender();
                        if (r.Contains(x_mouse, y_mouse))
                        {
                            focus = MouseFocus.Render;
                            offset = new Point(
                                x_mouse - (r.X + r.Width / 2),
                                y_mouse - (r.Y + r.Height / 2));
                        }
                    }
                }

                bool redraw = false;

                // Moving within the same handle does not repaint; only a change of focus redraws
                // the alpha levels and swaps the cursor.
                if (m_focus != focus)
                    redraw = true;
                m_focus = focus;
                m_offset = offset;

                if (redraw)
                {
                    DisplayDraw();

                    // Image counts as focus for showing handles but keeps the default cursor.
                    // Only actual handles show the hand cursor.
                    if (m_focus > MouseFocus.Image)
                        Cursor = Cursors.Hand;
                    else
                        Cursor = null;
                }
            }
        }

        /// <summary>
        /// Update paints right after Invalidate, before this returns, so every drag step shows on
        /// screen at once.
        /// </summary>
        private void DisplayDraw()
        {
            Invalidate();
            Update();
        }

        /// <summary>
        /// Disposes and nulls every bitmap it finds. A second call, or a call before any image
        /// exists, finds nothing left to release.
        /// </summary>
        private void ImageDump()
        {
            if (the_image != null)
            {
                the_image.Dispose();
                the_image = null;
                the_rect = Rectangle.Empty;
            }

            if (b_move != null)
            {
                b_move.Dispose();
                b_move = null;
            }

            if (b_light != null)
            {
                b_light.Dispose();
                b_light = null;
            }

            if (b_center != null)
            {
                b_center.Dispose();
                b_center = null;
            }

            if (b_render != null)
            {
                b_render.Dispose();
                b_render = null;
            }
        }

        /// <summary>
        /// Always clears the old bitmaps first. With no graph, or with a size that leaves no room
        /// inside the margins, the_image stays null and only the background is painted; the final
        /// DisplayDraw runs in every case.
        /// </summary>
        private void ImageMake()
        {
            ImageDump();

            if (the_graph != null)
            {
                // Room left inside the margins; for example, a 424x324 control gives 400x300.
                int w = Size.Width - p_edge * 2;
                int h = Size.Height - p_edge * 2;

                if (w > 0 && h > 0)
                {
                    int dw = 0;
                    int dh = 0;

                    // Fits the graph's width-to-height Ratio inside the room. At 400x300 (r1
                    // 1.33), Ratio 2 is wider than the room, so the image becomes 400x200. Ratio 1
                    // is narrower, so it becomes 300x300. Math.Max keeps the computed side at
                    // least 1 pixel.
                    float r1 = (float)w / (float)h;
                    if (r1 > the_graph.Ratio)
                    {
                        dw = Math.Max((int)((float)h * the_graph.Ratio), 1);
                        dh = h;
                    }
                    else
                    {
                        dw = w;
                        dh = Math.Max((int)((float)w / the_graph.Ratio), 1);
                    }

                    the_image = the_graph.Draw(dw, dh);
                    // Must follow Draw, because ImageRectangle reads the new image size.
                    the_rect = ImageRectangle();

                    float thickness = (float)the_image.Height * 0.0175f;
                    Pen pen = new Pen(c_glyph, thickness);
                    pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                    pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;

                    Brush brush = new SolidBrush(c_glyph);

                    // The font is sized in pixels at 7.5% of the image height, so the labels scale
                    // with the glyphs.
                    Font font = new Font("Microsoft Sans Serif", (float)the_image.Height * 0.075f, FontStyle.Bold, GraphicsUnit.Pixel);

                    // Every handle glyph is a square whose side is 20% of the image height, and
                    // line thickness and font scale with the height as well. At an image height of
                    // 200, the glyphs are 40x40, the pen is 3.5 pixels and the font is 15 pixels.
                    // Like the image, a glyph keeps at least 1 pixel, as a zero-size bitmap throws.
                    h = Math.Max((int)((float)the_image.Height * 0.2f), 1);
                    w = h;

                    // Move glyph: four chevrons on a 23-unit grid, pointing up, right, down and
                    // left, with tips at 1/23 from each edge; the top tip, for example, is at
                    // (11/23, 1/23).
                    b_move = new Bitmap(w, h);
                    Graphics g1 = Graphics.FromImage(b_move);

                    g1.DrawLine(pen, (float)w * 8f / 23f, (float)h * 5f / 23f, (float)w * 11f / 23f, (float)h * 1f / 23f);
                    g1.DrawLine(pen, (float)w * 11f / 23f, (float)h * 1f / 23f, (float)w * 14f / 23f, (float)h * 5f / 23f);

                    g1.DrawLine(pen, (float)w * 17f / 23f, (float)h * 8f / 23f, (float)w * 21f / 23f, (float)h * 11f / 23f);
                    g1.DrawLine(pen, (float)w * 21f / 23f, (float)h * 11f / 23f, (float)w * 17f / 23f, (float)h * 14f / 23f);

                    g1.DrawLine(pen, (float)w * 14f / 23f, (float)h * 17f / 23f, (float)w * 11f / 23f, (float)h * 21f / 23f);
                    g1.DrawLine(pen, (float)w * 11f / 23f, (float)h * 21f / 23f, (float)w * 8f / 23f, (float)h * 17f / 23f);

                    g1.DrawLine(pen, (float)w * 5f / 23f, (float)h * 14f / 23f, (float)w * 1f / 23f, (float)h * 11f / 23f);
                    g1.DrawLine(pen, (float)w * 1f / 23f, (float)h * 11f / 23f, (float)w * 5f / 23f, (float)h * 8f / 23f);

                    g1.Dispose();

                    // Light glyph: a circle of radius 3/11 of the glyph size with six rays at
                    // 60-degree steps out to 5/11. At a glyph size of 40, the radii are about 10.9
                    // and 18.2 pixels.
                    b_light = new Bitmap(w, h);
                    Graphics g2 = Graphics.FromImage(b_light);

                    float x0 = (float)w / 2f;
                    float y0 = (float)h / 2f;
                    float inner = (float)h * 3f / 11f;
                    float outer = (float)h * 5f / 11f;

                    float theta = 0f;
                    float dx1 = 0f;
                    float dy1 = 0f;
                    float dx2 = 0f;
                    float dy2 = 0f;

                    g2.DrawEllipse(pen, x0 - inner, y0 - inner, inner * 2f, inner * 2f);

                    theta = 0 * (float)Math.PI / 3;
                    dx1 = inner * (float)Math.Cos(theta);
                    dy1 = inner * (float)Math.Sin(theta);
                    dx2 = outer * (float)Math.Cos(theta);
                    dy2 = outer * (float)Math.Sin(theta);
                    g2.DrawLine(pen, x0 + dx1, y0 + dy1, x0 + dx2, y0 + dy2);

                    theta = 1 * (float)Math.PI / 3;
                    dx1 = inner * (float)Math.Cos(theta);
                    dy1 = inner * (float)Math.Sin(theta);
                    dx2 = outer * (float)Math.Cos(theta);
                    dy2 = outer * (float)Math.Sin(theta);
                    g2.DrawLine(pen, x0 + dx1, y0 + dy1, x0 + dx2, y0 + dy2);

                    theta = 2 * (float)Math.PI / 3;
                    dx1 = inner * (float)Math.Cos(theta);
                    dy1 = inner * (float)Math.Sin(theta);
                    dx2 = outer * (float)Math.Cos(theta);
                    dy2 = outer * (float)Math.Sin(theta);
                    g2.DrawLine(pen, x0 + dx1, y0 + dy1, x0 + dx2, y0 + dy2);

                    theta = 3 * (float)Math.PI / 3;
                    dx1 = inner * (float)Math.Cos(theta);
                    dy1 = inner * (float)Math.Sin(theta);
                    dx2 = outer * (float)Math.Cos(theta);
                    dy2 = outer * (float)Math.Sin(theta);
                    g2.DrawLine(pen, x0 + dx1, y0 + dy1, x0 + dx2, y0 + dy2);

                    theta = 4 * (float)Math.PI / 3;
                    dx1 = inner * (float)Math.Cos(theta);
                    dy1 = inner * (float)Math.Sin(theta);
                    dx2 = outer * (float)Math.Cos(theta);
                    dy2 = outer * (float)Math.Sin(theta);
                    g2.DrawLine(pen, x0 + dx1, y0 + dy1, x0 + dx2, y0 + dy2);

                    theta = 5 * (float)Math.PI / 3;
                    dx1 = inner * (float)Math.Cos(theta);
                    dy1 = inner * (float)Math.Sin(theta);
                    dx2 = outer * (float)Math.Cos(theta);
                    dy2 = outer * (float)Math.Sin(theta);
                    g2.DrawLine(pen, x0 + dx1, y0 + dy1, x0 + dx2, y0 + dy2);

                    g2.Dispose();

                    // Center glyph: a cross whose arms run from 1/11 to 9/11 and meet at (5/11,
                    // 5/11).
                    b_center = new Bitmap(w, h);
                    Graphics g3 = Graphics.FromImage(b_center);

                    g3.DrawLine(pen, (float)w * 5f / 11f, (float)h * 1f / 11f, (float)w * 5f / 11f, (float)h * 9f / 11f);
                    g3.DrawLine(pen, (float)w * 1f / 11f, (float)h * 5f / 11f, (float)w * 9f / 11f, (float)h * 5f / 11f);

                    g3.Dispose();

                    // Render glyph: a divider at half height, with "2D" above it and "3D" below
                    // it, starting at 20% of the width. At an image height of 200, each 15-pixel
                    // label sits in a 20-pixel half.
                    b_render = new Bitmap(w, h);
                    Graphics g4 = Graphics.FromImage(b_render);
                    g4.DrawLine(pen, (float)w * 1f / 10f, (float)h * 5f / 10f, (float)w * 9f / 10f, (float)h * 5f / 10f);
                    g4.DrawString("2D", font, brush, (float)w * 0.2f, (float)h * 0.0f);
                    g4.DrawString("3D", font, brush, (float)w * 0.2f, (float)h * 0.5f);
                    g4.Dispose();

                    // Releases the drawing tools once all glyphs are done; the bitmaps stay alive
                    // until the next ImageDump.
                    font.Dispose();
                    brush.Dispose();
                    pen.Dispose();
                }
            }

            DisplayDraw();
        }

        /// <summary>
        /// Needs a non-null the_image, which every caller checks first. On the axis where the image
        /// fills the room, all three alignments give p_edge, since for example Right gives
        /// Size.Width - 12 - (Size.Width - 24) = 12. On the other axis, a 300-wide image in a
        /// 500-wide control goes to 12, 100 or 188 for Left, Center and Right.
        /// </summary>
        private Rectangle ImageRectangle()
        {
            int x1 = 0;
            int y1 = 0;

            switch (x_align)
            {
                case GraphXAlign.Left:
                    x1 = p_edge;
                    break;

                case GraphXAlign.Center:
                    x1 = (Size.Width - the_image.Width) / 2;
                    break;

                case GraphXAlign.Right:
                    x1 = Size.Width - p_edge - the_image.Width;
                    break;
            }
            switch (y_align)
            {
                case GraphYAlign.Top:
                    y1 = p_edge;
                    break;

                case GraphYAlign.Center:
                    y1 = (Size.Height - the_image.Height) / 2;
                    break;

                case GraphYAlign.Bottom:
                    y1 = Size.Height - p_edge - the_image.Height;
                    break;
            }

            return new Rectangle(x1, y1, the_image.Width, the_image.Height);
        }

        /// <summary>
        /// Scales the stored fraction by the image size and subtracts half the glyph size to centre
        /// the glyph on that point. The int cast truncates toward zero.
        /// </summary>
        private Rectangle GetTitle()
        {
            Rectangle r = Rectangle.Empty;
            r.X = the_rect.X + (int)((float)the_rect.Width * the_graph.TitleX) - b_move.Width / 2;
            r.Y = the_rect.Y + (int)((float)the_rect.Height * the_graph.TitleY) - b_move.Height / 2;
            r.Width = b_move.Width;
            r.Height = b_move.Height;
            return r;
        }

        /// <summary>
        /// Same placement as GetTitle, using the legend fractions.
        /// </summary>
        private Rectangle GetLegend()
        {
            Rectangle r = Rectangle.Empty;
            r.X = the_rect.X + (int)((float)the_rect.Width * the_graph.LegendX) - b_move.Width / 2;
            r.Y = the_rect.Y + (int)((float)the_rect.Height * the_graph.LegendY) - b_move.Height / 2;
            r.Width = b_move.Width;
            r.Height = b_move.Height;
            return r;
        }

        /// <summary>
        /// Inverse of the view drag mapping. At ViewX and ViewY of 0, the glyph is centred at (0.5,
        /// 0.7) of the image, which is (200, 140) inside a 400x200 image.
        /// </summary>
        private Rectangle GetView()
        {
            float p = 0.50f;
            float q = 0.70f;
            float r = 0.45f;
            float s = the_graph.Ratio;

            float x1 = p + r * (float)Math.Sin(the_graph.ViewX * Math.PI / 180.0) / s;
            float y1 = q + r * (float)Math.Sin(the_graph.ViewY * Math.PI / 180.0);

            Rectangle rect = Rectangle.Empty;
            rect.X = the_rect.X + (int)((float)the_rect.Width * x1) - b_move.Width / 2;
            rect.Y = the_rect.Y + (int)((float)the_rect.Height * y1) - b_move.Height / 2;
            rect.Width = b_move.Width;
            rect.Height = b_move.Height;
            return rect;
        }

        /// <summary>
        /// Inverse of the light drag mapping. Its centre is at (0.5, 0.75) and its x offset is not
        /// scaled by Ratio.
        /// </summary>
        private Rectangle GetLight()
        {
            float p = 0.50f;
            float q = 0.75f;
            float r = 0.55f;
            float s = 1.00f;

            float x1 = p + r * (float)Math.Sin(the_graph.LightX * Math.PI / 180.0) / s;
            float y1 = q + r * (float)Math.Sin(the_graph.LightY * Math.PI / 180.0);

            Rectangle rect = Rectangle.Empty;
            rect.X = the_rect.X + (int)((float)the_rect.Width * x1) - b_light.Width / 2;
            rect.Y = the_rect.Y + (int)((float)the_rect.Height * y1) - b_light.Height / 2;
            rect.Width = b_light.Width;
            rect.Height = b_light.Height;
            return rect;
        }

        /// <summary>
        /// Sits flush in the bottom-right corner inside the image.
        /// </summary>
        private Rectangle GetCenter()
        {
            Rectangle r = Rectangle.Empty;
            r.X = the_rect.X + the_rect.Width - b_center.Width;
            r.Y = the_rect.Y + the_rect.Height - b_center.Height;
            r.Width = b_center.Width;
            r.Height = b_center.Height;
            return r;
        }

        /// <summary>
        /// Sits flush in the bottom-left corner inside the image, so it never overlaps the center
        /// handle when the image is at least two glyphs wide.
        /// </summary>
        private Rectangle GetRender()
        {
            Rectangle r = Rectangle.Empty;
            r.X = the_rect.X;
            r.Y = the_rect.Y + the_rect.Height - b_render.Height;
            r.Width = b_render.Width;
            r.Height = b_render.Height;
            return r;
        }

        // Auxiliary definitions
        private enum MouseFocus {
            None = -1,
            /// <summary>
            /// Paint tests &gt;= Image and MouseTarget tests &gt; Image, so Image must stay below
            /// every handle and None below Image.
            /// </summary>
            Image = 0,
            Title,
            Legend,
            View,
            Light,
            Center,
            Render,
        }
    }
}
