/*
 * Runs networked battles with Unity Netcode. The client path reloads the active scene, waits for
 * sceneLoaded, builds the arena with the shared seed and starts a client; the server path builds
 * the map with that seed and starts a server. Both paths create a persistent NetworkManager with
 * UnityTransport and the NetTank player prefab from Resources, and both stop if the prefab is
 * missing. LeaveToHangar shuts the network down, reloads the scene and, if no GameManager exists,
 * creates one with its UI components. NetScoreboard lists every network tank by kills while Tab is
 * held.
 */
using System.Linq;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Сетевой бой: сервер и клиенты.
/// Вход с главного меню: RequestClient() перезагружает текущую сцену и после загрузки
/// запускает BootClient. Сервер строит карту с общим сидом и стартует NetworkManager.
/// </summary>
public static class NetGame
{
    public const string ServerIp = "203.0.113.10";
    public const ushort Port = 7777;
    /// <summary>
    /// Set on entering the network battle and cleared on leaving it.
    /// </summary>
    public static bool Active;
    /// <summary>
    /// Seeding Random with this value before building on both server and client makes both generate
    /// the same layout.
    /// </summary>
    public const int MapSeed = 20260611;

    /// <summary>Вход в «Сеть» с главного меню: перезагрузить сцену и запустить клиент.</summary>
    public static void RequestClient()
    {
        Active = true;
        // The handler is subscribed before LoadScene so it catches this reload, and it removes
        // itself on its first call so it runs once.
        SceneManager.sceneLoaded += OnSceneReloaded;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    static void OnSceneReloaded(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= OnSceneReloaded;
        BootClient();
    }

    /// <summary>Выход из сетевого боя в гараж: остановить сеть и перезагрузить сцену.</summary>
    public static void LeaveToHangar()
    {
        Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
        Active = false;
        TouchControls.NetMode = false;
        if (NetworkManager.Singleton != null)
        {
            // CreateManager marks this object DontDestroyOnLoad, so without Shutdown and Destroy
            // it would survive the reload and sit beside any manager made later.
            NetworkManager.Singleton.Shutdown();
            Object.Destroy(NetworkManager.Singleton.gameObject);
        }
        SceneManager.sceneLoaded += OnReturnedToHangar;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    static void OnReturnedToHangar(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= OnReturnedToHangar;
        // Returns if the reloaded scene already holds a GameManager; otherwise rebuilds it with
        // the same UI components and starts the game.
        if (Object.FindFirstObjectByType<GameManager>() != null) return;    // GameManager уже есть в сцене
        GameObject go = new GameObject("GameManager");
        GameManager gm = go.AddComponent<GameManager>();
        go.AddComponent<GameHUD>();
        go.AddComponent<HangarUI>();
        go.AddComponent<ModulePanel>();
        go.AddComponent<TouchControls>();
        go.AddComponent<ChatHUD>();
        gm.BeginGame();
    }

    // ---------- сервер ----------
    public static void BootServer()
    {
        // Карта строится с общим сидом, чтобы совпадать с картой клиентов.
        try
        {
            // A failed map build is only logged, and the server still starts.
            Random.InitState(MapSeed);
            MapBuilder.Build();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("NetGame: карта на сервере не построилась — " + e.Message);
        }
        if (!CreateManager()) return;
        Transport().SetConnectionData("0.0.0.0", Port);
        NetworkManager.Singleton.StartServer();
        // IsListening tells whether StartServer actually bound the port.
        Debug.Log(NetworkManager.Singleton.IsListening
            ? "NetGame: СЕРВЕР слушает :" + Port
            : "NetGame: СЕРВЕР — старт не удался");
    }

    // ---------- клиент ----------
    public static void BootClient()
    {
        BuildArena();
        if (!CreateManager()) return;
        // The address comes from the net_server preference and falls back to ServerIp; the port is
        // fixed.
        Transport().SetConnectionData(PlayerPrefs.GetString("net_server", ServerIp), Port);   // адрес сервера из настроек
        NetworkManager.Singleton.StartClient();
    }

    static UnityTransport Transport()
    { return NetworkManager.Singleton.GetComponent<UnityTransport>(); }

    static bool CreateManager()
    {
        // Without the prefab this returns false, and callers return before using Transport(),
        // which needs the manager.
        GameObject prefab = Resources.Load<GameObject>("NetTank");
        if (prefab == null)
        {
            Debug.LogError("NetGame: нет Resources/NetTank.prefab — запусти «Tanks ▸ Setup Net Tank Prefab».");
            return false;
        }
        GameObject go = new GameObject("NetworkManager");
        Object.DontDestroyOnLoad(go);
        NetworkManager nm = go.AddComponent<NetworkManager>();
        UnityTransport t = go.AddComponent<UnityTransport>();
        // With approval off, connections are accepted without an approval callback; with scene
        // management off, each side builds its own world, the server through MapBuilder and the
        // client through BuildArena.
        nm.NetworkConfig = new NetworkConfig
        {
            NetworkTransport = t,
            PlayerPrefab = prefab,
            ConnectionApproval = false,
            EnableSceneManagement = false,
        };
        return true;
    }

    static void BuildArena()     // только на клиенте
    {
        Random.InitState(MapSeed);   // иначе два игрока видят разную карту
        SceneFactory.BuildEnvironment();
        // Every existing camera is destroyed and replaced by one tagged MainCamera that carries
        // the AudioListener.
        foreach (Camera c in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None)) Object.Destroy(c.gameObject);
        Camera cam = new GameObject("MainCamera").AddComponent<Camera>();
        cam.tag = "MainCamera";
        cam.gameObject.AddComponent<AudioListener>();
        cam.transform.SetPositionAndRotation(new Vector3(0, 20f, -25f), Quaternion.Euler(40f, 0, 0));
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = new Color(0.55f, 0.72f, 0.9f);
        new GameObject("Scoreboard").AddComponent<NetScoreboard>();
        TouchControls.NetMode = true;
        new GameObject("NetTouch").AddComponent<TouchControls>();    // мобильное управление
    }
}

/// <summary>Таблица счёта сетевого боя (удержание Tab): игрок, фраги, смерти.</summary>
public class NetScoreboard : MonoBehaviour
{
    GUIStyle head, row;

