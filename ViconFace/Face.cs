/*
 * Draws and animates a face made of two Eye objects and one Mouth, reacting to two tracked
 * subjects in a ViconSpace: a flashlight's subject and a head. The constructor subscribes to the
 * light's and head's subject events, which only re-choose what the eyes follow, and to the light
 * ray's touch events on the display, which close any eye under the touch point and switch to Hurt.
 * Update is called once per frame: UpdateState advances the expression state machine using the
 * frame counter exptimeout and the distance-based expratio, then eyes follow, update and blink,
 * and the mouth eases toward its targets. Render paints eyes, then mouth, and sounds come from
 * embedded resources.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BraneVio;
using BraneVio.Collision;
using BraneVio.Space;

namespace ViconFace
{
    public class Face
    {
        /// <summary>
        /// Bounds of the random blink interval in Update calls; MAX_BLINKTHRESHOLD is also the
        /// number of idle frames after which Indifferent turns Sad.
        /// </summary>
        private const int MIN_BLINKTHRESHOLD = 50;
        private const int MAX_BLINKTHRESHOLD = 200;

        /// <summary>
        /// States of the machine in UpdateState; each value has its own block there and its own
        /// eyelid and mouth preset in SetExpression.
        /// </summary>
        public enum Expression
        {
            Indifferent, Angry, Sad, Hurt, Surprised, Afraid, Happy
        }

        private PointF location;
        private SizeF size;
        private Random rnd = new Random();
        private System.Media.SoundPlayer snd = null;

        private Control parent = null;
        private ViconSpace space = null;
        private DisplayPlane display = null;
        private Flashlight light = null;
        private TrackedSubject head = null;
        private RayPlaneRelation rprHead = null;
        /// <summary>
        /// Which subject the eyes follow: 0 none, 1 the light's subject, 2 the head; written by
        /// UpdateWatch and read by Update.
        /// </summary>
        private int watch = 0;

        private int blinkupdate = 0;
        /// <summary>
        /// Starts at 0, so the first Update already exceeds it and the eyes blink at once before a
        /// random interval is drawn.
        /// </summary>
        private int blinkthreshold = 0;
        private Expression expression = Expression.Indifferent;
        /// <summary>
        /// Frames since the last SetExpression call, which resets it; UpdateState uses it for timed
        /// transitions.
        /// </summary>
        private int exptimeout = 0;
        /// <summary>
        /// Closeness factor from UpdateState that scales mouth shapes; it stays 0 until the head is
        /// first seen and keeps its last value while the head is hidden.
        /// </summary>
        private float expratio = 0;

        private Eye[] eyes = new Eye[2];
        private Mouth mouth = null;

        public Face(PointF location, SizeF size, Control parent, ViconSpace space, DisplayPlane display, Flashlight light, TrackedSubject head)
        {
            this.location = location;
            this.size = size;
            this.display = display;
            this.light = light;
            this.head = head;
            this.parent = parent;
            this.space = space;

            // Eyes sit a quarter width left and right of the face centre and a sixth of the height
            // above it; both eye dimensions come from the width. For a 400x300 face at (200,150):
            // eyes at (100,100) and (300,100), size 100x66.7, iris 40; the mouth goes to (200,200)
            // at 200x37.5.
            eyes[0] = new Eye(new PointF(location.X - size.Width / 4, location.Y - size.Height / 6), new SizeF(size.Width / 4, size.Width / 6), size.Width / 10, parent, display);
            eyes[1] = new Eye(new PointF(location.X + size.Width / 4, location.Y - size.Height / 6), new SizeF(size.Width / 4, size.Width / 6), size.Width / 10, parent, display);
            mouth = new Mouth(new PointF(location.X, location.Y + size.Height / 6), new SizeF(size.Width / 2, size.Height / 8));
            // Sets the initial eyelid and mouth targets and resets exptimeout.
            SetExpression(Expression.Indifferent);

            // All three light events and the head's visibility event only re-run UpdateWatch.
            light.Subject.VisibleChanged += new SubjectChangedHandler(light_VisibleChanged);
            light.Subject.SubjectMove += new SubjectChangedHandler(light_SubjectMove);
            light.Subject.SubjectHover += new SubjectChangedHandler(light_SubjectHover);
            head.VisibleChanged += new SubjectChangedHandler(head_VisibleChanged);

            // The "Default" relation between the light's ray and the display supplies the touch
            // events that poke the eyes.
            PlaneSubjectRelation psr = space.GetRelation(light.Subject, display);
            RayPlaneRelation rpr = psr["Default"];
            rpr.TouchDown += new RayPlaneUpdateHandler(rpr_TouchDown);
            rpr.TouchUp += new RayPlaneUpdateHandler(rpr_TouchUp);
            rpr.PointMove += new RayPlaneUpdateHandler(rpr_PointMove);

            PlaneSubjectRelation psrHead = space.GetRelation(head, display);
            // Kept for UpdateState, which reads its PointsToward, PointsInto and Distance each
            // frame.
            rprHead = psrHead["Default"];
            // Sets the starting follow target, since the subject events fire only on later
            // changes.
            UpdateWatch();
        }

        /// <summary>
        /// While touching, an eye under the point is closed and Hurt is set again on every move,
        /// which keeps resetting exptimeout so Hurt lasts as long as the drag stays on an eye; an
        /// eye the point has left reopens. Both eyes get the light passed to UpdateLight whether
        /// touching or not.
        /// </summary>
        private void rpr_PointMove(RayPlaneRelation e)
        {
            if (e.IsTouching)
            {
                if (eyes[0].Bounds.Contains(parent.PointToClient(e.ScreenIntersection)))
                {
                    if (!eyes[0].Closed) eyes[0].Close();
                    SetExpression(Expression.Hurt);
                }
                else
                {
                    if (eyes[0].Closed) eyes[0].Open();
                }

                if (eyes[1].Bounds.Contains(parent.PointToClient(e.ScreenIntersection)))
                {
                    if (!eyes[1].Closed) eyes[1].Close();
                    SetExpression(Expression.Hurt);
                }
                else
                {
                    if (eyes[1].Closed) eyes[1].Open();
                }
            }

            eyes[0].UpdateLight(light);
            eyes[1].UpdateLight(light);
        }
        /// <summary>
        /// Reopens both eyes when the touch ends, wherever it ends.
        /// </summary>
        private void rpr_TouchUp(RayPlaneRelation e)
        {
            if (eyes[0].Closed) eyes[0].Open();
            if (eyes[1].Closed) eyes[1].Open();
        }
        /// <summary>
        /// Closes each open eye under the touch point; the sound plays only on entering Hurt, so a
        /// touch covering both eyes plays one sound. rnd.Next(1, 3) yields 1 or 2, picking one of
        /// two clips.
        /// </summary>
        private void rpr_TouchDown(RayPlaneRelation e)
        {
            if (!eyes[0].Closed && eyes[0].Bounds.Contains(parent.PointToClient(e.ScreenIntersection)))
            {
                eyes[0].Close();
                if (expression != Expression.Hurt) { SetExpression(Expression.Hurt); PlaySound("E-Hurt" + rnd.Next(1, 3) + ".wav"); }
            }
            if (!eyes[1].Closed && eyes[1].Bounds.Contains(parent.PointToClient(e.ScreenIntersection)))
            {
                eyes[1].Close();
                if (expression != Expression.Hurt) { SetExpression(Expression.Hurt); PlaySound("E-Hurt" + rnd.Next(1, 3) + ".wav"); }
            }
        }


        public PointF Location
        {
            // Recomputes both eye positions with the same offsets the constructor uses.
            set
            {
                location = value;
                eyes[0].Location = new PointF(location.X - size.Width / 4, location.Y - size.Height / 6);
                eyes[1].Location = new PointF(location.X + size.Width / 4, location.Y - size.Height / 6);
            }
            get
            {
                return location;
            }
        }
        public SizeF Size
        {
            // Recomputes eye positions, sizes and iris sizes with the constructor's formulas, so a
            // resized face keeps its proportions.
            set
            {
                size = value;
                eyes[0].Location = new PointF(location.X - size.Width / 4, location.Y - size.Height / 6);
                eyes[0].Size = new SizeF(size.Width / 4, size.Width / 6);
                eyes[0].IrisSize = size.Width / 10;
                eyes[1].Location = new PointF(location.X + size.Width / 4, location.Y - size.Height / 6);
                eyes[1].Size = new SizeF(size.Width / 4, size.Width / 6);
                eyes[1].IrisSize = size.Width / 10;
            }
            get
            {
                return size;
            }
        }

        public void Blink()
        {
            eyes[0].Wink();
            eyes[1].Wink();
        }

        /// <summary>
        /// Stores the state, restarts exptimeout and sets new eyelid offsets and speed per eye plus
        /// lip and teeth targets; the Mouth eases toward these in its Update rather than jumping.
        /// Angry, Sad and Happy give the two eyes mirrored eyelid values.
        /// </summary>
        public void SetExpression(Expression expression)
        {
            this.expression = expression;
            exptimeout = 0;

            switch (expression)
            {
                case Expression.Indifferent:
                    eyes[0].SetEyelidOffset(0.6f, 0.6f, 0.9f, 0.9f);
                    eyes[0].EyelidSpeed = 4;
                    eyes[1].SetEyelidOffset(0.6f, 0.6f, 0.9f, 0.9f);
                    eyes[1].EyelidSpeed = 4;
                    // Four upper then four lower lip offsets, left corner to right corner; Mouth
                    // draws upper points at Y minus offset times half height and lower at Y plus,
                    // so the negative lower corners here lift the lower lip's corners above
                    // centre.
                    mouth.SetLipOffset(0.1f, 0.05f, 0.05f, 0.1f, -0.1f, 0.05f, 0.05f, -0.1f);
                    mouth.SetTeethGap(1f);
                    break;

                case Expression.Angry:
                    eyes[0].SetEyelidOffset(0f, 0.7f, 0.9f, 0.9f);
                    eyes[0].EyelidSpeed = 3;
                    eyes[1].SetEyelidOffset(0.7f, 0f, 0.9f, 0.9f);
                    eyes[1].EyelidSpeed = 3;
                    mouth.SetLipOffset(1f, 0.5f, 0.5f, 1f, 1f, 0.5f, 0.5f, 1f);
                    mouth.SetTeethGap(1f);
                    break;

                case Expression.Sad:
                    eyes[0].SetEyelidOffset(0.7f, 0f, 1f, 1f);
                    eyes[0].EyelidSpeed = 5;
                    eyes[1].SetEyelidOffset(0f, 0.7f, 1f, 1f);
                    eyes[1].EyelidSpeed = 5;
                    mouth.SetLipOffset(0f, 0.5f, 0.5f, 0f, 0.5f, 0f, 0f, 0.5f);
                    mouth.SetTeethGap(0.5f);
                    break;
                case Expression.Surprised:
                    eyes[0].SetEyelidOffset(1f, 1f, 1f, 1f);
                    eyes[0].EyelidSpeed = 2;
                    eyes[1].SetEyelidOffset(1f, 1f, 1f, 1f);
                    eyes[1].EyelidSpeed = 2;
                    mouth.SetLipOffset(-0.5f, 0.5f, 0.5f, -0.5f, -0.5f, 0.5f, 0.5f, -0.5f);
                    mouth.SetTeethGap(0f);
                    break;
                case Expression.Hurt:
                    eyes[0].SetEyelidOffset(0.5f, 0.4f, 0.7f, 0.6f);
                    eyes[0].EyelidSpeed = 5;
                    eyes[1].SetEyelidOffset(0.4f, 0.5f, 0.6f, 0.7f);
                    eyes[1].EyelidSpeed = 5;
                    mouth.SetLipOffset(-0.5f, 0.5f, 0.5f, -0.5f, -0.5f, 0.5f, 0.5f, -0.5f);
                    mouth.SetTeethGap(0.9f);
                    break;
                case Expression.Afraid:
                    eyes[0].SetEyelidOffset(0.5f, 0.4f, 0.1f, 0.1f);
                    eyes[0].EyelidSpeed = 2;
                    eyes[1].SetEyelidOffset(0.8f, 0.9f, 0.1f, 0.1f);
                    eyes[1].EyelidSpeed = 2;
                    mouth.SetLipOffset(1f, 0.5f, 0.5f, 1f, 1f, 0.5f, 0.5f, 1f);
                    mouth.SetTeethGap(1f);
                    break;
                case Expression.Happy:
                    eyes[0].SetEyelidOffset(1f, 0.7f, 1f, 1f);
                    eyes[0].EyelidSpeed = 5;
                    eyes[1].SetEyelidOffset(0.7f, 1f, 1f, 1f);
                    eyes[1].EyelidSpeed = 5;
                    mouth.SetLipOffset(0.7f, 0.3f, 0.3f, 0.7f, -0.7f, 0.3f, 0.3f, -0.7f);
                    mouth.SetTeethGap(0f);
                    break;
            }
        }

        /// <summary>
        /// The state blocks are separate if statements checked in the order Indifferent, Happy,
        /// Sad, Angry, Hurt, Surprised, Afraid, so a transition can be followed in the same call by
        /// the new state's block when it comes later. For example, Indifferent to Happy then runs
        /// the Happy block with exptimeout 0, while Hurt to Angry waits a frame.
        /// </summary>
        public void UpdateState()
        {
            exptimeout++;

            if (head.IsVisible)
            {
                // World position of the midpoint between the two eyes on the display plane.
                Vector3 w = ViconSpace.PlaneToWorld(display, new Vector3((eyes[0].Location.X + eyes[1].Location.X) / 2, (eyes[0].Location.Y + eyes[1].Location.Y) / 2, 0));
                Vector3 h = head.CentreOfMass;
                Vector3 a = h - w;
                // Distance up to 300 gives 1; 1300 gives 1 - 1000/2000 = 0.5; 2300 gives 0; 3300
                // gives -0.5, since the value is not clamped below.
                expratio = 1f - Math.Max(0, ((float)a.Magnitude - 300) / 2000);
            }

            // Checked in priority order: a moving visible head, a fast head, a light moving over
            // 3000 faster than the head, then Sad after 200 idle frames.
            if (expression == Expression.Indifferent)
            {
                if (head.IsVisible && head.IsMoving)
                {
                    SetExpression(Expression.Happy); PlaySound("A-Happy1.wav");
                }
                else if (head.IsVisible && head.MassMarker.Velocity.Magnitude > 2000)
                {
                    SetExpression(Expression.Surprised); PlaySound("B-Surprised" + rnd.Next(1, 3) + ".wav");
                }
                else if (light.Subject.IsVisible && light.Subject.MassMarker.Velocity.Magnitude - head.MassMarker.Velocity.Magnitude > 3000)
                {
                    SetExpression(Expression.Afraid); PlaySound("C-Afraid" + rnd.Next(1, 3) + ".wav");
                }
                else if (exptimeout > MAX_BLINKTHRESHOLD)
                {
                    SetExpression(Expression.Sad); PlaySound("G-Sad" + rnd.Next(1, 3) + ".wav");
                }
            }
            if (expression == Expression.Happy)
            {
                // Each frame overrides the SetExpression targets so the smile opens wider the
                // closer the head is.
                mouth.SetLipOffset(1f * expratio, 1f * expratio, 1f * expratio, 1f * expratio, -1f * expratio, 1f * expratio, 1f * expratio, -1f * expratio);
                mouth.SetTeethGap(1f * expratio);

                // A head turned away makes it Sad; one pointing at it from a Distance between 0
                // and 200 makes it Angry.
                if (!rprHead.PointsToward) { SetExpression(Expression.Sad); PlaySound("G-Sad" + rnd.Next(1, 3) + ".wav"); }
                else if (rprHead.Distance > 0 && rprHead.Distance < 200) { SetExpression(Expression.Angry); PlaySound("F-Angry" + rnd.Next(1, 3) + ".wav"); }
                else if (head.IsVisible && head.MassMarker.Velocity.Magnitude > 2000) { SetExpression(Expression.Surprised); PlaySound("B-Surprised" + rnd.Next(1, 3) + ".wav"); }
                else if (light.Subject.IsVisible && light.Subject.MassMarker.Velocity.Magnitude - head.MassMarker.Velocity.Magnitude > 3000) { SetExpression(Expression.Afraid); PlaySound("C-Afraid" + rnd.Next(1, 3) + ".wav"); }
                else if (!head.IsVisible && !light.Subject.IsVisible) { SetExpression(Expression.Sad); PlaySound("G-Sad" + rnd.Next(1, 3) + ".wav"); }
            }
            if (expression == Expression.Sad)
            {
                // PointsInto is the only way out of Sad back to Happy.
                if (rprHead.PointsInto) { SetExpression(Expression.Happy); PlaySound("A-Happy2.wav"); }
                else if (head.IsVisible && head.MassMarker.Velocity.Magnitude > 2000) { SetExpression(Expression.Surprised); PlaySound("B-Surprised" + rnd.Next(1, 3) + ".wav"); }
                else if (light.Subject.IsVisible && light.Subject.MassMarker.Velocity.Magnitude - head.MassMarker.Velocity.Magnitude > 3000) { SetExpression(Expression.Afraid); PlaySound("C-Afraid" + rnd.Next(1, 3) + ".wav"); }
            }
            if (expression == Expression.Angry)
            {
                mouth.SetLipOffset(1f * expratio, 0.3f * expratio, 0.3f * expratio, 1f * expratio, 1f * expratio, 0.3f * expratio, 0.3f * expratio, 1f * expratio);

                // Angry falls back to Indifferent silently after 300 frames or when the head stops
                // pointing toward it.
                if (exptimeout > 300 || !rprHead.PointsToward) { SetExpression(Expression.Indifferent); }
                else if (head.IsVisible && head.MassMarker.Velocity.Magnitude > 2000) { SetExpression(Expression.Surprised); PlaySound("B-Surprised" + rnd.Next(1, 3) + ".wav"); }
                else if (light.Subject.IsVisible && light.Subject.MassMarker.Velocity.Magnitude - head.MassMarker.Velocity.Magnitude > 3000) { SetExpression(Expression.Afraid); PlaySound("C-Afraid" + rnd.Next(1, 3) + ".wav"); }
            }
            if (expression == Expression.Hurt)
            {
                // A near head (expratio 1) gives a gap of 0.5; a far one (0) gives 1.
                mouth.SetTeethGap(1f - 0.5f * expratio);

                // Hurt lasts at most 100 frames before turning Angry.
                if (exptimeout > 100) { SetExpression(Expression.Angry); PlaySound("D-Angry" + rnd.Next(1, 3) + ".wav"); }
                else if (rprHead.PointsToward && rprHead.Distance > 0 && rprHead.Distance < 200) { SetExpression(Expression.Angry); PlaySound("F-Angry" + rnd.Next(1, 3) + ".wav"); }
                else if (head.IsVisible && head.MassMarker.Velocity.Magnitude > 2000) { SetExpression(Expression.Surprised); PlaySound("B-Surprised" + rnd.Next(1, 3) + ".wav"); }
                else if (light.Subject.IsVisible && light.Subject.MassMarker.Velocity.Magnitude - head.MassMarker.Velocity.Magnitude > 3000) { SetExpression(Expression.Afraid); PlaySound("C-Afraid" + rnd.Next(1, 3) + ".wav"); }
            }
            if (expression == Expression.Surprised)
            {
                mouth.SetLipOffset(-0.9f * expratio, 1f * expratio, 1f * expratio, -0.9f * expratio, -0.9f * expratio, 1f * expratio, 1f * expratio, -0.9f * expratio);

                // Two plain ifs: after 100 frames it turns Happy, and a close pointing head can
                // turn it Angry in the same call, in which case the second PlaySound disposes the
                // first player.
                if (exptimeout > 100) { SetExpression(Expression.Happy); PlaySound("A-Happy1.wav"); }
                if (rprHead.PointsToward && rprHead.Distance > 0 && rprHead.Distance < 200) { SetExpression(Expression.Angry); PlaySound("D-Angry" + rnd.Next(1, 3) + ".wav"); }
            }
            if (expression == Expression.Afraid)
            {
                mouth.SetLipOffset(1f * expratio, 0.3f * expratio, 0.3f * expratio, 1f * expratio, 1f * expratio, 0.3f * expratio, 0.3f * expratio, 1f * expratio);

                // Same pattern as Surprised: timeout to Indifferent, then a close pointing head
                // may still switch to Angry in the same call.
                if (exptimeout > 100) { SetExpression(Expression.Indifferent); }
                if (rprHead.PointsToward && rprHead.Distance > 0 && rprHead.Distance < 200) { SetExpression(Expression.Angry); PlaySound("D-Angry" + rnd.Next(1, 3) + ".wav"); }
            }



        }

        /// <summary>
        /// Per-frame step: state first, so any new eyelid targets reach the eyes in this frame's
        /// Eye.Update, then follow targets, blinking and mouth easing.
        /// </summary>
        public void Update()
        {
            UpdateState();
            foreach (Eye eye in eyes)
            {
                switch (watch)
                {
                    // Watch 0 clears the follow target; 1 and 2 follow the first marker of the
                    // chosen subject.
                    case 0: eye.SetFollow(null, ""); break;
                    case 1: eye.SetFollow(light.Subject, light.Subject.Markers[0].Name); break;
                    case 2: eye.SetFollow(head, head.Markers[0].Name); break;
                }
                eye.Update();
            }

            blinkupdate++;
            if (blinkupdate > blinkthreshold)
            {
                blinkupdate = 0;
                // Random.Next excludes its upper bound, so the next blink comes after 51 to 200
                // frames.
                blinkthreshold = rnd.Next(MIN_BLINKTHRESHOLD, MAX_BLINKTHRESHOLD);
                eyes[0].Wink();
                eyes[1].Wink();
            }

            mouth.Update();
        }
        /// <summary>
        /// Priority: moving head, moving light, visible head, visible light, otherwise nothing.
        /// </summary>
        private void UpdateWatch()
        {
            if (head.IsVisible && head.IsMoving) watch = 2;
            else if (light.Subject.IsVisible && light.Subject.IsMoving) watch = 1;
            else if (head.IsVisible) watch = 2;
            else if (light.Subject.IsVisible) watch = 1;
            else watch = 0;
        }
        private void PlaySound(string filename)
        {
            // Sounds are embedded resources under the "ViconFace.sounds." prefix; a name without a
            // matching resource is skipped silently.
            System.IO.Stream s = this.GetType().Assembly.GetManifestResourceStream("ViconFace.sounds." + filename);
            if (s == null) return;

            // Only one player is held; a new sound disposes the previous player.
            if (snd != null) snd.Dispose();
            snd = new System.Media.SoundPlayer(s);
            // Load reads the whole sound at once, so the stream can go while it plays.
            snd.Load();
            s.Dispose();
            snd.Play();
        }

        /// <summary>
        /// Eyes are painted before the mouth, so the mouth is drawn over anything they overlap.
        /// </summary>
        public void Render(Graphics g)
        {
            foreach (Eye eye in eyes)
            {
                eye.Render(g);
            }
            mouth.Render(g);
        }

        /// <summary>
        /// Visibility and movement changes of either subject only re-choose the follow target.
        /// </summary>
        private void light_VisibleChanged(TrackedSubject tsubj)
        {
            UpdateWatch();
        }
        private void head_VisibleChanged(TrackedSubject tsubj)
        {
            UpdateWatch();
        }
        private void light_SubjectHover(TrackedSubject tsubj)
        {
            UpdateWatch();
        }
        private void light_SubjectMove(TrackedSubject tsubj)
        {
            UpdateWatch();
        }
    }
}
