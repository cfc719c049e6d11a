/*
 * Instructions menu with six entries and a detail pane beside them. Update, given the selected
 * entry each frame, cross-fades the pane: the shown pane fades out when the selection moves away,
 * switches once fully transparent, then fades back in. Render draws the labels with the live
 * selection highlighted, then the pane the fade has reached at its alpha, then the back prompt.
 * The pane index and alpha are shared between the two and are read and written under paneLock, so
 * Render always gets a matching pair.
 */
namespace Boost
{
    using System;
    using Microsoft.Xna.Framework;

    internal class ScreenInstructions : Screen
    {
        public override bool HasBackground
        {
            get { return true; }
        }

        public override InterfaceColors BackgroundColors
        {
            get { return InterfaceColors.Yellow; }
        }

        public override InterfaceElements BackgroundElements
        {
            get { return InterfaceElements.Hills | InterfaceElements.Ground; }
        }

        /// <summary>
        /// Matches the six labels Render draws and the six panes it switches between.
        /// </summary>
        public override int MenuOptionCount
        {
            get { return 6; }
        }

        /// <summary>
        /// Guards pane and paneAlpha together; Update writes them and Render copies them out.
        /// </summary>
        private object paneLock;
        private int pane;
        private float paneAlpha;

        public ScreenInstructions()
        {
            this.paneLock = new object();
        }

        /// <summary>
        /// Alpha stays within 0 to 1. From pane 0 at alpha 1 with selection 2, each call lowers
        /// alpha by FadeRate times the time; the call that reaches 0 sets pane to 2, and later
        /// calls raise alpha back toward 1. A new selection during a fade-in starts the fade-out
        /// from the current alpha.
        /// </summary>
        public void Update(double time, int selection)
        {
            lock (this.paneLock)
            {
                if (this.pane != selection)
                {
                    this.paneAlpha = Math.Max(0, this.paneAlpha - (float)time * Interface.FadeRate);
                    if (this.paneAlpha <= 0)
                    {
                        this.pane = selection;
                    }
                }
                else
                {
                    this.paneAlpha = Math.Min(1, this.paneAlpha + (float)time * Interface.FadeRate);
                }
            }
        }

