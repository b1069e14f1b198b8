using Xunit;

// The engine stand-in's state (objects, frame loop, time) is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
