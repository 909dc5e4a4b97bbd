/*
 * Tracks broken left and right tracks and a timed repair. BreakTrack marks a side broken once and
 * flings its track model loose. StartRepair begins a timer only if something is broken and no
 * repair is running. After repairTime seconds, Update rebuilds every broken track through
 * SceneFactory.MakeTrack and ends the repair, and RepairInstant does the same rebuild at once.
 */
using UnityEngine;

public class TankDamage : MonoBehaviour
{
    public Transform leftTrack;
    public Transform rightTrack;
    public float repairTime = 10f;

    public bool LeftBroken { get; private set; }
    public bool RightBroken { get; private set; }
    public bool AnyBroken => LeftBroken || RightBroken;
    public bool BothBroken => LeftBroken && RightBroken;
    public bool Repairing { get; private set; }
    /// <summary>
    /// Fraction of the repair timer that has elapsed, or 0 when idle. For example, 4 s into a 10 s
    /// repair gives 0.4.
    /// </summary>
    public float RepairProgress => Repairing ? Mathf.Clamp01((Time.time - repairStart) / repairTime) : 0f;

    private float repairStart;

    public void BreakTrack(TrackSide side)
    {
        if (side == TrackSide.Left)
        {
            if (LeftBroken) return;
            LeftBroken = true;
            Detach(ref leftTrack);
        }
        else
        {
            if (RightBroken) return;
            RightBroken = true;
            Detach(ref rightTrack);
        }
    }

    public void StartRepair()
    {
        if (!AnyBroken || Repairing) return;
        Repairing = true;
        repairStart = Time.time;
    }

    public void RepairInstant()
    {
        if (LeftBroken)
        {
            LeftBroken = false;
            leftTrack = SceneFactory.MakeTrack(transform, TrackSide.Left, this).transform;
        }
        if (RightBroken)
        {
            RightBroken = false;
            rightTrack = SceneFactory.MakeTrack(transform, TrackSide.Right, this).transform;
        }
        Repairing = false;
    }

    void Update()
    {
        if (!Repairing) return;
        if (Time.time - repairStart < repairTime) return;
        if (LeftBroken)
        {
            LeftBroken = false;
            leftTrack = SceneFactory.MakeTrack(transform, TrackSide.Left, this).transform;
        }
        if (RightBroken)
        {
            RightBroken = false;
            rightTrack = SceneFactory.MakeTrack(transform, TrackSide.Right, this).transform;
        }
        Repairing = false;
    }

    /// <summary>
    /// The track is unparented with its world pose kept and given a 25-mass Rigidbody pushed along
    /// its local right and slightly up. It is destroyed after 10 seconds, and the field is cleared
    /// so a later rebuild assigns a fresh object.
    /// </summary>
    void Detach(ref Transform track)
    {
        if (track == null) return;
        track.SetParent(null, true);
        var rb = track.gameObject.AddComponent<Rigidbody>();
        rb.mass = 25f;
        rb.linearVelocity = track.right * 1.5f + Vector3.up * 0.4f;
        rb.angularVelocity = Random.insideUnitSphere * 1.5f;
        Destroy(track.gameObject, 10f);
        track = null;
    }
}
