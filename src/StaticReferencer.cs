using Zenject;

/// <summary>
/// Gives code that the container does not make a static reference to the scene's container.
/// </summary>
public class StaticReferencer
{
    public static DiContainer Container { get; private set; }

    public StaticReferencer(DiContainer container)
    {
        Container = container;
    }
}
