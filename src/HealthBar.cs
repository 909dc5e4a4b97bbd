/*
 * Draws this unit's health bar in OnGUI by projecting a point above it through the main camera
 * into GUI coordinates. The fill width and its red-to-green colour follow the current/max ratio of
 * the Health component, with a numeric readout and an optional team-tinted label stacked above.
 * GUI.color is saved and restored around each tinted draw so that later GUI calls are not
 * affected.
 */
using UnityEngine;

/// <summary>
/// Screen-space HP bar drawn above a unit, with a current/max readout and an optional
/// text label above it.
/// </summary>
public class HealthBar : MonoBehaviour
{
    public Health health;
    public float heightOffset = 2.8f;
    public float width = 60f;
    public float height = 7f;

    /// <summary>Optional text drawn above the bar.</summary>
    public string label;

    private Camera cam;
    /// <summary>
    /// Both styles are shared by every bar and built lazily inside OnGUI, because GUI.skin can only
    /// be read during a GUI call.
    /// </summary>
    private static GUIStyle style;
    private static GUIStyle nameStyle;

    void OnGUI()
    {
        if (health == null) return;
        if (cam == null) cam = Camera.main;
        if (cam == null) return;

        // With the radio dead or the commander down, enemies beyond radio range are hidden.
        GameManager gmFog = GameManager.Instance;
        if (gmFog != null && ((gmFog.PlayerModules != null && gmFog.PlayerModules.RadioDead) ||
            (gmFog.PlayerCrew != null && gmFog.PlayerCrew.CommanderDown)) &&
            health.team == Team.Enemy && gmFog.PlayerTransform != null)
        {
            // 1600 is 40 squared, so enemies more than 40 units from the player get no bar.
            if ((transform.position - gmFog.PlayerTransform.position).sqrMagnitude > 1600f)
                return;
        }

        Vector3 sp = cam.WorldToScreenPoint(transform.position + Vector3.up * heightOffset);
        if (sp.z <= 0f) return;   // behind the camera

        float left = sp.x - width / 2f;
        // Screen y grows upward, but GUI y grows downward, so the value is flipped against
        // Screen.height.
        float top = Screen.height - sp.y - height / 2f;
        // For example, 45 of 60 gives 0.75. A max of zero or less gives an empty bar instead of
        // dividing by zero.
        float frac = health.maxHealth > 0f ? Mathf.Clamp01(health.current / health.maxHealth) : 0f;

        Color prev = GUI.color;
        GUI.color = new Color(0f, 0f, 0f, 0.6f);
        GUI.DrawTexture(new Rect(left - 1f, top - 1f, width + 2f, height + 2f), Texture2D.whiteTexture);
        GUI.color = Color.Lerp(new Color(0.85f, 0.15f, 0.15f), new Color(0.30f, 0.85f, 0.25f), frac);
        GUI.DrawTexture(new Rect(left, top, width * frac, height), Texture2D.whiteTexture);
        GUI.color = prev;

        if (style == null)
            style = new GUIStyle(GUI.skin.label) { fontSize = 11, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
        GUI.Label(new Rect(left - 10f, top - 16f, width + 20f, 15f),
            $"{Mathf.CeilToInt(Mathf.Max(0f, health.current))}/{Mathf.RoundToInt(health.maxHealth)}", style);

        // Label above the bar, tinted by team.
        if (!string.IsNullOrEmpty(label))
        {
            if (nameStyle == null)
            {
                nameStyle = new GUIStyle(GUI.skin.label) { fontSize = 12, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
                nameStyle.normal.textColor = Color.white;
            }
            Color prevName = GUI.color;
            GUI.color = health.team == Team.Enemy ? new Color(1f, 0.6f, 0.55f) : new Color(0.7f, 1f, 0.7f);
            GUI.Label(new Rect(left - 30f, top - 32f, width + 60f, 16f), label, nameStyle);
            GUI.color = prevName;
        }
    }
}
