using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Battle chat: the latest lines above the module panel, each fading out after a few seconds.
/// Only quick phrases from the chat button — no typing, no network.
/// </summary>
public class ChatHUD : MonoBehaviour
{
    const float LineLife = 8f, FadeTime = 1.5f;
    const int MaxLines = 6;

    struct Line { public string text; public float time; }
    static readonly List<Line> lines = new List<Line>();

    static readonly string[] Phrases =
    {
        "Атакую!", "Нужна помощь!", "Прикрой!", "Отступаю!", "Вижу врага!", "Держу позицию!",
    };

    GUIStyle style;

    /// <summary>Posts a random ready phrase from the player, clan tag first.</summary>
    public static void QuickSend()
    {
        string phrase = Phrases[Random.Range(0, Phrases.Length)];
        // Unscaled time, so lines still fade while the game is paused or on the result screen.
        lines.Add(new Line { text = ClanData.Prefix + GarageData.PlayerName + ": " + phrase, time = Time.unscaledTime });
        if (lines.Count > MaxLines) lines.RemoveAt(0);
    }

    void OnGUI()
    {
        GameManager gm = GameManager.Instance;
        if (gm == null || gm.CurrentMode != GameManager.Mode.Battle) return;
        lines.RemoveAll(l => Time.unscaledTime - l.time > LineLife);
        if (lines.Count == 0) return;
        // GUI.skin is only valid inside OnGUI, so the style is built here, once.
        if (style == null)
        {
            style = new GUIStyle(GUI.skin.label) { fontSize = 15, fontStyle = FontStyle.Bold };
            style.normal.textColor = Color.white;
        }
        // Newest line at the bottom, just above the module panel's title.
        float y = Screen.height - 292f - lines.Count * 20f;
        Color prev = GUI.color;
        foreach (Line l in lines)
        {
            // Full strength until the last FadeTime seconds, then linearly to nothing.
            float a = Mathf.Clamp01((LineLife - (Time.unscaledTime - l.time)) / FadeTime);
            GUI.color = new Color(1f, 0.95f, 0.7f, a);
            GUI.Label(new Rect(16f, y, 460f, 20f), l.text, style);
            y += 20f;
        }
        GUI.color = prev;
    }
}
