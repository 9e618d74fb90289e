using System;
using BGC.UI.Panels;

namespace Cognitive.DogsAndMonkeys
{
    /// <summary>
    /// Dogs and monkeys game, optionally ending on the score.
    /// </summary>
    public class DogsAndMonkeysEngine : ModePanel
    {
        public void PrepareAssessment(bool showScore)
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
