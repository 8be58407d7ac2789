// The host example: loads both mods through their [ModInitializer] methods, then runs the steps given on the command line.
using System.Reflection;
using MegaCrit.Sts2.Core.Modding;

var mods = new[] { "BaseLib", "STS2RitsuLib", "EVREVEL", "Brinovik" }.Select(name => Assembly.Load(name)).ToArray();
ModLoader.Load(mods);
foreach (var initializer in ModLoader.Initialized) Console.WriteLine($"initializer run: {initializer}");
