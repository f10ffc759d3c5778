/*
 * A light whose power fades from 1 to 0 over its duration. When isOneFrame is set, it instead
 * holds oneFrameValue and counts as finished after two updates.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using IndieEngine;

namespace GameSample.Zombies
{
    public struct PointLight
    {
        public Vector3 color;
        public Vector3 position;
        public float duration;
        public float range;
        public float power;
        float lifeTime;
        public bool isOneFrame;
		public float oneFrameValue;
		private int numUpdates;

        public void update(float time)
        {
			numUpdates++;

            this.lifeTime += time;
            // Example: with duration 2 and lifeTime 0.5, power is 0.75; once lifeTime reaches 2,
            // power stays at 0.
            float life = Math.Max(0, 1 - lifeTime / this.duration);
            this.power = life;

            if (this.isOneFrame)
            {
				this.power = this.oneFrameValue;
			}
		}

        public bool MarkedForRemove
        {
			get 
			{
                if (!isOneFrame)
                    return lifeTime >= duration;
                else
                    return numUpdates >= 2;
            }
		}

    }

}
