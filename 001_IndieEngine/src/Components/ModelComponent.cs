/*
 * Attaches a mesh model to a game object, keeps a lighting-system SceneObject in step with the
 * object's PosRotScale transform, and can also draw the model itself through one shared custom
 * effect. Construction finds or creates the PosRotScale component, loads the model through
 * setModel and submits the SceneObject, and each PreUpdate applies a model queued by SetNewModel
 * and copies the current world matrix. For skinned content, setting IsAnimated builds three
 * animation players over the clip named AnimationSet0, addAnimation names frame ranges in it, and
 * blendToAnimation starts or cross-fades them. Update then advances the players and fills
 * bonesAnimations through prepareBones, which draw uploads. Static loadContent must load the
 * shared effect before any model is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using SynapseGaming.LightingSystem.Rendering;
using SgMotion.Controllers;

namespace IndieEngine.Components
{
    public class ModelComponent : GameObjectComponent
    {
        /// <summary>
        /// Fixed length of the static point-light arrays below, which draw uploads whole to the
        /// effect for every mesh.
        /// </summary>
        public const int MaxPointLights = 4;
        private Model model = null;
        public static GameObject box = new GameObject();
        public Model Model
        {
            get { return model; }
        }

        public void SetParentTransform(Matrix parentTransform)
        {
            this.parentTransform = parentTransform;
            this.isParentTransformSet = true;
        }

        public void RemoveParentTransform()
        {
            this.isParentTransformSet = false;
        }

        /// <summary>
        /// Applied after the local transform in CopyPosRotScaleToSceneObject, but only while
        /// isParentTransformSet is true; RemoveParentTransform keeps the old matrix and only clears
        /// the flag.
        /// </summary>
        Matrix parentTransform;
        private PosRotScaleComponent posRotScaleComponent = null;
        private bool isParentTransformSet = false;


        /// <summary>
        /// Model queued by SetNewModel; PreUpdate swaps it in at the start of the next frame and
        /// then clears it.
        /// </summary>
        private Model newModel;

        private SceneObject sceneObject;
        /// <summary>
        /// The model as the scene renders it, placed at the component's world matrix.
        /// </summary>
        public SceneObject SceneObject { get { return sceneObject; } }

        /// <summary>
        /// When true, draw keeps rendering the model even after its position projects far outside
        /// the viewport.
        /// </summary>
        public bool DoNotCheckBoundaries = false;

        public static bool displayChanged = false;

        private Matrix modelTransform;

        /// <summary>
        /// Shared by every instance: whatever the game writes here is uploaded by each draw call,
        /// so all models see the same four point lights.
        /// </summary>
        public static Vector4[] PointLightsPositions = new Vector4[MaxPointLights];
        public static float[] PointLightsRanges = new float[MaxPointLights];
        public static Vector4[] PointLightsColors = new Vector4[MaxPointLights];
        public static bool[] PointLightsEnabled = new bool[MaxPointLights];
        private EffectParameter pxShadowMap;
        static Effect mainEffect;


        /// <summary>
        /// One buffer shared by all instances; setModel grows it for a model with more bones.
        /// </summary>
        private static Matrix[] absoluteBoneTransforms = new Matrix[50];

        /// <summary>
        /// Order matters: the PosRotScale component must exist before AddModelToScene reads its
        /// transform, and setModel must run first so the SceneObject gets the loaded model.
        /// </summary>
        public ModelComponent(GameObject owner, Model model)
            : base(owner)
        {
            CreatePosRotScaleComponent();
            setModel(model);
            AddModelToScene();
        }

        /// <summary>
        /// A skinned model, animated by its controllers; entry 0 plays the whole skeleton.
        /// </summary>
        public ModelComponent(GameObject owner, SgMotion.SkinnedModel animatedModel)
            : base(owner)
        {
            // This path does not call setModel, so the model field, textures and effect handles
            // are not set here.
            CreatePosRotScaleComponent();
            this.animatedModel = animatedModel;
            animationControllers.Add(new AnimationController(animatedModel.SkeletonBones));
            AddModelToScene();
        }

        private SgMotion.SkinnedModel animatedModel;
        public SgMotion.SkinnedModel AnimatedModel { get { return animatedModel; } }

        /// <summary>
        /// Each controller is advanced in Update with identity as its root transform.
        /// </summary>
        private List<AnimationController> animationControllers = new List<AnimationController>();
        public List<AnimationController> AnimationControllers { get { return animationControllers; } }

        /// <summary>
        /// If the game object does not have the PosRotScale component,
        /// then automatically create it.
        /// </summary>
        private void CreatePosRotScaleComponent()
        {
            posRotScaleComponent = owner.FindComponentByType<PosRotScaleComponent>();
            if (posRotScaleComponent == null)
            {
                posRotScaleComponent = new PosRotScaleComponent(owner);
            }
        }

        /// <summary>
        /// Only queues the model; it is not loaded or submitted until the next PreUpdate.
        /// </summary>
        public void SetNewModel(Model model)
        {
            this.newModel = model;
        }

        /// <summary>
        /// Add the model to the game scene
        /// </summary>
        protected void AddModelToScene()
        {
            // The SceneObject is created once and reused, so swapping models only replaces its
            // Model before it is submitted again.
            if (sceneObject == null)
                sceneObject = new SceneObject(model);
            sceneObject.Model = model;
            CopyPosRotScaleToSceneObject();
            GraphicsModule.Get.SceneInterface.ObjectManager.Submit(sceneObject);
        }

        public void CopyPosRotScaleToSceneObject()
        {
            // XNA uses row vectors, so matrix * parentTransform applies the local PosRotScale
            // transform first and the parent's after it.
            Matrix matrix = posRotScaleComponent.GetTransform();
            if (isParentTransformSet)
            {
                matrix = matrix * parentTransform;
            }
            sceneObject.World = matrix;
        }

        public override void PreUpdate()
        {
            // The queued model is swapped in before the world matrix is copied, so the new model
            // is placed in the same frame.
            if (newModel != null)
            {
                setModel(newModel);
                AddModelToScene();
                newModel = null;
            }

            // Runs every frame, so changes to the PosRotScale component reach the scene renderer
            // without further calls.
            CopyPosRotScaleToSceneObject();
        }

        /// <summary>
        /// Get the world position of a bone
        /// </summary>
        /// <param name="boneName">Name of the bone</param>
        /// <returns>Position in the world, transformations applied</returns>
        public Vector3 GetBonePosition(string boneName)
        {
            ModelBone bone = null;
            // The bone's absolute transform from the model's own bone hierarchy is applied to the
            // origin; an unknown name returns Vector3.Zero, the same result as a bone at the
            // origin.
            if (Model.Bones.TryGetValue(boneName, out bone))
            {
                Model.CopyAbsoluteBoneTransformsTo(absoluteBoneTransforms);
                return Vector3.Transform(Vector3.Zero, absoluteBoneTransforms[bone.Index]);
            }
            else
            {
                return Vector3.Zero;
            }
        }

        public override void Clear()
        {
            base.Clear();
            // Takes the SceneObject out of the lighting system's object manager so the removed
            // component stops being rendered there.
            GraphicsModule.Get.SceneInterface.ObjectManager.Remove(sceneObject);
        }

        public static void DrawModel(Model model, DrawParameters customDrawParameters)
        {
        }

        /// <summary>
        /// Controls the transparency of the model [0-1].
        /// Note, that if it does not equal 1, the model will use alpha blending.
        /// </summary>
        public float Transparency
        {
            get { return transparency; }
            // Only exactly 1 counts as opaque: 0.99 already switches draw to blending and drops
            // the model from the shadow-map pass.
            set { transparency = value; }
        }
        private float transparency = 1f;

        public virtual Vector3 Position
        {
            get
            {
                return posRotScaleComponent.Position;
            }
        }

        private Matrix transform = Matrix.Identity;


        public virtual void construct()
        {
            // Resets the extra transform and opacity to their defaults; the model and animation
            // state are left as they are.
            this.Transform = Matrix.Identity;
            transparency = 1f;
        }


        public static void loadContent()
        {
            // Must run before setModel, which replaces BasicEffect parts with this effect and
            // reads its parameters right away.
            mainEffect = IndieGame.Get.Content.Load<Effect>("Effects/MainEffect");
        }


        /// <summary>
        /// Optional per-bone matrices made by createAdditionalBonesTransforms; draw multiplies in
        /// the entry for each mesh's parent bone's parent, or identity while the array is null.
        /// </summary>
        protected Matrix[] bonesRotations;
        /// <summary>
        /// Skin matrices uploaded to the Bones parameter; allocated by setModel only once
        /// IsAnimated is true, and filled by prepareBones and copyPoseFromAnimation.
        /// </summary>
        protected Matrix[] bonesAnimations;
        protected Matrix[] bonesAnimationsCopy;
        private bool[] meshesNoDraw;
        private bool[] meshesNoLight;
        protected Texture[] textures;

        public virtual void setModel(Model model)
        {
            this.model = model;
            // The buffer is static and only ever grows: a model with 60 bones replaces the
            // 50-entry array, and later smaller models reuse the larger one.
            if (absoluteBoneTransforms.Length < model.Bones.Count)
                absoluteBoneTransforms = new Matrix[model.Bones.Count];
            textures = new Texture[model.Meshes.Count];
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                ModelMesh mesh = model.Meshes[i];
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // A BasicEffect part is switched to the shared mainEffect, and its texture is
                    // kept both per mesh and in part.Tag, because once converted the part no
                    // longer exposes the original texture.
                    if (part.Effect is BasicEffect)
                    {
                        BasicEffect bef = part.Effect as BasicEffect;
                        if (bef.Texture != null)
                            textures[i] = bef.Texture;
                        part.Effect = mainEffect;
                        part.Tag = bef.Texture;
                    }
                    // These handles are overwritten for every part, so they end up pointing at the
                    // parameters of the last part visited; for converted parts that is the shared
                    // mainEffect.
                    pTransparency = part.Effect.Parameters["Transparency"];
                    pTexture = part.Effect.Parameters["Texture"];
                    pDisableLightning = part.Effect.Parameters["DisableLightning"];
                    pBones = part.Effect.Parameters["Bones"];
                    pPointLightsPositions = part.Effect.Parameters["PointLightsPositions"];
                    pPointLightsColors = part.Effect.Parameters["PointLightsColors"];
                    pPointLightsRanges = part.Effect.Parameters["PointLightsRanges"];
                    pLight0Direction = part.Effect.Parameters["Light0Direction"];
                    pLight0Color = part.Effect.Parameters["Light0Color"];
                    pAmbientColor = part.Effect.Parameters["AmbientColor"];
                    pView = part.Effect.Parameters["View"];
                    pProjection = part.Effect.Parameters["Projection"];
                    pWorld = part.Effect.Parameters["World"];
                    pModelTransform = part.Effect.Parameters["ModelTransform"];
                    pLightView = part.Effect.Parameters["lightView"];
                    pLightProjection = part.Effect.Parameters["lightProjection"];
                    pxShadowMap = part.Effect.Parameters["xShadowMap"];
                }
            }
            // Reads part.Tag so that a second setModel on the same model, as the IsAnimated setter
            // performs, still finds the textures after the parts have been converted.
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                ModelMesh mesh = model.Meshes[i];
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    if (part.Tag is Texture)
                    {
                        textures[i] = part.Tag as Texture;
                    }

                }
            }


            // Skinning buffers exist only for animated models; the IsAnimated setter calls
            // setModel again after setting the flag, so they are created then.
            if (IsAnimated)
            {
                bonesAnimations = new Matrix[model.Bones.Count];
                bonesAnimationsCopy = new Matrix[model.Bones.Count];
            }

            meshesNoDraw = new bool[model.Bones.Count];
            meshesNoLight = new bool[model.Bones.Count];
            bool hasNoDraw = false;
            bool hasNoLight = false;
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                meshesNoDraw[i] = meshesNoLight[i] = false;
                ModelMesh mesh = model.Meshes[i];
                // Meshes whose parent bone's parent has a COL, OUT or NAV prefix are never drawn,
                // and a NO_LIGHT marker in either bone name renders the mesh unlit.
                if (mesh.ParentBone.Parent.Name.StartsWith("COL") ||
                    mesh.ParentBone.Parent.Name.StartsWith("OUT") ||
                    mesh.ParentBone.Parent.Name.StartsWith("NAV"))
                {
                    meshesNoDraw[i] = true;
                    hasNoDraw = true;
                }
                if (mesh.ParentBone.Parent.Name.IndexOf("NO_LIGHT") != -1 || mesh.ParentBone.Name.IndexOf("NO_LIGHT") != -1)
                {
                    meshesNoLight[i] = true;
                    hasNoLight = true;
                }
            }
            // A null array means no mesh is flagged, which lets draw skip the lookup.
            if (!hasNoDraw)
                meshesNoDraw = null;
            if (!hasNoLight)
                meshesNoLight = null;
        }

        public void createAdditionalBonesTransforms()
        {
            // Starts every bone at identity so a caller can change only the bones it needs.
            bonesRotations = new Matrix[model.Bones.Count];
            for (int i = 0; i < bonesRotations.Length; i++)
            {
                bonesRotations[i] = Matrix.Identity;
            }
        }

        public Matrix Transform
        {
            get { return transform; }
            set { transform = value; }
        }

        public override void Update(TimeSpan timeSpan)
        {
            float timeDiff = timeSpan.TotalSecondsF();
            // Controllers advance with the unscaled frame time, independent of animationSpeed.
            foreach (AnimationController controller in animationControllers)
                controller.Update(timeSpan, Matrix.Identity);
            if (IsAnimated)
            {
                // Once the fade has run longer than blendTime, the players swap so the target
                // animation becomes the main one and blending stops; the old main player becomes
                // the spare for the next blend.
                if (doBlending)
                {
                    blendDone += timeDiff;
                    if (blendDone > blendTime)
                    {
                        blendDone = blendTime;
                        AnimationPlayer temp = animationPlayer;
                        animationPlayer = blendAnimationPlayer;
                        blendAnimationPlayer = temp;
                        blendDone = 0;
                        doBlending = false;
                    }
                }
                float diff = timeDiff * animationSpeed;
                // At speed 2 a 16 ms frame advances the clip by 32 ms.
                animationPlayer.Update(TimeSpan.FromTicks((long)(diff * TimeSpan.TicksPerSecond)), true, Matrix.Identity);
                // During a fade both players advance by the same scaled time, so the outgoing and
                // incoming poses stay in step.
                if (doBlending)
                {
                    blendAnimationPlayer.Update(TimeSpan.FromTicks((long)(diff * TimeSpan.TicksPerSecond)), true, Matrix.Identity);
                }

                // Turns the players' current poses into bonesAnimations for the next draw.
                prepareBones();
            }
        }


        public virtual void draw(DrawParameters drawParameters)
        {
            // Non-opaque models cast no shadow, because the whole shadow-map pass is skipped for
            // them.
            if (drawParameters.isRenderingShadowMap && transparency != 1)
                return;
            Viewport viewport = GraphicsModule.Get.GraphicsDevice.Viewport;
            // Position is projected with an identity world matrix, and a point more than 600
            // pixels beyond any viewport edge culls the whole model; models exactly at the origin
            // or with DoNotCheckBoundaries set are never culled here. In a 1280-wide viewport an X
            // of 1900 is culled and 1850 is not.
            Vector3 screenPosition = viewport.Project(Position, drawParameters.projectionMatrix, drawParameters.viewMatrix, Matrix.Identity);
            float border = 600;

            if (screenPosition.X < -border ||
                screenPosition.X > viewport.Width + border ||
                screenPosition.Y < -border ||
                screenPosition.Y > viewport.Height + border)
            {
                // off screen
                if (Position != Vector3.Zero)
                    if (!DoNotCheckBoundaries)
                        return;
            }
            // Blended drawing reads depth without writing it, so transparent models do not hide
            // what is drawn behind them afterwards; opaque drawing restores the default depth
            // state.
            if (drawParameters.transparencyMode == DrawParameters.TransparencyMode.Blend ||
                EnableTransparency ||
                transparency != 1)
            {
                if (drawParameters.transparencyMode == DrawParameters.TransparencyMode.Additive)
                {
                    GraphicsModule.Get.GraphicsDevice.BlendState = BlendState.Additive;
                }
                else
                {
                    GraphicsModule.Get.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                }
                GraphicsModule.Get.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            }
            else
            {
                GraphicsModule.Get.GraphicsDevice.BlendState = BlendState.Opaque;
                GraphicsModule.Get.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
            // Back faces are drawn too, for every model.
            GraphicsModule.Get.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                if (meshesNoDraw != null && meshesNoDraw[i])
                    continue;
                ModelMesh mesh = model.Meshes[i];
                // Lighting is off for the mesh when the pass disables it or the mesh carries the
                // NO_LIGHT flag; the flag is uploaded only for unanimated models.
                bool disableLightning =
                    (!drawParameters.lightningEnabled) ||
                    (meshesNoLight != null && meshesNoLight[i]);
                Matrix modelTransform = Matrix.Identity;
                foreach (Effect effect in mesh.Effects)
                {
                    Effect actualEffect = effect;

                    // Parameters are set through the handles cached in setModel, so each mesh must
                    // set them all before its own Draw call.
                    if (animationPlayer != null)
                    {
                        pBones.SetValue(bonesAnimations);
                        pLightView.SetValue(drawParameters.lightViewMatrix);
                        pLightProjection.SetValue(drawParameters.lightProjectionMatrix);
                        if (!drawParameters.isRenderingShadowMap)
                            pTransparency.SetValue(this.transparency);
                        modelTransform = posRotScaleComponent.GetTransform();
                    }
                    else
                    {
                        modelTransform = posRotScaleComponent.GetTransform();
                        if (!drawParameters.isRenderingShadowMap)
                            pTransparency.SetValue(this.transparency);
                    }
                    if (drawParameters.isRenderingShadowMap)
                    {
                        pLightView.SetValue(drawParameters.lightViewMatrix);
                        pLightProjection.SetValue(drawParameters.lightProjectionMatrix);
                        actualEffect.CurrentTechnique = actualEffect.Techniques["ShadowMap"];
                    }
                    else
                    {
                        actualEffect.CurrentTechnique = actualEffect.Techniques["SkinnedModelTechnique"];
                        pxShadowMap.SetValue(drawParameters.shadowMap);
                    }
                    // Unanimated models always set the mesh's texture; animated ones set it only
                    // when the first mesh had a texture.
                    if (animationPlayer == null)
                    {
                        pTexture.SetValue(textures[i]);
                        pDisableLightning.SetValue(disableLightning);
                    }
                    else
                    {
                        if (textures[0] != null)
                            pTexture.SetValue(textures[i]);
                    }

                    pPointLightsPositions.SetValue(PointLightsPositions);
                    pPointLightsColors.SetValue(PointLightsColors);
                    pPointLightsRanges.SetValue(PointLightsRanges);




                    pLight0Color.SetValue(drawParameters.diffuseColor);
                    pAmbientColor.SetValue(drawParameters.ambientColor);
                    pLight0Direction.SetValue(drawParameters.lightDirection);
                    pView.SetValue(drawParameters.viewMatrix);
                    pProjection.SetValue(drawParameters.projectionMatrix);
                    Matrix boneRotation = Matrix.Identity;
                    if (bonesRotations != null)
                    {
                        boneRotation = bonesRotations[mesh.ParentBone.Parent.Index];
                    }

                    // Row-vector order: the per-bone rotation is applied first, then Transform,
                    // then the PosRotScale matrix.
                    pModelTransform.SetValue(boneRotation * this.Transform * modelTransform);
                    // World holds the absolute transform of the mesh's parent bone's parent,
                    // recomputed from the bone hierarchy for every effect.
                    model.CopyAbsoluteBoneTransformsTo(absoluteBoneTransforms);
                    pWorld.SetValue(absoluteBoneTransforms[mesh.ParentBone.Parent.Index]);
                }
                mesh.Draw();
            }
        }



        /// <summary>
        /// Main player; after a blend completes it is swapped with blendAnimationPlayer.
        /// </summary>
        AnimationPlayer animationPlayer;
        AnimationPlayer blendAnimationPlayer;
        /// <summary>
        /// Used only by copyPoseFromAnimation to sample a pose without disturbing the playing
        /// animations.
        /// </summary>
        AnimationPlayer copyPoseAnimationPlayer;
        private SkinningData skinningData;
        /// <summary>
        /// Named keyframe ranges inside the single AnimationSet0 clip, filled by addAnimation.
        /// </summary>
        private Dictionary<string, Animation> animations;

        public enum RenderOptionState { Unknown, Enabled, Disabled };
        public static RenderOptionState[] renderOptionState = new RenderOptionState[3];
        public bool IsAnimationFinished
        {
            // While a fade is running, both the main and the incoming player must have finished.
            get { return animationPlayer.IsFinished && (!doBlending || blendAnimationPlayer.IsFinished); }
        }

        
        private bool isAnimated;
        public bool IsAnimated
        {
            get { return isAnimated; }
            set
            {
                // Any assignment, true or false, rebuilds the players and clears every named
                // animation, and it needs a model whose Tag is SkinningData; otherwise it throws.
                isAnimated = value;
                animations = new Dictionary<string, Animation>();
                skinningData = model.Tag as SkinningData;
                if (skinningData == null)
                    throw new InvalidOperationException("This model does not contain a SkinningData tag.");

                animationPlayer = new AnimationPlayer(skinningData);
                blendAnimationPlayer = new AnimationPlayer(skinningData);
                copyPoseAnimationPlayer = new AnimationPlayer(skinningData);
                SkinnedModel.AnimationClip clip = skinningData.AnimationClips["AnimationSet0"];
                clip.moveToStructs();
                TimeSpan max = new TimeSpan();
                // Keyframe times are made non-decreasing: any time earlier than the one before it
                // is raised to that time, so 0, 40, 20, 80 ms becomes 0, 40, 40, 80 ms.
                for (int i = 0; i < clip.KeyframesStructs.Count; i++)
                {
                    if (clip.KeyframesStructs[i].Time < max)
                    {
                        KeyframeStruct kf = clip.KeyframesStructs[i];
                        kf = new KeyframeStruct(new Keyframe(kf.Bone, max, kf.Transform));
                        clip.KeyframesStructs[i] = kf;
                    }
                    max = clip.KeyframesStructs[i].Time;
                }
                // All three players start non-looped on the range from frame 0 to frame 1, so each
                // has a pose before any named animation runs.
                animationPlayer.StartClip(clip,
                    animationPlayer.findStartKeyframe(clip, frameToTimeSpan(0)),
                    animationPlayer.findEndKeyframe(clip, frameToTimeSpan(1)),
                    false);

                blendAnimationPlayer.StartClip(clip,
                    animationPlayer.findStartKeyframe(clip, frameToTimeSpan(0)),
                    animationPlayer.findEndKeyframe(clip, frameToTimeSpan(1)),
                    false);
                copyPoseAnimationPlayer.StartClip(clip,
                    animationPlayer.findStartKeyframe(clip, frameToTimeSpan(0)),
                    animationPlayer.findEndKeyframe(clip, frameToTimeSpan(1)),
                    false);
                // Called again now that IsAnimated is set, so the skinning buffers get allocated.
                setModel(model);
            }
        }

        public TimeSpan frameToTimeSpan(int frame)
        {
            // 25 frames per second, 40 ms each: frame 30 gives 1 s plus 5 * 40 ms, or 1.2 s.
            return new TimeSpan(0, 0, 0, frame / 25, (frame % 25) * 40);
        }

        public void addAnimation(string name, int startFrame, int endFrame)
        {
            // Widens the range by 1 ms on each side before the keyframe search, so frames 25 to 50
            // become 999 ms to 2001 ms.
            addAnimation(name, frameToTimeSpan(startFrame) - new TimeSpan(0, 0, 0, 0, 1), frameToTimeSpan(endFrame) + new TimeSpan(0, 0, 0, 0, 1));
        }

        public void addAnimation(string name, TimeSpan begin, TimeSpan end)
        {
            Animation ani = new Animation();
            // Stores keyframe indices found in AnimationSet0, not times; adding a name that
            // already exists makes Dictionary.Add throw.
            ani.begin = animationPlayer.findStartKeyframe(skinningData.AnimationClips["AnimationSet0"], begin);
            ani.end = animationPlayer.findEndKeyframe(skinningData.AnimationClips["AnimationSet0"], end);
            animations.Add(name, ani);
        }

        private struct Animation
        {
            public int begin;
            public int end;
        }

        string currentAnimation;

        public string CurrentAnimation
        {
            get { return currentAnimation; }
            set { currentAnimation = value; }
        }

        /// <summary>
        /// Copies a pose from an animation
        /// </summary>
        /// <param name="name"></param>
        public void copyPoseFromAnimation(string name)
        {
            // Needs a name registered with addAnimation and the skinning buffers from IsAnimated;
            // the 1 ms step produces a pose, and only the bones that pose moved overwrite
            // bonesAnimations.
            copyPoseAnimationPlayer.StartClip(skinningData.AnimationClips["AnimationSet0"],
                animations[name].begin,
                animations[name].end,
                true);
            copyPoseAnimationPlayer.Update(new TimeSpan(0, 0, 0, 0, 1), true, Matrix.Identity);
            Matrix[] transforms = copyPoseAnimationPlayer.GetSkinTransforms();
            bool[] moved = copyPoseAnimationPlayer.WasBoneTransformed();
            for (int i = 0; i < transforms.Length; i++)
            {
                if (moved[i])
                    bonesAnimations[i] = transforms[i];
            }
        }

        public void blendToAnimation(string name, float time, bool looped)
        {
            // A request for the looped animation that is already playing is ignored, so calling
            // this every frame does not restart it.
            if (looped && currentAnimation != null && name != null)
                if (currentAnimation.Equals(name))
                    return;
            if (looped && currentAnimation == null && name == null)
            return;
            SkinnedModel.AnimationClip clip = skinningData.AnimationClips["AnimationSet0"];
            // The first animation starts at once; later ones blend from the one playing.
            string previousAnimation = currentAnimation;
            currentAnimation = name;
            if (previousAnimation == null)
            {
                animationPlayer.StartClip(clip,
                        animations[name].begin,
                        animations[name].end,
                        looped);
            }
            else
            {
                blendAnimationPlayer.StartClip(clip,
                        animations[name].begin,
                        animations[name].end,
                        looped);
                // A zero-length step gives the incoming player a pose before the first blended
                // frame.
                blendAnimationPlayer.Update(new TimeSpan(), true, Matrix.Identity);
                doBlending = true;
            }
            // Every call restarts the fade from 0, including a call made while an earlier fade is
            // still running.
            blendDone = 0;
            blendTime = time;
        }

        public void prepareBones()
        {
            // Does nothing until IsAnimated has created the players.
            if (animationPlayer != null)
            {
                Matrix[] transforms = animationPlayer.GetSkinTransforms();
                bool[] moved = animationPlayer.WasBoneTransformed();
                if (doBlending)
                {
                    Matrix[] blendTransforms = blendAnimationPlayer.GetSkinTransforms();
                    bool[] blendMoved = blendAnimationPlayer.WasBoneTransformed();
                    // Weight of the incoming animation: with blendTime 0.5 s and 0.2 s done, each
                    // bone is 40% of the way to the new pose.
                    float blend = blendDone / blendTime;
                    for (int i = 0; i < transforms.Length; i++)
                    {
                        // A bone moved by only one of the players takes that player's transform
                        // fully, and bones moved by neither keep their last value.
                        if (moved[i] || blendMoved[i])
                        {
                            float boneBlend = blend;
                            if (!moved[i])
                                boneBlend = 1;
                            if (!blendMoved[i])
                                boneBlend = 0;
                            bonesAnimations[i] = Matrix.Lerp(transforms[i], blendTransforms[i], boneBlend);
                        }
                    }
                    // Moved flags are cleared after each use, so the next frame reports only the
                    // bones the players touch again.
                    blendAnimationPlayer.resetWasBoneTransformed();
                }
                else
                {
                    // Without a fade, the main player's transforms are copied for every bone,
                    // moved or not.
                    for (int i = 0; i < transforms.Length; i++)
                    {
                        bonesAnimations[i] = transforms[i];
                    }
                }
                animationPlayer.resetWasBoneTransformed();
            }
        }

        /// <summary>
        /// True while blendAnimationPlayer fades in over the main player; set by blendToAnimation
        /// and cleared in Update.
        /// </summary>
        bool doBlending = false;

        float blendTime;
        float blendDone;

        private EffectParameter pBones;
        private EffectParameter pTexture;
        private EffectParameter pDisableLightning;
        private EffectParameter pPointLightsPositions;
        private EffectParameter pPointLightsColors;
        private EffectParameter pPointLightsRanges;
        private EffectParameter pLight0Direction;
        private EffectParameter pLight0Color;
        private EffectParameter pAmbientColor;
        private EffectParameter pView;
        private EffectParameter pProjection;
        private EffectParameter pWorld;
        private EffectParameter pModelTransform;
        private EffectParameter pLightView;
        private EffectParameter pLightProjection;
        private EffectParameter pTransparency;
        /// <summary>
        /// Multiplies the frame time given to the animation players; controllers are not affected.
        /// </summary>
        protected float animationSpeed = 1f;
        private bool enableTransparency = false;
        public bool EnableTransparency
        {
            get { return enableTransparency; }
            set { enableTransparency = value; }
        }

        public Vector3 getBonePosition(string boneName)
        {
            ModelBone bone = null;
            // Same lookup as GetBonePosition: the bone origin through its absolute bone transform,
            // or Vector3.Zero for an unknown name.
            if (model.Bones.TryGetValue(boneName, out bone))
            {
                model.CopyAbsoluteBoneTransformsTo(absoluteBoneTransforms);
                return Vector3.Transform(Vector3.Zero, absoluteBoneTransforms[bone.Index]);
            }
            else
            {
                return Vector3.Zero;
            }
        }
    }
}
