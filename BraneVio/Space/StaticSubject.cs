using BraneVio.Collision;

namespace BraneVio.Space
{
    /// <summary>
    /// A named, fixed plane in the tracked space.
    /// </summary>
    public class StaticSubject : Plane
    {
        private string name;

        public StaticSubject(string name) { this.name = name; }

        [System.ComponentModel.Description("The name of the static subject.")]
        public string Name { get { return name; } }
    }
}
