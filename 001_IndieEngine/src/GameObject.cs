/*
 * GameObject registers itself with the game on construction and holds an ordered list of
 * components. PreUpdate, Update and PostUpdate each make two passes over the enabled components:
 * first those with hasPriority set, then the rest, each pass in insertion order. Only PreUpdate
 * refreshes each component's Enabled flag, so later phases use the state it set.
 * FindComponentByType returns the nth component that matches the given type or derives from it.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.ComponentModel;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace IndieEngine
{
    public class GameObject
    {
        #region Properties

        public int ThreadIndex { get; set; }
        public bool UpdateThoughPaused { get; set; }
        public string Name { get; set; }

        #endregion

        #region Fields

        protected List<GameObjectComponent> components = new List<GameObjectComponent>();

        #endregion

        #region Component Methods

        public GameObject()
        {
            // Registration happens before Name is set.
            IndieGame.Get.AddGameObject(this);
            Name = "";
        }

        public void AddComponent(GameObjectComponent component)
        {
            // No duplicate check; order of addition decides update order within each pass.
            components.Add(component);
        }

        public virtual void PreUpdate()
        {
            foreach (GameObjectComponent component in components)
            {
                // CheckEnabled runs for every component during the first pass, before the second
                // pass reads Enabled.
                component.CheckEnabled();
                if (component.Enabled && component.hasPriority)
                    component.PreUpdate();
            }
            foreach (GameObjectComponent component in components)
            {
                if (component.Enabled && !component.hasPriority)
                    component.PreUpdate();
            }
        }

        public virtual void Update(TimeSpan timeSpan)
        {
            foreach (GameObjectComponent component in components)
            {
                if (component.Enabled && component.hasPriority)
                    component.Update(timeSpan);
            }
            foreach (GameObjectComponent component in components)
            {
                if (component.Enabled && !component.hasPriority)
                    component.Update(timeSpan);
            }
        }

        public virtual void PostUpdate()
        {
            foreach (GameObjectComponent component in components)
            {
                if (component.Enabled && component.hasPriority)
                    component.PostUpdate();
            }
            foreach (GameObjectComponent component in components)
            {
                if (component.Enabled && !component.hasPriority)
                    component.PostUpdate();
            }
        }

        public void CheckRequiredComponents()
        {
            foreach (GameObjectComponent component in components)
            {
                component.CheckRequiredComponents();
            }
        }

        public T FindComponentByType<T>() where T : GameObjectComponent
        {
            return FindComponentByType<T>(0);
        }

        public T FindComponentByType<T>(int index) where T : GameObjectComponent
        {
            Type componentType = typeof(T);
            int foundCount = -1;
            for (int i = 0; i < components.Count; i++)
            {
                // Example: components [A, B derived from A, C]; FindComponentByType<A>(1) returns
                // B. The method returns null when fewer than index + 1 components match.
                if (components[i].GetType() == componentType || components[i].GetType().IsSubclassOf(componentType))
                {
                    foundCount++;
                    if (foundCount == index)
                        return (T)components[i];
                }
            }
            return null;
        }

        public virtual void ProcessAction(string action)
        {
        }

        public virtual void Clear()
        {
            foreach (GameObjectComponent c in components)
                c.Clear();
        }
        #endregion
    }
}
