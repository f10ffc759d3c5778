/*
 * An empty component that only passes its owner to the base constructor.
 */
using Microsoft.Xna.Framework;

namespace IndieEngine.Components
{
    public class TemplateComponent : GameObjectComponent
    {
        public TemplateComponent(GameObject owner) : base(owner) { }
    }
}
