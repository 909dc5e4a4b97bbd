/*
 * Routes driving, look, zoom and fire input to on-screen touch controls when Touch is set and
 * active. Otherwise it uses the legacy Input axes, the mouse and the configured fire key.
 */
using UnityEngine;

public static class TankInput
{
    public static TouchControls Touch;

    private static bool TouchActive => Touch != null && Touch.Active;

    public static float Vertical()
    {
        // Raw axes give unsmoothed -1, 0 or 1 from keys, and the clamp keeps touch and analog
        // values in the same range. The look and scroll readers below pass values through
        // unclamped.
        if (!TouchActive) return Mathf.Clamp(Input.GetAxisRaw("Vertical"), -1f, 1f);
        return Mathf.Clamp(Touch.MoveV, -1f, 1f);
    }

    public static float Horizontal()
    {
        if (!TouchActive) return Mathf.Clamp(Input.GetAxisRaw("Horizontal"), -1f, 1f);
        return Mathf.Clamp(Touch.MoveH, -1f, 1f);
    }

    public static float LookX() => TouchActive ? Touch.LookX : Input.GetAxis("Mouse X");
    public static float LookY() => TouchActive ? Touch.LookY : Input.GetAxis("Mouse Y");
    public static float Scroll() => TouchActive ? Touch.ZoomDelta : Input.GetAxis("Mouse ScrollWheel");
    public static bool FireHeld() => TouchActive ? Touch.FireHeld : (Input.GetMouseButton(0) || Input.GetKey(SettingsData.FireKey));
    public static bool FireDown() => TouchActive ? Touch.FireDown : (Input.GetMouseButtonDown(0) || Input.GetKeyDown(SettingsData.FireKey));
    public static bool SightToggleDown() => TouchActive ? Touch.SightDown : Input.GetMouseButtonDown(1);
}
