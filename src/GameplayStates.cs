/// <summary>
/// Nine gameplay states, numbered zero to eight by declaration order.
/// </summary>
public enum GameplayStates {
    WaitingForShoot,
    Shooting,
    Playing,
    Magneting,
    Over,
    AddingBalls,
    Store,
    Pause,
    Bombing
}
