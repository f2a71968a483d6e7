/*
 * Lists the four states a cell can hold.
 */
namespace MobileLines
{
    public enum CellState
    {
        /// <summary>
        /// Value 0, so an unset CellState defaults to Empty.
        /// </summary>
        Empty,
        Static,
        Jamping,
        Small
    }
}
