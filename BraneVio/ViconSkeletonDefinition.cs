/*
 * Reads a skeleton definition XML file and applies it to a subject that already has its markers
 * and segments. The constructor loads the whole document. BindSubject then walks the marker
 * entries, the stick entries and each segment, writing into fields of the subject's markers and
 * segments, and it sets the subject's bound flag last. Entries that name a marker or segment the
 * subject lacks are skipped.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace BraneVio
{
    /// <summary>
    /// A skeleton definition (VSK) file: the model positions of a subject's markers in their segments,
    /// the sticks between markers and the segments' parameters.
    /// </summary>
    public class ViconSkeletonDefinition
    {
        private XmlDocument document = new XmlDocument();

        public ViconSkeletonDefinition(FileInfo file)
        {
            document.Load(file.FullName);
        }

        internal static Vector3 ParseVector(string text)
        {
            // Empty pieces are dropped, so runs of spaces are accepted: "1.5  -2 0" gives (1.5,
            // -2, 0). Fewer than three numbers throws and extra ones are ignored, and the
            // invariant culture reads '.' as the decimal mark whatever the machine's locale.
            string[] p = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return new Vector3(double.Parse(p[0], CultureInfo.InvariantCulture), double.Parse(p[1], CultureInfo.InvariantCulture), double.Parse(p[2], CultureInfo.InvariantCulture));
        }

        private static string Attribute(XmlNode node, string name, string fallback)
        {
            // A null node gives the fallback, which lets BindSubject pass the result of a segment
            // lookup that found nothing.
            XmlAttribute a = node == null ? null : node.Attributes[name];
            return a == null ? fallback : a.Value;
        }

        /// <summary>
        /// Places the subject's markers in their segments with their model positions, builds the sticks,
        /// sets each segment's parameters and marks the subject bound.
        /// </summary>
        public void BindSubject(ViconSubject subject)
        {
            foreach (XmlNode node in document.SelectNodes("KinematicModel/MarkerSet/Markers/Marker"))
            {
                string name = Attribute(node, "NAME", "");
                string segment = Attribute(node, "SEGMENT", "");
                if (!subject.Markers.Contains(name) || !subject.Segments.Contains(segment)) continue;
                ViconMarker m = subject.Markers[name];
                m.localcoords = ParseVector(Attribute(node, "POSITION", "0 0 0"));
                m.isrequired = Attribute(node, "STATUS", "").Equals("required");
                m.segment = subject.Segments[segment];
                // Links both ways: the marker points to its segment and the segment lists the
                // marker.
                m.segment.markers.Add(m);
            }
            foreach (XmlNode node in document.SelectNodes("KinematicModel/MarkerSet/Sticks/Stick"))
            {
                string m1 = Attribute(node, "MARKER1", ""), m2 = Attribute(node, "MARKER2", "");
                if (subject.Markers.Contains(m1) && subject.Markers.Contains(m2))
                    subject.sticks.Add(new ViconMarker[] { subject.Markers[m1], subject.Markers[m2] });
            }
            foreach (ViconSegment s in subject.Segments)
            {
                if (s.Markers.Count == 0) continue;
                // The box starts at the first marker's model position and widens per axis; sum
                // feeds the mean position passed last below.
                Vector3 lower = s.Markers[0].ModelPosition, upper = lower, sum = new Vector3();
                foreach (ViconMarker m in s.Markers)
                {
                    Vector3 p = m.ModelPosition;
                    lower = new Vector3(Math.Min(lower.X, p.X), Math.Min(lower.Y, p.Y), Math.Min(lower.Z, p.Z));
                    upper = new Vector3(Math.Max(upper.X, p.X), Math.Max(upper.Y, p.Y), Math.Max(upper.Z, p.Z));
                    sum += p;
                }
                // When no Segment element matches, seg is null and the defaults below apply:
                // context Generic, zero inertia and zero mass.
                XmlNode seg = document.SelectSingleNode("KinematicModel/Skeleton/Segment[@NAME='" + s.Name + "']");
                // Segments without markers were skipped above, so the division by the marker count
                // never sees zero.
                s.parameters = new ViconSegment.ViconSkeletonSegmentParameters(lower, upper,
                    Attribute(seg, "CONTEXT", "Generic"), ParseVector(Attribute(seg, "INERTIA", "0 0 0")),
                    double.Parse(Attribute(seg, "MASS", "0"), CultureInfo.InvariantCulture), sum / s.Markers.Count);
            }
            subject.isbound = true;
        }
    }
}
