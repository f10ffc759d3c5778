#region File Description
//-----------------------------------------------------------------------------
// BillboardRenderer.cs
//-----------------------------------------------------------------------------
#endregion
#region Using Statements
using System;
using System.Collections.Generic;
using GameSample;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;
#endregion

namespace ProjectMercury.Renderers
{
    /// <summary>
    /// Renders emitters in two passes. A prepare pass (prepareStep true) writes each particle's
    /// quad into one shared vertex array and records where each emitter's quads begin. A draw pass
    /// then issues one indexed draw per recorded range. Call NextFrame before the prepare pass of
    /// every frame, and prepare an emitter before drawing it in that frame.
    /// </summary>
    public class BillboardRenderer : Renderer
    {
        // Types
        private struct ParticleVertex : IVertexType
        {
            public static readonly VertexDeclaration VertexDeclaration;

            public Vector3 Position;

            public Vector4 Colour;

            public Vector2 TexutureCoordinate;

            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return VertexDeclaration; }
            }

            static ParticleVertex()
            {
                // Offsets follow the field sizes. The Vector3 fills bytes 0 to 11, so colour
                // starts at 12; the Vector4 takes 16 bytes, so the texture coordinate starts at
                // 28.
                var elements = new[]
                {
                    new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                    new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
                    new VertexElement(28, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                };
                VertexDeclaration = new VertexDeclaration(elements) {Name = "BillboardRenderer.ParticleVertex.VertexDeclaration"};
            }

            public ParticleVertex(ref Vector3 position, ref Vector4 colour, ref Vector2 textureCoordinate)
            {
                this.Position = position;
                this.Colour = colour;
                this.TexutureCoordinate = textureCoordinate;
            }
        }


        /// <summary>
        /// Only emitters whose DrawLayer equals this value are drawn in the draw pass. The prepare
        /// pass builds quads for every layer, so one prepare can serve several draw passes with
        /// different layers.
        /// </summary>
        public int CurrentDrawLayer { get; set; }


        // Fields
        private short[] Indices { get; set; }

        private ParticleVertex[] Vertices { get; set; }

        private BasicEffect BasicEffect { get; set; }

        /// <summary>
        /// Each particle quad takes four vertices, so 65536 vertices hold 16384 particles; at six
        /// indices per quad that is 98304 indices.
        /// </summary>
        private const int MaxVertices = 65536,
                          MaxParticles = MaxVertices/4;

        private const int NumIndices = MaxParticles*6;
        private const int NumVertices = MaxParticles*4;

        public BillboardRenderer()
        {
            Indices = new short[NumIndices];
            Vertices = new ParticleVertex[MaxVertices];
        }

        /// <summary>
        /// Rewinds the write position in the shared vertex array and drops the batch table,
        /// discarding the previous frame's quads; without it the array keeps filling across frames.
        /// </summary>
        public void NextFrame()
        {
            lastUnusedVertex = 0;
            batches.Clear();
        }

        /// <summary>
        /// Must run before any rendering, because both the effect and the index pattern are created
        /// here rather than in the constructor. Projection starts as identity and is replaced by
        /// PreRender.
        /// </summary>
        public override void LoadContent(ContentManager content)
        {
            BasicEffect = new BasicEffect(TheGame.Get.GraphicsDevice)
            {
                TextureEnabled = true,
                World = Matrix.Identity,
                LightingEnabled = false,
                Projection = Matrix.Identity,
                VertexColorEnabled = true
            };

            // Create index buffer
            short j = 0;
            int i = 0;

            // Quad k uses vertices 4k to 4k+3 as two triangles, (0,1,2) and (0,2,3); for k = 1
            // that gives 4,5,6,4,6,7. Drawing passes the batch start as the vertex offset, so
            // every batch reuses this pattern from index 0.
            for (int k = 0; k < MaxParticles; k++)
            {
                Indices[i++] = (j);
                Indices[i++] = (short)(j + 1);
                Indices[i++] = (short)(j + 2);
                Indices[i++] = (j);
                Indices[i++] = (short)(j + 2);
                Indices[i++] = (short)(j + 3);

                j += 4;
            }
        }

