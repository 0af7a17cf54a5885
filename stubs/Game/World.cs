// Stand-in for the game's own assembly: water, islands, boats, NPCs, sell boxes and interactables.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FishNet.Object;
using UnityEngine;

public class WaterManager : NetworkBehaviour
{
    private static WaterManager _instance;
    private float _waterLevel;
    private float _waveHeight1 = 0.15f;
    private float _waveHeight2 = 0.08f;
    private float _waveLength1 = 12f;
    private float _waveLength2 = 7f;
    private float _waveSpeed = 1f;
    private Transform _waterHolder;
    private Transform _mainWater;
    private Renderer[] _waterTiles = new Renderer[0];
    private Material _waterMat;
    private bool _playerUnderwater;

    public static float WaterHeight => _instance != null ? _instance._waterLevel : 0f;
    public float WaterLevel { get => _waterLevel; set => _waterLevel = value; }

    // The surface tiles are the renderers under the water object.
    private void Awake()
    {
        _instance = this;
        _waterHolder = transform;
        _mainWater = transform;
        _waterTiles = GetComponentsInChildren<Renderer>(true);
        if (_waterTiles.Length > 0) _waterMat = _waterTiles[0].sharedMaterial;
    }

    private void OnDestroy()
    {
        if (_instance == this) _instance = null;
    }

    // The surface height at a point: the water level plus two travelling waves.
    public static float GetWaterHeight(Vector3 position)
    {
        if (_instance == null) return 0f;
        WaterManager w = _instance;
        float t = Time.time * w._waveSpeed;
        float k1 = 2f * Mathf.PI / w._waveLength1, k2 = 2f * Mathf.PI / w._waveLength2;
        return w._waterLevel + w._waveHeight1 * Mathf.Sin(position.x * k1 + t) + w._waveHeight2 * Mathf.Sin(position.z * k2 + t * 1.3f);
    }

    public static bool IsUnderWater(Vector3 position) => position.y < GetWaterHeight(position);

    private void Update()
    {
        Player local = Player.LocalPlayer;
        if (local == null || local.Camera == null) return;
        bool under = IsUnderWater(local.Camera.CamTransform.position);
        if (under != _playerUnderwater) TogglePlayerUnderwater(under, false);
    }

    // Switches the underwater look and sound on or off.
    private void TogglePlayerUnderwater(bool underwater, bool instant)
    {
        _playerUnderwater = underwater;
        CanvasManager.ToggleUnderwaterImage(underwater);
        ShaderManager.SetFog(underwater ? FogState.Underwater : FogState.Overworld);
        Player local = Player.LocalPlayer;
        if (local != null && local.Underwater != null) local.Underwater.SetSoundsPlaying(underwater);
    }
}

public class IslandInfo
{
    private GameObject _spawnPosition;

    public IslandInfo(Vector3 islandPosition, GameObject spawnPosition, bool isMini)
    {
        IslandPosition = islandPosition;
        _spawnPosition = spawnPosition;
        IsMini = isMini;
    }

    public Vector3 IslandPosition { get; }
    public bool IsMini { get; }
    public Vector3 SpawnPosition => _spawnPosition != null ? _spawnPosition.transform.position : IslandPosition;
}

public class IslandManager : MonoBehaviour
{
    private static IslandManager _instance;
    private List<string> _scenes = new List<string>();
    private List<IslandInfo> _islands = new List<IslandInfo>();
    private readonly Queue<byte> _requests = new Queue<byte>();

    public static int TotalIslands => _instance != null ? _instance._islands.Count : 0;
    public static int CurrentIslandIndex { get; private set; } = -1;

    // Takes the islands placed in the scene: each one's position, its "SpawnPosition" child, and whether it is a small one.
    private void Awake()
    {
        _instance = this;
        foreach (Island island in FindObjectsOfType<Island>())
        {
            Transform spawn = island.transform.Find("SpawnPosition");
            _islands.Add(new IslandInfo(island.transform.position, spawn != null ? spawn.gameObject : null, island.Radius < 30f));
            _scenes.Add(island.name);
        }
    }

