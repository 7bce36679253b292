// Stand-in for the host game's characters and players: health, hits through the damage RPC, death,
// and the hammer's piece removal. Not the game; only what the mod and its host call.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct DamageTypes
{
    public float m_blunt;
}

public class HitData
{
    public DamageTypes m_damage;
    public ZDOID m_attacker;

    /// <summary>
    /// Only blunt damage counts in this stub, while the game's HitData totals every damage type it
    /// carries.
    /// </summary>
    public float GetTotalDamage() => m_damage.m_blunt;
}

public class BaseAI : MonoBehaviour
{
}

public class Character : MonoBehaviour
{
    public string m_name = "";
    public float m_health = 10f;

    protected ZNetView m_nview;
    private float _health;
    private float _maxHealth;
    private bool _dead;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        _maxHealth = _health = m_health;
        m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    public ZDOID GetZDOID() => m_nview.GetZDO().m_uid;

    public void Damage(HitData hit) => m_nview.InvokeRPC("RPC_Damage", hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit)
    {
        if (!_dead)
        {
            SetHealth(GetHealth() - hit.GetTotalDamage());
        }
    }

    public float GetHealth() => _health;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetHealth(float health)
    {
        _health = Mathf.Max(0f, Mathf.Min(health, _maxHealth));
        _dead |= _health <= 0f;
    }

    public float GetMaxHealth() => _maxHealth;

    public void SetMaxHealth(float health) => _maxHealth = health;

    public bool IsDead() => _dead;
}

public class Player : Character
{
    public static Player m_localPlayer;

    public static List<Player> GetAllPlayers() => FindObjectsByType<Player>(FindObjectsSortMode.None).ToList();

    public string GetPlayerName() => m_name;

    // The hammer takes the piece it is aimed at, here the nearest, through its remove RPC.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool RemovePiece()
    {
        WearNTear target = FindObjectsByType<WearNTear>(FindObjectsSortMode.None)
            .OrderBy(piece => (piece.transform.position - transform.position).sqrMagnitude)
            .FirstOrDefault(piece => piece.GetComponent<Piece>() != null);
        if (target == null || !target.GetComponent<Piece>().CanBeRemoved())
        {
            return false;
        }

        target.Remove();
        return true;
    }
}
