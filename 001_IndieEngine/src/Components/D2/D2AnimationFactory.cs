using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IndieEngine.Components.D2
{
    /// <summary>
    /// standard set of pre-configured UI Animations to be used on UI Components
    /// </summary>
    public static class D2AnimationFactory
    {
        /// <summary>
        /// create a bouncing in/scaling animation for when a button gets selected
        /// </summary>
        /// <returns>the animation</returns>
        public static D2Animation CreateBouncingSelectedAnimation()
        {
            // Keys run over half a second: scale overshoots to 1.35, then swings 1.25, 1.33 and
            // 1.28 with shrinking amplitude before settling at 1.3.
            D2Animation anim = new D2Animation();
            anim.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI);
            // The first key is the scale the component already has, so a button caught halfway
            // through deselecting bounces from where it is and doesn't jump back to 1.
            anim.FirstKeyIsCurrentValue = true;
            anim.AddKey(new D2Key(0, 1, D2Key.KeyType.Scale));
            // Keep the key times rising, because each key is the target reached by that time.
            anim.AddKey(new D2Key(.1f, 1.35f, D2Key.KeyType.Scale));
            anim.AddKey(new D2Key(.2f, 1.25f, D2Key.KeyType.Scale));
            anim.AddKey(new D2Key(.3f, 1.33f, D2Key.KeyType.Scale));
            anim.AddKey(new D2Key(.4f, 1.28f, D2Key.KeyType.Scale));
            anim.AddKey(new D2Key(.5f, 1.3f, D2Key.KeyType.Scale));
            return anim;
        }

        /// <summary>
        /// create a bouncing in/scaling animation for when a button gets deselected
        /// </summary>
        /// <returns>the animation</returns>
        public static D2Animation CreateBouncingDeselectedAnimation()
        {
            D2Animation anim = new D2Animation();
            // With only two keys, the deselect is a single 0.2 second ease from the current scale
            // back to 1.
            anim.SetInterpolationType(D2Animation.InterpolationType.SinusoidHalfPI);
            anim.FirstKeyIsCurrentValue = true;
            anim.AddKey(new D2Key(0, 1, D2Key.KeyType.Scale));
            anim.AddKey(new D2Key(.2f, 1, D2Key.KeyType.Scale));
            return anim;
        }

        /// <summary>
        /// add a color change to an animation which changes the color when a button 
        /// gets selected from white to yellow
        /// </summary>
        /// <param name="animation">the animation</param>
        public static void AddColorChangeSelectedAnimation(D2Animation animation)
        {
            // begin colors need to be the inverse of the color you want present while the button is not highlighted
            // because the button has white as it's default color and is simply overridden by a "black" (not white) color, 
            // the begin color needs to be black so the "override color" ends up being correct
            animation.AddKey(new D2Key(0, Vector3.Zero));
            // Colour keys are on a 0..255 scale, not the 0..1 scale of Vector3 colours, and this
            // one is reached at 0.1 seconds.
            animation.AddKey(new D2Key(.1f, new Vector3(255, 203, 109)));
        }

        /// <summary>
        /// add a color change to an animation which changes the color when a button 
        /// gets deselected back to white
        /// </summary>
        /// <param name="animation">the animation</param>
        public static void AddColorChangeDeselectedAnimation(D2Animation animation)
        {
            // This starts at black for the same override reason as the selected colour change, so
            // both colour animations share the same starting key.
            animation.AddKey(new D2Key(0, Vector3.Zero));
            // Color.White.ToVector3() is (1,1,1), so multiplying by 255 gives (255,255,255) to
            // match the 0..255 scale of the selected colour.
            animation.AddKey(new D2Key(.2f, Color.White.ToVector3() * 255));
        }

        /// <summary>
        /// create an animation which when applied to a UIComponent will make it do the following:
        /// - fade in and grow slightly from 0.5 to 1.0
        /// - then wait 2 seconds
        /// - finally grow and disappear until alpha is 0 and scale is 1.6
        /// </summary>
        /// <returns>the animation</returns>
        public static D2Animation CreateFadingMessageAnimation(){
            // Scale and alpha keys interleave in one list, and each type is read only against keys
            // of its own type.
            D2Animation animation = new D2Animation();
            // The start is pinned at scale 0.5 and alpha 0 whatever the component showed before,
            // so every message enters the same way.
            animation.FirstKeyIsCurrentValue = false;
            animation.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI);
            animation.AddKey(new D2Key(0, .5f, D2Key.KeyType.Scale));
            animation.AddKey(new D2Key(0, 0, D2Key.KeyType.Alpha));
            animation.AddKey(new D2Key(.5f, 1, D2Key.KeyType.Scale));
            animation.AddKey(new D2Key(.5f, 1, D2Key.KeyType.Alpha));
            // From 0.5 to 2 seconds both values stay at 1, which is the hold before the exit.
            animation.AddKey(new D2Key(2f, 1, D2Key.KeyType.Scale));
            animation.AddKey(new D2Key(2f, 1, D2Key.KeyType.Alpha));
            // The exit keys end at different times: alpha reaches 0 at 3 seconds while scale keeps
            // growing to 1.6 until 4 seconds, so the last second grows with nothing visible.
            animation.AddKey(new D2Key(4f, 1.6f, D2Key.KeyType.Scale));
            animation.AddKey(new D2Key(3f, 0, D2Key.KeyType.Alpha));
            return animation;
        }


        /// <summary>
        /// create an animation which when applied to a UIComponent will make it do the following:
        /// - fade in and grow slightly from 0.5 to 1.0 when animation is triggered
        /// </summary>
        /// <returns>the animation</returns>
        public static D2Animation CreateShowMessageAnimation()
        {
            D2Animation animation = new D2Animation();
            // This is the same entry as the fading message but with no hold or exit keys, so the
            // message stays shown.
            animation.FirstKeyIsCurrentValue = false;
            animation.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI);
            animation.AddKey(new D2Key(0, .5f, D2Key.KeyType.Scale));
            animation.AddKey(new D2Key(0, 0, D2Key.KeyType.Alpha));
            animation.AddKey(new D2Key(.5f, 1, D2Key.KeyType.Scale));
            animation.AddKey(new D2Key(.5f, 1, D2Key.KeyType.Alpha));
            return animation;
        }

        /// <summary>
        /// create a D2Animation for fading in a UIComponent
        /// </summary>
        /// <returns>the animation</returns>
        public static D2Animation CreateFadeInAnimation()
        {
            D2Animation animation = new D2Animation();
            // The start is forced to alpha 0 instead of the current alpha, so a fade in always
            // lasts the full 0.5 seconds.
            animation.FirstKeyIsCurrentValue = false;
            animation.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI);
            animation.AddKey(new D2Key(0, 0, D2Key.KeyType.Alpha));
            animation.AddKey(new D2Key(.5f, 1, D2Key.KeyType.Alpha));
            return animation;
        }

        /// <summary>
        /// create a D2Animation for fading out a UIComponent
        /// </summary>
        /// <returns>the D2Animation</returns>
        public static D2Animation CreateFadeOutAnimation()
        {
            D2Animation animation = new D2Animation();
            // The start is forced to alpha 1, so a component that is already half faded first
            // jumps to opaque.
            animation.FirstKeyIsCurrentValue = false;
            animation.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI);
            animation.AddKey(new D2Key(0, 1, D2Key.KeyType.Alpha));
            animation.AddKey(new D2Key(.5f, 0, D2Key.KeyType.Alpha));
            return animation;
        }

        
    }
}