    void OnGUI()
    {
        GUI.Label(new Rect(Screen.width - 220, 8, 210, 20), "Tab — таблица счёта");
        if (!Input.GetKey(KeyCode.Tab)) return;
        // Gathered fresh every GUI call while Tab is held, highest kills first.
        NetTankController[] list = FindObjectsByType<NetTankController>(FindObjectsSortMode.None)
            .OrderByDescending(t => t.Kills).ToArray();
        EnsureStyles();
        float w = 360f, rowH = 22f, x = (Screen.width - w) * 0.5f, y = 70f;
        // The background grows by 22 per tank: 4 tanks give 34 + 88 = 122.
        float h = 34f + list.Length * rowH;
        GUI.color = new Color(0f, 0f, 0f, 0.7f);
        GUI.DrawTexture(new Rect(x, y, w, h), Texture2D.whiteTexture);
        GUI.color = Color.white;
        GUI.Label(new Rect(x + 12, y + 6, w - 24, 22), "ИГРОК                        ФРАГИ   СМЕРТИ", head);
        float ty = y + 32f;
        foreach (NetTankController t in list)
        {
            // Team A rows are green and all others red-orange.
            row.normal.textColor = t.TeamA
                ? new Color(0.5f, 0.9f, 0.5f)
                : new Color(0.95f, 0.6f, 0.5f);
            string nm = string.IsNullOrEmpty(t.PlayerName) ? "…" : t.PlayerName;
            GUI.Label(new Rect(x + 12, ty, w - 24, rowH),
                string.Format("{0,-24}  {1,5}   {2,6}", nm, t.Kills, t.Deaths), row);
            ty += rowH;
        }
    }

    void EnsureStyles()
    {
        if (head == null) head = new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold };
        // With richText off, markup in player names is shown as typed.
        if (row == null) row = new GUIStyle(GUI.skin.label) { fontSize = 13, richText = false };
    }
}
