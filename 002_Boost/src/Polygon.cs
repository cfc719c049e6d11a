/*
 * Reads a polygon figure from a level's XML, filling its layer, hollow flag, edging path and
 * vertices, then hands it to the level's artwork.
 */
#region Using Statements

using System;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using Boost.Engine.Xml;

#endregion // Using Statements

namespace Boost
{
    internal class Polygon : Figure
    {
        #region Static Methods

        public static void ReadXml(XmlReader r, Level l, int b)
        {
            Polygon p = new Polygon();
            l.AddEntity(b, p);
            p.Base = b;

            // Attributes are read before ReadStartElement moves the reader past the start tag; a
            // missing layer gives 0.
            p.Layer = r.GetInt32Attribute("layer", 0);

            string attr = r.GetAttribute("hollow");
            // Only the exact text "true" makes the polygon hollow.
            if (attr != null && attr == "true")
            {
                p.IsHollow = true;
            }

            p.Edging = r.GetAttribute("edging");
            if (!String.IsNullOrEmpty(p.Edging))
            {
                // A relative edging path is resolved against the directory of the level file.
                p.Edging = Path.Combine(Path.GetDirectoryName(l.Filename), p.Edging);
            }

            r.ReadStartElement("polygon");

            l.ReadVertices(r, p.Vertices);

            r.ReadEndElement();

            l.Artwork.AddPolygon(l, p);
        }

        #endregion // Static Methods

        #region Fields

        public int Base;
        public int Layer;
        public bool IsHollow;
        public string Edging;

        #endregion // Fields
    }
}
