using UnityEngine;

/// <summary>
/// A tank hull hitbox for one side, linking the collider back to the tank it belongs to.
/// </summary>
public class HitZone : MonoBehaviour
{
    /// <summary>
    /// Links a hull collider back to its tank, so a hit on this zone can be credited to that tank
    /// and side.
    /// </summary>
    public TankDamage tank;   // the hull this zone belongs to
    public TrackSide side;
}
