using Xunit;

// The USB link (libUSB, the FTDI stand-in's setting) is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
