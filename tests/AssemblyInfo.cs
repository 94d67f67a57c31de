/*
 * The engine stand-in, the loader's settings and the kit keep static state, so the tests run one
 * at a time.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
