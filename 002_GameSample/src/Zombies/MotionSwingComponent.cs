/*
 * Builds a fading ribbon of textured triangles that trails behind a moving owner while it is
 * damaging. Each update, updateCollisionPoints fades the existing vertices, moves two local points
 * into world space using the owner's position and rotation, and, when the owner is damaging and a
 * previous sample exists, appends a quad joining last update's segment to this one's. PreUpdate
 * then registers or unregisters the component with the graphics module depending on whether any
 * vertices remain, and it snapshots the vertex list into an array that Draw renders. The static
 * LoadContent must run before any drawing, because drawTexturedMesh uses the effect and vertex
 * declaration it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IndieEngine;
using IndieEngine.Box2D;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GameSample.Zombies
{
    /// <summary>
    /// An extension to the player for making a swing type effect behind him
    /// </summary>
    public class MotionSwingComponent : IndieEngine.GraphicsModule.DrawableCustom3D
    {
        /// <summary>
        /// Supplies the position and rotation that place the collision points in world space, and
        /// the movement that fixPreviousUpdate compensates for.
        /// </summary>
        private PhysicalObject owner;

        /// <summary>
        /// Starting alpha of every newly added swing vertex; updateAlpha then lowers it toward
        /// zero.
        /// </summary>
        private int baseAlpha = 255;

        /// <summary>
        /// Collision points in the owner's local space; updateCollisionPoints copies them into the
        /// 64-slot position arrays, so more than 64 points would overflow those arrays.
        /// </summary>
        private List<Vector2> collisionPoints = new List<Vector2>();
        /// <summary>
        /// Growing list of trail vertices, six per quad, in the order previous[0], previous[1],
        /// current[1], previous[0], current[1], current[0]; the oldest vertices sit at the front,
        /// so fading trims from index 0.
        /// </summary>
        protected List<VertexPositionColorTexture> swingVertices = new List<VertexPositionColorTexture>();

        /// <summary>
        /// World positions from the previous update; a zero first entry means no earlier sample
        /// exists, and no quad is added from it.
        /// </summary>
        private Vector2[] previousCollisionPointsPositions = new Vector2[64];
        private Vector2[] collisionPointsPositions = new Vector2[64];

        private Vector2 previousPosition;

        private static Texture2D swingTexture;

        private bool isOwnerDamaging = false;

        /// <summary>
        /// Seconds a vertex takes to fade from alpha 255 to zero; the constructor sets it to 0.25.
        /// </summary>
        private float swingRemoveTime;

        private float zPosition;
        public float ZPosition
        {
            get { return zPosition; }
            set { zPosition = value; }
        }

        private static VertexDeclaration vertexDeclaration;

        private static Effect defaultEffect;

        public static void LoadContent()
        {
            vertexDeclaration = new VertexDeclaration(GraphicsModule.Get.GraphicsDevice, VertexPositionColorTexture.VertexElements);

            defaultEffect = TheGame.Get.Content.Load<Effect>("Effects/weapon_swing");
        }

        /// <summary>
        /// Tracks registration with the graphics module so PreUpdate adds or removes this component
        /// only once per change between empty and non-empty.
        /// </summary>
        private bool isAddedToCustomDraw=false;

        public MotionSwingComponent(PhysicalObject owner) 
        {
            this.owner = owner;

            SwingRemoveTime = 0.25f;

            // Reserves room for 512 vertices, about 85 quads, so the list does not regrow while a
            // swing is recorded.
            swingVertices.Capacity = 512;
        }

        /// <summary>
        /// Resets the component for reuse: clears the trail and zeroes the stored positions and
        /// previousPosition, which act as the marker for "no previous sample".
        /// </summary>
        public void construct()
        {
            isOwnerDamaging = false;

            swingVertices.Clear();
            
            for (int i = 0; i < previousCollisionPointsPositions.Length; i++)
                previousCollisionPointsPositions[i] = Vector2.Zero;
        
            for (int i = 0; i < collisionPointsPositions.Length; i++)
                collisionPointsPositions[i] = Vector2.Zero;

            previousPosition = Vector2.Zero;
        }

        public int BaseAlpha
        {
            get { return baseAlpha; }
            set { baseAlpha = value; }
        }

        public void destroy()
        {
        }

        /// <summary>
        /// Vertex count captured by PreUpdate; Draw uses it with verticesArray instead of the live
        /// list, which updateCollisionPoints keeps changing.
        /// </summary>
        private int verticesDrawCount;

        private VertexPositionColorTexture[] verticesArray = new VertexPositionColorTexture[1];

        /// <summary>
        /// Must run after the list changes and before Draw: it matches registration to whether the
        /// trail is empty and copies the list into verticesArray.
        /// </summary>
        public void PreUpdate()
        {
            if (!hasFadedAway() && !isAddedToCustomDraw)
            {
                GraphicsModule.Get.AddDrawableCustom3D(this);

                isAddedToCustomDraw = true;
            }

            if (hasFadedAway() && isAddedToCustomDraw)
            {
                GraphicsModule.Get.RemoveDrawable3D(this);

                isAddedToCustomDraw = false;
            }


            verticesDrawCount = swingVertices.Count;
            // The array grows to twice the needed size, e.g. 90 vertices against a 64-slot array
            // give 180 slots, so small later growth does not reallocate; it never shrinks, and
            // entries past verticesDrawCount are not drawn.
            if (verticesArray.Length < swingVertices.Count)
                verticesArray = new VertexPositionColorTexture[swingVertices.Count * 2];
            swingVertices.CopyTo(verticesArray);
        }

        public List<Vector2> CollisionPoints
        {
            get { return collisionPoints; }
            set { collisionPoints = value; }
        }

        /// <summary>
        /// Sets two fixed points, (-0.02, -0.02) and (0.02, 0.02), whose world positions form the
        /// edge of each trail quad.
        /// </summary>
        public void readCollisionPoints(Model model)
        {
            collisionPoints.Clear();

            collisionPoints.Add(new Vector2(-0.02f, -0.02f));
            collisionPoints.Add(new Vector2(0.02f, 0.02f));
        }

        /// <summary>
        /// Shifts the last updateSteps quads back along the owner's movement since
        /// previousPosition, so quads added in one frame spread between the two positions instead
        /// of stacking at the current one. The list must already hold at least updateSteps * 6
        /// vertices, and nothing changes while previousPosition is zero.
        /// </summary>
        public void fixPreviousUpdate(int updateSteps)
        {
            int numVerticesOfPiece = 6;

            int startVertex = swingVertices.Count - updateSteps * numVerticesOfPiece;

            if (previousPosition != Vector2.Zero)
            {
                for (int i = 0; i < updateSteps; i++)
                {
                    for (int j = 0; j < numVerticesOfPiece; j++)
                    {
                        int incrementFactor = 1;

                        // Vertices 2, 4 and 5 come from the current segment, so they get one step
                        // less offset than the vertices from the previous segment.
                        if (j == 2 || j == 4 || j == 5)
                            incrementFactor = 0;

                        Vector3 NoCompensation = (owner.Position - previousPosition).toVector3();

						// i = 0 addresses the newest quad. For example, with updateSteps = 2 that
						// quad's current-segment vertices move by 0 and its previous-segment
						// vertices by half the reversed movement, and the older quad's
						// current-segment vertices also move by half.
						int t = startVertex + (updateSteps - 1 - i) * numVerticesOfPiece + j;
                        VertexPositionColorTexture vertexPositionColorTexture = swingVertices[t];

                        vertexPositionColorTexture.Position += ((float)(i + incrementFactor) / updateSteps) * -NoCompensation;
						// An offset of a full step, where i + incrementFactor equals updateSteps,
						// is not written back, so the older quad's previous-segment vertices keep
						// their positions.
						if (i + incrementFactor < updateSteps)
							swingVertices[t] = vertexPositionColorTexture;
                    }
                }
            }
        }

        public Vector2 PreviousPosition
        {
            get { return previousPosition; }
            set { previousPosition = value; }
        }

        public Vector2[] PreviousCollisionPointsPositions
        {
            get { return previousCollisionPointsPositions; }
            set { previousCollisionPointsPositions = value; }
        }

        public Vector2[] CollisionPointsPositions
        {
            get { return collisionPointsPositions; }
            set { collisionPointsPositions = value; }
        }

        public bool IsOwnerDamaging
        {
            get { return isOwnerDamaging; }
            set { isOwnerDamaging = value; }
        }

        public float SwingRemoveTime
        {
            get { return swingRemoveTime; }
            set { swingRemoveTime = value; }
        }

        /// <summary>
        /// Lowers every vertex's alpha by 255 / SwingRemoveTime per second, clamped at zero; with
        /// the default 0.25 s and a 1/60 s frame that is 17 per frame, so a vertex at 255 vanishes
        /// after 15 frames.
        /// </summary>
        public void updateAlpha(float time) 
        {
            for (int i = 0; i < swingVertices.Count; i++)
            {
                VertexPositionColorTexture vertexPositionColorTexture = swingVertices[i];

                vertexPositionColorTexture.Color.A = (byte)Math.Max(0, vertexPositionColorTexture.Color.A -
                    (255.0f / SwingRemoveTime) * time);

                swingVertices[i] = vertexPositionColorTexture;
            }

            // Vertices fade in the order they were added, so the fully transparent ones form a
            // prefix; this loop removes that prefix up to the first visible vertex, or clears the
            // list when every vertex is transparent.
            for (int i = 0; i < swingVertices.Count; i++)
            {
                if (swingVertices[i].Color.A != 0)
                {
                    swingVertices.RemoveRange(0, i);
                    return;
                }

                if (i == swingVertices.Count - 1)
                    swingVertices.Clear();
            }
        }

        public void updateCollisionPoints(float time)
        {
            // With no collision points nothing is tracked, and the existing vertices also stop
            // fading.
            if (collisionPoints.Count == 0)
                return;

            // Fading runs before the new quad is added, so the quad from this update starts at
            // full baseAlpha.
            updateAlpha(time);

            // Order matters here: the current positions become the previous ones before they are
            // overwritten with fresh local points.
            collisionPointsPositions.CopyTo(previousCollisionPointsPositions, 0);
            collisionPoints.CopyTo(collisionPointsPositions, 0);

            for (int i = 0; i < collisionPoints.Count; i++)
            {
                Matrix transform = owner.posRotScaleComponent.GetTransform();

                // Rotates each local point about the Z axis by the owner's Y rotation, then
                // offsets it by the owner's position.
                collisionPointsPositions[i] =
                    owner.Position + Vector2.Transform(collisionPointsPositions[i], Matrix.CreateRotationZ(owner.posRotScaleComponent.Rotation.Y));
            }

            if (isOwnerDamaging)
            {
                if (previousCollisionPointsPositions != null)
                {
                    // A quad needs both segments; previous[0] is still zero after construct, so
                    // the first damaging update only records positions.
                    if (previousCollisionPointsPositions[0] != Vector2.Zero)
                    {
                        VertexPositionColorTexture vertexPositionColorTexture = new VertexPositionColorTexture();

                        vertexPositionColorTexture.Color = new Color(Color.White, (byte)baseAlpha);

                        // Triangle 1

                        vertexPositionColorTexture.Position = previousCollisionPointsPositions[0].ToVector3Y(ZPosition);

                        vertexPositionColorTexture.TextureCoordinate = new Vector2(0.0f, 0.0f);
                        swingVertices.Add(vertexPositionColorTexture);


                        vertexPositionColorTexture.Position = previousCollisionPointsPositions[1].ToVector3Y(ZPosition);

                        vertexPositionColorTexture.TextureCoordinate = new Vector2(0.0f, 1.0f);
                        swingVertices.Add(vertexPositionColorTexture);


                        vertexPositionColorTexture.Position = collisionPointsPositions[1].ToVector3Y(ZPosition);

                        vertexPositionColorTexture.TextureCoordinate = new Vector2(1.0f, 1.0f);
                        swingVertices.Add(vertexPositionColorTexture);

                        // Triangle 2

                        vertexPositionColorTexture.Position = previousCollisionPointsPositions[0].ToVector3Y(ZPosition);
                        vertexPositionColorTexture.TextureCoordinate = new Vector2(0.0f, 0.0f);
                        swingVertices.Add(vertexPositionColorTexture);


                        vertexPositionColorTexture.Position = collisionPointsPositions[1].ToVector3Y(ZPosition);
                        vertexPositionColorTexture.TextureCoordinate = new Vector2(1.0f, 1.0f);
                        swingVertices.Add(vertexPositionColorTexture);


                        vertexPositionColorTexture.Position = collisionPointsPositions[0].ToVector3Y(ZPosition);
                        vertexPositionColorTexture.TextureCoordinate = new Vector2(1.0f, 0.0f);
                        swingVertices.Add(vertexPositionColorTexture);
                    }
                }
            }
        }

        /// <summary>
        /// An empty list is the condition PreUpdate uses to drop the component from drawing.
        /// </summary>
        public bool hasFadedAway() 
        {
            return swingVertices.Count == 0;
        }

        public virtual void Draw(CustomDrawParameters customDrawParameters)
        {
            // Fewer than six vertices means there is not even one complete quad.
            if (verticesDrawCount < 6)
                return;

            setRenderState();

            // The white square texture is used, so the vertex color and its fading alpha give the
            // trail its look.
            drawTexturedMesh(customDrawParameters, verticesArray, verticesDrawCount, RenderTools.WhiteSquareTexture);
        }

        /// <summary>
        /// Standard alpha blending; alpha testing against reference 0 discards fully faded pixels,
        /// and depth writes are off, so the translucent trail is depth-tested against other
        /// geometry but does not hide it.
        /// </summary>
        public static void setRenderState()
        {
            RenderState renderState = TheGame.Get.GraphicsDevice.RenderState;

            TheGame.Get.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            TheGame.Get.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;

            TheGame.Get.GraphicsDevice.SamplerStates[1].AddressU = TextureAddressMode.Wrap;
            TheGame.Get.GraphicsDevice.SamplerStates[1].AddressV = TextureAddressMode.Wrap;

            renderState.AlphaBlendEnable = true;
            renderState.AlphaBlendOperation = BlendFunction.Add;
            renderState.SourceBlend = Blend.SourceAlpha;
            renderState.DestinationBlend = Blend.InverseSourceAlpha;
            renderState.AlphaTestEnable = true;
            renderState.AlphaFunction = CompareFunction.Greater;
            renderState.ReferenceAlpha = 0;
            renderState.DepthBufferEnable = true;
            renderState.DepthBufferWriteEnable = false;
        }

        /// <summary>
        /// Requires LoadContent to have set defaultEffect and vertexDeclaration. The world matrix
        /// is identity because the vertices already hold world positions; culling is turned off so
        /// the quads show whichever way they wind, and afterwards the cull mode is set to
        /// counter-clockwise face culling.
        /// </summary>
        public static void drawTexturedMesh(CustomDrawParameters drawParameters,
            VertexPositionColorTexture [] verticesArray, int numVertices, Texture2D texture)
        {
            if (numVertices == 0)
                return;

            Effect effect = defaultEffect;

            effect.CurrentTechnique = effect.Techniques["Textured_2_0"];

            effect.Parameters["xWorld"].SetValue(Matrix.Identity);
            effect.Parameters["xView"].SetValue(drawParameters.viewMatrix);
            effect.Parameters["xProjection"].SetValue(drawParameters.projectionMatrix);
            effect.Parameters["xTexture"].SetValue(texture);

            GraphicsDevice device = TheGame.Get.GraphicsDevice;
            RenderState state = device.RenderState;

            state.AlphaBlendEnable = true;
            state.AlphaBlendOperation = BlendFunction.Add;
            state.SourceBlend = Blend.SourceAlpha;
            state.AlphaTestEnable = true;
            state.AlphaFunction = CompareFunction.Greater;
            state.ReferenceAlpha = 0;
            state.DepthBufferEnable = true;
            state.DepthBufferWriteEnable = false;
            state.CullMode = CullMode.None;
            state.DestinationBlend = Blend.InverseSourceAlpha;            
            
            effect.Begin();

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();

                device.VertexDeclaration = vertexDeclaration;

				// numVertices / 3 triangles are drawn; for example, 12 vertices give 4 triangles,
				// which is two quads.
				device.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, verticesArray, 0, numVertices / 3);
                
                pass.End();
            }

            effect.End();

            state.CullMode = CullMode.CullCounterClockwiseFace;
        }
    }
}
