using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTrademark("")]
[assembly: InternalsVisibleTo("ObroVelSim, PublicKey=00240000048000001401000006020000002400005253413100040000050100003daa25003e0195fa549cf0579b3e267c59b1af5fe2405d6582b107f0b47e433da62838a10883f38b78b3b95437833fbbdee247ac951b5c2ff203747239cf29cbdb97356abba41f3b5f6f98d6fad36f3928a259ed0a7e55852e0daabf2b8b66201a616d3ad3307e661633ef9be33e8c7d70309042a9936c8a9adb1f9df6ee7af3")]
[assembly: InternalsVisibleTo("VallaRio.Tests")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyConfiguration("Debug")]
[assembly: AssemblyCopyright("Copyright (c) DRAVEVIO 2017")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyFileVersion("4.4.7.0")]
[assembly: AssemblyInformationalVersion("4.4.7.0")]
[assembly: AssemblyProduct("VallaRio 2017")]
[assembly: AssemblyTitle("VallaRio")]
[assembly: AssemblyVersion("4.4.7.0")]
