/*
 * Registers the scene's serialized song list view as one shared instance for injection.
 */
using Zenject;

public class FilteredSongListInstaller : MonoInstaller<FilteredSongListInstaller>
{
    public FilteredSongListView listView;

    public override void InstallBindings()
    {
        Container.BindInstance(listView).AsSingle();
    }
}
