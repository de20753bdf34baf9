using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using BraneVio;
using BraneVio.Space;
using ViconFace;
using Xunit;
using ZalroTra.Subjects;

public class ViconFaceTests : IDisposable
{
    // The light's MarkerB 40 mm in front of the left eye's centre (-200,0,1700) = screen (480,427), pointing into the screen.
    private const string WAND_AT_LEFT_EYE = "-150 -100 1700 -200 -40 1700 -200 -100 1740 -200 -160 1700 -200 -380 1700 0 0 0 -200 -160 1700";

    private Control parent = new Control();
    private DisplayPlane display = LibraryTests.Board("FaceBoard");
    private CalibrationWand wand;

    public ViconFaceTests()
    {
        Nexus.Connect(LibraryTests.Scene(new[] { LibraryTests.WAND }, WAND_AT_LEFT_EYE));
        wand = new CalibrationWand("CalibrationWand");
    }

    public void Dispose()
    {
        Nexus.Disconnect();
    }

    /// <summary>
    /// Reads a private instance field of any type, for state that has no public accessor.
    /// </summary>
    private static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    private Eye NewEye(float x, float y)
    {
        // Every eye has the same size and board; only its centre differs between tests.
        return new Eye(new PointF(x, y), new SizeF(160, 107), 64, parent, display);
    }

    private static void Run(Eye eye, int frames)
    {
        for (int i = 0; i < frames; i++) eye.Update();
    }

    [Fact]
    public void EyelidsMoveTowardTheirTargetsAtEyelidSpeed()
    {
        Eye eye = NewEye(480, 427);
        eye.SetEyelidOffset(1f, 0.5f, 1f, 0.5f);
        eye.EyelidSpeed = 4;
        Run(eye, 2);
        // The asserted values fit lids that start at 0 and move 1 / EyelidSpeed = 0.25 per update:
        // after two updates each lid is at 0.5, the 0.5 targets have been reached, and two more
        // updates bring the 1 targets to 1.
        Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 0.5f }, Field<float[]>(eye, "lidoffset"));
        Run(eye, 2);
        Assert.Equal(new[] { 1f, 0.5f, 1f, 0.5f }, Field<float[]>(eye, "lidoffset"));
    }

    [Fact]
    public void CloseHoldsTheLidsShutAndWinkReopensThem()
    {
        Eye eye = NewEye(480, 427);
        eye.SetEyelidOffset(1f, 1f, 1f, 1f);
        // At speed 2 the lids move 0.5 per update, so two updates open them fully, and ten are
        // enough to shut them.
        eye.EyelidSpeed = 2;
        Run(eye, 2);
        eye.Close();
        Run(eye, 10);
        Assert.True(eye.Closed);
        Assert.Equal(new[] { 0f, 0f, 0f, 0f }, Field<float[]>(eye, "lidoffset"));
        eye.Open();
        Run(eye, 2);
        Assert.Equal(new[] { 1f, 1f, 1f, 1f }, Field<float[]>(eye, "lidoffset"));

        // Wink shuts the lids within two updates and reopens them to their earlier offsets without
        // leaving the eye Closed.
        eye.Wink();
        Run(eye, 2);
        Assert.Equal(new[] { 0f, 0f, 0f, 0f }, Field<float[]>(eye, "lidoffset"));
        Run(eye, 4);
        Assert.False(eye.Closed);
        Assert.Equal(new[] { 1f, 1f, 1f, 1f }, Field<float[]>(eye, "lidoffset"));
    }

    [Fact]
    public void IrisTurnsTowardTheFollowedMarkerAndCentresOnNull()
    {
        // The eye is at screen x 160 and the marker at (480,427), to its right on the same row, so
        // the iris should move right and stay level.
        Eye eye = NewEye(160, 427);
        eye.SetFollow(wand, "MarkerB");
        Run(eye, 20);
        PointF iris = Field<PointF>(eye, "irisoffset");
        Assert.True(iris.X > 40 && Math.Abs(iris.Y) < 2, "iris " + iris);
        // Following null lets the iris settle back to the centre.
        eye.SetFollow(null, "");
        Run(eye, 30);
        iris = Field<PointF>(eye, "irisoffset");
        Assert.True(Math.Abs(iris.X) < 1 && Math.Abs(iris.Y) < 1, "iris " + iris);
    }

    [Fact]
    public void PupilNarrowsWhenTheLightHitsNearerTheEye()
    {
        // The light points at (480,427), which is the near eye's centre; the far eye is 640 px to
        // its right.
        Eye near = NewEye(480, 427), far = NewEye(1120, 427);
        near.UpdateLight(new Flashlight(wand));
        far.UpdateLight(new Flashlight(wand));
        Run(near, 20);
        Run(far, 20);
        Assert.True(Field<float>(near, "pupil") < Field<float>(far, "pupil") - 0.3f);
    }

    [Fact]
    public void LightTouchingAnEyeClosesItHurtsAndIsWatched()
    {
        ViconSpace space = new ViconSpace();
        space.AddDisplay(display);
        // The head is added to the space, but the scene serves only the wand.
        TrackedSubject head = new JagerHat("JagerHat");
        space.AddSubject(head);
        space.AddSubject(wand);
        Face face = new Face(new PointF(640, 512), new SizeF(640, 512), parent, space, display, new Flashlight(wand), head);
        ViconManager.ManualPoll();
        Eye[] eyes = Field<Eye[]>(face, "eyes");
        // eyes[0] is the one the light reaches, so only it closes, and the face turns Hurt and
        // watches the light.
        Assert.True(eyes[0].Closed);
        Assert.False(eyes[1].Closed);
        Assert.Equal(Face.Expression.Hurt, Field<Face.Expression>(face, "expression"));
        Assert.Equal(1, Field<int>(face, "watch"));
    }

    [Fact]
    public void AFaceMadeWhileTheLightIsSeenWatchesItAtOnce()
    {
        ViconSpace space = new ViconSpace();
        space.AddDisplay(display);
        TrackedSubject head = new JagerHat("JagerHat");
        space.AddSubject(wand);
        // This poll happens before the Face exists, so a watch of 1 must come from the constructor
        // reading the wand's current state.
        ViconManager.ManualPoll();
        Face face = new Face(new PointF(640, 512), new SizeF(640, 512), parent, space, display, new Flashlight(wand), head);
        Assert.Equal(1, Field<int>(face, "watch"));
    }

    [Fact]
    public void TheTongueMovesAQuarterOfTheMouthAtFullOffset()
    {
        Mouth mouth = new Mouth(new PointF(100, 50), new SizeF(80, 40));
        mouth.SetLipOffset(1, 1, 1, 1, 1, 1, 1, 1);
        mouth.SetTongueOffset(1, 0);
        // Enough updates for the lip and tongue offsets to settle at their targets before
        // rendering. The shift from 80 to 140 is 20 px, a quarter of the mouth's 80 px width.
        for (int i = 0; i < 200; i++) mouth.Update();
        using (Bitmap b = new Bitmap(200, 100))
        {
            using (Graphics g = Graphics.FromImage(b)) mouth.Render(g);
            // The tongue, 40 pixels wide, now spans x 100 to 140 instead of 80 to 120.
            Assert.Equal(Color.FromArgb(128, 64, 64).ToArgb(), b.GetPixel(135, 55).ToArgb());
        }
    }
}
