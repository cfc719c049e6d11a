/*
 * Runs the front-end presentation: a current screen that fades in and out, a queue of medal
 * screens shown one at a time, a drifting background with three clouds, and a remembered menu
 * selection for each screen. SetScreen, DisplayMedal and the background methods only record
 * requests. Update advances fades, motion and medal timing, and swaps screens once a fade-out
 * ends. BakeInterpolation is called whenever the screen state changes. It stores the background
 * look as it appears at that moment as the origin and picks a new target, which Render then blends
 * using lerpAmount. While a medal is pending, Input acts on nothing but still returns true.
 */
using System;
using Boost.Engine.Lifetime;
using Boost.Engine.Rendering;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Boost.Engine.Font;

namespace Boost
{
    /// <summary>
    /// the interface for the game, including menus, the background, medals, and fadeout
    /// </summary>
    class Interface : IControllable
    {
		private Flicker flicker;
		
		/// <summary>
		/// Fade level of the current screen, from 0 to 1. It rises in FadeIn and falls in FadeOut
		/// at FadeRate per second.
		/// </summary>
		private float alpha;
		private float originBgAlpha, targetBgAlpha;
		private InterfaceColors originColors, targetColors;
		private InterfaceElementsAlpha originElements, targetElements;
		/// <summary>
		/// Blend factor between the origin and target values above. It runs from 0 to 1 and is
		/// reset to 0 each time BakeInterpolation runs.
		/// </summary>
		private float lerpAmount = 0;
		
		private Vector2 bgSize;
		/// <summary>
		/// Scroll offset of the background. Update wraps it modulo bgSize so it never grows without
		/// bound.
		/// </summary>
		private Vector2 bgOffset;
		private Vector2 bgDirection;
		private float bgVelocity;
		private float bgTargetVelocity;
		/// <summary>
		/// One unit per 0.7 seconds, so a full fade takes 0.7 s. For example, a 1/60 s frame adds
		/// about 0.024.
		/// </summary>
		public const float FadeRate = 1 / 0.7f;
		public const float MinBackgroundSpeed = 72f;
		public const float MaxBackgroundSpeed = 96f;
		public const float BackgroundAcceleration = 48f;
		
		private Cloud cloudA, cloudB, cloudC;
		
		private ScreenBackground backgroundScreen;
		
		private enum PageState
		{
			FadeIn, Active, FadeOut
		}
		private PageState screenState;
		private Screen currentScreen, nextScreen;
		
		/// <summary>
		/// Keyed by each screen's GetMenuToken result, so screens that return the same token share
		/// one selection index.
		/// </summary>
		private System.Collections.Generic.Dictionary<object, int> menuSelected = new System.Collections.Generic.Dictionary<object, int>();
		
		/// <summary>
		/// Medals wait here first in, first out; medalScreen holds the one being shown.
		/// </summary>
		private System.Collections.Generic.List<Screen> medalQueue = new System.Collections.Generic.List<Screen>();
		private Screen medalScreen;
		private PageState medalState;
		private float medalAlpha;
		private float medalDisplayTime;
		/// <summary>
		/// A medal stays 5 s in all, counting its fade-in. It stays 3 s if another medal is queued
		/// or HurryMedals was called.
		/// </summary>
		private const float DisplayTime = 5f;
		private const float DisplayTimeQueued = 3f;
		private bool medalHurry;
		
		/// <summary>
		/// A one-shot callback that Update runs when a fade-in completes, then clears.
		/// </summary>
		private System.Action whenActive;
		
		public Interface()
		{
			flicker = new Flicker();
			bgSize = new Vector2(100f, 100f);
			cloudA = new Cloud(new Vector2(145f, 195f), 180f - 40f, 360f);
            cloudB = new Cloud(new Vector2(520f, 115f), 20f, 300f);
            cloudC = new Cloud(new Vector2(880f, 260f), 220f, 180f + 200f);
			backgroundScreen = new ScreenBackground();
		}
		
