// The tests share process-wide state (Application.Current, DependencyService, PlayerState,
// TelrovoDataStore.CurrentUser), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
