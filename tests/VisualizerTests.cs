/*
 * Tests drive a Vicon2DVisualizer through its private menu items and protected mouse handlers,
 * reached by reflection, and then check its view-to-control mapping, zoom scale and panning. Each
 * test gets a fresh 200 x 100 control that is disposed afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BraneVio;
using BraneVio.Controls;
using Xunit;

public class VisualizerTests : IDisposable
{
    // 200 x 100 pixels: the view's origin sits at (100, 50) until it is panned.
    private Vicon2DVisualizer v = new Vicon2DVisualizer { Size = new Size(200, 100) };

    public void Dispose()
    {
        v.Dispose();
    }

    private ToolStripMenuItem Item(string name)
    {
        // GetField returns null for a field name that does not exist, so a misspelt item name
        // fails here with an exception.
        return (ToolStripMenuItem)typeof(Vicon2DVisualizer).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(v);
    }

    private void Raise(string method, MouseButtons button, int x, int y, int delta = 0)
    {
        // Calls the protected Control handler directly with a click count of one, so no real
        // window message is needed.
        typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(v, new object[] { new MouseEventArgs(button, 1, x, y, delta) });
    }

    private string Checked(string menu)
    {
        // Yields an empty string when no drop-down item is checked, and a comma-separated list if
        // several are.
        return string.Join(",", Item(menu).DropDownItems.OfType<ToolStripMenuItem>().Where(m => m.Checked).Select(m => m.Name));
    }

    [Fact]
    public void EachViewMapsItsAxesToTheControlWithItsFlipsAndBack()
    {
        Item("miZoom200").PerformClick();
        // Dragging from (0, 0) to (10, 20) moves the origin to (110, 70); then XY maps (100, 200)
        // to (110 - 100/5, 70 + 200/5) = (90, 110).
        Raise("OnMouseDown", MouseButtons.Left, 0, 0);
        Raise("OnMouseMove", MouseButtons.Left, 10, 20);
        // At 200% one pixel is 5 mm; X grows to the left in every view, the second axis grows down in XY and up in XZ and YZ.
        string[] items = { "miOrthoXZ", "miOrthoYZ", "miOrthoXY" };
        Vicon2DVisualizer.View2DAxes[] views = { Vicon2DVisualizer.View2DAxes.OrthoXZ, Vicon2DVisualizer.View2DAxes.OrthoYZ, Vicon2DVisualizer.View2DAxes.OrthoXY };
        PointF[] points = { new PointF(1, 3), new PointF(2, 3), new PointF(1, 2) };
        PointF[] mapped = { new PointF(90, 30), new PointF(90, 30), new PointF(90, 110) };
        // The control starts in the XY view, mapped as choosing XY maps it.
        Assert.Equal(mapped[2], v.ViewToControl(new PointF(100, 200)));
        for (int i = 0; i < 3; i++)
        {
            Item(items[i]).PerformClick();
            Assert.Equal(views[i], v.View2D);
            Assert.Equal(items[i], Checked("miView"));
            Assert.Equal(points[i], v.GetPoint2D(new Vector3(1, 2, 3)));
            Assert.Equal(mapped[i], v.ViewToControl(new PointF(100, 200)));
            Assert.Equal(new PointF(100, 200), v.ControlToView(mapped[i]));
        }
    }

    [Fact]
    public void TheZoomMenuSetsTheScaleAndTheWheelStepsItUpToTheEnds()
    {
        Item("miZoom300").PerformClick();
        Assert.Equal("miZoom300", Checked("miZoom"));
        // The bounds are the control size divided by zoom/1000: 200 / 0.3 by 100 / 0.3.
        Assert.Equal(new SizeF(200 / 0.3f, 100 / 0.3f), v.GetViewBounds().Size);
        Raise("OnMouseWheel", MouseButtons.None, 0, 0, -120);
        Assert.Equal("miZoom200", Checked("miZoom"));
        // With no pan, the bounds stay centred on the view origin.
        Assert.Equal(new RectangleF(-500, -250, 1000, 500), v.GetViewBounds());
        Raise("OnMouseWheel", MouseButtons.None, 0, 0, 120);
        Raise("OnMouseWheel", MouseButtons.None, 0, 0, 120);
        // Three steps up from 200% land on 600%.
        Raise("OnMouseWheel", MouseButtons.None, 0, 0, 120);
        Assert.Equal("miZoom600", Checked("miZoom"));
        Assert.Equal(200 / 0.6f, v.GetViewBounds().Width, 3);
        Item("miZoom10").PerformClick();
        // At 10%, the lowest entry, a step down leaves the zoom where it is.
        Raise("OnMouseWheel", MouseButtons.None, 0, 0, -120);
        Assert.Equal("miZoom10", Checked("miZoom"));
        Assert.Equal(200 / 0.01f, v.GetViewBounds().Width, 1);
    }

    [Fact]
    public void DraggingPansTheViewAndCenterViewResetsIt()
    {
        int invalidated = 0;
        v.Invalidated += (s, e) => invalidated++;
        // Without a handle, invalidation does nothing and the counter would stay at zero.
        v.CreateControl();
        Raise("OnMouseDown", MouseButtons.Left, 50, 50);
        Raise("OnMouseMove", MouseButtons.Left, 80, 40);
        // Dragging by (+30, -10) moves the origin from (100, 50) to (130, 40).
        Assert.Equal(new PointF(130, 40), v.ViewToControl(PointF.Empty));
        Assert.Equal(1, invalidated);
        Raise("OnMouseDown", MouseButtons.Left, 0, 0);
        // Each press sets a new anchor, so this adds only (5, 5).
        Raise("OnMouseMove", MouseButtons.Left, 5, 5);
        Assert.Equal(new PointF(135, 45), v.ViewToControl(PointF.Empty));
        // A move with no button held does not pan.
        Raise("OnMouseMove", MouseButtons.None, 90, 90);
        Assert.Equal(new PointF(135, 45), v.ViewToControl(PointF.Empty));
        Item("miCenter").PerformClick();
        Assert.Equal(new PointF(100, 50), v.ViewToControl(PointF.Empty));
    }
}
