using Xunit;

// Static singletons and the engine stand-in are shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
