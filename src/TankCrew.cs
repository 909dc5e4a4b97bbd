/*
 * Tracks which of three crew roles are alive, indexed by CrewRole cast to int, and can knock out a
 * random living member or restore all of them.
 */
using UnityEngine;

public class TankCrew : MonoBehaviour
{
    private readonly bool[] alive = { true, true, true };
    public bool IsAlive(CrewRole r) => alive[(int)r];
    public bool DriverDown => !alive[(int)CrewRole.Driver];
    public bool GunnerDown => !alive[(int)CrewRole.Gunner];
    public bool CommanderDown => !alive[(int)CrewRole.Commander];
    public int AliveCount { get { int c = 0; for (int i = 0; i < alive.Length; i++) if (alive[i]) c++; return c; } }

    /// <summary>
    /// Picks uniformly among living members. For example, with alive {true, false, true} and pick
    /// 1, index 0 lowers pick to 0, dead index 1 is skipped, and index 2 is killed.
    /// </summary>
    public void HurtRandom()
    {
        int n = AliveCount;
        if (n == 0) return;
        int pick = Random.Range(0, n);
        for (int i = 0; i < alive.Length; i++)
        {
            if (!alive[i]) continue;
            if (pick == 0) { alive[i] = false; return; }
            pick--;
        }
    }

    public void HealAll()
    {
        for (int i = 0; i < alive.Length; i++) alive[i] = true;
    }
}
