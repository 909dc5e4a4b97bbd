using UnityEngine;

// Медленно вращает витринный танк вокруг вертикальной оси.
public class HangarSpin : MonoBehaviour
{
    /// <summary>Degrees per second; a full turn takes 18 s at the default.</summary>
    public float speed = 20f;

    void Update()
    {
        transform.Rotate(0f, speed * Time.deltaTime, 0f, Space.World);
    }
}
