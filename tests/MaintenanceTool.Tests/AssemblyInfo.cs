using Xunit;

// The Android stand-in keeps process-wide state (the context, the main thread), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
