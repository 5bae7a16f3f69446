// Stand-in for the Zen library (ZenMod<T>): the base class of a mod's plug-in. Its Awake runs the
// mod's Setup, applies the mod's Harmony patches and hooks the mod into the game: TitleScene and
// RegisterCraftingItems when the item database is ready, ConfigSync when configs are synced,
// WorldStart and Shutdown with the world. A mod loaded into a running game (a hot load) catches up
// and then gets HotRestore.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using HarmonyLib;

namespace Zen.Lib
{
    public abstract class ZenMod<T> : BaseUnityPlugin, IZenMod where T : ZenMod<T>
    {
        private readonly List<Action> _itemCallbacks = new();
        private Harmony _harmony;
        private bool _sawBoot;

        public static T Instance { get; private set; }
        public static TerminalCtrl.TerminalController Terminal { get; private set; }

        /// <summary>Whether the mod also runs on a dedicated server.</summary>
        public bool RunOnServer { get; set; }

        /// <summary>Handlers register items once per game boot and return a callback run on each config sync.</summary>
        public event Func<Action> RegisterCraftingItems;

        public event Action ConfigSync;

        protected virtual void Setup()
        {
        }

        protected virtual void TitleScene(bool isFirstBoot)
        {
        }

        protected virtual void WorldStart()
        {
        }

        protected virtual void Shutdown()
        {
        }

        protected virtual void HotRestore()
        {
        }

        protected virtual HelpInfo GetHelpInfo() => null;

        public new static void Info(string message) => Logging<T>.Info(message);
        public static void Message(string message) => Logging<T>.Message(message);
        public static void Warning(string message) => Logging<T>.Warning(message);
        public static void Error(string message) => Logging<T>.Error(message);

        private void Awake()
        {
            Instance = (T)this;
            ZenMods.Loaded.Add(this);
            Terminal = new TerminalCtrl.TerminalController();
            Setup();

            _harmony = new Harmony(base.Info.Metadata.GUID);
            PatchApplier.Apply(_harmony, ModAssembly);

            GameHost.ObjectDBReady += OnObjectDBReady;
            GameHost.WorldStarted += OnWorldStarted;
            GameHost.WorldStopping += OnWorldStopping;

            if (GameHost.Booted)
            {
                HotLoad();
            }
        }

        private void OnDestroy()
        {
            GameHost.ObjectDBReady -= OnObjectDBReady;
            GameHost.WorldStarted -= OnWorldStarted;
            GameHost.WorldStopping -= OnWorldStopping;
            _harmony?.UnpatchAll(_harmony.Id);
            ZenMods.Loaded.Remove(this);
            if (ReferenceEquals(Instance, this))
            {
                Instance = null;
            }
        }

        private void HotLoad()
        {
            Logging<T>.Info("Hot load into a running game");
            if (ObjectDB.instance && ZNetScene.instance)
            {
                RegisterItems();
                RunConfigSync();
            }
            if (GameHost.WorldRunning)
            {
                WorldStart();
            }
            HotRestore();
        }

        private void OnObjectDBReady()
        {
            TitleScene(!_sawBoot);
            _sawBoot = true;
            RegisterItems();
            RunConfigSync();
        }

        private void OnWorldStarted()
        {
            RunConfigSync();
            WorldStart();
        }

        private void OnWorldStopping() => Shutdown();

        private void RegisterItems()
        {
            _itemCallbacks.Clear();
            if (RegisterCraftingItems == null)
            {
                return;
            }
            foreach (Delegate handler in RegisterCraftingItems.GetInvocationList())
            {
                Action callback = ((Func<Action>)handler)();
                if (callback != null)
                {
                    _itemCallbacks.Add(callback);
                }
            }
        }

        private void RunConfigSync()
        {
            ConfigSync?.Invoke();
            foreach (Action callback in _itemCallbacks)
            {
                callback();
            }
        }

        Assembly IZenMod.ModAssembly => ModAssembly;
        string IZenMod.ModName => base.Info.Metadata.Name;
        void IZenMod.LogInfo(string text) => Logging<T>.Info(text);
        void IZenMod.RunConfigSync() => RunConfigSync();
        HelpInfo IZenMod.ReadHelpInfo() => GetHelpInfo();

        private Assembly ModAssembly => typeof(T).Assembly;
    }
}
