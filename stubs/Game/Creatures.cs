// Stand-in for the game's own assembly: creatures, fish, birds, fishing spots and bosses.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FishNet;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public enum BossType { None, Giant }

public class Creature : Item
{
    private int _maxHp = 100;
    private int _hp = 100;
    private int _localHp = 100;
    protected bool _localIsDead;
    private bool _isDead;
    private float _weight = 1f;
    private BossType _bossType;
    private BaitInfo _baitForCreature;
    private bool _isImmortal;
    private bool _isChangingPhase;
    private bool _phaseChanged;
    private float _phaseChangeTime = 2f;
    private float _phaseChangeEnd;

    public int Hp { get => _hp; private set => _hp = value; }
    public int MaxHp => _maxHp;
    public bool IsDead => _isDead;
    public BossType BossType { get => _bossType; set => _bossType = value; }
    public BaitInfo BaitForCreature => _baitForCreature;
    private bool Invulnerable => _isImmortal || _isChangingPhase || (_bossType != BossType.None && BossManager.BossImmortal);
    public override int TotalWorth => Mathf.Max(1, Mathf.RoundToInt(DefaultWorth * _weight));

    protected override void Awake()
    {
        base.Awake();
        _hp = _maxHp;
        _localHp = _maxHp;
        _canPickUp = false;
    }

    protected override void Start()
    {
        base.Start();
        if (!_isDead && CreatureManager.Instance != null) CreatureManager.Instance.AddAliveCreature(this);
        if (!_isDead && _bossType != BossType.None) BossManager.BossSpawned(this);
    }

    public void SetBaitUsed(BaitInfo bait) => _baitForCreature = bait;

    protected virtual void Update()
    {
        if (_isChangingPhase && Time.time >= _phaseChangeEnd) _isChangingPhase = false;
    }

    // A hit seen on this machine: the local health drops at once, then the server applies it.
    public override void LocalHit(Transform hitTransform, Vector3 hitPoint, Vector3 direction, Player attacker, int damage,
        bool showHitMarker, Vector3 force, bool isHeadshot = false, bool isCrit = false, bool isExplosion = false)
    {
        base.LocalHit(hitTransform, hitPoint, direction, attacker, damage, showHitMarker, force, isHeadshot, isCrit, isExplosion);
        if (_isDead || damage <= 0 || Invulnerable) return;
        _localHp = Mathf.Max(0, _localHp - damage);
        if (_localHp == 0) _localIsDead = true;
        ServerHit(damage, attacker, isHeadshot);
        if (!showHitMarker || attacker == null || attacker != Player.LocalPlayer) return;
        PlayerUI.AddDamageNumber(hitPoint, damage, isHeadshot || isCrit);
        PlayerUI.AddHitMarker(hitPoint, _isDead);
    }

    public void ServerHit(int damage, Player attacker, bool isHeadshot)
    {
        if (_isDead || Invulnerable) return;
        Hp = Mathf.Max(0, Hp - damage);
        if (Hp == 0)
        {
            Die(attacker, isHeadshot);
            return;
        }
        // A boss changes phase once, at half health, and cannot be hurt while it does.
        if (_bossType == BossType.None || _phaseChanged || Hp > _maxHp / 2) return;
        _phaseChanged = true;
        _isChangingPhase = true;
        _phaseChangeEnd = Time.time + _phaseChangeTime;
    }

    protected virtual void Die(Player killer, bool isHeadshot)
    {
        _isDead = true;
        _localIsDead = true;
        _localHp = 0;
        _canPickUp = true;
        if (CreatureManager.Instance != null) CreatureManager.Instance.RemoveAliveCreature(this);
        if (killer != null && killer == Player.LocalPlayer)
        {
            List<Bonus> bonuses = KillScoreCalculator.Bonuses(this, killer, isHeadshot);
            PlayerUI.AddKillScore(KillScoreCalculator.Score(this, bonuses), bonuses);
        }
    }

    // Kills a creature the moment it spawns (a catch that arrives dead).
    public void ServerKillOnSpawn()
    {
        if (!_isDead) Die(null, false);
    }

    // Sets a boss to full health at the given maximum.
    public void HealBoss(int hp)
    {
        _maxHp = Mathf.Max(1, hp);
        Hp = _maxHp;
        _localHp = _maxHp;
    }

    // Reeled in: a caught creature can be picked up and carried.
    public virtual void OnCaught() => _canPickUp = true;
}

