namespace GameSample.Zombies.PhysicObjects
{
    using System.Collections.Generic;
    using JigLibX.Collision;
    using JigLibX.Geometry;
    using JigLibX.Math;
    using JigLibX.Physics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// A static collision skin built from every triangle of a model, registered directly with the
    /// collision system.
    /// </summary>
    class TriangleMeshObject : PhysicObject
    {
        private TriangleMesh triangleMesh;

        public TriangleMeshObject(Game game, Model model, Matrix orientation, Vector3 position)
            : base(game, model)
        {
            body = new Body();
            collision = new CollisionSkin(null);

            triangleMesh = new TriangleMesh();
            List<Vector3> vertices = new List<Vector3>();
            List<TriangleVertexIndices> indices = new List<TriangleVertexIndices>();

            ExtractData(vertices, indices, model);

            triangleMesh.CreateMesh(vertices, indices, 4, 1.0f);
            collision.AddPrimitive(triangleMesh, (int) MaterialTable.MaterialID.NormalRough);

            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.AddCollisionSkin(collision);
        }

        public void ExtractData(List<Vector3> vertices, List<TriangleVertexIndices> indices, Model model)
        {
            // Look up the absolute bone transforms for this model.
            Matrix[] boneTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(boneTransforms);

            // Loop over all meshes in the model.
            foreach (ModelMesh mesh in model.Meshes)
            {
                // The mesh's vertices need to be transformed by the matrix
                // specified by the bone they are attached to.
                Matrix transform = boneTransforms[mesh.ParentBone.Index];

                // Loop over all the mesh parts in this mesh.
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // We are going to flatten all the meshs vertices to the same buffer,
                    // so here we calculate our base vertex within that buffer.
                    int baseVertex = vertices.Count;

                    // Read from the vertex buffer into our tempVertices array.
                    Vector3[] tempVertices = new Vector3[meshPart.NumVertices];

                    // The offset is in bytes, so the part's starting vertex is StreamOffset plus
                    // BaseVertex times the stride. Only the leading position of each vertex is
                    // read, as a Vector3.
                    mesh.VertexBuffer.GetData(
                        meshPart.StreamOffset + meshPart.BaseVertex * meshPart.VertexStride,
                        tempVertices, 0, meshPart.NumVertices, meshPart.VertexStride);

                    // Transform them by the appropriate bone matrix and append
                    // them to the vertices.
                    for (int i = 0; i != tempVertices.Length; ++i)
                    {
                        Vector3.Transform(ref tempVertices[i], ref transform, out tempVertices[i]);
                    }

                    vertices.AddRange(tempVertices);

                    // The index read below assumes 2-byte shorts, so 32-bit index buffers are
                    // rejected rather than misread.
                    if (mesh.IndexBuffer.IndexElementSize != IndexElementSize.SixteenBits)
                    {
                        throw new System.Exception(
                        string.Format("Model uses 32-bit indices, which are not supported."));
                    }

                    short[] tempIndices = new short[meshPart.PrimitiveCount * 3];
                    // StartIndex counts indices, and times 2 turns it into a byte offset for
                    // 16-bit indices.
                    mesh.IndexBuffer.GetData(meshPart.StartIndex * 2, tempIndices, 0, meshPart.PrimitiveCount * 3);

                    // Create TriangleVertexIndice for every triangle in the list.
                    TriangleVertexIndices[] tvis = new TriangleVertexIndices[meshPart.PrimitiveCount];

                    for (int i = 0; i != tvis.Length; ++i)
                    {
                        // Indices are stored in reverse order, which flips each triangle's winding
                        // for JigLibX. baseVertex shifts them into the flattened vertex list.
                        tvis[i].I0 = tempIndices[i * 3 + 2] + baseVertex;
                        tvis[i].I1 = tempIndices[i * 3 + 1] + baseVertex;
                        tvis[i].I2 = tempIndices[i * 3 + 0] + baseVertex;
                    }

                    indices.AddRange(tvis);


                }
            }
        }

        public override void ApplyEffects(BasicEffect effect)
        {
            effect.DiffuseColor = Vector3.One * 0.8f;
        }
    }


}
