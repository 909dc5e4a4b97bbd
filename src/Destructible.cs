/*
 * Lets obstacles soak up hit damage and crumble when their hit points run out. Crumbling plays an
 * explosion, debris and a sound, leaves a low heap of rubble with no collider, and destroys the
 * obstacle. DamageArea spreads splash damage over nearby obstacles, with less damage toward the
 * edge of the radius.
 */
using System.Collections.Generic;
using UnityEngine;

// Разрушаемые препятствия: копятся попадания; на разрушении — разлёт обломков + прогал для обхода.
public class Destructible : MonoBehaviour
{
    public float hp = 1000f;
    bool dead;

    public void Take(float dmg)
    {
        // After the obstacle is dead, more hits do nothing. The dead flag also blocks a second
        // Crumble before the deferred Destroy takes effect.
        if (dead || dmg <= 0f) return;
        hp -= dmg;
        if (hp <= 0f) Crumble();
    }

    void Crumble()
    {
        dead = true;
        Vector3 p = transform.position;
        Collider c = GetComponent<Collider>();
        Vector3 sz = c != null ? c.bounds.size : transform.localScale;
        // The rubble and explosion size come from the largest side of the bounds, clamped to 1.5
        // to 8. For example, bounds of 3×10×2 give 8.
        float r = Mathf.Clamp(Mathf.Max(sz.x, sz.y, sz.z), 1.5f, 8f);
        Explosion.SpawnAt(p + Vector3.up * sz.y * 0.4f, new Color(0.5f, 0.47f, 0.42f), r * 1.4f);
        Debris.Spawn(p, Random.Range(10, 18), new Color(0.4f, 0.38f, 0.34f));
        AudioSource.PlayClipAtPoint(Sfx.Boom(), p, 0.6f);

        // оставляем невысокую груду обломков без коллайдера, чтобы осталась проезжая прогалина
        GameObject rb = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Destroy(rb.GetComponent<Collider>());
        rb.name = "Rubble";
        rb.transform.position = new Vector3(p.x, MapBuilder.Height(p.x, p.z) + 0.25f, p.z);
        rb.transform.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
        rb.transform.localScale = new Vector3(r * 0.8f, 0.5f, r * 0.8f);
        rb.GetComponent<Renderer>().material = Mats.Lit(new Color(0.36f, 0.35f, 0.33f));
        Destroy(gameObject);
    }

    // Взрывной урон по препятствиям в радиусе, ослабевающий к краю.
    public static void DamageArea(Vector3 center, float radius, float damage)
    {
        HashSet<Destructible> done = new HashSet<Destructible>();
        Collider[] hits = Physics.OverlapSphere(center, radius);
        for (int i = 0; i < hits.Length; i++)
        {
            Destructible d = hits[i].GetComponentInParent<Destructible>();
            // An obstacle made of several colliders is counted only once.
            if (d == null || !done.Add(d)) continue;
            float dist = Vector3.Distance(center, d.transform.position);
            // Damage scales from 100% at the centre to 30% at the edge. For example, with radius
            // 10 and a distance of 5 the factor is 0.65. The distance is measured to the
            // obstacle's pivot, and past the radius it stays at 30%.
            d.Take(damage * Mathf.Lerp(1f, 0.3f, Mathf.Clamp01(dist / radius)));
        }
    }
}
