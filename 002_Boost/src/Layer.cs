/*
 * Builds render layers from level XML. Each layer element becomes a Layer stored under its id in
 * the level's artwork, and any nested start elements are read the same way, recursively, before
 * the closing tag is consumed.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml;
using Boost.Engine.Xml;

namespace Boost
{
    internal class Layer
    {
        public int Id;
        public float Depth;
        public float InvParallax;
        public bool IsAvatarLayer;

        public Layer(int id, float parallax)
        {
            Id = id;
            Depth = id;
            // Parallax defaults to 1 when the attribute is missing, which gives InvParallax 0; a
            // parallax of 0.25 gives 0.75. Depth is simply the id.
            InvParallax = 1f - parallax;
            IsAvatarLayer = false;
        }

        public Vector2 PackDepthInvParallax()
        {
            return new Vector2(Depth, InvParallax);
        }

        public static void ReadXml(XmlReader r, Level l)
        {
            int id = r.GetInt32Attribute("id");
            string name = r.GetAttribute("name");
            float parallax = r.GetSingleAttribute("parallax", 1f);

            Layer layer = new Layer(id, parallax);

            if (string.Equals(name, "avatars", StringComparison.OrdinalIgnoreCase))
            {
                layer.IsAvatarLayer = true;
            }

            l.Artwork.Layers.Add(id, layer);

            r.ReadStartElement("layer");
            while (r.IsStartElement())
            {
                ReadXml(r, l);
            }
            r.ReadEndElement();
        }
    }
}
