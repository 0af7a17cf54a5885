// Stand-in for the game's own assembly: items, the item manager, rods and bait, weapons and tools.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FishNet;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

// What an item is: its shown name.
public class ItemInfo
{
    public ItemInfo(string name)
    {
        Name = name;
    }

    public string Name { get; set; }
}

public class Item : NetworkBehaviour
{
    private ItemInfo _info;
    private string _hoverString = "";
    private int _defaultWorth = 10;
    private int _cost = 10;
    private Player _holder;
    private readonly SyncVar<bool> _isInteractable = new SyncVar<bool>(true);
    private Collider _pickUpCollider;
    private Collider[] _worldColliders = new Collider[0];
    protected bool _canPickUp = true;

    public GameObject HandModelLeft;
    public GameObject HandModelRight;
    public Texture2D Icon;

    public ItemInfo Info { get => _info ?? (_info = new ItemInfo(name)); set => _info = value; }
    public string Name => Info.Name;
    public int DefaultWorth { get => _defaultWorth; set => _defaultWorth = value; }
    public int Cost { get => _cost; set => _cost = value; }
    public virtual int TotalWorth => _defaultWorth;
    public Player Holder => _holder;
    public FishingRod AttachedRod { get; private set; }
    public Bird BirdHolder { get; private set; }
    public Fish Fish => GetComponent<Fish>();
    public Tool Tool => GetComponent<Tool>();

    protected virtual void Awake()
    {
        ItemManager.Register(this);
    }

    protected virtual void Start()
    {
        _pickUpCollider = GetComponent<Collider>();
        _worldColliders = GetComponentsInChildren<Collider>(true);
    }

    protected virtual void OnDestroy()
    {
        ItemManager.Remove(this, null, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanPickUp()
    {
        return _canPickUp && _isInteractable.Value && _holder == null && AttachedRod == null && BirdHolder == null;
    }

    public void SetHolder(Player holder)
    {
        _holder = holder;
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null) rb.isKinematic = holder != null;
        foreach (Collider c in _worldColliders) if (c != null) c.enabled = holder == null;
    }

    public void AttachToRod(FishingRod rod)
    {
        AttachedRod = rod;
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null) rb.isKinematic = rod != null;
    }

    public void SetBirdHolder(Bird bird) => BirdHolder = bird;

    // What the primary button does with this item in hand.
    public virtual void Use(Player user) { }

    // A hit from this machine's point of view; plain items are only pushed.
    public virtual void LocalHit(Transform hitTransform, Vector3 hitPoint, Vector3 direction, Player attacker, int damage,
        bool showHitMarker, Vector3 force, bool isHeadshot = false, bool isCrit = false, bool isExplosion = false)
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null && force.sqrMagnitude > 0f) rb.AddForce(force, ForceMode.VelocityChange);
    }

    // Applies the owner's chosen skin to this item's renderers.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplySkin(Material skin)
    {
        if (skin == null) return;
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) r.sharedMaterial = skin;
    }
}

public class ItemManager : NetworkBehaviour
{
    private static readonly List<Item> _items = new List<Item>();
    private static readonly HashSet<Item> _itemsForBirds = new HashSet<Item>();
    private static readonly HashSet<Item> _itemsUnderwater = new HashSet<Item>();

    public static ItemManager Instance { get; private set; }
    public static IReadOnlyList<Item> Items => _items;

    private void Awake() => Instance = this;

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    // Items placed in a scene; prefabs are not tracked.
    public static void Register(Item item)
    {
        if (item != null && item.gameObject.scene.IsValid() && !_items.Contains(item)) _items.Add(item);
    }

    // Forgets an item and turns off its colliders, before it is despawned.
    public static void Remove(Item item, Collider pickUpCollider, Collider[] worldColliders)
    {
        _items.Remove(item);
        _itemsForBirds.Remove(item);
        _itemsUnderwater.Remove(item);
        if (pickUpCollider != null) pickUpCollider.enabled = false;
        if (worldColliders != null) foreach (Collider c in worldColliders) if (c != null) c.enabled = false;
    }

    // Spawns a copy of a prefab item into the world.
    public Item SpawnNewItem(Item prefab, Vector3 position, Quaternion rotation)
    {
        if (prefab == null) return null;
        Item item = Instantiate(prefab, position, rotation);
        item.gameObject.SetActive(true);
        Register(item);
        if (InstanceFinder.IsServerStarted) item.NetworkObject.Spawn();
        return item;
    }

