/*
 * Board cell states: the two colours, a valid-move marker per colour, and empty.
 */
namespace Reversi.Model
{
    public enum PieceType
    {
        Black,
        White,
        ValidSignBlack,
        ValidSingWhite,
        None
    }
}
