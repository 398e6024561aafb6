// The engine keeps one catalog, game and screen in static fields, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