    public void Despawn(NetworkObject networkObject, object despawnType)
    {
        if (networkObject == null) return;
        Item item = networkObject.GetComponent<Item>();
        if (item != null) Remove(item, null, null);
        if (networkObject.IsSpawned) networkObject.Despawn();
        else Destroy(networkObject.gameObject);
    }

    public static void DespawnItem(Item item)
    {
        if (item == null) return;
        Remove(item, null, null);
        NetworkObject nob = item.GetComponentInParent<NetworkObject>();
        if (nob != null && nob.IsSpawned && nob.gameObject == item.gameObject) nob.Despawn();
        else Destroy(item.gameObject);
    }

    // Keeps the sets of items lying under water and items that birds may steal (loose on land).
    private void FixedUpdate()
    {
        _items.RemoveAll(i => i == null || !i.gameObject.scene.IsValid());
        foreach (Item item in _items)
        {
            bool loose = item.Holder == null && item.AttachedRod == null && item.BirdHolder == null && !(item is Creature c && !c.IsDead);
            bool underwater = WaterManager.IsUnderWater(item.transform.position);
            if (underwater) _itemsUnderwater.Add(item); else _itemsUnderwater.Remove(item);
            if (loose && !underwater) _itemsForBirds.Add(item); else _itemsForBirds.Remove(item);
        }
    }
}

// A kind of bait: what it is called and how much faster fish bite on it.
public class BaitInfo : UnityEngine.Object
{
    public float CatchTimeMultiplier { get; set; } = 1f;
}

// The bobber on a fishing rod's line.
public class Bait : NetworkBehaviour
{
    private float _minCatchTime = 4f;
    private float _maxCatchTime = 12f;
    private FishingRod _rod;
    private BaitInfo _baitInfo;
    private Creature _attachedCreature;

    public Item ItemOnBait { get; private set; }
    public Item ServerItemOnBait { get; private set; }
    public float TimeUnderWater { get; private set; }
    public float RandomizedCatchTime { get; private set; }

    public void Init(FishingRod rod)
    {
        _rod = rod;
        RandomizeCatchTime();
    }

    private void RandomizeCatchTime()
    {
        float mult = _baitInfo != null ? _baitInfo.CatchTimeMultiplier : 1f;
        RandomizedCatchTime = UnityEngine.Random.Range(_minCatchTime, _maxCatchTime) * mult;
        TimeUnderWater = 0f;
    }

    // A cast bobber floats on the waves (until it is reeled in); after its catch time in the water, a fish bites.
    private void Update()
    {
        if (_rod == null || !_rod.IsCast || _rod.IsReeling) return;
        Vector3 pos = transform.position;
        float surface = WaterManager.GetWaterHeight(pos);
        if (pos.y > surface + 0.5f)
        {
            TimeUnderWater = 0f;
            return;
        }
        transform.position = new Vector3(pos.x, surface, pos.z);
        if (ItemOnBait != null) return;
        TimeUnderWater += Time.deltaTime;
        if (TimeUnderWater >= RandomizedCatchTime) Bite();
    }

    // A fish from the nearest fishing spot takes the bait.
    private void Bite()
    {
        Fishable spot = Fishable.Nearest(transform.position);
        Item caught = spot != null && ItemManager.Instance != null ? spot.SpawnCatch(transform.position) : null;
        if (caught != null) AddItem(caught, true);
        else RandomizeCatchTime();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddItem(Item item, bool asServer)
    {
        if (item == null) return;
        if (asServer) ServerItemOnBait = item;
        ItemOnBait = item;
        _attachedCreature = item as Creature;
        if (_attachedCreature != null && _baitInfo != null) _attachedCreature.SetBaitUsed(_baitInfo);
        item.AttachToRod(_rod);
        item.transform.SetParent(transform, true);
        item.transform.localPosition = Vector3.down * 0.3f;
    }

    // Takes the hooked item off the line.
    public Item RemoveItem()
    {
        Item item = ItemOnBait != null ? ItemOnBait : ServerItemOnBait;
        ItemOnBait = null;
        ServerItemOnBait = null;
        _attachedCreature = null;
        RandomizeCatchTime();
        if (item == null) return null;
        item.AttachToRod(null);
        item.transform.SetParent(null, true);
        return item;
    }
}

// A held tool; its hand mesh is drawn over the player's hands.
public class Tool : Item
{
    public Renderer HandsMesh { get; set; }
}

public class FishingRod : Tool
{
    private float _holdReelSpeed = 2f;
    private float _castDistance = 8f;
    private Bait _bait;

