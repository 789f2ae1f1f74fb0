using Xunit;

// The program's state is static (AppCommon) and its forms share one message loop: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
