// Stand-in for the SunBurn lighting and rendering library (SynapseGaming.LightingSystem), a renderer
// that is not available here. It keeps what the game submits and draws nothing; its content readers
// load the placeholder light rigs and scene environments.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Culling;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Rendering;

namespace SynapseGaming.LightingSystem.Core
{
    public enum ObjectVisibility { None, Rendered, CastShadows, RenderedAndCastShadows }

    public interface ISubmit<T>
    {
        void Submit(T item);
    }

    public class SceneInterface
    {
        public LightManager LightManager { get; } = new LightManager();
        public ObjectManager ObjectManager { get; } = new ObjectManager();

        public void Clear()
        {
            LightManager.Clear();
            ObjectManager.Clear();
        }
    }

    public class SceneEnvironment
    {
    }

    public class SceneEnvironmentReader : ContentTypeReader<SceneEnvironment>
    {
        /// <summary>
        /// Reads nothing from the content stream and ignores existingInstance, so every environment
        /// asset loads as an empty object, whereas a ContentTypeReader normally rebuilds the stored
        /// object from the stream.
        /// </summary>
        protected override SceneEnvironment Read(ContentReader input, SceneEnvironment existingInstance)
        {
            return new SceneEnvironment();
        }
    }
}

namespace SynapseGaming.LightingSystem.Culling
{
    public class ObjectManager
    {
        private readonly List<SceneObject> objects = new List<SceneObject>();

        public void Submit(SceneObject sceneObject)
        {
            if (!objects.Contains(sceneObject))
                objects.Add(sceneObject);
        }

        public void Remove(SceneObject sceneObject)
        {
            objects.Remove(sceneObject);
        }

        public void Clear()
        {
            objects.Clear();
        }
    }
}

namespace SynapseGaming.LightingSystem.Rendering
{
    public class SceneObject
    {
        public SceneObject(Model model)
        {
            Model = model;
            World = Matrix.Identity;
            Visibility = Core.ObjectVisibility.RenderedAndCastShadows;
        }

        public Model Model { get; set; }
        public Matrix World { get; set; }
        public Core.ObjectVisibility Visibility { get; set; }
    }
}

namespace SynapseGaming.LightingSystem.Shadows
{
    public enum ShadowType { None, SceneLifeSpanObjects, AllObjects }
}

namespace SynapseGaming.LightingSystem.Effects
{
    public class BaseMaterialEffect : Effect
    {
        protected BaseMaterialEffect(Effect cloneSource) : base(cloneSource) { }

        public Texture2D DiffuseMapTexture { get; set; }
    }
}

namespace SynapseGaming.LightingSystem.Lights
{
    public interface ILight
    {
        bool Enabled { get; set; }
    }

    public interface ILightRig
    {
        List<LightGroup> LightGroups { get; }
    }

    public class LightManager : Core.ISubmit<ILightRig>
    {
        private readonly List<ILightRig> lightRigs = new List<ILightRig>();

        public void Submit(ILightRig lightRig)
        {
            lightRigs.Add(lightRig);
        }

        public void Clear()
        {
            lightRigs.Clear();
        }
    }

    public class LightRig : ILightRig
    {
        public List<LightGroup> LightGroups { get; } = new List<LightGroup>();

        public void CommitChanges()
        {
        }
    }

    public class LightRigReader : ContentTypeReader<LightRig>
    {
        /// <summary>
        /// Reads nothing from the stream and ignores existingInstance, so every light rig asset
        /// loads with no light groups and the game's lights never come from content.
        /// </summary>
        protected override LightRig Read(ContentReader input, LightRig existingInstance)
        {
            return new LightRig();
        }
    }

    public class LightGroup : List<ILight>
    {
    }

    public class AmbientLight : ILight
    {
        public bool Enabled { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public float Intensity { get; set; }
    }

    public class DirectionalLight : AmbientLight
    {
        public Vector3 Direction { get; set; }
        public Shadows.ShadowType ShadowType { get; set; }
        public float ShadowQuality { get; set; }
        public float ShadowPrimaryBias { get; set; }
        public float ShadowSecondaryBias { get; set; }
    }
}
