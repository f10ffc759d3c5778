/*
 * A singleton that stores particles grouped by type and draws each group as point sprites. New
 * particles are queued by addParticleInstance and enter their type's list only in PreUpdate, and
 * particles marked for removal are dropped in PostUpdate, so the lists do not change while update
 * or Draw iterate them. loadContent must run first to build the vertex declaration, the default
 * effect and the instance. A type must be registered with addParticleType before PreUpdate moves
 * queued particles of that type into its list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine.Components;
using IndieEngine;

namespace GameSample.Zombies
{
    public class ParticleManager : GraphicsModule.DrawableCustom3D
    {

		#region VertexParticle struct
		
		/// <summary>
		/// The vertex layout is position at offset 0, size at 12, rotation at 16 (declared as the
		/// second texture coordinate) and color at 20.
		/// </summary>
		struct VertexParticle
        {
            public Vector3 position;
            public float size;
            public float rotation;
            public Color color;

            public static readonly VertexElement[] VertexElements =
                new VertexElement[]
                {
                    new VertexElement( 0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                    new VertexElement( 0, sizeof(float) * 3, VertexElementFormat.Single, VertexElementMethod.Default, 
                    VertexElementUsage.PointSize, 0),
                    new VertexElement( 0, sizeof(float) * 4, VertexElementFormat.Single, VertexElementMethod.Default, 
                    VertexElementUsage.TextureCoordinate, 1),
                    new VertexElement( 0, sizeof(float) * 5, VertexElementFormat.Color, VertexElementMethod.Default, 
                    VertexElementUsage.Color, 0),
                };

            public static int SizeInBytes = 36;
        }

        #endregion



        public static void loadContent()
        {
            vertexParticleDeclaration = new VertexDeclaration(TheGame.Get.GraphicsDevice, VertexParticle.VertexElements);

			string file = "Effects/Particle";
			defaultEffect = TheGame.Get.Content.Load<Effect>(file);

			instance = new ParticleManager();
		}

		public static ParticleManager Get
        {
			get 
			{
				return instance;
			}
		}


		Dictionary<ParticleType, List<Particle>> particles = new Dictionary<ParticleType, List<Particle>>();
		List<Particle> removeList = new List<Particle>();
		List<KeyValuePair<ParticleType, Particle>> addList = new List<KeyValuePair<ParticleType, Particle>>();
		/// <summary>
		/// A scratch buffer reused across types and frames; it only ever grows.
		/// </summary>
		VertexParticle[] vertices = new VertexParticle[1];
		static Effect defaultEffect;
		static ParticleManager instance;
        static VertexDeclaration vertexParticleDeclaration;


		public void update(float time)
        {
            Profiler.start("ParticleManager.update");
            int count = 0;

            foreach (var item in particles)
            {
                foreach (var particle in item.Value)
                {
                    count++;
                    particle.update(time);
                }
            }

            Profiler.end("ParticleManager.update");
        }



        public virtual void PostUpdate()
        {

            foreach (var item in particles)
            {
                // Particles are collected first and removed afterwards, because removing from a
                // List while a foreach walks it throws.
                this.removeList.Clear();
                foreach (var particle in item.Value)
                {
                    if (particle.MarkedForRemove)
                    {
						this.removeList.Add(particle);
					}
                }

				foreach (var particle in this.removeList)
                {
					item.Value.Remove(particle);
				}

            }
        }

		public void addParticleType(ParticleType particleType)
        {
			// Dictionary.Add throws if the type is already registered.
			this.particles.Add(particleType, new List<Particle>());
		}

		public void addParticleInstance(ParticleType particleType, Particle particle)
        {
			this.addList.Add(new KeyValuePair<ParticleType, Particle>(particleType, particle));
		}
		
        public void addParticleInstance(string particleTypeName, Particle particle)
        {
			// Linear search by name where the first match wins. If no name matches, Trace.Fail is
			// called and the particle is not queued.
			foreach (var item in particles.Keys)
            {
				if (item.name.Equals(particleTypeName))
                {
					this.addParticleInstance(item, particle);
					return;
				}
			}

			Trace.Fail("Particle type " + particleTypeName + " not found");
		}

        public virtual void PreUpdate()
        {
			foreach (var item in this.addList)
            {
				// The dictionary indexer throws KeyNotFoundException if the type was never
				// registered.
				this.particles[item.Key].Add(item.Value);
			}

			this.addList.Clear();

        }

        public virtual void Draw(CustomDrawParameters drawParameters)
        {
            Profiler.start("ParticleManager.draw");

            GraphicsDevice GraphicsDevice = TheGame.Get.GraphicsDevice;

            foreach (var item in particles.Keys)
            {
                List<Particle> particleList = particles[item];

				//Dibujo todos los de este tipo juntos
                if (particleList.Count == 0)
                    continue;


                Effect customEffect = item.effect;
                // Types without their own effect share the default particle effect.
                if (customEffect == null)
					customEffect = defaultEffect;

                customEffect.CurrentTechnique = customEffect.Techniques["PointSprites_2_0"];
                customEffect.Parameters["xWorld"].SetValue(Matrix.Identity);
                customEffect.Parameters["xView"].SetValue(drawParameters.viewMatrix);
                customEffect.Parameters["xProjection"].SetValue(drawParameters.projectionMatrix);
                customEffect.Parameters["xTexture"].SetValue(item.texture);
                customEffect.Parameters["DisableLightning"].SetValue(true);




				if (this.vertices.Length < particleList.Count)
                {
					// The buffer grows to twice the needed count so that small increases do not
					// reallocate; for example, 300 particles in a 200-slot buffer give 600 slots.
					this.vertices = new VertexParticle[particleList.Count * 2];
				}



				// Particles already marked but not yet removed in PostUpdate are skipped. Only the
				// first goodParticleCount entries are drawn, so stale entries past that point are
				// ignored.
				int goodParticleCount = 0;
				foreach (Particle p in particleList)
                {
					if(p.MarkedForRemove)
						continue;


					// Y and Z are swapped when the particle position is written to the vertex, and
					// the size is scaled by 50.
					this.vertices[goodParticleCount].position = 
						new Vector3(p.Position.X, p.Position.Z, p.Position.Y);
					this.vertices[goodParticleCount].size = 
						50 * p.Size;
					this.vertices[goodParticleCount].color = 
						p.ParticleColor;
					this.vertices[goodParticleCount].rotation = 
						p.Rotation;

                    goodParticleCount++;
				}

                int pCount = goodParticleCount;

				RenderState rs;
				if (pCount != 0)
                {
					// Additive blending (source alpha onto one) with no depth writes, so particles
					// do not occlude each other; the depth comparison comes from the particle
					// type.
					rs = GraphicsDevice.RenderState;
					rs.AlphaBlendEnable = true;
					rs.AlphaBlendOperation = BlendFunction.Add;
					rs.SourceBlend = Blend.SourceAlpha;
					rs.DestinationBlend = Blend.One;
					rs.AlphaTestEnable = true;

				    rs.DepthBufferFunction = item.depthTestFunction;
				    rs.DepthBufferWriteEnable = false;
                    rs.PointSizeMax = 1024;

                    // Only the type named "blood" uses the rotating point-sprite technique.
                    customEffect.CurrentTechnique = customEffect.Techniques[item.name.Equals("blood")?"PointSpritesRot_2_0" : "PointSprites_2_0"];

					customEffect.Begin();

					foreach (EffectPass pass in customEffect.CurrentTechnique.Passes)
					{
					   pass.Begin();

					   //Set our vertex declaration (vertex format)
					   GraphicsDevice.VertexDeclaration = vertexParticleDeclaration;
					   GraphicsDevice.DrawUserPrimitives<ParticleManager.VertexParticle>(PrimitiveType.PointList,
						   this.vertices, 0, pCount);

					   pass.End();
					}

					customEffect.End();

                    
					// Restores opaque blending, alpha test off, LessEqual depth testing and depth
					// writes for whatever is drawn next.
					rs.AlphaBlendEnable = false;
                    GraphicsDevice.RenderState.PointSpriteEnable = false;
					rs.SourceBlend = Blend.One;
					rs.DestinationBlend = Blend.Zero;
					rs.AlphaTestEnable = false;
					rs.DepthBufferFunction = CompareFunction.LessEqual;
				    rs.DepthBufferWriteEnable = true;
                }
            }

            Profiler.end("ParticleManager.draw");
        }






        public void clear()
        {
            // Empties every particle list and the pending queue but keeps the registered types;
            // ParticleAction.clear is called as well.
            foreach (var item in particles.Values)
            {
                item.Clear();
            }
            addList.Clear();
            ParticleAction.clear();
        }
	}
}
