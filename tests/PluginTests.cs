/*
 * Tests a damage-adjusting plug-in by loading it once against a prepared config file and then
 * landing hits through Host while changing its Loader config entries. The static constructor sets
 * up a fresh working folder, seeds one stored setting and records a hit before any test touches
 * the settings. The instance constructor then resets every setting, since xUnit builds a new
 * instance for each test and runs one class's tests one after another. Other helpers reach the
 * immunity window and the Harmony prefix directly.
 */
using System;
using System.IO;
using System.Reflection;
using TooManyDamage;
using TooManyDamageHarmonyPatch;
using UnityEngine;
using Xunit;

// One class: the tests share the plug-in's static settings, loaded once per run.
public class PluginTests {
    private const string CfgPath = "BepInEx/config/SamRivers.TooManyDamage.cfg";
    private static readonly float landedAtLoad;

    static PluginTests() {
        // A fresh temp folder as working directory means the relative BepInEx/config path the base
        // class builds finds only the file written next.
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(CfgPath, "[Damage Calibration]\nDamageCalibratePercentage = 0.5\n");
        Host.LoadPlugin();
        // Recorded here because the instance constructor later overwrites the loaded percentage of
        // 0.5 with 0.6.
        landedAtLoad = Land(1000f);
    }

    /// <summary>
    /// Restores the defaults each test expects, since earlier tests may have left Loader or
    /// TakeDamagePatch statics changed.
    /// </summary>
    public PluginTests() {
        Loader.DamageWindow.Value = 0.01f;
        Loader.DamageCalibrateEnable.Value = true;
        Loader.DamageCalibrateStartAt.Value = 300f;
        Loader.DamageCalibratePercentage.Value = 0.6f;
        Loader.MinTotalDamage.Value = 0f;
        Loader.MaxTotalDamage.Value = 6000f;
        Loader.IgnoreOutsideCap.Value = false;
        TakeDamagePatch.enablePatch = true;
    }

    private static float Land(float hit) => Host.Hit(Host.Spawn(), hit);

    [Fact]
    public void LoadKeepsStoredValueAndWritesAllKeys() {
        // A 1000 hit at 0.5 lands as 500. The file still reads 0.5 because setting a Value
        // afterwards never rewrites it, while Bind wrote every key with its value at load.
        Assert.Equal(500f, landedAtLoad);
        string cfg = File.ReadAllText(CfgPath);
        foreach(string line in new[] { "DamageWindow = 0.01", "DamageCalibrateEnable = True", "DamageCalibrateStartAt = 300",
            "DamageCalibratePercentage = 0.5", "MinTotalDamage = 0", "MaxTotalDamage = 6000", "IgnoreOutsideCap = False" })
            Assert.Contains(line + Environment.NewLine, cfg);
    }

    [Fact]
    public void Calibration() {
        // With StartAt 300 and percentage 0.6, a 1000 hit lands as 600 and a 300 hit is left as it
        // is. A percentage of 2 leaves 1000 unchanged.
        Assert.Equal(600f, Land(1000f));
        Assert.Equal(300f, Land(300f));
        Loader.DamageCalibratePercentage.Value = 2f;
        Assert.Equal(1000f, Land(1000f));
        Loader.DamageCalibratePercentage.Value = 0.6f;
        Loader.DamageCalibrateEnable.Value = false;
        Assert.Equal(1000f, Land(1000f));
    }

    [Fact]
    public void Limits() {
        Loader.MinTotalDamage.Value = 50f;
        Loader.MaxTotalDamage.Value = 1000f;
        // Min 50 raises a 10 hit to 50 and max 1000 cuts 8000 to 1000. With IgnoreOutsideCap, both
        // out-of-range hits land as 0, while 100 is untouched.
        Assert.Equal(50f, Land(10f));
        Assert.Equal(1000f, Land(8000f));
        Loader.IgnoreOutsideCap.Value = true;
        Assert.Equal(0f, Land(10f));
        Assert.Equal(0f, Land(8000f));
        Assert.Equal(100f, Land(100f));
    }