public class CreatureManager : NetworkBehaviour
{
    private readonly List<Creature> _aliveCreatures = new List<Creature>();

    public static CreatureManager Instance { get; private set; }

    private void Awake() => Instance = this;

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void AddAliveCreature(Creature creature)
    {
        if (creature != null && !creature.IsDead && !_aliveCreatures.Contains(creature)) _aliveCreatures.Add(creature);
    }

    public void RemoveAliveCreature(Creature creature) => _aliveCreatures.Remove(creature);

    private void Update() => _aliveCreatures.RemoveAll(c => c == null || c.IsDead);
}

public class Fish : Creature
{
    private readonly SyncVar<bool> _isDrip = new SyncVar<bool>();

    public bool IsDrip => _isDrip.Value;
    public override int TotalWorth => base.TotalWorth * (_isDrip.Value ? 2 : 1);

    // A "drip" fish: a rare shiny variant worth double.
    public void SetDrip() => _isDrip.Value = true;
}

// A fish that hunts the nearest player in range and bites; it swims under the surface and not through the ground.
public class AttackingFish : Fish
{
    private float _aggroRange = 15f;
    private float _swimSpeed = 5f;
    private float _depth = 0.3f;
    private float _biteRange = 1.5f;
    private float _biteCooldown = 1.5f;
    private int _biteDamage = 10;
    private float _timeOfLastBite = -999f;
    private Player _target;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        if (IsDead || Holder != null || AttachedRod != null) return;
        if (_target == null || _target.Vitals == null || _target.Vitals.IsDead) _target = FindTarget();
        if (_target == null) return;
        Vector3 to = _target.transform.position - transform.position;
        if (to.magnitude > _biteRange)
        {
            Vector3 next = transform.position + to.normalized * Mathf.Min(_swimSpeed * Time.fixedDeltaTime, to.magnitude);
            next.y = Mathf.Min(next.y, WaterManager.GetWaterHeight(next) - _depth);
            if (!IsGround(next)) transform.position = next;
            if (to.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(to);
            return;
        }
        if (Time.time - _timeOfLastBite < _biteCooldown) return;
        _timeOfLastBite = Time.time;
        _target.Vitals.TakeDamage(_biteDamage, transform.position, to.normalized, true);
    }

    // Solid ground (not an item, a creature or a player) at a point.
    private static bool IsGround(Vector3 point)
    {
        foreach (Collider c in Physics.OverlapSphere(point, 0.1f, Physics.AllLayers, QueryTriggerInteraction.Ignore))
            if (c.GetComponentInParent<Item>() == null && c.GetComponentInParent<Player>() == null) return true;
        return false;
    }

    private Player FindTarget()
    {
        Player best = null;
        float bestDist = _aggroRange;
        foreach (Player p in PlayerManager.Players)
        {
            if (p == null || p.Vitals == null || p.Vitals.IsDead) continue;
            float d = Vector3.Distance(p.transform.position, transform.position);
            if (d > bestDist) continue;
            best = p;
            bestDist = d;
        }
        return best;
    }
}

// A fish that flees from players who come near, staying under the surface.
public class RunningFish : Fish
{
    private float _fleeRange = 8f;
    private float _runSpeed = 4f;
    private float _depth = 0.5f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        if (IsDead || Holder != null || AttachedRod != null) return;
        Vector3 away = Vector3.zero;
        foreach (Player p in PlayerManager.Players)
        {
            if (p == null) continue;
            Vector3 d = transform.position - p.transform.position;
            d.y = 0f;
            if (d.magnitude < _fleeRange) away += d.normalized * (_fleeRange - d.magnitude);
        }
        if (away.sqrMagnitude < 1e-6f) return;
        Vector3 next = transform.position + away.normalized * _runSpeed * Time.fixedDeltaTime;
        next.y = Mathf.Min(next.y, WaterManager.GetWaterHeight(next) - _depth);
        transform.position = next;
        transform.rotation = Quaternion.LookRotation(away.normalized);
    }
}

// A seagull: it can snatch a loose item and carry it off.
public class Bird : Creature
{
    private Item _carriedItem;

    public void DropItem()
    {
        Item item = _carriedItem;
        _carriedItem = null;
        if (item == null) return;
        item.SetBirdHolder(null);
        item.transform.SetParent(null, true);
        Rigidbody rb = item.GetComponent<Rigidbody>();
        if (rb != null) rb.isKinematic = false;
    }

    protected override void Die(Player killer, bool isHeadshot)
    {
        DropItem();
        base.Die(killer, isHeadshot);
    }
}