    public Bait Bait
    {
        get
        {
            if (_bait == null)
            {
                _bait = GetComponentInChildren<Bait>(true);
                if (_bait != null) _bait.Init(this);
            }
            return _bait;
        }
    }

    public bool IsCast { get; private set; }
    public bool IsReeling { get; private set; }
    public Transform Tip => transform;

    protected override void Awake()
    {
        base.Awake();
        if (Bait != null) Bait.transform.localPosition = Vector3.zero;
    }

    // The first press casts, the next one starts reeling in.
    public override void Use(Player user)
    {
        if (!IsCast) Cast();
        else IsReeling = true;
    }

    private void Update()
    {
        if (IsReeling) Reel(Time.deltaTime);
    }

    // Throws the bobber ahead of the rod onto the water.
    public void Cast()
    {
        if (IsCast || Bait == null) return;
        Vector3 ahead = transform.position + Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized * _castDistance;
        Bait.transform.SetParent(null, true);
        ahead.y = WaterManager.GetWaterHeight(ahead);
        Bait.transform.position = ahead;
        IsCast = true;
    }

    // Pulls the bobber toward the rod; it comes in once it is close.
    public void Reel(float deltaTime)
    {
        if (!IsCast || Bait == null) return;
        Bait.transform.position = Vector3.MoveTowards(Bait.transform.position, Tip.position, _holdReelSpeed * deltaTime);
        if (Vector3.Distance(Bait.transform.position, Tip.position) < 0.5f) ReelIn();
    }

    // Brings the bobber home; whatever hangs on it is caught.
    public void ReelIn()
    {
        if (Bait == null) return;
        IsCast = false;
        IsReeling = false;
        Item caught = Bait.RemoveItem();
        Bait.transform.SetParent(transform, false);
        Bait.transform.localPosition = Vector3.zero;
        if (caught != null) Catch(caught);
    }

    private void Catch(Item caught)
    {
        Fish fish = caught as Fish;
        PlayerUI.CaughtFishUI(caught, caught.transform.position, fish != null && fish.IsDrip);
        if (caught is Creature creature) creature.OnCaught();
        Player holder = Holder;
        if (holder != null && holder.Holding != null) holder.Holding.PickUp(caught);
    }
}

public class Melee : Item
{
    public class SharpnessUpgrade
    {
        private int _damage;
        private int _cost;

        public SharpnessUpgrade(int damage, int cost)
        {
            _damage = damage;
            _cost = cost;
        }

        public int Damage => _damage;
        public int Cost => _cost;
    }

    private float _range = 2f;
    private float _force = 15f;
    private float _hitRadius = 0.6f;
    private float _returnSpeed = 2f;
    private float _moveForwardSpeed = 4f;
    private int _damage = 25;
    private int _sharpnessLevel;
    private SharpnessUpgrade[] _sharpnessUpgrades =
    {
        new SharpnessUpgrade(30, 100), new SharpnessUpgrade(36, 200), new SharpnessUpgrade(44, 400),
    };
    private Transform[] _hands = new Transform[0];
    private Transform[] _curTarget = new Transform[2];
    // Where each side's swing lands, in its target's local space.
    private Vector3[] _targetHitPoint = new Vector3[2];
    private int _side;
    private float _swingProgress = -1f;
    private bool _hitDone;

    public int SharpnessLevel => _sharpnessLevel;
    public bool IsAttacking => _swingProgress >= 0f;
    public int Damage => _sharpnessLevel > 0 ? _sharpnessUpgrades[Mathf.Min(_sharpnessLevel, _sharpnessUpgrades.Length) - 1].Damage : _damage;
    public SharpnessUpgrade NextSharpness => _sharpnessLevel < _sharpnessUpgrades.Length ? _sharpnessUpgrades[_sharpnessLevel] : null;

    public void Sharpen()
    {
        if (_sharpnessLevel < _sharpnessUpgrades.Length) _sharpnessLevel++;
    }

    public override void Use(Player user) => StartAttacking();

