// Stand-in for the game's unit types: only what the plug-in's patch touches.
using System.Runtime.CompilerServices;
using UnityEngine;
namespace Landfall.TABS {
    public class Unit { }
}
public enum DamageType { }
public class DataHandler {
    public bool Dead;
    public float lifeTime, immunityForSeconds, health;
}
public class HealthHandler : MonoBehaviour {
    public DataHandler data = new();
    public bool isInvulnerable;
    // Not inlined, so that a caller always goes through the patched method.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(float damage, Landfall.TABS.Unit damager, DamageType damageType) {
        if(data.Dead || isInvulnerable || data.immunityForSeconds > 0f) return;
        data.health -= damage;
        if(data.health <= 0f) data.Dead = true;
    }
}