// A fishing spot: bait that bites inside its radius hooks a copy of its fish.
public class Fishable : MonoBehaviour
{
    private Item _itemToSpawn;
    private float _radius = 20f;

    // What a bite here hooks: a copy of this item (an inactive one kept as the template).
    public Item ItemToSpawn { get => _itemToSpawn; set => _itemToSpawn = value; }

    public static Fishable Nearest(Vector3 position)
    {
        Fishable best = null;
        float bestDist = float.MaxValue;
        foreach (Fishable f in FindObjectsOfType<Fishable>())
        {
            float d = Vector3.Distance(f.transform.position, position);
            if (d > f._radius || d >= bestDist || f._itemToSpawn == null) continue;
            best = f;
            bestDist = d;
        }
        return best;
    }

    public Item SpawnCatch(Vector3 position)
    {
        return ItemManager.Instance != null ? ItemManager.Instance.SpawnNewItem(_itemToSpawn, position, Quaternion.identity) : null;
    }
}

public class BossManager : NetworkBehaviour
{
    private static BossManager _instance;
    private static bool _bossImmortal;
    private uint _bossFightTicks = 9000;
    private float _introTime = 3f;
    private float _introEnd;

    public static Creature Boss { get; private set; }
    public static int BossMaxHp { get; private set; }
    public static uint BossTotalTimeInTicks { get; private set; }
    public static uint BossLeavesTick { get; private set; }
    // The boss cannot be hurt during its entrance.
    public static bool BossImmortal => _bossImmortal;

    public static event Action OnGlobalBossDeath;
    public static event Action OnGlobalBossDespawn;

    private void Awake() => _instance = this;

    private void OnDestroy()
    {
        if (_instance == this) _instance = null;
    }

    // A boss creature came into the world: the fight against it starts, unless one is already on.
    public static void BossSpawned(Creature boss)
    {
        if (_instance == null || boss == null || (Boss != null && !Boss.IsDead)) return;
        _instance.InitializeBossFight(boss);
    }

    // Starts a boss fight against the given creature.
    private void InitializeBossFight(Creature boss)
    {
        if (boss == null) return;
        Boss = boss;
        BossMaxHp = boss.MaxHp;
        BossTotalTimeInTicks = _bossFightTicks;
        BossLeavesTick = CurrentTick() + _bossFightTicks;
        _bossImmortal = true;
        _introEnd = Time.time + _introTime;
    }

    private static uint CurrentTick() => InstanceFinder.TimeManager != null ? InstanceFinder.TimeManager.Tick : (uint)Mathf.FloorToInt(Time.time * 30f);

    private void Update()
    {
        if (_bossImmortal && Time.time >= _introEnd) _bossImmortal = false;
        if (Boss is null) return;
        if (Boss == null || Boss.IsDead)
        {
            Boss = null;
            OnGlobalBossDeath?.Invoke();
            return;
        }
        if (CurrentTick() < BossLeavesTick) return;
        Creature leaving = Boss;
        Boss = null;
        ItemManager.DespawnItem(leaving);
        OnGlobalBossDespawn?.Invoke();
    }
}

// One named multiplier in a kill's score.
public class Bonus
{
    public Bonus(string name, float multiplier)
    {
        Name = name;
        Multiplier = multiplier;
    }

    public string Name { get; }
    public float Multiplier { get; }
}

// Scores a kill: the creature's worth times its bonuses.
public static class KillScoreCalculator
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<Bonus> Bonuses(Creature killed, Player killer, bool isHeadshot)
    {
        var list = new List<Bonus>();
        if (killed == null) return list;
        if (killed.BossType != BossType.None) list.Add(new Bonus("Boss Bonus", 2f));
        if (isHeadshot) list.Add(new Bonus("Headshot Bonus", 1.5f));
        Vector3 pos = killed.transform.position;
        if (pos.y > WaterManager.GetWaterHeight(pos) + 1f) list.Add(new Bonus("Airborne Bonus", 1.5f));
        if (killer != null && Vector3.Distance(killer.transform.position, pos) > 30f) list.Add(new Bonus("Long Shot Bonus", 1.25f));
        return list;
    }

    public static int Score(Creature killed, List<Bonus> bonuses)
    {
        float score = Mathf.Max(1, killed.DefaultWorth);
        if (bonuses != null) foreach (Bonus b in bonuses) score *= b.Multiplier;
        return Mathf.RoundToInt(score);
    }
}
