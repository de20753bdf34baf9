/*
 * Contract for relations that recompute their own status when asked.
 */
using BraneVio.Collision;

namespace BraneVio.Space {
    interface IRelation {
        void UpdateStatus();
    }
}
