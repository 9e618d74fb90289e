using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

[Collection("engine")]
public class ScratchX
{
    [Fact]
    public void Sweep()
    {
        string folder = Path.Combine(Path.GetTempPath(), "scratchx-" + Guid.NewGuid().ToString("N"));
        PlayerLoop.Reset();
        PlayerLoop.PersistentDataPath = folder;
        List<string> errors = new List<string>();
        PlayerLoop.LogReceived += (l, m) => { if (l == LogLevel.Exception || l == LogLevel.Error) errors.Add(m); };
        AppScene scene = AppScene.Build();
        scene.RunFrames(1);
        void Do(string c) { string r = SceneConsole.Execute(scene, c); Assert.Null(r); scene.RunFrames(1); }
        Do("type UserName tester"); Do("click Continue"); Do("click Assessments"); Do("click New Assessment");
        Dropdown stimuli = SceneConsole.Find<Dropdown>(scene, "Stimuli");
        foreach (string option in stimuli.options.Select(x => x.text).ToList()) { Do("select Stimuli " + option); Do("click Add Stimuli"); }
        Do("click Stimuli");
        Dropdown pick = SceneConsole.Find<Dropdown>(scene, "Stimulus");
        int total = 0;
        foreach (string tab in new[] { "stim", "Transforms", "Algorithm", "General" })
        {
            int count = tab == "stim" ? pick.options.Count : 1;
            for (int s = 0; s < count; s++)
            {
                if (tab == "stim") { Do("select Stimulus " + pick.options[s].text); } else { Do("click " + tab); if (tab == "Transforms") Do("click Add Transforms"); }
                // visit every dropdown option, breadth by repeated scan
                for (int pass = 0; pass < 200; pass++)
                {
                    var all = AllDropdowns(scene.Root.transform).Where(d => d.name != "Stimulus").ToList();
                    bool changed = false;
                    foreach (Dropdown d in all)
                    {
                        if (d.options.Count > 1 && d.value < d.options.Count - 1 && !visited.Contains(Key(d)))
                        {
                            visited.Add(Key(d));
                            d.value = d.value + 1; scene.RunFrames(1); total++; changed = true; break;
                        }
                    }
                    if (!changed) break;
                }
                Assert.Empty(errors);
            }
        }
        Console.WriteLine("changes: " + total);
        var a = UnityEngine.Object.FindObjectOfType<AssessmentSettingsUI>().GetCurrentAssessment();
        string json = a.Serialize().ToString();
        Assert.Equal(json, a.Clone().Serialize().ToString());
        Console.WriteLine(json.Length);
        Assert.Empty(errors);
    }
    static HashSet<string> visited = new HashSet<string>();
    static string Key(Dropdown d) { string p = ""; for (Transform t = d.transform; t != null; t = t.parent) p = t.name + "/" + p; return p + d.value; }
    static IEnumerable<Dropdown> AllDropdowns(Transform t)
    {
        if (!t.gameObject.activeSelf) yield break;
        if (t.GetComponent<Dropdown>() is Dropdown d) yield return d;
        foreach (Transform c in t) foreach (var x in AllDropdowns(c)) yield return x;
    }
}
