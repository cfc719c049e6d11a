using System.Xml;
using Boost.Engine.Xml;
using Microsoft.Xna.Framework;

namespace Boost
{
	/// <summary>
	/// Represents an area of the level in which the camera zooms
	/// </summary>
	struct CameraZoom
	{
		/// <summary>
		/// The center of the zoom area
		/// </summary>
		public Vector2 Position;

		/// <summary>
		/// The radius of the zoom area
		/// </summary>
		public float Radius;

		/// <summary>
		/// The zoom level inside the area
		/// </summary>
		public float Zoom;

		/// <summary>
		/// The speed of zooming
		/// </summary>
		public float ZoomPerSecond;

		/// <summary>
		/// Processes XML for a camera zoom area
		/// </summary>
		/// <param name="r">The XML stream.</param>
		/// <param name="l">The level being loaded.</param>
		/// <param name="b">The base being loaded.</param>
		public static void ReadXml(XmlReader r, Level l, int b)
		{
			// read attributes
			CameraZoom zoom = new CameraZoom();
			// Every attribute is required and is read before the element is consumed, because the
			// reader's attributes belong to the start element.
			zoom.Position = new Vector2(r.GetSingleAttribute("x"), r.GetSingleAttribute("y"));
			zoom.Radius = r.GetSingleAttribute("radius");
			zoom.Zoom = r.GetSingleAttribute("zoom");
			zoom.ZoomPerSecond = r.GetSingleAttribute("zps");

			// read element
			r.ReadStartElement("camerazoom");
			// Child content is not expected; ReadEndElement expects the end tag right after the
			// start element.
			r.ReadEndElement();

			// record zoom area
			l.CameraZooms.Add(zoom);
		}
	}
}
