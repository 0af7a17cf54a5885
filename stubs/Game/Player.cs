// Stand-in for the game's own assembly: the player and its parts.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Player : NetworkBehaviour
{
    public static Player LocalPlayer { get; private set; }

    private string _steamName = "";
    private PlayerVitals _vitals;
    private PlayerMovement _movement;
    private PlayerHolding _holding;
    private PlayerInventory _inventory;
    private PlayerCamera _camera;
    private PlayerSkin _skin;
    private PlayerOther _other;
    private PlayerUnderwater _underwater;

    public GameObject Body;
    public GameObject Legs;

    public PlayerVitals Vitals => _vitals != null ? _vitals : (_vitals = GetComponentInChildren<PlayerVitals>(true));
    public PlayerMovement Movement => _movement != null ? _movement : (_movement = GetComponentInChildren<PlayerMovement>(true));
    public PlayerHolding Holding => _holding != null ? _holding : (_holding = GetComponentInChildren<PlayerHolding>(true));
    public PlayerInventory Inventory => _inventory != null ? _inventory : (_inventory = GetComponentInChildren<PlayerInventory>(true));
    public PlayerCamera Camera => _camera != null ? _camera : (_camera = GetComponentInChildren<PlayerCamera>(true));
    public PlayerSkin Skin => _skin != null ? _skin : (_skin = GetComponentInChildren<PlayerSkin>(true));
    public PlayerOther Other => _other != null ? _other : (_other = GetComponentInChildren<PlayerOther>(true));
    public PlayerUnderwater Underwater => _underwater != null ? _underwater : (_underwater = GetComponentInChildren<PlayerUnderwater>(true));
    public string SteamName { get => _steamName; set => _steamName = value ?? ""; }
    public Transform Transform => Other != null ? Other.Transform : transform;

    private void Awake()
    {
        if (!PlayerManager.Players.Contains(this)) PlayerManager.Players.Add(this);
    }

    // Offline (never spawned on a network) the first player is the local one.
    private void Start()
    {
        NetworkObject nob = GetComponentInParent<NetworkObject>();
        if (LocalPlayer == null && (nob == null || !nob.IsSpawned)) LocalPlayer = this;
    }

    public override void OnStartClient()
    {
        if (IsOwner) LocalPlayer = this;
    }

    private void OnDestroy()
    {
        PlayerManager.Players.Remove(this);
        if (LocalPlayer == this) LocalPlayer = null;
    }
}

// The character model that other players see; it sits on the model's root.
public class PlayerOther : MonoBehaviour
{
    public Transform Transform => transform;
}

// Plays the player's underwater ambience through the AudioSource beside it.
public class PlayerUnderwater : MonoBehaviour
{
    public void SetSoundsPlaying(bool playing)
    {
        AudioSource source = GetComponent<AudioSource>();
        if (source == null) return;
        if (playing && !source.isPlaying) source.Play();
        else if (!playing && source.isPlaying) source.Stop();
    }
}

public class PlayerManager : MonoBehaviour
{
    public static List<Player> Players { get; } = new List<Player>();
}

public class PlayerVitals : NetworkBehaviour
{
    private int _startHealth = 100;
    private int _maxHealth = 100;
    private int _startFullness = 100;
    private int _maxFullness = 100;
    private uint _loseFullnessTickInterval = 600;
    private float _invulnerabilityTime = 0.25f;
    private float _respawnTime = 5f;
    private readonly SyncVar<int> _syncedHealth = new SyncVar<int>();
    private int _localHp;
    private int _prevHealth;
    private int _fullness;
    private float _invulnerableUntil;
    private float _fullnessTimer;
    private float _timeOfDeath;
    private Vector3 _firstPosition;
    private bool _isDead;

    public int Health => _localHp;
    public int MaxHealth => _maxHealth;
    public int Fullness => _fullness;
    public bool IsDead => _isDead;

