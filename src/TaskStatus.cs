/// <summary>
/// Task lifecycle states, implicitly numbered zero to two in order.
/// </summary>
public enum TaskStatus {
    Running,
    Ready,
    Done,
}
