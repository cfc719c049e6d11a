/*
 * Loads a background from XML: a texture plus four colours read from child elements, which then
 * build an immutable Background. Open walks the root's children and dispatches on element name.
 * Colour elements go through ParseColor. Texture elements resolve their path against the XML
 * file's directory and call the supplied loader. Other elements are skipped. Stream and texture
 * loading come in as delegates, so the caller decides where files live.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Boost.Engine.Xml;

namespace Boost
{
	internal class Background
	{
		public readonly Texture2D	Texture;

		public readonly Color	BgA;		
		public readonly Color	BgB;
		public readonly Color	BgC;
		public readonly Color	Fringe;

		public Background(Texture2D t, InterfaceColors c)
			: this(t, c.BgA, c.BgB, c.BgC, c.Fringe) {}

		public Background(Texture2D t, Color bgA, Color bgB, Color bgC, Color f)
		{
			Texture = t;
			BgA = bgA;
			BgB = bgB;
			BgC = bgC;
			Fringe = f;
		}

		public static Background Open(
			string path, 
			Func<string, Stream> openStream, 
			Func<string, Texture2D> loadTexture2D
			)
		{
			Texture2D	texture		= null;
			// Defaults used when a colour element is absent; the texture stays null if no texture
			// element appears.
			Color		colorRed	= Color.Red;
			Color		colorGreen	= Color.Green;
			Color		colorBlue	= Color.Blue;
			Color		fringe	= Color.Black;
			using (var reader = new Boost.Engine.Xml.XmlReaderEx(XmlReader.Create(openStream(path), Boost.Engine.Xml.XmlReaderEx.Settings)))
			{
				reader.Read(); // xml

				// <background
				reader.ReadStartElement("background");

				while (reader.IsStartElement())
				{
					if (reader.Name == "color")
					{
						// A colour element with an unrecognised or missing name is ignored but
						// still consumed below.
						switch (reader.GetAttribute("name"))
						{
							case "red":
								colorRed = ParseColor(reader);
								break;

							case "green":
								colorGreen = ParseColor(reader);
								break;

							case "blue":
								colorBlue = ParseColor(reader);
								break;

							case "fringe":
								fringe = ParseColor(reader);
								break;
						}

						// Attributes must be read before these calls, because ReadStartElement
						// moves past the element's attributes; together the two calls consume an
						// empty element.
						reader.ReadStartElement("color");
						reader.ReadEndElement();
					}
					else if (reader.Name == "texture")
					{
						var texturePath = reader.GetAttribute("path");
						// For example, path "levels/a/bg.xml" with texture path "sky.png" gives
						// "levels/a/sky.png".
						texturePath = Path.Combine(Path.GetDirectoryName(path), texturePath);
						texture = loadTexture2D(texturePath);

						reader.ReadStartElement("texture");
						reader.ReadEndElement();
					}
					else
					{
						// So we can continue if new stuff is added
						reader.Skip();
					}
				}

				reader.ReadEndElement();
			}

			return new Background(texture, colorRed, colorGreen, colorBlue, fringe);
		}

		// Helper method in parsing background color
		private static Color ParseColor(XmlReader r)
		{
			var colorAttribute = r.GetAttribute("color");
			if (colorAttribute.Length != 7 || colorAttribute[0] != '#')
				throw new Exception("Colors should be html-style hex values, e.g. '#4E387E'.");
			// Each pair of hex digits becomes one channel; for "#4E387E" this gives red 78, green
			// 56 and blue 126.
			int red = Int32.Parse(colorAttribute.Substring(1,2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			int green = Int32.Parse(colorAttribute.Substring(3,2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			int blue = Int32.Parse(colorAttribute.Substring(5,2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			// Alpha is a 0–1 fraction that defaults to 1 (255); the cast truncates, so 0.5 gives
			// 127.
			int alpha = (int) (r.GetSingleAttribute("alpha", 1f) * 255f);

			return new Color(red, green, blue, alpha);
		}
	}
}
