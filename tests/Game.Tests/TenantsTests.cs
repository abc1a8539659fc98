using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

public class TenantsTests
{
    readonly ITestOutputHelper o;
    public TenantsTests(ITestOutputHelper o) { this.o = o; }

    [Fact]
    public void Scratch()
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        Engine.Reset();
        string data = Path.Combine(Path.GetTempPath(), "game-tests-tn-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
        Scenes.Register(); Scenes.Start(); Scenes.Run(5f);
        UnityEngine.Object.FindObjectOfType<MainMenuWindow>().NewGame(0);
        Scenes.Run(1f); Input.TapKey(KeyCode.Space); Scenes.Run(8f);
        o.WriteLine(SceneManager.GetActiveScene().name + " " + sw.ElapsedMilliseconds);
        foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null))
            o.WriteLine(go.name + " tag=" + go.tag + " " + string.Join(",", go.GetComponents<Component>().Select(c => c.GetType().Name)));
        o.WriteLine("paused " + TimeManager.instance.paused + " ts " + Time.timeScale + " cam " + (Camera.main != null));
    }
}
