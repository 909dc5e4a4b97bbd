/*
 * Throws count small physics cubes from a point as short-lived debris that flies mostly upward.
 * Each cube is given a random size, tint and spin, and is destroyed after a random delay.
 */
using UnityEngine;

public static class Debris
{
    public static void Spawn(Vector3 pos, int count, Color color)
    {
        for (int i = 0; i < count; i++)
        {
            GameObject b = GameObject.CreatePrimitive(PrimitiveType.Cube);
            b.name = "Debris";
            b.transform.position = pos + Vector3.up * 0.3f;
            b.transform.rotation = Random.rotation;
            b.transform.localScale = Vector3.one * Random.Range(0.15f, 0.4f);
            b.GetComponent<Renderer>().material = Mats.Lit(color * Random.Range(0.6f, 1f));
            Rigidbody rb = b.AddComponent<Rigidbody>();
            rb.mass = 2f;
            // The upward bias of 1.6 plus a random unit-sphere offset, normalized, keeps most
            // launch directions above the horizon.
            Vector3 d = (Vector3.up * 1.6f + Random.insideUnitSphere).normalized;
            rb.linearVelocity = d * Random.Range(4f, 9f);
            rb.angularVelocity = Random.insideUnitSphere * 6f;
            // Each cube lasts between 1.5 and 2.6 seconds.
            Object.Destroy(b, Random.Range(1.5f, 2.6f));
        }
    }
}