    public static IslandInfo GetIslandInfo(int index)
    {
        if (_instance == null || index < 0 || index >= _instance._islands.Count) return null;
        return _instance._islands[index];
    }

    public static bool IsMiniIsland(byte index)
    {
        IslandInfo info = GetIslandInfo(index);
        return info != null && info.IsMini;
    }

    // Asks for an island to be loaded; requests are served in order, one a frame.
    private void QueueRequest(byte index) => _requests.Enqueue(index);

    private void Update()
    {
        if (_requests.Count == 0) return;
        byte index = _requests.Dequeue();
        if (index < _islands.Count) CurrentIslandIndex = index;
    }
}

public class Island : MonoBehaviour
{
    private float _radius = 60f;

    public static Island CurIsland { get; private set; }
    public float Radius { get => _radius; set => _radius = value; }

    // The island the local player stands nearest to, within its radius.
    private void Update()
    {
        Player local = Player.LocalPlayer;
        if (local == null) return;
        float d = Vector3.Distance(local.transform.position, transform.position);
        if (d <= _radius && (CurIsland == null || d < Vector3.Distance(local.transform.position, CurIsland.transform.position))) CurIsland = this;
        else if (CurIsland == this && d > _radius) CurIsland = null;
    }

    private void OnDestroy()
    {
        if (CurIsland == this) CurIsland = null;
    }
}

public class Boat : NetworkBehaviour
{
    private float _boatBounciness = 0.3f;
    private float _buoyancy = 15f;
    private float _linearDampAboveWater = 0.5f;
    private float _linearDampInWater = 1.5f;
    private float _engineForce = 10f;
    private float _turnSpeed = 45f;
    private Transform _driverPos;
    private Player _driver;

    public static bool IsDrivingLocally => BoatManager.Boat != null && BoatManager.Boat._driver != null && BoatManager.Boat._driver == Player.LocalPlayer;

    public Transform DriverPos => _driverPos != null ? _driverPos : transform;
    public Player Driver => _driver;
    public Player LocalPlayerOnBoat { get; set; }
    public float Throttle { get; set; }
    public float Steer { get; set; }

    private void Awake()
    {
        if (BoatManager.Boat == null) BoatManager.Boat = this;
        Transform seat = transform.Find("DriverPos");
        if (seat != null) _driverPos = seat;
    }

    public void StartDriving(Player player)
    {
        if (_driver != null || player == null) return;
        _driver = player;
        if (player.Movement != null) player.Movement.Teleport(DriverPos.position, true);
    }

    public void StopDriving()
    {
        _driver = null;
        Throttle = 0f;
        Steer = 0f;
    }

    // Floats on the waves (springy by _boatBounciness) and drives by throttle and steering.
    private void FixedUpdate()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb == null) return;
        Vector3 pos = transform.position;
        float depth = WaterManager.GetWaterHeight(pos) - pos.y;
        rb.linearDamping = depth > 0f ? _linearDampInWater : _linearDampAboveWater;
        if (depth > 0f)
        {
            Vector3 v = rb.linearVelocity;
            float lift = _buoyancy * depth - (1f - _boatBounciness) * v.y * 2f;
            rb.AddForce(Vector3.up * lift, ForceMode.Acceleration);
        }
        if (_driver == null) return;
        rb.AddForce(transform.forward * (Throttle * _engineForce), ForceMode.Acceleration);
        transform.Rotate(0f, Steer * _turnSpeed * Time.fixedDeltaTime, 0f);
        if (_driver.Movement != null) _driver.Movement.Teleport(DriverPos.position, false);
    }
}

public class BoatManager : MonoBehaviour
{
    public static Boat Boat { get; internal set; }
}

// The boat's helm: interacting takes or leaves the wheel.
public class BoatInteractable : Interactable
{
    public override void Interact(Player player)
    {
        Boat boat = GetComponentInParent<Boat>();
        if (boat == null) return;
        if (boat.Driver == player) boat.StopDriving();
        else boat.StartDriving(player);
    }
}

