/*
 * Holds a loaded level as a list of bases, each owning entities, plus camera data, per-kind entity
 * lists and artwork, and drives their update, render, reset and freeze. Open runs DoLoadContent
 * through the inherited Load, which adds a Static base at index 0 and reads the level XML: layers
 * first, then other elements dispatched by tag name into base 0. After parsing, each entity is
 * untransformed against its base and the artwork is built. Entities enter the awake lists through
 * WakeEntity or WakeRender and stay until their callback returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Boost.Engine;
using Boost.Engine.Loading;
using System.Xml;
using Boost.Engine.Xml;
using Boost.Engine.Lifetime;
using Box2D.XNA;

namespace Boost
{
	class Level : ContentBatch
	{
		/// <summary>
		/// With this rate, bgLerp climbs from 0 to 1 over 3 units of the time passed to Update.
		/// </summary>
		const float BgLerpRate = 1f / 3f;
		public string Filename;

		public List<Base> Bases;
		public Route CameraRoute;
		public List<CameraPause> CameraPauses;
		public List<CameraZoom> CameraZooms;

		/// <summary>
		/// Blends from the old to the new background colors by bgLerp; at 1 it is exactly
		/// bgColorsB.
		/// </summary>
		public InterfaceColors BgColors => InterfaceColors.Lerp(bgColorsA, bgColorsB, bgLerp);

		public List<Bumper> Bumpers;
		public List<Trap> Traps;
		public List<Gate> Gates;
		public List<Health> Healths;
		public List<Checkpoint> Checkpoints;

		public bool BuiltPhysics;
		public Artwork Artwork;
		List<Entity> AwakeEntities;
		List<Entity> RenderAwakeEntities;

		InterfaceColors bgColorsA, bgColorsB;
		float bgLerp;
		bool bgSet;

		public Level()
		{
			Bases = new List<Base>();
			CameraPauses = new List<CameraPause>();
			CameraZooms = new List<CameraZoom>();

			Bumpers = new List<Bumper>();
			Traps = new List<Trap>();
			Gates = new List<Gate>();
			Healths = new List<Health>();
			Checkpoints = new List<Checkpoint>();

			Artwork = new Artwork();
			AwakeEntities = new List<Entity>();
			RenderAwakeEntities = new List<Entity>();

			bgColorsA = bgColorsB = InterfaceColors.Blue;
			bgLerp = 1f;
		}

		/// <summary>
		/// The first call snaps to the colors with no fade; later calls fade from the current
		/// blend, so a change made mid-fade starts from the halfway color rather than jumping.
		/// </summary>
		public void SetBgColors(InterfaceColors bgC)
		{
			if (!bgSet)
			{
				bgColorsA = bgColorsB = bgC;
				bgLerp = 1f;
				bgSet = true;
			}
			else
			{
				bgColorsA = BgColors;
				bgColorsB = bgC;
				bgLerp = 0f;
			}
		}

		public void BuildPhysics(World physics)
		{
			foreach (var b in Bases)
				b.BuildPhysics(this, physics);

			BuiltPhysics = true;
		}

		public void Update(double time)
		{
			// Clamped at 1 so the fade stops; for example, at 0 with time 1.5, bgLerp becomes 0.5.
			bgLerp = Math.Min(bgLerp + (float)time * BgLerpRate, 1f);

			foreach (var b in Bases)
				b.Update(time);

			// When an entity's Update returns false it is removed, and i is stepped back so the
			// next entity, shifted into slot i, is not skipped.
			for (int i = 0; i < AwakeEntities.Count; i++)
			{
				if (!AwakeEntities[i].Update(time))
				{
					AwakeEntities.RemoveAt(i);
					i--;
				}
			}
		}

		public void Render(Camera camera, RenderDebug2D d)
		{
			foreach (var b in Bases)
			{
				b.Render(d);
				foreach (var e in b.Entities)
					e.Render(camera, b, d);
			}
		}

		public void RenderAwake(Camera camera)
		{
			// Same removal pattern as Update: a false return drops the entity, and stepping i back
			// keeps the next one from being skipped.
			for (int i = 0; i < RenderAwakeEntities.Count; i++)
			{
				if (!RenderAwakeEntities[i].AwakeRender(camera))
				{
					RenderAwakeEntities.RemoveAt(i);
					i--;
				}
			}
		}

		public void Reset()
		{
			foreach (var b in Bases)
			{
				b.Reset();

				foreach (var e in b.Entities)
					e.Reset();
			}
		}

		public void Freeze()
		{
			foreach (var b in Bases)
				b.Freeze();
		}

		/// <summary>
		/// The Contains check keeps an entity from being added twice, so it is updated at most once
		/// per frame.
		/// </summary>
		public void WakeEntity(Entity entity)
		{
			if (!AwakeEntities.Contains(entity))
				AwakeEntities.Add(entity);
		}

		public void WakeRender(Entity entity)
		{
			if (!RenderAwakeEntities.Contains(entity))
				RenderAwakeEntities.Add(entity);
		}

		public static Level Open(string filename)
		{
			var level = new Level();

            level.Load(delegate()
			{
				level.DoLoadContent(filename);
			});

			return level;
		}

		protected void DoLoadContent(string filename)
		{
			Filename = filename;
			
			// The Static base always sits at index 0, which is the base index that top-level
			// elements are read into.
			Bases.Clear();
			Bases.Add(new Static());

			using (var xr = new XmlReaderEx(XmlReader.Create(OpenFile(filename), XmlReaderEx.Settings)))
			{
				xr.Read();
				xr.ReadStartElement("level");

				while (xr.IsStartElement("layer"))
					Layer.ReadXml(xr, this);

				ReadElements(xr, 0);

				xr.ReadEndElement();
			}
			
			// This runs only after the whole file is read, so every entity is already attached to
			// its base.
			foreach (var b in Bases)
				foreach (var e in b.Entities)
					e.UnTransform(b);

			Artwork.Build(this, GraphicsDevice);
		}

		protected override void DoUnloadContent()
		{
			SafeDispose.Dispose(ref Artwork);
		}

		/// <summary>
		/// Returns the new base's index, which callers pass to AddEntity or ReadElements as the
		/// parent.
		/// </summary>
		public int AddBase(Base newBase)
		{
			int index = Bases.Count;
			Bases.Add(newBase);
			return index;
		}

		public void AddEntity(int parent, Entity newEntity)
		{
			Bases[parent].Entities.Add(newEntity);
		}

		public void ReadElements(
			XmlReader r,
			int b)
		{
			while (r.IsStartElement())
			{
				// An unknown tag name throws from the dictionary lookup, and each handler must
				// consume its element or the loop will not advance.
				ReadXmlFunc read = readXml[r.Name];

				read(r, this, b);
			}
		}

		delegate void ReadXmlFunc(
			XmlReader r,
			Level l,
			int b);

		static readonly Dictionary<string, ReadXmlFunc> readXml =
			new Dictionary<string, ReadXmlFunc>
		{
			{ "thwamp", Thwamp.ReadXml },
			{ "rotator", Rotator.ReadXml },
			{ "hinge", Hinge.ReadXml },
			{ "route", Route.ReadXml },
			{ "pivot", Rotator.ReadPivotXml },
			{ "hingepoint", Hinge.ReadPointXml },
			{ "polygon", Polygon.ReadXml },
			{ "gate", Gate.ReadXml },
			{ "trap", Trap.ReadXml },
			{ "bumper", Bumper.ReadXml },
			{ "checkpoint", Checkpoint.ReadXml },
			{ "trigger", Trigger.ReadXml },
			{ "health", Health.ReadXml },
			{ "camerapause", CameraPause.ReadXml },
			{ "camerazoom", CameraZoom.ReadXml },
			{ "sprite", Boost.Artwork.ReadSpriteXml },
			{ "background", Boost.Artwork.ReadBackgroundXml }
		};

		/// <summary>
		/// Reads consecutive vertex elements, each with x and y attributes, and appends them in
		/// file order; it stops at the first element that is not a vertex.
		/// </summary>
		public void ReadVertices(
			XmlReader r,
			List<Vector2> vertices)
		{
			while (r.IsStartElement("vertex"))
			{
				Vector2 v = new Vector2(
					r.GetSingleAttribute("x"),
					r.GetSingleAttribute("y"));

				vertices.Add(v);

				r.ReadStartElement("vertex");
				r.ReadEndElement();
			}
		}
	}
}