    // Begins a swing: picks what lies in reach ahead as this side's target.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartAttacking()
    {
        if (IsAttacking) return;
        _swingProgress = 0f;
        _hitDone = false;
        Transform from = Holder != null && Holder.Camera != null ? Holder.Camera.CamTransform : transform;
        _curTarget[_side] = null;
        float best = float.MaxValue;
        foreach (RaycastHit hit in Physics.SphereCastAll(from.position, _hitRadius, from.forward, _range))
        {
            if (hit.collider == null || (Holder != null && hit.collider.transform.IsChildOf(Holder.transform))) continue;
            if (hit.collider.transform.IsChildOf(transform) || hit.distance >= best) continue;
            best = hit.distance;
            _curTarget[_side] = hit.collider.transform;
            _targetHitPoint[_side] = hit.collider.transform.InverseTransformPoint(hit.distance > 0f ? hit.point : hit.collider.transform.position);
        }
    }

    private void Update()
    {
        if (!IsAttacking) return;
        _swingProgress += _returnSpeed * Time.deltaTime;
        if (!_hitDone && _swingProgress >= 0.5f)
        {
            _hitDone = true;
            HitTarget(_side);
        }
        if (_swingProgress < 1f) return;
        _swingProgress = -1f;
        _side = 1 - _side;
    }

    // Lands the swing on this side's target.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HitTarget(int side)
    {
        Transform target = _curTarget[side];
        if (target == null) return;
        Vector3 point = target.TransformPoint(_targetHitPoint[side]);
        Vector3 dir = (point - transform.position).normalized;
        Creature creature = target.GetComponentInParent<Creature>();
        Player victim = target.GetComponentInParent<Player>();
        if (creature != null) creature.LocalHit(target, point, dir, Holder, Damage, true, dir * _force);
        else if (victim != null && victim.Vitals != null) victim.Vitals.TakeDamage(Damage, point, dir * _force, true);
        else
        {
            Rigidbody rb = target.GetComponentInParent<Rigidbody>();
            if (rb != null) rb.AddForce(dir * _force, ForceMode.Impulse);
        }
        if (Holder != null && Holder.Movement != null)
        {
            Rigidbody body = Holder.Movement.GetComponent<Rigidbody>();
            if (body != null) body.AddForce(Holder.Movement.transform.forward * _moveForwardSpeed, ForceMode.VelocityChange);
        }
    }
}

// How a gun shoots: damage per shot and per projectile and the muzzle effect it plays.
public class WeaponInfo
{
    public int ShotDamage { get; set; } = 25;
    public int ProjectileDamage { get; set; } = 25;
    public string ShootVFX { get; set; } = "MuzzleFlash";
}

// A gun's attachments; the extended magazine raises the ammo per magazine.
public class Attachments : MonoBehaviour
{
    private int _defaultAmmoPerMag = 12;
    private int _extendedAmmoPerMag = 18;

    public bool HasExtendedMag { get; set; }
    public int AmmoPerMag => HasExtendedMag ? _extendedAmmoPerMag : _defaultAmmoPerMag;
}

public class Weapon : Item
{
    private WeaponInfo _weaponInfo = new WeaponInfo();
    private float _timeBetweenShots = 0.25f;
    private float _projSpeed = 40f;
    private float _spread = 1f;
    private int _recoilKnockback = 10;
    private float _sprintSpeed = 7.5f;
    private int _projectileCountPerShot = 1;
    private float _range = 200f;
    private float _reloadTime = 1.5f;
    private bool _fullAuto;
    private bool _isReloading;
    private float _reloadDoneTime;
    private float _timeOfLastShot = -999f;
    private AudioClip[] _fireAudioSeq;
    private AudioClip[] _fireLastAudioSeq;
    private Animation _anim;

    public int Ammo { get; private set; }
    public int ReserveAmmo { get; private set; }
    public Attachments Attachments => GetComponent<Attachments>();
    public int AmmoPerMag => Attachments != null ? Attachments.AmmoPerMag : 12;

    protected override void Awake()
    {
        base.Awake();
        _anim = GetComponent<Animation>();
        Ammo = AmmoPerMag;
    }

    public override void Use(Player user) => Shoot();

    public void AddAmmo(int amount) => ReserveAmmo += Mathf.Max(0, amount);

