/// <summary>
/// Cell states with NONE as the default zero value, followed by both colours and a valid-move
/// marker.
/// </summary>
public enum Stone
{
    NONE,
    BLACK,
    WHITE,
    VALID_SIGN
}
