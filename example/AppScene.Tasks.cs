using System;
using System.Collections.Generic;
using System.Reflection;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using Cognitive.DogsAndMonkeys;
using Cognitive.MatrixReasoning;
using Stimuli;
using UI.Dialogs;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Example
{
    public partial class AppScene
    {
        /// <summary>The task engines and the games' panels.</summary>
        private void BuildTasks()
        {
            BuildQAAQ();
            BuildSpatialRelease();
            BuildDichoticSentences();
            Panel<QCCQTaskEngine>("QCCQTask", "qccqTaskEngine");
            Panel<SwipeTaskEngine>("REABXTask", "_REABXTaskEngine");
            Panel<MatrixReasoningEngine>("MatrixReasoning", "matrixReasoningEngine");
            Panel<DogsAndMonkeysEngine>("DogsAndMonkeys", "dogsAndMonkeysEngine");
        }

        /// <summary>Only what Start dereferences; the task engines' issue adds the rest.</summary>
        private void BuildQAAQ()
        {
            Transform t = Panel<QAAQTaskEngine>("QAAQTask", "qaaqTaskEngine");
            Wire(t.GetComponent<QAAQTaskEngine>(),
                ("alt1Button", TaskButton(t, "Alt1")),
                ("alt2Button", TaskButton(t, "Alt2")),
                ("alt1FunButton", TaskButton(t, "Alt1Fun")),
                ("alt2FunButton", TaskButton(t, "Alt2Fun")),
                ("quitButton", Button(t, "Quit")));
        }

        private void BuildSpatialRelease()
        {
            Transform t = Panel<SpatialReleaseEngine>("SRTask", "spatialReleaseTaskEngine");
            SpatialReleaseEngine engine = t.GetComponent<SpatialReleaseEngine>();
            foreach (string color in new[] { "blueButtons", "redButtons", "whiteButtons", "greenButtons" })
            {
                object buttons = Activator.CreateInstance(FindField(engine.GetType(), color).FieldType);
                Wire(buttons, ("buttons", new Button[0]));
                Wire(engine, (color, buttons));
            }
            Wire(engine, ("goButton", Button(t, "Go")), ("quitButton", Button(t, "Quit")));
        }

        private void BuildDichoticSentences()
        {
            Transform t = Panel<DichoticSentencesTaskEngine>("DSITask", "dichoticSentencesEngine");
            Wire(t.GetComponent<DichoticSentencesTaskEngine>(), ("taskButtons", new Button[0]), ("quitButton", Button(t, "Quit")));
        }
    }
}
