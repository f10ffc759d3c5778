using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IndieEngine
{
    /// <summary>
    /// holds parameters which can be used to draw custom objects
    /// has matrices, colors, textures, flags, render tags and much more
    /// </summary>
    public struct CustomDrawParameters
    {
        /// <summary>
        /// used for backface culling
        /// </summary>
        public CullMode cullMode;
        /// <summary>
        /// the compare function for testing depth in the z buffer
        /// </summary>
        public CompareFunction depthTestFunction;
        /// <summary>
        /// when camera is at a junction: normal to the current plane being passed
        /// when camera is in the normal state: camera movement direction
        /// this value is non null as long as the field of view is updating
        /// use it to project objects coming from far distances and changing the field of view
        /// </summary>
        public Vector2 cameraMovementVector;
        /// <summary>
        /// determine how transparency will work between objects
        /// </summary>
        public enum TransparencyMode
        {
            /// <summary>
            /// Solid is the first member, so it is the mode of a default-constructed struct.
            /// </summary>
            Solid,
            Blend,
            Additive
        }

        /// <summary>
        /// flag which determines whether lightning should be enabled
        /// </summary>
        public bool lightningEnabled;

        /// <summary>
        /// projection matrix which switches from orthographic to perspective
        /// </summary>
        public Matrix projectionMatrix;

        /// <summary>
        /// view matrix
        /// </summary>
        public Matrix viewMatrix;

        /// <summary>
        /// effect.Parameters["..."].SetValue(projectionMatrix)
        /// </summary>
        public Matrix lightProjectionMatrix;

        /// <summary>
        /// effect.Parameters["..."].SetValue(viewMatrix)
        /// </summary>
        public Matrix lightViewMatrix;

        /// <summary>
        /// flag which determines whether shadow map is being rendered
        /// </summary>
        public bool isRenderingShadowMap;

        /// <summary>
        /// ambient color in 3D
        /// </summary>
        public Vector3 ambientColor;

        /// <summary>
        /// diffuse color in 3D
        /// </summary>
        public Vector3 diffuseColor;

        /// <summary>
        /// specular color in 3D
        /// </summary>
        public Vector3 specularColor;

        /// <summary>
        /// direction of ongoing light
        /// </summary>
        public Vector3 lightDirection;

        /// <summary>
        /// time the game is running for, maintained by the IndieEngine framework
        /// </summary>
        public GameTime gameTime;

        /// <summary>
        /// stores current shadow map texture
        /// </summary>
        public Texture2D shadowMap;
        /// <summary>
        /// sets transparency mode
        /// </summary>
        public TransparencyMode transparencyMode;
        /// <summary>
        /// maintains the decreasing opacity factor, ie when camera is in next state and 
        /// other coasters are disappearing because maximum visibility was reached
        /// </summary>
        public float alpha;

        /// <summary>
        /// active player 
        /// </summary>
        public int currentPlayer;
    }
}
