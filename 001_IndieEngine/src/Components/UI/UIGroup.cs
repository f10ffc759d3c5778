/*
 * Groups child elements so they are placed, prepared and drawn relative to it. PreUpdate snapshots
 * the group and copies the child list before recursing into each child, and Draw walks that copy.
 * Children added or removed after PreUpdate therefore change what is drawn only from the next
 * PreUpdate.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using IndieEngine.Components;
using Microsoft.Xna.Framework.Graphics;

namespace IndieEngine.Components.UI
{
    public class UIGroup:UIElement
    {
        List<UIElement> children = new List<UIElement>();

        List<UIElement> childrenDrawCopy = new List<UIElement>();

        public UIGroup(UIGroup parent):base(parent)
        {}

        public void AddChild(UIElement child)
        {
            children.Add(child);
        }

        public void RemoveChild(UIElement child)
        {
            children.Remove(child);
        }

        public override void PreUpdate()
        {
            base.PreUpdate();

            // Make sure we don't mess up anything by modifying the children list
            childrenDrawCopy.Clear();
            foreach (UIElement child in children)
                childrenDrawCopy.Add(child);

            foreach (UIElement element in children)
                element.PreUpdate();
        }

        public override void Draw()
        {
            if (isHiddenDrawValue)
                return;

            // Debug view: a faint gray rectangle over the group's scaled box.
            if (DebugComponent.Get.DrawD2Groups)
                GraphicsModule.Get.SpriteBatch.Draw(RenderTools.WhiteSquareTexture,
                    new Rectangle((int)positionDrawValue.X, (int)positionDrawValue.Y, (int)(sizeDrawValue.X * scaleDrawValue), (int)(sizeDrawValue.Y * scaleDrawValue)), new Color(Color.Gray, 20));

            foreach (UIElement element in childrenDrawCopy)
                element.Draw();
        }

        /// <summary>
        /// Depth-first search in child order, checking children before this group's own name; the
        /// first match wins.
        /// </summary>
        public override UIElement FindElement(string name)
        {
            foreach (UIElement child in children)
            {
                UIElement found = child.FindElement(name);

                if (found != null)
                    return found;
            }

            return base.FindElement(name);
        }
    }
}
