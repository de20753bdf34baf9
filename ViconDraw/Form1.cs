/*
 * Runs a maximized drawing surface driven by two tracked objects, a pencil and a hat. On load it
 * checks the tracking connection and a calibrated display, registers both subjects, hooks their
 * ray-to-display relations and starts polling every 25 ms. Each data update sets the zoom from the
 * hat's distance and feeds both side menus. The hat's ray pans the canvas; the pencil's front
 * draws strokes that widen as it nears the display, and its back erases or, on touch, clears.
 * Paint draws the scaled canvas, the menus and the cursor rings from the latest state.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using BraneVio;
using BraneVio.Space;
using ZalroTra;
using ZalroTra.Subjects;
using ViconDraw;
using System.Media;
using System.Drawing.Drawing2D;

namespace ViconDraw {
	public class Form1 : System.Windows.Forms.Form {

		private const int SHADOW_OFFSET = 5;
		/// <summary>
		/// Fraction of the hat's pointing offset applied to the canvas position: looking 500 px
		/// right of centre shifts the canvas 100 px left.
		/// </summary>
		private const float LOOK_OFFSET_FACTOR = 0.2f;
		/// <summary>
		/// Distances below which the pencil's front draws and its back erases.
		/// </summary>
		private const double PENCIL_FORE_HOVER = 400;
		private const double PENCIL_BACK_HOVER = 650;
		private const float MIN_PEN_WIDTH = 3;
		/// <summary>
		/// Added to MIN_PEN_WIDTH in proportion to closeness, so the front pen runs from 3 px at
		/// the hover limit up to 153 px at contact.
		/// </summary>
		private const float PEN_VARIANCE = 150;
		private const float ZOOM_MAX = 3;
		private const float ZOOM_MIN = 1;
		/// <summary>
		/// Hat distances beyond ZOOM_FAR give zoom 1, nearer than ZOOM_NEAR give 3, and distances
		/// in between are linear.
		/// </summary>
		private const float ZOOM_FAR = 1000;
		private const float ZOOM_NEAR = 250;
        
		private Point centre;
		private Point lookoffset;
		private Point canvasloc;
		private Bitmap canvas = null;
		private Pen drawingpen = new Pen(Brushes.Black, 20);
		private readonly Color CANVAS_COLOR = Color.White;

		private Point lastpoint;
		private Size canvassize;
		private float zoom = 1;
		private SideMenu colorMenu;
		private SideMenu shadeMenu;
		/// <summary>
		/// True when the next front-pencil point starts a new stroke instead of joining the last
		/// one.
		/// </summary>
		private bool firstpoint = true;

		private BraneVio.Controls.ViconComponent viconComponent1 = new BraneVio.Controls.ViconComponent();
		private ViconSpace viconSpace1 = new ViconSpace();
		private DisplayPlane display = null;
		private TrackedSubject pencil = null;
		private TrackedSubject hat = null;
		private PlaneSubjectRelation psrHatDisplay = null;
		private RayPlaneRelation rprHatForeDisplay = null;
		private PlaneSubjectRelation psrPencilDisplay = null;
		private RayPlaneRelation rprPencilForeDisplay = null;
		private RayPlaneRelation rprPencilBackDisplay = null;
		private SubjectRelation subHatPencil = null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem miCalibrate;
		private ToolStripMenuItem miExit;
		private ToolStripSeparator toolStripMenuItem1;

		public Form1() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The colour bar's items; their fill colours feed the shade bar through UpdateShades.
			colorMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.Red));
			colorMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.Orange));
			colorMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.Yellow));
			colorMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.Lime));
			colorMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.Cyan));
			colorMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.Blue));
			colorMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.Fuchsia));
			colorMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.Gray));

			// Nine shade items; UpdateShades recolours items 1 to 7, while 0 and 8 stay white and
			// black.
			shadeMenu.AddItem(new SideMenu.MenuItem("", Color.Black, Color.White));
			shadeMenu.AddItem(new SideMenu.MenuItem("", Color.Black, Color.LightGray));
			shadeMenu.AddItem(new SideMenu.MenuItem("", Color.Black, Color.Silver));
			shadeMenu.AddItem(new SideMenu.MenuItem("", Color.Black, Color.Silver));
			shadeMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.DarkGray));
			shadeMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.Gray));
			shadeMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.Gray));
			shadeMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.DimGray));
			shadeMenu.AddItem(new SideMenu.MenuItem("", Color.White, Color.Black));

			// AddItem has already selected item 0 of each bar (red on the colour bar), so
			// UpdateShades has a selection to read.
			UpdateShades();
			// Shade 4 is the pure colour; the change raises SelectionChanged, which sets the pen
			// to red and plays the pop sound.
			shadeMenu.SelectedIndex = 4;
		}

		private void Form1_Load(object sender, System.EventArgs e) {

			
			bool ready = viconComponent1.WaitForConnection(false);
			// Without a connection the application exits before any relation is set up.
			if (ready == false) {
				Application.Exit();
				return;
			}
			display = new DisplayPlane("SmartBoard", Screen.PrimaryScreen);
			ready = display.IsCalibrated;
			// An uncalibrated display gets one chance at the calibration dialog; declining it
			// exits.
			if (ready == false) {
				ready = display.ShowCalibrationDialog();
				if (ready == false) {
					Application.Exit();
					return;
				}
			}
				
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			viconSpace1.AddDisplay(display);
				
			pencil = new Pencil("Pencil");
			viconSpace1.AddSubject(pencil);
			hat = new JagerHat("JagerHat");
			viconSpace1.AddSubject(hat);

			// The hat's "Default" ray pans the canvas; the pencil's "Default" and "Backpoint" rays
			// draw and erase.
			psrHatDisplay = viconSpace1.GetRelation(hat, display);
			rprHatForeDisplay = psrHatDisplay["Default"];
			rprHatForeDisplay.PointMove += new RayPlaneUpdateHandler(rprHatForeDisplay_PointMove);
			rprHatForeDisplay.RayParent.VisibleChanged += new SubjectChangedHandler(RayParent_VisibleChanged);

			psrPencilDisplay = viconSpace1.GetRelation(pencil, display);
			rprPencilForeDisplay = psrPencilDisplay["Default"];
			rprPencilForeDisplay.PointMove += new RayPlaneUpdateHandler(rprPencilForeDisplay_PointMove);
			rprPencilBackDisplay = psrPencilDisplay["Backpoint"];
			rprPencilBackDisplay.PointMove += new RayPlaneUpdateHandler(rprPencilBackDisplay_PointMove);
			rprPencilBackDisplay.TouchDown += new RayPlaneUpdateHandler(rprPencilBackDisplay_TouchDown);

			subHatPencil = viconSpace1.GetRelation(hat, pencil);

			// The canvas is fixed at 1024×600 pixels. Zoom only scales how it is drawn, and pencil
			// positions are mapped back into these pixels.
			canvas = new Bitmap(1024, 600);
			Graphics.FromImage(canvas).Clear(CANVAS_COLOR);
			drawingpen.StartCap = LineCap.Round;
			drawingpen.EndCap = LineCap.Round;
	
			// Handlers are attached before polling starts, so the first update finds every
			// relation in place.
			ViconManager.DataUpdated += new EventHandler(ViconManager_DataUpdated);
			viconComponent1.AutoPollInterval = 25;
			viconComponent1.AutoPollingEnabled = true;
		}

		private void ViconManager_DataUpdated(object sender, EventArgs e) {
			//Triggered when the ViconComponent receives updated data
			this.Invalidate();
			// Both menus get the same pair of screen points: the hat's as the look point and the
			// pencil's as the pointer.
			colorMenu.UpdatePoints(rprHatForeDisplay.ScreenIntersection, rprPencilForeDisplay.ScreenIntersection);
			shadeMenu.UpdatePoints(rprHatForeDisplay.ScreenIntersection, rprPencilForeDisplay.ScreenIntersection);
			// For example, at distance 625: 3 - (625-250)/750·2 = 2.
			if (rprHatForeDisplay.Distance > ZOOM_FAR) zoom = ZOOM_MIN;
			else if (rprHatForeDisplay.Distance < ZOOM_NEAR) zoom = ZOOM_MAX;
			else zoom = ZOOM_MAX - (((float)rprHatForeDisplay.Distance - ZOOM_NEAR) / (ZOOM_FAR - ZOOM_NEAR) * (ZOOM_MAX - ZOOM_MIN));

		}

		private void RayParent_VisibleChanged(TrackedSubject tsubj) {
			if (tsubj.IsVisible == false) {
				lookoffset = new Point(0, 0);
				// When the hat is lost, the canvas is recentred from the last centre and size with
				// no look offset.
				canvasloc = new Point(centre.X - canvassize.Width / 2 - (int)(lookoffset.X * LOOK_OFFSET_FACTOR), centre.Y - canvassize.Height / 2 - (int)(lookoffset.Y * LOOK_OFFSET_FACTOR));
			}
		}

		private void rprHatForeDisplay_PointMove(RayPlaneRelation e) {
			// The centre is recomputed on each move, so window size changes are picked up;
			// canvasloc below depends on it.
			centre = new Point(this.ClientRectangle.Width / 2, this.ClientRectangle.Height / 2);
			if (rprHatForeDisplay.PointsToward == true) {
				lookoffset = new Point(rprHatForeDisplay.ScreenIntersection.X - centre.X, rprHatForeDisplay.ScreenIntersection.Y - centre.Y);
			}
			else {
				lookoffset = new Point(0, 0);
			}

			// A NaN distance fails all three comparisons in the update and yields a NaN zoom,
			// which would make the size meaningless, so it falls back to 1.
			if (zoom.Equals(float.NaN)) zoom = 1;
			canvassize = new Size((int)(canvas.Width * zoom), (int)(canvas.Height * zoom));
			// For example, client 1600×900 at zoom 2: the canvas is 2048×1200, placed at
			// (800-1024, 450-600) = (-224, -150) before the look offset.
			canvasloc = new Point(centre.X - canvassize.Width / 2 - (int)(lookoffset.X * LOOK_OFFSET_FACTOR), centre.Y - canvassize.Height / 2 - (int)(lookoffset.Y * LOOK_OFFSET_FACTOR));
		}

		private void rprPencilForeDisplay_PointMove(RayPlaneRelation e) {
			// Pulling the front past the hover distance sets firstpoint, ending the stroke.
			if (e.Distance < PENCIL_FORE_HOVER) {
				// Converts the screen point to client coordinates, then undoes the canvas
				// placement and zoom to get a canvas pixel.
				Point mSL = PointToClient(rprPencilForeDisplay.ScreenIntersection);
				Point mLoc = new Point((int)((mSL.X - canvasloc.X) / zoom), (int)((mSL.Y - canvasloc.Y) / zoom));
				// For example, at distance 100: 3 + (300/400)·150 = 115.5 px wide.
				drawingpen.Width = (float) (MIN_PEN_WIDTH + ((PENCIL_FORE_HOVER - rprPencilForeDisplay.Distance) / PENCIL_FORE_HOVER) * PEN_VARIANCE);
				// A new stroke's first segment has zero length and shows as a dot through the
				// round caps.
				if (firstpoint) {
					lastpoint = mLoc;
					firstpoint = false;
				}
				Graphics gph = Graphics.FromImage(canvas);
				gph.SmoothingMode = SmoothingMode.AntiAlias;
				gph.DrawLine(drawingpen, mLoc, lastpoint);
				gph.Dispose();
				lastpoint = mLoc;
			}
			else firstpoint = true;
		}

		private void rprPencilBackDisplay_PointMove(RayPlaneRelation e) {
			if (e.Distance < PENCIL_BACK_HOVER) {
				Point mSL = PointToClient(e.ScreenIntersection);
				Point mLoc = new Point((int)((mSL.X - canvasloc.X) / zoom), (int)((mSL.Y - canvasloc.Y) / zoom));
				// Eraser radius; for example, at distance 325: 3 + 0.5·150 = 78 px.
				int r = (int) (MIN_PEN_WIDTH + ((PENCIL_BACK_HOVER - rprPencilBackDisplay.Distance) / PENCIL_BACK_HOVER) * PEN_VARIANCE);
				Graphics c = Graphics.FromImage(canvas);
				c.SmoothingMode = SmoothingMode.AntiAlias;
				// Erasing paints a canvas-coloured disc of that radius around the point.
				using (SolidBrush b = new SolidBrush(CANVAS_COLOR)) c.FillEllipse(b, new Rectangle(mLoc.X - r, mLoc.Y - r, r * 2, r * 2));
				c.Dispose();
			}
		}

		private void rprPencilBackDisplay_TouchDown(RayPlaneRelation e) {
			// Touching the display with the back end wipes the whole bitmap at once.
			using (Graphics g = Graphics.FromImage(canvas)) g.Clear(CANVAS_COLOR);
			PlaySound("click.wav");
		}

		private void Form1_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			// Paint can run before Load has created the canvas.
			if (canvas == null) return;
			// The shadow is drawn first, offset down and right, so the canvas drawn next covers
			// all but its edge.
			e.Graphics.FillRectangle(SystemBrushes.ControlDarkDark, new Rectangle(new Point(canvasloc.X + SHADOW_OFFSET, canvasloc.Y + SHADOW_OFFSET), canvassize));
			e.Graphics.DrawImage(canvas, new Rectangle(canvasloc, canvassize));
			e.Graphics.DrawRectangle(Pens.Black, new Rectangle(canvasloc, canvassize));

			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			colorMenu.Render(e.Graphics);
			shadeMenu.Render(e.Graphics);
			
			// The rings show where each pencil end points, tinted with the pen colour and more
			// opaque within the hover distance.
			if (rprPencilForeDisplay.PointsToward) {
				Point wSL = PointToClient(rprPencilForeDisplay.ScreenIntersection);
				Rectangle iRect = new Rectangle(new Point(wSL.X - 25, wSL.Y - 25), new Size(50, 50));
				using (Pen p = new Pen(System.Drawing.Color.FromArgb(((rprPencilForeDisplay.Distance < PENCIL_FORE_HOVER) ? 64 : 32), drawingpen.Color), 5)) e.Graphics.DrawEllipse(p, iRect);
			}

			if (rprPencilBackDisplay.PointsToward) {
				Point wSL = PointToClient(rprPencilBackDisplay.ScreenIntersection);
				Rectangle eRect = new Rectangle(new Point(wSL.X - 20, wSL.Y - 20), new Size(40, 40));
				using (Pen p = new Pen(System.Drawing.Color.FromArgb(((rprPencilBackDisplay.Distance < PENCIL_BACK_HOVER) ? 128 : 32), drawingpen.Color), 2)) e.Graphics.DrawEllipse(p, eRect);
				using (SolidBrush b = new SolidBrush(System.Drawing.Color.FromArgb(((rprPencilBackDisplay.Distance < PENCIL_BACK_HOVER) ? 64 : 16), CANVAS_COLOR))) e.Graphics.FillEllipse(b, eRect);
			}
		}

		private void miCalibrate_Click(object sender, EventArgs e) {
			display.ShowCalibrationDialog();
		}

		private void miExit_Click(object sender, EventArgs e) {
			Application.Exit();
		}

		private Color BlendColor(Color color1, Color color2, float blend) {
			// Per-channel weighted mix: blend 1 gives color1 and 0 gives color2. For example,
			// white and red at 0.75 give (255, 255, 191, 191).
			return Color.FromArgb((byte)(color1.A * blend + color2.A * (1 - blend)), (byte)(color1.R * blend + color2.R * (1 - blend)), (byte)(color1.G * blend + color2.G * (1 - blend)), (byte)(color1.B * blend + color2.B * (1 - blend)));
		}

		private void UpdateShades() {
			// Items 1 to 3 fade from the colour toward white, 4 is the colour, and 5 to 7 darken
			// toward black; a new colour changes them but keeps the shade index.
			shadeMenu.Items[1].BackColor = BlendColor(Color.White, colorMenu.SelectedItem.BackColor, 0.75F);
			shadeMenu.Items[2].BackColor = BlendColor(Color.White, colorMenu.SelectedItem.BackColor, 0.5F);
			shadeMenu.Items[3].BackColor = BlendColor(Color.White, colorMenu.SelectedItem.BackColor, 0.25F);
			shadeMenu.Items[4].BackColor = colorMenu.SelectedItem.BackColor;
			shadeMenu.Items[5].BackColor = BlendColor(Color.Black, colorMenu.SelectedItem.BackColor, 0.25F);
			shadeMenu.Items[6].BackColor = BlendColor(Color.Black, colorMenu.SelectedItem.BackColor, 0.5F);
			shadeMenu.Items[7].BackColor = BlendColor(Color.Black, colorMenu.SelectedItem.BackColor, 0.75F);
		}

		
		private void colorMenu_SelectionChanged(object sender, System.EventArgs e) {
			UpdateShades();
			// The pen takes the shade bar's recoloured selection, so picking a colour keeps the
			// chosen lightness.
			drawingpen.Color = shadeMenu.SelectedItem.BackColor;
			PlaySound("pop.wav");
		}

		private void shadeMenu_SelectionChanged(object sender, System.EventArgs e) {
			drawingpen.Color = shadeMenu.SelectedItem.BackColor;
			PlaySound("pop.wav");
		}

		private void shadeMenu_HoverChanged(object sender, System.EventArgs e) {
			PlaySound("tap.wav");
		}

		/// <summary>
		/// Sounds are resources embedded in this assembly under the ViconDraw.sound. prefix.
		/// </summary>
		private void PlaySound(string filename) {
			// Load reads the whole sound at once, so the stream and the player can go while it plays.
			using (System.IO.Stream s = GetType().Assembly.GetManifestResourceStream("ViconDraw.sound." + filename))
			using (SoundPlayer player = new SoundPlayer(s)) {
				player.Load();
				player.Play();
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miCalibrate = new System.Windows.Forms.ToolStripMenuItem();
			this.miExit = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.colorMenu = new ViconDraw.SideMenu(this.components);
			this.shadeMenu = new ViconDraw.SideMenu(this.components);
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miCalibrate,
            this.toolStripMenuItem1,
            this.miExit});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(153, 76);
			// 
			// miCalibrate
			// 
			this.miCalibrate.Name = "miCalibrate";
			this.miCalibrate.Size = new System.Drawing.Size(152, 22);
			this.miCalibrate.Text = "Calibrate...";
			this.miCalibrate.Click += new System.EventHandler(this.miCalibrate_Click);
			// 
			// miExit
			// 
			this.miExit.Name = "miExit";
			this.miExit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
			this.miExit.Size = new System.Drawing.Size(152, 22);
			this.miExit.Text = "E&xit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(149, 6);
			// 
			// colorMenu
			// 
			this.colorMenu.Alignment = System.Windows.Forms.DockStyle.Left;
			this.colorMenu.BarSize = 100;
			this.colorMenu.ItemShape = ViconDraw.SideMenu.MenuItemShape.Round;
			this.colorMenu.MaximumOpacity = 255;
			this.colorMenu.MinimumOpacity = 0;
			this.colorMenu.MinimumVisibleDistance = 200;
			this.colorMenu.ParentControl = this;
			this.colorMenu.SelectedIndex = -1;
			this.colorMenu.SelectedItem = null;
			this.colorMenu.SelectionChanged += new System.EventHandler(this.colorMenu_SelectionChanged);
			this.colorMenu.HoverChanged += new System.EventHandler(this.shadeMenu_HoverChanged);
			// 
			// shadeMenu
			// 
			this.shadeMenu.Alignment = System.Windows.Forms.DockStyle.Right;
			this.shadeMenu.BarSize = 90;
			this.shadeMenu.ItemShape = ViconDraw.SideMenu.MenuItemShape.Round;
			this.shadeMenu.MaximumOpacity = 255;
			this.shadeMenu.MinimumOpacity = 0;
			this.shadeMenu.MinimumVisibleDistance = 200;
			this.shadeMenu.ParentControl = this;
			this.shadeMenu.SelectedIndex = -1;
			this.shadeMenu.SelectedItem = null;
			this.shadeMenu.SelectionChanged += new System.EventHandler(this.shadeMenu_SelectionChanged);
			this.shadeMenu.HoverChanged += new System.EventHandler(this.shadeMenu_HoverChanged);
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(435, 290);
			this.ContextMenuStrip = this.contextMenuStrip1;
			this.DoubleBuffered = true;
			this.Name = "Form1";
			this.Text = "ViconDraw";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