// The deck volume: it tells the boat which local player stands aboard.
public class BoatTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        Player player = other.GetComponentInParent<Player>();
        Boat boat = GetComponentInParent<Boat>();
        if (player != null && boat != null && player == Player.LocalPlayer) boat.LocalPlayerOnBoat = player;
    }

    private void OnTriggerExit(Collider other)
    {
        Player player = other.GetComponentInParent<Player>();
        Boat boat = GetComponentInParent<Boat>();
        if (player != null && boat != null && boat.LocalPlayerOnBoat == player) boat.LocalPlayerOnBoat = null;
    }
}

// A boat that sails its waypoints in a loop.
public class SelfDrivingBoat : MonoBehaviour
{
    private Transform[] _waypoints = new Transform[0];
    private float _speed = 4f;
    private int _next;

    private void FixedUpdate()
    {
        if (_waypoints.Length == 0 || _waypoints[_next] == null) return;
        Vector3 target = _waypoints[_next].position;
        target.y = transform.position.y;
        transform.position = Vector3.MoveTowards(transform.position, target, _speed * Time.fixedDeltaTime);
        if ((target - transform.position).sqrMagnitude > 1e-4f) transform.rotation = Quaternion.LookRotation(target - transform.position);
        else _next = (_next + 1) % _waypoints.Length;
    }
}

// Something the player can look at and use.
public class Interactable : MonoBehaviour
{
    private Transform _textTarget;

    public Transform TextTarget { get => _textTarget != null ? _textTarget : transform; set => _textTarget = value; }
    // The player looks at it for the first time.
    public virtual void OnStartHover() { }

    // Every frame while looked at.
    public virtual void Hover() { }

    public virtual void UnHover() { }

    // The interact key: routes to Interact.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryInteract(Player player)
    {
        if (player != null && isActiveAndEnabled) Interact(player);
    }

    public virtual void Interact(Player player) { }
}

public class NPC : NetworkBehaviour
{
    private static int _nextId;
    private int _id;
    private Transform _mouthPosForItems;

    public int ID => _id;
    public Transform MouthPosForItems => _mouthPosForItems != null ? _mouthPosForItems : transform;

    private void Awake()
    {
        _id = ++_nextId;
        _mouthPosForItems = transform.Find("Mouth");
    }

    // An item given to the NPC: it eats it and pays the seller the item's worth.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EatItem(Player seller, Vector3 mouthPosition, Item item)
    {
        if (item == null) return;
        StartEatEffects();
        MoneyManager.SellItem(item, seller);
        ItemManager.DespawnItem(item);
    }

    private void StartEatEffects()
    {
        ParticleManager.Play("Eat", MouthPosForItems.position);
    }

    private void OnTriggerEnter(Collider other)
    {
        Item item = other.GetComponentInParent<Item>();
        if (item == null || item.Holder != null || item.AttachedRod != null || item.BirdHolder != null) return;
        EatItem(Player.LocalPlayer, MouthPosForItems.position, item);
    }
}

// Talking to an NPC: hands it the item in the player's hands.
public class NPCInteractable : Interactable
{
    public override void Interact(Player player)
    {
        NPC npc = GetComponentInParent<NPC>();
        Item held = player != null && player.Holding != null ? player.Holding.HeldItem : null;
        if (npc == null || held == null) return;
        player.Holding.Drop();
        npc.EatItem(player, npc.MouthPosForItems.position, held);
    }
}

// Items dropped into the box are sold.
public class SellBox : NetworkBehaviour
{
    public void Sell(Item item, Player seller)
    {
        if (item == null) return;
        MoneyManager.SellItem(item, seller);
        ItemManager.DespawnItem(item);
    }

    private void OnTriggerEnter(Collider other)
    {
        Item item = other.GetComponentInParent<Item>();
        if (item == null || item.Holder != null || item.AttachedRod != null || item.BirdHolder != null) return;
        Sell(item, Player.LocalPlayer);
    }
}

// A shop item: hovering shows its price, interacting buys it.
public class Purchasable : Interactable
{
    private int _cost = 100;
    private string _hoverString = "Buy";
    private string _finalHoverString = "";
    private bool _isHovering;
    protected bool _customCanBuy = true;
    protected int _customCost;

