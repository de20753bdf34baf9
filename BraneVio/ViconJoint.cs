/*
 * Holds one joint of a subject: its name, a validity flag and its channel tags keyed by label.
 * Tags are added one at a time while the subject is built. When the schema changes, Invalidate
 * clears the flag and raises Invalidated, and nothing in the class sets the flag back.
 */
using System;
using System.Collections.Generic;

namespace BraneVio
{
    /// <summary>
    /// A joint between two segments of a subject, holding its channel tags.
    /// </summary>
    public class ViconJoint
    {
        [System.ComponentModel.Description("Occurs when the schema has changed and the current joint information is no longer valid.")]
        public event EventHandler Invalidated;

        internal string name = "";
        private bool isvalid = true;
        /// <summary>
        /// Keyed by tag label, so each label can appear only once per joint; AddTag throws on a
        /// repeated label.
        /// </summary>
        private Dictionary<string, ViconTag> dTags = new Dictionary<string, ViconTag>();

        internal ViconJoint() { }

        [System.ComponentModel.Description("Gets the name of the joint, which uniquely identifies it within the subject.")]
        public string Name { get { return name; } }

        [System.ComponentModel.Description("Returns true if the ViconJoint object is part of the current tracking schema.")]
        public bool IsValid { get { return isvalid; } }

        [System.ComponentModel.Description("Returns a list of pre-parsed vicon tags for manual access to joint information.")]
        public List<ViconTag> Tags
        {
            // Builds a new list on each call, so callers can reorder or trim it without changing
            // the joint's own dictionary; the ViconTag objects in it are the joint's own.
            get { List<ViconTag> lTags = new List<ViconTag>(); lTags.AddRange(dTags.Values); return lTags; }
        }

        internal void AddTag(ViconTag tag)
        {
            dTags.Add(tag.Label, tag);
        }

        internal void Invalidate()
        {
            isvalid = false;
            if (Invalidated != null) Invalidated(this, new EventArgs());
        }
    }
}
