/*
 * Moves the mouse pointer to a point given in screen coordinates.
 */
using System.Drawing;
using System.Windows.Forms;

namespace UITools
{
    public static class MoveCursor
    {
        public static void MoveCursorToPoint(Point point)
        {
            Cursor.Position = point;
        }
    }
}
