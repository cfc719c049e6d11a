/*
 * Runs the options menu. The state lazily creates an options screen, waits for storage to finish
 * loading, then snapshots the stored options for a later revert. InterfaceInput records controller
 * input and Update applies it, nudging the selected slider by input times frame time and pushing a
 * copy to the screen and the game. The screen keeps its own copy behind a lock and draws three
 * sliders and a vibration toggle from it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Boost
{
    class ScreenOptions : Screen
    {
        object optionsLock;
        OptionsData options;

        public override bool HasBackground { get { return true; } }

        public override InterfaceColors BackgroundColors
        {
            get { return InterfaceColors.Blue; }
        }

        public override InterfaceElements BackgroundElements
        {
            get { return InterfaceElements.Hills | InterfaceElements.Ground | InterfaceElements.Flowers; }
        }

        public override int MenuOptionCount { get { return 4; } }

        public ScreenOptions()
        {
            optionsLock = new object();
        }

        public void UpdateOptions(OptionsData newOptions)
        {
            // Copies before taking the lock, so the screen never shares the instance that the
            // state edits in place, and Render only ever sees a reference swapped whole.
            newOptions = newOptions.Duplicate();
            lock (optionsLock)
            {
                options = newOptions;
            }
        }

        public override void Render()
        {
            OptionsData o;
            // Takes the reference under the lock and draws from it outside; a later UpdateOptions
            // replaces the reference rather than changing this copy.
            lock (optionsLock)
            {
                o = options;
            }

            DrawString(FontSize.Font36, 640f, 120f, "options");

            if (o != null)
            {
                // Selection indices 0 to 2 are the sliders and 3 is the vibration toggle, matching
                // the four menu options.
                DrawSlider(250f, "brightness:", o.Brightness, selection == 0);
                DrawSlider(325f, "music volume:", o.MusicVolume, selection == 1);
                DrawSlider(400f, "sound volume:", o.SoundVolume, selection == 2);

                DrawString(FontSize.Font30, Anchor.Left, selection == 3, 300f, 475f, "vibration:");
                DrawString(FontSize.Font30, Anchor.Left, o.Vibration, 750f, 475f, "on");
                DrawString(FontSize.Font30, Anchor.Left, !o.Vibration, 825f, 475f, "off");
            }

            DrawBBack();
        }

        void DrawSlider(float y, String text, float value, bool selected)
        {
            DrawString(FontSize.Font30, Anchor.Left, selected, 300f, y, text);

            DrawQuad(640f, y - 25f, batchB.OptionsMinus, Color.White);
            DrawQuad(680f, y - 22.5f, batchB.OptionsSliderBack, Color.White);
            DrawQuad(945f, y - 25f, batchB.OptionsPlus, Color.White);

            Microsoft.Xna.Framework.Graphics.Texture2D full, end;
            if (selected)
            {
                full = batchB.OptionsSliderFullSel;
                end = batchB.OptionsSliderEndSel;
            }
            else
            {
                full = batchB.OptionsSliderFull;
                end = batchB.OptionsSliderEnd;
            }

            DrawQuadPortion(680f, y - 22.5f, 0f, value, full, Color.White);

            // The end cap is drawn only for values strictly between 0.025 and 0.975, at the fill's
            // edge: with a 200-pixel fill at 0.5 it sits at 778.
            if (value > 0.025f && value < 0.975f)
            {
                DrawQuad(680f + (full.Width * value) - 2f, y - 22.5f, end, Color.White);
            }
        }
    }

    class StateMenuOptions : State
    {
        bool initialized;

        ScreenOptions screen;

        OptionsData originalOptions;
        float input;
        bool wasChangingSound;

        public override bool InterfaceInput(Controller controller)
        {
            // Input is ignored until the screen exists and storage data is available.
            if (screen == null || Globals.Storage.StorageData == null)
                return false;

            if (controller.WasPressed(Buttons.Y))
            {
                // Y restores the snapshot taken at initialization; duplicating it again keeps that
                // snapshot untouched by later in-place edits.
                Globals.Storage.StorageData.Options = originalOptions.Duplicate();
                screen.UpdateOptions(Globals.Storage.StorageData.Options);
                Globals.Game.ApplyOptions();
            }

            int selected = Globals.Interface.GetScreenSelected(screen);
            if (selected < 3)
            {
                // For sliders, the stick X, or ±1 from the D-pad, is stored for Update to consume;
                // with neither, an unconsumed earlier value stays.
                if (controller.State.ThumbSticks.Left != Vector2.Zero)
                {
                    input = controller.State.ThumbSticks.Left.X;
                }
                else
                {
                    if (controller.State.IsButtonDown(Buttons.DPadLeft))
                    {
                        input = -1;
                    }
                    else if (controller.State.IsButtonDown(Buttons.DPadRight))
                    {
                        input = +1;
                    }
                }
            }
            else if (selected == 3)
            {
                // Vibration toggles once per press in either direction, edits the stored options
                // in place, and vibrates the controller when turned on.
                if (controller.WasPressed(Buttons.LeftThumbstickLeft) ||
                    controller.WasPressed(Buttons.DPadLeft) ||
                    controller.WasPressed(Buttons.LeftThumbstickRight) ||
                    controller.WasPressed(Buttons.DPadRight))
                {
                    OptionsData o = Globals.Storage.StorageData.Options;
                    o.Vibration = !o.Vibration;

                    if (o.Vibration)
                    {
                        controller.Vibrate(1.0f, 1.0f, 0.5f);
                    }
                    
                    screen.UpdateOptions(o);
                    Globals.Game.ApplyOptions();
                }
            }

            return false;
        }

        public override void InterfaceCancel()
        {
            // Leaving submits changed storage data before returning to the main menu.
            Globals.Storage.SubmitChangedData();
            Globals.Game.SetState(new StateMenu());
        }

        public override void Update(double time)
        {
            // The first call creates and shows the screen; the background is started only while
            // storage is still loading.
            if (screen == null)
            {
                screen = new ScreenOptions();
                Globals.Interface.SetScreen(screen);

                if (!Globals.Storage.IsLoadComplete)
                    Globals.Interface.StartBackground();
            }

            if (!Globals.Storage.IsLoadComplete)
                return;

            // Runs once after loading completes: stops the background, snapshots the options for Y
            // to restore, and shows them.
            if (!initialized)
            {
                Globals.Interface.StopBackground();
                originalOptions = Globals.Storage.StorageData.Options.Duplicate();
                screen.UpdateOptions(Globals.Storage.StorageData.Options);
                initialized = true;
            }

            bool changed = false;
            bool changingSound = false;

            OptionsData o = Globals.Storage.StorageData.Options;
            if (input != 0)
            {
                // The value is input times frame time, clamped into 0 to 1. A full push moves a
                // slider end to end in one second, and 0.5 over a 0.016 s frame adds 0.008.
                float delta = input * (float)time;
                float oldFt = 0, newFt = 0;

                switch (Globals.Interface.GetScreenSelected(screen))
                {
                    case 0:
                        oldFt = o.Brightness;
                        newFt = MathHelper.Clamp(oldFt + delta, 0, 1);
                        o.Brightness = newFt;
                        break;
                    case 1:
                        oldFt = o.MusicVolume;
                        newFt = MathHelper.Clamp(oldFt + delta, 0, 1);
                        o.MusicVolume = newFt;
                        break;
                    case 2:
                        oldFt = o.SoundVolume;
                        newFt = MathHelper.Clamp(oldFt + delta, 0, 1);
                        o.SoundVolume = newFt;
                        changingSound = true;
                        break;
                }

                // Only a real change is pushed; at a clamp limit the old value equals the new one
                // and nothing is applied.
                changed = (oldFt != newFt);
                // Input is consumed once, so each stored value moves the slider for a single
                // Update.
                input = 0;
            }

            // A menu sound plays once, on the first Update after sound-volume changes stop.
            if (wasChangingSound && !changingSound)
            {
                Globals.AudioService.PlayMenuSound("Action_Enter");
            }

            wasChangingSound = changingSound;

            if (changed)
            {
                screen.UpdateOptions(o);
                Globals.Game.ApplyOptions();
            }
        }
    }
}
