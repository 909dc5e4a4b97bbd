using UnityEngine;

public static class TankInput
{
    public static TouchControls Touch;

    /// <summary>
    /// Touch input is used only when touch controls are set and active; otherwise input comes from
    /// the keyboard and mouse.
    /// </summary>
    private static bool TA => Touch != null && Touch.Active;

    public static float Vertical()
    {
        // Raw axes have no input smoothing; TankController smooths them with SmoothDamp instead.
        if (!TA) return Mathf.Clamp(Input.GetAxisRaw("Vertical"), -1f, 1f);
        return Mathf.Clamp(Touch.MoveV, -1f, 1f);
    }

    public static float Horizontal()
    {
        if (!TA) return Mathf.Clamp(Input.GetAxisRaw("Horizontal"), -1f, 1f);
        return Mathf.Clamp(Touch.MoveH, -1f, 1f);
    }

    public static float LookX() => TA ? Touch.LookX : Input.GetAxis("Mouse X");
    public static float LookY() => TA ? Touch.LookY : Input.GetAxis("Mouse Y");
    public static float Scroll() => TA ? Touch.ZoomDelta : Input.GetAxis("Mouse ScrollWheel");
    public static bool FireHeld() => TA ? Touch.FireHeld : (Input.GetMouseButton(0) || Input.GetKey(SettingsData.FireKey));
    public static bool FireDown() => TA ? Touch.FireDown : (Input.GetMouseButtonDown(0) || Input.GetKeyDown(SettingsData.FireKey));
    public static bool SightToggleDown() => TA ? Touch.SightDown : Input.GetMouseButtonDown(1);
}
