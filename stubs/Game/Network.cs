// Stand-in for the host game's network objects: the scene of spawnable prefabs, the view that gives an
// object its ZDO and owner, and RPCs by name. Nothing crosses a network: an RPC runs only on the owner.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public readonly Dictionary<string, GameObject> m_namedPrefabs = new Dictionary<string, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_prefabs.ForEach(prefab => m_namedPrefabs[prefab.name] = prefab);
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name, out GameObject prefab) ? prefab : null;

    public GameObject SpawnObject(Vector3 position, Quaternion rotation, GameObject prefab) => Instantiate(prefab, position, rotation);

    public void Destroy(GameObject go) => UnityEngine.Object.Destroy(go);
}

public class ZDO
{
    public ZDOID m_uid;
    public long m_owner;
}

public record struct ZDOID(long UserID, uint ID);

public class ZNetView : MonoBehaviour
{
    // This peer's id; an object whose ZDO has another owner is simulated by that peer.
    public static long s_localPeer = 1;
    private static uint s_nextId;

    private ZDO _zdo;
    private Dictionary<string, Action<object[]>> _rpcs;

    private void Awake()
    {
        _zdo = new ZDO { m_uid = new ZDOID(s_localPeer, ++s_nextId), m_owner = s_localPeer };
        _rpcs = new Dictionary<string, Action<object[]>>();
    }

    public ZDO GetZDO() => _zdo;

    public bool IsValid() => _zdo != null;

    public bool IsOwner() => IsValid() && _zdo.m_owner == s_localPeer;

    public void Register<T>(string name, Action<long, T> handler) => _rpcs[name] = args => handler((long)args[0], (T)args[1]);

    // On the owner the handler runs here; elsewhere the call would go to the owner over the network.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (IsOwner() && _rpcs.TryGetValue(method, out Action<object[]> handler))
        {
            handler(parameters.Prepend(s_localPeer).ToArray());
        }
    }
}
