/// <summary>
/// What a behaviour task reports to its parent after a run.
/// </summary>
public enum RunResult {
    Success,
    Failure,
}
