/*
 * Game object placed on an integer map grid with a free float height. It carries either a model
 * component or, without a model, a bare position component, plus a blocking flag. updatePosition
 * copies the grid position into the found position component; the setters change only the stored
 * values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IndieEngine; using IndieEngine.Components;

namespace GameSample
{
    public class RPGObject : GameObject
    {
		protected ModelComponent modelComponent;

		public float positionZ;
        private int positionX;
        private int positionY;

        private bool blocking;

        public RPGObject(int positionX_, int positionY_, Model model, bool blocking_)
        {
            positionX = positionX_;
            positionY = positionY_;

			// Without a model a PosRotScaleComponent is created, so updatePosition still finds
			// one.
			if (model != null)
				modelComponent = new ModelComponent(this, model);
			else
				new PosRotScaleComponent(this);
			
            blocking = blocking_;

            // Places the object at its start cell. The constructor stores X and Y without the
            // setters' range checks.
            updatePosition();
        }

        //aktualizace zobrazovane pozice na mape
        public virtual void updatePosition()
        {
            FindComponentByType<PosRotScaleComponent>().Position = getPosition();
        }

        public int getPositionX()
        {
            return positionX;
        }

        public int getPositionY()
        {
            return positionY;
        }

        public bool isBlocking()
        {
            return blocking;
        }

        public void setPositionX(int newX)
        {
            // Accepts only 1 to 40 and silently ignores anything else. The drawn position changes
            // only at the next updatePosition.
            if (newX > 0 && newX <= 40)
            {
                positionX = newX;
            }
        }

        public void setPositionY(int newY)
        {
            // Same rule, with a range of 1 to 18.
            if (newY > 0 && newY <= 18)
            {
                positionY = newY;
            }
        }

        public void setBlocking(bool newBlocking)
        {
            blocking = newBlocking;
        }

        public Vector3 getPosition()
        {
            return new Vector3(positionX, positionY, positionZ);
        }

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);
        }


    }
}
