// The engine stand-in is one process-wide player: tests take turns with it.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
