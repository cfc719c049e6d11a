using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Boost.Engine.Loading;
using Boost.Engine.Lifetime;
using Boost.Engine.Rendering;
using Boost.Engine.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Boost
{
	/// <summary>
	/// "fetches" textures for levels so the loading screen is informative
	/// and avoids loading screen -> actual level -> actual level + some polygons
	/// and also provides a check in the first loading screen so we don't go to the main menu without artwork
	/// (memory handling but leading to less loading viz. the whole reason for memory handling)
	/// </summary>
	class ArtworkPreload : Boost.Engine.Lifetime.IReferenceCount
	{
		private ContentBatch batch;

		private List<string> levelPaths;
		private Dictionary<string, ArtworkTexture> textures;

		public ArtworkPreload(ContentBatch b)
		{
			batch = b;
			levelPaths = new List<string>();
			textures = new Dictionary<string, ArtworkTexture>();
		}

		public void AddLevel(string path)
		{
			levelPaths.Add(path);
		}

		public void DoLoadContent(Func<string, Stream> openStream,
			Func<string, Texture2D> loadTexture2D)
		{
			foreach (var path in levelPaths)
				PreloadLevel(path, openStream, loadTexture2D);
		}

		/// <summary>
		/// Only the top-level elements after the leading layer elements are scanned. The reader
		/// must end at the closing level tag for ReadEndElement to succeed.
		/// </summary>
		private void PreloadLevel(string path, Func<string, Stream> openStream,
			Func<string, Texture2D> loadTexture2D)
		{
			string basePath = Path.GetDirectoryName(path);

			// read the level file
			using (var r = new XmlReaderEx(XmlReader.Create(openStream(path), XmlReaderEx.Settings)))
			{
				r.Read();
				r.ReadStartElement("level");
				while (r.IsStartElement("layer"))
					r.Skip();
				PreloadElements(basePath, r, openStream, loadTexture2D);
				r.ReadEndElement();
			}
		}

		private void PreloadElements(string basePath, XmlReader r,
			Func<string, Stream> openStream, Func<string, Texture2D> loadTexture2D)
		{
			while (r.IsStartElement())
			{
				switch (r.Name)
				{
					// Container elements are walked recursively so that artwork inside them is
					// preloaded too.
					case "thwamp":
					case "rotator":
					case "hinge":

						// have children
						r.ReadStartElement();
						PreloadElements(basePath, r, openStream, loadTexture2D);
						r.ReadEndElement();
						break;

					case "polygon":
						string edging = r.GetAttribute("edging");
						if(!string.IsNullOrEmpty(edging))
						{
							edging = Path.Combine(basePath, edging);
							Preload(edging, openStream, loadTexture2D);
						}
						r.Skip();
						break;

					case "sprite":
					case "background":
						string spritePath = r.GetAttribute("path");
						// A missing path attribute gives null, and Path.Combine then throws.
						spritePath = Path.Combine(basePath, spritePath);
						Preload(spritePath, openStream, loadTexture2D);
						r.Skip();
						break;

					default:
						r.Skip();
						break;
				}
			}
		}

		private void Preload(string path, Func<string, Stream> openStream,
			Func<string, Texture2D> loadTexture2D)
		{
			// the game seems a bit inconsistent regarding case of paths
			// and those are, after all, cusomizable paths!
			// GitHub Issue #3
			path = path.ToLowerInvariant();

			if (textures.ContainsKey(path))
				return;

			ArtworkTexture texture;

			// .xbg files are composite backgrounds opened through Background.Open. Everything else
			// is loaded as a single texture.
			if (Path.GetExtension(path) == ".xbg")
				texture = new ArtworkTexture(Background.Open(path, openStream, loadTexture2D));
			else
				texture = new ArtworkTexture(loadTexture2D(path));

			textures.Add(path, texture);
		}

		public ArtworkTexture GetTexture(string path)
		{
			path = path.ToLowerInvariant();

			ArtworkTexture texture;
			if (textures.TryGetValue(path, out texture))
				return texture;

			throw new FileNotFoundException(string.Format("Can't load texture '{0}'.", path));
		}

		/// <summary>
		/// Clearing the dictionaries drops references without disposing anything. The textures stay
		/// owned by the content loader.
		/// </summary>
		public void DoUnloadContent()
		{
			levelPaths.Clear();
			textures.Clear();
		}

		/// <summary>
		/// The reference count is delegated to the batch, so this object lives exactly as long as
		/// the batch's content.
		/// </summary>
		public void AddRef()
		{
			batch.AddRef();
		}

		public bool Release()
		{
			return batch.Release();
		}
	}
}
