/*
 * Shows a short-lived floating label at a world point, either a damage number or a piece of text.
 * The label rises 1.6 units and fades out over its life, and then the object destroys itself.
 */
using UnityEngine;

public class DamagePopup : MonoBehaviour
{
    public int amount;
    public string text;
    public Color color = Color.white;
    public float life = 1f;

    /// <summary>
    /// One style is shared by every popup. It is built lazily inside OnGUI, because GUI.skin can
    /// only be read during GUI calls.
    /// </summary>
    static GUIStyle style;
    float born;
    Vector3 startWorld;

    public static void Spawn(Vector3 worldPos, int amount, Color color)
    {
        GameObject go = new GameObject("DamagePopup");
        go.transform.position = worldPos;
        DamagePopup p = go.AddComponent<DamagePopup>();
        p.amount = amount;
        p.color = color;
        p.startWorld = worldPos;
    }

    public static void SpawnText(Vector3 worldPos, string text, Color color)
    {
        GameObject go = new GameObject("DamagePopup");
        go.transform.position = worldPos;
        DamagePopup p = go.AddComponent<DamagePopup>();
        p.text = text;
        p.color = color;
        p.startWorld = worldPos;
    }

    void Start() { born = Time.time; }

    void Update()
    {
        if (Time.time - born >= life) Destroy(gameObject);
    }

    void OnGUI()
    {
        Camera cam = Camera.main;
        if (cam == null) return;
        if (style == null)
        {
            style = new GUIStyle(GUI.skin.label);
            style.fontSize = 22;
            style.fontStyle = FontStyle.Bold;
            style.alignment = TextAnchor.MiddleCenter;
        }
        float t = Mathf.Clamp01((Time.time - born) / life);
        Vector3 w = startWorld + Vector3.up * (t * 1.6f);
        Vector3 sp = cam.WorldToScreenPoint(w);
        // Points behind the camera give z ≤ 0 and are not drawn.
        if (sp.z <= 0f) return;
        Color old = GUI.color;
        GUI.color = new Color(color.r, color.g, color.b, 1f - t);
        // Screen y is flipped for GUI coordinates. The 120×28 box is centred on the point. A
        // non-null text takes the place of the number.
        GUI.Label(new Rect(sp.x - 60f, Screen.height - sp.y - 14f, 120f, 28f), text ?? amount.ToString(), style);
        // The previous GUI colour is put back so other GUI drawing is not tinted.
        GUI.color = old;
    }
}
