/*
 * Binds PlayFabWrapper as one shared instance in this Zenject container.
 */
using Zenject;

public class LoginInstaller : MonoInstaller<LoginInstaller>
{
    public override void InstallBindings()
    {
        Container.Bind<PlayFabWrapper>()
                 .AsSingle();
    }

}
