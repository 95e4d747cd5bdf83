// Stand-in for Unity Gaming Services Core and Analytics, not the real thing: nothing leaves the machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public class InitializationOptions
    {
    }

    public static class UnityServices
    {
        public static Task InitializeAsync(InitializationOptions options = null) => Task.CompletedTask;
    }
}

namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        /// <summary>Consents that the player's region asks for; empty, as no region is looked up.</summary>
        Task<List<string>> CheckForRequiredConsents();

        void CustomData(string eventName, IDictionary<string, object> eventParams);
    }

    public class ConsentCheckException : Exception
    {
        public ConsentCheckException(string reason, string message) : base(message) => Reason = reason;

        public string Reason { get; }
    }

    public static class AnalyticsService
    {
        /// <summary>Every event recorded, in order, with a copy of its parameters.</summary>
        public static readonly List<(string Name, Dictionary<string, object> Parameters)> RecordedEvents = new();

        public static IAnalyticsService Instance { get; } = new LocalAnalyticsService();

        private sealed class LocalAnalyticsService : IAnalyticsService
        {
            public Task<List<string>> CheckForRequiredConsents() => Task.FromResult(new List<string>());

            public void CustomData(string eventName, IDictionary<string, object> eventParams)
            {
                var copy = new Dictionary<string, object>(eventParams ?? new Dictionary<string, object>());
                lock (RecordedEvents)
                    RecordedEvents.Add((eventName, copy));
                Console.WriteLine($"[Analytics] {eventName} {string.Join(", ", copy.Select(kv => $"{kv.Key}={kv.Value}"))}");
            }
        }
    }
}
