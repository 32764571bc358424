using Xunit;

// The tests share process-wide state (the log settings) and host WCF services in-process, which
// Mono's WCF does not always take concurrently: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
