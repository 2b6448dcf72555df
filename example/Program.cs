// Plays the host: loads the plug-in as the mod loader does, then deals each argument as a hit.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
Host.LoadPlugin();
HealthHandler unit = Host.Spawn();
foreach(string arg in args) {
    float hit = float.Parse(arg);
    float landed = Host.Hit(unit, hit);
    Console.WriteLine($"hit {hit}: landed {landed}, health {unit.data.health}");
    Host.NextFrame(unit);
}

public static class Host {
    // As the mod loader: create the [BepInPlugin] class and call its Awake once.
    public static void LoadPlugin() {
        Type plugin = Assembly.Load("TooManyDamage").GetTypes().Single(t => t.IsDefined(typeof(BepInPlugin)));
        object loader = Activator.CreateInstance(plugin, nonPublic: true);
        plugin.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loader, null);
    }
    // As the game: one unit, alive for a second.
    public static HealthHandler Spawn() => new() { data = new() { health = 10000f, lifeTime = 1f } };
    public static float Hit(HealthHandler unit, float damage) {
        float before = unit.data.health;
        unit.TakeDamage(damage, null, default);
        return before - unit.data.health;
    }
    // One frame of 0.02 s.
    public static void NextFrame(HealthHandler unit) {
        MonoBehaviour.NextFrame();
        unit.data.lifeTime += 0.02f;
        unit.data.immunityForSeconds -= 0.02f;
    }
}
