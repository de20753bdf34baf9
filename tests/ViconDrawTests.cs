using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BraneVio;
using BraneVio.Space;
using ViconDraw;
using Xunit;
using ZalroTra.Subjects;

public class SideMenuTests : IDisposable
{
    // A 400 x 300 parent with a 100 px bar of three items, each 80 px square in a 100 px slot: item i is centred at y = 100 i + 50.
    private Control parent = new Control();
    private SideMenu menu = new SideMenu(new Container());
    /// <summary>
    /// Event counters, read by the tests to see how many times each event has fired.
    /// </summary>
    private int selections, hovers;

    public SideMenuTests()
    {
        parent.Size = new Size(400, 300);
        menu.ParentControl = parent;
        menu.MinimumOpacity = 55;
        menu.SelectionChanged += (s, e) => selections++;
        menu.HoverChanged += (s, e) => hovers++;
        foreach (Color c in new[] { Color.Red, Color.Lime, Color.Blue }) menu.AddItem(new SideMenu.MenuItem("", Color.White, c));
    }

    public void Dispose()
    {
        parent.Dispose();
    }

    /// <summary>
    /// The coordinates are in parent client space and are turned into screen points, since
    /// UpdatePoints takes screen coordinates; the look point comes first, then the pointer.
    /// </summary>
    private void Points(int lookx, int looky, int pointerx, int pointery)
    {
        menu.UpdatePoints(parent.PointToScreen(new Point(lookx, looky)), parent.PointToScreen(new Point(pointerx, pointery)));
    }

    [Fact]
    public void TheFirstItemAddedIsSelectedWithoutAnEvent()
    {
        Assert.Same(menu.Items[0], menu.SelectedItem);
        Assert.Equal(0, selections);
    }

    [Fact]
    public void ThePointerOverAnItemHoversIt()
    {
        Points(300, 150, 50, 150);
        // (60,160) is still inside item 1's square, so no second hover event fires; moving to x =
        // 300 leaves the bar and fires one more.
        Points(300, 150, 60, 160);
        Assert.Equal(1, hovers);
        Points(300, 150, 300, 160);
        Assert.Equal(2, hovers);
        Assert.Equal(0, selections);
    }

    [Fact]
    public void TheLookRestingOnTheHoveredItemSelectsIt()
    {
        // The look is on item 2 while the pointer hovers item 1, so nothing is selected; once the
        // look has rested on the hovered item for two updates, item 1 is selected.
        Points(50, 250, 50, 150);
        Assert.Equal(0, selections);
        Points(50, 150, 50, 150);
        Points(55, 150, 50, 150);
        Assert.Equal(1, selections);
        Assert.Same(menu.Items[1], menu.SelectedItem);
    }

    [Fact]
    public void SettingSelectedIndexRaisesSelectionChanged()
    {
        menu.SelectedIndex = 2;
        Assert.Equal(1, selections);
        Assert.Same(menu.Items[2], menu.SelectedItem);
    }

    [Fact]
    public void TheBarFadesByTheNearestPointsDistance()
    {
        // On the right the bar spans x 300..400; fading over 200 px from 255 down to 55.
        menu.Alignment = DockStyle.Right;
        // Nearest distance to the bar, and the alpha that results: look inside the bar gives 0 px
        // and 255; look 300 px away with the pointer 100 px away gives 100 px and 255 - 100 = 155;
        // 250 px and 300 px give 250 px, past the 200 px range, so the alpha is held at
        // MinimumOpacity 55.
        int[] alphas = new[] { new[] { 350, 0 }, new[] { 0, 200 }, new[] { 50, 0 } }.Select(x =>
        {
            Points(x[0], 10, x[1], 290);
            Bitmap b = new Bitmap(400, 300);
            menu.Render(Graphics.FromImage(b));
            // (350,150) is the centre of item 1 in the right-hand bar.
            return (int)b.GetPixel(350, 150).A;
        }).ToArray();
        Assert.Equal(new[] { 255, 155, 55 }, alphas);
    }
}

public class ViconDrawTests : IDisposable
{
    private Form1 form = new Form1();
    private Bitmap canvas = new Bitmap(1024, 600);
    private RayPlaneRelation fore, back;
    private List<Action> unhook = new List<Action>();

    public void Dispose()
    {
        unhook.ForEach(u => u());
        if (fore != null) Nexus.Disconnect();
        form.Dispose();
    }

    /// <summary>
    /// The pencil along Y at world X and Z = 1900 (screen y 256), its tip and butt at the given Y (the board is at Y = 0).
    /// </summary>
    private static string Pencil(int x, int tipy, int butty)
    {
        // Pencil(0, -300, -450) gives "0 -300 1900 0 -450 1900 0 -375 1915 0 0 0 0 -300 1900". The
        // third value uses integer division: (-300 + -450) / 2 = -375.
        return string.Format("{0} {1} 1900 {0} {2} 1900 {0} {3} 1915 0 0 0 {0} {1} 1900", x, tipy, butty, (tipy + butty) / 2);
    }

    private FieldInfo Field(string name)
    {
        // Form1 keeps its relations, canvas, pen and menus in private instance fields, so the
        // tests read and write them by reflection.
        return typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
    }