        public override void Render()
        {
            // Labels follow the base selection at once, while the pane lags behind it by the fade.
            DrawString(FontSize.Font30, Anchor.Left, this.selection == (int)InstructionsItems.Demo, 200, 200, "practice cube");
            DrawString(FontSize.Font30, Anchor.Left, this.selection == (int)InstructionsItems.Controls, 200, 300, "controls");
            DrawString(FontSize.Font30, Anchor.Left, this.selection == (int)InstructionsItems.Gates, 200, 340, "gates");
            DrawString(FontSize.Font30, Anchor.Left, this.selection == (int)InstructionsItems.PowerAttacks, 200, 380, "power attacks");
            DrawString(FontSize.Font30, Anchor.Left, this.selection == (int)InstructionsItems.Checkpoints, 200, 420, "checkpoints");
            DrawString(FontSize.Font30, Anchor.Left, this.selection == (int)InstructionsItems.Hazards, 200, 460, "hazards");

            // Local copies let the drawing below use one consistent pane and alpha without holding
            // the lock.
            int pane;
            float paneAlpha;
            lock (this.paneLock)
            {
                pane = this.pane;
                paneAlpha = this.paneAlpha;
            }

            switch ((InstructionsItems)pane)
            {
                case InstructionsItems.Demo:
                    // The spaces after "press" leave room for the A button image drawn after the
                    // text.
                    DrawString(FontSize.Font30, 800, 320, "press    now to practice controlling", paneAlpha);
                    DrawString(FontSize.Font30, 800, 360, "an orthographic traversal orb in a", paneAlpha);
                    DrawString(FontSize.Font30, 800, 400, "safe environment.", paneAlpha);

                    DrawQuad(612, 295, this.batchB.ButtonA, Color.White * paneAlpha);
                    break;

                case InstructionsItems.Controls:
                    DrawController(paneAlpha, 590, 185);
                    break;

                case InstructionsItems.Gates:
                    DrawString(FontSize.Font30, 800, 220, "traverse gates in the correct", paneAlpha);
                    DrawString(FontSize.Font30, 800, 260, "direction to collect stars or charge", paneAlpha);
                    DrawString(FontSize.Font30, 800, 300, "up a power attack.", paneAlpha);

                    // Images from batchC are drawn only when that batch exists and is loaded; the
                    // text draws either way.
                    if (this.batchC != null && this.batchC.IsLoaded)
                    {
                        DrawQuad(745, 370, 0.8f, 0.8f, this.batchC.SpGateIcon, RenderGameplay.GateIconColor * paneAlpha);
                        // The shadow is offset 3.2 in x and y from the gate and drawn first, so
                        // the gate covers it.
                        DrawQuadFlip(763.2f, 353.2f, this.batchC.GateShadow, RenderGameplay.ShadowColor * paneAlpha);
                        DrawQuadFlip(760, 350, this.batchC.Gate, Color.White * paneAlpha);
                    }

                    DrawAvatar(760, 435, AvatarColor.Colors[2], (float)Math.PI / 2, paneAlpha);
                    break;

                case InstructionsItems.PowerAttacks:
                    DrawString(FontSize.Font30, 800, 180, "use right trigger to attack your target:", paneAlpha);

                    // Row k puts its icon at y = 220 + 50k and its name at y = 250 + 50k; row 3,
                    // swap, has its icon moved 10 left and 10 up to (690, 360), with its name at
                    // (775, 400).
                    float weaponX = 700;
                    float weaponNameX = 775;
                    float weaponY = 220;
                    float weaponNameY = 250;
                    float weaponStrideY = 50;

                    if (this.batchC != null && this.batchC.IsLoaded)
                    {
                        DrawQuad(weaponX, weaponY + weaponStrideY * 0, 0.8f, 0.8f, this.batchC.WeaponIcon[Weapon.Bubble], RenderGameplay.GateIconColor * paneAlpha);
                        DrawQuad(weaponX, weaponY + weaponStrideY * 1, 0.8f, 0.8f, this.batchC.WeaponIcon[Weapon.Weight], RenderGameplay.GateIconColor * paneAlpha);
                        DrawQuad(weaponX, weaponY + weaponStrideY * 2, 0.8f, 0.8f, this.batchC.WeaponIcon[Weapon.Magnet], RenderGameplay.GateIconColor * paneAlpha);
                        DrawQuad(weaponX - 10, weaponY + weaponStrideY * 3 - 10, 0.8f, 0.8f, this.batchC.WeaponIcon[Weapon.Swap], RenderGameplay.GateIconColor * paneAlpha);
                        DrawQuad(weaponX, weaponY + weaponStrideY * 4, 0.8f, 0.8f, this.batchC.WeaponIcon[Weapon.Enlarge], RenderGameplay.GateIconColor * paneAlpha);
                        // Invert's icon is moved 10 left but not up.
                        DrawQuad(weaponX - 10, weaponY + weaponStrideY * 5, 0.8f, 0.8f, this.batchC.WeaponIcon[Weapon.Invert], RenderGameplay.GateIconColor * paneAlpha);
                    }

                    DrawString(FontSize.Font30, Anchor.Left, weaponNameX, weaponNameY + weaponStrideY * 0, "bubble", paneAlpha);
                    DrawString(FontSize.Font30, Anchor.Left, weaponNameX, weaponNameY + weaponStrideY * 1, "weight", paneAlpha);
                    DrawString(FontSize.Font30, Anchor.Left, weaponNameX, weaponNameY + weaponStrideY * 2, "magnet", paneAlpha);
                    DrawString(FontSize.Font30, Anchor.Left, weaponNameX, weaponNameY + weaponStrideY * 3, "swap", paneAlpha);
                    DrawString(FontSize.Font30, Anchor.Left, weaponNameX, weaponNameY + weaponStrideY * 4, "enlarge", paneAlpha);
                    DrawString(FontSize.Font30, Anchor.Left, weaponNameX, weaponNameY + weaponStrideY * 5, "invert", paneAlpha);
                    break;

                case InstructionsItems.Checkpoints:
                    DrawString(FontSize.Font30, 800, 180, "race to be the first", paneAlpha);
                    DrawString(FontSize.Font30, 800, 220, "to cross each checkpoint!", paneAlpha);
                    DrawString(FontSize.Font30, 800, 260, "each win is worth one point.", paneAlpha);

                    DrawQuad(662, 300, this.batchB.Checkpoint, Color.White * paneAlpha);

                    DrawString(FontSize.Font30, 800, 380, "if at least one of your fellow", paneAlpha);
                    DrawString(FontSize.Font30, 800, 420, "otos survives until a checkpoint", paneAlpha);
                    DrawString(FontSize.Font30, 800, 460, "you're all back in the game.", paneAlpha);
                    break;

                case InstructionsItems.Hazards:
                    DrawString(FontSize.Font30, 800, 180, "- avoid - the edges of the screen as", paneAlpha);
                    DrawString(FontSize.Font30, 800, 220, "the fog will slowly erode your oto.", paneAlpha);

                    if (this.batchC != null && this.batchC.IsLoaded)
                    {
                        DrawQuad(600, 280, this.batchC.GasCloud[0], Color.White * paneAlpha);
                        DrawQuad(950, 410, this.batchC.Trampoline, Color.White * paneAlpha);
                    }

                    DrawString(FontSize.Font30, 650, 400, "gas traps explode!", paneAlpha);
                    DrawString(FontSize.Font30, 900, 530, "trampolines send you flying!", paneAlpha);
                    break;
            }

            // The back prompt is drawn last, over the pane.
            base.DrawBBack();
        }
    }
}
