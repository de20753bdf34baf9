using System.ComponentModel;
using System.Windows.Forms;

namespace BraneVio.Controls
{
    /// <summary>
    /// A component that connects a form to the Nexus and passes the polling settings to the ViconManager.
    /// </summary>
    public class ViconComponent : Component
    {
        public ViconComponent() { }
        public ViconComponent(IContainer container) { container.Add(this); }

        [Description("Gets or sets the interval in milliseconds for automatic Nexus polling.")]
        public int AutoPollInterval
        {
            get { return ViconManager.AutoPollInterval; }
            set { ViconManager.AutoPollInterval = value; }
        }

        [Description("Gets or sets whether the ViconManager should automatically poll the Nexus for updated data.")]
        public bool AutoPollingEnabled
        {
            get { return ViconManager.AutoPollingEnabled; }
            set { ViconManager.AutoPollingEnabled = value; }
        }

        /// <summary>
        /// Shows the connection dialog until a connection is made or the user cancels.
        /// Returns true if the ViconManager is connected.
        /// </summary>
        public bool WaitForConnection(bool closeonconnect)
        {
            using (ViconConnectionDialog dlg = new ViconConnectionDialog(null, 0, closeonconnect))
            {
                while (dlg.ShowDialog() == DialogResult.No && !ViconManager.IsConnected) { }
            }
            return ViconManager.IsConnected;
        }
    }
}
