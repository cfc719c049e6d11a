/*
 * Draws a data-defined page: flag-selected decorations, then fixed text lines, then selectable
 * controls whose list order is the menu order. Null lists become empty arrays so counts and loops
 * need no checks. The background colours and elements are passed through unchanged to the base
 * screen.
 */
#region Using Statements


#endregion // Using Statements

namespace Boost
{
    internal class ScreenPage : Screen
    {
        #region Constructors

        public ScreenPage(InterfaceColors c, InterfaceElements e, PageElements pe, System.Collections.Generic.IList<PageString> ps, System.Collections.Generic.IList<PageControl> pc)
        {
            Colors = c;
            Elements = e;
            PageElements = pe;
            Strings = ps ?? new PageString[] { };
            Controls = pc ?? new PageControl[] { };
        }

        #endregion // Constructors

        #region Fields

        public readonly InterfaceColors Colors;
        public readonly InterfaceElements Elements;
        public readonly PageElements PageElements;
        public readonly System.Collections.Generic.IList<PageString> Strings;
        public readonly System.Collections.Generic.IList<PageControl> Controls;

        #endregion // Fields

        #region Screen Interface

        public override int MenuOptionCount
        {
            get
            {
                // Every control is one menu option, so selection indexes Controls directly.
                return Controls.Count;
            }
        }

        public override object GetMenuToken()
        {
            return this;
        }

        public override bool HasBackground
        {
            get
            {
                // PageElements is a bit set; each flag tested here and in Render is independent,
                // so a page can combine any of them.
                return ((PageElements & PageElements.Background) != 0);
            }
        }

        public override InterfaceColors BackgroundColors
        {
            get
            {
                return Colors;
            }
        }

        public override InterfaceElements BackgroundElements
        {
            get
            {
                return Elements;
            }
        }

        public override void Render()
        {
            if ((PageElements & PageElements.WhiteBg) != 0)
            {
                DrawWhiteBg();
            }

            if ((PageElements & PageElements.Logo) != 0)
            {
                DrawLogo();
            }

            if ((PageElements & PageElements.Controller) != 0)
            {
                DrawController(1f);
            }

            for (int i = 0; i < Strings.Count; i++)
            {
                PageString s = Strings[i];
                // Strings keep their own anchor, while controls below are always centred.
                DrawString(s.FontSize, s.Anchor, s.Position.X, s.Position.Y, s.Text);
            }

            for (int i = 0; i < Controls.Count; i++)
            {
                PageControl c = Controls[i];
                // Only the control at the selection index is drawn marked as selected.
                DrawString(c.FontSize, Anchor.Middle, (i == selection), c.Position.X, c.Position.Y, c.Text);
            }
        }

        #endregion // Screen Interface
    }
}