        /// <summary>
        /// Copies the emitter's matrices into the effect; RenderEmitter calls it once per emitter
        /// draw, before Render.
        /// </summary>
        protected virtual void PreRender(ref Matrix worldMatrix, ref Matrix viewMatrix, ref Matrix projectionMatrix)
        {
            BasicEffect.World = worldMatrix;
            BasicEffect.View = viewMatrix;
            BasicEffect.Projection = projectionMatrix;
        }


        /// <summary>
        /// Counts the vertices written during one prepare call; the draw pass reuses it as the
        /// vertex count of the batch being drawn.
        /// </summary>
        int vertexCount; /// How many vertices added so far
        /// <summary>
        /// Next free slot in Vertices. It grows across all emitters prepared in a frame until
        /// NextFrame resets it.
        /// </summary>
        int lastUnusedVertex;
        /// <summary>
        /// Corner texture coordinates in the order topLeft, topRight, bottomRight, bottomLeft, so
        /// the whole texture maps onto each quad.
        /// </summary>
        Vector2 uv1 = Vector2.Zero;
        Vector2 uv2 = Vector2.UnitX;
        Vector2 uv3 = Vector2.One;
        Vector2 uv4 = Vector2.UnitY;

        /// <summary>
        /// Maps each emitter's particle array, by reference, to the first vertex and the vertex
        /// count of its quads. Preparing the same array twice in one frame replaces the entry, and
        /// the earlier vertices stay in the array unused.
        /// </summary>
        Dictionary<Particle[], KeyValuePair<int,int>> batches = new Dictionary<Particle[], KeyValuePair<int,int>>(100);
        protected virtual void Render(ref RenderContext context, ref ParticleIterator iterator, bool prepareStep)
        {
            // Prepare branch: appends one quad per particle, starting at lastUnusedVertex.
            if (prepareStep)
            {
                vertexCount = 0;
                
                var firstToRender = lastUnusedVertex;

                Particle particle = iterator.First;

                float floatMax = float.MaxValue;
                float floatMin = float.MinValue;
                // The bounds span the entire float range, so every particle with finite
                // coordinates counts as inside.
                float minX = floatMin, maxX = floatMax, minY = floatMin, maxY = floatMax;

                // The do/while reads iterator.First before any MoveNext, so the iterator must hold
                // at least one particle; RenderEmitter returns early when there are no active
                // particles.
                do{

                    var pos = particle.Position;

                    bool isInside = !(pos.X < minX || pos.X > maxX || pos.Y < minY || pos.Y > maxY);

                    if (isInside)
                    {
                        var scale = particle.Scale;
                        var colour = particle.Colour;
                    
                        Vector3 topLeft, topRight, bottomRight, bottomLeft;

                        // Rotated case: each corner offset (±scale, ±scale) is rotated by Rotation
                        // radians using x' = dx·cos − dy·sin and y' = dx·sin + dy·cos, then added
                        // to the position. With scale 1 and rotation π/2, the top-left offset (−1,
                        // −1) becomes (1, −1).
                        if (particle.Rotation != 0.0f)
                        {
                            float rotation = particle.Rotation;
                            float rotSin = (float)Math.Sin((float)rotation), rotCos = (float)Math.Cos((float)rotation);
                            topLeft = new Vector3((-scale * rotCos + scale * rotSin) + pos.X, (-scale * rotSin - scale * rotCos) + pos.Y, pos.Z);
                            topRight = new Vector3((scale * rotCos + scale * rotSin) + pos.X, (scale * rotSin - scale * rotCos) + pos.Y, pos.Z);
                            bottomRight = new Vector3((scale * rotCos - scale * rotSin) + pos.X, (scale * rotSin + scale * rotCos) + pos.Y, pos.Z);
                            bottomLeft = new Vector3((-scale * rotCos - scale * rotSin) + pos.X, (-scale * rotSin + scale * rotCos) + pos.Y, pos.Z);
                        }
                        else
                        {
                                    	// Unrotated case skips the trigonometry: a square of side
                                    	// 2·scale centred on the particle, at the particle's
                                    	// depth.
                                    	topLeft =               new Vector3(-scale + pos.X, -scale + pos.Y, pos.Z);
                                        topRight =              new Vector3(scale + pos.X, -scale + pos.Y, pos.Z);
                                        bottomRight =           new Vector3(scale + pos.X, scale + pos.Y, pos.Z);
                                        bottomLeft =            new Vector3(-scale + pos.X, scale + pos.Y, pos.Z);
                        }

                        // Every quad in a frame goes into this one array, so the frame's total
                        // vertex count is bounded by MaxVertices.
                        Vertices[lastUnusedVertex + vertexCount++] = new ParticleVertex(ref topLeft, ref colour, ref uv1);
                        Vertices[lastUnusedVertex + vertexCount++] = new ParticleVertex(ref topRight, ref colour, ref uv2);
                        Vertices[lastUnusedVertex + vertexCount++] = new ParticleVertex(ref bottomRight, ref colour, ref uv3);
                        Vertices[lastUnusedVertex + vertexCount++] = new ParticleVertex(ref bottomLeft, ref colour, ref uv4);
                    
                    }
                }while (iterator.MoveNext(ref particle));
                lastUnusedVertex += vertexCount;
                // Records this emitter's range so the draw pass can look it up by the same
                // particle array.
                batches[iterator.Buffer] = new KeyValuePair<int, int>(firstToRender,vertexCount);
            }
            else
            {
                // Draw branch. The indexer throws KeyNotFoundException if this buffer was not
                // prepared since the last NextFrame.
                var existingBatch = batches[iterator.Buffer];
                var vertexOffset = existingBatch.Key;
                vertexCount = existingBatch.Value;

                if (vertexCount == 0) { return; }

                // Despite its name, this is the index count at six per quad. Dividing by three
                // below gives triangles: 8 vertices → 12 indices → 4 triangles.
                int primitiveCount = ((vertexCount / 4) * 6);

                TheGame.Get.GraphicsDevice.BlendState = context.BlendState;
                // DepthRead tests particles against existing depth without writing depth, so
                // particles do not hide each other. CullNone keeps quads visible whichever way
                // rotation turns their winding.
                TheGame.Get.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
                TheGame.Get.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                


                BasicEffect.Texture = context.Texture;
                foreach (var pass in BasicEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    TheGame.Get.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, Vertices, vertexOffset, vertexCount, Indices, 0, primitiveCount / 3);
                }
            }
        }
        /// <summary>
        /// Nulls the effect after disposing it, so a repeated call skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && BasicEffect != null)
            {
                BasicEffect.Dispose();
                BasicEffect = null;
            }

            base.Dispose(disposing);
        }

        public override void RenderEmitter(Emitters.Emitter emitter, ref Matrix matrix, bool prepareStep)
        {
            // Other layers are skipped only when drawing, not when preparing.
            if (emitter.DrawLayer != CurrentDrawLayer && !prepareStep) { return; }
            if (emitter.ActiveParticlesCount == 0) { return; }

            RenderContext context = new RenderContext();

            if (!prepareStep)
            {
                Matrix world = Matrix.Identity;
                world = Matrix.Identity;
                var viewMatrix = IndieEngine.GraphicsModule.Get.ViewMatrix;
                var projectionMatrix = IndieEngine.GraphicsModule.Get.ProjectionMatrix;
                var position = new Vector3(0, 0, -10);
                // Alpha blend mode maps to non-premultiplied blending; any other mode is drawn
                // additively. World is identity and the camera matrices come from GraphicsModule,
                // so particle positions are used as world coordinates.
                context = new RenderContext(emitter.BlendMode == EmitterBlendMode.Alpha ? BlendState.NonPremultiplied : BlendState.Additive,
                                                emitter.ParticleTexture, ref world, ref viewMatrix, ref projectionMatrix,
                                                ref position);
                PreRender(ref world, ref viewMatrix, ref projectionMatrix);
            }
            else
            {
                // The prepare branch of Render reads no matrices or texture, so none are set here.
                context = new RenderContext();
                context.cameraViewBoundingBox = new BoundingBox(new Vector3(-10, -10, -10), new Vector3(1000, 1000, 1000));
            }

            /// Iterating over particle collection
            ParticleIterator iterator = new ParticleIterator(emitter.Particles, emitter.ActiveParticlesCount, 0, emitter.ActiveParticlesCount);

            Render(ref context, ref iterator, prepareStep);
        }
    }
}