		public void SetBgSize(float width, float height)
		{
			bgSize = new Vector2(width, height);
		}

        /// <summary>
        /// A callback that is still pending runs now, before it is replaced, so replacing it runs
        /// it early instead of dropping it.
        /// </summary>
        public void SetWhenActive(System.Action a)
        {
            if (whenActive != null) whenActive();
            whenActive = a;
        }

		/// <summary>
		/// Does nothing when no medal is showing or queued. Otherwise the shorter 3 s display time
		/// applies until the queue drains, and Update then clears the flag.
		/// </summary>
		public void HurryMedals()
        {
			if (IsFinishedMedals()) return;
			medalHurry = true;
        }

        public bool IsScreenActive()
        {
            return screenState == PageState.Active;
        }
		
		public bool IsFinishedMedals()
		{
			return medalScreen == null && medalQueue.Count == 0;
		}

        /// <summary>
        /// With no current screen, s becomes current at once and fades in. Otherwise s becomes
        /// nextScreen and the current screen fades out, and Update swaps s in when alpha reaches 0.
        /// Asking again for the same non-null nextScreen does nothing, so the fade in progress
        /// keeps going. Passing null fades out to no screen, unless a fade-out is already running.
        /// </summary>
        public void SetScreen(Screen s)
        {
            if (currentScreen == null && currentScreen != s)
            {
                currentScreen = s;
                screenState = PageState.FadeIn;
                BakeInterpolation();
            }
            else if (nextScreen != s || (nextScreen == null && screenState != PageState.FadeOut))
            {
                nextScreen = s;
                screenState = PageState.FadeOut;
                BakeInterpolation();
            }
        }

		/// <summary>
		/// Only queued here; Update moves it into medalScreen once no medal is showing.
		/// </summary>
		public void DisplayMedal(Screen s)
		{
			medalQueue.Add(s);
		}

