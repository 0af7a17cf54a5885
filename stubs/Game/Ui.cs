// Stand-in for the game's own assembly: the HUD and other UI.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The player's HUD. Its state is static (what the HUD shows now); an instance in the scene mirrors it into texts.
public class PlayerUI : MonoBehaviour
{
    public struct DamageNumber
    {
        public Vector3 Position;
        public int Damage;
        public bool Special;
        public float Time;
    }

    private static PlayerUI _instance;
    private static readonly List<DamageNumber> _damageNumbers = new List<DamageNumber>();
    private TextMeshProUGUI _lookAtText;
    private TextMeshProUGUI _moneyText;
    private TextMeshProUGUI _inspectText;
    private TextMeshProUGUI _messageText;
    private TextMeshProUGUI _damageText;
    private float _messageUntil;

    public static string LookAtText { get; private set; } = "";
    public static Color LookAtColor { get; private set; } = Color.white;
    public static Interactable InspectTarget { get; private set; }
    public static string InspectTitle { get; private set; } = "";
    public static string InspectDescription { get; private set; } = "";
    public static bool InspectVisible { get; private set; }
    public static string MoneyText { get; private set; } = "$0";

    private void Awake()
    {
        _instance = this;
        _lookAtText = MakeText("LookAtText");
        _moneyText = MakeText("MoneyText");
        _inspectText = MakeText("InspectText");
        _messageText = MakeText("MessageText");
        _damageText = MakeText("DamageNumbers");
        Refresh();
    }

    private TextMeshProUGUI MakeText(string objectName)
    {
        var go = new GameObject(objectName, typeof(RectTransform));
        go.transform.SetParent(transform, false);
        return go.AddComponent<TextMeshProUGUI>();
    }

    private static void Refresh()
    {
        if (_instance == null) return;
        _instance._lookAtText.text = LookAtText;
        _instance._lookAtText.color = LookAtColor;
        _instance._moneyText.text = MoneyText;
        _instance._inspectText.text = InspectVisible ? InspectTitle + "\n" + InspectDescription : "";
        _instance._damageText.text = string.Join(" ", _damageNumbers.ConvertAll(d => d.Damage.ToString()));
    }

    private void Update()
    {
        if (_damageNumbers.RemoveAll(d => Time.time - d.Time > 1.5f) > 0) Refresh();
        if (_messageText.text.Length > 0 && Time.time > _messageUntil) _messageText.text = "";
    }

    private static void ShowMessage(string message)
    {
        if (_instance == null) return;
        _instance._messageText.text = message;
        _instance._messageUntil = Time.time + 3f;
    }

    public static void SetMoney(int money, int change, bool gained, Currency currency)
    {
        MoneyText = currency == Currency.Cash ? "Cash: $" + money : "$" + money;
        if (change != 0) ShowMessage((gained ? "+$" : "-$") + change);
        Refresh();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddDamageNumber(Vector3 position, int damage, bool special)
    {
        _damageNumbers.Add(new DamageNumber { Position = position, Damage = damage, Special = special, Time = Time.time });
        Refresh();
    }

    public static void AddHitMarker(Vector3 position, bool killed)
    {
        if (HitmarkerManager.Instance != null) HitmarkerManager.Instance.AddHitMarker(position, killed);
    }

    public static void SetLookAtText(string text, Transform target, Vector3 offset, bool isItem)
    {
        LookAtText = text ?? "";
        Refresh();
    }

    public static void SetLookAtColor(Color color)
    {
        LookAtColor = color;
        Refresh();
    }

    public static void ForceHideLookAtText()
    {
        LookAtText = "";
        Refresh();
    }

    public static void ShowInspectInfo(Interactable target, string title, string description)
    {
        InspectTarget = target;
        InspectTitle = title ?? "";
        InspectDescription = description ?? "";
        InspectVisible = true;
        Refresh();
    }

    // Hides the inspect panel if it shows this target (null hides it whatever it shows).
    public static void HideInspectInfo(Interactable target)
    {
        if (target != null && InspectTarget != target) return;
        InspectTarget = null;
        InspectVisible = false;
        Refresh();
    }

    // The bar that fills while the drop key is held (drawn by the game, not here).
    public static void StartDropUI(float duration)
    {
    }

    public static void StopDropUI()
    {
    }

    // The banner shown when a catch is reeled in.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void CaughtFishUI(Item item, Vector3 pos, bool isDrip)
    {
        if (item == null) return;
        ShowMessage((isDrip ? "DRIP! " : "") + "Caught " + item.Name + " ($" + item.TotalWorth + ")");
    }

    public static void AddKillScore(int score, List<Bonus> bonuses)
    {
        var parts = new List<string>();
        if (bonuses != null) foreach (Bonus b in bonuses) parts.Add(b.Name);
        ShowMessage("+" + score + (parts.Count > 0 ? " (" + string.Join(", ", parts) + ")" : ""));
    }
}

// The crosses shown where a hit lands (drawn by the game, not here).
public class HitmarkerManager : MonoBehaviour
{
    public static HitmarkerManager Instance { get; private set; }

