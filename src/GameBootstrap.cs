using UnityEngine;

public static class GameBootstrap
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void Boot()
    {
        if (Application.isBatchMode) { NetGame.BootServer(); return; }     // headless-сервер: только сеть
        // в сетевой игре миром управляет сетевая часть — локальный GameManager не создаётся
        if (NetGame.Active) { NetGame.BootClient(); return; }
        // An existing GameManager in the scene blocks the bootstrap, so a scene can be set up by
        // hand without a duplicate.
        if (Object.FindFirstObjectByType<GameManager>() != null) return;
        var go = new GameObject("GameManager");
        // The HUD and UI components are attached to the same object as the manager.
        var gm = go.AddComponent<GameManager>();
        go.AddComponent<GameHUD>();
        go.AddComponent<HangarUI>();
        go.AddComponent<ModulePanel>();
        go.AddComponent<TouchControls>();
        go.AddComponent<ChatHUD>();
        // сразу бой — без сцены-меню и кнопки запуска
        gm.BeginGame();
    }
}
