/*
 * Immutable key pairing an agent id with a timestamp, where equality, hashing and ordering all use
 * both fields and sorting groups by agent, then by time.
 */
using System;

namespace BrivoRo.Animo.Data
{
    public readonly struct CheckpointId : IEquatable<CheckpointId>, IComparable<CheckpointId>
    {
        public readonly int AgentId;
        public readonly long Timestamp;

        public CheckpointId(int agentId, long timestamp)
        {
            AgentId = agentId;
            Timestamp = timestamp;
        }

        public bool Equals(CheckpointId other) => AgentId == other.AgentId && Timestamp == other.Timestamp;

        public override bool Equals(object obj) => obj is CheckpointId && Equals((CheckpointId) obj);

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplication wrap instead of throwing when overflow
                // checking is on.
                return (AgentId * 397) ^ Timestamp.GetHashCode();
            }
        }

        public static bool operator ==(CheckpointId left, CheckpointId right) => left.Equals(right);

        public static bool operator !=(CheckpointId left, CheckpointId right) => !left.Equals(right);

        /// <summary>
        /// Agent 7 at timestamp 1000 renders as "7_1000".
        /// </summary>
        public override string ToString() => $"{AgentId}_{Timestamp}";

        public int CompareTo(CheckpointId other)
        {
            var agentIdComparison = AgentId.CompareTo(other.AgentId);
            // Timestamp only breaks ties, so (1, 900) sorts before (2, 5).
            if (agentIdComparison != 0) return agentIdComparison;
            return Timestamp.CompareTo(other.Timestamp);
        }
    }
}
