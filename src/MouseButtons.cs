/// <summary>
/// Mouse button indices, explicitly numbered zero to two as integers.
/// </summary>
public enum MouseButtons : int {
    Left   = 0,
    Right  = 1,
    Middle = 2
}
