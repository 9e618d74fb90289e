using System;
using BGC.UI.Panels;

namespace Cognitive.MatrixReasoning
{
    /// <summary>
    /// Matrix reasoning game in one of three forms (0 to 2).
    /// </summary>
    public class MatrixReasoningEngine : ModePanel
    {
        public void PrepareMRAssessment(bool showTutorial, bool showScore, int formNumber)
        {
            throw new NotImplementedException("waits for: task engines");
        }

        public override void FocusAcquired()
        {
        }

        public override void FocusLost()
        {
        }
    }
}
