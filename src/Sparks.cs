/*
 * Spawns a flash through Explosion.SpawnAt, then 9 to 14 small glowing cubes (the integer
 * Random.Range excludes 15). Each cube gets a rigidbody, is flung off the surface and is destroyed
 * after 0.3 to 0.6 s.
 */
using UnityEngine;

// Искры при рикошете или непробитии.
public static class Sparks
{
    public static void Spawn(Vector3 pos, Vector3 normal)
    {
        Explosion.SpawnAt(pos, new Color(1f, 0.8f, 0.35f), 0.9f);
        int count = Random.Range(9, 15);
        for (int i = 0; i < count; i++)
        {
            GameObject spark = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Object.Destroy(spark.GetComponent<Collider>());
            spark.name = "Spark";
            spark.transform.position = pos;
            spark.transform.localScale = Vector3.one * Random.Range(0.05f, 0.13f);
            Color col = new Color(1f, Random.Range(0.6f, 0.9f), 0.2f);
            spark.GetComponent<Renderer>().material = Mats.Emissive(col, 2.5f);
            Rigidbody rb = spark.AddComponent<Rigidbody>();
            // For a unit normal the random offset is shorter than the normal, so every spark
            // leaves on the surface side.
            Vector3 dir = (normal + Random.insideUnitSphere * 0.85f).normalized;
            rb.linearVelocity = dir * Random.Range(6f, 13f);
            Object.Destroy(spark, Random.Range(0.3f, 0.6f));
        }
    }
}
