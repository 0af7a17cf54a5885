// Stand-in for the game's own assembly (Assembly-CSharp): global-namespace game types.
    public class Boat : FishNet.Object.NetworkBehaviour { }
    public class PlayerHands : FishNet.Object.NetworkBehaviour { }
    public class Bait : FishNet.Object.NetworkBehaviour { }
    public class NPC : FishNet.Object.NetworkBehaviour { }
    public class Weapon : FishNet.Object.NetworkBehaviour { }
    public class Creature : FishNet.Object.NetworkBehaviour { }
    public class PlayerInventory : FishNet.Object.NetworkBehaviour { }
    public class Item : FishNet.Object.NetworkBehaviour { }
    public class SharpnessPurchasable : Purchasable { }
    public class PlayerCamera : UnityEngine.MonoBehaviour { }
    public enum BetColor { }
    public class Bonus { }
    public class CloseItemsUI : UnityEngine.MonoBehaviour { }
    public class Bird : UnityEngine.MonoBehaviour { }
    public class InventorySlot : UnityEngine.MonoBehaviour { }
    public class Explosive : FishNet.Object.NetworkBehaviour { }
    public class CasinoBox : FishNet.Object.NetworkBehaviour { }
    public class SellBox : FishNet.Object.NetworkBehaviour { }
    public class PlayerVitals : FishNet.Object.NetworkBehaviour { }
    public class Player : FishNet.Object.NetworkBehaviour { }
    public class CasinoManager : FishNet.Object.NetworkBehaviour { }
    public class Purchasable : UnityEngine.MonoBehaviour { }
    public class Melee : FishNet.Object.NetworkBehaviour { }
    public class VitalsUI : UnityEngine.MonoBehaviour { }
    public class PlayerEating : FishNet.Object.NetworkBehaviour { }
    public class MusicManager : UnityEngine.MonoBehaviour { }
    public class PlayerMovement : FishNet.Object.NetworkBehaviour { }
    public class Interactable : UnityEngine.MonoBehaviour { }
    public class Fish : FishNet.Object.NetworkBehaviour { }
    public class BulletPurchasable : Purchasable { }
    public class PlayerSkin : UnityEngine.MonoBehaviour { }
    public static class GameInfo { }
    public class IslandInfo { }
    public class PlayerThinking : UnityEngine.MonoBehaviour { }
    public class AttackingFish : Fish { }
    public enum Currency { }
    public class HitmarkerManager : UnityEngine.MonoBehaviour { }
    public class BaitInfo { }
    public class BossManager : FishNet.Object.NetworkBehaviour { }
    public enum FogState { }
    public class WeaponInfo { }
    public class DeadPlayer : UnityEngine.MonoBehaviour { }
    public class Tool : UnityEngine.MonoBehaviour { }
    public enum BossType { }
    public class NPCInteractable : UnityEngine.MonoBehaviour { }
    public class RunningFish : Fish { }
    public class PlayerManager : UnityEngine.MonoBehaviour { }
    public class PlayerUI : UnityEngine.MonoBehaviour { }
    public class ChatManager : UnityEngine.MonoBehaviour { }
    public class Island : UnityEngine.MonoBehaviour { }
    public class BoatTrigger : UnityEngine.MonoBehaviour { }
    public class WaterManager : FishNet.Object.NetworkBehaviour { }
    public class FishingRod : FishNet.Object.NetworkBehaviour { }
    public class PrefabObjects : UnityEngine.MonoBehaviour { }
    public class PlayerSkills : UnityEngine.MonoBehaviour { }
    public class ItemManager : FishNet.Object.NetworkBehaviour { }
    public class PlayerArms : UnityEngine.MonoBehaviour { }
    public class Fishable : UnityEngine.MonoBehaviour { }
    public class DecalManager : UnityEngine.MonoBehaviour { }
    public class IslandManager : UnityEngine.MonoBehaviour { }
    public class ShaderManager : UnityEngine.MonoBehaviour { }
    public class LocalCasino : UnityEngine.MonoBehaviour { }
    public class MoneyManager : FishNet.Object.NetworkBehaviour { }
    public class BossUI : UnityEngine.MonoBehaviour { }
    public class CanvasManager : UnityEngine.MonoBehaviour { }
    public class BoatManager : UnityEngine.MonoBehaviour { }
    public class PlayerHolding : FishNet.Object.NetworkBehaviour { }
    public class SelfDrivingBoat : UnityEngine.MonoBehaviour { }
    public class ParticleManager : UnityEngine.MonoBehaviour { }
    public class JournalSlot : UnityEngine.MonoBehaviour { }
    public class BoatInteractable : UnityEngine.MonoBehaviour { }
    public class CreatureManager : FishNet.Object.NetworkBehaviour { }
    public class LocalSkin : UnityEngine.MonoBehaviour { }
    public class Server : FishNet.Object.NetworkBehaviour { }
    public class Attachments : UnityEngine.MonoBehaviour { }
