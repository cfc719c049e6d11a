/*
 * Wraps an XmlReader and forwards every member to it, but reports an empty element such as <a/> as
 * a start element followed by a synthetic EndElement. Read sets isOnFakeEndElement instead of
 * advancing, NodeType reports EndElement while that flag is set, and the next Read clears the flag
 * and advances. Skip is rebuilt from Read, NodeType and Depth so that it also passes the synthetic
 * end elements.
 */
using BE=Boost.Engine;
using System;
using System.Xml;

namespace Boost.Engine.Xml
{
	public class XmlReaderEx : XmlReader
	{
		/// <summary>
		/// With CloseInput set, closing a reader created from these settings also closes its input.
		/// </summary>
		public static readonly XmlReaderSettings Settings = new XmlReaderSettings() { CloseInput = true };

		XmlReader xml;
		bool isOnFakeEndElement;

		public XmlReaderEx(XmlReader wrap)
		{
			xml = wrap;
			isOnFakeEndElement = false;
		}

		public override int AttributeCount { get { return xml.AttributeCount; } }
		public override string BaseURI { get { return xml.BaseURI; } }
		public override int Depth { get { return xml.Depth; } }
		public override bool EOF { get { return xml.EOF; } }
		public override bool HasValue { get { return xml.HasValue; } }
		public override bool IsEmptyElement { get { return xml.IsEmptyElement; } }
		public override string LocalName { get { return xml.LocalName; } }
		public override string NamespaceURI { get { return xml.NamespaceURI; } }
		public override XmlNameTable NameTable { get { return xml.NameTable; } }
		public override string Prefix { get { return xml.Prefix; } }
		public override ReadState ReadState { get { return xml.ReadState; } }
		public override string Value { get { return xml.Value; } }

		public override void Close()
		{
			xml.Close();
		}

		/// <summary>
		/// Disposes the wrapped reader and clears the field, so later calls on this wrapper reach a
		/// null reader.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				xml.Dispose();
				xml = null;
			}
		}

		public override string GetAttribute(int i)
		{
			return xml.GetAttribute(i);
		}

		public override string GetAttribute(string name, string namespaceURI)
		{
			return xml.GetAttribute(name, namespaceURI);
		}

		public override string GetAttribute(string name)
		{
			return xml.GetAttribute(name);
		}

		public override string LookupNamespace(string prefix)
		{
			return xml.LookupNamespace(prefix);
		}

		public override bool MoveToAttribute(string name, string ns)
		{
			return xml.MoveToAttribute(name, ns);
		}

		public override bool MoveToAttribute(string name)
		{
			return xml.MoveToAttribute(name);
		}

		public override bool MoveToElement()
		{
			return xml.MoveToElement();
		}

		public override bool MoveToFirstAttribute()
		{
			return xml.MoveToFirstAttribute();
		}

		public override bool MoveToNextAttribute()
		{
			return xml.MoveToNextAttribute();
		}

		public override bool ReadAttributeValue()
		{
			return xml.ReadAttributeValue();
		}

		public override void ResolveEntity()
		{
			xml.ResolveEntity();
		}

		public override bool Read()
		{
			if (isOnFakeEndElement)
			{
				isOnFakeEndElement = false;
				return xml.Read();
			}

			// For <a/> the inner reader stays where it is, so Depth, LocalName and IsEmptyElement
			// still describe the element while NodeType says EndElement.
			if (xml.NodeType == XmlNodeType.Element && xml.IsEmptyElement)
			{
				isOnFakeEndElement = true;
				return true;
			}

			return xml.Read();
		}

		public override XmlNodeType NodeType
		{
			get
			{
				if (isOnFakeEndElement)
					return XmlNodeType.EndElement;
				return xml.NodeType;
			}
		}

		public override void Skip()
		{
			MoveToElement();
			if (NodeType == XmlNodeType.Element)
			{
				// The synthetic end of <a/> has the element's own depth, so it stops the loop; for
				// <a><b/></a> the reads visit b, b's synthetic end and then </a>.
				var d = Depth;
				while (Read() && d < Depth) ;
				// If reading ran out first, there is no end element to step past.
				if (NodeType != XmlNodeType.EndElement)
					return;
			}
			Read();
		}
	}
}
