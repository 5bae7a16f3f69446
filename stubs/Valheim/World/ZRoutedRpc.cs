// Stand-in for the game (ZRoutedRpc): named remote calls routed between peers. This process is the
// only peer, so a call meant for the server or for everybody reaches the handler registered here;
// the arguments still travel through a ZPackage, so handlers get copies as over the network.
using System;
using System.Collections.Generic;

public class ZRoutedRpc
{
    /// <summary>Target meaning every peer.</summary>
    public const long Everybody = 0;

    public static ZRoutedRpc instance;

    /// <summary>Names of every invoked method, in order (for tests).</summary>
    public readonly List<string> m_invoked = new();

    private readonly Dictionary<int, Action<long, ZPackage>> m_functions = new();

    public ZRoutedRpc()
    {
        instance = this;
    }

    public void Register(string name, Action<long> f) =>
        m_functions[name.GetStableHashCode()] = (sender, _) => f(sender);

    public void Register<T>(string name, Action<long, T> f) =>
        m_functions[name.GetStableHashCode()] = (sender, pkg) => f(sender, Read<T>(pkg));

    public void Register<T, U>(string name, Action<long, T, U> f) =>
        m_functions[name.GetStableHashCode()] = (sender, pkg) =>
        {
            var t = Read<T>(pkg);
            var u = Read<U>(pkg);
            f(sender, t, u);
        };

    public void Register<T, U, V>(string name, Action<long, T, U, V> f) =>
        m_functions[name.GetStableHashCode()] = (sender, pkg) =>
        {
            var t = Read<T>(pkg);
            var u = Read<U>(pkg);
            var v = Read<V>(pkg);
            f(sender, t, u, v);
        };

    public void Unregister(string name) => m_functions.Remove(name.GetStableHashCode());

    /// <summary>
    /// Calls the method on the server. As a client the server is not modelled, so the call is
    /// handled here in its place (the handler can still tell with ZNet.IsServer()).
    /// </summary>
    public void InvokeRoutedRPC(string methodName, params object[] parameters) =>
        Route(ZDOMan.GetSessionID(), methodName, parameters);

    /// <summary>Calls the method on one peer, or on every peer for target 0.</summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) =>
        Route(targetPeerID, methodName, parameters);

    private void Route(long target, string methodName, object[] parameters)
    {
        m_invoked.Add(methodName);
        var pkg = new ZPackage();
        foreach (var parameter in parameters ?? Array.Empty<object>())
            Write(pkg, parameter);

        bool reachesThisPeer = target == Everybody || target == ZDOMan.GetSessionID();
        if (!reachesThisPeer) return;
        if (!m_functions.TryGetValue(methodName.GetStableHashCode(), out var function)) return;
        pkg.SetPos(0);
        function(ZDOMan.GetSessionID(), pkg);
    }

    private static void Write(ZPackage pkg, object value)
    {
        switch (value)
        {
            case double v: pkg.Write(v); break;
            case string v: pkg.Write(v); break;
            case ZDOID v: pkg.Write(v); break;
            case ZPackage v: pkg.Write(v); break;
            case null: throw new ArgumentNullException(nameof(value), "RPC arguments cannot be null");
            default: throw new ArgumentException($"Unsupported RPC argument type {value.GetType()}");
        }
    }

    private static T Read<T>(ZPackage pkg)
    {
        object value = Type.GetTypeCode(typeof(T)) switch
        {
            TypeCode.Double => pkg.ReadDouble(),
            TypeCode.String => pkg.ReadString(),
            _ when typeof(T) == typeof(ZDOID) => pkg.ReadZDOID(),
            _ when typeof(T) == typeof(ZPackage) => pkg.ReadPackage(),
            _ => throw new ArgumentException($"Unsupported RPC parameter type {typeof(T)}"),
        };
        return (T)value;
    }
}
