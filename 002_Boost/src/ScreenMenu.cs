/*
 * Renders the main menu over the red background with the logo and five centred options, drawing
 * the selected one highlighted.
 */
using Boost.Engine.Font;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Boost
{
    internal class ScreenMenu : Screen
    {
        public override bool HasBackground { get { return true; } }
        public override InterfaceColors BackgroundColors { get { return InterfaceColors.Red; } }
        public override InterfaceElements BackgroundElements { get { return InterfaceElements.All; } }
        public override int MenuOptionCount { get { return 5; } }

        public override void Render()
        {
            DrawLogo();
            DrawAAccept();

            // Option indices 0 to 4 here must line up with MenuOptionCount and with the cases in
            // StateMenu.InterfaceSelect.
            DrawString(FontSize.Font30, Anchor.Middle, selection == 0, 640, 375, "play");
            DrawString(FontSize.Font30, Anchor.Middle, selection == 1, 640, 415, "instructions");
            DrawString(FontSize.Font30, Anchor.Middle, selection == 2, 640, 455, "medals");
            DrawString(FontSize.Font30, Anchor.Middle, selection == 3, 640, 495, "options");
            DrawString(FontSize.Font30, Anchor.Middle, selection == 4, 640, 560, "return to dashboard");
        }
    }
}
