/*
 * Base class for behaviour attached to a game object. A component given an owner registers itself
 * on construction, gets PreUpdate, Update and PostUpdate hooks, and can check that its owner has
 * the component types it depends on. Enabled changes are deferred: the setter only records the new
 * value, and CheckEnabled applies it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace IndieEngine
{
    public class GameObjectComponent
    {
        protected List<Type> requiredComponents;

        public GameObjectComponent(GameObject owner)
        {
            // A null owner leaves the component unattached and unregistered.
            if (owner != null)
            {
                this.owner = owner;
                owner.AddComponent(this);
            }
        }

        public GameObjectComponent()
        {
        }

        public GameObject Owner
        {
            set
            {
                this.owner = value;
            }

            get
            {
                return this.owner;
            }
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                // The new value takes effect only when CheckEnabled runs, so Enabled reads the old
                // value until then.
                this.willBeEnabled = value;
            }
        }

        protected bool enabled = true;
        private bool willBeEnabled = true;

        public virtual void PreUpdate()
        {
        }

        public virtual void Update(TimeSpan timeSpan)
        {
        }

        public virtual void PostUpdate()
        {
        }

        public void CheckEnabled()
        {
            enabled = willBeEnabled;
        }

        protected GameObject owner;
        public bool hasPriority;

        public virtual void Clear()
        {
        }

        /// <summary>
        /// Throws when the owner lacks a component of one of the required types.
        /// </summary>
        public void CheckRequiredComponents()
        {
            if (requiredComponents == null)
                return;
            foreach (Type requiredType in requiredComponents)
            {
                bool found = false;
                GameObjectComponent component;
                // Walks the owner's components by index until the lookup returns null.
                // IsInstanceOfType lets a subclass satisfy a required base type, and the component
                // itself counts too.
                for (int i = 0; (component = owner.FindComponentByType<GameObjectComponent>(i)) != null; i++)
                    found |= requiredType.IsInstanceOfType(component);
                if (!found)
                    throw new Exception(GetType().Name + " requires a " + requiredType.Name);
            }
        }
    }
}
