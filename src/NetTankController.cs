using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Игрок сетевого боя (префаб NetTank). Владелец водит свой танк тем же управлением, что и в
/// одиночной игре; у остальных пиров копия идёт за его позицией и прицелом. Счёт, команду и имя
/// хранит сервер.
/// </summary>
public class NetTankController : NetworkBehaviour
{
    static readonly List<NetTankController> all = new List<NetTankController>();
    static NetTankController local;     // игрок этого пира

    readonly NetworkVariable<int> kills = new NetworkVariable<int>();
    readonly NetworkVariable<int> deaths = new NetworkVariable<int>();
    readonly NetworkVariable<bool> teamA = new NetworkVariable<bool>();
    readonly NetworkVariable<FixedString64Bytes> playerName = new NetworkVariable<FixedString64Bytes>();
    readonly NetworkVariable<int> tankId = new NetworkVariable<int>();
    readonly NetworkVariable<Vector3> netPos = new NetworkVariable<Vector3>();
    readonly NetworkVariable<Quaternion> netRot = new NetworkVariable<Quaternion>();
    readonly NetworkVariable<float> netAim = new NetworkVariable<float>();
    readonly NetworkVariable<float> netHp = new NetworkVariable<float>();

    public int Kills => kills.Value;
    public int Deaths => deaths.Value;
    public bool TeamA => teamA.Value;
    public string PlayerName => playerName.Value.ToString();
    /// <summary>Корень танка на этом пире: свой у владельца, копия у остальных.</summary>
    public GameObject Tank { get; private set; }

    Transform turret;
    Health health;

    public override void OnNetworkSpawn()
    {
        all.Add(this);
        if (!IsOwner) return;
        local = this;
        // Танк строится, когда сервер ответил на вход: своя команда тогда уже известна.
        playerName.OnValueChanged += (was, now) => { if (Tank == null) BuildOwn(); };
        JoinServerRpc(ClanData.Prefix + GarageData.PlayerName, GarageData.Selected);
    }

    public override void OnNetworkDespawn()
    {
        all.Remove(this);
        if (local == this) local = null;
        if (Tank != null) Destroy(Tank);
    }

    [ServerRpc]
    void JoinServerRpc(string name, int tank)
    {
        teamA.Value = all.IndexOf(this) % 2 == 0;     // две команды по очереди входа
        tankId.Value = tank;
        playerName.Value = name;
    }

    // Свой танк на стороне команды: A — юг, B — север, лицом к противнику.
    void BuildOwn()
    {
        float x = Random.Range(-20f, 20f), z = TeamA ? -40f : 40f;
        TankStats stats = TankStats.All[GarageData.Selected];
        TankRig rig = SceneFactory.BuildPlayer(new Vector3(x, MapBuilder.Height(x, z) + 0.8f, z), stats);
        Tank = rig.root;
        turret = rig.turret;
        Tank.transform.rotation = Quaternion.Euler(0f, TeamA ? 0f : 180f, 0f);
        health = Tank.GetComponent<Health>();
        health.Died += OnOwnDied;
        stats.ApplyTo(Tank, GarageData.UpgradeLevel(GarageData.Selected));
        SceneFactory.BuildCamera(Tank.transform, Tank.GetComponent<TurretController>(), rig.sight);
    }

    // Копия чужого танка: тело с прочностью, без управления; свои по команде — Team.Player,
    // поэтому снаряды своего игрока их не ранят.
    void BuildCopy()
    {
        TankRig rig = SceneFactory.BuildPlayer(netPos.Value, TankStats.All[tankId.Value]);
        Tank = rig.root;
        turret = rig.turret;
        foreach (MonoBehaviour mb in Tank.GetComponents<MonoBehaviour>())
            mb.enabled = mb is Health || mb is HealthBar;
        transform.SetPositionAndRotation(netPos.Value, netRot.Value);
        Tank.transform.rotation = netRot.Value;
        health = Tank.GetComponent<Health>();
        health.team = TeamA == local.TeamA ? Team.Player : Team.Enemy;
        health.Damaged += OnCopyHit;
        Tank.GetComponent<HealthBar>().label = PlayerName;
    }

    void Update()
    {
        if (IsOwner) { OwnerUpdate(); return; }
        if (!IsClient || local == null || string.IsNullOrEmpty(local.PlayerName)) return;
        if (Tank == null)
        {
            if (netHp.Value > 0f) BuildCopy();
            return;
        }
        if (netHp.Value <= 0f)      // владелец убит — копия становится обломком
        {
            health.Damaged -= OnCopyHit;
            Explosion.SpawnAt(Tank.transform.position, new Color(1f, 0.5f, 0.1f), 6f);
            Wreck.Make(Tank);
            Tank = null;
            return;
        }
        transform.SetPositionAndRotation(Vector3.Lerp(transform.position, netPos.Value, 12f * Time.deltaTime),
            Quaternion.Slerp(transform.rotation, netRot.Value, 12f * Time.deltaTime));
        Tank.transform.SetPositionAndRotation(transform.position, transform.rotation);
        turret.rotation = Quaternion.Euler(0f, netAim.Value, 0f);
        health.current = netHp.Value;
    }

    void OwnerUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) { NetGame.LeaveToHangar(); return; }
        if (Tank == null) return;
        // Сетевой объект идёт за своим танком; позиция, прицел и прочность уходят остальным.
        transform.SetPositionAndRotation(Tank.transform.position, Tank.transform.rotation);
        SyncServerRpc(transform.position, transform.rotation, turret.eulerAngles.y, health.current);
    }

    [ServerRpc]
    void SyncServerRpc(Vector3 pos, Quaternion rot, float aim, float hp)
    {
        netPos.Value = pos;
        netRot.Value = rot;
        netAim.Value = aim;
        netHp.Value = hp;
    }

    // Попадание по копии засчитывает пир стрелка: урон уходит владельцу, копия ждёт его прочности.
    void OnCopyHit(Health h)
    {
        h.current = netHp.Value;
        HitServerRpc(h.LastDamage, local.OwnerClientId);
    }

    [ServerRpc(RequireOwnership = false)]
    void HitServerRpc(float dmg, ulong attacker) { HitClientRpc(dmg, attacker); }

    [ClientRpc]
    void HitClientRpc(float dmg, ulong attacker)
    {
        if (!IsOwner || Tank == null) return;
        NetTankController a = all.Find(t => t.OwnerClientId == attacker);
        health.LastAttacker = a != null ? a.Tank : null;
        health.TakeDamage(dmg);
    }

    // Смерть своего танка: смерть себе, фраг владельцу выстрела, обломок и новый танк через 3 с.
    void OnOwnDied(Health h)
    {
        NetTankController killer = all.Find(t => t.Tank != null && t.Tank == h.LastAttacker);
        ReportDeathServerRpc(killer != null ? killer.OwnerClientId : OwnerClientId);
        Explosion.SpawnAt(Tank.transform.position, new Color(1f, 0.5f, 0.1f), 6f);
        Wreck.Make(Tank);
        Tank = null;
        Invoke(nameof(BuildOwn), 3f);
    }

    [ServerRpc]
    void ReportDeathServerRpc(ulong killerClient)
    {
        deaths.Value++;
        netHp.Value = 0f;
        NetTankController k = all.Find(t => t.OwnerClientId == killerClient);
        if (k != null && k != this) k.kills.Value++;
    }
}
