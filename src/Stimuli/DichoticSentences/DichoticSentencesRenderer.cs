/*
 * Builds each dichotic trial by picking an ordered pair of different sentences from six, one for
 * track A and one for track B. Each sentence goes through its track's transforms and the two are
 * summed into one stream. Pairs come from a self-refilling randomized bag. A pair is rejected when
 * it repeats the previous trial's sentence on the same track, and rejected pairs go back into the
 * bag. The last chosen pair is kept so responses can be checked against both sentences.
 */
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.DataStructures.Generic;

namespace Stimuli.DichoticSentences {
    public class DichoticSentencesRenderer : SoundBase {
        /// <summary>
        /// Holds the 30 ordered pairs (6 × 5, no pair with the same sentence twice) of sentence
        /// indices 0–5.
        /// </summary>
        private readonly DepletableBag<(int, int)> trialCollection;
        
        DichoticSentencesStimulus Stimulus => stimBase as DichoticSentencesStimulus;

        public DichoticSentencesRenderer(DichoticSentencesStimulus stimulus) : base(stimulus) {
            trialCollection = new DepletableBag<(int, int)>(Randomizer);
            for (int i = 0; i < 6; i++) {
                for (int j = 0; j < 6; j++) {
                    if (i == j) {
                        continue;
                    }
                    trialCollection.Add((i, j));
                }
            }
            // With auto-refill on, the bag restocks itself after all 30 pairs are used.
            trialCollection.AutoRefill = true;
        }

        /// <summary>
        /// Starts at (-1, -1), which matches no real index, so the very first draw is never
        /// rejected.
        /// </summary>
        private (int, int) lastTrial = (-1, -1);
        /// <summary>
        /// Reused scratch list for pairs that were drawn but put back into the bag.
        /// </summary>
        private readonly List<(int, int)> rejects = new List<(int, int)>();
        
        /// <summary>
        /// Passes only when the responses hold both sentences of the last built trial, in any
        /// order; extra responses don't cause a failure.
        /// </summary>
        public bool VerifyTargets(IEnumerable<int> responses) {
            return responses.Contains(lastTrial.Item1) && responses.Contains(lastTrial.Item2);
        }

        /// <summary>
        /// Yields the track A sentence, then the track B sentence, of the last built trial.
        /// </summary>
        public IEnumerable<int> GetTargets() {
            yield return lastTrial.Item1;
            yield return lastTrial.Item2;
        }

        protected override IBGCStream BuildBuffer(bool target, int index) {
            // Clears leftovers so that only this call's rejects are replenished.
            rejects.Clear();
            
            // get the next trial
            (int, int) nextTrial = trialCollection.PopNext();
            // Redraws while the pair shares track A's or track B's sentence with the last trial.
            // Example: last (2,4); (2,5) rejected, (3,4) rejected, (1,0) accepted. When the bag
            // reports none left, the current draw is kept even if it repeats.
            while (trialCollection.Count > 0 && 
                   (nextTrial.Item1 == lastTrial.Item1 || 
                    nextTrial.Item2 == lastTrial.Item2)) {
                rejects.Add(nextTrial);
                nextTrial = trialCollection.PopNext();
            }
            lastTrial = nextTrial;
            
            // assign for the next trial
            if (rejects.Count > 0) {
                foreach (var badValue in rejects) {
                    trialCollection.ReplenishValue(badValue);
                }
                rejects.Clear();
            }
            
            // now actually create the audio
            var trackA = Stimulus.TrackAProperties.ApplyTransforms(DichoticSentencesLibrary.GetSentenceTrack(nextTrial.Item1), target);
            // StreamAdder mixes the two tracks, and each track's transforms decide how its
            // sentence is placed in the output.
            var trackB = Stimulus.TrackBProperties.ApplyTransforms(DichoticSentencesLibrary.GetSentenceTrack(nextTrial.Item2), target);
            return new StreamAdder(trackA, trackB);
        }
        
        
    }
}
