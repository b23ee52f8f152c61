/// <summary>
/// Build order of the scenes; MainMenu is scene 0, where the game starts.
/// </summary>
public enum SceneIndices {
    MainMenu,
    Campaign,
    Gameplay
}
