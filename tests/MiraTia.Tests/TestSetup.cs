using Xunit;

// The library keeps static state (the registry location, the cloud manager, the UI culture), so
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
