// Stand-in for the game's own assembly: money, casino, music, effects, fog, decals, chat server and pause.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public enum Currency { Money, Cash }

// The shared wallet.
public class MoneyManager : NetworkBehaviour
{
    private static MoneyManager _instance;
    private readonly SyncVar<int> _money = new SyncVar<int>();

    // This machine's view of the wallet (the synced amount as the change handler last saw it).
    public static int Money { get; private set; }
    public static int Cash { get; private set; }

    private void Awake()
    {
        _instance = this;
        _money.Value = Money;
        _money.OnChange += OnMoneyChange;
    }

    private void OnDestroy()
    {
        if (_instance == this) _instance = null;
    }

    public static void AddMoney(int amount, Player player, Currency currency = Currency.Money)
    {
        if (amount > 0) Change(amount, currency);
    }

    public static void RemoveMoney(int amount, Player player, Currency currency = Currency.Money)
    {
        if (amount > 0) Change(-amount, currency);
    }

    private static void Change(int delta, Currency currency)
    {
        if (currency == Currency.Cash)
        {
            int before = Cash;
            Cash = Mathf.Max(0, Cash + delta);
            PlayerUI.SetMoney(Cash, Mathf.Abs(Cash - before), Cash >= before, Currency.Cash);
            return;
        }
        if (_instance != null)
        {
            _instance._money.Value = Mathf.Max(0, _instance._money.Value + delta);
            return;
        }
        int prev = Money;
        Money = Mathf.Max(0, Money + delta);
        PlayerUI.SetMoney(Money, Mathf.Abs(Money - prev), Money >= prev, Currency.Money);
    }

    // The synced wallet changed: the HUD shows the new amount and the change.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnMoneyChange(int prev, int next, bool asServer)
    {
        Money = next;
        PlayerUI.SetMoney(next, Mathf.Abs(next - prev), next >= prev, Currency.Money);
    }

    // Pays the seller the item's worth; returns what was paid.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static int SellItem(Item item, Player seller)
    {
        if (item == null) return 0;
        int worth = Mathf.Max(0, item.TotalWorth);
        AddMoney(worth, seller);
        return worth;
    }
}

public enum BetColor { Red, Black, Green }

// The roulette: items on the table are the stake; a win pays their worth times the colour's odds.
public class CasinoManager : NetworkBehaviour
{
    private static List<Item> _itemsToBet = new List<Item>();
    private static BetColor _curBetColor;
    private readonly SyncVar<int> _totalWorth = new SyncVar<int>();
    private float _spinTime = 5f;
    private float _spinEnd = -1f;

    public static CasinoManager Instance { get; private set; }
    public static bool IsBetting { get; private set; }
    public BetColor LastResult { get; private set; }
    public bool IsSpinning => _spinEnd >= 0f;

    private void Awake() => Instance = this;

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    // Bets what lies on the table on a colour; the table stays locked until the wheel settles the bet.
    public void Bet(BetColor color)
    {
        if (IsBetting || _totalWorth.Value <= 0) return;
        _curBetColor = color;
        IsBetting = true;
    }

    // Starts the wheel on the open bet; it stops after _spinTime.
    public void Spin()
    {
        if (IsBetting && !IsSpinning) _spinEnd = Time.time + _spinTime;
    }

    private void Update()
    {
        if (!IsSpinning || Time.time < _spinEnd) return;
        _spinEnd = -1f;
        ServerRouletteResult(DrawPocket());
    }

