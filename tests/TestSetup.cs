using Xunit;

// The plug-in keeps its session, data service and host registrations in static fields, as the
// host process does, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