    // Fires one shot if loaded and ready: hitscan rays within the spread cone.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Shoot()
    {
        if (_isReloading || Ammo <= 0 || Time.time - _timeOfLastShot < _timeBetweenShots) return false;
        _timeOfLastShot = Time.time;
        Ammo--;
        Transform from = Holder != null && Holder.Camera != null ? Holder.Camera.CamTransform : transform;
        for (int i = 0; i < Mathf.Max(1, _projectileCountPerShot); i++)
        {
            Vector3 dir = Quaternion.Euler(UnityEngine.Random.Range(-_spread, _spread), UnityEngine.Random.Range(-_spread, _spread), 0f) * from.forward;
            ShootRay(from.position, dir);
        }
        ParticleManager.Play(_weaponInfo.ShootVFX, transform.position, from.forward);
        if (Holder != null && Holder.Movement != null)
        {
            Rigidbody body = Holder.Movement.GetComponent<Rigidbody>();
            if (body != null) body.AddForce(-from.forward * (_recoilKnockback * 0.05f), ForceMode.VelocityChange);
        }
        if (Ammo == 0) Reload();
        return true;
    }

    private void ShootRay(Vector3 origin, Vector3 dir)
    {
        foreach (RaycastHit hit in Physics.RaycastAll(origin, dir, _range))
        {
            if (hit.collider == null || hit.collider.transform.IsChildOf(transform)) continue;
            if (Holder != null && hit.collider.transform.IsChildOf(Holder.transform)) continue;
            Creature creature = hit.collider.GetComponentInParent<Creature>();
            Player victim = hit.collider.GetComponentInParent<Player>();
            if (creature != null) creature.LocalHit(hit.collider.transform, hit.point, dir, Holder, _weaponInfo.ShotDamage, true, dir * 2f);
            else if (victim != null && victim.Vitals != null) victim.Vitals.TakeDamage(_weaponInfo.ShotDamage, hit.point, dir, false);
            return;
        }
    }

    public void Reload()
    {
        if (_isReloading || ReserveAmmo <= 0 || Ammo >= AmmoPerMag) return;
        _isReloading = true;
        _reloadDoneTime = Time.time + _reloadTime;
    }

    private void Update()
    {
        if (!_isReloading || Time.time < _reloadDoneTime) return;
        _isReloading = false;
        int take = Mathf.Min(AmmoPerMag - Ammo, ReserveAmmo);
        Ammo += take;
        ReserveAmmo -= take;
    }
}


public class Explosive : Item
{
    private float _radius = 6f;
    private int _damage = 80;
    private float _force = 12f;
    private float _fuseTime = 3f;
    private bool _hasExploded;
    private float _fuseTimer = -1f;
    private Player _thrower;

    // Lights the fuse and throws the explosive.
    public override void Use(Player user)
    {
        _thrower = user;
        _fuseTimer = _fuseTime;
        if (user != null && user.Holding != null && user.Holding.HeldItem == this) user.Holding.Drop(10f);
    }

    private void Update()
    {
        if (_fuseTimer < 0f || _hasExploded) return;
        _fuseTimer -= Time.deltaTime;
        if (_fuseTimer <= 0f) ServerExplode();
    }

    public void ForceExplode(Player cause, bool asServer)
    {
        _thrower = cause;
        ServerExplode();
    }

    // Damages and pushes everything in the blast radius, falling off with distance.
    private void ServerExplode()
    {
        if (_hasExploded) return;
        _hasExploded = true;
        Vector3 center = transform.position;
        var done = new HashSet<Component>();
        foreach (Collider col in Physics.OverlapSphere(center, _radius))
        {
            if (col == null || col.transform.IsChildOf(transform)) continue;
            float falloff = 1f - Mathf.Clamp01(Vector3.Distance(center, col.transform.position) / _radius);
            int dmg = Mathf.RoundToInt(_damage * falloff);
            Vector3 dir = (col.transform.position - center).normalized;
            Creature creature = col.GetComponentInParent<Creature>();
            Player victim = col.GetComponentInParent<Player>();
            if (creature != null && done.Add(creature)) creature.LocalHit(col.transform, col.transform.position, dir, _thrower, dmg, true, dir * _force * falloff, false, false, true);
            else if (victim != null && victim.Vitals != null && done.Add(victim)) victim.Vitals.TakeDamage(dmg, center, dir * _force * falloff, true);
            else if (creature == null && victim == null && col.attachedRigidbody != null && done.Add(col.attachedRigidbody))
                col.attachedRigidbody.AddExplosionForce(_force, center, _radius, 1f, ForceMode.VelocityChange);
        }
        ParticleManager.Play("Explosion", center);
        ItemManager.DespawnItem(this);
    }
}
