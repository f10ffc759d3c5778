/*
 * Base type for objects placed in a level. It holds the element type, a base position, an optional
 * collider and the XML attribute round trip. Subclasses override Initialize, Reset and the
 * save/load pair, calling the base versions first so basePosition is handled before their own
 * values. The Load helpers return 0 or false when an attribute is absent, so absent values load as
 * defaults instead of failing.
 */
using System;
using Microsoft.Xna.Framework;
using IndieEngine.Components;
using IndieEngine;
using System.Globalization;
using System.Xml.Linq;

namespace GameSample
{
    public class Element
    { 
        public Level.ElementType elementType;
        /// <summary>
        /// The placement position. Reset implementations restore the live position from it.
        /// </summary>
        public Vector3 basePosition;
        public Polygon collider;
        public bool doNotSave;

        public Level.ElementType ElementType
        {
            get { return elementType; }
        }

        public Vector3 BasePosition
        {
            get { return basePosition; }
            set { this.basePosition = value; }
        }

        public Element(Level.ElementType elementType)
        {
            this.elementType = elementType;
        }

        public virtual void Initialize()
        { 
        }

        public int modelIndex;

        public int GetKey()
        {
            // The cast truncates toward zero, as in the AdvancedElement version.
            return (int)basePosition.X;
        }

        // overide these to add own values
        public virtual void Reset()
        {
        }

        public virtual void SaveAttributes(System.Xml.Linq.XElement xElement)
        {
            basePosition.ToXML(xElement, "basePosition");
        }
        public virtual void LoadAttributes(System.Xml.Linq.XElement xElement)
        {
            basePosition = basePosition.FromXML(xElement, "basePosition");
        }

        protected float LoadFloatAttribute(string attribute, XElement xElement)
        {
            // Parsing uses the invariant culture, matching how the subclasses write their floats.
            // A present but malformed value makes float.Parse throw.
            if (xElement.Attribute(attribute) != null)
                return float.Parse(xElement.Attribute(attribute).Value, CultureInfo.InvariantCulture);
            else
                return 0;
        }
        protected int LoadIntAttribute(string attribute, XElement xElement)
        {
            // An attribute that is present but malformed or out of int range makes int.Parse
            // throw.
            if (xElement.Attribute(attribute) != null)
                return int.Parse(xElement.Attribute(attribute).Value, CultureInfo.InvariantCulture);
            else
                return 0;
        }
        protected bool LoadBoolAttribute(string attribute, XElement xElement)
        {
            // bool.Parse accepts the True and False text that bool.ToString writes, without regard
            // to case.
            if (xElement.Attribute(attribute) != null)
                return bool.Parse(xElement.Attribute(attribute).Value);
            else
                return false;
        }

    }
}