    // Starts from an immunity run below 0, as after frames with no window open.
    private static float WindowAfter(HealthHandler unit, float hit) {
        // Starting at -1 shows the hit leaves immunity alone within its own frame, and only
        // NextFrame sets the window.
        unit.data.immunityForSeconds = -1f;
        Host.Hit(unit, hit);
        Assert.Equal(-1f, unit.data.immunityForSeconds);
        MonoBehaviour.NextFrame();
        return unit.data.immunityForSeconds;
    }

    [Fact]
    public void DamageWindow() {
        Assert.Equal(0.01f, WindowAfter(Host.Spawn(), 100f));
        HealthHandler dying = Host.Spawn();
        dying.data.health = 50f;
        // A 100 hit on 50 health, a max total of 0 and a window of 0 each leave immunity at -1.
        Assert.Equal(-1f, WindowAfter(dying, 100f));
        Loader.MaxTotalDamage.Value = 0f;
        Assert.Equal(-1f, WindowAfter(Host.Spawn(), 100f));
        Loader.MaxTotalDamage.Value = 6000f;
        Loader.DamageWindow.Value = 0f;
        Assert.Equal(-1f, WindowAfter(Host.Spawn(), 100f));
    }

    // Calls the prefix as Harmony does, so that a hit the game then ignores can still be read back.
    private static float Prefixed(HealthHandler unit, float hit) {
        // Reflection copies the ref damage argument back into args[1], so the changed value can be
        // read after Invoke.
        object[] args = { unit, hit, null!, default(DamageType) };
        typeof(TakeDamagePatch).GetMethod("Prefix", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, args);
        return (float)args[1];
    }

    [Fact]
    public void PassThrough() {
        Loader.MinTotalDamage.Value = 1f;
        // Even with a minimum of 1, infinite, zero and negative hits pass through unchanged, as
        // does a 1000 hit on a unit in any of the listed states.
        Assert.Equal(float.PositiveInfinity, Prefixed(Host.Spawn(), float.PositiveInfinity));
        Assert.Equal(0f, Prefixed(Host.Spawn(), 0f));
        Assert.Equal(-5f, Prefixed(Host.Spawn(), -5f));
        foreach(Action<HealthHandler> state in new Action<HealthHandler>[] { u => u.data.Dead = true, u => u.isInvulnerable = true,
            u => u.data.immunityForSeconds = 1f, u => u.data.lifeTime = 0.2f, u => u.data.health = 0f }) {
            HealthHandler unit = Host.Spawn();
            state(unit);
            Assert.Equal(1000f, Prefixed(unit, 1000f));
        }
    }

    [Fact]
    public void DisabledPatchLeavesHits() {
        TakeDamagePatch.enablePatch = false;
        Assert.Equal(1000f, Land(1000f));
    }

    [Fact]
    public void CustomPatchAppliesSettings() {
        Loader.MaxTotalDamage.Value = 400f;
        float damage = 1000f;
        TakeDamagePatch.CustomPatch(new DataHandler(), ref damage, null!, default);
        Assert.Equal(400f, damage);
    }

    [Fact]
    public void LogsInDebugAndErrorsAlways() {
        TextWriter console = Console.Out;
        StringWriter output = new();
        Console.SetOut(output);
        foreach(bool debug in new[] { false, true }) {
            Loader.enableDebug = debug;
            Loader.Log("a");
            Loader.LogWarning("b");
            Loader.LogError("c");
        }
        Loader.enableDebug = false;
        Console.SetOut(console);
        // With debug off, only the error is printed. With debug on, all three lines are printed.
        // Console and enableDebug are restored first, so a failed assertion cannot leak them into
        // other tests.
        Assert.Equal("[TooManyDamage] [Error] : c|[TooManyDamage] [Log] : a|[TooManyDamage] [Warn] : b|[TooManyDamage] [Error] : c|", output.ToString().Replace(Environment.NewLine, "|"));
    }
}
