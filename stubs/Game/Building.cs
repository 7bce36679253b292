// Stand-in for the host game's building pieces: removal through the hammer, structure repair and
// destruction, and dropping a piece's resources.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public bool m_canBeRemoved = true;
    public string m_name = "";
    public string m_description = "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanBeRemoved() => m_canBeRemoved;

    // The resources the piece cost fall to the ground, which the game's log tells.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropResources(HitData hitData)
    {
        Debug.Log($"{name} drops its resources.");
    }
}

public class WearNTear : MonoBehaviour
{
    private ZNetView _nview;

    private void Awake()
    {
        _nview = GetComponent<ZNetView>();
        _nview.Register<bool>("RPC_Remove", RPC_Remove);
    }

    // Structure damage is not modelled here, so a repair has nothing to restore.
    public bool Repair() => true;

    public void Remove(bool blockDrop = false) => _nview.InvokeRPC("RPC_Remove", blockDrop);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Remove(long sender, bool blockDrop)
    {
        Destroy(null, blockDrop);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Destroy(HitData hitData, bool blockDrop)
    {
        Piece piece = GetComponent<Piece>();
        if (!blockDrop && piece != null)
        {
            piece.DropResources(hitData);
        }

        ZNetScene.instance.Destroy(gameObject);
    }
}

public class Destructible : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Destroy(HitData hit)
    {
        ZNetScene.instance.Destroy(gameObject);
    }
}
