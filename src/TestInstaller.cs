using UnityEngine;
using Zenject;

/// <summary>
/// The object bindings in this installer are for the test scene.
/// </summary>
public class TestInstaller : MonoInstaller<TestInstaller>
{
    // Debug Game Objects.
    public GameObject canvasPrefab;
    public GameObject characterPrefab;

    // Container to init all gameobjects, classes, ScriptableObjects, Dependecy Injections.
    public override void InstallBindings()
    {
        // Create Card Player Factory
        Container.BindFactory<CardData, CardPlayer, CardPlayer.CardPlayerFactory>().FromFactory<CardPlayerFactory>();


        // Asset Bundle Data Store for asset bundle asset.
        Container.Bind<AssetBundleDataStore>().AsSingle();

        // Message bus for events.
        Container.Bind<EventMessenger>()
                 .AsSingle();
        
        // Each character is created from a new instance of characterPrefab.
        Container.BindFactory<CharacterData, CharacterLoader, CharacterLoader.Factory>()
                 .FromComponentInNewPrefab(characterPrefab);

        // Coroutines from plain classes run on this component's GameObject.
        Container.Bind<AsyncProcessor>().FromNewComponentOnNewGameObject().AsSingle();

        Container.Bind<AssetBundleLoader>().AsSingle();

        Container.Bind<ChapterPlayer>().AsSingle();
        Container.Bind<GameState>().AsSingle();


        // Creates Card Players for card data.
        Container.Bind<CardPlayer>()
                 .To(x => x.AllTypes()
                           .DerivingFrom<CardPlayer>())
                 .AsSingle();

        // Physical Input System
        Container.Bind<InputSystem>()
                 .AsSingle();

        // Renders card data.
        Container.Bind<StoryRenderer>()
                 .FromNewComponentOnNewGameObject()
                 .AsSingle()
                 .NonLazy();

        // Container for all interactive UI.
        Container.Bind<MainCanvas>()
                 .FromComponentInNewPrefab(canvasPrefab)
                 .AsSingle()
                 .NonLazy();

        Container.Bind<PlayFabWrapper>()
                 .AsSingle();

        // Database Bridge in only works async to update player data.
        Container.Bind<BookDatabaseBridge>()
                 .AsSingle()
                 .NonLazy();

        Container.Bind<GameEventMessengerWrapper>()
                 .AsSingle();

        Container.Bind<DataPipeline>()
                 .AsSingle();

        Container.Bind<StoreCatalogueData>()
                 .AsSingle();

        Container.Bind<RuntimePlayerData>()
                 .AsSingle();

        // NonLazy, so it is created when the container starts even if nothing requests it.
        Container.Bind<StaticReferencer>()
                 .AsSingle()
                 .NonLazy();
    }
}