    public float HealthPercent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Mathf.Clamp01((float)_localHp / Mathf.Max(1, _maxHealth));
    }

    private void Awake()
    {
        _localHp = _startHealth;
        _prevHealth = _startHealth;
        _syncedHealth.Value = _startHealth;
        _fullness = _startFullness;
        _firstPosition = transform.position;
    }

    private void Update()
    {
        if (_isDead && Time.time - _timeOfDeath >= _respawnTime) Respawn();
        if (_isDead || _loseFullnessTickInterval == 0) return;
        _fullnessTimer += Time.deltaTime;
        float interval = _loseFullnessTickInterval / 60f;
        while (_fullnessTimer >= interval)
        {
            _fullnessTimer -= interval;
            if (_fullness > 0) _fullness--;
            else TakeDamage(1, transform.position, Vector3.zero, false);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Heal(int amount)
    {
        if (_isDead) return;
        SetHealth(Mathf.Clamp(_localHp + amount, 0, _maxHealth));
    }

    public void RestoreFullness(int amount)
    {
        _fullness = Mathf.Clamp(_fullness + amount, 0, _maxFullness);
    }

    // A hit on this player; applyForce pushes the body along the direction.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(int amount, Vector3 hitPoint, Vector3 direction, bool applyForce)
    {
        if (_isDead || amount <= 0 || Time.time < _invulnerableUntil) return;
        _invulnerableUntil = Time.time + _invulnerabilityTime;
        ObserversHit(amount, hitPoint, applyForce ? direction : Vector3.zero);
    }

    // Applies a hit that the server confirmed on every observer.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ObserversHit(int damage, Vector3 hitPoint, Vector3 force)
    {
        if (_isDead || damage <= 0) return;
        SetHealth(Mathf.Max(0, _localHp - damage));
        Rigidbody rb = GetComponentInParent<Rigidbody>();
        if (rb != null && force.sqrMagnitude > 0f) rb.AddForce(force, ForceMode.VelocityChange);
        if (_localHp <= 0) Die();
    }

    private void SetHealth(int hp)
    {
        _prevHealth = _localHp;
        _localHp = hp;
        _syncedHealth.Value = hp;
    }

    private void Die()
    {
        _isDead = true;
        _timeOfDeath = Time.time;
        Player player = GetComponentInParent<Player>();
        if (player == null) return;
        if (player.Holding != null) player.Holding.Drop();
        Debug.Log(player.SteamName + " died");
    }

    // Back to life at the current island's spawn point (or where the player first stood), with full health and fullness.
    private void Respawn()
    {
        _isDead = false;
        SetHealth(_maxHealth);
        _fullness = _maxFullness;
        _fullnessTimer = 0f;
        IslandInfo island = IslandManager.GetIslandInfo(Mathf.Max(0, IslandManager.CurrentIslandIndex));
        Vector3 spawn = island != null ? island.SpawnPosition : _firstPosition;
        Player player = GetComponentInParent<Player>();
        if (player != null && player.Movement != null) player.Movement.Teleport(spawn, true);
        else transform.position = spawn;
        if (player != null) Debug.Log(player.SteamName + " respawned");
    }
}

public class PlayerMovement : NetworkBehaviour
{
    private float _walkSpeed = 4.5f;
    private float _sprintSpeed = 7.5f;
    private float _jumpForce = 6f;
    private float _acceleration = 12f;
    private float _headHeight = 1.6f;
    private float _groundCheckDistance = 0.25f;
    private float _coyoteTime = 0.15f;
    private int _damageFromWater = 10;
    private float _waterDamageDelay = 10f;
    private float _waterDamageInterval = 1f;
    private Rigidbody _rig;
    private Vector3 _curVel;
    private bool _hasJumped;
    private bool _isHeadUnderwater;
    private float _timeWentUnderWater;
    private float _timeOfLastDamage;
    private float _timeOfLastGrounded = -1f;
    private float _groundAngle;
    private int _swimJumpCount;

    public bool Grounded { get; private set; }
    public Transform CurGroundTransform { get; private set; }
    public Vector3 CurFeetWorldPos { get; private set; }
    public Vector2 MoveInput { get; set; }
    public bool SprintInput { get; set; }
    public bool OnBoat => CurGroundTransform != null && CurGroundTransform.GetComponentInParent<Boat>() != null;
    public Vector3 HeadPosition => transform.position + Vector3.up * _headHeight;

    private void Awake()
    {
        _rig = GetComponent<Rigidbody>();
        CurFeetWorldPos = transform.position;
    }

    // WASD walks, Shift sprints, Space jumps (the chat-style thinking bubble and the pause menu take the keys).
    private void Update()
    {
        Player player = GetComponentInParent<Player>();
        if (player != null && player != Player.LocalPlayer) return;
        if (PlayerThinking.IsThinking || PauseManager.IsPaused)
        {
            MoveInput = Vector2.zero;
            return;
        }
        float x = (Input.GetKey(KeyCode.D) ? 1f : 0f) - (Input.GetKey(KeyCode.A) ? 1f : 0f);
        float y = (Input.GetKey(KeyCode.W) ? 1f : 0f) - (Input.GetKey(KeyCode.S) ? 1f : 0f);
        MoveInput = new Vector2(x, y);
        SprintInput = Input.GetKey(KeyCode.LeftShift);
        if (Input.GetKeyDown(KeyCode.Space)) Jump();
    }

    private void FixedUpdate()
    {
        GroundCheck();
        WaterDamage();
        Move();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GroundCheck()
    {
        CurFeetWorldPos = transform.position;
        Grounded = false;
        CurGroundTransform = null;
        Vector3 origin = CurFeetWorldPos + Vector3.up * 0.1f;
        foreach (RaycastHit hit in Physics.RaycastAll(origin, Vector3.down, 0.1f + _groundCheckDistance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
        {
            if (hit.collider == null || hit.collider.transform.IsChildOf(transform)) continue;
            Grounded = true;
            CurGroundTransform = hit.collider.transform;
            _groundAngle = Vector3.Angle(hit.normal, Vector3.up);
            _timeOfLastGrounded = Time.time;
            break;
        }
        if (Grounded && (_rig == null || _rig.linearVelocity.y <= 0.5f)) _hasJumped = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanJump()
    {
        return !_hasJumped && (Grounded || Time.time - _timeOfLastGrounded <= _coyoteTime);
    }

    public bool Jump()
    {
        bool swimming = _isHeadUnderwater && _swimJumpCount < 1;
        if (!CanJump() && !swimming) return false;
        if (swimming) _swimJumpCount++;
        _hasJumped = true;
        if (_rig != null)
        {
            Vector3 v = _rig.linearVelocity;
            v.y = _jumpForce;
            _rig.linearVelocity = v;
        }
        return true;
    }

    // Drowning: after _waterDamageDelay seconds with the head under water, damage every interval.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WaterDamage()
    {
        bool under = WaterManager.IsUnderWater(HeadPosition);
        if (under && !_isHeadUnderwater) _timeWentUnderWater = Time.time;
        if (!under) _swimJumpCount = 0;
        _isHeadUnderwater = under;
        if (!under) return;
        if (Time.time - _timeWentUnderWater < _waterDamageDelay || Time.time - _timeOfLastDamage < _waterDamageInterval) return;
        _timeOfLastDamage = Time.time;
        Player player = GetComponentInParent<Player>();
        if (player != null && player.Vitals != null) player.Vitals.TakeDamage(_damageFromWater, HeadPosition, Vector3.zero, false);
    }

    // Walks along MoveInput (x right, y forward) relative to the body's facing.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Move()
    {
        Vector2 input = MoveInput.sqrMagnitude > 1f ? MoveInput.normalized : MoveInput;
        float speed = SprintInput ? _sprintSpeed : _walkSpeed;
        Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
        Vector3 right = Vector3.Cross(Vector3.up, forward);
        Vector3 target = (forward * input.y + right * input.x) * speed;
        Vector3 cur = _rig != null ? _rig.linearVelocity : _curVel;
        _curVel = Vector3.MoveTowards(new Vector3(cur.x, 0f, cur.z), target, _acceleration * Time.fixedDeltaTime);
        if (_rig != null)
        {
            _rig.linearVelocity = new Vector3(_curVel.x, _rig.linearVelocity.y, _curVel.z);
            _curVel.y = _rig.linearVelocity.y;
        }
        else
        {
            transform.position += _curVel * Time.fixedDeltaTime;
        }
    }

    public void Teleport(Vector3 position, bool resetVelocity)
    {
        transform.position = position;
        CurFeetWorldPos = position;
        if (!resetVelocity) return;
        _curVel = Vector3.zero;
        if (_rig != null) _rig.linearVelocity = Vector3.zero;
    }
}

public class PlayerHolding : NetworkBehaviour
{
    private float _itemDrawSpeed = 10f;
    private float _maxDropForce = 14f;
    private float _dropForceGain = 20f;
    private float _dropForce;
    private bool _isHoldingDrop;
    private float _drawProgress;
    private float _reach = 3f;
    private Item _heldItem;
    private Interactable _hovered;

    public Item HeldItem => _heldItem;
    public Player OwningPlayer => GetComponentInParent<Player>();

    private void Update()
    {
        if (_heldItem != null) _drawProgress = Mathf.MoveTowards(_drawProgress, 1f, _itemDrawSpeed * 0.1f * Time.deltaTime);
        if (_isHoldingDrop) _dropForce = Mathf.Min(_maxDropForce, _dropForce + _dropForceGain * Time.deltaTime);
        Player player = OwningPlayer;
        if (player == null || player != Player.LocalPlayer || PlayerThinking.IsThinking || PauseManager.IsPaused) return;
        LookAtInput(player);
        if (Input.GetKeyDown(KeyCode.Mouse0)) PrimaryInput();
        if (Input.GetKeyDown(KeyCode.Q)) StartHoldingDrop();
        if (Input.GetKeyUp(KeyCode.Q) && _isHoldingDrop) ReleaseDrop();
    }

    // What the player looks at within reach: hover calls on interactables; E interacts or picks up.
    private void LookAtInput(Player player)
    {
        Transform view = player.Camera != null ? player.Camera.CamTransform : transform;
        Interactable found = null;
        Item item = null;
        foreach (RaycastHit hit in Physics.RaycastAll(view.position, view.forward, _reach))
        {
            if (hit.collider == null || hit.collider.transform.IsChildOf(player.transform)) continue;
            Interactable i = hit.collider.GetComponentInParent<Interactable>();
            Item it = hit.collider.GetComponentInParent<Item>();
            if (i == null && it == null) continue;
            found = i;
            item = i == null ? it : null;
            break;
        }
        if (found != _hovered)
        {
            if (_hovered != null) _hovered.UnHover();
            _hovered = found;
            if (found != null) found.OnStartHover();
        }
        else if (found != null) found.Hover();
        if (!Input.GetKeyDown(KeyCode.E)) return;
        if (found != null) found.TryInteract(player);
        else if (item != null) PickUp(item);
    }

    // Picks up a world item into a free inventory slot (taking it in hand if the hands are empty), else into the hands.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool PickUp(Item item)
    {
        if (item == null || !item.CanPickUp()) return false;
        Player player = OwningPlayer;
        int slot = player != null && player.Inventory != null ? player.Inventory.AddItem(item) : -1;
        if (slot < 0) Hold(item);
        else if (_heldItem == null) player.Inventory.LocalTrySelectSlot(slot);
        return true;
    }

    public void Hold(Item item)
    {
        if (_heldItem == item) return;
        PutAway();
        _heldItem = item;
        _drawProgress = 0f;
        if (item == null) return;
        item.SetHolder(OwningPlayer);
        item.gameObject.SetActive(true);
        item.transform.SetParent(transform, false);
        item.transform.localPosition = Vector3.forward * 0.5f;
        item.transform.localRotation = Quaternion.identity;
        Player player = OwningPlayer;
        item.ApplySkin(player != null && player.Skin != null ? player.Skin.SkinMaterial : null);
    }

    // Puts the held item away (it stays in its inventory slot, hidden).
    public void PutAway()
    {
        if (_heldItem == null) return;
        Item item = _heldItem;
        _heldItem = null;
        if (item != null) item.gameObject.SetActive(false);
    }

    // Uses the held item once, as a press of the primary button does.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PrimaryInput()
    {
        if (_heldItem == null || _drawProgress < 1f) return;
        _heldItem.Use(OwningPlayer);
    }

    public void StartHoldingDrop() => _isHoldingDrop = true;

    // Releases the drop key: throws the held item with the force built up while it was held.
    public void ReleaseDrop()
    {
        float force = _dropForce;
        ResetDropForce();
        Drop(force);
    }

    public void Drop() => Drop(0f);

    public void Drop(float force)
    {
        Item item = _heldItem;
        if (item == null) return;
        _heldItem = null;
        Player player = OwningPlayer;
        if (player != null && player.Inventory != null) player.Inventory.RemoveItem(item);
        item.SetHolder(null);
        item.transform.SetParent(null, true);
        item.gameObject.SetActive(true);
        Rigidbody rb = item.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = false;
            rb.linearVelocity = transform.forward * force;
        }
    }

    private void ResetDropForce()
    {
        _isHoldingDrop = false;
        _dropForce = 0f;
    }
}

public class PlayerInventory : NetworkBehaviour
{
    private int _totalSlots = 8;
    private List<InventorySlot> _itemSlots = new List<InventorySlot>();
    private int _selectedSlot = -1;

    private void Awake()
    {
        for (int i = _itemSlots.Count; i < _totalSlots; i++)
        {
            GameObject go = new GameObject("Slot " + (i + 1));
            go.transform.SetParent(transform, false);
            _itemSlots.Add(go.AddComponent<InventorySlot>());
        }
    }

    public int GetTotalSlots() => _totalSlots;

    private void Update()
    {
        Player player = GetComponentInParent<Player>();
        if (player == null || player != Player.LocalPlayer || PlayerThinking.IsThinking || PauseManager.IsPaused) return;
        SlotInput();
        ScrollSlotInput();
    }

    // Puts an item into the first free slot; returns the slot's index, or -1 when full.
    public int AddItem(Item item)
    {
        for (int i = 0; i < _itemSlots.Count; i++)
        {
            if (_itemSlots[i].Item != null) continue;
            _itemSlots[i].SetItem(item);
            item.SetHolder(GetComponentInParent<Player>());
            if (i == _selectedSlot) HoldSelected();
            else item.gameObject.SetActive(false);
            UpdateInventoryCamera();
            return i;
        }
        return -1;
    }

    public void RemoveItem(Item item)
    {
        foreach (InventorySlot slot in _itemSlots)
            if (slot.Item == item) slot.SetItem(null);
        UpdateInventoryCamera();
    }

    // Selects a slot (and holds its item); -1 empties the hands.
    public void LocalTrySelectSlot(int index)
    {
        if (index >= _itemSlots.Count) return;
        _selectedSlot = index < 0 ? -1 : index;
        HoldSelected();
    }

    // The number keys 1..8 select a slot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SlotInput()
    {
        for (int i = 0; i < _itemSlots.Count && i < 9; i++)
            if (Input.GetKeyDown(KeyCode.Alpha1 + i)) LocalTrySelectSlot(i);
    }

    // The mouse wheel: down selects the next slot, up the previous one.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ScrollSlotInput()
    {
        float scroll = Mouse.current != null ? Mouse.current.scroll.ReadValue().y : 0f;
        if (Mathf.Abs(scroll) < 0.01f || _itemSlots.Count == 0) return;
        int dir = scroll < 0f ? 1 : -1;
        int cur = _selectedSlot < 0 ? 0 : _selectedSlot;
        LocalTrySelectSlot(((cur + dir) % _itemSlots.Count + _itemSlots.Count) % _itemSlots.Count);
    }

    private void HoldSelected()
    {
        Player player = GetComponentInParent<Player>();
        if (player == null || player.Holding == null) return;
        Item item = _selectedSlot >= 0 ? _itemSlots[_selectedSlot].Item : null;
        if (item == null) player.Holding.PutAway();
        else player.Holding.Hold(item);
    }

    // Redraws the slot icons.
    private void UpdateInventoryCamera()
    {
        foreach (InventorySlot slot in _itemSlots) slot.Refresh();
    }
}

public class InventorySlot : MonoBehaviour
{
    private Item _item;
    private RawImage _itemImage;

    public Item Item => _item;

    private void Awake()
    {
        _itemImage = GetComponent<RawImage>();
        if (_itemImage == null) _itemImage = gameObject.AddComponent<RawImage>();
    }

    public void SetItem(Item item)
    {
        _item = item;
        Refresh();
    }

    public void Refresh()
    {
        if (_itemImage == null) return;
        _itemImage.texture = _item != null ? _item.Icon : null;
        _itemImage.enabled = _item != null;
    }
}

public class PlayerCamera : MonoBehaviour
{
    private float _camHeight = 1.6f;
    private float _sensitivity = 2f;
    private Vector3 _rot;

    public float CamHeight { get => _camHeight; set => _camHeight = value; }
    public Transform CamTransform
    {
        get
        {
            UnityEngine.Camera cam = GetComponentInChildren<UnityEngine.Camera>(true);
            return cam != null ? cam.transform : transform;
        }
    }

    // Turns the view: x is pitch (clamped to straight up/down), y is yaw.
    public void Look(float pitchDelta, float yawDelta)
    {
        _rot = new Vector3(Mathf.Clamp(_rot.x + pitchDelta, -89f, 89f), _rot.y + yawDelta, 0f);
    }

    // The mouse turns the view while the cursor is locked to the game.
    private void Update()
    {
        Player player = GetComponentInParent<Player>();
        if (player == null || player != Player.LocalPlayer || Cursor.lockState != CursorLockMode.Locked) return;
        Look(-Input.GetAxis("Mouse Y") * _sensitivity, Input.GetAxis("Mouse X") * _sensitivity);
    }

    private void LateUpdate()
    {
        SetCamPosRot();
    }

    // Turns the player's body to the view's yaw, then places the camera at head height above it, looking along _rot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCamPosRot()
    {
        Player player = GetComponentInParent<Player>();
        Transform body = player != null && player.Movement != null ? player.Movement.transform : transform.parent;
        Transform cam = CamTransform;
        if (body != null) body.rotation = Quaternion.Euler(0f, _rot.y, 0f);
        if (body != null) cam.position = body.position + Vector3.up * _camHeight;
        cam.rotation = Quaternion.Euler(_rot);
    }
}

public class PlayerEating : NetworkBehaviour
{
    private float _eatDuration = 2f;
    private Player _player;
    private Creature _curFood;
    private float _eatProgress;

    public bool IsEating => _curFood != null;

    private void Awake() => _player = GetComponentInParent<Player>();

    // Starts eating a creature (a caught fish); the meal is done after _eatDuration.
    public void StartEating(Creature food)
    {
        if (food == null || _curFood != null) return;
        _curFood = food;
        _eatProgress = 0f;
    }

    private void Update()
    {
        if (_curFood == null) return;
        _eatProgress += Time.deltaTime / Mathf.Max(0.01f, _eatDuration);
        if (_eatProgress >= 1f) FinishEating();
    }

    // The meal restores fullness by the food's worth and heals a little.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FinishEating()
    {
        Creature food = _curFood;
        _curFood = null;
        if (food == null || _player == null || _player.Vitals == null) return;
        _player.Vitals.RestoreFullness(Mathf.Max(10, food.TotalWorth));
        _player.Vitals.Heal(Mathf.Max(1, food.MaxHp / 10));
        if (_player.Holding != null && _player.Holding.HeldItem == food) _player.Holding.Drop();
        else if (_player.Inventory != null) _player.Inventory.RemoveItem(food);
        ItemManager.DespawnItem(food);
    }
}

public class PlayerSkills : MonoBehaviour
{
    private static PlayerSkills _instance;
    private bool _isAiming;
    private float _timeOfStopAds;

    private void Awake() => _instance = this;

    // Aiming down sights starts or stops.
    private void OnADSChange(bool isAiming)
    {
        _isAiming = isAiming;
        if (!isAiming) _timeOfStopAds = Time.time;
    }
}

public class PlayerSkin : MonoBehaviour
{
    private Renderer _localLeftHand;
    private Renderer _localRightHand;
    private Renderer _leftHand;
    private Renderer _rightHand;
    private Material _skinMaterial;

    public Material SkinMaterial => _skinMaterial;

    // Dresses a corpse in this player's skin.
    public void SendSkinToDeadPlayer(DeadPlayer deadPlayer)
    {
        if (deadPlayer != null && _skinMaterial != null) deadPlayer.SetSkin(_skinMaterial);
    }
}

public class DeadPlayer : MonoBehaviour
{
    public void SetSkin(Material skin)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) r.sharedMaterial = skin;
    }
}

// The skin picker's preview of the local player's character.
public class LocalSkin : MonoBehaviour
{
    private static LocalSkin _instance;
    private GameObject _beanGuy;
    private GameObject _previewHolder;

    public static bool IsBean { get; set; }

    private void Awake() => _instance = this;

    // Shows the bean character or the regular one, whichever is chosen.
    private void UpdatePreview()
    {
        if (_beanGuy != null) _beanGuy.SetActive(IsBean);
        if (_previewHolder != null) _previewHolder.SetActive(!IsBean);
    }
}

// The chat-style "thinking" bubble the player can open; while it is open, game input pauses.
public class PlayerThinking : MonoBehaviour
{
    public static bool IsThinking { get; private set; }

    private void OnDisable() => IsThinking = false;
}

public class PlayerArms : MonoBehaviour { }

public class PlayerHands : NetworkBehaviour
{
    private Player _player;
    private Renderer _handModelRight;
    private Renderer _handModelLeft;
    private Transform _handBoneRight;
    private Transform _handBoneLeft;

    private void Awake() => _player = GetComponentInParent<Player>();

    // The hand models follow their bones.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate()
    {
        Follow(_handModelRight, _handBoneRight);
        Follow(_handModelLeft, _handBoneLeft);
    }

    private static void Follow(Renderer model, Transform bone)
    {
        if (model != null && bone != null) model.transform.SetPositionAndRotation(bone.position, bone.rotation);
    }
}
