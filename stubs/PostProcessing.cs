// Stand-in for the XNA bloom and distortion post-processing samples. Their shaders are not part of
// this project, so these components keep the called members and leave the picture as drawn.
using Microsoft.Xna.Framework;

namespace IndieEngine
{
    public class BloomComponent : DrawableGameComponent
    {
        public class BloomSettings
        {
            public readonly string Name;
            public float BloomThreshold;
            public float BlurAmount;
            public float BloomIntensity;
            public float BaseIntensity;
            public float BloomSaturation;
            public float BaseSaturation;

            public BloomSettings(string name, float bloomThreshold, float blurAmount,
                float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation)
            {
                Name = name;
                BloomThreshold = bloomThreshold;
                BlurAmount = blurAmount;
                BloomIntensity = bloomIntensity;
                BaseIntensity = baseIntensity;
                BloomSaturation = bloomSaturation;
                BaseSaturation = baseSaturation;
            }
        }

        public BloomSettings Settings { get; set; }

        public BloomComponent(Game game) : base(game) { }

        /// <summary>
        /// Empty here, so no bloom shaders or render targets are loaded; the XNA bloom sample's
        /// LoadContent loads its extract, blur and combine effects and creates its render targets.
        /// </summary>
        public new void LoadContent() { }
        public void BeginDraw() { }
        public void ManualDraw(bool drawToScreen) { }
        public void FinishDrawing() { }
    }

    public class DistortionComponent : DrawableGameComponent
    {
        public DistortionComponent(Game game) : base(game) { }

        public new void LoadContent() { }
        public void BeginDraw() { }
        public void ManualDraw(float elapsedSeconds, bool afterBloom) { }
    }
}
