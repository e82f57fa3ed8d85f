// The engine stand-in and the game keep static state, so every test runs alone.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