    public int Cost => _customCost > 0 ? _customCost : _cost;
    public bool CanBuy => _customCanBuy && MoneyManager.Money >= Cost;
    public string HoverString { get => _hoverString; set => _hoverString = value ?? ""; }

    public void SetCost(int cost) => _cost = Mathf.Max(0, cost);

    // Subclasses whose price depends on the player's gear work it out here.
    protected virtual void UpdateCustomCost() { }

    protected virtual string Description => "";

    // The station keeps its price and offer up to date every frame, so a hover starts from the current ones.
    private void Update() => UpdateCustomCost();

    public override void OnStartHover()
    {
        base.OnStartHover();
        PlayerUI.ShowInspectInfo(this, _hoverString, Description);
        Hover();
    }

    public override void Hover()
    {
        UpdateCustomCost();
        string text = _hoverString + "\n$" + Cost;
        if (!_isHovering || text != _finalHoverString)
        {
            _isHovering = true;
            _finalHoverString = text;
            PlayerUI.SetLookAtText(text, TextTarget, Vector3.zero, false);
        }
        PlayerUI.SetLookAtColor(CanBuy ? Color.white : GameInfo.RedColor);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UnHover()
    {
        base.UnHover();
        _isHovering = false;
        PlayerUI.ForceHideLookAtText();
        PlayerUI.HideInspectInfo(this);
    }

    public override void Interact(Player player)
    {
        UpdateCustomCost();
        if (!CanBuy) return;
        int cost = Cost;
        if (!Buy(player)) return;
        MoneyManager.RemoveMoney(cost, player);
        if (_isHovering) Hover();
    }

    // Hands over what was bought; false when there is nothing to hand over.
    protected virtual bool Buy(Player player) => true;
}

// Sells magazines for the gun in the player's hands.
public class BulletPurchasable : Purchasable
{
    private bool _forArrows;
    private int _magsPerPurchase = 2;
    private string _fullDescription = "";

    protected override string Description => _fullDescription;

    private static Weapon HeldWeapon(Player player) =>
        player != null && player.Holding != null ? player.Holding.HeldItem as Weapon : null;

    protected override void UpdateCustomCost()
    {
        Weapon weapon = HeldWeapon(Player.LocalPlayer);
        _customCanBuy = weapon != null;
        string what = _forArrows ? "arrows" : "magazines";
        _fullDescription = weapon != null ? $"{_magsPerPurchase} {what} for {weapon.Name}" : $"Hold a weapon to buy {what}";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnStartHover() => base.OnStartHover();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Hover() => base.Hover();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Interact(Player player) => base.Interact(player);

    protected override bool Buy(Player player)
    {
        Weapon weapon = HeldWeapon(player);
        if (weapon == null) return false;
        weapon.AddAmmo(weapon.AmmoPerMag * _magsPerPurchase);
        return true;
    }
}

// Sharpens the melee weapon in the player's hands, one level per purchase.
public class SharpnessPurchasable : Purchasable
{
    private string _attachmentDescription = "";

    protected override string Description => _attachmentDescription;

    private static Melee HeldMelee(Player player) =>
        player != null && player.Holding != null ? player.Holding.HeldItem as Melee : null;

    protected override void UpdateCustomCost()
    {
        Melee melee = HeldMelee(Player.LocalPlayer);
        Melee.SharpnessUpgrade next = melee != null ? melee.NextSharpness : null;
        _customCanBuy = next != null;
        _customCost = next != null ? next.Cost : 0;
        _attachmentDescription = melee == null ? "Hold a melee weapon to sharpen it"
            : next == null ? melee.Name + " is fully sharpened"
            : $"Sharpen {melee.Name} (Lv.{melee.SharpnessLevel} -> Lv.{melee.SharpnessLevel + 1}): {next.Damage} damage";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnStartHover() => base.OnStartHover();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Hover() => base.Hover();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Interact(Player player) => base.Interact(player);

    protected override bool Buy(Player player)
    {
        Melee melee = HeldMelee(player);
        if (melee == null || melee.NextSharpness == null) return false;
        melee.Sharpen();
        return true;
    }
}
