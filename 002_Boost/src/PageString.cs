/*
 * Holds one fixed line of text for a ScreenPage, with the font size, anchor and position used to
 * draw it. The layout fields are read-only while Text stays writable.
 */
#region Using Statements

using Microsoft.Xna.Framework;

#endregion // Using Statements

namespace Boost
{
    internal struct PageString
    {
        #region Constructors

        public PageString(FontSize fs, float x, float y, string t)
        {
            FontSize = fs;
            // Strings built without an anchor are centred on their position.
            Anchor = Anchor.Middle;
            Position = new Vector2(x, y);
            Text = t;
        }

        public PageString(FontSize fs, Anchor a, float x, float y, string t)
        {
            FontSize = fs;
            Anchor = a;
            Position = new Vector2(x, y);
            Text = t;
        }

        /// <summary>
        /// Keeps the layout of an existing string and swaps only the text.
        /// </summary>
        public PageString(PageString s, string t)
        {
            FontSize = s.FontSize;
            Anchor = s.Anchor;
            Position = s.Position;
            Text = t;
        }

        #endregion // Constructors

        #region Fields

        public readonly FontSize FontSize;
        public readonly Anchor Anchor;
        public readonly Vector2 Position;
        public string Text;

        #endregion // Fields
    }
}
