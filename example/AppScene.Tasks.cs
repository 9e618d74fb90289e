using System;
using BGC.Audio;
using Cognitive.DogsAndMonkeys;
using Cognitive.MatrixReasoning;
using Stimuli.PreBuiltNoise;
using Stimuli.SpatialRelease;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public partial class AppScene
    {
        /// <summary>The player the task engines play their trials on (the background noise has its own).</summary>
        public BGCClipPlayer ClipPlayer { get; private set; }

        /// <summary>The task engines and the games' panels.</summary>
        private void BuildTasks()
        {
            ClipPlayer = Add<BGCClipPlayer>(panels.parent, "ClipPlayer");
            ContinuousClipPlayer continuous = Add<ContinuousClipPlayer>(panels.parent, "ContinuousClipPlayer");
            Wire(continuous, ("clipPlayer", continuous.gameObject.AddComponent<BGCClipPlayer>()));

            BuildQAAQ();
            BuildSpatialRelease();
            BuildDichoticSentences();
            Panel<QCCQTaskEngine>("QCCQTask", "qccqTaskEngine");
            Panel<SwipeTaskEngine>("REABXTask", "_REABXTaskEngine");
            BuildGame<MatrixReasoningEngine>("MatrixReasoning", "matrixReasoningEngine");
            BuildGame<DogsAndMonkeysEngine>("DogsAndMonkeys", "dogsAndMonkeysEngine");
        }

        /// <summary>Cue, two alternatives and cue, in a classic and a cartoon set.</summary>
        private void BuildQAAQ()
        {
            Transform t = Panel<QAAQTaskEngine>("QAAQTask", "qaaqTaskEngine");
            QAAQTaskEngine engine = t.GetComponent<QAAQTaskEngine>();
            Wire(engine,
                ("clipPlayer", ClipPlayer),
                ("funBackground", Add<Image>(t, "CartoonBackground")),
                ("ParameterDisplay", Add<Text>(t, "Parameters")),
                ("quitButton", Button(t, "Quit")));
            foreach (string set in new[] { "", "Fun" })
            {
                GameObject container = Child(t, set == "" ? "Classic" : "Cartoon");
                Wire(engine,
                    (set == "" ? "classicTaskButtonContainer" : "funTaskButtonContainer", container),
                    ($"preCue{set}Button", TaskButton(container.transform, "Cue1")),
                    ($"alt1{set}Button", TaskButton(container.transform, "Alt1")),
                    ($"alt2{set}Button", TaskButton(container.transform, "Alt2")),
                    ($"postCue{set}Button", TaskButton(container.transform, "Cue2")));
            }
        }

        /// <summary>The CRM grid: a row of eight numbered buttons per colour.</summary>
        private void BuildSpatialRelease()
        {
            Transform t = Panel<SpatialReleaseEngine>("SRTask", "spatialReleaseTaskEngine");
            SpatialReleaseEngine engine = t.GetComponent<SpatialReleaseEngine>();
            foreach (SelectionColor color in new[] { SelectionColor.Blue, SelectionColor.Red, SelectionColor.White, SelectionColor.Green })
            {
                Button[] row = new Button[(int)SelectionNumber.MAX];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = Button(t, $"{color} {i + 1}");
                }
                string field = color.ToString().ToLowerInvariant() + "Buttons";
                object buttons = Activator.CreateInstance(FindField(engine.GetType(), field).FieldType);
                Wire(buttons, ("buttons", row));
                Wire(engine, (field, buttons));
            }
            Wire(engine,
                ("clipPlayer", ClipPlayer),
                ("parameterDisplay", Add<Text>(t, "Parameters")),
                ("feedbackText", Add<Text>(t, "Feedback")),
                ("goButton", Button(t, "Go")),
                ("quitButton", Button(t, "Quit")));
        }

        /// <summary>One button per sentence of the set.</summary>
        private void BuildDichoticSentences()
        {
            Transform t = Panel<DichoticSentencesTaskEngine>("DSITask", "dichoticSentencesEngine");
            Button[] sentences = new Button[6];
            for (int i = 0; i < sentences.Length; i++)
            {
                sentences[i] = Button(t, $"Sentence {i + 1}");
            }
            Wire(t.GetComponent<DichoticSentencesTaskEngine>(),
                ("clipPlayer", ClipPlayer),
                ("ParameterDisplay", Add<Text>(t, "Parameters")),
                ("feedbackText", Add<Text>(t, "Feedback")),
                ("taskButtons", sentences),
                ("quitButton", Button(t, "Quit")));
        }

        private void BuildGame<T>(string name, string menuField) where T : Cognitive.GamePanel
        {
            Transform t = Panel<T>(name, menuField);
            Wire(t.GetComponent<T>(),
                ("settingsText", Add<Text>(t, "Settings")),
                ("doneButton", Button(t, "Done")),
                ("quitButton", Button(t, "Quit")));
        }
    }
}
