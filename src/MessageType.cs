/// <summary>
/// Match server message ids, the first byte of each frame.
/// </summary>
public enum MessageType : byte
{
    WAIT = (byte) 'w',
    MATCH = (byte) 'm',
    BOARD = (byte) 'b',
    FINISH = (byte) 'f',
    MATCH_START_REQ = (byte) 's'
}
