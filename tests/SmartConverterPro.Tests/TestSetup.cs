using Xunit;

// The tests share the user's settings, trial file and the global web proxy, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
