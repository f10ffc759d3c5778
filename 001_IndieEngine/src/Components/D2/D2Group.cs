/*
 * D2Group is a D2Element that owns child elements. Its PreUpdate computes its own draw values,
 * copies the child list into a draw snapshot, and then runs each child's PreUpdate. Draw walks
 * only that snapshot, so children added or removed after PreUpdate are not drawn differently until
 * the next PreUpdate. A hidden or fully transparent group draws none of its children.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace IndieEngine.Components.D2
{
    public class D2Group : D2Element
    {
        public List<D2Element> Children { get { return children; } }
        private List<D2Element> children = new List<D2Element>();
        private List<D2Element> childrenDrawCopy = new List<D2Element>();

        public D2Group(D2Group parent)
            : base(parent)
        {
        }

        public void AddChild(D2Element child)
        {
            children.Add(child);
        }

        /// <summary>
        /// Removes every occurrence, including ones inside nested groups; i-- keeps the loop on the
        /// element that shifted into the freed slot.
        /// </summary>
        public void RemoveChild(D2Element removedItem)
        {
            for (int i = 0; i < children.Count; i++)
            {
                D2Element child = children[i];
                if (child == removedItem)
                {
                    children.RemoveAt(i--);
                }
                else if (child is D2Group)
                {
                    ((D2Group)child).RemoveChild(removedItem);
                }
            }
        }
        
        public override void PreUpdate()
        {
            base.PreUpdate();
            childrenDrawCopy.Clear();
            foreach (D2Element child in children)
            {
                childrenDrawCopy.Add(child);
            }
            foreach (D2Element child in children)
            {
                child.PreUpdate();
            }
        }

        public override void PostUpdate()
        {
            base.PostUpdate();
            foreach (D2Element child in children)
            {
                child.PostUpdate();
            }
        }

        public override void Draw(Vector2 screenOffset)
        {
            if (isHiddenDrawValue || colorDrawValue.A == 0)
                return;

            // Children draw in list order with the same screen offset.
            foreach (var d2Element in childrenDrawCopy)
                d2Element.Draw(screenOffset);
        }

        public override D2Element FindElement(string name)
        {
            // The search is depth-first with children checked before the group itself, so a
            // descendant with the same name is returned first.
            foreach (D2Element child in children)
            {
                D2Element e = child.FindElement(name);
                if (e != null)
                    return e;
            }
            return base.FindElement(name);
        }

        public void SetFirst(D2Element element)
        {
            // If element is not a child, IndexOf returns -1 and RemoveAt throws
            // ArgumentOutOfRangeException.
            int i = children.IndexOf(element);
            children.RemoveAt(i);
            children.Insert(0, element);
        }
    }
}
