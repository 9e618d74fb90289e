using BGC.Audio;
using BGC.Extensions;
using BGC.Scripting;
using BGC.Task.RuleLevelsMachine;
using Stimuli.Algorithms.SimpleStaircase;
using UnityEngine;

namespace Stimuli.Algorithms.StagedStaircase
{
}