    private void Awake() => Instance = this;

    public void AddHitMarker(Vector3 position, bool killed)
    {
    }
}

// The health and fullness bars.
public class VitalsUI : MonoBehaviour
{
    private Image _healthImage;
    private Image _fullnessImage;

    public void SetBars(Image health, Image fullness)
    {
        _healthImage = health;
        _fullnessImage = fullness;
    }

    private void Update()
    {
        Player local = Player.LocalPlayer;
        if (local == null || local.Vitals == null) return;
        if (_healthImage != null) _healthImage.fillAmount = local.Vitals.HealthPercent;
        if (_fullnessImage != null) _fullnessImage.fillAmount = Mathf.Clamp01(local.Vitals.Fullness / 100f);
    }
}

// Marks items lying close to the player with dots (drawn by the game, not here).
public class CloseItemsUI : MonoBehaviour
{
    private bool _dotsEnabled = true;
    private Image _dotPrefab;
}

// One entry of the fish journal.
public class JournalSlot : MonoBehaviour
{
}

public class CanvasManager : MonoBehaviour
{
    private static CanvasManager _instance;
    private GameObject _underwaterImage;
    private CanvasGroup _permaCanvas;
    private TextMeshProUGUI _versionText;

    private void Awake()
    {
        _instance = this;
        _underwaterImage = new GameObject("UnderwaterImage", typeof(RectTransform));
        _underwaterImage.transform.SetParent(transform, false);
        _underwaterImage.AddComponent<Image>();
        _underwaterImage.SetActive(false);
        _permaCanvas = gameObject.AddComponent<CanvasGroup>();
        var version = new GameObject("VersionText", typeof(RectTransform));
        version.transform.SetParent(transform, false);
        _versionText = version.AddComponent<TextMeshProUGUI>();
        _versionText.text = "v" + Application.version;
    }

    public static void ToggleUnderwaterImage(bool show)
    {
        if (_instance != null && _instance._underwaterImage != null) _instance._underwaterImage.SetActive(show);
    }
}

public class ChatManager : MonoBehaviour
{
    private TextMeshProUGUI _messageText;
    private readonly List<string> _messages = new List<string>();
    private int _maxMessages = 8;

    private void Awake()
    {
        var go = new GameObject("ChatText", typeof(RectTransform));
        go.transform.SetParent(transform, false);
        _messageText = go.AddComponent<TextMeshProUGUI>();
    }

    public void AddMessage(string message)
    {
        _messages.Add(message ?? "");
        if (_messages.Count > _maxMessages) _messages.RemoveAt(0);
        _messageText.text = string.Join("\n", _messages);
    }
}

// The boss health bar and the countdown until the boss leaves.
public class BossUI : MonoBehaviour
{
    private CanvasGroup _bossCanvasLerped;
    private CanvasGroup _countdownGroup;
    private Image _bossHealth;

    private void Awake()
    {
        _bossCanvasLerped = Child("BossCanvas").AddComponent<CanvasGroup>();
        _countdownGroup = Child("Countdown").AddComponent<CanvasGroup>();
        _bossHealth = _bossCanvasLerped.gameObject.AddComponent<Image>();
    }

    private GameObject Child(string objectName)
    {
        var go = new GameObject(objectName, typeof(RectTransform));
        go.transform.SetParent(transform, false);
        return go;
    }

    private void Update()
    {
        Creature boss = BossManager.Boss;
        float target = boss != null ? 1f : 0f;
        _bossCanvasLerped.alpha = Mathf.MoveTowards(_bossCanvasLerped.alpha, target, Time.deltaTime * 2f);
        _countdownGroup.alpha = target;
        if (boss != null) _bossHealth.fillAmount = Mathf.Clamp01((float)boss.Hp / Mathf.Max(1, BossManager.BossMaxHp));
    }
}
