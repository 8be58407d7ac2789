// Stand-in for the host game: marks a mod's start class and names its start method.
namespace MegaCrit.Sts2.Core.Modding;

[AttributeUsage(AttributeTargets.Class)]
public class ModInitializerAttribute(string initializerMethod) : Attribute
{
    public string InitializerMethod { get; } = initializerMethod;
}
