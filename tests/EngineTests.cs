// Engine rules the jobs rest on, through the engine's own classes: content batches on the loading thread, the
// rendering thread's buffers, texture fonts and the XML reading helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Boost.Engine;
using Boost.Engine.Font;
using Boost.Engine.Loading;
using Boost.Engine.Rendering;
using Boost.Engine.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Boost.Tests
{
	public class EngineTests
	{
		[Fact]
		public void ContentBatchLoadsOnLoadingThreadAndLastReleaseUnloadsOnce()
		{
			using (var engine = new Engine())
			using (var gate = new ManualResetEventSlim())
			{
				// The gate holds DoLoadContent on the loading thread, so IsLoaded can be seen as
				// false before loading finishes.
				var batch = new TestBatch { OnLoad = () => gate.Wait() };
				ContentBatch calledBack = null;
				bool loadedInCallback = false;
				// The callback reads IsLoaded itself, so the batch must already count as loaded
				// when its callback runs.
				batch.Start(b => { loadedInCallback = b.IsLoaded; calledBack = b; });
				Assert.False(batch.IsLoaded);
				gate.Set();
				Wait(() => calledBack != null);
				Assert.Same(batch, calledBack);
				Assert.True(loadedInCallback);
				Assert.NotEqual(Environment.CurrentManagedThreadId, batch.LoadThread);

				// Loading leaves one reference and AddRef makes two, so this Release returns false
				// and keeps the content; the next one returns true.
				batch.AddRef();
				Assert.False(batch.Release());
				// Waits until any unload queued by the Release has run before checking IsLoaded.
				Flush();
				Assert.True(batch.IsLoaded);
				Assert.True(batch.Release());
				Flush();
				Assert.False(batch.IsLoaded);
				Assert.Equal(batch.LoadThread, batch.UnloadThread);
				// A Release past zero returns false and must not unload again, so Unloads stays 1.
				Assert.False(batch.Release());
				Flush();
				Assert.Equal(1, batch.Unloads);
			}
		}

		[Fact]
		public void ContentBatchKeepsLoadErrorForVerifyAndUnloadsNothing()
		{
			using (var engine = new Engine())
			{
				var error = new InvalidDataException("bad file");
				// DoLoadContent throws; the exception must be kept on the batch rather than reach
				// the test.
				var failed = new TestBatch { OnLoad = () => { throw error; } };
				bool? errorInCallback = null;
				failed.Start(b => errorInCallback = b.IsError);
				Wait(() => errorInCallback != null);
				Assert.True(errorInCallback);
				Assert.False(failed.IsLoaded);
				Assert.Same(error, failed.ErrorException);
				Assert.Same(error, Assert.Throws<InvalidDataException>(() => failed.Verify()));
				// Releasing the only reference still returns true, yet nothing is unloaded for
				// content that never loaded.
				Assert.True(failed.Release());
				Flush();
				Assert.Equal(0, failed.Unloads);

				// a failing callback is kept as the error too
				var callbackError = new InvalidOperationException("callback");
				var loaded = new TestBatch();
				// Loading succeeds and only the callback throws, so IsLoaded and IsError end up
				// both true.
				loaded.Start(b => { throw callbackError; });
				Wait(() => loaded.IsError);
				Assert.True(loaded.IsLoaded);
				Assert.Same(callbackError, Assert.Throws<InvalidOperationException>(() => loaded.Verify()));
			}
		}

		[Fact]
		public void StaticContentLoadsOnceAndUnloadsWhenTheLastHolderReleases()
		{
			using (var engine = new Engine())
			{
				int loads = 0;
				// The factory counts its calls; loads must end at 1 although two holders took a
				// reference.
				var shared = new StaticContent<TestBatch>(callback => { loads++; var b = new TestBatch(); b.Start(callback); return b; });
				shared.AddRef();
				shared.AddRef();
				var batch = shared.Content;
				Wait(() => batch.IsLoaded);
				// The first of two holders releases: the content stays loaded and is the same
				// instance.
				shared.Release();
				Flush();
				Assert.True(batch.IsLoaded);
				Assert.Same(batch, shared.Content);
				shared.Release();
				Flush();
				Assert.False(batch.IsLoaded);
				Assert.Null(shared.Content);
				Assert.Equal(1, loads);
			}
		}

		[Fact]
		public void LoadingServiceRunsInQueueOrderDrainsOnDisposeThenRunsInline()
		{
			using (var engine = new Engine())
			using (var gate = new ManualResetEventSlim())
			{
				var order = new List<int>();
				// This batch blocks the loading thread on the gate so the next five queue up
				// behind it.
				new TestBatch { OnLoad = () => gate.Wait() }.Start(null);
				for (int i = 0; i < 5; i++)
				{
					// Copies i for each closure; the loop shares one i, so capturing it directly
					// would give every closure its final value, 5.
					int n = i;
					new TestBatch { OnLoad = () => { lock (order) order.Add(n); } }.Start(null);
				}
				gate.Set();
				// Dispose must run every queued load before it returns, so order is complete and
				// in queue order right after.
				engine.Loader.Dispose();
				Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);

				var late = new TestBatch();
				// With the loader disposed, loading runs at once on the calling thread.
				late.Start(null);
				Assert.True(late.IsLoaded);
				Assert.Equal(Environment.CurrentManagedThreadId, late.LoadThread);
				// Cleared so Engine.Dispose does not dispose the loader a second time.
				engine.Loader = null;
			}
		}

		[Fact]
		public void RenderingServiceRendersInOrderOnItsThreadAndRecyclesByType()
		{
			GraphicsDevice.WaitForVerticalSync = false;
			// Not built through Engine, so Services is left alone.
			var renderer = new RenderingService();
			var log = new List<Recorded>();
			var a1 = renderer.GetBuffer<RecordedA>();
			var a2 = renderer.GetBuffer<RecordedA>();
			var b = renderer.GetBuffer<RecordedB>();
			var probe = new Probe();
			// Registered before rendering; Attach must then run on the rendering thread and
			// receive a device.
			renderer.AddService(typeof(Probe), probe);
			foreach (var buffer in new Recorded[] { a1, b, a2 })
			{
				buffer.Log = log;
				renderer.Render(buffer);
			}
			// Dispose must render everything queued, since the log is read right after.
			renderer.Dispose();

			Assert.Equal(new Recorded[] { a1, b, a2 }, log);
			Assert.NotEqual(Environment.CurrentManagedThreadId, a1.Thread);
			Assert.Equal(a1.Thread, probe.AttachThread);
			Assert.NotNull(probe.Graphics);
			Assert.Same(probe, a1.Probe);

			// Rendered buffers return to a pool per type: both RecordedA come back, in either
			// order, and the next RecordedA, with that pool empty, is a new one.
			var again = new[] { renderer.GetBuffer<RecordedA>(), renderer.GetBuffer<RecordedA>() };
			Assert.Contains(a1, again);
			Assert.Contains(a2, again);
			Assert.NotSame(again[0], again[1]);
			Assert.Same(b, renderer.GetBuffer<RecordedB>());
			Assert.DoesNotContain(renderer.GetBuffer<RecordedA>(), new[] { a1, a2 });
		}

		[Fact]
		public void EndFrameLetsCallerRunTwoFramesAheadThenWaitsForPresent()
		{
			GraphicsDevice.WaitForVerticalSync = false;
			var renderer = new RenderingService();
			using (var gate = new ManualResetEventSlim())
			{
				// Stall holds the rendering thread inside Render until the gate opens.
				var stall = new Stall { Gate = gate };
				renderer.Render(stall);
				renderer.BeginFrame(Color.Black);
				renderer.EndFrame();
				// Runs on a task so the test thread can check that this second frame is still
				// blocked after 300 ms.
				var second = Task.Run(() => { renderer.BeginFrame(Color.Black); renderer.EndFrame(); });
				Assert.False(second.Wait(300));
				gate.Set();
				// Opening the gate lets the renderer get past the stall, which must release the
				// waiting frame.
				Assert.True(second.Wait(5000));
				for (int i = 0; i < 10; i++)
				{
					renderer.BeginFrame(Color.Black);
					renderer.EndFrame();
				}
			}
			renderer.Dispose();
		}

		[Fact]
		public void TexFontOpensContentFontAndMeasuresStrings()
		{
			using (var engine = new Engine())
			{
				TexFont font = null;
				var batch = new TestBatch();
				// The font file and its textures are read through the batch's own file and content
				// loaders inside DoLoadContent.
				batch.OnLoad = () => font = TexFont.Open("/font/afflourish18shadow.texfont", batch.Open, batch.LoadXna<Texture2D>);
				batch.Start(null);
				Wait(() => batch.IsLoaded || batch.IsError);
				// Rethrows any load error, so a failed load fails here rather than at the null
				// font.
				batch.Verify();

				// 1/64 pixel units: ascender 896, descender -256, line height 1408; every printable
				// character has left 64, right 704, advance 768 except '?' (right 576)
				Assert.Equal(new Rectangle(11, 6, 53, 40), font.MeasureString(10, 20, "Boost\nGo"));
				// An empty string keeps x at 10 and width 0 but still takes one line: top 20 -
				// 896/64 = 6, height (896 + 256)/64 = 18.
				Assert.Equal(new Rectangle(10, 6, 0, 18), font.MeasureString(10, 20, ""));
				Assert.Equal(new Rectangle(10, 6, 0, 40), font.MeasureString(10, 20, "\n\n"));
				// One '?' runs from left 64 to right 576, so it starts 64/64 = 1 pixel right of x
				// = 10 and is (576 - 64)/64 = 8 pixels wide.
				Assert.Equal(new Rectangle(11, 6, 8, 18), font.MeasureString(10, 20, "?"));
				Assert.Equal(font.MeasureString(10, 20, "?"), font.MeasureString(10, 20, "\u00e9"));
			}
		}

		[Fact]
		public void XmlReaderExGivesEmptyElementsAnEndElement()
		{
			// Mixes empty elements with one that has content, so the same start and end calls must
			// work for both kinds.
			var xml = "<level><a x='1.5'/><a x='2'><b/></a><c/><d/></level>";
			using (var r = new XmlReaderEx(XmlReader.Create(new StringReader(xml))))
			{
				var xs = new List<float>();
				r.Read();
				r.ReadStartElement("level");
				while (r.IsStartElement("a"))
				{
					xs.Add(r.GetSingleAttribute("x"));
					// For the empty <a x='1.5'/> the reader must still offer an end element, so
					// ReadEndElement below works as for <a>...</a>.
					r.ReadStartElement("a");
					if (r.IsStartElement("b"))
					{
						r.ReadStartElement("b");
						r.ReadEndElement();
					}
					r.ReadEndElement();
				}
				Assert.Equal(new[] { 1.5f, 2f }, xs);
				Assert.True(r.IsStartElement("c"));
				// Skip passes the empty <c/> with no ReadEndElement needed.
				r.Skip();
				Assert.True(r.IsStartElement("d"));
				r.ReadStartElement("d");
				r.ReadEndElement();
				// Closes <level>, after which the reader is at end of input.
				r.ReadEndElement();
				Assert.True(r.EOF);
			}
		}

		[Fact]
		public void XmlAttributesRequiredThrowOptionalFallBackAllParseInvariant()
		{
			var culture = CultureInfo.CurrentCulture;
			// Under de-DE the comma is the decimal mark, so reading '1.5' as 1.5 shows the helpers
			// parse with the invariant culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var r = XmlReader.Create(new StringReader("<r f='1.5' i='-3' u='7' bad='x'><n>12</n><m>x</m></r>"));
				// Moves onto <r> so its attributes can be read.
				r.MoveToContent();
				Assert.Equal(1.5f, r.GetSingleAttribute("f"));
				Assert.Equal(-3, r.GetInt32Attribute("i"));
				Assert.Equal(7u, r.GetUInt32Attribute("u"));
				// A missing required attribute throws ArgumentNullException; one that is present
				// but unparsable throws FormatException.
				Assert.Throws<ArgumentNullException>(() => r.GetSingleAttribute("none"));
				Assert.Throws<FormatException>(() => r.GetInt32Attribute("bad"));
				// With a default given, a missing or unparsable attribute returns the default and
				// a valid one its parsed value.
				Assert.Equal(1.5f, r.GetSingleAttribute("f", 9f));
				Assert.Equal(9f, r.GetSingleAttribute("none", 9f));
				Assert.Equal(9, r.GetInt32Attribute("bad", 9));
				Assert.Equal(9u, r.GetUInt32Attribute("none", 9u));

				r.ReadStartElement("r");
				// The current element is <n>, not <m>, so this returns null and must leave the
				// reader in place for the next read.
				Assert.Null(r.ReadElement("m"));
				Assert.Equal(12, r.ReadInt32Element("n"));
				// <m> holds x, not an int, so the default 5 comes back, and the reader still moves
				// past <m> onto </r>.
				Assert.Equal(5, r.ReadInt32Element("m", 5));
				Assert.Equal(XmlNodeType.EndElement, r.NodeType);
			}
			finally
			{
				// Restores the culture so later tests do not run under de-DE.
				CultureInfo.CurrentCulture = culture;
			}
		}

		// Queues a batch behind everything already queued and waits for it, so earlier work has run.
		static void Flush()
		{
			// Relies on the loading service running batches in queue order.
			var marker = new TestBatch();
			marker.Start(null);
			Wait(() => marker.IsLoaded);
		}

		static void Wait(Func<bool> condition)
		{
			// Polls for up to 5 s and fails the test if the condition never becomes true.
			Assert.True(SpinWait.SpinUntil(condition, 5000), "timed out");
		}

		// The rendering and loading services as the program starts them, cleared afterwards.
		sealed class Engine : IDisposable
		{
			public readonly RenderingService Renderer;
			/// <summary>
			/// Not readonly so a test that disposes the loader itself can clear it.
			/// </summary>
			public LoadingService Loader;

			public Engine()
			{
				GraphicsDevice.WaitForVerticalSync = false;
				// Tests set the static Services slots here, and Dispose sets them back to null so
				// each test starts with none.
				Renderer = Services.RenderingService = new RenderingService();
				Loader = Services.LoadingService = new LoadingService();
			}

			public void Dispose()
			{
				if (Loader != null)
					Loader.Dispose();
				Renderer.Dispose();
				Services.LoadingService = null;
				Services.RenderingService = null;
			}
		}

		/// <summary>
		/// Exposes ContentBatch's protected Load, OpenFile and LoadXnaContent to the tests and
		/// records where and how often loading and unloading ran.
		/// </summary>
		sealed class TestBatch : ContentBatch
		{
			public Action OnLoad;
			public int LoadThread, UnloadThread, Unloads;

			public void Start(LoadContentCallback callback)
			{
				Load(callback);
			}

			public Stream Open(string filename)
			{
				return OpenFile(filename);
			}

			public T LoadXna<T>(string filename)
			{
				return LoadXnaContent<T>(filename);
			}

			protected override void DoLoadContent()
			{
				LoadThread = Environment.CurrentManagedThreadId;
				if (OnLoad != null)
					OnLoad();
			}

			protected override void DoUnloadContent()
			{
				UnloadThread = Environment.CurrentManagedThreadId;
				// Lets tests check that unloading happens once, or not at all after a failed load.
				Unloads++;
			}
		}

		public abstract class Recorded : IRenderBuffer
		{
			/// <summary>
			/// Appended to only on the rendering thread and read after the renderer is disposed.
			/// </summary>
			public List<Recorded> Log;
			public int Thread;
			public Probe Probe;

			public void Render(IServiceProvider services, GraphicsDevice graphics)
			{
				Thread = Environment.CurrentManagedThreadId;
				Probe = services.GetService<Probe>();
				Log.Add(this);
			}
		}

		/// <summary>
		/// Two distinct types so the per-type buffer pools can be told apart.
		/// </summary>
		public sealed class RecordedA : Recorded
		{
		}

		public sealed class RecordedB : Recorded
		{
		}

		public sealed class Probe : IRenderService
		{
			public int AttachThread;
			public GraphicsDevice Graphics;

			public void Attach(IServiceProvider services, GraphicsDevice graphics)
			{
				AttachThread = Environment.CurrentManagedThreadId;
				Graphics = graphics;
			}
		}

		/// <summary>
		/// Blocks the rendering thread until Gate is set, to test how far the caller's frames may
		/// run ahead of it.
		/// </summary>
		public sealed class Stall : IRenderBuffer
		{
			public ManualResetEventSlim Gate;

			public void Render(IServiceProvider services, GraphicsDevice graphics)
			{
				Gate.Wait();
			}
		}
	}
}
