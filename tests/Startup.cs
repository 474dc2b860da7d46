using Xunit;

// The Unity stand-in's host is one per process: the tests that drive it take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
