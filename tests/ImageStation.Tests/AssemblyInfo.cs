// Forms, the settings file, the stand-in devices' variable and the printer are shared by the
// tests: they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
