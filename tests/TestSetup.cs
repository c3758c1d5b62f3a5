using Xunit;

// The engine stand-in keeps one world in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
