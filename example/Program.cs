/*
 * Opens a window holding one CtrlFloatGraph that fills the client area and shows five values; West
 * is negative, so Graph.Draw moves the zero line to the middle of the plot area.
 */
using System;
using System.Windows.Forms;
using Library;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Form form = new Form();
            form.Text = "CtrlFloatGraph";
            form.ClientSize = new System.Drawing.Size(640, 460);

            CtrlFloatGraph ctrl = new CtrlFloatGraph();
            ctrl.Dock = DockStyle.Fill;
            ctrl.CanRender = true;
            ctrl.TheGraph = new Graph(
                "Sales by region",
                new string[] { "North", "South", "East", "West", "Centre" },
                new float[] { 42f, 27f, 35f, -8f, 19f });
            form.Controls.Add(ctrl);

            Application.Run(form);
        }
    }
}
