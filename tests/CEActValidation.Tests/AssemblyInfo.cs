// The settings collections and the database registry are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
