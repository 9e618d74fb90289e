/*
 * Builds one interval of a multi-burst stimulus as a sequence of chords. It first decides, in an
 * integer tone mask of chords by tones, which tones each chord plays, then renders the chords and
 * concatenates them. The assessment build (target, index 0) composes targets and, depending on
 * interval mirroring, stores its mask as a template and signals a static event. The other
 * intervals block on that event and copy the template instead of drawing their own. Maskers are
 * spread across frequency partitions: MarkTone reserves the coherence and decoherence regions, and
 * SelectRandomTone draws free slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BGC.Audio;
using BGC.Audio.Filters;
using UnityEngine;

namespace Stimuli.MultiBurst
{
    public class MultiBurstRenderer : SoundBase
    {
        /// <summary>
        /// Cell values in the tone mask: a free slot, a target to render, a masker to render, and a
        /// slot reserved by coherence or decoherence that stays silent.
        /// </summary>
        public const int TONE_FREE = 0;
        public const int TONE_RENDER_TARGET = 1;
        public const int TONE_RENDER_MASKER = 2;
        public const int TONE_BLOCKED = 3;
        /// <summary>
        /// Mask values from TONE_INDEX up point into the supplemental tone list, so a cell holding
        /// 6 plays carrierToneSupplemental[2].
        /// </summary>
        public const int TONE_INDEX = 4;

        private MultiBurstStim Stimulus => stimBase as MultiBurstStim;
        public MultiBurstRenderer(MultiBurstStim stimulus) : base(stimulus)
        {
        }

        /// <summary>
        /// Must run before each round of builds. It re-arms both events so waiting intervals block
        /// until the new assessment build has stored its template, and it drops the previous
        /// supplemental tones.
        /// </summary>
        public override void PrepareForBuilding()
        {
            targetBuilt.Reset();
            maskersBuilt.Reset();

            carrierToneSupplementalTemplate = null;
        }

        /// <summary>
        /// Static, so shared by every renderer instance. The assessment build sets each event once
        /// its template exists, and the other intervals wait on it.
        /// </summary>
        private static ManualResetEventSlim targetBuilt = new ManualResetEventSlim(false);
        private static ManualResetEventSlim maskersBuilt = new ManualResetEventSlim(false);

        /// <summary>
        /// Index 0 must be the target interval used for level assessment. It is the only build that
        /// writes the mirroring templates.
        /// </summary>
        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            if (!target && index == 0)
                throw new Exception("This stim expects target=true when index==0");

            bool assessmentMode = target && index == 0;

            int ChordCount = Stimulus.ChordCount.GetChordCount(target);
            // Convert durations and ICI from ms to samples
            int[] chordDuration = new int[ChordCount];
            // The last chord's gap stays 0, so no gap follows the final chord. At least one chord
            // is required, since index ChordCount - 1 is always written.
            int[] interChordInterval = new int[ChordCount];
            for (int i = 0; i < ChordCount - 1; i++)
            {
                // For example, a sampling rate of 44100 and a duration of 0.05 from the getter
                // give 2205 samples.
                chordDuration[i] = (int)Math.Round(Stimulus.SamplingRate * Stimulus.ChordDuration.GetChordDuration(target));
                interChordInterval[i] = (int)Math.Round(Stimulus.SamplingRate * Stimulus.InterChordInterval.GetInterChordInterval());
            }
            chordDuration[ChordCount - 1] = (int)Math.Round(Stimulus.SamplingRate * Stimulus.ChordDuration.GetChordDuration(target));


            int ToneCount = Stimulus.ToneComposition.GetDiscreteToneCount();
            int[,] toneMask = null;
            List<ComplexCarrierTone> carrierToneSupplemental = null;
            if (assessmentMode)
            {
                // We are building a stim that will be used for the assessment of required level
                // so any level regulation will do here.
                // Generate target tone mask
                toneMask = new int[ChordCount, ToneCount];
                // The assessment build always composes targets, whatever the mirroring mode,
                // because its mask is the source of every template.
                carrierToneSupplemental = Stimulus.TargetComposition.ComposeTargets(Stimulus.TargetToneCoherence, Stimulus.TargetProtectiveDecoherence, Stimulus.ToneComposition, toneMask);
            }
            else if (Stimulus.MaskerProperties.GetIntervalMirroring() == IntervalMirroring.None)
            {
                toneMask = new int[ChordCount, ToneCount];
                // Without mirroring, each interval draws on its own: target intervals compose
                // fresh targets, and non-target intervals start from an empty mask.
                if(target)
                    carrierToneSupplemental = Stimulus.TargetComposition.ComposeTargets(Stimulus.TargetToneCoherence, Stimulus.TargetProtectiveDecoherence, Stimulus.ToneComposition, toneMask);
            }

            // Under TargetExclusion, the other intervals reuse the assessment targets' layout.
            // Non-target intervals keep those cells silent but still count them as targets, so
            // they get the same masker count and avoid the same regions.
            if (Stimulus.MaskerProperties.GetIntervalMirroring() == IntervalMirroring.TargetExclusion)
            {
                if (assessmentMode)
                {
                    // Cloned before masker filling, so the template holds only the targets and
                    // their blocked surroundings.
                    toneMaskTemplate = toneMask.Clone() as int[,];
                    if (carrierToneSupplemental != null)
                        carrierToneSupplementalTemplate = new List<ComplexCarrierTone>(carrierToneSupplemental);

                    targetBuilt.Set();
                }
                else
                {
                    // Throws if the assessment build has not signalled within 5 seconds of
                    // waiting.
                    if (!targetBuilt.Wait(5000))
                        throw new Exception("Bailed out of wait after 5 seconds");
                    toneMask = (int[,])toneMaskTemplate.Clone();
                    if (target && carrierToneSupplementalTemplate != null)
                        carrierToneSupplemental = new List<ComplexCarrierTone>(carrierToneSupplementalTemplate);
                }
            }

            // The less-than test relies on MaskerSelection coming after None and TargetExclusion
            // in IntervalMirroring. Under MaskerSelection only the assessment build places
            // maskers, and the other intervals copy the finished mask.
            if (assessmentMode || Stimulus.MaskerProperties.GetIntervalMirroring() < IntervalMirroring.MaskerSelection)
            {
                // Fill in masker tones

                int[] partitions = Stimulus.MaskerProperties.GetMaskerDistribution().GetPartitions(toneMask.GetLength(1)).ToArray();
                // Partition values are exclusive upper tone bounds: partition i covers the tones
                // from the previous bound up to partitions[i]. With 30 tones and an even split
                // into three, the bounds are 10, 20 and 30.
                int[] maskersInPartition = new int[partitions.Length];

                for (int chord = 0; chord < toneMask.GetLength(0); chord++)
                {
                    // Get the number of masking tones there should be in the chord after accounting for the target
                    int chordMaskerNeeded = Stimulus.ChordToneCount.GetChordToneCount(target) - CountTargetTones(toneMask, chord);

                    // With that, we can figure out how many tones we want in each partition
                    int baseChordPartitionMaskerNeeded = chordMaskerNeeded / partitions.Length;
                    // But because integer division means we might have remainder, which we can also address
                    int extraChordMaskerNeeded = chordMaskerNeeded % partitions.Length;

                    // Now we loop through the tone range, letting each partition place any tones already in its boundaries
                    // Any difference from target count is recorded as either an overage or shortage
                    // Overages will take the full base number of tones. Shortages will not place that many, and will subtract from
                    // the extra needed tone pool
                    int currentBound = 0;
                    for (int i = 0; i < partitions.Length; i++)
                    {
                        // Maskers already in the partition were placed by MarkTone for an earlier
                        // chord whose coherence reaches into this one.
                        maskersInPartition[i] = CountMaskers(toneMask, chord, currentBound, partitions[i]);
                        // A partition already above its base takes no extra tone, so one extra
                        // leaves the pool. This can bring the pool to zero or below, and then no
                        // extras are placed.
                        if (maskersInPartition[i] > baseChordPartitionMaskerNeeded)
                        {
                            // Subtract from the number of tones we have available for the partitions
                            extraChordMaskerNeeded--;
                        }
                        currentBound = partitions[i];
                    }

                    // With the extra tones we still might need in partitions, we can now place it in each partition
                    currentBound = 0;
                    for (int i = 0; i < partitions.Length; i++)
                    {
                        // Each remaining partition gets an extra with probability equal to the
                        // pool size over the number of partitions left. For example, 7 maskers
                        // over 3 partitions give a base of 2 and a pool of 1. The chances are then
                        // 1/3, then 1/2, then certain if none was taken earlier.
                        int allowance = 0;
                        // If we still have extra tones (the remainder!) to place, we want to do so. But it shouldn't just all
                        // start at the bottom of the frequency range - the distribution will be too one-sided.
                        // We can place them randomly by calculating the odds each partition will get one
                        if (extraChordMaskerNeeded > 0 && maskersInPartition[i] <= baseChordPartitionMaskerNeeded && Randomizer.Next(0, partitions.Length - i) < extraChordMaskerNeeded)
                        {
                            extraChordMaskerNeeded--;
                            allowance = 1;
                        }

                        // Place tones enough to meet the target for the partition
                        int tonesToPlace = baseChordPartitionMaskerNeeded + allowance - maskersInPartition[i];
                        for (int j = 0; j < tonesToPlace; j++)
                        {
                            // The slot comes only from this partition's free cells, and MarkTone
                            // below is limited to the same bounds, so reservations never spill
                            // into a neighbouring partition.
                            int selectedTone = SelectRandomTone(Randomizer, toneMask, chord, currentBound, partitions[i]);
                            // A -1 from SelectRandomTone means the partition had no free slot.
                            // That tone is skipped, leaving the chord short of its masker count.
                            if (selectedTone != -1)
                                MarkTone(toneMask, chord, selectedTone, Stimulus.MaskerCoherence.GetMaskerTemporalCoherence(), Stimulus.MaskerDecoherence.GetDecoherencePattern(), Stimulus.MaskerDecoherence.GetTemporalDecoherence(), Stimulus.MaskerDecoherence.GetSpectralDecoherence(), TONE_RENDER_MASKER, currentBound, partitions[i]);
                        }

                        currentBound = partitions[i];
                    }
                }
            }


            if (Stimulus.MaskerProperties.GetIntervalMirroring() == IntervalMirroring.MaskerSelection)
            {
                // In this mode, we save the base target and masker tone mask to apply it to both
                // the target and non-target masker interval
                if (assessmentMode)
                {
                    // Cloned after masker filling, so the template carries targets and maskers
                    // alike.
                    toneMaskTemplate = toneMask.Clone() as int[,];
                    if (carrierToneSupplemental != null)
                        carrierToneSupplementalTemplate = new List<ComplexCarrierTone>(carrierToneSupplemental);

                    maskersBuilt.Set();
                }
                else
                {
                    if (!maskersBuilt.Wait(5000))
                        throw new Exception("Bailed out of wait after 5 seconds");

                    // Non-target intervals render only the masker cells of this copy. Both
                    // intervals share identical maskers, while only the target interval sounds the
                    // targets.
                    toneMask = (int[,])toneMaskTemplate.Clone();
                    if (target && carrierToneSupplementalTemplate != null)
                        carrierToneSupplemental = new List<ComplexCarrierTone>(carrierToneSupplementalTemplate);
                }
            }

            // Generate one stream per chord
            var chordConcatenator = new StreamConcatenator();

            var chordTargetList = new List<ComplexCarrierTone>();
            var chordMaskerList = new List<ComplexCarrierTone>();
            for (var chordIndex = 0; chordIndex < toneMask.GetLength(0); chordIndex++)
            {
                // Get the tones to be played for the target interval.
                // Then apply any stimulus specific chord wide transform like frequency bounds.
                // Then make the chord.
                chordTargetList.Clear();
                chordMaskerList.Clear();
                for (int toneIndex = 0; toneIndex < toneMask.GetLength(1); toneIndex++)
                {
                    if (target)
                    {
                        // Supplemental marks render only when this build has a supplemental list.
                        // Under TargetExclusion or MaskerSelection, that list is copied from the
                        // template.
                        if (toneMask[chordIndex, toneIndex] == TONE_RENDER_TARGET || (toneMask[chordIndex, toneIndex] >= TONE_INDEX && carrierToneSupplemental != null))
                        {
                            ComplexCarrierTone t;
                            if (toneMask[chordIndex, toneIndex] == TONE_RENDER_TARGET)
                            {
                                // Add regular frequency tone
                                t = Stimulus.ToneComposition.GetTone(toneIndex);
                            }
                            else
                            {
                                // Add non-standard tone
                                t = carrierToneSupplemental[toneMask[chordIndex, toneIndex] - TONE_INDEX];
                            }
                            chordTargetList.Add(t);
                        }
                    }
                    if(toneMask[chordIndex, toneIndex] == TONE_RENDER_MASKER)
                    {
                        chordMaskerList.Add(Stimulus.ToneComposition.GetTone(toneIndex));
                    }
                }

                // Get the waveforms
                IBGCStream chordStream;
                if (target)
                {
                    var chordTargetStream = Stimulus.TargetChordTransforms.ApplyTransforms(Stimulus.Waveform.GetStream(chordTargetList), target);
                    var chordMaskerStream = Stimulus.MaskerChordTransforms.ApplyTransforms(Stimulus.Waveform.GetStream(chordMaskerList), target);
                    var chordAdder = new StreamAdder(chordTargetStream, chordMaskerStream);
                    chordStream = Stimulus.CombinedChordTransforms.ApplyTransforms(chordAdder.Truncate(chordDuration[chordIndex]), target);
                }
                else
                {
                    var chordMaskerStream = Stimulus.MaskerChordTransforms.ApplyTransforms(Stimulus.Waveform.GetStream(chordMaskerList), target);
                    chordStream = Stimulus.CombinedChordTransforms.ApplyTransforms(chordMaskerStream.Truncate(chordDuration[chordIndex]), target);
                }

                if (interChordInterval[chordIndex] > 0)
                {
                    chordStream = chordStream.Center(0, interChordInterval[chordIndex]);
                }
                else if (interChordInterval[chordIndex] < 0)
                {
                    throw new NotSupportedException();
                }

                chordConcatenator.AddStream(chordStream);
            }

            return chordConcatenator;
        }

        /// <summary>
        /// Counts every occupied cell, target or masker, in the half-open range from lowerBound to
        /// upperBound. An upper bound of -1 means through the last tone.
        /// </summary>
        private int CountTones(int[,] toneMask, int chord, int lowerBound, int upperBound = -1)
        {
            if (upperBound == -1)
            {
                upperBound = toneMask.GetLength(1);
            }

            var tones = 0;
            for (var i = lowerBound; i < upperBound; i++)
            {
                if (toneMask[chord, i] != TONE_FREE && toneMask[chord, i] != TONE_BLOCKED)
                    tones++;
            }

            return tones;
        }

        /// <summary>
        /// Counts only masker cells in one chord's range. The partition loop uses it to see how
        /// full a partition already is.
        /// </summary>
        private int CountMaskers(int[,] toneMask, int chord, int lowerBound, int upperBound = -1)
        {
            if (upperBound == -1)
            {
                upperBound = toneMask.GetLength(1);
            }

            var tones = 0;
            for (var i = lowerBound; i < upperBound; i++)
            {
                if (toneMask[chord, i] == TONE_RENDER_MASKER)
                    tones++;
            }

            return tones;
        }

        /// <summary>
        /// Counts target cells across the whole chord: any value that is not free, blocked or
        /// masker, which includes supplemental marks of TONE_INDEX or more.
        /// </summary>
        private int CountTargetTones(int[,] toneMask, int chord)
        {
            var tones = 0;
            for (var i = 0; i < toneMask.GetLength(1); i++)
            {
                if (toneMask[chord, i] != TONE_FREE && toneMask[chord, i] != TONE_BLOCKED && toneMask[chord, i] != TONE_RENDER_MASKER)
                    tones++;
            }

            return tones;
        }

        /// <summary>
        /// Places renderMarker on one tone for the onset chord and the following coherence chords.
        /// In those chords it blocks free cells within spectralDecoherence tones. It also blocks a
        /// further temporalDecoherence chords before and after, either as a rectangle or as a
        /// narrowing band. For example, coherence 3 becomes 2 after the adjustment, so with onset 4
        /// the tone sounds in chords 4 to 6. With temporal decoherence 1, chords 3 and 7 are
        /// reserved as well.
        /// </summary>
        public static void MarkTone(int[,] toneMask, int onsetChord, int tone, int temporalCoherence, DecoherencePattern decoherencePattern, int temporalDecoherence, int spectralDecoherence, int renderMarker, int specLowerBound = 0, int specUpperBound = -1)
        {
            // since the onset chord counts in the 0 frame
            temporalCoherence = Math.Max(0, temporalCoherence - 1);

            if (specUpperBound == -1)
            {
                specUpperBound = toneMask.GetLength(1);
            }

            // cohered by default
            // also the maximum of temporal decoherence and boundaries for coherence-decoherence pattern
            var chordLowerBound = Math.Max(0, onsetChord - temporalDecoherence);
            var chordUpperBound = Math.Min(toneMask.GetLength(0), onsetChord + temporalCoherence + temporalDecoherence + 1);

            // cohered by default and limited by spectral decoherence
            var specLowerLimit = Math.Max(specLowerBound, tone - spectralDecoherence);
            // Both spectral limits are clipped to the caller's partition bounds, and the range is
            // half-open, so spectral decoherence 2 around tone 10 covers tones 8 to 12.
            var specUpperLimit = Math.Min(specUpperBound, tone + spectralDecoherence + 1);

            for (var chord = chordLowerBound; chord < chordUpperBound; chord++)
            {
                if (chord < onsetChord)
                {
                    switch (decoherencePattern)
                    {
                        case DecoherencePattern.Rectangular:
                            for (var f = specLowerLimit; f < specUpperLimit; f++)
                            {
                                if (toneMask[chord, f] == TONE_FREE)
                                    toneMask[chord, f] = TONE_BLOCKED;
                            }
                            break;
                        case DecoherencePattern.Diminishing:
                            for (var f = specLowerLimit; f < specUpperLimit; f++)
                            {
                                if (toneMask[chord, f] == TONE_FREE)
                                {
                                    // Suppose spectral and temporal decoherence are both 2. The
                                    // chord just before onset has a factor of 0.5 and blocks tones
                                    // within 1 of the tone. The chord two before has a factor of 0
                                    // and blocks only the tone itself.
                                    var threshold = (double)Math.Abs(f - tone) / spectralDecoherence;
                                    var decoherenceFactor = 1 + (double)(chord - onsetChord) / temporalDecoherence;
                                    if (threshold <= decoherenceFactor)
                                        toneMask[chord, f] = TONE_BLOCKED;
                                }
                            }
                            break;
                        default:
                            Debug.LogError($"Unexpected DecoherencePattern: {decoherencePattern}");
                            goto case DecoherencePattern.Rectangular;
                    }
                }
                else if (chord > onsetChord + temporalCoherence)
                {
                    switch (decoherencePattern)
                    {
                        case DecoherencePattern.Rectangular:
                            for (var f = specLowerLimit; f < specUpperLimit; f++)
                            {
                                if (toneMask[chord, f] == TONE_FREE)
                                    toneMask[chord, f] = TONE_BLOCKED;
                            }
                            break;
                        case DecoherencePattern.Diminishing:
                            for (var f = specLowerLimit; f < specUpperLimit; f++)
                            {
                                if (toneMask[chord, f] == TONE_FREE)
                                {
                                    var threshold = (double)Math.Abs(f - tone) / spectralDecoherence;
                                    // Mirrors the pre-onset case, measured from the last coherent
                                    // chord, so the band also narrows going later in time.
                                    var decoherenceFactor = 1 + (double)(onsetChord + temporalCoherence - chord) / temporalDecoherence;
                                    if (threshold <= decoherenceFactor)
                                        toneMask[chord, f] = TONE_BLOCKED;
                                }
                            }
                            break;
                        default:
                            Debug.LogError($"Unexpected DecoherencePattern: {decoherencePattern}");
                            goto case DecoherencePattern.Rectangular;
                    }
                }
                else
                {
                    for (var f = specLowerLimit; f < specUpperLimit; f++)
                    {
                        if (toneMask[chord, f] == TONE_FREE)
                            toneMask[chord, f] = TONE_BLOCKED;
                    }

                    // A target marker always takes the cell. A masker lands only on a free or
                    // blocked cell, so it never replaces a target or another masker.
                    if (renderMarker != TONE_RENDER_MASKER || toneMask[chord, tone] == TONE_FREE || toneMask[chord, tone] == TONE_BLOCKED)
                        toneMask[chord, tone] = renderMarker;
                }
            }
        }

        /// <summary>
        /// Written only by the assessment build. As instance fields, they pass between intervals
        /// only when the same renderer builds them, whereas the events above are static.
        /// </summary>
        private int[,] toneMaskTemplate;
        private List<ComplexCarrierTone> carrierToneSupplementalTemplate;

        /// <summary>
        /// Returns the index of a uniformly chosen free cell in the chord's range, or -1 with an
        /// error log when no cell is free.
        /// </summary>
        public static int SelectRandomTone(System.Random randomizer, int[,] toneMask, int chord, int lowerBound = 0, int upperBound = -1)
        {
            int availableTones = 0;

            if (upperBound == -1)
            {
                upperBound = toneMask.GetLength(1);
            }

            for (int i = lowerBound; i < upperBound; i++)
            {
                if (toneMask[chord, i] == TONE_FREE)
                {
                    availableTones++;
                }
            }

            if (availableTones == 0)
            {
                Debug.LogError("Failed to find free tone");
                return -1;
            }

            int freeToneIndex = randomizer.Next(lowerBound, lowerBound + availableTones);

            // Turns the k-th free slot into a tone index by skipping occupied cells. For cells
            // free, blocked, free, masker, free and k = 2, the index starts at 2 and is pushed
            // past the blocked and masker cells to 4.
            for (int i = lowerBound; i < freeToneIndex + 1; i++)
            {
                if (toneMask[chord, i] != TONE_FREE)
                    freeToneIndex++;
            }

            return freeToneIndex;
        }
    }
}
