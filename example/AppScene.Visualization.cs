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
        private void BuildVisualization()
        {
            Panel<VisualizationPanelUI>("Visualization", "visualizationPanelUI");
        }
    }
}
