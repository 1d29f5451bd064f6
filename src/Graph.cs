using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Library
{
    public class Graph
    {
        private string g_title;
        private string[] g_names;
        private float[] g_values;
        private bool is_custom;
        private int mode_render;
        private float g_ratio;
        private float title_x;
        private float title_y;
        private float legend_x;
        private float legend_y;
        private float view_x;
        private float view_y;
        private float light_x;
        private float light_y;

        // A fixed palette, so a bar keeps its colour from one drawing to the next.
        private static readonly Color[] palette = new Color[] {
            Color.SteelBlue,
            Color.IndianRed,
            Color.Goldenrod,
            Color.SeaGreen,
            Color.MediumPurple,
            Color.DarkOrange,
            Color.CadetBlue,
            Color.Peru,
        };

        // A box's faces as corners of the box, numbered by bits: 1 is the high x, 2 the high y,
        // 4 the high z. Face f lies on axis f / 2, on the low side when f is even.
        private static readonly int[,] faces = new int[,] {
            { 0, 2, 6, 4 },
            { 1, 3, 7, 5 },
            { 0, 1, 5, 4 },
            { 2, 3, 7, 6 },
            { 0, 1, 3, 2 },
            { 4, 5, 7, 6 },
        };

        // Constructors
        public Graph(
            string title,
            string[] names,
            float[] values)
        {
            g_title = title;
            g_names = names;
            g_values = values;
            is_custom = false;
            mode_render = 0;
            g_ratio = 1.5f;
            title_x = 0.50f;
            title_y = 0.08f;
            // The legend sits right of the plot area, which ends at 72% of the width.
            legend_x = 0.86f;
            legend_y = 0.30f;
            view_x = 0f;
            view_y = 0f;
            light_x = -30f;
            light_y = -50f;
        }

        // Public Properties
        public bool IsCustom
        {
            get { return is_custom; }
            set { is_custom = value; }
        }

        public int ModeRender
        {
            get { return mode_render; }
            set { mode_render = value; }
        }

        public float Ratio
        {
            get { return g_ratio; }
            set { g_ratio = value; }
        }

        public float TitleX
        {
            get { return title_x; }
            set { title_x = value; }
        }

        public float TitleY
        {
            get { return title_y; }
            set { title_y = value; }
        }

        public float LegendX
        {
            get { return legend_x; }
            set { legend_x = value; }
        }

        public float LegendY
        {
            get { return legend_y; }
            set { legend_y = value; }
        }

        public float ViewX
        {
            get { return view_x; }
            set { view_x = value; }
        }

        public float ViewY
        {
            get { return view_y; }
            set { view_y = value; }
        }

        public float LightX
        {
            get { return light_x; }
            set { light_x = value; }
        }

        public float LightY
        {
            get { return light_y; }
            set { light_y = value; }
        }

        // Drawing
        public Bitmap Draw(int width, int height)
        {
            Bitmap img = new Bitmap(width, height);
            Graphics g1 = Graphics.FromImage(img);
            g1.SmoothingMode = SmoothingMode.AntiAlias;
            g1.Clear(Color.White);

            float left = (float)width * 0.06f;
            float right = (float)width * 0.72f;
            float top = (float)height * 0.20f;
            float bottom = (float)height * 0.88f;
            float cx = (left + right) / 2f;
            float cy = (top + bottom) / 2f;

            float vmax = 0f;
            bool below = false;
            for (int i = 0; i < g_values.Length; i++)
            {
                vmax = Math.Max(vmax, Math.Abs(g_values[i]));
                if (g_values[i] < 0f)
                    below = true;
            }
            // The zero line sits at the bottom of the plot area unless a value goes below it.
            float zero = below ? cy : bottom;

            // Mode 1 is the same scene seen head-on, where only the front faces show, drawn
            // without shading.
            float ax = mode_render == 0 ? view_x : 0f;
            float ay = mode_render == 0 ? view_y : 0f;

            // Scene coordinates are pixels from the centre of the plot area, y up and z toward
            // the viewer.
            Pen pen = new Pen(Color.Gray, (float)height * 0.005f);
            float[] p1 = Turn(left - cx, cy - zero, 0f, ax, ay);
            float[] p2 = Turn(right - cx, cy - zero, 0f, ax, ay);
            g1.DrawLine(pen, cx + p1[0], cy - p1[1], cx + p2[0], cy - p2[1]);

            if (vmax > 0f)
            {
                float scale = (zero - top) / vmax;
                float slot = (right - left) / (float)g_values.Length;

                // The light is fixed to the viewer: LightX turns it left or right and LightY
                // raises it, negative being above.
                float lx = (float)(Math.Sin(light_x * Math.PI / 180.0) * Math.Cos(light_y * Math.PI / 180.0));
                float ly = (float)-Math.Sin(light_y * Math.PI / 180.0);
                float lz = (float)(Math.Cos(light_x * Math.PI / 180.0) * Math.Cos(light_y * Math.PI / 180.0));

                // Far bars are drawn first, so near ones cover them.
                float[] depth = new float[g_values.Length];
                int[] order = new int[g_values.Length];
                for (int i = 0; i < g_values.Length; i++)
                {
                    depth[i] = Turn(left + slot * ((float)i + 0.5f) - cx, 0f, 0f, ax, ay)[2];
                    order[i] = i;
                }
                Array.Sort(depth, order);

                for (int k = 0; k < order.Length; k++)
                {
                    int i = order[k];
                    float x0 = left + slot * ((float)i + 0.2f) - cx;
                    float x1 = left + slot * ((float)i + 0.8f) - cx;
                    float y0 = cy - zero;
                    float y1 = cy - zero + g_values[i] * scale;
                    float z1 = slot * 0.3f;

                    PointF[] corners = new PointF[8];
                    for (int c = 0; c < 8; c++)
                    {
                        float[] p = Turn(
                            (c & 1) == 0 ? x0 : x1,
                            (c & 2) == 0 ? Math.Min(y0, y1) : Math.Max(y0, y1),
                            (c & 4) == 0 ? -z1 : z1,
                            ax,
                            ay);
                        corners[c] = new PointF(cx + p[0], cy - p[1]);
                    }

                    Color color = palette[i % palette.Length];
                    for (int f = 0; f < 6; f++)
                    {
                        float[] normal = new float[3];
                        normal[f / 2] = f % 2 == 0 ? -1f : 1f;
                        normal = Turn(normal[0], normal[1], normal[2], ax, ay);

                        // A face turned away from the viewer is hidden behind its own box.
                        if (normal[2] <= 0f)
                            continue;

                        float shade = 1f;
                        if (mode_render == 0)
                            shade = 0.35f + 0.65f * Math.Max(0f, normal[0] * lx + normal[1] * ly + normal[2] * lz);

                        Brush b1 = new SolidBrush(Color.FromArgb(
                            (int)((float)color.R * shade),
                            (int)((float)color.G * shade),
                            (int)((float)color.B * shade)));
                        g1.FillPolygon(b1, new PointF[] {
                            corners[faces[f, 0]],
                            corners[faces[f, 1]],
                            corners[faces[f, 2]],
                            corners[faces[f, 3]],
                        });
                        b1.Dispose();
                    }
                }
            }

            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;

            Font font = new Font("Microsoft Sans Serif", (float)height * 0.07f, FontStyle.Bold, GraphicsUnit.Pixel);
            g1.DrawString(g_title, font, Brushes.Black, (float)width * title_x, (float)height * title_y, format);
            font.Dispose();

            // The legend box is as wide as its longest name and holds one row per name.
            font = new Font("Microsoft Sans Serif", (float)height * 0.05f, FontStyle.Regular, GraphicsUnit.Pixel);
            float row = font.Size * 1.5f;
            float pad = font.Size * 0.5f;
            float text = 0f;
            for (int i = 0; i < g_names.Length; i++)
                text = Math.Max(text, g1.MeasureString(g_names[i], font).Width);

            float bw = pad * 3f + font.Size + text;
            float bh = pad * 2f + row * (float)g_names.Length;
            float bx = (float)width * legend_x - bw / 2f;
            float by = (float)height * legend_y - bh / 2f;
            g1.FillRectangle(Brushes.White, bx, by, bw, bh);
            g1.DrawRectangle(pen, bx, by, bw, bh);

            format.Alignment = StringAlignment.Near;
            for (int i = 0; i < g_names.Length; i++)
            {
                float ry = by + pad + row * (float)i;
                Brush b2 = new SolidBrush(palette[i % palette.Length]);
                g1.FillRectangle(b2, bx + pad, ry + (row - font.Size) / 2f, font.Size, font.Size);
                b2.Dispose();
                g1.DrawString(g_names[i], font, Brushes.Black, bx + pad * 2f + font.Size, ry + row / 2f, format);
            }

            font.Dispose();
            format.Dispose();
            pen.Dispose();
            g1.Dispose();
            return img;
        }

        // Private methods
        private static float[] Turn(float x, float y, float z, float ax, float ay)
        {
            // The scene turns ViewX degrees about the vertical axis, which brings the right side
            // toward the viewer, then tilts ViewY degrees about the horizontal axis, which brings
            // the tops into sight.
            float cos_x = (float)Math.Cos(ax * Math.PI / 180.0);
            float sin_x = (float)Math.Sin(ax * Math.PI / 180.0);
            float cos_y = (float)Math.Cos(ay * Math.PI / 180.0);
            float sin_y = (float)Math.Sin(ay * Math.PI / 180.0);
            float x1 = x * cos_x - z * sin_x;
            float z1 = x * sin_x + z * cos_x;
            return new float[] { x1, y * cos_y - z1 * sin_y, y * sin_y + z1 * cos_y };
        }
    }
}
