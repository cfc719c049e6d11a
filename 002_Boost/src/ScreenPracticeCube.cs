/*
 * Screen for the practice level: it draws the controller diagram at half opacity and offers a
 * second screen, built once in the constructor, whose only drawing is the back prompt;
 * GetPostScreen returns that same instance every time.
 */
namespace Boost
{
    internal class ScreenPracticeCube : Screen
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
            get { return InterfaceElements.Hills; }
        }

        private Screen postScreen;

        public ScreenPracticeCube()
        {
            this.postScreen = new ScreenPostPracticeCube();
        }

        public override void Render()
        {
            this.DrawController(0.5f);
        }

        public override Screen GetPostScreen()
        {
            return this.postScreen;
        }
    }
}

namespace Boost
{
    internal class ScreenPostPracticeCube : Screen
    {
        public override void Render()
        {
            base.DrawBBack();
        }
    }
}
