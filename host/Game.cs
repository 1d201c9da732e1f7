// The host's registry: the game's scenes and assets, registered with the engine stand-in.
using StubEngine;

namespace Host
{
    public static class HostGame
    {
        /// <summary>Forgets the previous run and registers the assets and every scene the code loads.</summary>
        public static void Boot()
        {
            Engine.Reset();
            Assets.Register();
            Engine.RegisterScene("Login", Scenes.Login.Build);
            Engine.RegisterScene("LobbyAlt", Scenes.LobbyAlt.Build);
            Engine.RegisterScene("PWF", Scenes.PWF.Build);
            Engine.RegisterScene("QuickPlay", Scenes.QuickPlay.Build);
            Engine.RegisterScene("Guide", Scenes.Guide.Build);
            foreach (var map in Assets.Maps) Engine.RegisterScene(map, () => Scenes.Race.Build(map));
            Engine.RegisterScene("ParseTest", Scenes.ParseTest.Build);
            Engine.RegisterScene(Scenes.Runner.BootScene, Scenes.Runner.Boot);
            Engine.RegisterScene(Scenes.Runner.GameScene, Scenes.Runner.Game);
        }
    }
}
