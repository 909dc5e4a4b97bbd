using UnityEngine;
using System.Collections.Generic;

/// <summary>Call-in airstrike: a volley of bombs over a point after a short delay,
/// drawn with a warning marker. Bombs damage anything in the blast except the
/// caller's team, so they don't hurt allies or the caller.</summary>
public class Airstrike : MonoBehaviour {
    /// <summary>
    /// Only Health components on this team are skipped by the bomb damage loop. Structures hit
    /// through Destructible.DamageArea are not filtered by team.
    /// </summary>
    Team friendlyTeam;     // the caller's team — excluded from the blast
    Transform marker;
    float t, nextDrop;
    int dropped;
    /// <summary>
    /// Bombs are spaced 0.18 s apart, so the whole volley lasts 8 × 0.18 = 1.44 s after the delay.
    /// </summary>
    const int bombs = 8;
    const float delay = 2.2f;
    const float radius = 13f;
    const float spread = 2.4f;
    const float bombDamage = 420f;

    /// <summary>Spawn an airstrike at 'center'.</summary>
    public static void Call(Vector3 center, Team friendly) {
        var go = new GameObject("Airstrike");
        go.transform.position = center;
        go.AddComponent<Airstrike>().friendlyTeam = friendly;
    }

    /// <summary>
    /// The clip is played at a point, so the sound keeps playing after this object is destroyed.
    /// </summary>
    void Start() {
        marker = MakeMarker(transform.position);
        AudioSource.PlayClipAtPoint(Sfx.Shot(), transform.position, 0.6f);
        nextDrop = delay;
        // Lifetime is 2.2 + 8 × 0.18 + 3 = 6.64 s. This covers the delay, every drop and a margin,
        // so the object cleans itself up even if Update stalls.
        Destroy(gameObject, delay + bombs * 0.18f + 3f);
    }

    // Warning pulse until the last bomb drops; bombs fall one after another.
    void Update() {
        t += Time.deltaTime;
        // Accessing .material gives a per-instance copy, so the pulse affects only this marker.
        if (marker != null && dropped < bombs) {
            float pulse = Mathf.PingPong(t * 6f, 1f);
            var rend = marker.GetComponent<Renderer>();
            if (rend != null) rend.material.color =
                Color.Lerp(new Color(1f, 0.2f, 0.1f), new Color(1f, 0.8f, 0.2f), pulse);
        }
        if (dropped < bombs && t >= nextDrop) {
            DropBomb();
            dropped++;
            // The next drop is measured from the current time, so a long frame delays the rest of
            // the volley rather than dropping several bombs at once.
            nextDrop = t + 0.18f;
            if (dropped >= bombs && marker != null) Destroy(marker.gameObject);
        }
    }

    void DropBomb() {
        // Random point inside the strike circle on the ground.
        Vector2 c = Random.insideUnitCircle * radius;
        Vector3 p = transform.position + new Vector3(c.x, 0, c.y);
        // The 0.2 lift keeps the effects just above the terrain surface.
        p.y = MapBuilder.Height(p.x, p.z) + 0.2f;

        Explosion.SpawnAt(p, new Color(1f, 0.6f, 0.2f), spread * 3.5f);
        Debris.Spawn(p, Random.Range(6, 11), new Color(0.35f, 0.33f, 0.3f));
        AudioSource.PlayClipAtPoint(Sfx.Boom(), p, 1f);
        // Structures take a flat 70% (294) over the blast radius. Units take the falloff below.
        Destructible.DamageArea(p, spread * 2.2f, bombDamage * 0.7f);
        Crater.Spawn(p, spread * 1.6f);

        // One damage per distinct health in the blast (several colliders per
        // mech would otherwise multiply it).
        var hit = new HashSet<Health>();
        // The blast radius is 2.4 × 2.2 = 5.28. A target at the edge takes 420 × 0.3 = 126, and
        // one at the centre takes 420.
        foreach (var col in Physics.OverlapSphere(p, spread * 2.2f)) {
            var h = col.GetComponentInParent<Health>();
            if (h == null || h.team == friendlyTeam) continue;   // spare own team
            // Dead targets are skipped. HashSet.Add returns false for a Health already hit by this
            // bomb.
            if (h.current <= 0f || !hit.Add(h)) continue;
            float d = Vector3.Distance(p, h.transform.position);
            h.TakeDamage(bombDamage * Mathf.Lerp(1f, 0.3f, Mathf.Clamp01(d / (spread * 2.2f))));
            // Caught in the strike, a tank can lose a part too.
            var modules = col.GetComponentInParent<TankModules>();
            // This runs once per damaged Health, because the earlier continue skips repeat
            // colliders.
            if (modules != null) modules.HitRandom();
        }
    }

    /// <summary>Bullseye warning marker under the strike.</summary>
    static Transform MakeMarker(Vector3 center) {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        Destroy(go.GetComponent<Collider>());
        go.name = "AirstrikeMarker";
        go.transform.position = new Vector3(center.x, MapBuilder.Height(center.x, center.z) + 0.1f, center.z);
        // The unit cylinder has diameter 1, so a scale of 26 gives the 2 × 13 strike radius.
        go.transform.localScale = new Vector3(26f, 0.05f, 26f); // covers the bomb circle
        var rend = go.GetComponent<Renderer>();
        rend.material = Mats.Emissive(new Color(1f, 0.3f, 0.1f), 1.5f);
        return go.transform;
    }
}
