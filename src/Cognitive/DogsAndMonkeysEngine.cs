namespace Cognitive.DogsAndMonkeys
{
    /// <summary>
    /// Dogs and monkeys game, optionally ending on the score.
    /// </summary>
    public class DogsAndMonkeysEngine : GamePanel
    {
        public void PrepareAssessment(bool showScore)
        {
            ShowPreparation($"Dogs and Monkeys\nEnding Score: {Shown(showScore)}");
        }
    }
}
