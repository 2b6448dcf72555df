/*
 * Registers seven configuration entries when the plugin starts, then applies every Harmony patch
 * found in this assembly. The entries are public static fields, so the patch classes read their
 * current values on every hit. Awake registers the configuration before patching, so the entries
 * exist before any patched method can read them. A failure in either step is caught and reported
 * through LogError, which prints whatever enableDebug is set to.
 */
#nullable enable
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;
namespace TooManyDamage;
[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
internal class Loader : BaseUnityPlugin {
    private const string PluginGUID = "SamRivers.TooManyDamage";
    private const string PluginName = "TooManyDamage";
    private const string PluginVersion = "1.0.0";
    /// <summary>
    /// Serves both as the Harmony instance id and as the prefix of every log line.
    /// </summary>
    public static String modName = "TooManyDamage";
    public static bool enableDebug = false;
    /// <summary>
    /// These stay null until RegisterConfig runs in Awake, so reading Value from a patch any
    /// earlier would throw.
    /// </summary>
    public static ConfigEntry<float> DamageWindow;
    public static ConfigEntry<bool> DamageCalibrateEnable;
    public static ConfigEntry<float> DamageCalibrateStartAt;
    public static ConfigEntry<float> DamageCalibratePercentage;
    public static ConfigEntry<float> MinTotalDamage;
    public static ConfigEntry<float> MaxTotalDamage;
    public static ConfigEntry<bool> IgnoreOutsideCap;
    /// <summary>
    /// An exception here is logged and not rethrown, so Awake still finishes normally.
    /// </summary>
    private void ApplyHarmony() {
        try {
            Harmony harmony = new(modName);
            harmony.PatchAll(Assembly.GetExecutingAssembly());
            Log("Harmony patched successfully!");
        } catch(Exception e) {
                LogError($"Harmony patch failed: {e}");
                LogWarning($"Please contact Sam Rivers or try reloading the game...");
        }
    }
    private void RegisterConfig() {
        // Its value in seconds is written to the unit's immunityForSeconds a frame after a
        // damaging hit, and a value of 0 or less skips that step.
        DamageWindow = Config.Bind(
            section: "Damage Settings",
            key: nameof(DamageWindow),
            defaultValue: 0.01f,
            description: "Damage interval. 0 disables it."
        );
        DamageCalibrateEnable = Config.Bind(
            section: "Damage Calibration",
            key: nameof(DamageCalibrateEnable),
            defaultValue: true,
            description: "Enable damage calibration."
        );
        // Only a hit strictly greater than this value is scaled: with the defaults, 500 becomes
        // 500 × 0.6 = 300, while a hit of exactly 300 is left as it is.
        DamageCalibrateStartAt = Config.Bind(
            section: "Damage Calibration",
            key: nameof(DamageCalibrateStartAt),
            defaultValue: 300f,
            description: "Damage calibration threshold."
        );
        // The patch clamps this value to 0..1 before multiplying, so a setting above 1 acts as 1
        // and a negative setting turns scaled hits into 0.
        DamageCalibratePercentage = Config.Bind(
            section: "Damage Calibration",
            key: nameof(DamageCalibratePercentage),
            defaultValue: 0.6f,
            description: "Retained damage percentage."
        );
        MinTotalDamage = Config.Bind(
            section: "Damage Limits",
            key: nameof(MinTotalDamage),
            defaultValue: 0f,
            description: "Minimum damage limit."
        );
        // Applied after calibration: with the defaults, 20000 is first scaled to 12000 and then
        // capped at 6000.
        MaxTotalDamage = Config.Bind(
            section: "Damage Limits",
            key: nameof(MaxTotalDamage),
            defaultValue: 6000f,
            description: "Maximum damage limit."
        );
        // When true, a hit below the minimum or above the maximum becomes 0 instead of being
        // clamped into range.
        IgnoreOutsideCap = Config.Bind(
            section: "Damage Limits",
            key: nameof(IgnoreOutsideCap),
            defaultValue: false,
            description: "Ignore damage outside limits instead of clamping."
        );
    }
    private void Awake() {
        try {
            // Registration must come first, because patched methods read these entries as soon as
            // they are active.
            RegisterConfig();
            ApplyHarmony();
        } catch(Exception e) {
            LogError($"Fatal error, mod loading failed: {e}");
            LogWarning($"Please contact Sam Rivers or try reloading the game...");
        }
    }
    /// <summary>
    /// Log and LogWarning print only when enableDebug is true, which starts false. LogError
    /// always prints, so that a failed load is seen.
    /// </summary>
    public static void Log(String message) {
        if(enableDebug) Debug.Log($"[{modName}] [Log] : {message}");
    }
    public static void LogWarning(String message) {
        if(enableDebug) Debug.LogWarning($"[{modName}] [Warn] : {message}");
    }
    public static void LogError(String message) {
        Debug.LogError($"[{modName}] [Error] : {message}");
    }
}
