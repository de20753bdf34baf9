/*
 * Holds one data channel's identity, fixed at construction, and its latest value, which only code
 * inside the library can set.
 */
namespace BraneVio
{
    /// <summary>
    /// One channel of the Nexus data stream: a named value of a subject's marker, segment or joint.
    /// </summary>
    public class ViconTag
    {
        private int index;
        private string subject;
        private string name;
        /// <summary>
        /// The label is the key a ViconJoint files the tag under.
        /// </summary>
        private string label;
        /// <summary>
        /// Starts at 0 until a frame supplies a value, so a reading of 0 alone does not show that
        /// data has arrived.
        /// </summary>
        internal double value = 0;

        /// <summary>
        /// No checks are made; the index, names and label are stored as given.
        /// </summary>
        public ViconTag(int index, string subject, string name, string label)
        {
            this.index = index;
            this.subject = subject;
            this.name = name;
            this.label = label;
        }

        [System.ComponentModel.Description("The position of the channel in each data frame.")]
        public int Index { get { return index; } }

        [System.ComponentModel.Description("The name of the subject the channel belongs to.")]
        public string Subject { get { return subject; } }

        [System.ComponentModel.Description("The name of the marker, segment or joint the channel belongs to.")]
        public string Name { get { return name; } }

        [System.ComponentModel.Description("The channel's label, such as P-X, a-X or t-X.")]
        public string Label { get { return label; } }

        [System.ComponentModel.Description("The latest value received for the channel.")]
        public double Value { get { return value; } internal set { this.value = value; } }
    }
}
