namespace Cognitive.MatrixReasoning
{
    /// <summary>
    /// Matrix reasoning game in one of three forms (0 to 2).
    /// </summary>
    public class MatrixReasoningEngine : GamePanel
    {
        public void PrepareMRAssessment(bool showTutorial, bool showScore, int formNumber)
        {
            ShowPreparation($"Matrix Reasoning\nForm Number: {formNumber}\nTutorial: {Shown(showTutorial)}\nEnding Score: {Shown(showScore)}");
        }
    }
}
