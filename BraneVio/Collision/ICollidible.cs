/*
 * Contract for cloneable shapes that test each other for collision.
 */
using System;
using BraneVio.Space;

namespace BraneVio.Collision {
    public interface ICollidible : ICloneable {
        
        //collision stuff
        CollisionDetails CollidesWith(ICollidible obj);
    }
}
