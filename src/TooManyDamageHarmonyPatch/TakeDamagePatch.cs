/*
 * Harmony prefix that rewrites the damage argument of HealthHandler.TakeDamage before the original
 * method runs. It leaves untouched any hit that is non-finite or non-positive, and any hit on a
 * dead, invulnerable, young or already immune unit. Other hits go through CustomPatch, which
 * scales and then clamps or zeroes them. When the result stays positive, a coroutine opens an
 * immunity window one frame later.
 */
#nullable enable
using HarmonyLib;
using UnityEngine;
using System.Collections;
using System.Reflection;
namespace TooManyDamageHarmonyPatch;
[HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.TakeDamage))]
public class TakeDamagePatch {
    /// <summary>
    /// Setting this to false makes Prefix return at once, so damage passes unchanged.
    /// </summary>
    public static bool enablePatch = true;
    private static void Prefix(HealthHandler __instance, ref float damage, Landfall.TABS.Unit damager, DamageType damageType) {
        if(float.IsNaN(damage) || float.IsInfinity(damage) || damage <= 0f || !enablePatch)
            return;
        // Both fields are read by name through reflection. If data is not found, the hit passes
        // unchanged, and if isInvulnerable is not found it counts as false.
        FieldInfo? dataField = typeof(HealthHandler).GetField("data", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        DataHandler? dataHandler = dataField?.GetValue(__instance) as DataHandler;
        FieldInfo? invulnerableField = typeof(HealthHandler).GetField("isInvulnerable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        bool isInvulnerable = (invulnerableField?.GetValue(__instance) as bool?) ?? false;
        if(dataHandler == null || dataHandler.Dead || isInvulnerable)
            return;
        // A hit is adjusted only when the unit's lifeTime is at least 0.3, it has no immunity
        // running and its health is positive.
        if(dataHandler.lifeTime >= 0.3f && dataHandler.immunityForSeconds <= 0f && dataHandler.health > 0f) {
            CustomPatch(dataHandler, ref damage, damager, damageType);
            if(damage > 0f && TooManyDamage.Loader.DamageWindow.Value > 0f) {
                __instance.StartCoroutine(ApplyImmunity(dataHandler));
            }
        }
    }
    public static void CustomPatch(DataHandler dataHandler, ref float damage, Landfall.TABS.Unit damager, DamageType damageType) {
        bool calibrateEnable = TooManyDamage.Loader.DamageCalibrateEnable.Value;
        float calibrateStartAt = TooManyDamage.Loader.DamageCalibrateStartAt.Value;
        float calibratePercentage = TooManyDamage.Loader.DamageCalibratePercentage.Value;
        float minDamage = TooManyDamage.Loader.MinTotalDamage.Value;
        float maxDamage = TooManyDamage.Loader.MaxTotalDamage.Value;
        bool ignoreOutside = TooManyDamage.Loader.IgnoreOutsideCap.Value;
        // The comparison is strict, and the percentage is clamped to 0..1 before use.
        if(calibrateEnable && damage > calibrateStartAt)
            damage = damage * Mathf.Clamp01(calibratePercentage);
        if(ignoreOutside) {
            if(damage < minDamage || damage > maxDamage) {
                // A zero is passed on instead of the hit being skipped, so the original TakeDamage
                // still runs with no damage.
                damage = 0f;
                return;
            }
            return;
        }
        damage = Mathf.Clamp(damage, minDamage, maxDamage);
    }
    private static IEnumerator ApplyImmunity(DataHandler dataHandler) {
        // Yielding null delays the write by one frame, so the original TakeDamage for this hit
        // runs before immunity is set.
        yield return null;
        // The unit may have died or lost its health during that frame, so the check is repeated.
        if(dataHandler != null && !dataHandler.Dead && dataHandler.health > 0f) {
            dataHandler.immunityForSeconds = TooManyDamage.Loader.DamageWindow.Value;
        }
    }
}
