/*
 * Makes per-call copies of one shared lit base material, which is loaded once from Resources or
 * built from the Standard shader with emission on, then sets the copy's colour and emission.
 */
using UnityEngine;

public static class Mats
{
    static Material baseLit;

    static Material Base()
    {
        if (baseLit == null)
        {
            baseLit = Resources.Load<Material>("Lit");
            if (baseLit == null)
            {
                baseLit = new Material(Shader.Find("Standard"));
                baseLit.EnableKeyword("_EMISSION");
            }
        }
        return baseLit;
    }

    public static Material Lit(Color color)
    {
        Material m = new Material(Base());
        m.color = color;
        m.SetColor("_EmissionColor", Color.black);   // без свечения
        return m;
    }

    public static Material Emissive(Color color, float intensity)
    {
        Material m = new Material(Base());
        m.color = color;
        m.EnableKeyword("_EMISSION");
        // Color times float scales all four channels, so intensity 2 doubles red, green, blue and
        // alpha of the glow.
        m.SetColor("_EmissionColor", color * intensity);
        return m;
    }
}
