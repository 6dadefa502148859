using Xunit;

// The stand-in keeps process-wide state (worlds, the player loop, the in-process transport), as Unity's
// player does, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
