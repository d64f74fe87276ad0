using Xunit;

// The program keeps its project, devices and main window in static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
