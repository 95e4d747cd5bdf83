using Xunit;

// The engine stand-in is one global frame loop, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
