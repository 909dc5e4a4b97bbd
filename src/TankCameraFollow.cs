using UnityEngine;

[RequireComponent(typeof(Camera))]
public class TankCameraFollow : MonoBehaviour {
    public Transform target;              // tank body (its root)
    public TurretController turret;       // for LookYaw / CamPitch / sight state
    public Transform sight;               // the gun's Sight point (only used in sighting mode)

    public float distance = 12f;          // how far back the camera sits
    public float closeDistance = 7f;      // how far back the camera sits when zoomed in
    public float pivotHeight = 1.8f;      // orbit around a point above the ground
    public float smooth = 10f;

    private Camera cam;                   // cached; referenced every LateUpdate frame

    void Awake() {
        cam = GetComponent<Camera>();
    }

    /// <summary>
    /// LateUpdate runs after every Update, so movement made there is followed in the same frame.
    /// </summary>
    void LateUpdate() {
        if (cam == null) {                // safety if Camera is removed at runtime
            cam = GetComponent<Camera>();
        }
        float z = turret != null ? turret.Zoom01 : 0f;

        // Scope/sighting view lock.
        if (turret != null && turret.IsSighting && sight != null) {
            // sightK is 0 at turret.sightThreshold and rises to 1 at full zoom,
            // narrowing the field of view as the player zooms further in.
            float sightK = Mathf.InverseLerp(turret.sightThreshold, 1f, z);
            // Lerp clamps its factor, so at very low frame rates the camera jumps straight to the
            // sight.
            transform.position = Vector3.Lerp(transform.position, sight.position, 18f * Time.deltaTime);
            transform.rotation = Quaternion.Slerp(transform.rotation, sight.rotation, 18f * Time.deltaTime);
            // The target FOV runs from 26 degrees at the threshold to 8 at full zoom. With a
            // threshold of 0.6 and Zoom01 of 0.8, sightK is 0.5 and the target is 17 degrees.
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, Mathf.Lerp(26f, 8f, sightK), 12f * Time.deltaTime);
            return;
        }

        // Third-person cockpit view.
        // Floats ~2m behind the muzzle and looks exactly where the barrel points,
        // along the actual gun direction (which includes elevation) with a slight
        // upward lift.
        if (turret != null && turret.CockpitView && turret.muzzle != null) {
            Transform m = turret.muzzle;
            Vector3 pos = m.position - m.forward * 2.2f + Vector3.up * 0.65f;
            transform.position = Vector3.Lerp(transform.position, pos, 16f * Time.deltaTime);
            Quaternion rot = Quaternion.LookRotation(m.forward, Vector3.up);
            transform.rotation = Quaternion.Slerp(transform.rotation, rot, 16f * Time.deltaTime);
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, 62f, 8f * Time.deltaTime);
            return;
        }

        // Normal orbital third-person.
        if (target == null) {
            return;
        }
        // Use the live look/aim angles so the camera stays attached independently of
        // the turret mesh transforms.
        float yaw = turret != null ? turret.LookYaw : target.eulerAngles.y;
        float pitchDeg = turret != null ? turret.CamPitch : 22f;

        // Close-in mode: as the player zooms toward the sight threshold, bring the
        // camera nearer to the turret. Without a turret it stays at the regular distance.
        float closeK = turret != null
            ? Mathf.InverseLerp(0f, turret.sightThreshold, z)
            : 0f;
        // With the defaults, a threshold of 0.5 and Zoom01 of 0.25 give closeK 0.5 and a distance
        // of 9.5.
        float dist = Mathf.Lerp(distance, closeDistance, closeK);

        Vector3 pivot = target.position + Vector3.up * pivotHeight;
        Quaternion rot2 = Quaternion.Euler(pitchDeg, yaw, 0f);
        // A negative local z puts the camera behind the pivot, and a positive pitch raises it.
        Vector3 desired = pivot + rot2 * new Vector3(0f, 0f, -dist);

        transform.position = Vector3.Lerp(transform.position, desired, smooth * Time.deltaTime);
        Vector3 look = pivot - transform.position;
        // Skips the turn when the camera sits almost on the pivot, because LookRotation of a
        // near-zero vector has no direction. The last rotation is kept.
        if (look.sqrMagnitude > 0.001f) {
            transform.rotation = Quaternion.Slerp(transform.rotation,
                Quaternion.LookRotation(look), smooth * Time.deltaTime);
        }
        cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, Mathf.Lerp(60f, 40f, closeK), 8f * Time.deltaTime);
    }
}
