/*
 * Builds the box-cover scene entirely in the constructor. It loads a static level model and two
 * skinned characters, and poses each character with an animation clip. It then tunes the bloom
 * post-process and assembles a light rig with an ambient light and a shadow-casting directional
 * light. Finally it creates and activates a camera, submits the rig to the scene's light manager
 * and loads the scene environment. All of this goes through the TheGame and GraphicsModule
 * singletons, so their content manager and graphics state must exist before the constructor runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IndieEngine;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Lights.Pointlights;
using SynapseGaming.LightingSystem.Materials;
using SynapseGaming.LightingSystem.Primitives;
using SynapseGaming.LightingSystem.Shadows;
using IndieEngine.SceneEditor;
using IndieEngine.Components;
using SgMotion;

namespace GameSample
{
    class BoxCoverGameObject : GameObject
    {
        /// <summary>
        /// Loads nothing; every asset of this scene is loaded inside the constructor instead.
        /// </summary>
        public static void LoadContent()
        {
        }

        public BoxCoverGameObject()
        {
            // Load level model
            GameObject level = new GameObject();
            ModelComponent levelModel = new ModelComponent(level, TheGame.Get.Content.Load<Model>("Level/level_boxcover"));

            GameObject girl = new GameObject();
            // Loaded as SkinnedModel rather than Model so the component exposes
            // AnimationControllers and AnimatedModel.AnimationClips, which are used two lines
            // below.
            ModelComponent girlAnimModel = new ModelComponent(girl, TheGame.Get.Content.Load<SkinnedModel>("Characters/girl"));
            // The y offset of -0.3 lowers her; the guy below uses the same height and stands 0.6
            // units along negative x beside her.
            girl.FindComponentByType<PosRotScaleComponent>().Position = new Vector3(0, -0.3f, 0);
            // A cross-fade of TimeSpan.Zero switches controller 0 straight to the "sit" clip with
            // no blending period.
            girlAnimModel.AnimationControllers[0].CrossFade(girlAnimModel.AnimatedModel.AnimationClips["sit"], TimeSpan.Zero);

            GameObject guy = new GameObject();
            ModelComponent guyAnimModel = new ModelComponent(guy, TheGame.Get.Content.Load<SkinnedModel>("Characters/guy/guy"));
            guy.FindComponentByType<PosRotScaleComponent>().Position = new Vector3(-0.6f, -0.3f, 0);
            guyAnimModel.AnimationControllers[0].CrossFade(guyAnimModel.AnimatedModel.AnimationClips["tpose"], TimeSpan.Zero);
            // Change Image Effects
            GraphicsModule.Get.bloom.Settings.BaseIntensity = 1f;
            GraphicsModule.Get.bloom.Settings.BaseSaturation = 1.02f;
            GraphicsModule.Get.bloom.Settings.BloomIntensity = 0.47f;
            GraphicsModule.Get.bloom.Settings.BloomSaturation = 1;
            GraphicsModule.Get.bloom.Settings.BlurAmount = 1.67f;
            GraphicsModule.Get.bloom.Settings.BloomThreshold = 0.34f;

            // Light Rigs must contain light groups to hold lights.

            // This group will hold the level's lights.
            LightRig lightRig = new LightRig();
            // One group holds both lights below; a rig only carries lights through its groups.
            LightGroup lightGroupOne = new LightGroup();

            // Set the ambient light so you can actually see stuff.
            AmbientLight ambientLight = new AmbientLight();
            ambientLight.Enabled = true;
            ambientLight.DiffuseColor = new Vector3(0.97f, 0.89f, 0.89f);
            ambientLight.Intensity = 0.57f;

            // The directional light will cast the shadow in the level.
            DirectionalLight sun = new DirectionalLight();
            sun.Enabled = true;
            sun.DiffuseColor = new Vector3(0.95f, 0.89f, 0.89f);
            sun.Intensity = 0.4f;
            sun.Direction = new Vector3(-0.1f, -0.5f, -0.52f);
            sun.ShadowType = ShadowType.AllObjects;
            sun.ShadowQuality = 2;
            sun.ShadowPrimaryBias = 1;
            sun.ShadowSecondaryBias = 0.02f;

            // Register lights with the group.
            lightGroupOne.Add(ambientLight);
            lightGroupOne.Add(sun);

            // Register the light group with the light rig.
            lightRig.LightGroups.Add(lightGroupOne);
            // Committed only after the group is added, so the rig submitted further down contains
            // both lights.
            lightRig.CommitChanges();

            // Setup the camera.

            Camera camera = new Camera();
            // The camera is activated before its transform is set; the same instance is passed, so
            // the position and rotation set next still apply to the active view.
            GraphicsModule.Get.SetActiveCamera(camera);
            camera.PosRotScaleComponent.Position = new Vector3(1.86f, 1.69f, 2.24f);
            camera.PosRotScaleComponent.Rotation = new Vector3(0.88f, -0.24f, 0.00f);

            // Submit the LightingRig
            ((ISubmit<ILightRig>)GraphicsModule.Get.SceneInterface.LightManager).Submit(lightRig);

            // Load the Scene Environment
            GraphicsModule.Get.SceneEnvironment = TheGame.Get.Content.Load<SceneEnvironment>("Level/Boxcover_environment");
        }

        public static void initializeCover()
        {
            // The new instance is not kept; the useful work is the constructor's effect on the
            // game and graphics singletons.
            new BoxCoverGameObject();
        }
    }
}
