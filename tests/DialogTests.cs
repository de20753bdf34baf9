using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BraneVio;
using BraneVio.Controls;
using BraneVio.Space;
using Xunit;

public class DialogTests
{
    private const string BOARD = "SmartBoard:Frame:TopLeft,TopRight,BottomLeft,BottomRight";
    private const string BOARDFRAME = "-800 0 2200 800 0 2200 -800 0 1000 800 0 1000 0 0 0 0 0 0";

    /// <summary>
    /// Runs a modal dialog while a timer plays the user: each tick hands the open forms to the script,
    /// whose actions are posted so that a message box they open does not hold up the next tick.
    /// </summary>
    private static T Drive<T>(Func<T> show, Action<List<Form>> script)
    {
        Timer t = new Timer { Interval = 60 };
        t.Tick += (s, e) => script(Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList());
        t.Start();
        try { return show(); }
        finally { t.Dispose(); }
    }

    private static T Find<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true)[0];
    }

    private static void Post(Form form, Action a) { form.BeginInvoke(a); }

    [Fact]
    public void TheConnectionDialogRefusesBadInputReportsARefusalAndConnects()
    {
        int refused = Nexus.ClosedPort();
        Nexus.Connect(LibraryTests.Scene(new[] { BOARD }, BOARDFRAME));
        int port = ViconManager.Port;
        ViconManager.Disconnect();
        List<string> messages = new List<string>();
        string[] ips = { "300.1.2.3", "127.0.0.1", "127.0.0.1", "127.0.0.1" };
        string[] ports = { "800", "80x", refused.ToString(), port.ToString() };
        int step = 0;
        try
        {
            bool connected = Drive(() => new ViconComponent().WaitForConnection(false), forms =>
            {
                Form box = forms.FirstOrDefault(f => f.GetType().Name != "ViconConnectionDialog");
                Form dlg = forms.FirstOrDefault(f => f.GetType().Name == "ViconConnectionDialog");
                if (box != null) { messages.Add(box.Text); Post(box, box.Close); }
                else if (dlg != null && step < ips.Length)
                {
                    Find<ComboBox>(dlg, "cmbIpAddresses").Text = ips[step];
                    Find<TextBox>(dlg, "txtPort").Text = ports[step++];
                    Post(dlg, Find<Button>(dlg, "btnConnect").PerformClick);
                }
            });
            Assert.True(connected);
            Assert.Equal(new[] { "Invalid IP", "Invalid Port", "Connection Failed" }, messages);
        }
        finally { Nexus.Disconnect(); }
        using (Form next = (Form)Activator.CreateInstance(typeof(ViconManager).Assembly.GetType("BraneVio.ViconConnectionDialog"), null, 0, true))
        {
            Assert.Equal(port.ToString(), Find<TextBox>(next, "txtPort").Text);
            Assert.Equal("127.0.0.1", Find<ComboBox>(next, "cmbIpAddresses").Text);
        }
    }

    [Fact]
    public void TheCalibrationDialogTakesFourCornersKeepsThemAndCancelLeavesThemAlone()
    {
        string name = "DialogBoard";
        File.Delete(Path.Combine(Path.GetDirectoryName(typeof(DisplayPlane).Assembly.Location), name + ".calibration"));
        Nexus.Connect(LibraryTests.Scene(new[] { BOARD }, BOARDFRAME));
        int updates = 0;
        EventHandler onupdate = (s, e) => updates++;
        ViconManager.DataUpdated += onupdate;
        try
        {
            DisplayPlane display = new DisplayPlane(name, Screen.PrimaryScreen);
            Assert.False(display.IsCalibrated);
            foreach (int corners in new[] { 3, 4 })
            {
                int step = 0;
                bool calibrating = false;
                bool ok = Drive(display.ShowCalibrationDialog, forms =>
                {
                    Form dlg = forms.FirstOrDefault(f => f.GetType().Name == "DisplayCalibrationDialog");
                    if (dlg == null || updates == 0) return;
                    calibrating |= display.IsCalibrating;
                    Find<ComboBox>(dlg, "cmbSubject").SelectedItem = "SmartBoard";
                    if (step < corners)
                    {
                        Find<ComboBox>(dlg, "cmbMarker").SelectedIndex = step++;
                        Find<Button>(dlg, "btnSet").PerformClick();
                    }
                    else Post(dlg, Find<Button>(dlg, corners == 4 ? "btnOK" : "btnCancel").PerformClick);
                });
                Assert.True(calibrating);
                Assert.False(display.IsCalibrating);
                Assert.Equal(corners == 4, ok);
                Assert.Equal(corners == 4, display.IsCalibrated);
            }
            Assert.Equal(LibraryTests.BOARD, display.corners);
            Assert.Equal(new Vector3(0, 0, 1600), display.Center);
            Assert.Equal(new Vector3(0, -1, 0), display.Normal);
            Assert.Equal(1600, display.Width);
            DisplayPlane later = new DisplayPlane(name, Screen.PrimaryScreen);
            Assert.True(later.IsCalibrated);
            Assert.Equal(LibraryTests.BOARD, later.corners);
        }
        finally { ViconManager.DataUpdated -= onupdate; Nexus.Disconnect(); }
    }
}