    // Fifteen pockets: one green, seven red and seven black.
    private static BetColor DrawPocket()
    {
        int pocket = Random.Range(0, 15);
        return pocket == 0 ? BetColor.Green : pocket % 2 == 1 ? BetColor.Red : BetColor.Black;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetBetItems(List<Item> items)
    {
        if (IsBetting) return;
        _itemsToBet = new List<Item>(items ?? new List<Item>());
        CalculateWorth(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerRouletteResult(BetColor winColor)
    {
        LastResult = winColor;
        bool won = winColor == _curBetColor;
        CalculateWorth(won);
        if (won) MoneyManager.AddMoney(_totalWorth.Value * (winColor == BetColor.Green ? 14 : 2), Player.LocalPlayer);
        foreach (Item item in _itemsToBet) ItemManager.DespawnItem(item);
        _itemsToBet.Clear();
        IsBetting = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CalculateWorth(bool won)
    {
        int total = 0;
        foreach (Item item in _itemsToBet) if (item != null) total += item.TotalWorth;
        _totalWorth.Value = total;
        UpdateTotalWorth(total, won);
    }

    private void UpdateTotalWorth(int worth, bool won)
    {
        if (LocalCasino.Instance != null) LocalCasino.Instance.SetTotalWorthText(worth, won);
    }
}

// The roulette table's box: the items lying inside it are the bet.
public class CasinoBox : NetworkBehaviour
{
    private BoxCollider _col;
    private readonly List<Item> _lastItems = new List<Item>();

    private void Awake() => _col = GetComponent<BoxCollider>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        if (_col == null || CasinoManager.Instance == null || CasinoManager.IsBetting) return;
        var inside = new List<Item>();
        foreach (Item item in ItemManager.Items)
            if (item != null && item.Holder == null && Contains(item.transform.position)) inside.Add(item);
        if (inside.Count == _lastItems.Count && inside.TrueForAll(_lastItems.Contains)) return;
        _lastItems.Clear();
        _lastItems.AddRange(inside);
        CasinoManager.Instance.SetBetItems(inside);
    }

    private bool Contains(Vector3 worldPos)
    {
        Vector3 local = _col.transform.InverseTransformPoint(worldPos) - _col.center;
        Vector3 half = _col.size * 0.5f;
        return Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y && Mathf.Abs(local.z) <= half.z;
    }
}

// This machine's view of the casino: the worth on the table.
public class LocalCasino : MonoBehaviour
{
    public static LocalCasino Instance { get; private set; }
    public string TotalWorthText { get; private set; } = "$0";

    private void Awake() => Instance = this;

    public void SetTotalWorthText(int worth, bool won)
    {
        TotalWorthText = (won ? "WIN! $" : "$") + worth;
    }
}

public class MusicManager : MonoBehaviour
{
    private static MusicManager _instance;
    private AudioSource _musicSourceLooping;
    private AudioSource _musicSourceOneShot;

    public static string CurrentMusic { get; private set; } = "";

    private void Awake()
    {
        _instance = this;
        _musicSourceLooping = gameObject.AddComponent<AudioSource>();
        _musicSourceLooping.loop = true;
        _musicSourceOneShot = gameObject.AddComponent<AudioSource>();
    }

    private static AudioClip FindClip(string clipName)
    {
        if (string.IsNullOrEmpty(clipName)) return null;
        foreach (AudioClip clip in Resources.FindObjectsOfTypeAll<AudioClip>())
            if (clip != null && clip.name == clipName) return clip;
        return null;
    }

    // Plays the intro once, then loops the main clip; restart replays a track already playing.
    public static void PlayMusic(string loopClip, string introClip, float fadeTime, bool restart)
    {
        if (_instance == null || (!restart && CurrentMusic == loopClip)) return;
        CurrentMusic = loopClip ?? "";
        AudioClip intro = FindClip(introClip), loop = FindClip(loopClip);
        if (intro != null)
        {
            _instance._musicSourceOneShot.clip = intro;
            _instance._musicSourceOneShot.Play();
        }
        _instance._musicSourceLooping.clip = loop;
        if (loop != null) _instance._musicSourceLooping.Play();
    }

    public static void StopMusic(string loopClip, string introClip)
    {
        if (_instance == null || CurrentMusic != loopClip) return;
        CurrentMusic = "";
        _instance._musicSourceLooping.Stop();
        _instance._musicSourceOneShot.Stop();
    }
}

// Named effects: a registered prefab is spawned at the spot and played.
public class ParticleManager : MonoBehaviour
{
    private static readonly Dictionary<string, ParticleSystem> _effects = new Dictionary<string, ParticleSystem>();

    public static void Play(string effectName, Vector3 position, Vector3 direction = default)
    {
        if (effectName == null || !_effects.TryGetValue(effectName, out ParticleSystem prefab) || prefab == null) return;
        Quaternion rot = direction.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(direction) : Quaternion.identity;
        ParticleSystem ps = Instantiate(prefab, position, rot);
        ps.Play();
        Destroy(ps.gameObject, 5f);
    }
}

public enum FogState { NoFog, Default, Overworld, Underwater }

public class ShaderManager : MonoBehaviour
{
    private static float _defaultFogDensity = 0.01f;
    private static float _underwaterFogDensity = 0.12f;

    public static void SetFog(FogState state)
    {
        RenderSettings.fog = state != FogState.NoFog;
        RenderSettings.fogDensity = state == FogState.Underwater ? _underwaterFogDensity : _defaultFogDensity;
        RenderSettings.fogColor = state == FogState.Underwater ? new Color(0.05f, 0.25f, 0.4f) : new Color(0.7f, 0.8f, 0.9f);
    }
}

// Bullet holes and splats left on surfaces.
public class DecalManager : MonoBehaviour
{
    private static readonly List<GameObject> _decals = new List<GameObject>();

    public static void ClearDecals()
    {
        foreach (GameObject d in _decals) if (d != null) Destroy(d);
        _decals.Clear();
    }
}

// The game's server-side requests: chat, hits on players, the gun shop's sales count.
public class Server : NetworkBehaviour
{
    public static Server Instance { get; private set; }
    public int GunsBought { get; private set; }

    private void Awake() => Instance = this;

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void SendChatMessage(string message, NetworkConnection sender)
    {
        ChatManager chat = FindObjectOfType<ChatManager>();
        if (chat != null) chat.AddMessage(message);
    }

    public void HitPlayer(Player player, int damage, Vector3 force, Vector3 hitPoint, byte damageType, NetworkConnection sender)
    {
        if (player == null || player.Vitals == null) return;
        player.Vitals.TakeDamage(damage, hitPoint, force, force.sqrMagnitude > 0f);
    }
}

public static class GameInfo
{
    public static Color RedColor => new Color(0.9f, 0.2f, 0.2f, 1f);
}

// The pause menu: Escape opens and closes it.
public class PauseManager : MonoBehaviour
{
    public static bool IsPaused { get; private set; }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) Escape();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Escape()
    {
        IsPaused = !IsPaused;
        Cursor.lockState = IsPaused ? CursorLockMode.None : CursorLockMode.Locked;
    }
}
