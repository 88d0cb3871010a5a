/// <summary>
/// The scenes ApplicationManager loads. Each name must equal the scene's name in the build, since
/// scenes are loaded and unloaded by ToString(). The persistent scene is not listed.
/// </summary>
public enum Scenes
{
    SplashScreen,
    UIPersistent,
    MainMenu,
    LoadingScreen,
    WorldmapLoader,
    UI,
    FamilyTree,
    BattleScene,
    CouncilScene
}
