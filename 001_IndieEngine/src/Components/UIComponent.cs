/*
 * Owns the root group of one interface tree and schedules its animations. Play requests are
 * queued. PreUpdate restarts each queued animation, lists it as played once, applies the pending
 * hidden state and then snapshots the tree. Update advances every played animation and drops those
 * that report finished, and Draw renders the tree only while the component is visible and enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using IndieEngine.Components.UI;

namespace IndieEngine.Components
{
    public class UIComponent : GameObjectComponent, GraphicsModule.Drawable2D
    {
        UIGroup root = new UIGroup(null);
        public UIGroup Root { get { return root; } }

        List<UIAnimation> animationsToBePlayed = new List<UIAnimation>();
        protected List<UIAnimation> playedAnimations = new List<UIAnimation>();

        bool isHidden;
        /// <summary>
        /// The new value waits in willBeHidden until the next PreUpdate, so the getter keeps
        /// returning the old state until then.
        /// </summary>
        public bool IsHidden { get { return isHidden; } set { willBeHidden = value; } }

        bool willBeHidden;

        Dictionary<string, List<UIAnimation>> animationSets = new Dictionary<string, List<UIAnimation>>();

        public UIComponent(GameObject owner)
            : base(owner)
        {
            Viewport defaultViewport = GraphicsModule.Get.GraphicsDevice.Viewport;
            Rectangle safeArea = defaultViewport.TitleSafeArea;

            // Off Xbox, the title-safe area shrinks by a 10% margin on each side: a 1280 by 720
            // area at the origin becomes 1024 by 576, offset by 128 and 72. Root takes only the
            // resulting size.
            if (!PlatformModule.IsXbox)
            {
                safeArea = GraphicsModule.Get.GraphicsDevice.Viewport.TitleSafeArea;
                safeArea.X += (int)(safeArea.Width * 0.1);
                safeArea.Y += (int)(safeArea.Height * 0.1);
                safeArea.Width -= safeArea.X * 2;
                safeArea.Height -= safeArea.Y * 2;
            }

            Root.Size = new Vector2(safeArea.Width, safeArea.Height);
                    
            GraphicsModule.Get.AddDrawableUI2D(this);
        }

        public override void PreUpdate()
        {
            base.PreUpdate();

            isHidden = willBeHidden;

            // Restarting before root.PreUpdate puts each animation's first-key values into this
            // frame's snapshot; an animation queued twice is restarted twice but listed once.
            foreach (UIAnimation animation in animationsToBePlayed)
            {
                animation.Restart();
                if (!playedAnimations.Contains(animation))
                    playedAnimations.Add(animation);
            }
            animationsToBePlayed.Clear();

            root.PreUpdate();
        }

        public void AddAnimationToSet(UIAnimation animation, string animationSetName)
        {
            if (!animationSets.ContainsKey(animationSetName))
                animationSets.Add(animationSetName, new List<UIAnimation>());

            animationSets[animationSetName].Add(animation);
        }

        public void PlayAnimationSet(string name)
        {
            // Throws KeyNotFoundException for a set name never registered through
            // AddAnimationToSet.
            foreach (UIAnimation animation in animationSets[name])
            {
                animationsToBePlayed.Add(animation);
            }
        }

        public void PlayAnimation(UIAnimation animation)
        {
            animationsToBePlayed.Add(animation);
        }

        public override void Update(TimeSpan timeSpan)
        {
            foreach (UIAnimation animation in playedAnimations)
                animation.Update(timeSpan);

            // Remove animations that are finished
            for (int i = 0; i < playedAnimations.Count; i++)
            {
                UIAnimation animation = playedAnimations[i];
                if (animation.IsFinished)
                {
                    playedAnimations.RemoveAt(i);
                    i--;
                }
            }
        }

        public virtual void Draw(Vector2 screenOffset)
        {
            if (isHidden || !Enabled)
                return;

            Root.Draw();
        }
    }
}
