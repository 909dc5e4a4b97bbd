/*
 * Gives a tank a looping 3D engine sound and a second 3D source for shot and explosion one-shots,
 * both added in Awake. Update estimates speed from the distance moved since the last frame. It
 * then eases the engine's pitch and volume toward targets that rise with speed.
 */
using UnityEngine;

// Звук двигателя (зависит от скорости) и выстрелов/взрывов танка.
public class TankAudio : MonoBehaviour
{
    public float maxSpeed = 7f;

    AudioSource engine;
    AudioSource sfx;
    Vector3 prevPos;

    void Awake()
    {
        engine = gameObject.AddComponent<AudioSource>();
        engine.clip = Sfx.Engine();
        engine.loop = true;
        engine.spatialBlend = 1f;
        engine.volume = 0.3f;
        engine.pitch = 0.9f;
        engine.rolloffMode = AudioRolloffMode.Linear;
        engine.minDistance = 4f;
        engine.maxDistance = 70f;
        engine.Play();

        sfx = gameObject.AddComponent<AudioSource>();
        sfx.spatialBlend = 1f;
        sfx.volume = 0.7f;
        sfx.playOnAwake = false;
        sfx.rolloffMode = AudioRolloffMode.Linear;
        sfx.minDistance = 5f;
        sfx.maxDistance = 110f;
    }

    void Start()
    {
        // Starting from the current position keeps the first frame from reading a jump as speed.
        prevPos = transform.position;
    }

    void Update()
    {
        // The floor on deltaTime prevents division by zero.
        float speed = (transform.position - prevPos).magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
        prevPos = transform.position;
        // At 3.5 m/s with maxSpeed 7, k is 0.5, which gives a target pitch of 1.3 and a target
        // volume of 0.39.
        float k = Mathf.Clamp01(speed / maxSpeed);
        engine.pitch = Mathf.Lerp(engine.pitch, 0.85f + 0.9f * k, 6f * Time.deltaTime);
        engine.volume = Mathf.Lerp(engine.volume, 0.28f + 0.22f * k, 6f * Time.deltaTime);
    }

    public void PlayShot()
    {
        if (sfx == null)
            return;
        // The source's pitch also applies to PlayOneShot, so each shot sounds slightly different.
        sfx.pitch = Random.Range(0.95f, 1.06f);
        sfx.PlayOneShot(Sfx.Shot());
    }

    public void PlayBoom()
    {
        if (sfx == null)
            return;
        sfx.pitch = Random.Range(0.88f, 0.98f);
        sfx.PlayOneShot(Sfx.Boom());
    }
}
