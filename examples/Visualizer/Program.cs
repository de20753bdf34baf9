// Shows the four ZalroTra subjects of the sample scene (Pencil, JagerHat, CalibrationWand, MagnifyGlass)
// moving live in a Vicon2DVisualizer, each in its own colour, with the outline of the "SmartBoard"
// display when it is calibrated. Right-click the view to switch the axes, zoom or center it; drag to pan,
// and use the mouse wheel to zoom.
using System;
using System.Drawing;
using System.Windows.Forms;
using BraneVio.Controls;
using BraneVio.Space;
using ZalroTra.Subjects;

namespace Visualizer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ViconComponent vicon = new ViconComponent();
            if (!vicon.WaitForConnection(false)) return;

            Form form = new Form();
            form.Text = "Vicon 2D Visualizer";
            form.ClientSize = new Size(800, 600);
            Vicon2DVisualizer visualizer = new Vicon2DVisualizer();
            visualizer.Dock = DockStyle.Fill;
            form.Controls.Add(visualizer);

            visualizer.AddSubject(new Pencil("Pencil"), Color.DarkOrange);
            visualizer.AddSubject(new JagerHat("JagerHat"), Color.Purple);
            visualizer.AddSubject(new CalibrationWand("CalibrationWand"), Color.Teal);
            visualizer.AddSubject(new MagnifyGlass("MagnifyGlass"), Color.Brown);

            DisplayPlane display = new DisplayPlane("SmartBoard", Screen.PrimaryScreen);
            if (display.IsCalibrated) visualizer.AddDisplay(display, Color.Black);

            vicon.AutoPollingEnabled = true;
            Application.Run(form);
        }
    }
}
