// The host stand-in keeps one run and one fight at a time (as the game does), so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
