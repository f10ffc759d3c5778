/*
 * Bundles the blend state, texture, world, view and projection matrices and camera position that
 * one particle render pass needs; all fields are readonly except the camera view box.
 */
using IndieEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;

namespace ProjectMercury.Renderers
{
    public struct RenderContext
    {
        // ReSharper disable InconsistentNaming
        public readonly BlendState BlendState;
        public readonly Texture2D Texture;
        public readonly Matrix World;
        public readonly Matrix View;
        public readonly Matrix Projection;
        public readonly Vector3 CameraPosition;
        // ReSharper restore InconsistentNaming
        public BoundingBox cameraViewBoundingBox;

        /// <summary>
        /// The matrices and camera position arrive by ref, which avoids copying the structs at the
        /// call, but the fields still keep their own copies. The view box starts as a default box
        /// with both corners at zero.
        /// </summary>
        internal RenderContext(BlendState blendState, Texture2D texture,
            ref Matrix world, ref Matrix view, ref Matrix projection, ref Vector3 cameraPosition)
        {
            this.BlendState = blendState;
            this.Texture = texture;
            this.World = world;
            this.View = view;
            this.Projection = projection;
            this.CameraPosition = cameraPosition;
            this.cameraViewBoundingBox = new BoundingBox();
        }
    }
}
