// Stand-in for the game (its start-up and world life cycle, for the host): Boot builds what the
// game has from the title screen on (ZNetScene and ObjectDB with the prefab catalogue, Localization,
// Console); StartWorld starts a world with this process as server (or client) and spawns the local
// player; StopWorld logs out and tears the world down; Place puts a prefab into the world.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Boot and StartWorld share static state: s_prefabs records every catalogue prefab and
/// s_worldSystems every object StartWorld makes, so a later Boot or StopWorld can destroy exactly
/// those, and s_running stays set from StartWorld until StopWorld. Boot returns early while
/// ZNetScene and ObjectDB both exist; otherwise it first destroys prefabs left from an earlier
/// boot. StartWorld boots if needed and stops any running world before building a new one.
/// Catalogue.Build makes effects before items and items before pieces, because Effects and the
/// portal costs look prefabs up by name in ZNetScene and ObjectDB.
/// </summary>
public static class GameHost
{
    /// <summary>Raised by Boot once ObjectDB and ZNetScene hold the game prefabs.</summary>
    public static event Action ObjectDBReady;

    /// <summary>Raised by StartWorld when the world's systems exist, before the local player spawns.</summary>
    public static event Action WorldStarted;

    /// <summary>Raised by StopWorld right after Game.Logout, before the world objects are destroyed.</summary>
    public static event Action WorldStopping;

    /// <summary>Seed of the next world started (WorldGenerator.GetSeed).</summary>
    public static int WorldSeed = 20240601;

    /// <summary>This peer's id in a world (ZDOMan.GetSessionID).</summary>
    public const long SessionID = 1000001;

    private static readonly List<GameObject> s_prefabs = new();
    private static readonly List<GameObject> s_worldSystems = new();

    private static bool s_running;

    /// <summary>A world was started and is still there (Engine.Reset destroys it without StopWorld).</summary>
    public static bool WorldRunning => s_running && Game.instance;

    public static bool Booted => ZNetScene.instance && ObjectDB.instance;

    public static void Boot()
    {
        if (Booted) return;
        foreach (var prefab in s_prefabs)
            if (prefab) Object.Destroy(prefab);
        s_prefabs.Clear();

        new Localization().LoadEnglish();
        new GameObject("_Console").AddComponent<Console>();
        new GameObject("_ZNetScene").AddComponent<ZNetScene>();
        new GameObject("_ObjectDB").AddComponent<ObjectDB>();
        Catalogue.Build();
        ObjectDBReady?.Invoke();
    }

    public static Player StartWorld(bool server = true)
    {
        if (!Booted) Boot();
        StopWorld();

        ZDOMan.s_sessionID = SessionID;
        new ZDOMan();
        new ZRoutedRpc();
        new WorldGenerator(WorldSeed);
        System<ZNet>("_NetworkManager").m_isServer = server;
        System<ZoneSystem>("_ZoneSystem");
        System<Game>("_GameMain");
        System<MessageHud>("_MessageHud");
        System<Minimap>("_Minimap");
        System<Hud>("_Hud");
        System<InventoryGui>("_InventoryGui");
        System<GameCamera>("_GameCamera");
        var terrain = new GameObject("_Terrain") { layer = LayerMask.NameToLayer("terrain") };
        terrain.AddComponent<TerrainCollider>().heightAt = (x, z) => WorldGenerator.instance.GetHeight(x, z);
        s_worldSystems.Add(terrain);
        s_running = true;

        WorldStarted?.Invoke();
        return Game.instance.SpawnPlayer(new Vector3(0f, WorldGenerator.instance.GetHeight(0f, 0f), 0f));
    }

    public static void StopWorld()
    {
        if (!s_running) return;
        if (Game.instance) Game.instance.Logout();
        WorldStopping?.Invoke();

        foreach (var view in Object.FindObjectsByType<ZNetView>(FindObjectsSortMode.None))
            if (view) Object.Destroy(view.transform.root.gameObject);
        Heightmap.ClearTiles();
        foreach (var system in s_worldSystems)
            if (system) Object.Destroy(system);
        s_worldSystems.Clear();
        Player.m_localPlayer = null;
        ZDOMan.instance = null;
        ZRoutedRpc.instance = null;
        WorldGenerator.instance = null;
        s_running = false;
    }

