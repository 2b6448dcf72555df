// Stand-in for Unity's UnityEngine: only the members that the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine;
public class MonoBehaviour {
    private static List<IEnumerator> waiting = new();
    // Runs the routine at once up to its first yield; the rest waits for NextFrame.
    public void StartCoroutine(IEnumerator routine) {
        if(routine.MoveNext()) waiting.Add(routine);
    }
    // The host calls this once a frame: every waiting routine resumes.
    public static void NextFrame() {
        IEnumerator[] resumed = waiting.ToArray();
        waiting.Clear();
        foreach(IEnumerator routine in resumed)
            if(routine.MoveNext()) waiting.Add(routine);
    }
}
public static class Debug {
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.WriteLine(message);
}
public static class Mathf {
    public static float Clamp01(float value) => Clamp(value, 0f, 1f);
    public static float Clamp(float value, float min, float max) {
        if(value < min) return min;
        if(value > max) return max;
        return value;
    }
}
