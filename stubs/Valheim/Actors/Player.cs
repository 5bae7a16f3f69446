// Stand-in for the game (Player): the player's character. It knows the biomes it has been in,
// keeps its saved data (custom data, unique keys), eitr and the foods it has eaten, emotes (the
// emote is kept in its ZDO), sleeps, teleports (the move takes a moment; a distant teleport then
// waits for the new area), leaves a tombstone with its inventory, freezes in cold biomes without
// warmth, places building pieces from a placement ghost and uses what it looks at (m_hovering).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : Humanoid
{
    public enum PlacementStatus
    {
        Valid,
        Invalid,
        PrivateZone,
        WrongBiome,
    }

    /// <summary>A food being digested until its time runs out.</summary>
    public class Food
    {
        public string m_name;
        public float m_time;
    }

    public static Player m_localPlayer;

    private const int MaxFoods = 3;
    /// <summary>Seconds until the teleported player is moved to the target.</summary>
    private const float TeleportMoveTime = 2f;
    /// <summary>Seconds a distant teleport then waits for the new area around the player.</summary>
    private const float TeleportAreaLoadTime = 3f;
    private static readonly int s_statusEffectWarm = "Warm".GetStableHashCode();
    private static readonly int s_coldBiomes = (int)(Heightmap.Biome.Mountain | Heightmap.Biome.DeepNorth);

    public string m_playerName = "Stranger";
    public long m_playerID;

    public HashSet<Heightmap.Biome> m_knownBiome = new();
    public Dictionary<string, string> m_customData = new();
    public HashSet<string> m_uniques = new();
    public List<Food> m_foods = new();
    public float m_eitr;
    public float m_maxCarryWeight = 300f;

    /// <summary>The object the player looks at (what Interact and UseItem reach).</summary>
    public GameObject m_hovering;

    /// <summary>The piece being placed, its ghost in the world and whether it may be placed there.</summary>
    public Piece m_buildPiece;
    public GameObject m_placementGhost;
    public PlacementStatus m_placementStatus = PlacementStatus.Invalid;
    public bool m_placementGhostValid;

    private bool m_godMode;
    private bool m_teleporting;
    private bool m_distantTeleport;
    private bool m_teleportMoved;
    private float m_teleportTimer;
    private Vector3 m_teleportTargetPos;
    private Quaternion m_teleportTargetRot;

    protected override void Awake()
    {
        base.Awake();
        if (m_playerID == 0) m_playerID = ZDOMan.GetSessionID();
        if (!GetComponent<PlayerController>()) gameObject.AddComponent<PlayerController>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (m_localPlayer == this) m_localPlayer = null;
        if (m_placementGhost) Destroy(m_placementGhost);
    }

    protected override void Update()
    {
        base.Update();
        float dt = Time.deltaTime;
        UpdateTeleport(dt);
        UpdateFood(dt);
        if (m_teleporting) return;
        AddKnownBiome(Heightmap.FindBiome(transform.position));
        UpdateEnvStatusEffects(dt);
    }

    internal override bool IsFrozen() => m_teleporting;

    internal override GameObject GetHoverObject() => m_hovering;

    internal override void Damage(float damage)
    {
        if (m_godMode) return;
        base.Damage(damage);
    }

    /// <summary>The game calls this once the spawned player is in the world: it sees where it is.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
        AddKnownBiome(Heightmap.FindBiome(transform.position));
    }

    public long GetPlayerID() => m_playerID;

    public string GetPlayerName() => m_playerName;

    #region Biomes

    public void AddKnownBiome(Heightmap.Biome biome)
    {
        if (biome == Heightmap.Biome.None) return;
        m_knownBiome.Add(biome);
    }

    public bool IsBiomeKnown(Heightmap.Biome biome) => m_knownBiome.Contains(biome);

    /// <summary>
    /// Freezing while standing in a cold biome (Mountain, Deep North) without warmth (the "Warm"
    /// status effect); it goes away elsewhere.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEnvStatusEffects(float dt)
    {
        var biome = Heightmap.FindBiome(transform.position);
        bool cold = ((int)biome & s_coldBiomes) != 0 && !m_seman.HaveStatusEffect(s_statusEffectWarm);
        if (cold) m_seman.AddStatusEffect(SEMan.s_statusEffectFreezing, false, 0, 0f, -1);
        else m_seman.RemoveStatusEffect(SEMan.s_statusEffectFreezing, true);
    }

    #endregion

    #region Unique keys

    /// <summary>A unique key with a value is kept in m_uniques as "key value".</summary>
    public bool TryGetUniqueKeyValue(string key, out string value)
    {
        var prefix = key + " ";
        foreach (var unique in m_uniques)
        {
            if (!unique.StartsWith(prefix)) continue;
            value = unique.Substring(prefix.Length);
            return true;
        }
        value = null;
        return false;
    }

    public void AddUniqueKeyValue(string key, string value)
    {
        m_uniques.Add(key + " " + value);
    }

    public void RemoveUniqueKeyValue(string key)
    {
        var prefix = key + " ";
        m_uniques.RemoveWhere(unique => unique.StartsWith(prefix));
    }

    #endregion

    #region God mode, eitr, food, weight

    public void SetGodMode(bool godMode) => m_godMode = godMode;

    public bool IsGodMode() => m_godMode;

    public bool HaveEitr(float amount = 0f) => m_eitr >= amount;

    public void UseEitr(float eitr)
    {
        m_eitr = Mathf.Max(0f, m_eitr - eitr);
    }

    /// <summary>
    /// Eats the food: refused (with a message) while the same food is still being digested or the
    /// stomach holds three foods.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EatFood(ItemDrop.ItemData item)
    {
        var shared = item.m_shared;
        foreach (var food in m_foods)
        {
            if (food.m_name != shared.m_name) continue;
            Message(MessageHud.MessageType.Center, "$msg_nomore " + shared.m_name);
            return false;
        }
        if (m_foods.Count >= MaxFoods)
        {
            Message(MessageHud.MessageType.Center, "$msg_isfull");
            return false;
        }
        m_foods.Add(new Food
        {
            m_name = shared.m_name,
            m_time = shared.m_foodBurnTime,
        });
        return true;
    }

    /// <summary>Loses one of the foods eaten (as when throwing up).</summary>
    public void RemoveOneFood()
    {
        if (m_foods.Count == 0) return;
        m_foods.RemoveAt(Random.Range(0, m_foods.Count));
    }

    private void UpdateFood(float dt)
    {
        foreach (var food in m_foods) food.m_time -= dt;
        m_foods.RemoveAll(food => food.m_time <= 0f);
    }

    public override bool IsEncumbered()
    {
        float weight = 0f;
        foreach (var item in m_inventory.GetAllItems()) weight += item.m_shared.m_weight * item.m_stack;
        return weight > m_maxCarryWeight;
    }

    #endregion

    #region Emotes and sleep

    /// <summary>Starts the emote ("sit", "kneel", ...); it is kept in the player's ZDO until stopped.</summary>
    public void StartEmote(string emote, bool oneshot = true)
    {
        var zdo = m_nview ? m_nview.GetZDO() : null;
        zdo?.Set(ZDOVars.s_emote, emote);
    }

    public void StopEmote()
    {
        var zdo = m_nview ? m_nview.GetZDO() : null;
        zdo?.Set(ZDOVars.s_emote, string.Empty);
    }

    public bool InEmote()
    {
        var zdo = m_nview ? m_nview.GetZDO() : null;
        return zdo != null && !string.IsNullOrEmpty(zdo.GetString(ZDOVars.s_emote));
    }

    /// <summary>Falls asleep (in a bed) or wakes up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSleeping(bool sleep)
    {
        if (m_zanim) m_zanim.SetBool("sleeping", sleep);
    }

    #endregion

    #region Teleport

    /// <summary>
    /// Starts a teleport to the point: the player is moved there after a moment, and a distant
    /// teleport then waits for the new area before the player moves again. False while a
    /// teleport is under way.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        if (m_teleporting) return false;
        m_teleporting = true;
        m_teleportMoved = false;
        m_distantTeleport = distantTeleport;
        m_teleportTimer = 0f;
        m_teleportTargetPos = pos;
        m_teleportTargetRot = rot;
        return true;
    }

    public bool IsTeleporting() => m_teleporting;

    private void UpdateTeleport(float dt)
    {
        if (!m_teleporting) return;
        m_teleportTimer += dt;
        if (!m_teleportMoved && m_teleportTimer >= TeleportMoveTime)
        {
            transform.position = m_teleportTargetPos;
            transform.rotation = m_teleportTargetRot;
            m_teleportMoved = true;
            ResetFall();
        }
        float arrival = TeleportMoveTime + (m_distantTeleport ? TeleportAreaLoadTime : 0f);
        if (m_teleportMoved && m_teleportTimer >= arrival) m_teleporting = false;
    }

    #endregion

    #region Tombstone

    /// <summary>Leaves a tombstone where the player stands and moves the whole inventory into it.</summary>
    public void CreateTombStone()
    {
        if (m_inventory.NrOfItems() == 0) return;
        UnequipAllItems();
        var go = GameHost.Place("Player_tombstone", transform.position, transform.rotation);
        var tombStone = go.GetComponent<TombStone>();
        tombStone.m_inventory.MoveAll(m_inventory);
        tombStone.Setup(GetPlayerName(), GetPlayerID());
    }

    #endregion

    #region Placement and interaction

    /// <summary>Shows whether the ghost may be placed where it is.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPlacementGhostValid(bool valid)
    {
        m_placementGhostValid = valid;
    }

    /// <summary>
    /// Places the piece where its ghost is when the placement is valid; otherwise tells why not.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryPlacePiece(Heightmap heightmap, Vector3 point, Vector3 normal, Piece piece)
    {
        if (m_placementStatus != PlacementStatus.Valid)
        {
            Message(MessageHud.MessageType.Center,
                m_placementStatus == PlacementStatus.WrongBiome ? "$msg_wrongbiome" : "$msg_invalidplacement");
            return false;
        }
        var pos = m_placementGhost ? m_placementGhost.transform.position : point;
        var rot = m_placementGhost ? m_placementGhost.transform.rotation : Quaternion.identity;
        GameHost.Place(Utils.GetPrefabName(piece.gameObject.name), pos, rot);
        return true;
    }

    /// <summary>
    /// Host helper (the game does this as the player aims with the hammer): shows the ghost of the
    /// piece at the point, valid unless a ward forbids it (PrivateZone), and sets its validity.
    /// </summary>
    public GameObject MovePlacementGhost(Piece piece, Vector3 point)
    {
        if (m_placementGhost && Utils.GetPrefabName(m_placementGhost.name) != Utils.GetPrefabName(piece.gameObject.name))
            Destroy(m_placementGhost);
        if (!m_placementGhost) m_placementGhost = new GameObject(Utils.GetPrefabName(piece.gameObject.name));
        m_buildPiece = piece;
        m_placementGhost.transform.position = point;
        m_placementStatus = PrivateArea.CheckAccess(point, 0f, false) ? PlacementStatus.Valid : PlacementStatus.PrivateZone;
        SetPlacementGhostValid(m_placementStatus == PlacementStatus.Valid);
        return m_placementGhost;
    }

    /// <summary>Host helper (the game does this on the place button): places the piece at its ghost.</summary>
    public bool PlacePiece()
    {
        if (!m_placementGhost || !m_buildPiece) return false;
        var point = m_placementGhost.transform.position;
        return TryPlacePiece(Heightmap.FindHeightmap(point), point, Vector3.up, m_buildPiece);
    }

    /// <summary>Interacts with the object (use, or alt-use with alt).</summary>
    public void Interact(GameObject go, bool hold, bool alt)
    {
        if (!go || IsDead()) return;
        var interactable = FindInParents<Interactable>(go);
        interactable?.Interact(this, hold, alt);
    }

    #endregion
}
