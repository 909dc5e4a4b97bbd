/*
 * Spawns a short-lived explosion flash: SpawnAt builds a glowing sphere with a point light whose
 * range is four times size, then ExplosionFx grows it from 0.2 to size while fading the light from
 * 5 to 0 over 0.3 seconds and destroys it.
 */
using UnityEngine;

public static class Explosion
{
    public static void SpawnAt(Vector3 pos, Color color, float size)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        go.name = "Explosion";
        go.transform.position = pos;
        Object.Destroy(go.GetComponent<Collider>());

        var r = go.GetComponent<Renderer>();
        r.material = Mats.Emissive(color, 3f);

        var light = go.AddComponent<Light>();
        light.color = color;
        light.range = size * 4f;
        light.intensity = 5f;

        var burst = go.AddComponent<ExplosionFx>();
        burst.Init(size);
    }
}

public class ExplosionFx : MonoBehaviour
{
    float time, duration = 0.3f;
    float size = 1f;
    Light flash;
    public void Init(float s) { size = s; flash = GetComponent<Light>(); }
    void Update()
    {
        time += Time.deltaTime;
        // Halfway through, t is 0.5, so size 4 gives scale 2.1 and intensity 2.5.
        float t = Mathf.Clamp01(time / duration);
        transform.localScale = Vector3.one * Mathf.Lerp(0.2f, size, t);
        if (flash != null) flash.intensity = Mathf.Lerp(5f, 0f, t);
        if (t >= 1f) Destroy(gameObject);
    }
}
