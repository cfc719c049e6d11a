/*
 * Holds one selectable menu entry for a ScreenPage: its font size, screen position and label,
 * which ScreenPage draws centred and marks as selected when its index equals the current
 * selection.
 */
#region Using Statements

using Microsoft.Xna.Framework;

#endregion // Using Statements

namespace Boost
{
    internal struct PageControl
    {
        #region Constructors

        public PageControl(FontSize fs, float x, float y, string t)
        {
            FontSize = fs;
            Position = new Vector2(x, y);
            Text = t;
        }

        #endregion // Constructors

        #region Fields

        public readonly FontSize FontSize;
        public readonly Vector2 Position;
        public readonly string Text;

        #endregion // Fields
    }
}
