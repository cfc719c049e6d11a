using System.Collections.Generic;
using System.Xml;
using Boost.Engine.Xml;
using Microsoft.Xna.Framework;

namespace Boost
{
	/// <summary>
	/// Represents a routed section of a route
	/// </summary>
	struct RouteSegment
	{
		/// <summary>
		/// The start of the segment
		/// </summary>
		public Vector2 Start;

		/// <summary>
		/// The end of the segment
		/// </summary>
		public Vector2 End;

		/// <summary>
		/// The normalized direction of the segment
		/// </summary>
		public Vector2 Direction;

		/// <summary>
		/// The length of the segment
		/// </summary>
		public float Length;

		/// <summary>
		/// Initializes a new instance of the <see cref="RouteSegment"/> struct.
		/// </summary>
		/// <param name="start">The start point of the segment.</param>
		/// <param name="end">The end point of the segment.</param>
		/// <param name="direction">The direction of the segment.</param>
		/// <param name="length">The length of the segment.</param>
		public RouteSegment(Vector2 start, Vector2 end, Vector2 direction, float length)
		{
			// copy parameters
			Start = start;
			// Direction must be normalized; GetPoint scales it by a distance along the segment.
			End = end;
			Direction = direction;
			Length = length;
		}
	}


	/// <summary>
	/// Represents a complete route
	/// </summary>
	class Route
	{
		/// <summary>
		/// The length of the route
		/// </summary>
		public float Length;

		/// <summary>
		/// The segments of the route
		/// </summary>
		public List<RouteSegment> Segments;

		/// <summary>
		/// Initializes a new instance of the <see cref="Route"/> class.
		/// </summary>
		public Route()
		{
			// Length is not kept up to date here; ReadXml sums it only over segments that are not
			// degenerate.
			Segments = new List<RouteSegment>();
		}

		/// <summary>
		/// Gets the point on the route at the specified distance along the route path.
		/// </summary>
		/// <param name="x">The distance into the route.</param>
		/// <returns>A point in World space</returns>
		public Vector2 GetPoint(float x)
		{
			// config error?
			if (Segments.Count == 0)
			{
				// return the origin
				return Vector2.Zero;
			}

			// before the start?
			if (x < 0.0f)
			{
				// use the first point
				return Segments[0].Start;
			}

			// search for the segment
			foreach (RouteSegment segment in Segments)
			{
				// point is on this segment?
				if (x < segment.Length)
				{
					// return point
					return segment.Start + segment.Direction * x;
				}

				// decrement distance
				x -= segment.Length;
			}

			// return the end point of the route
			RouteSegment last = Segments[Segments.Count - 1];
			// Past the end of the route, the point is clamped to the last vertex.
			return last.Start + last.Direction * last.Length;
		}

		/// <summary>
		/// Processes XML for the given route
		/// </summary>
		/// <param name="r">The XML stream.</param>
		/// <param name="l">The level being loaded.</param>
		/// <param name="b">The base we are using the route for.</param>
		public static void ReadXml(XmlReader r, Level l, int b)
		{
			// create a new route
			Route route = new Route();

			// check base type
			if (l.Bases[b] is Thwamp)
			{
				// set route on thwamp
				Thwamp thwamp = (Thwamp)l.Bases[b];
				// The route is attached before it is filled in; the same object is filled below,
				// so the owner sees the finished segments.
				thwamp.Route = route;
			}
			else
			{
				// otherwise it is the camera route
				l.CameraRoute = route;
			}

			// read vertices of route
			List<Vector2> vertices = new List<Vector2>();

			// read start of route
			r.ReadStartElement("route");

			// read vertices
			l.ReadVertices(r, vertices);

			// read end of route
			r.ReadEndElement();

			// generate route
			route.Length = 0.0f;
			// Fewer than two vertices give an empty route, and GetPoint returns the origin for it.
			route.Segments.Clear();
			for (int v = 1; v < vertices.Count; ++v)
			{
				// read segment
				Vector2 end = vertices[v];
				Vector2 start = vertices[v - 1];
				// Zero-length segments are skipped, because delta / length would produce NaN,
				// which ThrowNaN turns into an exception.
				Vector2 delta = end - start;
				float length = delta.Length();

				// is this a trivial segment?
				if (length > 0.0f)
				{
					// record segment
					RouteSegment segment = new RouteSegment(start, end, delta / length, length);

					// increase length
					route.Length += length;

					// record segment
					route.Segments.Add(segment);
				}
			}
		}
	}
}
