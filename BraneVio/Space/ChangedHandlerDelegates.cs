/*
 * Handler signatures for change and update notifications; each passes its handler just the changed
 * subject, display plane or relation.
 */
using BraneVio.Collision;

namespace BraneVio.Space {
    public delegate void SubjectChangedHandler(TrackedSubject tsubj);
    public delegate void StaticSubjectChangedHandler(StaticSubject dplane);
    public delegate void DisplayChangedHandler(DisplayPlane dplane);
    public delegate void SubjectSubjectUpdateHandler(SubjectRelation e);
    public delegate void RaySubjectUpdateHandler(RaySubjectRelation e);
    public delegate void PlaneSubjectUpdateHandler(PlaneSubjectRelation e);
    public delegate void RayPlaneUpdateHandler(RayPlaneRelation e);
}
