/*
 * Holds one JigLibX physics world shared by every instance and steps it from a game object's
 * update. LoadContent must run before any instance updates, because Update integrates the static
 * system that LoadContent creates.
 */
using System;
using System.Linq;
using JigLibX.Physics;
using IndieEngine;
using Microsoft.Xna.Framework;
using JigLibX.Collision;

namespace GameSample
{
    class PhysicsSystemGameObject : GameObject
    {
        static PhysicsSystem physicSystem;

        public static void LoadContent()
        {
            #region Physic system initialization

            PhysicsSystemGameObject.physicSystem = new PhysicsSystem();
            PhysicsSystemGameObject.physicSystem.Gravity = new Vector3(0, 0, -10);
            PhysicsSystemGameObject.physicSystem.CollisionSystem = new CollisionSystemGrid(10, 10, 1, 10, 10, 10);
            PhysicsSystemGameObject.physicSystem.EnableFreezing = true;
            PhysicsSystemGameObject.physicSystem.SolverType = PhysicsSystem.Solver.Fast;
            
            physicSystem.CollisionSystem.UseSweepTests = true;
            PhysicsSystemGameObject.physicSystem.NumCollisionIterations = 4;
            PhysicsSystemGameObject.physicSystem.NumContactIterations = 4;
            PhysicsSystemGameObject.physicSystem.NumPenetrationRelaxtionTimesteps = 8;
            #endregion
        }


        public PhysicsSystemGameObject()
            :base()
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            float dt = gameTime.ElapsedSeconds();
            // Time is integrated in steps of at most 0.017 s, and a remainder of 0.005 s or less
            // is dropped. For example, dt = 0.04 integrates 0.017, then 0.017, then 0.006, and the
            // loop ends at -0.011.
            while (dt > 0.005f)
            {
                physicSystem.Integrate(Math.Min(0.017f, dt));
                dt -= 0.017f;
            }
        }
    }
}
