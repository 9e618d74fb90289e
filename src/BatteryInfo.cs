/*
 * Holds a named battery: an ordered list of stages, a description and a flag marking standard
 * batteries. It converts to and from a JSON object whose "Stages" array is read and written by
 * each stage itself. The name is trimmed both when loading and when saving. Clone copies through
 * that JSON form, so every stage is copied deeply, and it can also turn shared assessment stages
 * into local ones.
 */
using System.Collections.Generic;
using BGC.Jobs;
using LightJson;
using System;
using BGC.Scripting;
using BGC.MathU;
using BGC.Progression;
using BGC.Mobile.Jobs;
using BGC.Mobile.Analytics;
using BGC.Mobile.Analytics.Messages;
using UnityEngine;

public class BatteryInfo
{

    public readonly List<BatteryStageInfo> batteryStages = new List<BatteryStageInfo>();
    public string Name { get; private set; }
    public string Description { get; set; }
    public bool Standard { get; set; }

    public string filePath;

    public BatteryInfo(string name, string description="", bool standard=false) {
        Name = name;
        Description = description;
        Standard = standard;
    }

    /// <summary>
    /// Stages keep their array order. Standard is never read from JSON and always comes from the
    /// caller.
    /// </summary>
    public BatteryInfo(JsonObject jsonBattery, bool standard) {
        Name = jsonBattery["Name"].AsString.Trim();
        Description = jsonBattery["Description"];
        foreach(JsonObject jsonStage in jsonBattery["Stages"].AsJsonArray) {
            batteryStages.Add(BatteryStageInfo.Parse(jsonStage));
        }
        Standard = standard;
    }

    public int GetStageCount () {
        return batteryStages.Count;
    }

    public JsonObject Serialize() {
        JsonArray jsonStages = new JsonArray();
        foreach(BatteryStageInfo stage in batteryStages) {
            jsonStages.Add(stage.Serialize());
        }

        JsonObject retVal = new JsonObject();
        retVal.Add("Name",this.Name.Trim());
        retVal.Add("Description",this.Description);
        retVal.Add("Stages",jsonStages);

        return retVal;
    }

    /// <summary>
    /// This will serialize all of the current stages and parse them back into a new battery with the new name,
    /// so each stage inside the battery is copied as well.
    /// With forceLocal, shared assessment stages are replaced by local stages holding a clone of the assessment.
    /// </summary>
    public BatteryInfo Clone(string newName, bool forceLocal=false)
    {
        JsonObject cloneTarget = Serialize();
        cloneTarget["Name"] = newName.Trim();

        // A clone is always built with Standard set to false, whatever the source battery had.
        BatteryInfo fullyRecursedBattery = new BatteryInfo(cloneTarget, false);
        
        if(forceLocal)
        {
            // This loop uses an index so a matching stage can be replaced in place. Each
            // replacement gets its own clone of the assessment, so editing the local copy never
            // reaches the shared one.
            for(int i = 0; i < fullyRecursedBattery.batteryStages.Count; i++)
            {
                if(fullyRecursedBattery.batteryStages[i] is SharedAssessmentStageInfo referenceStage)
                {
                    fullyRecursedBattery.batteryStages[i] = new LocalAssessmentStageInfo(referenceStage.Assessment.Clone());
                }
            }
        }

        return fullyRecursedBattery;
    }
}
