using Xunit;

// ClientContextBase.DataRoot, Share and the engine stand-in are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
