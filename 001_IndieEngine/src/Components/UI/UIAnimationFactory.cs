using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IndieEngine.Components.UI
{
    /// <summary>
    /// standard set of pre-configured UI Animations to be used on UI Components
    /// </summary>
    public static class UIAnimationFactory
    {
        /// <summary>
        /// create a bouncing in/scaling animation for when a button gets selected
        /// </summary>
        /// <returns>the animation</returns>
        public static UIAnimation CreateBouncingSelectedAnimation()
        {
            // Keys run over half a second: scale overshoots to 1.35, then swings 1.25, 1.33 and
            // 1.28 with shrinking amplitude before settling at 1.3.
            UIAnimation anim = new UIAnimation();
            anim.SetInterpolationType(UIAnimation.InterpolationType.SinusoidPI);
            // The first key is the scale the component already has, so a button caught halfway
            // through deselecting bounces from where it is and doesn't jump back to 1.
            anim.FirstKeyIsCurrentValue = true;
            anim.AddKey(new UIKey(0, 1, UIKey.KeyType.Scale));
            // Keep the key times rising, because each key is the target reached by that time.
            anim.AddKey(new UIKey(.1f, 1.35f, UIKey.KeyType.Scale));
            anim.AddKey(new UIKey(.2f, 1.25f, UIKey.KeyType.Scale));
            anim.AddKey(new UIKey(.3f, 1.33f, UIKey.KeyType.Scale));
            anim.AddKey(new UIKey(.4f, 1.28f, UIKey.KeyType.Scale));
            anim.AddKey(new UIKey(.5f, 1.3f, UIKey.KeyType.Scale));
            return anim;
        }

        /// <summary>
        /// create a bouncing in/scaling animation for when a button gets deselected
        /// </summary>
        /// <returns>the animation</returns>
        public static UIAnimation CreateBouncingDeselectedAnimation()
        {
            UIAnimation anim = new UIAnimation();
            // With only two keys, the deselect is a single 0.2 second ease from the current scale
            // back to 1.
            anim.SetInterpolationType(UIAnimation.InterpolationType.SinusoidHalfPI);
            anim.FirstKeyIsCurrentValue = true;
            anim.AddKey(new UIKey(0, 1, UIKey.KeyType.Scale));
            anim.AddKey(new UIKey(.2f, 1, UIKey.KeyType.Scale));
            return anim;
        }

        /// <summary>
        /// add a color change to an animation which changes the color when a button 
        /// gets selected from white to yellow
        /// </summary>
        /// <param name="animation">the animation</param>
        public static void AddColorChangeSelectedAnimation(UIAnimation animation)
        {
            // begin colors need to be the inverse of the color you want present while the button is not highlighted
            // because the button has white as it's default color and is simply overridden by a "black" (not white) color, 
            // the begin color needs to be black so the "override color" ends up being correct
            animation.AddKey(new UIKey(0, Vector3.Zero));
            // Colour keys are on a 0..255 scale, not the 0..1 scale of Vector3 colours, and this
            // one is reached at 0.1 seconds.
            animation.AddKey(new UIKey(.1f, new Vector3(255, 203, 109)));
        }

        /// <summary>
        /// add a color change to an animation which changes the color when a button 
        /// gets deselected back to white
        /// </summary>
        /// <param name="animation">the animation</param>
        public static void AddColorChangeDeselectedAnimation(UIAnimation animation)
        {
            // This starts at black for the same override reason as the selected colour change, so
            // both colour animations share the same starting key.
            animation.AddKey(new UIKey(0, Vector3.Zero));
            // Color.White.ToVector3() is (1,1,1), so multiplying by 255 gives (255,255,255) to
            // match the 0..255 scale of the selected colour.
            animation.AddKey(new UIKey(.2f, Color.White.ToVector3() * 255));
        }

        /// <summary>
        /// create an animation which when applied to a UIComponent will make it do the following:
        /// - fade in and grow slightly from 0.5 to 1.0
        /// - then wait 2 seconds
        /// - finally grow and disappear until alpha is 0 and scale is 1.6
        /// </summary>
        /// <returns>the animation</returns>
        public static UIAnimation CreateFadingMessageAnimation(){
            // Scale and alpha keys interleave in one list, and each type is read only against keys
            // of its own type.
            UIAnimation animation = new UIAnimation();
            // The start is pinned at scale 0.5 and alpha 0 whatever the component showed before,
            // so every message enters the same way.
            animation.FirstKeyIsCurrentValue = false;
            animation.SetInterpolationType(UIAnimation.InterpolationType.SinusoidPI);
            animation.AddKey(new UIKey(0, .5f, UIKey.KeyType.Scale));
            animation.AddKey(new UIKey(0, 0, UIKey.KeyType.Alpha));
            animation.AddKey(new UIKey(.5f, 1, UIKey.KeyType.Scale));
            animation.AddKey(new UIKey(.5f, 1, UIKey.KeyType.Alpha));
            // From 0.5 to 2 seconds both values stay at 1, which is the hold before the exit.
            animation.AddKey(new UIKey(2f, 1, UIKey.KeyType.Scale));
            animation.AddKey(new UIKey(2f, 1, UIKey.KeyType.Alpha));
            // The exit keys end at different times: alpha reaches 0 at 3 seconds while scale keeps
            // growing to 1.6 until 4 seconds, so the last second grows with nothing visible.
            animation.AddKey(new UIKey(4f, 1.6f, UIKey.KeyType.Scale));
            animation.AddKey(new UIKey(3f, 0, UIKey.KeyType.Alpha));
            return animation;
        }


        /// <summary>
        /// create an animation which when applied to a UIComponent will make it do the following:
        /// - fade in and grow slightly from 0.5 to 1.0 when animation is triggered
        /// </summary>
        /// <returns>the animation</returns>
        public static UIAnimation CreateShowMessageAnimation()
        {
            UIAnimation animation = new UIAnimation();
            // This is the same entry as the fading message but with no hold or exit keys, so the
            // message stays shown.
            animation.FirstKeyIsCurrentValue = false;
            animation.SetInterpolationType(UIAnimation.InterpolationType.SinusoidPI);
            animation.AddKey(new UIKey(0, .5f, UIKey.KeyType.Scale));
            animation.AddKey(new UIKey(0, 0, UIKey.KeyType.Alpha));
            animation.AddKey(new UIKey(.5f, 1, UIKey.KeyType.Scale));
            animation.AddKey(new UIKey(.5f, 1, UIKey.KeyType.Alpha));
            return animation;
        }

        /// <summary>
        /// create a UIAnimation for fading in a UIComponent
        /// </summary>
        /// <returns>the animation</returns>
        public static UIAnimation CreateFadeInAnimation()
        {
            UIAnimation animation = new UIAnimation();
            // The start is forced to alpha 0 instead of the current alpha, so a fade in always
            // lasts the full 0.5 seconds.
            animation.FirstKeyIsCurrentValue = false;
            animation.SetInterpolationType(UIAnimation.InterpolationType.SinusoidPI);
            animation.AddKey(new UIKey(0, 0, UIKey.KeyType.Alpha));
            animation.AddKey(new UIKey(.5f, 1, UIKey.KeyType.Alpha));
            return animation;
        }

        /// <summary>
        /// create a UIAnimation for fading out a UIComponent
        /// </summary>
        /// <returns>the UIAnimation</returns>
        public static UIAnimation CreateFadeOutAnimation()
        {
            UIAnimation animation = new UIAnimation();
            // The start is forced to alpha 1, so a component that is already half faded first
            // jumps to opaque.
            animation.FirstKeyIsCurrentValue = false;
            animation.SetInterpolationType(UIAnimation.InterpolationType.SinusoidPI);
            animation.AddKey(new UIKey(0, 1, UIKey.KeyType.Alpha));
            animation.AddKey(new UIKey(.5f, 0, UIKey.KeyType.Alpha));
            return animation;
        }

        
    }
}