    /// <summary>Instantiates a ZNetScene prefab into the running world.</summary>
    public static GameObject Place(string prefabName, Vector3 pos, Quaternion rot)
    {
        if (!WorldRunning) throw new InvalidOperationException("No world is running");
        var prefab = ZNetScene.instance.GetPrefab(prefabName);
        if (!prefab) throw new ArgumentException($"No prefab named {prefabName}");
        return Object.Instantiate(prefab, pos, rot);
    }

    private static T System<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        s_worldSystems.Add(go);
        return go.AddComponent<T>();
    }

    /// <summary>The game's prefabs: items, pieces, effects, runestones, the player and the tombstone.</summary>
    private static class Catalogue
    {
        public static void Build()
        {
            MakeSprite("mapicon_portal");
            MakeSprite("SlowFall");

            foreach (var fx in new[] { "sfx_equip", "sfx_eat", "sfx_build_hammer_stone", "vfx_puke", "sfx_puke", "fx_guardstone_permitted_removed" })
                Effect(fx);
            var lever = Effect("fx_incinerator_lever");
            Child(lever, "Sparks");
            Child(lever, "sfx_lever");
            var light = Child(lever, "Point light");
            light.AddComponent<Light>();
            light.SetActive(false);
            var lightning = Effect("lightningAOE");
            Child(lightning, "vfx_RockHit").SetActive(false);
            Child(lightning, "AOE_ROD");
            Child(lightning, "AOE_AREA").SetActive(false);

            Items();
            Pieces();
            Runestones();
            PlayerPrefab();
        }

        private static void Items()
        {
            var thunderstone = Item("Thunderstone", "thunderstone", ItemDrop.ItemData.ItemType.Material, 50, 1f);
            var model = thunderstone.transform.Find("model").gameObject;
            model.AddComponent<ParticleSystemRenderer>();
            var glow = Child(model, "light");
            glow.AddComponent<Light>();
            glow.AddComponent<LightFlicker>();
            Item("BoneFragments", "bonefragments", ItemDrop.ItemData.ItemType.Material, 50, 0.5f);
            Item("CharredBone", "charredbone", ItemDrop.ItemData.ItemType.Material, 50, 0.5f);
            Item("GreydwarfEye", "greydwarfeye", ItemDrop.ItemData.ItemType.Material, 50, 0.2f);
            Item("ElderBark", "elderbark", ItemDrop.ItemData.ItemType.Material, 50, 2f);
            Item("FineWood", "finewood", ItemDrop.ItemData.ItemType.Material, 50, 2f);
            Item("SurtlingCore", "surtlingcore", ItemDrop.ItemData.ItemType.Material, 50, 1f);
            Item("Grausten", "grausten", ItemDrop.ItemData.ItemType.Material, 50, 2f);
            Item("MoltenCore", "moltencore", ItemDrop.ItemData.ItemType.Material, 50, 1f);
            Item("Stone", "stone", ItemDrop.ItemData.ItemType.Material, 50, 2f);
            var ore = Item("CopperOre", "copperore", ItemDrop.ItemData.ItemType.Material, 30, 10f);
            Shared(ore).m_teleportable = false;

            var puke = ScriptableObject.CreateInstance<SE_Stats>();
            puke.name = "Puke";
            puke.m_name = "$se_puke_name";
            puke.m_ttl = 10f;
            puke.m_startEffects = Effects("vfx_puke", "sfx_puke");
            puke.m_startMessage = "$se_puke_start";
            puke.m_startMessageType = MessageHud.MessageType.Center;
            ObjectDB.instance.m_StatusEffects.Add(puke);
            var berries = Item("Pukeberries", "pukeberries", ItemDrop.ItemData.ItemType.Consumable, 50, 0.1f);
            Shared(berries).m_consumeStatusEffect = puke;
            Shared(berries).m_foodEatAnimTime = 1f;

            var meat = Shared(Item("CookedMeat", "cookedmeat", ItemDrop.ItemData.ItemType.Consumable, 20, 1f));
            meat.m_food = 30f;
            meat.m_foodStamina = 10f;
            meat.m_foodBurnTime = 1200f;
            meat.m_foodEatAnimTime = 1f;

            foreach (var name in new[] { "Potion_poisonresist", "Staff_shield", "Freezing" })
            {
                var se = ScriptableObject.CreateInstance<StatusEffect>();
                se.name = name;
                se.m_name = "$se_" + name.ToLowerInvariant();
                ObjectDB.instance.m_StatusEffects.Add(se);
            }
        }

        private static void Pieces()
        {
            var workbench = Station("piece_workbench", "$piece_workbench", requireRoof: true);
            Station("piece_stonecutter", "$piece_stonecutter", requireRoof: false);
            var mageTable = Station("piece_magetable", "$piece_magetable", requireRoof: false);

            Portal("portal_wood", "$piece_portal", WearNTear.MaterialType.Wood, workbench, ("FineWood", 10), ("SurtlingCore", 2));
            Portal("portal_stone", "$piece_portal_stone", WearNTear.MaterialType.Stone, mageTable, ("Stone", 20), ("Thunderstone", 2));

            var ward = Piece("guard_stone", "$piece_guardstone", WearNTear.MaterialType.Stone, new Vector3(0.5f, 2f, 0.5f), "piece");
            ward.AddComponent<PrivateArea>().m_removedPermittedEffect = Effects("fx_guardstone_permitted_removed");

            var incinerator = Piece("incinerator", "$piece_incinerator", WearNTear.MaterialType.Stone, new Vector3(2f, 3f, 2f), "piece");
            var component = incinerator.AddComponent<Incinerator>();
            component.m_leverEffects = Effects("fx_incinerator_lever");
            component.m_lightingAOEs = ZNetScene.instance.GetPrefab("lightningAOE");

            Piece("stone_wall_4x2", "$piece_wall", WearNTear.MaterialType.Stone, new Vector3(4f, 2f, 0.5f), "piece");
            Piece("stone_floor_2x2", "$piece_roof", WearNTear.MaterialType.Stone, new Vector3(2f, 0.5f, 2f), "piece");

            var crypt = Prefab("Crypt2", "Default");
            crypt.AddComponent<ZNetView>();
            var location = crypt.AddComponent<Location>();
            location.m_hasInterior = true;
            location.m_exteriorRadius = 12f;
        }

        private static void Runestones()
        {
            foreach (var name in new[]
                     {
                         "Runestone_Meadows", "Runestone_BlackForest", "Runestone_Swamps", "Runestone_Mountains",
                         "Runestone_Plains", "Runestone_Mistlands", "Runestone_Ashlands", "Runestone_DeepNorth",
                         "Runestone_Boars", "Runestone_Greydwarfs", "Runestone_Draugr", "DrakeLorestone",
                         "Runestone_Generic",
                     })
            {
                var stone = Prefab(name, "static_solid");
                stone.AddComponent<ZNetView>();
                stone.AddComponent<RuneStone>().m_text = "$lore_" + name.ToLowerInvariant();
                Box(stone, new Vector3(1f, 2f, 0.5f));
            }
        }

        private static void PlayerPrefab()
        {
            var tombstone = Prefab("Player_tombstone", "Default");
            tombstone.AddComponent<ZNetView>();
            tombstone.AddComponent<TombStone>();

            var player = Prefab("Player", "character");
            player.AddComponent<ZNetView>();
            player.AddComponent<Player>().m_consumeItemEffects = Effects("sfx_eat");
            Box(player, new Vector3(1f, 2f, 1f));
        }

        private static GameObject Portal(string name, string pieceName, WearNTear.MaterialType material,
            CraftingStation station, params (string item, int amount)[] cost)
        {
            var portal = Piece(name, pieceName, material, new Vector3(3f, 3.5f, 0.5f), "piece_nonsolid");
            var piece = portal.GetComponent<Piece>();
            piece.m_craftingStation = station;
            piece.m_resources = Array.ConvertAll(cost, c => new Piece.Requirement
            {
                m_resItem = ObjectDB.instance.GetItemPrefab(c.item).GetComponent<ItemDrop>(),
                m_amount = c.amount,
            });
            portal.AddComponent<TeleportWorld>();
            var trigger = Child(portal, "TeleportTrigger");
            trigger.layer = LayerMask.NameToLayer("effect");
            trigger.AddComponent<TeleportWorldTrigger>();
            Box(trigger, new Vector3(2f, 3f, 1f)).isTrigger = true;
            return portal;
        }

        private static CraftingStation Station(string name, string stationName, bool requireRoof)
        {
            var go = Piece(name, stationName, WearNTear.MaterialType.Wood, new Vector3(2f, 1f, 1f), "piece");
            var station = go.AddComponent<CraftingStation>();
            station.m_name = stationName;
            station.m_craftRequireRoof = requireRoof;
            return station;
        }

        /// <summary>A piece prefab: ZNetView, Piece, WearNTear and a box collider of the size standing on its position.</summary>
        private static GameObject Piece(string name, string pieceName, WearNTear.MaterialType material, Vector3 size, string layer)
        {
            var go = Prefab(name, layer);
            go.AddComponent<ZNetView>();
            var piece = go.AddComponent<Piece>();
            piece.m_name = pieceName;
            piece.m_icon = MakeSprite(name + "_icon");
            go.AddComponent<WearNTear>().m_materialType = material;
            Box(go, size);
            return go;
        }

        private static GameObject Item(string name, string token, ItemDrop.ItemData.ItemType type, int maxStack, float weight)
        {
            var go = Prefab(name, "item");
            go.AddComponent<ZNetView>();
            var drop = go.AddComponent<ItemDrop>();
            drop.m_itemData = new ItemDrop.ItemData
            {
                m_stack = 1,
                m_dropPrefab = go,
                m_shared = new ItemDrop.ItemData.SharedData
                {
                    m_name = "$item_" + token,
                    m_description = "$item_" + token + "_description",
                    m_icons = new[] { MakeSprite(name + "_icon") },
                    m_itemType = type,
                    m_maxStackSize = maxStack,
                    m_weight = weight,
                    m_teleportable = true,
                },
            };
            Child(go, "model").AddComponent<MeshRenderer>();
            Box(go, new Vector3(0.3f, 0.3f, 0.3f));
            ObjectDB.instance.m_items.Add(go);
            return go;
        }

        private static ItemDrop.ItemData.SharedData Shared(GameObject item) => item.GetComponent<ItemDrop>().m_itemData.m_shared;

        private static GameObject Effect(string name) => Prefab(name, "effect");

        private static EffectList Effects(params string[] prefabs) => new()
        {
            m_effectPrefabs = Array.ConvertAll(prefabs, p => new EffectList.EffectData { m_prefab = ZNetScene.instance.GetPrefab(p) }),
        };

        /// <summary>An inactive prefab at the origin, registered in ZNetScene.</summary>
        private static GameObject Prefab(string name, string layer)
        {
            var go = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
            go.SetActive(false);
            ZNetScene.instance.m_prefabs.Add(go);
            s_prefabs.Add(go);
            return go;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name) { layer = parent.layer };
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// <summary>A box collider of the size, standing on the object's position.</summary>
        private static BoxCollider Box(GameObject go, Vector3 size)
        {
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.center = new Vector3(0f, size.y / 2f, 0f);
            return box;
        }

        private static Sprite MakeSprite(string name)
        {
            var sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
