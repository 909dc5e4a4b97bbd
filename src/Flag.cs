/*
 * Runs a capture-the-flag token: while the game is playing, the first living Player-team tank
 * within pickupRadius of the flag carries it, the flag rides 2.6 units above it, and reaching
 * captureRadius of captureBase captures it once and raises OnCaptured. If the carrier dies the
 * flag drops to the ground and returns home after returnDelay seconds unless picked up first.
 * Distances ignore height.
 */
using UnityEngine;

public class Flag : MonoBehaviour
{
    public Vector3 homePos;
    public Vector3 captureBase;
    public float pickupRadius = 3.5f;
    public float captureRadius = 7f;
    public float returnDelay = 6f;
    public System.Action OnCaptured;

    Transform carrier;
    Health carrierH;
    float dropReturnAt = -1f;
    bool captured;

    public bool Carried => carrier != null;

    void Start()
    {
        BuildVisual();
        transform.position = homePos;
    }

    void Update()
    {
        var gm = GameManager.Instance;
        // Once captured, the flag stops updating, so OnCaptured fires only once.
        if (gm == null || !gm.IsPlaying || captured) return;
        if (carrier is null)
        {
            // A dropReturnAt of -1 means no return is pending; only Drop sets a real time.
            if (dropReturnAt > 0 && Time.time >= dropReturnAt) ReturnHome();
            TryPickup(gm);
        }
        else
        {
            if (carrierH == null || carrierH.current <= 0f) { Drop(); return; }
            transform.position = carrier.position + Vector3.up * 2.6f;
            // Squared horizontal distance: dx 3 and dz 6 give 45, under 49, so it counts as inside
            // a radius of 7.
            if (HorizDist2(carrier.position, captureBase) < captureRadius * captureRadius)
            {
                captured = true;
                OnCaptured?.Invoke();
            }
        }
    }

    void TryPickup(GameManager gm)
    {
        foreach (var t in TankRegistry.Tanks)
        {
            if (t == null || t.current <= 0f || t.team != Team.Player) continue;
            if (HorizDist2(t.transform.position, transform.position) < pickupRadius * pickupRadius)
            {
                carrier = t.transform;
                carrierH = t;
                // Picking the flag up cancels any pending return home.
                dropReturnAt = -1f;
                return;
            }
        }
    }

    static float HorizDist2(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x, dz = a.z - b.z;
        return dx * dx + dz * dz;
    }

    void Drop()
    {
        carrier = null;
        carrierH = null;
        var p = transform.position;
        // The flag was floating above the carrier, so it is set 1.3 units above the terrain at its
        // spot.
        p.y = MapBuilder.Height(p.x, p.z) + 1.3f;
        transform.position = p;
        dropReturnAt = Time.time + returnDelay;
    }

    void ReturnHome()
    {
        transform.position = homePos;
        dropReturnAt = -1f;
    }

    void BuildVisual()
    {
        var poleGo = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        Destroy(poleGo.GetComponent<Collider>());
        poleGo.name = "FlagPole";
        poleGo.transform.SetParent(transform, false);
        poleGo.transform.localPosition = new Vector3(0, 1.6f, 0);
        poleGo.transform.localScale = new Vector3(0.12f, 1.6f, 0.12f);
        poleGo.GetComponent<Renderer>().material = Mats.Lit(new Color(0.8f, 0.8f, 0.8f));

        var clothGo = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Destroy(clothGo.GetComponent<Collider>());
        clothGo.name = "FlagCloth";
        clothGo.transform.SetParent(transform, false);
        clothGo.transform.localPosition = new Vector3(0.7f, 2.7f, 0);
        clothGo.transform.localScale = new Vector3(1.4f, 0.9f, 0.06f);
        clothGo.GetComponent<Renderer>().material = Mats.Emissive(new Color(0.95f, 0.85f, 0.2f), 1.4f);
    }
}
