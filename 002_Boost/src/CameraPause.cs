/*
 * Reads one camerapause element into a value holding a position, a radius and a pause time,
 * consumes the empty element, and appends the value to the level's CameraPauses list; since it is
 * a struct, the list stores its own copy.
 */
using Microsoft.Xna.Framework;
using System.Xml;
using Boost.Engine.Xml;

namespace Boost
{
    internal struct CameraPause
    {
        public Vector2 Position;
        public float Radius;
        public float PauseTime;

        public static void ReadXml(XmlReader r, Level l, int b)
        {
            CameraPause cameraPause = new CameraPause();

            cameraPause.Position = new Vector2(r.GetSingleAttribute("x"), r.GetSingleAttribute("y"));
            cameraPause.Radius = r.GetSingleAttribute("radius");
            cameraPause.PauseTime = r.GetSingleAttribute("pause");

            r.ReadStartElement("camerapause");
            r.ReadEndElement();

            l.CameraPauses.Add(cameraPause);
        }
    }
}
