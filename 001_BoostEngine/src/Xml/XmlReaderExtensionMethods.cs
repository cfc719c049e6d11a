/*
 * Reads typed numbers from attributes and from element text, using the invariant culture. The
 * element readers consume the element through ReadElementContentAsString, which throws
 * XmlException unless the reader is on an element with that local name and no namespace, even in
 * the overloads with defaults. Defaults therefore cover missing attributes and unparsable text,
 * including the empty text of <a/>, but not a missing element.
 */
using System.Globalization;
using System.Xml;

namespace Boost.Engine.Xml
{
	public static class XmlReaderExtensionMethods
	{
		/// <summary>
		/// Throws if the attribute is missing or not a number; the overload that takes defaultValue
		/// returns defaultValue instead.
		/// </summary>
		public static float GetSingleAttribute(this XmlReader r, string name)
		{
			// Parse with a provider also accepts thousands separators, so "1,000" parses here but
			// falls back to the default in the other overload, which allows only
			// NumberStyles.Float.
			return float.Parse(r.GetAttribute(name), CultureInfo.InvariantCulture);
		}

		public static float GetSingleAttribute(this XmlReader r, string name, float defaultValue)
		{
			float value;
			bool success = float.TryParse(r.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
			return success ? value : defaultValue;
		}

		public static int GetInt32Attribute(this XmlReader r, string name)
		{
			return int.Parse(r.GetAttribute(name), CultureInfo.InvariantCulture);
		}

		public static int GetInt32Attribute(this XmlReader r, string name, int defaultValue)
		{
			int value;
			bool success = int.TryParse(r.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			return success ? value : defaultValue;
		}

		public static uint GetUInt32Attribute(this XmlReader r, string name)
		{
			return uint.Parse(r.GetAttribute(name), CultureInfo.InvariantCulture);
		}

		public static uint GetUInt32Attribute(this XmlReader r, string name, uint defaultValue)
		{
			uint value;
			// Unlike the other readers with defaults, this one parses with the current culture.
			bool success = uint.TryParse(r.GetAttribute(name), out value);
			return success ? value : defaultValue;
		}

		public static string ReadElement(this XmlReader r, string name)
		{
			// Returns null and leaves the reader in place when it is not on a start element with
			// this name; IsStartElement first skips whitespace and comments.
			return r.IsStartElement(name) ? r.ReadElementContentAsString(name, "") : null;
		}

		public static float ReadSingleElement(this XmlReader r, string name)
		{
			return float.Parse(r.ReadElementContentAsString(name, ""), CultureInfo.InvariantCulture);
		}

		public static float ReadSingleElement(this XmlReader r, string name, float defaultValue)
		{
			float value;
			bool success = float.TryParse(r.ReadElementContentAsString(name, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
			return success ? value : defaultValue;
		}

		public static int ReadInt32Element(this XmlReader r, string name)
		{
			return int.Parse(r.ReadElementContentAsString(name, ""), CultureInfo.InvariantCulture);
		}

		public static int ReadInt32Element(this XmlReader r, string name, int defaultValue)
		{
			int value;
			bool success = int.TryParse(r.ReadElementContentAsString(name, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			return success ? value : defaultValue;
		}
	}
}
