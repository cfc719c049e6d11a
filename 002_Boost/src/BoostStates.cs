/*
 * Holds the screen-page presets, the game-state base class and two simple states, plus helpers for
 * fading interface elements and for avatar colors. States run through Update, called by the game
 * loop. StateLoadBatchA waits until Globals.BatchA reports it is loaded, then switches to
 * StateMenuPressStart. StateMenuFadeOut shows the empty QuitFadeOut page and quits the game once
 * the interface reports that screen active. InterfaceElementsAlpha turns InterfaceElements flags
 * into per-element opacities that can be blended, and AvatarColor keeps a fixed table of player
 * colors with their particle types.
 */
using System;
using Boost;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Boost
{
	/// <summary>
	/// Read-only ScreenPage presets shared by the states; StateMenuFadeOut passes QuitFadeOut to
	/// Globals.Interface.SetScreen.
	/// </summary>
	static class Pages
	{
		public static readonly ScreenPage QuitFadeOut = new ScreenPage
		(
			InterfaceColors.None,
			InterfaceElements.None,
			PageElements.None,
			null,
			null
		);
		public static readonly ScreenPage PressStart = new ScreenPage
		(
			InterfaceColors.Red,
			InterfaceElements.None,
			PageElements.Background,
			new PageString[]
			{
				new PageString
				(
					FontSize.Font30,
					640f,
					360f,
					"- press start -"
				)
			},
			null
		);
		public static readonly ScreenPage LoadLevel = new ScreenPage
		(
			InterfaceColors.Blue,
			InterfaceElements.None,
			PageElements.Background,
			null,
			null
		);
		public static readonly ScreenPage LoadPracticeCube = new ScreenPage
		(
			InterfaceColors.Yellow,
			InterfaceElements.Hills | InterfaceElements.Ground,
			PageElements.Background,
			null,
			null
		);
		public static readonly ScreenPage LoadBatchB = new ScreenPage
		(
			InterfaceColors.Red,
			InterfaceElements.None,
			PageElements.Background,
			null,
			null
		);
	}

	/// <summary>
	/// Every hook is a no-op and InterfaceInput returns false, so a subclass overrides only the
	/// events it handles.
	/// </summary>
	abstract class State
	{
		public virtual void InterfaceSelect(int menuItem) {}
		public virtual void InterfaceCancel() {}
		public virtual bool InterfaceInput(Controller controller) {return false;}
		public virtual void SessionCountdown() {}
		public virtual void SessionPause(Controller controller) {}
		public virtual void SessionOver() {}
		public virtual void Update(double time) {}
		public virtual void Draw() {}
	}
	class StateMenuFadeOut : State
	{
		private bool initialized;
		public override void Update(double time)
		{
			// The flag makes the controller reset and SetScreen run once, on the first Update,
			// rather than every frame.
			if (!initialized)
			{
				Controller.ResetControllers();
				Globals.Interface.SetScreen(Pages.QuitFadeOut);
				initialized = true;
			}
			
			// Quit when the fade-out finishes.
			if (Globals.Interface.IsScreenActive())
			{
				Globals.Game.Quit();
			}
		}
	}
	
	class StateLoadBatchA : State
	{
		public override void Update(double time)
		{
			// A null BatchA counts as still loading, so this state waits through each frame until
			// the batch exists and is loaded.
			if (Globals.BatchA == null || !Globals.BatchA.IsLoaded)
			{
				return;
			}
			Globals.Game.SetState(new StateMenuPressStart());
		}
	}
	struct InterfaceElementsAlpha
	{
		public float Hills;
		public float Ground;
		public float Flowers;
		public float Clouds;
		
		/// <summary>
		/// Each field is 1 when its flag is set in e and 0 otherwise; Hills | Ground gives Hills 1,
		/// Ground 1, Flowers 0, Clouds 0.
		/// </summary>
		public InterfaceElementsAlpha(InterfaceElements e)
		{
			Hills = (e & InterfaceElements.Hills) == InterfaceElements.Hills ? 1f : 0f;
			Ground = (e & InterfaceElements.Ground) == InterfaceElements.Ground ? 1f : 0f;
			Flowers = (e & InterfaceElements.Flowers) == InterfaceElements.Flowers ? 1f : 0f;
			Clouds = (e & InterfaceElements.Clouds) == InterfaceElements.Clouds ? 1f : 0f;
		}
		
		/// <summary>
		/// Blends each field separately; with amount 0.25, Hills going from 0 to 1 gives 0.25.
		/// </summary>
		public static InterfaceElementsAlpha Lerp(
			InterfaceElementsAlpha a, InterfaceElementsAlpha b, float amount
		)
		{
			InterfaceElementsAlpha c;
			c.Hills = MathHelper.Lerp(a.Hills, b.Hills, amount);
			c.Ground = MathHelper.Lerp(a.Ground, b.Ground, amount);
			c.Flowers = MathHelper.Lerp(a.Flowers, b.Flowers, amount);
			c.Clouds = MathHelper.Lerp(a.Clouds, b.Clouds, amount);
			return c;
		}
	}
	class AvatarColor
	{
		/// <summary>
		/// Each entry's Index equals its position in this array, 0 to 3.
		/// </summary>
		public static AvatarColor[] Colors = new AvatarColor[]
		{
			new AvatarColor
			(
				0,
				"red oto",
				new Color(199, 0,	0	),
				ParticleType.RedBoost,
				ParticleType.RedDeath
			),
			new AvatarColor
			(
				1,
				"green oto",
				new Color(0,	159,46	),
				ParticleType.GreenBoost,
				ParticleType.GreenDeath
			),
			new AvatarColor
			(
				2,
				"blue oto",
				new Color(62,	166,155	),
				ParticleType.BlueBoost,
				ParticleType.BlueDeath
			),
			new AvatarColor
			(
				3,
				"orange oto",
				new Color(255,	89,	0	),
				ParticleType.YellowBoost,
				ParticleType.YellowDeath
			)
		};
		/// <summary>
		/// Index -1 keeps the dummy outside Colors; it reuses the yellow particle types.
		/// </summary>
		public static AvatarColor PracticeDummy = new AvatarColor
		(
			-1,
			"opo",
			new Color(64,	64,	64	),
			ParticleType.YellowBoost,
			ParticleType.YellowDeath
		);
		
		public int Index;
		public string Name;
		public Color Color;
		public Color UIColor;
		public ParticleType ParticleBoost;
		public ParticleType ParticleDeath;
		
		public AvatarColor(
			int index,
			string name,
			Color color,
			ParticleType boost,
			ParticleType death
		)
		{
			Index = index;
			Name = name;
			Color = color;
			// Moves 30% of the way toward LightGray, so red (199, 0, 0) becomes about (203, 63,
			// 63).
			UIColor = Color.Lerp(Color, Color.LightGray, 0.3f);
			ParticleBoost = boost;
			ParticleDeath = death;
		}
	}
}
