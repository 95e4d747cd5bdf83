using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Rewards
{
    /// <summary>
    /// Applies one agent's rules to the steps of the SimulationRunner it observes. Each time a
    /// rule applies to a character with the agent's id, the rule's execution count of the step
    /// grows by one (until ClearExecutionCounts), and so do its occurrences and its total of
    /// points (until ClearTotals). Null and invalid rules never apply; indexes are those of the
    /// rule list.
    /// </summary>
    public class RewardEvaluator : ISimulationObserver
    {
        private readonly List<RewardFunction> _rewards = new List<RewardFunction>();
        private readonly List<int> _executionCounts = new List<int>();
        private readonly List<int> _occurrences = new List<int>();
        private readonly List<float> _totals = new List<float>();
        private readonly List<(int index, Reward reward, CharacterObject character, object state)> _stepStarts = new();

        public RewardEvaluator(int agentId, IReadOnlyList<RewardFunction> rewards)
        {
            AgentId = agentId;
            SetRewards(rewards);
        }

        public int AgentId { get; }

        public IReadOnlyList<RewardFunction> Rewards => _rewards;

        /// <summary>
        /// Takes the agent's current rules; counts and totals of the indexes that remain are kept.
        /// </summary>
        public void SetRewards(IReadOnlyList<RewardFunction> rewards)
        {
            _rewards.Clear();
            if (rewards != null) _rewards.AddRange(rewards);
            while (_executionCounts.Count < _rewards.Count)
            {
                _executionCounts.Add(0);
                _occurrences.Add(0);
                _totals.Add(0);
            }
            var extra = _executionCounts.Count - _rewards.Count;
            _executionCounts.RemoveRange(_rewards.Count, extra);
            _occurrences.RemoveRange(_rewards.Count, extra);
            _totals.RemoveRange(_rewards.Count, extra);
        }

        public int GetExecutionCount(int index) => index >= 0 && index < _executionCounts.Count ? _executionCounts[index] : 0;

        public void ClearExecutionCounts()
        {
            for (var i = 0; i < _executionCounts.Count; i++) _executionCounts[i] = 0;
        }

        /// <summary>
        /// The points the rules with a positive amount gave since ClearExecutionCounts.
        /// </summary>
        public float GetTotalPositiveReward() => SumCounted(positive: true);

        /// <summary>
        /// The points (zero or less) the rules with a negative amount gave since ClearExecutionCounts.
        /// </summary>
        public float GetTotalNegativeReward() => SumCounted(positive: false);

        public int GetOccurrences(int index) => index >= 0 && index < _occurrences.Count ? _occurrences[index] : 0;

        public float GetTotalReward(int index) => index >= 0 && index < _totals.Count ? _totals[index] : 0;

        public void ClearTotals()
        {
            for (var i = 0; i < _totals.Count; i++)
            {
                _occurrences[i] = 0;
                _totals[i] = 0;
            }
        }

        private float SumCounted(bool positive)
        {
            var sum = 0f;
            for (var i = 0; i < _rewards.Count; i++)
            {
                var scale = _rewards[i]?.Scale ?? 0;
                if (positive ? scale > 0 : scale < 0) sum += scale * _executionCounts[i];
            }
            return sum;
        }

        private bool IsApplicable(int index, CharacterObject character) =>
            character != null && character.CharacterId == AgentId && _rewards[index] is { IsValid: true };

        private void Count(int index)
        {
            _executionCounts[index]++;
            _occurrences[index]++;
            _totals[index] += _rewards[index].Scale;
        }

        public void BeforeStep(SimulationRunner runner)
        {
            _stepStarts.Clear();
            foreach (var character in runner.Grid.Characters)
            {
                for (var i = 0; i < _rewards.Count; i++)
                {
                    if (!IsApplicable(i, character)) continue;
                    var rule = _rewards[i];
                    var state = rule.Reward.CaptureStepStart(character, rule.Target);
                    if (state != null) _stepStarts.Add((i, rule.Reward, character, state));
                }
            }
        }

        public void OnIntentExecuted(CharacterObject character, Intent intent)
        {
            for (var i = 0; i < _rewards.Count; i++)
                if (IsApplicable(i, character) && _rewards[i].Reward.EvaluateOnIntentExecute(character, intent, _rewards[i].Target))
                    Count(i);
        }

        public void AfterStep(SimulationRunner runner)
        {
            foreach (var (index, reward, character, state) in _stepStarts)
            {
                if (index >= _rewards.Count || !IsApplicable(index, character) || _rewards[index].Reward != reward) continue;
                if (reward.EvaluateOnStepEnd(character, _rewards[index].Target, state)) Count(index);
            }
            _stepStarts.Clear();
        }
    }
}