		/// <summary>
		/// Picks a uniformly random direction angle in 0..2π and a target speed between 72 and 96.
		/// The actual speed then ramps toward that target in Update.
		/// </summary>
		public void StartBackground()
		{
			double dir = Globals.Random.NextDouble() * Math.PI * 2;
			bgDirection = new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir));
			bgTargetVelocity = MinBackgroundSpeed + (float)Globals.Random.NextDouble() *
				(MaxBackgroundSpeed - MinBackgroundSpeed);
		}
		/// <summary>
		/// Only the target is zeroed, so the background slows at 48 per second squared. From a
		/// speed of 96 it takes 2 s to stop.
		/// </summary>
		public void StopBackground()
		{
			bgTargetVelocity = 0f;
		}
		/// <summary>
		/// Reports the target speed, not the actual one, so this is true right after
		/// StartBackground even while the speed is still 0, and false while the background is still
		/// slowing.
		/// </summary>
		public bool IsBackgroundMoving()
		{
			return bgTargetVelocity > 0f;
		}

		/// <summary>
		/// Always returns true. While medals are pending, input is swallowed. Otherwise the game's
		/// InterfaceInput gets first chance, menu movement and selection only work on a current
		/// screen that is not fading out, and Back or B cancels in every remaining case.
		/// </summary>
		public bool Input(Controller controller)
		{
			if (!IsFinishedMedals()) return true;

			if (Globals.Game.InterfaceInput(controller)) return true;

            // we don't want to do anything if we are fading out (duh)
            if (currentScreen != null && screenState != PageState.FadeOut)
            {
                // if we're in the active screen, well we can do things like...WAIT MENU INPUT
                int selected = GetMenuSelected();
                int optionCount = currentScreen.MenuOptionCount;
                if (optionCount > 0)
                {
					if (controller.WasPressed(Buttons.DPadDown) ||
						controller.WasPressed(Buttons.LeftThumbstickDown) ||
						controller.WasPressed(Buttons.RightThumbstickDown))
                    {
                        // Moving down wraps: with 3 options, 2 becomes 0.
                        selected++;
                        selected %= optionCount;
                    }
                    if (controller.WasPressed(Buttons.DPadUp) ||
						controller.WasPressed(Buttons.LeftThumbstickUp) ||
						controller.WasPressed(Buttons.RightThumbstickUp))
                    {
						// Adding optionCount - 1 and taking the modulus steps up with wraparound while
						// avoiding a negative remainder. For example, with 3 options, 0 becomes 2.
						selected += optionCount - 1;
						selected %= optionCount;
                    }
                    // The value is stored and the sound played only on a real change, so a screen
                    // with one option never plays the select sound.
                    if (selected != GetMenuSelected())
                    {
                        SetMenuSelected(selected);
                        Globals.AudioService.PlayMenuSound("Select");
                    }
                }
                // select button?? gosh how do we know what a button is?!?!
				if (controller.WasPressed(Buttons.Start) ||
					controller.WasPressed(Buttons.A))
                {
                    // The selection passed on is 0 for a screen that has no options or no stored
                    // entry.
                    Globals.AudioService.PlayMenuSound("Action_Enter");
                    Globals.Game.InterfaceSelect(GetMenuSelected());
                }
            }

			if (controller.WasPressed(Buttons.Back) ||
					controller.WasPressed(Buttons.B))
            {
                Globals.AudioService.PlayMenuSound("Cancel");
                Globals.Game.InterfaceCancel();
            }

            // if none of those, return true!
            return true;
        }

        /// <summary>
        /// Returns 0 for a null screen or for a screen whose token has no stored selection yet.
        /// </summary>
        public int GetScreenSelected(Screen screen)
        {
			int menuIndex;
			if (screen != null && menuSelected.TryGetValue(screen.GetMenuToken(), out menuIndex))
				return menuIndex;
			else
				return 0;
        }

        public int GetMenuSelected()
        {
			// Returns -1 while medals are showing or queued, and Render passes that value on as
			// the selection.
			if (!IsFinishedMedals()) return -1;
            return GetScreenSelected(currentScreen);
        }

        public void SetScreenSelected(Screen screen, int selected)
        {
            if (screen != null)
            {
                // Overwrites any earlier value for the same token.
                menuSelected[screen.GetMenuToken()] = selected;
            }
        }

        public void SetMenuSelected(int selected)
        {
            SetScreenSelected(currentScreen, selected);
        }

        // render helper...puts in a screen for fadeout
        private void BakeInterpolation()
        {
            // We know what the origin's current values are since the lerpAmount was just reset.
            // Let us save those values as origins, then figure out what the new target values are.
			originBgAlpha = MathHelper.Lerp(originBgAlpha, targetBgAlpha, lerpAmount);
            // These lines, together with the bg alpha line above, store as the new origin what
            // Render would show at this instant. A transition that interrupts another one
            // therefore starts from the current look, with no jump.
            originColors = InterfaceColors.Lerp(originColors, targetColors, lerpAmount);
			originElements = InterfaceElementsAlpha.Lerp(originElements, targetElements, lerpAmount);
			// At 0, Render shows exactly the origin. Update then raises lerpAmount to 1 over 0.7
			// s.
			lerpAmount = 0;

			if (screenState == PageState.FadeIn || screenState == PageState.Active)
			{
				// It's fade IN (or actually active)! Just lerp to the current screen.
				if (currentScreen != null)
				{
					// The background alpha target is 1 or 0 only; a screen without a background
					// aims for fully hidden.
					targetBgAlpha = currentScreen.HasBackground ? 1 : 0;
					targetColors = currentScreen.BackgroundColors;
					targetElements = new InterfaceElementsAlpha(currentScreen.BackgroundElements);
				}
				else
					targetBgAlpha = 0;
			}
			else if (screenState == PageState.FadeOut)
			{
				// We are fading OUT, so figure out what we're transitioning to!

				if (nextScreen != null)
				{
					// Not a fade-end! Just lerp between current & next.
					targetBgAlpha = nextScreen.HasBackground ? 1 : 0;
					targetColors = nextScreen.BackgroundColors;
					targetElements = new InterfaceElementsAlpha(nextScreen.BackgroundElements);

					// During a fade-out the target stops halfway to the next screen. When the swap
					// happens, the fade-in bake goes on from that midpoint to the full values.
					// Example: a bg alpha of 0 moving to a screen with a background goes 0 to 0.5
					// while fading out, then 0.5 to 1 while fading in.
					targetBgAlpha = MathHelper.Lerp(originBgAlpha, targetBgAlpha, 0.5f);
					targetColors = InterfaceColors.Lerp(originColors, targetColors, 0.5f);
					targetElements = InterfaceElementsAlpha.Lerp(originElements, targetElements, 0.5f);
				}
				else
					targetBgAlpha = 0;
			}

			// If the background starts hidden, it takes on the target's colours and elements at
			// once, so only its alpha animates and no colour blend shows from an invisible state.
			if (originBgAlpha <= 0)
			{
				originColors = targetColors;
				originElements = targetElements;
			}
			// Likewise, a background that is fading to hidden keeps the origin's colours and
			// elements while its alpha drops.
			if (targetBgAlpha <= 0)
			{
				targetColors = originColors;
				targetElements = originElements;
			}
        }

        /// <summary>
        /// Each frame runs in this order: flicker, background speed and offset, the background
        /// blend, the screen fade with any swap, clouds, then medals.
        /// </summary>
        public void Update(double time)
        {
			flicker.Update(time);
			
			// Velocity eases toward the target at BackgroundAcceleration (48 units per second
			// squared). At the 72..96 speeds that StartBackground picks, reaching full speed takes
			// 1.5 to 2 seconds.
			if (bgTargetVelocity < bgVelocity)
				bgVelocity = Math.Max(bgVelocity - (float)time * BackgroundAcceleration, bgTargetVelocity);
			else
				bgVelocity = Math.Min(bgVelocity + (float)time * BackgroundAcceleration, bgTargetVelocity);

			// The C# % operator keeps the sign of the dividend, so the offset stays within (-size,
			// size) on each axis.
			if (bgVelocity > 0)
			{
				bgOffset += bgDirection * bgVelocity * (float)time;
				bgOffset.X = bgOffset.X % bgSize.X;
				bgOffset.Y = bgOffset.Y % bgSize.Y;
			}

			// lerpAmount reaches 1 after 0.7 s whatever alpha is doing, so the background blend
			// and the screen fade run side by side.
			lerpAmount = Math.Min(lerpAmount + (float)time * FadeRate, 1.0f);

			if (screenState == PageState.FadeIn)
			{
				alpha = Math.Min(alpha + (float)time * FadeRate, 1.0f);
				// Once the fade-in completes, the state becomes Active and the pending whenActive
				// callback runs exactly once.
				if (alpha >= 1)
				{
					screenState = PageState.Active;
					if (whenActive != null)
					{
						whenActive();
						whenActive = null;
					}
				}
			}
			else if (screenState == PageState.FadeOut)
			{
				alpha = Math.Max(alpha - (float)time * FadeRate, 0);
				// The code removes an entry keyed by the outgoing screen object itself, unless
				// that screen is a ScreenPage.
				if (alpha <= 0)
				{
					// Remove reference to this screen to reset the menu selection.
					if (!(currentScreen is ScreenPage) &&
						menuSelected.ContainsKey(currentScreen)) // Not a ScreenPage.
						menuSelected.Remove(currentScreen);

					// A null nextScreen leaves no screen at all, with the state Active and alpha
					// at 0.
					currentScreen = nextScreen;
					nextScreen = null;

					if (currentScreen != null)
						screenState = PageState.FadeIn;
					else
						screenState = PageState.Active;

					// This re-bakes with the new state, so the background continues from its
					// midpoint value toward the incoming screen.
					BakeInterpolation();
				}
			}
			
			cloudA.Update(time);
			cloudB.Update(time);
			cloudC.Update(time);
			
			// Time is counted from the medal's first frame, so the fade-in counts toward the
			// display time. Active has no case, so alpha holds at 1. Example with a single medal:
			// it fades in over 0.7 s, holds, starts fading at 5 s and is gone at 5.7 s.
			if (medalScreen != null)
			{
				medalDisplayTime += (float)time;
				float displayTime = (medalQueue.Count > 0 || medalHurry) ? DisplayTimeQueued : DisplayTime;
				if (medalDisplayTime >= displayTime)
					medalState = PageState.FadeOut;

				switch (medalState)
				{
					case PageState.FadeIn:
						medalAlpha = Math.Min(1f, medalAlpha + (float)time * FadeRate);
						if (medalAlpha >= 1)
						{
							medalState = PageState.Active;
						}
						break;
					case PageState.FadeOut:
						medalAlpha = Math.Max(0f, medalAlpha - (float)time * FadeRate);
						if (medalAlpha <= 0)
						{
							medalScreen = null;
						}
						break;
				}
			}
			// A freed slot is filled in the same frame. medalHurry is cleared only once nothing is
			// showing and nothing is queued.
			if (medalScreen == null)
			{
				if (medalQueue.Count > 0)
				{
					medalScreen = medalQueue[0];
					medalQueue.RemoveAt(0);
					medalState = PageState.FadeIn;
					medalDisplayTime = 0f;
				}
				else
					medalHurry = false;
			}
        }

        /// <summary>
        /// Render repeats the blends that BakeInterpolation uses, at the current lerpAmount, so
        /// what it draws matches the origin that the next bake will store.
        /// </summary>
        public void Render()
        {
			float bgAlpha = MathHelper.Lerp(originBgAlpha, targetBgAlpha, lerpAmount);
			ScreenBackground.UpdateData backgroundData = new ScreenBackground.UpdateData()
			{
				Elements = InterfaceElementsAlpha.Lerp(originElements, targetElements, lerpAmount),
				Colors = InterfaceColors.Lerp(originColors, targetColors, lerpAmount),
				BgOffset = bgOffset,
				CloudA = cloudA.GetPosition(),
				CloudB = cloudB.GetPosition(),
				CloudC = cloudC.GetPosition(),
			};

			RenderInterface.Render(backgroundScreen, bgAlpha, backgroundData, currentScreen, alpha, GetMenuSelected(), medalScreen, medalAlpha);
        }

		/// <summary>
		/// The post screen is drawn without a background, at the current screen's alpha, with
		/// selection 0 and no medal. After that the fade overlay is drawn on top.
		/// </summary>
		public void PostRender()
		{
			// render the post screen overlay
            if (currentScreen != null)
            {
                Screen post = currentScreen.GetPostScreen();
                if (post != null)
                    RenderInterface.Render(null, 0, default(ScreenBackground.UpdateData),
                        post, alpha, 0, null, 0);
            }

			// render fadeout
			float fadeoutBrightness = 0.5f + Globals.Options.Brightness * 0.5f;
            // Brightness b maps to 0.5 + b/2, so 0 gives 0.5 and 1 gives 1.
            RenderFadeout.Render(flicker.GetValue(), fadeoutBrightness);
		}

        //this is used in the gameplay render
        public float GetGameplayAlpha()
        {
            // A screen that overlays gameplay dims it to as low as 0.2 at full alpha. For example,
            // an alpha of 0.5 gives 0.6.
            if (currentScreen != null && currentScreen.OverlaysGameplay)
                return 1f - alpha * 0.8f;
            return 1f;
        }
    }
}
