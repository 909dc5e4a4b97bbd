/*
 * Holds the round's weather as static state and turns it into gameplay multipliers, a localized
 * name, and scene lighting, fog and camera background. Roll casts a random integer from 0 to 3 to
 * WeatherKind. Apply and ApplyCamera read Current, so they match only if called after it.
 * Wreck.Make turns a tank into a darkened, unpowered physics body that is destroyed after 45
 * seconds.
 */
using UnityEngine;

public static class Weather
{
    public static WeatherKind Current;
    public static void Roll()
    {
        // The integer Random.Range excludes its upper bound, so values run 0 to 3.
        Current = (WeatherKind)Random.Range(0, 4);
    }
    /// <summary>
    /// The default arm gives full visibility to Clear and to any other value.
    /// </summary>
    public static float VisibilityMul => Current switch
    {
        WeatherKind.Fog => 0.45f,
        WeatherKind.Night => 0.6f,
        WeatherKind.Rain => 0.75f,
        _ => 1f,
    };
    public static float TractionMul => Current == WeatherKind.Rain ? 0.8f : 1f;
    public static string Name => Current switch
    {
        WeatherKind.Fog => Loc.T("Туман", "Fog", "雾"),
        WeatherKind.Night => Loc.T("Ночь", "Night", "夜晚"),
        WeatherKind.Rain => Loc.T("Дождь", "Rain", "雨"),
        _ => Loc.T("Ясно", "Clear", "晴"),
    };
    /// <summary>
    /// A null sun still updates ambient light and fog.
    /// </summary>
    public static void Apply(Light sun)
    {
        switch (Current)
        {
            case WeatherKind.Fog:
                if (sun != null) { sun.color = new Color(0.85f, 0.86f, 0.88f); sun.intensity = 0.7f; }
                RenderSettings.ambientLight = new Color(0.55f, 0.56f, 0.58f);
                SetFog(true, new Color(0.72f, 0.74f, 0.77f), 0.018f);
                break;
            case WeatherKind.Night:
                if (sun != null) { sun.color = new Color(0.55f, 0.62f, 0.8f); sun.intensity = 0.35f; }
                RenderSettings.ambientLight = new Color(0.16f, 0.18f, 0.24f);
                SetFog(true, new Color(0.05f, 0.06f, 0.1f), 0.012f);
                break;
            case WeatherKind.Rain:
                if (sun != null) { sun.color = new Color(0.7f, 0.72f, 0.76f); sun.intensity = 0.6f; }
                RenderSettings.ambientLight = new Color(0.4f, 0.42f, 0.46f);
                SetFog(true, new Color(0.5f, 0.52f, 0.56f), 0.01f);
                break;
            default:
                if (sun != null) { sun.color = new Color(1f, 0.96f, 0.84f); sun.intensity = 1.1f; }
                RenderSettings.ambientLight = new Color(0.45f, 0.47f, 0.5f);
                // Clear only switches fog off; the previous fog colour, mode and density remain
                // set.
                SetFog(false, default, 0f);
                break;
        }
    }
    private static Color SkyColor => Current switch
    {
        WeatherKind.Fog => new Color(0.74f, 0.76f, 0.79f),
        WeatherKind.Night => new Color(0.05f, 0.06f, 0.12f),
        WeatherKind.Rain => new Color(0.5f, 0.53f, 0.57f),
        _ => new Color(0.45f, 0.72f, 0.96f),
    };
    public static void ApplyCamera(Camera cam)
    {
        if (cam == null)
        {
            return;
        }
        // Clear keeps the skybox; other kinds paint a flat SkyColor background.
        if (Current == WeatherKind.Clear)
        {
            cam.clearFlags = CameraClearFlags.Skybox;
            return;
        }
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = SkyColor;
    }
    /// <summary>
    /// Switching fog off leaves colour, mode and density untouched.
    /// </summary>
    private static void SetFog(bool on, Color c, float density)
    {
        RenderSettings.fog = on;
        if (on)
        {
            RenderSettings.fogColor = c;
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            RenderSettings.fogDensity = density;
        }
    }
}

public static class Wreck
{
    /// <summary>
    /// Only MonoBehaviours on the root object are disabled, while audio and renderers are handled
    /// through all children. The body is freed of constraints and gravity-driven so it can tumble,
    /// then destroyed after 45 seconds.
    /// </summary>
    public static void Make(GameObject tank)
    {
        foreach (MonoBehaviour mb in tank.GetComponents<MonoBehaviour>())
        {
            mb.enabled = false;
        }
        foreach (AudioSource a in tank.GetComponentsInChildren<AudioSource>())
        {
            a.Stop();
        }
        foreach (Renderer r in tank.GetComponentsInChildren<Renderer>())
        {
            r.material = Mats.Lit(new Color(0.07f, 0.07f, 0.08f));
        }
        Rigidbody body = tank.GetComponent<Rigidbody>();
        if (body != null)
        {
            body.isKinematic = false;
            body.useGravity = true;
            body.constraints = RigidbodyConstraints.None;
            body.linearDamping = 0.6f;
            body.angularDamping = 0.8f;
        }
        Object.Destroy(tank, 45f);
    }
}