    private void Hook(RayPlaneRelation r, string evt, string handler)
    {
        EventInfo e = r.GetType().GetEvent(evt);
        // Binds the named private Form1 method as a RayPlaneUpdateHandler on the form instance,
        // the same way the designer wiring would.
        Delegate d = Delegate.CreateDelegate(typeof(RayPlaneUpdateHandler), form, handler);
        e.AddEventHandler(r, d);
        // Records how to detach the handler, so Dispose can remove it from the relation before the
        // form is disposed.
        unhook.Add(() => e.RemoveEventHandler(r, d));
    }

    /// <summary>
    /// Serves the frames (the first is taken on connecting) and relates the pencil to a calibrated board in Form1's
    /// ViconSpace with Form1's handlers, as Form1_Load does, over a black canvas at the client origin.
    /// </summary>
    private void Start(params string[] frames)
    {
        // The scene holds only the pencil. Because the connection takes the first frame, each
        // ManualPoll that follows serves the next frame in order.
        Nexus.Connect(LibraryTests.Scene(new[] { LibraryTests.PENCIL }, frames));
        DisplayPlane display = LibraryTests.Board("DrawBoard");
        ViconSpace space = (ViconSpace)Field("viconSpace1").GetValue(form);
        Pencil pencil = new Pencil("Pencil");
        space.AddDisplay(display);
        space.AddSubject(pencil);
        fore = space.GetRelation(pencil, display)["Default"];
        back = space.GetRelation(pencil, display)["Backpoint"];
        // Puts the relations into Form1's own fields, which its handlers read, so the handlers act
        // on these relations.
        Field("rprPencilForeDisplay").SetValue(form, fore);
        Field("rprPencilBackDisplay").SetValue(form, back);
        Hook(fore, "PointMove", "rprPencilForeDisplay_PointMove");
        Hook(back, "PointMove", "rprPencilBackDisplay_PointMove");
        Hook(back, "TouchDown", "rprPencilBackDisplay_TouchDown");
        // The canvas is cleared to black after the handlers are hooked. Any pixel that is not
        // black afterwards was therefore drawn by a handler during a poll.
        Field("canvas").SetValue(form, canvas);
        Graphics.FromImage(canvas).Clear(Color.Black);
    }

    private Color At(Point screen)
    {
        return canvas.GetPixel(form.PointToClient(screen).X, form.PointToClient(screen).Y);
    }

    [Fact]
    public void ThePenTakesTheChosenColourFromTheShadeMenu()
    {
        // The pen starts red; choosing index 5 in the colour menu changes it to blue.
        Assert.Equal(Color.Red.ToArgb(), ((Pen)Field("drawingpen").GetValue(form)).Color.ToArgb());
        ((SideMenu)Field("colorMenu").GetValue(form)).SelectedIndex = 5;
        Assert.Equal(Color.Blue.ToArgb(), ((Pen)Field("drawingpen").GetValue(form)).Color.ToArgb());
    }

    [Fact]
    public void TheTipDrawsInThePenColourWithin400mm()
    {
        // The polls serve the frames in this order: tip 300 mm from the board at x 0, then at x
        // 200, then 500 mm away at x -400.
        Start(Pencil(0, -300, -450), Pencil(0, -300, -450), Pencil(200, -300, -450), Pencil(-400, -500, -650));
        ViconManager.ManualPoll();
        Point a = fore.ScreenIntersection;
        ViconManager.ManualPoll();
        Point b = fore.ScreenIntersection;
        ViconManager.ManualPoll();
        Assert.Equal(500, fore.Distance, 6);
        Color pen = ((Pen)Field("drawingpen").GetValue(form)).Color;
        // Both the first and second points were within 400 mm, so the segment between them is
        // drawn in the pen colour, and its midpoint is checked.
        Assert.Equal(pen.ToArgb(), At(new Point((a.X + b.X) / 2, a.Y)).ToArgb());
        // At 500 mm the tip is out of range, so nothing is drawn to its third point.
        Assert.Equal(Color.Black.ToArgb(), At(fore.ScreenIntersection).ToArgb());
    }

    [Fact]
    public void TheBackErasesWithin650mm()
    {
        // The butt is 300 mm from the board, within the 650 mm erase range, while the tip is 450
        // mm away, beyond the 400 mm draw range.
        Start(Pencil(0, -450, -300), Pencil(0, -450, -300));
        ViconManager.ManualPoll();
        Point p = back.ScreenIntersection;
        Assert.Equal(Color.White.ToArgb(), At(p).ToArgb());
        // A pixel 120 px to the right stays black, which bounds how far the eraser reaches.
        Assert.Equal(Color.Black.ToArgb(), At(new Point(p.X + 120, p.Y)).ToArgb());
    }

    [Fact]
    public void TheBackTouchingClearsTheCanvas()
    {
        // The butt is 10 mm from the board, close enough for the back relation to count as
        // touching.
        Start(Pencil(0, -160, -10), Pencil(0, -160, -10));
        ViconManager.ManualPoll();
        Assert.True(back.IsTouching);
        // (1000,590) is near the far corner of the 1024 x 600 canvas, far from the pencil, so
        // finding it white shows that the whole canvas was cleared.
        Assert.Equal(Color.White.ToArgb(), canvas.GetPixel(1000, 590).ToArgb());
    }
}
