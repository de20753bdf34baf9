/*
 * Lets the user pick a subject and one of its markers, then copies that marker's live location
 * into the display's public corners array, one corner per press of Set Corner. A counter runs from
 * 0 to 4, and UpdateLabel, run on each timer tick, enables Set only while the chosen marker is
 * detected and OK only once all four corners are taken. The caller reads the corners back from the
 * display after OK.
 */
using System;
using System.Windows.Forms;

namespace BraneVio.Space
{
    /// <summary>
    /// Takes the location of a chosen marker as each corner of a display in turn: top-left, top-right,
    /// bottom-left, bottom-right. It polls the Nexus itself while automatic polling is off.
    /// </summary>
    class DisplayCalibrationDialog : Form
    {
        private static readonly string[] CORNERS = { "top-left", "top-right", "bottom-left", "bottom-right" };

        private DisplayPlane display;
        /// <summary>
        /// Index of the next corner to fill; 4 means all are filled, which disables Set and enables
        /// OK.
        /// </summary>
        private int corner = 0;
        private ComboBox cmbSubject;
        private ComboBox cmbMarker;
        private Label lblCorner;
        private Button btnSet;
        private Button btnOK;
        private Button btnCancel;
        private Timer tmrPoll;

        public DisplayCalibrationDialog(DisplayPlane display)
        {
            this.display = display;
            InitializeComponent();
            foreach (ViconSubject s in ViconManager.Subjects) cmbSubject.Items.Add(s.Name);
            if (cmbSubject.Items.Count > 0) cmbSubject.SelectedIndex = 0;
            UpdateLabel();
        }

        private ViconMarker SelectedMarker
        {
            get
            {
                // Returns null when either list has nothing selected or the subject is no longer
                // known to ViconManager, so callers check before reading Location.
                if (cmbSubject.SelectedItem == null || cmbMarker.SelectedItem == null || !ViconManager.HasSubject((string)cmbSubject.SelectedItem)) return null;
                ViconSubject s = ViconManager.GetSubject((string)cmbSubject.SelectedItem);
                return s.Markers.Contains((string)cmbMarker.SelectedItem) ? s.Markers[(string)cmbMarker.SelectedItem] : null;
            }
        }

        private void UpdateLabel()
        {
            ViconMarker m = SelectedMarker;
            string where = (m == null) ? "no marker" : (m.IsDetected ? m.Location.ToString() : "not detected");
            lblCorner.Text = (corner < 4 ? "Set the " + CORNERS[corner] + " corner: " : "All corners set. Marker: ") + where;
            btnSet.Enabled = corner < 4 && m != null && m.IsDetected;
            btnOK.Enabled = corner == 4;
        }

        private void cmbSubject_SelectedIndexChanged(object sender, EventArgs e)
        {
            cmbMarker.Items.Clear();
            foreach (ViconMarker m in ViconManager.GetSubject((string)cmbSubject.SelectedItem).Markers) cmbMarker.Items.Add(m.Name);
            if (cmbMarker.Items.Count > 0) cmbMarker.SelectedIndex = 0;
        }

        private void btnSet_Click(object sender, EventArgs e)
        {
            // Writes straight into the display's array; this relies on UpdateLabel having enabled
            // the button only for a detected marker.
            display.corners[corner++] = SelectedMarker.Location;
            UpdateLabel();
        }

        private void tmrPoll_Tick(object sender, EventArgs e)
        {
            // Polls only when connected and automatic polling is off, so it never polls alongside
            // the automatic poller; the label refreshes either way.
            if (ViconManager.IsConnected && !ViconManager.AutoPollingEnabled) ViconManager.ManualPoll();
            UpdateLabel();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) tmrPoll.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cmbSubject = new ComboBox();
            this.cmbMarker = new ComboBox();
            this.lblCorner = new Label();
            this.btnSet = new Button();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.tmrPoll = new Timer();
            this.SuspendLayout();
            this.cmbSubject.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSubject.Location = new System.Drawing.Point(12, 12);
            this.cmbSubject.Name = "cmbSubject";
            this.cmbSubject.Size = new System.Drawing.Size(150, 21);
            this.cmbSubject.SelectedIndexChanged += new EventHandler(this.cmbSubject_SelectedIndexChanged);
            this.cmbMarker.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbMarker.Location = new System.Drawing.Point(168, 12);
            this.cmbMarker.Name = "cmbMarker";
            this.cmbMarker.Size = new System.Drawing.Size(150, 21);
            this.lblCorner.Location = new System.Drawing.Point(12, 42);
            this.lblCorner.Name = "lblCorner";
            this.lblCorner.Size = new System.Drawing.Size(306, 30);
            this.btnSet.Location = new System.Drawing.Point(12, 78);
            this.btnSet.Name = "btnSet";
            this.btnSet.Size = new System.Drawing.Size(100, 23);
            this.btnSet.Text = "Set Corner";
            this.btnSet.Click += new EventHandler(this.btnSet_Click);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(156, 78);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(243, 78);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.tmrPoll.Interval = 100;
            this.tmrPoll.Enabled = true;
            this.tmrPoll.Tick += new EventHandler(this.tmrPoll_Tick);
            this.AcceptButton = this.btnSet;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(330, 113);
            this.Controls.AddRange(new Control[] { this.cmbSubject, this.cmbMarker, this.lblCorner, this.btnSet, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "DisplayCalibrationDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Calibrate " + display.Name;
            this.ResumeLayout(false);
        }
    }
}
