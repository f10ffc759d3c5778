/*
 * A mutable value type that bundles the rendering state for a draw: culling and depth test, camera
 * and light matrices, light colors and direction, shadow map, frame time, transparency mode, alpha
 * and player index. Being a struct, each assignment or pass by value copies every field.
 */
using System;
using IndieEngine;
using IndieEngine.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Color = Microsoft.Xna.Framework.Color;

namespace IndieEngine
{
    public struct DrawParameters
    {
        public CullMode cullMode;
        public CompareFunction depthTestFunction;

        public Vector2 cameraMovementVector;

        public bool lightningEnabled;

        public Matrix projectionMatrix;
        public Matrix viewMatrix;

        public Matrix lightProjectionMatrix;
        public Matrix lightViewMatrix;
        public bool isRenderingShadowMap;

        public Vector3 ambientColor;
        public Vector3 diffuseColor;
        public Vector3 specularColor;
        public Vector3 lightDirection;

        public TimeSpan timeSpan;
        public Texture2D shadowMap;

        /// <summary>
        /// Solid, Blend and Additive are the only transparency modes; alpha is kept as a separate
        /// float.
        /// </summary>
        public enum TransparencyMode
        { Solid, Blend, Additive };
        public TransparencyMode transparencyMode;
        public float alpha;
        public int currentPlayer;
    }
}
