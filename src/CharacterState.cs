/// <summary>
/// The state a character's animation follows.
/// </summary>
public enum CharacterState {
    Stationary,
    Moving,
    Jumping,
    Falling,
    Landing,
    Dying,
    Flying,
    BoostFlying,
    Attacking,
}
