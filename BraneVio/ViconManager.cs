/*
 * Keeps one process-wide TCP connection to a motion-capture server and turns its replies into a
 * shared model of subjects. Connect opens the socket and then runs UpdateSchema, which asks for
 * the channel list and builds subjects with markers, segments and joints. Each of those holds
 * ViconTag entries whose index matches a slot in the frame data. UpdateData then requests a frame
 * of doubles and writes each one into the tag at the same position, reloading the schema first if
 * the counts differ. Polling runs from a Windows Forms timer or through ManualPoll, and two locks
 * guard the layout and the values. A small dialog collects an address and port, calls Connect or
 * Disconnect, and stores the last successful values in settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Text;

using MathNet.Numerics.LinearAlgebra;

namespace BraneVio {
    /// <summary>
    /// An efficient statically-scoped client toolkit for accessing data from a Vicon Nexus.
    /// </summary>
    public class ViconManager {
        #region Private Static Constants
        private const int intBits = 32;
        /// <summary>
        /// Wire sizes used when reading: every int in the protocol takes 4 bytes and every double
        /// 8, decoded with BitConverter in the machine's own byte order.
        /// </summary>
        private const int intBytes = 4;
        private const int doubleBytes = 8;
        private const int minpollinterval = 10; // 10ms == 100Hz maximum automatic poll rate.
        /// <summary>
        /// Subfolder under the startup directory that is searched for skeleton definition files
        /// named after each subject.
        /// </summary>
        private const string VSK_SUBFOLDER = "vsk";
        #endregion

        #region Private Static Classes
        /// <summary>
        /// Packet ids are sent as the first int of every request and expected as the first int of
        /// every reply, so these numeric values are what travel on the wire.
        /// </summary>
        private enum EPacket {
            EClose = 0,
            EInfo = 1,
            EData = 2,
            EStreamOn = 3,
            EStreamOff = 4,
        }
        /// <summary>
        /// Second int of a header: SendPacket always sends 0, which is ERequest, and GetReplyHeader
        /// expects EReply.
        /// </summary>
        private enum EType {
            ERequest = 0,
            EReply = 1,
        }
        #endregion
        #region Public Events
        /// <summary>
        /// Occurs when a connection to the Nexus is established.
        /// </summary>
        [Description("Occurs when a connection to the Nexus is established.")]
        public static event EventHandler Connected;
        /// <summary>
        /// Occurs if a connection to the Nexus is rejected.
        /// </summary>
        [Description("Occurs if a connection to the Nexus is rejected.")]
        public static event EventHandler ConnectionFailed;
        /// <summary>
        /// Occurs when the connection to the Nexus is terminated.
        /// </summary>
        [Description("Occurs when the connection to the Nexus is terminated.")]
        public static event EventHandler Disconnected;
        /// <summary>
        /// Occurs when the Nexus data is updated.
        /// </summary>
        [Description("Occurs when the Nexus data is updated.")]
        public static event EventHandler DataUpdated;
        /// <summary>
        /// Occurs when the Nexus channel information is updated.
        /// </summary>
        [Description("Occurs when the Nexus channel information is updated.")]
        public static event EventHandler SchemaUpdated;
        #endregion
        #region Constructor
        /// <summary>
        /// This class should not be instantiated. Only its static members should be used.
        /// </summary>
        internal ViconManager() {
            // All state lives in static fields, so an instance would hold nothing and construction
            // is refused outright.
            throw new Exception("ViconManager is a static class ONLY.  Cannot create an instance.");
        }
        /// <summary>
        /// Static constructor. Sets up the locks, the world basis and the polling timer.
        /// </summary>
        static ViconManager() {
            // The field initializers run before this constructor, so the timer already exists when
            // its handler is attached below.
            SchemaLock = new Object();
            DataLock = new Object();
            // The world basis is the 3x3 identity, so its stored inverse is also the identity;
            // both are readonly for the life of the process.
            _mWorldBasis = Matrix.Identity(3, 3);
            _mWorldBasisInv = _mWorldBasis.Inverse();
            // The tick handler is attached only once, here; starting and stopping the timer is
            // left to AutoPollingEnabled.
            _tmrPoll.Tick += new EventHandler(tmrPoll_Tick);
        }
        #endregion

        #region Private Members
        // Connection Parameters
        private static IPAddress _ip = IPAddress.Parse("127.0.0.1");
        private static int _port = 800;
        // Connection Objects
        private static TcpClient _clientSocket = null;
        /// <summary>
        /// Set by Connect and cleared by Disconnect; every read and write helper uses this stream
        /// directly, so they all assume a connection has been opened.
        /// </summary>
        private static NetworkStream _netIoStream = null;
        /// <summary>
        /// Set when a read returns no bytes; the packet readers reset it before each reply and stop
        /// reading items once it is set, so a truncated reply gives a shorter array.
        /// </summary>
        private static bool _endOfStream = false;
        // Data Members
        private static Dictionary<string, ViconSubject> _dSubjects = new Dictionary<string, ViconSubject>();
        /// <summary>
        /// _dSubjects and _lSubjects hold the same subjects, the first by name for lookup and the
        /// second in channel order for index access; AddSubject keeps the two in step.
        /// </summary>
        private static List<ViconSubject> _lSubjects = new List<ViconSubject>();
        /// <summary>
        /// Indexed by channel position: tag i receives data[i] in UpdateData, and each tag is
        /// created with its index equal to the list count at that moment.
        /// </summary>
        private static List<ViconTag> _datatags = new List<ViconTag>();
        // Data Polling
        private static bool _autopoll = false;
        /// <summary>
        /// A Windows Forms timer, so ticks run on the thread that pumps messages and one tick
        /// cannot start while another is running.
        /// </summary>
        private static Timer _tmrPoll = new Timer();
        /// <summary>
        /// Taken from TcpClient.Connected when connecting, and cleared by Disconnect or by a failed
        /// Connect.
        /// </summary>
        private static bool _connected = false;
        /// <summary>
        /// Filled from the Time channel during UpdateSchema; it becomes 0 when the number does not
        /// parse, because TryParse writes 0 on failure.
        /// </summary>
        private static float _framerate = 0;
        /// <summary>
        /// This lock provides thread-safe access to the data represented by this toolkit.
        /// </summary>
        public static Object SchemaLock;
        /// <summary>
        /// DataLock guards the tag values written in UpdateData, while SchemaLock guards the
        /// subject and tag lists that UpdateSchema clears and refills.
        /// </summary>
        public static Object DataLock;
        // History 
        private static int _historydepth = 5;
        private static int _historyinterval = 1;
        private static int _historysmooth = 5;
        private static bool _reconstruct = true; // Whether virtual markers should be reconstructed or not.
        // Global Update Counters
        internal static long schemaupdates = 0; // Helpful in determining when the data structure has changed and it needs to be rebuilt.
        /// <summary>
        /// Each counter only grows: schemaupdates by one for every schema received, and dataupdates
        /// by one for every frame requested while connected.
        /// </summary>
        internal static long dataupdates = 0; // Helper in determining when data is being missed and not fired as an event.
        // World Matrix
        private static readonly Matrix _mWorldBasis;
        private static readonly Matrix _mWorldBasisInv;
        #endregion


        #region Public Properties
        /// <summary>
        /// Gets a value of true if the ViconManager object is connected to the Vicon Nexus. Otherwise it returns false.
        /// </summary>
        [Description("Gets a value of true if the ViconManager object is connected to the Vicon Nexus. Otherwise it returns false.")]
        public static bool IsConnected {
            get { return _connected; }
        } // End property IsConnected

        /// <summary>
        /// Gets or sets the target IP address of the Nexus.
        /// </summary>
        [Description("Gets or sets the target IP address of the Nexus.")]
        public static IPAddress IP {
            get { return _ip; }
            set {
                // The target is only read by Connect, so changing it while a connection is open is
                // refused instead of silently having no effect.
                if (IsConnected) throw new Exception("You cannot set the IP while the ViconManager is connected.");
                _ip = value;
            }
        } // End property IP
        /// <summary>
        /// Gets or sets the target port of the Nexus.
        /// </summary>
        [Description("Gets or sets the target port of the Nexus.")]
        public static int Port {
            get { return _port; }
            set {
                if (IsConnected) throw new Exception("You cannot set the port while the ViconManager is connected.");
                _port = value;
            }
        } // End property Port
        /// <summary>
        /// Gets the frame rate returned by the Nexus.
        /// </summary>
        [Description("Gets the frame rate returned by the Nexus.")]
        public static float FrameRate {
            get { return _framerate; }
        } // End property FrameRate
        /// <summary>
        /// A list of ViconSubject objects representing subject data returned from the Nexus.
        /// </summary>
        [Description("A list of ViconSubject objects representing subject data returned from the Nexus.")]
        public static List<ViconSubject> Subjects {
            // Returns a fresh list copied under SchemaLock, so a caller can iterate it while
            // UpdateSchema clears and refills the underlying list.
            get { 
                lock (SchemaLock) {
                    List<ViconSubject> _sl = new List<ViconSubject>();
                    _sl.AddRange(_lSubjects);
                    return _sl;
                }
            }
        } // End property Subjects
        /// <summary>
        /// Gets or sets the number of history frames to keep.
        /// </summary>
        [Description("Gets or sets the number of history frames to keep.")]
        public static int HistoryDepth {
            get { return _historydepth; }
            set { _historydepth = Math.Max(2, value); }
        } // End property HistoryDepth
        /// <summary>
        /// Gets or sets the frequency on which history frames are stored.
        /// </summary>
        [Description("Gets or sets the frequency on which history frames are stored.")]
        public static int HistoryInterval {
            get { return _historyinterval; }
            set { _historyinterval = Math.Max(1, value); }
        } // End property HistoryInterval
        /// <summary>
        /// Gets or sets how many frames are averaged when producing the next history frame.
        /// </summary>
        [Description("Gets or sets how many frames are averaged when producing the next history frame.")]
        public static int HistorySmooth {
            // The getter caps smoothing at the history depth: with depth 5 and smooth 8 it reports
            // 5. The setter floors at 3, so setting 1 stores 3.
            get { return Math.Min(_historysmooth, _historydepth); }
            set { _historysmooth = Math.Max(3, value); }
        } // End property HistorySmooth
        /// <summary>
        /// Gets or sets whether the toolkit should attempt to reconstruct the positions of missing/non-visible markers.
        /// </summary>
        [Description("Gets or sets whether the toolkit should attempt to reconstruct the positions of missing/non-visible markers.")]
        public static bool Reconstruct {
            get { return _reconstruct; }
            set { _reconstruct = value; }
        } // End property reconstruct
        /// <summary>
        /// Gets or sets the interval in milliseconds for automatic Nexus polling.
        /// </summary>
        [Description("Gets or sets the interval in milliseconds for automatic Nexus polling.")]
        public static int AutoPollInterval {
            get { return _tmrPoll.Interval; }
            set {
                // Anything below 10 ms throws; a value of 10 allows at most 100 polls per second,
                // and the interval is written straight to the timer whether it is running or not.
                if (value < minpollinterval) throw new Exception("Poll interval must be at least " + minpollinterval + " to avoid CPU hogging.");
                _tmrPoll.Interval = value;
            }
        } // End property AutoPollInterval
        /// <summary>
        /// Gets or sets whether the ViconManager should automatically poll
        /// the Nexus for updated data, according to the AutoPollInterval.
        /// </summary>
        [Description("Gets or sets whether the ViconManager should automatically poll the Nexus for updated data, according to the AutoPollInterval.")]
        public static bool AutoPollingEnabled {
            // The getter and the setter both branch on whether the executable path ends with
            // devenv.exe; in that case only _autopoll is read and written, and the timer is never
            // started.
            get { return Application.ExecutablePath.EndsWith("devenv.exe") ? _autopoll : _tmrPoll.Enabled; }
            set {
                if (Application.ExecutablePath.EndsWith("devenv.exe")) {
                    _autopoll = value;
                } else if (value != AutoPollingEnabled){
                    if (value) _tmrPoll.Start();
                    else _tmrPoll.Stop();
                }
            }
        } // End property AutoPollingEnabled
        [Description("Gets the matrix representing the world coordinate space.")]
        public static MathNet.Numerics.LinearAlgebra.Matrix WorldBasis {
            get { return _mWorldBasis; }
        } // End property WorldBasis
        [Description("Gets the inverse of the WorldBasis.")]
        public static MathNet.Numerics.LinearAlgebra.Matrix WorldBasisInverse {
            get { return _mWorldBasisInv; }
        } // End property WorldBasisInverse
        #endregion
        #region Public Methods
        /// <summary>
        /// Gets the subject at the given index.
        /// </summary>
        [Description("Gets the subject at the given index.")]
        public static ViconSubject GetSubject(int index) { return _lSubjects[index]; }
        /// <summary>
        /// Gets the subject at the given key name.
        /// </summary>
        [Description("Gets the subject at the given key name.")]
        public static ViconSubject GetSubject(string key) { return _dSubjects[key]; }
        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate name, so if one subject's
        /// channels appear in two separate runs, the second run aborts the rebuild.
        /// </summary>
        private static void AddSubject(ViconSubject newsubject) {
            _dSubjects.Add(newsubject.Name, newsubject);
            _lSubjects.Add(newsubject);
        } // End Subject Method

        /// <summary>
        /// Returns true if a subject with the given key name exists in the collection of subjects.
        /// </summary>
        [Description("Returns true if a subject with the given key name exists in the collection of subjects.")]
        public static bool HasSubject(string key) {
            // The dictionary uses the default string comparer, so the lookup is exact and
            // case-sensitive.
            return _dSubjects.ContainsKey(key);
        } // End method HasSubject
        
        /// <summary>
        /// Used to manually poll the Nexus for updated data.
        /// Will throw an exception if AutoPollingEnabled is set to true.
        /// </summary>
        [Description("Used to manually poll the Nexus for updated data. Will throw an exception if AutoPollingEnabled is set to true.")]
        public static void ManualPoll() {
            // Refused while the timer is polling; otherwise it runs the same update as a timer
            // tick, including the DataUpdated notification.
            if (AutoPollingEnabled) throw new Exception("Cannot manually poll while automatic polling is enabled.");
            UpdateData(true);
        } // End method ManualPoll
        /// <summary>
        /// Retrieves the channel list from the Nexus and rebuilds the subjects, markers, segments and joints.
        /// </summary>
        private static void UpdateSchema() {
            // Get the schema from the Nexus.
            string[] schema = GetViconSchema();
            // A null schema only comes back from GetViconSchema when the manager is not marked
            // connected.
            if (schema == null) throw new Exception("Could not retrieve channels!");
            schemaupdates++;
            
            // The whole rebuild runs under SchemaLock, so the Subjects property can never return a
            // half-built list.
            lock (SchemaLock) { // Lock Schema (Main)
                // Invalidate any previous objects.
                foreach (ViconSubject s in Subjects) {
                    // Subjects takes SchemaLock again on this same thread, which Monitor allows
                    // because it is reentrant; each old subject is invalidated before the lists
                    // are emptied.
                    s.Invalidate();
                }
                _lSubjects.Clear();
                _dSubjects.Clear();
                _datatags.Clear();
                // Parse all of the channels.
                ViconSubject tmplatestsub = null;
                // These hold the most recent object of each kind; a new one is created only when a
                // channel's name differs from that object's name, so channels for one object must
                // arrive one after another.
                ViconMarker tmplatestmarker = null;
                ViconSegment tmplatestsegment = null;
                ViconJoint tmplatestjoint = null;
                for (int i = 0; i < schema.Length; i++) {
                    // schema[i] will be one of:
                    // 1: "Time" : "46.520 Frame : 0.000000"
                    // 2: "Subject" : "Marker" : "Marker.Tag (T)"
                    // 3: "Subject" : "Segment" : "Segment.Tag (a/t)"
                    // 4: "Subject" : "Joint" : "Joint.Tag (a/t/j)"
                    string[] chan = schema[i].Split(new Char[] { ':', '<', '>' }, StringSplitOptions.RemoveEmptyEntries);
                    // Splitting on ':', '<' and '>' and dropping empty parts gives 2 parts for the
                    // time channel and 3 for subject channels; any other count only keeps its data
                    // slot. For example "S1:M1 <P-X>" gives "S1", "M1 " and "P-X", and the trailing
                    // space is trimmed later.
                    switch (chan.Length) {
                        case 2:
                            // This must be a "Time" tag.
                            if (chan[0].StartsWith("Time") && chan[0].EndsWith("fps ")) { // Note the space after the 'fps'
                                // Parse out the data channel frequency and set the framerate to it
                                float.TryParse(chan[0].Replace("Time", "").Replace("fps", "").Trim(), out _framerate);
                            }
                            // The time value gets its own tag with an empty second name, so
                            // that later tag indices still line up with data positions.
                            _datatags.Add(new ViconTag(_datatags.Count, chan[0], "", chan[1]));
                            break;
                        case 3:
                            // Create a new data tag.
                            ViconTag newtag = new ViconTag(_datatags.Count, chan[0].Trim(), chan[1].Trim(), chan[2].Trim());
                            // The tag keeps its data slot even when its third part starts with
                            // none of P, a, t or j, in which case it joins no marker, segment or
                            // joint.
                            _datatags.Add(newtag);
                            // Either a marker, segment, or a joint tag
                            if (tmplatestsub == null || !tmplatestsub.Name.Equals(chan[0].Trim())) {
                                // A subject met again after another subject's channels takes the
                                // rest of its channels.
                                if (!_dSubjects.TryGetValue(chan[0].Trim(), out tmplatestsub)) {
                                    tmplatestsub = new ViconSubject();
                                    tmplatestsub.name = chan[0].Trim();
                                    tmplatestsub.isvalid = true;
                                    AddSubject(tmplatestsub);
                                }
                                tmplatestmarker = null;
                                tmplatestsegment = null;
                                tmplatestjoint = null;
                            }
                            // Add the tag to the corresponding marker, segment, or joint
                            if (chan[2].Trim().StartsWith("P")) {
                                // This must be a marker
                                if (tmplatestmarker == null || !tmplatestmarker.Name.Equals(chan[1].Trim())) {
                                    // Create the new Marker object
                                    tmplatestmarker = new ViconMarker();
                                    tmplatestmarker.name = chan[1].Trim();

                                    // Add the new marker to the subject (hashes based on name).
                                    tmplatestsub.AddMarker(tmplatestmarker);
                                }
                                // Add the created tag to the marker object.
                                tmplatestmarker.AddTag(newtag);
                            } else if (chan[2].Trim().StartsWith("a") || chan[2].Trim().StartsWith("t")) {
                                // This must be a segment
                                if (tmplatestsegment == null || !tmplatestsegment.Name.Equals(chan[1].Trim())) {
                                    // Create the new segment object.
                                    tmplatestsegment = new ViconSegment();
                                    tmplatestsegment.name = chan[1].Trim();
                                    // Only subjects and segments have isvalid set during parsing.
                                    tmplatestsegment.isvalid = true;
                                    // Add it to the subject (hashes based on name).
                                    tmplatestsub.AddSegment(tmplatestsegment);
                                }
                                // Add the created tag to the segment object.
                                tmplatestsegment.AddTag(newtag);
                            } else if (chan[2].Trim().StartsWith("j")) {
                                if (tmplatestjoint == null || !tmplatestjoint.Name.Equals(chan[1].Trim())) {
                                    tmplatestjoint = new ViconJoint();
                                    tmplatestjoint.name = chan[1].Trim();
                                    tmplatestsub.AddJoint(tmplatestjoint);
                                }
                                tmplatestjoint.AddTag(newtag);
                            }
                            break;
                        default:
                            _datatags.Add(new ViconTag(_datatags.Count, schema[i], "", ""));
                            break;
                    }
                }
            } // End Lock Schema
            // Add any VSK file definition information to the loaded subjects.
            foreach (ViconSubject subject in Subjects) {
                // These characters are removed from the subject name to build the file name: a
                // subject named "Sub 1.A" looks for vsk\Sub1A.vsk under the startup folder.
                string invalidchars =" ~`!@#$%^&*()+=\\|{}[]<>,.:;\"'";
                string fileName = subject.Name;
                foreach (char c in invalidchars.ToCharArray()) fileName = fileName.Replace(c.ToString(), "");
                FileInfo filePath = new FileInfo(Application.StartupPath.TrimEnd('\\') + '\\' + VSK_SUBFOLDER + "\\" + fileName + ".vsk");
                // Subjects with no matching file stay as parsed; binding runs after SchemaLock is
                // released, once the lists are complete, and SchemaUpdated fires after every
                // subject has been checked.
                if (filePath.Exists) new ViconSkeletonDefinition(filePath).BindSubject(subject);
            }
            // Notify the listeners of the update.
            if (SchemaUpdated != null) SchemaUpdated(null, new EventArgs());
        } // End method UpdateSchema
        /// <summary>
        /// Retrieves the latest channel values from the Nexus and updates all subjects.
        /// </summary>
        /// <param name="notify">Whether listeners should be notified of the update.</param>
        private static void UpdateData(Boolean notify) {
            // Returns without doing anything when not connected, so a timer tick that arrives
            // after Disconnect reads nothing.
            if (!IsConnected) return;
            // Sends a data request and blocks until the whole frame of doubles has been read or
            // the stream ends.
            double[] data = GetViconData();
            dataupdates++;
            // A reply cut off by the end of the stream means the server has gone: the connection
            // is closed and the subjects keep their last values.
            if (_endOfStream) { Disconnect(); return; }
            // A frame whose length differs from the tag count means the channel layout has
            // changed, so the schema is reloaded before any values are assigned; for example, 30
            // values against 28 tags triggers a rebuild.
            if (data.Length != _datatags.Count) {
                UpdateSchema();
            }
            // Values are written under DataLock only; any schema rebuild above took SchemaLock
            // separately.
            lock (DataLock) {
                // Update all tags in the schema.
                for (int i = 0; i < _datatags.Count; i++) {
                    _datatags[i].Value = data[i];
                }
            } // End Lock DataUpdate
            // Notify all subjects so that they may update their meta-data.
            foreach (ViconSubject s in Subjects) s.FinishUpdate();
            // Notify the world if the data has changed.
            if (notify) {
                // Listeners get DataUpdated first and then each subject's own notification;
                // Connect passes false, so its first fill raises neither.
                if (DataUpdated != null) DataUpdated(null, new EventArgs());
                foreach (ViconSubject s in _lSubjects) s.NotifyUpdate();
            }
        } // End method UpdateData
        /// <summary>
        /// Called to attempt a connection to the Nexus using
        /// the specified IP and Port.
        /// </summary>
        /// <returns>
        /// Returns true if the connection is accepted. Otherwise,
        /// it returns false.
        /// </returns>
        [Description("Called to attempt a connection to the Nexus using the specified IP and Port.")]
        public static bool Connect() {
            // An existing connection counts as success and is not reopened.
            if (IsConnected) {
                Console.WriteLine(typeof(ViconManager) + ".Connect(): Vicon Already Connected");
                return true;
            }
            try {
                // Start the vicon server
                Console.WriteLine(typeof(ViconManager) + ".Connect(): Connecting to " + _ip);
                // TcpClient's host-and-port constructor connects synchronously and throws
                // SocketException when refused, which sends control to the catch below.
                _clientSocket = new TcpClient(_ip.ToString(), _port);
                _netIoStream = _clientSocket.GetStream();
                _connected = _clientSocket.Connected;
                // Order matters: _connected must already be true, because GetViconSchema returns
                // null otherwise, and the tags must exist before UpdateData maps values onto them.
                UpdateSchema();
                UpdateData(false);
                Console.WriteLine(typeof(ViconManager) + ".Connect(): Vicon is Connected");
                if (Connected != null) Connected(null, new EventArgs());
            } catch (SocketException err) {
                // A refused or unreachable server lands here; any other failure, such as a port out
                // of range or an InvalidDataException while reading the schema, lands in the catch
                // below.
                switch (err.ErrorCode) {
                    case (int)SocketError.NetworkDown:
                        Console.WriteLine(typeof(ViconManager) + ".Connect(): Network is down.");
                        break;
                    case (int)SocketError.NetworkUnreachable:
                        Console.WriteLine(typeof(ViconManager).GetType().ToString() + ".Connect(): Network is unreachable.");
                        break;
                    default:
                        Console.WriteLine(typeof(ViconManager).GetType().ToString() + ".Connect(): Socket Error Code: " + err.ErrorCode);
                        break;
                }
                _connected = false;
                // ConnectionFailed is raised with the type as its sender, while the other events
                // use a null sender.
                if (ConnectionFailed != null) ConnectionFailed(typeof(ViconManager), new EventArgs());
                return _connected;
            } catch (Exception err) {
                // The half-open connection is closed and the attempt counts as failed.
                Console.WriteLine(typeof(ViconManager) + ".Connect(): " + err.Message);
                Disconnect();
                if (ConnectionFailed != null) ConnectionFailed(typeof(ViconManager), new EventArgs());
                return _connected;
            }
            return _connected;
        } // End method Connect
        /// <summary>
        /// Called to terminate an existing connection to the Nexus.
        /// </summary>
        [Description("Called to terminate an existing connection to the Nexus.")]
        public static void Disconnect() {
            if (!IsConnected) {
                Console.WriteLine(typeof(ViconManager) + ".Disconnect(): Cannot close vicon because not conected.");
                return;
            }
            try {
                // The stream is closed before the socket; the fields are cleared only if both
                // closes succeed, but _connected is cleared and Disconnected raised either way.
                _netIoStream.Close();
                _clientSocket.Close();
                _netIoStream = null;
                _clientSocket = null;
            } catch (IOException err) {
                Console.WriteLine(err.StackTrace);
            }
            _connected = false;
            if (Disconnected != null) Disconnected(null, new EventArgs());
        } // End method Disconnect

        #endregion
        #region Private Connection Methods
        /// <summary>
        /// Every request is two 4-byte ints: the packet id, then 0.
        /// </summary>
        private static void SendPacket(EPacket packet) {
            SendInt((int)packet);
            SendInt(0);
        } // End method SendPacket
        /// <summary>
        /// An IOException from the write is logged and swallowed, so the caller goes on to read the
        /// reply regardless.
        /// </summary>
        private static void SendBytes(byte[] buffer, int size) {
            try {
                _netIoStream.Write(buffer, 0, size);
                _netIoStream.Flush();
            } catch (IOException err) {
                Console.WriteLine(typeof(ViconManager) + ".SendPacket(): " + err.StackTrace + "\n" + err.StackTrace);
            }
        } // End method SendBytes
        /// <summary>
        /// Loops because NetworkStream.Read can return fewer bytes than requested; a zero-byte read
        /// or a read error sets _endOfStream and returns the buffer with its unread tail left as zeros.
        /// </summary>
        private static byte[] GetBytes(int count) {
            byte[] buffer = new byte[count];
            try {
                int read = 0;
                while (read < count) {
                    int n = _netIoStream.Read(buffer, read, count - read);
                    if (n <= 0) {
                        _endOfStream = true;
                        break;
                    }
                    read += n;
                }
            } catch (IOException err) {
                _endOfStream = true;
                Console.WriteLine(typeof(ViconManager) + ".GetBytes(): " + err.StackTrace + "\n" + err.StackTrace);
            }
            return buffer;
        } // End method GetBytes
        private static void SendInt(int data) {
            byte[] requestData = System.BitConverter.GetBytes(data);
            SendBytes(requestData, requestData.Length);
        } // End method SendInt
        // Returns int from the next [intbytes] bytes in the stream.
        private static int GetInt() {
            // Get the bytes.
            byte[] buffer = new byte[intBytes];
            // GetBytes already catches IOException itself, so the buffer comes back either full or
            // zero-padded; if all four bytes are missing, the decoded int is 0.
            try {
                buffer = GetBytes(intBytes);
            } catch (IOException err) {
                Console.WriteLine(typeof(ViconManager) + ".GetInt(): " + err.StackTrace + "\n" + err.StackTrace);
            }
            return System.BitConverter.ToInt32(buffer, 0);
        } // End method GetInt
        // Returns a string reply from the next [count] bytes in the stream.
        private static string GetString() {
            // Get the bytes.
            int len = GetInt();
            // Strings are length-prefixed: a 4-byte count followed by that many ASCII bytes.
            if (len < 0) throw new InvalidDataException("Invalid string length received: " + len);
            MemoryStream received = new MemoryStream();
            try {
                // Reads in chunks of at most 4096 bytes, so a large declared length is not
                // allocated all at once; a length of 0 gives an empty chunk, skips the loop and
                // returns an empty string.
                byte[] chunk = new byte[Math.Min(len, 4096)];
                int read = 0;
                while (read < len) {
                    int n = _netIoStream.Read(chunk, 0, Math.Min(chunk.Length, len - read));
                    if (n <= 0) {
                        _endOfStream = true;
                        break;
                    }
                    received.Write(chunk, 0, n);
                    read += n;
                }
            } catch (IOException err) {
                _endOfStream = true;
                Console.WriteLine(typeof(ViconManager) + ".GetString(): " + err.StackTrace + "\n" + err.StackTrace);
            }
            // ASCII decoding replaces any byte above 127 with '?'.
            string data = System.Text.Encoding.ASCII.GetString(received.ToArray());
            Console.WriteLine("Received String: " + data);
            return (data);
        } // End method GetString
        // Returns a double reply from the next [DOUBLE_BYTES] bytes in the stream.
        private static double GetDouble() {
            // Get the bytes.
            byte[] buffer = new byte[doubleBytes];
            try {
                // As with GetInt, a short read decodes zero padding; eight missing bytes give 0.0.
                buffer = GetBytes(doubleBytes);
            } catch (IOException err) {
                Console.WriteLine(typeof(ViconManager) + ".GetDouble(): " + err.StackTrace + "\n" + err.StackTrace);
            }
            return System.BitConverter.ToDouble(buffer, 0);
        } // End method GetDouble

        // Skip packet size and type, then compare the packet type
        private static Boolean GetReplyHeader(EPacket packetType) {
            // The header is the packet id followed by the type; an unknown id gives an unnamed
            // EPacket.
            EPacket gotPacketType = (EPacket)GetInt();
            EType gotType = (EType)GetInt();
            // The packet id is checked before the type; either mismatch is logged and reported as
            // false.
            if (gotPacketType != packetType) {
                Console.WriteLine("Vicon: Error in reply header.gotPacketType - " + gotPacketType);
                return false;
            } else if (gotType != EType.EReply) {
                Console.WriteLine("Vicon: Error in reply header.gotType - " + gotType);
                return false;
            }
            return true;
        } // End method GetReplyHeader
        private static string[] GetInfoPacket() {
            // Reset before reading, so a truncation in an earlier reply does not cut this one
            // short; the body is a count followed by that many length-prefixed strings.
            _endOfStream = false;
            int count = GetInt();
            // A negative count throws; a count of 0 gives an empty array.
            if (count < 0) throw new InvalidDataException("Invalid channel count received: " + count);
            List<string> replies = new List<string>();
            for (int i = 0; i < count && !_endOfStream; i++) {
                replies.Add(GetString());
            }
            return replies.ToArray();
        } // End method GetInfoPacket
        private static double[] GetDataPacket() {
            // Same layout as GetInfoPacket, with 8-byte doubles in place of strings. If count is
            // 10 and the stream ends during the fourth value, the array holds 4 values and the
            // last one is partly zero-padded.
            _endOfStream = false;
            int count = GetInt();
            if (count < 0) throw new InvalidDataException("Invalid data count received: " + count);
            List<double> replies = new List<double>();
            for (int i = 0; i < count && !_endOfStream; i++) {
                replies.Add(GetDouble());
            }
            return replies.ToArray();
        } // End method GetDataPacket

        // The getVicon**** functions Request/recieve packets for particular requests
        private static string[] GetViconSchema() {
            // Returns null when not connected; otherwise it sends the request, reads the reply
            // header, then reads the body.
            if (!IsConnected) {
                return null;
            }
            SendPacket(EPacket.EInfo);
            GetReplyHeader(EPacket.EInfo);
            return GetInfoPacket();
        } // End method GetViconSchema
        private static double[] GetViconData() {
            if (!IsConnected) {
                return null;
            }
            SendPacket(EPacket.EData);
            GetReplyHeader(EPacket.EData);
            return GetDataPacket();
        } // End method GetViconData
        #endregion

        #region Private Event-Handling Methods
        private static void tmrPoll_Tick(object sender, EventArgs e) {
            // Stopping and restarting makes the next tick come one full interval after this update
            // ends, rather than on a fixed schedule.
            _tmrPoll.Stop();
            UpdateData(true);
            _tmrPoll.Start();
        } // End method tmrPoll_Tick
        #endregion
    } // End class ViconManager

    /// <summary>
    /// Form that picks an address and port, validates them, calls Connect or Disconnect on the
    /// manager, and saves the last successful values to application settings.
    /// </summary>
    class ViconConnectionDialog : Form {
        private ComboBox cmbIpAddresses;
        private Button btnConnect;
        private Button btnCancel;
        private GroupBox gbConnect;
        private TextBox txtPort;
        private System.ComponentModel.IContainer components = null;
        private ToolTip toolTip1;
        private Label label1;
        private Button btnRefresh;
        private bool closeonconnect = true;
        /// <summary>
        /// When given, useip and useport override the saved settings; useport only counts when it
        /// is above 0.
        /// </summary>
        private IPAddress useip = null;
        private int useport = 0;

        public ViconConnectionDialog(IPAddress useip, int useport, bool closeonconnect) {
            InitializeComponent();
            this.closeonconnect = closeonconnect;
            this.useip = useip;
            this.useport = useport;

            // The input group is disabled while connected, so the same button can only disconnect.
            gbConnect.Enabled = !ViconManager.IsConnected;
            btnConnect.Text = ViconManager.IsConnected ? "Disconnect" : "Connect";
            UpdateIPCombo();
        }

        private void UpdateIPCombo() {
            cmbIpAddresses.Items.Clear();
            // Add the local ip as {127.0.0.1}
            cmbIpAddresses.Items.Add(IPAddress.Parse("127.0.0.1"));
            // Add all ips detected for this machine.
            IPHostEntry thisComputer = Dns.GetHostEntry(Dns.GetHostName());
            // Adds every address the host name resolves to, as text next to the loopback entry;
            // only the combo's Text is read back, so the mix of item types does not matter.
            foreach (IPAddress ip in thisComputer.AddressList) {
                cmbIpAddresses.Items.Add(ip.ToString());
            }
            // Precedence: the saved LastIP and LastPort are shown first, then useip and useport
            // overwrite them when supplied.
            cmbIpAddresses.Text = BraneVio.Properties.Settings.Default.LastIP;
            txtPort.Text = BraneVio.Properties.Settings.Default.LastPort.ToString();
            if (useip != null) cmbIpAddresses.Text = useip.ToString();
            if (useport > 0) txtPort.Text = useport.ToString();
        }

        private void btnConnect_Click(object sender, EventArgs e) {
            IPAddress ip = IPAddress.Parse("127.0.0.1");
            // TryParse overwrites ip whether or not it succeeds, and the method returns on
            // failure.
            if (!IPAddress.TryParse(cmbIpAddresses.Text, out ip)) {
                MessageBox.Show("The IP address was not valid.", "Invalid IP", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            int port = 0;
            // This only checks that the text is an integer.
            if (!int.TryParse(txtPort.Text, out port)) {
                MessageBox.Show("The port was not valid.", "Invalid Port", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // Both are disabled during the blocking call, then re-enabled at the end according to
            // the final connection state.
            btnConnect.Enabled = false;
            gbConnect.Enabled = false;
            // Determine if this is a connect or disconnect operation.
            if (!ViconManager.IsConnected) {
                // Attempt to make the connection.
                ViconManager.IP = ip;
                ViconManager.Port = port;
                btnConnect.Text = "Connecting...";
                // Update repaints the button immediately; Connect blocks this thread, so the new
                // text would not show otherwise.
                btnConnect.Update();
                if (ViconManager.Connect()) {
                    btnConnect.Text = "Disconnect";
                    DialogResult = DialogResult.OK;
                    // Settings are saved only after a successful connect, so a failed attempt
                    // keeps the previous values.
                    BraneVio.Properties.Settings.Default.LastIP = ViconManager.IP.ToString();
                    BraneVio.Properties.Settings.Default.LastPort = ViconManager.Port;
                    BraneVio.Properties.Settings.Default.Save();
                    // The form is hidden rather than closed, so the caller can show the same
                    // instance again.
                    if (closeonconnect) this.Hide();
                } else {
                    MessageBox.Show("Could not connect to the specified IP and port.", "Connection Failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    btnConnect.Text = "Connect";
                    DialogResult = DialogResult.No;
                }
            } else {
                // Disconnect the existing connection.
                btnConnect.Text = "Disconnecting...";
                btnConnect.Update();
                ViconManager.Disconnect();
                btnConnect.Text = "Connect";
                if (closeonconnect) this.Hide();
            }
            gbConnect.Enabled = !ViconManager.IsConnected;
            btnConnect.Enabled = true;
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            // The designer also sets DialogResult.Cancel on this button, and the form is hidden
            // rather than closed.
            this.Hide();
        }

        private void btnRefresh_Click(object sender, EventArgs e) {
            btnRefresh.Enabled = false;
            UpdateIPCombo();
            btnRefresh.Enabled = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // components holds the tooltip, the only component created with the container in
            // InitializeComponent.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.cmbIpAddresses = new System.Windows.Forms.ComboBox();
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gbConnect = new System.Windows.Forms.GroupBox();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.gbConnect.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmbIpAddresses
            // 
            this.cmbIpAddresses.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbIpAddresses.FormattingEnabled = true;
            this.cmbIpAddresses.Items.AddRange(new object[] {
            "127.0.0.1"});
            this.cmbIpAddresses.Location = new System.Drawing.Point(6, 18);
            this.cmbIpAddresses.Name = "cmbIpAddresses";
            this.cmbIpAddresses.Size = new System.Drawing.Size(181, 21);
            this.cmbIpAddresses.TabIndex = 4;
            this.cmbIpAddresses.Text = "127.0.0.1";
            // 
            // btnConnect
            // 
            this.btnConnect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnConnect.Location = new System.Drawing.Point(12, 66);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(100, 23);
            this.btnConnect.TabIndex = 3;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(205, 66);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(81, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // gbConnect
            // 
            this.gbConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gbConnect.Controls.Add(this.label1);
            this.gbConnect.Controls.Add(this.txtPort);
            this.gbConnect.Controls.Add(this.cmbIpAddresses);
            this.gbConnect.Location = new System.Drawing.Point(12, 12);
            this.gbConnect.Name = "gbConnect";
            this.gbConnect.Size = new System.Drawing.Size(274, 48);
            this.gbConnect.TabIndex = 7;
            this.gbConnect.TabStop = false;
            this.gbConnect.Text = "Connect to Local IP";
            // 
            // txtPort
            // 
            this.txtPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPort.Location = new System.Drawing.Point(225, 18);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(43, 20);
            this.txtPort.TabIndex = 5;
            this.txtPort.Text = "800";
            this.toolTip1.SetToolTip(this.txtPort, "Port Number");
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(193, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(26, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Port";
            // 
            // btnRefresh
            // 
            this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRefresh.Location = new System.Drawing.Point(118, 66);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(81, 23);
            this.btnRefresh.TabIndex = 8;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // ViconConnectionDialog
            // 
            this.AcceptButton = this.btnConnect;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(298, 101);
            this.ControlBox = false;
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.gbConnect);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnConnect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "ViconConnectionDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Vicon Connection";
            this.gbConnect.ResumeLayout(false);
            this.gbConnect.PerformLayout();
            this.ResumeLayout(false);

        }

    }
} // End BraneVio namespace
