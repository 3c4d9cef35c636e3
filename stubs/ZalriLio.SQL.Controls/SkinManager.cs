// Stand-in for the maker's controls library ZalriLio.SQL.Controls: the colour scheme the program
// shares between its skinned controls (here the spinner panels).
using System.Drawing;

namespace ZalriLio.SQL.Controls
{
    public class SkinManager
    {
        /// <summary>The colour skinned controls draw their highlights in.</summary>
        internal Color HighlightColor
        {
            get { return SystemColors.Highlight; }
        }
    }
}
