using UnityEngine;

/// <summary>
/// The parts of a built tank model that the controllers are wired to. With a single barrel,
/// muzzle2 is the same transform as muzzle.
/// </summary>
public class TankRig
{
    public GameObject root;
    public Transform turret;
    public Transform gun;
    public Transform muzzle;
    public Transform muzzle2;
    public Transform sight;
}
