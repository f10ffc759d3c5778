/*
 * Owns the game's named particle effects and files each one into one of eight draw layers. It
 * splits their work between the main thread and a background worker that the constructor starts.
 * The main thread queues triggers with TriggerParticle, then calls PrepareParticlesForDrawing,
 * which fires the queued triggers and raises a volatile flag. The worker sees the flag, updates
 * every layer, prepares the renderer for the next frame and clears the flag. Draw waits for the
 * flag to clear before rendering a layer, so each frame must call PrepareParticlesForDrawing
 * before any Draw.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IndieEngine;
using Microsoft.Xna.Framework;
using ProjectMercury;
using ProjectMercury.Emitters;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Renderers;
using Microsoft.Xna.Framework.Content;

namespace GameSample
{
    public class TheParticleManager : ParticleEffectManager
    {
        /// <summary>
        /// Effects are stored by registration name. Names must be unique because Dictionary.Add
        /// throws on a repeat, and every triggered name must be one of them.
        /// </summary>
        private Dictionary<string, ParticleEffect> particleEffects = new Dictionary<string, ParticleEffect>();
        private Dictionary<string, ParticleEffect> developmentParticleEffects;

        /// <summary>
        /// Pending triggers are kept as two parallel lists: the effect named queue[i] is fired at
        /// queueWorld[i].
        /// </summary>
        private List<string> queue = new List<string>(100);
        private List<Vector3> queueWorld = new List<Vector3>(100);

        private int developmentCurrentParticle = 0;

        /// <summary>
        /// Indexed by DrawLayer value, with one list per layer, and filled by CreateParticleEffect.
        /// </summary>
        protected List<List<ParticleEffect>> particleEffectsByLayer = new List<List<ParticleEffect>>();

        /// <summary>
        /// True from PrepareParticlesForDrawing until the worker finishes the frame; volatile so
        /// each thread sees the other's writes.
        /// </summary>
        private volatile bool preparingParticlesForDrawing = false;
        Thread thread;

        /// <summary>
        /// Values index particleEffectsByLayer and are stored on emitters; NumLayers is the layer
        /// count, not a layer.
        /// </summary>
        public enum DrawLayer
        {
            AfterBackgrounds    = 0,
            AfterBoss           = 1,
            AfterNeutrals       = 2,
            BeforePlayer        = 3,
            AfterPlayer         = 4,
            AfterLevel          = 5,
            AfterMenu           = 6,
            Distortion          = 7,
            NumLayers = 8
        }

        public TheParticleManager()
            : base(new BillboardRenderer())
        {
            // These lists must exist before any effect is registered below.
            for (int i = 0; i < (int)DrawLayer.NumLayers; i++)
            {
                particleEffectsByLayer.Add(new List<ParticleEffect>());
            }
            CreateParticleEffect("CampFire", "Particles/EffectLibrary/CampFire");
            CreateParticleEffect("AirWave", "Particles/EffectLibrary/AirWave", (int)DrawLayer.Distortion);
            CreateParticleEffect("CampFireTorch", "Particles/EffectLibrary/CampFireTorch");
            CreateParticleEffect("AirWaveTorch", "Particles/EffectLibrary/AirWaveTorch", (int)DrawLayer.Distortion);
            CreateParticleEffect("Fireball", "Particles/EffectLibrary/Fireball");
            CreateParticleEffect("FireballLeft", "Particles/EffectLibrary/FireballLeft");
            CreateParticleEffect("FireballRight", "Particles/EffectLibrary/FireballRight");
            CreateParticleEffect("FireballDown", "Particles/EffectLibrary/FireballDown");
            CreateParticleEffect("FireballAir", "Particles/EffectLibrary/FireballAir", (int)DrawLayer.Distortion);
            CreateParticleEffect("Dust", "Particles/EffectLibrary/Dust");

            thread = new Thread(new ThreadStart(PrepareParticlesForDrawingThreaded));
            thread.Start();
        }

        private ParticleEffect CreateParticleEffect(string name, string path)
        {
            return CreateParticleEffect(name, path, (int)DrawLayer.BeforePlayer);
        }

        /// <summary>
        /// Loads the effect and rewrites each emitter so its texture name carries the
        /// Particles/Textures/ prefix exactly once, so Smoke becomes Particles/Textures/Smoke. It
        /// tags each emitter with the effect name and layer, then registers the effect with the
        /// base collection, its layer list and the name lookup.
        /// </summary>
        private ParticleEffect CreateParticleEffect(string name, string path, int drawLayer)
        {
            ParticleEffect p = TheGame.Get.Content.Load<ParticleEffect>(path);
            
            foreach (Emitter emitter in p)
            {
                if (!emitter.ParticleTextureAssetName.StartsWith("Particles/Textures/"))
                    emitter.ParticleTextureAssetName = "Particles/Textures/" + emitter.ParticleTextureAssetName;
                emitter.Name = name;
                emitter.DrawLayer = drawLayer;
            }
            this.Add(p);

            particleEffectsByLayer[drawLayer].Add(p);
            particleEffects.Add(name, p);

            return p;
        }

        public void Initialise()
        {
            foreach (ParticleEffect effect in this)
            {
                effect.Initialise();
            }
        }

        public void LoadContent()
        {
            // The renderer loads its own content before the effects load theirs.
            base.Renderer.LoadContent(TheGame.Get.Content);

            foreach (ParticleEffect p in this)
            {
                p.LoadContent(TheGame.Get.Content);
            }
        }

        public void TriggerParticle(string particleEffectName, Vector3 position)
        {
            queue.Add(particleEffectName);
            queueWorld.Add(position);
        }

        /// <summary>
        /// Updates only the effects filed under drawLayer.
        /// </summary>
        public override void Update(float deltaSeconds, bool multithreaded, int drawLayer)
        {
            for (int i = 0; i < particleEffectsByLayer[drawLayer].Count; i++)
            {
                particleEffectsByLayer[drawLayer][i].Update(deltaSeconds, drawLayer);
            }
        }        

        public void Draw(int layer)
        {
            Profiler.start("OoziParticleManager.Draw()");
            Profiler.start("OoziParticleManager.Draw.WaitingForParticles()");
            // Spins until the worker clears the flag, so rendering never reads particle data that
            // the worker is still preparing.
            while (preparingParticlesForDrawing)
            {
                if (PlatformModule.IsPC)
                {
                    Thread.Sleep(0);
                }
            }
            Profiler.end("OoziParticleManager.Draw.WaitingForParticles()");

            ((BillboardRenderer)base.Renderer).CurrentDrawLayer = layer;

            for (int i = 0; i < particleEffectsByLayer[layer].Count; i++)
            {
                base.Renderer.RenderEffect(particleEffectsByLayer[layer][i], false);
            }

            // Leaves the device in non-premultiplied blending for whatever is drawn next.
            GraphicsModule.Get.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            Profiler.end("OoziParticleManager.Draw()");
        }

        private void UpdateParticleDevelopment()
        {
        }

        public void TerminateAll()
        {
            foreach (ParticleEffect p in this)
            {
                p.Terminate();
            }

            // Pending triggers are dropped as well, so none of them fire after the reset.
            queue.Clear();
            queueWorld.Clear();
        }

        public void PrepareParticlesForDrawing()
        {
            Profiler.start("ParticleManager.TriggerParticle");
            // Runs on the caller's thread while the worker is idle; a name that was never
            // registered throws KeyNotFoundException.
            for (int i=0;i<queue.Count;i++)
            {
                particleEffects[queue[i]].Trigger(queueWorld[i]);
            }
            queue.Clear();
            queueWorld.Clear();
            Profiler.end("ParticleManager.TriggerParticle");
            // Raised last, so the worker starts only after the queue has been emptied.
            preparingParticlesForDrawing = true;
        }

        private void PrepareParticlesForDrawingThreaded()
        {
            // Pins the worker to hardware thread 3.
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });
            // Polls the flag until the game finishes; each time the flag is raised, the worker
            // does one frame of work.
            while (!TheGame.Get.finished)
            {
                if (preparingParticlesForDrawing)
                {
                    // While the game is paused, only the AfterMenu layer below keeps moving.
                    if (!TheGame.Get.IsPaused)
                    {
                        TheGame.Get.ParticleManager.Update(TheGame.Get.gameTime.ElapsedGameTime.TotalSecondsF(), false, 0);
                        TheGame.Get.ParticleManager.Update(TheGame.Get.gameTime.ElapsedGameTime.TotalSecondsF(), false, 1);
                        TheGame.Get.ParticleManager.Update(TheGame.Get.gameTime.ElapsedGameTime.TotalSecondsF(), false, 2);
                        TheGame.Get.ParticleManager.Update(TheGame.Get.gameTime.ElapsedGameTime.TotalSecondsF(), false, 3);
                        TheGame.Get.ParticleManager.Update(TheGame.Get.gameTime.ElapsedGameTime.TotalSecondsF(), false, 4);
                        TheGame.Get.ParticleManager.Update(TheGame.Get.gameTime.ElapsedGameTime.TotalSecondsF(), false, 5);
                        TheGame.Get.ParticleManager.Update(TheGame.Get.gameTime.ElapsedGameTime.TotalSecondsF(), false, (int)DrawLayer.Distortion);
                    }
                    Update(TheGame.Get.gameTime.ElapsedGameTime.TotalSecondsF(), false, (int)DrawLayer.AfterMenu);

                    (this.Renderer as BillboardRenderer).NextFrame();

                    // Every effect goes through RenderEffect with true here, on the worker, and
                    // then with false, layer by layer, in Draw.
                    for (int i = 0; i < Count; i++)
                    {
                        base.Renderer.RenderEffect(this[i], true);
                    }
                    // Cleared last, which releases Draw.
                    preparingParticlesForDrawing = false;
                }
            }
        }

        /// <summary>
        /// Draws the Distortion layer's particles (AirWave, AirWaveTorch, FireballAir) after the
        /// base distorter has drawn.
        /// </summary>
        public class ParticleDistorter : Distorter
        {
            public override void Draw()
            {
                base.Draw();

                TheGame.Get.ParticleManager.Draw((int)TheParticleManager.DrawLayer.Distortion);
            }
        }
    }
}
