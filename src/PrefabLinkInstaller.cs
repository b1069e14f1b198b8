/*
 * Zenject installer asset that registers five linked assets in the container, so every class
 * injected with them receives these same instances.
 */
using Zenject;

public class PrefabLinkInstaller : ScriptableObjectInstaller<PrefabLinkInstaller>
{
	public GuideHelper GuideHelper;

	public InstrumentIconMap InstrumentIconMap;

	public MenuPrefabs MenuPrefabs;

	public MenuSpriteMap MenuSpriteMap;

	public TextureHelper TextureHelper;

	public override void InstallBindings()
	{
		base.Container.BindInstance(GuideHelper);
		base.Container.BindInstance(InstrumentIconMap);
		// MenuPrefabs is bound only under IMenuPrefabs, not its own type.
		base.Container.Bind<IMenuPrefabs>().FromInstance(MenuPrefabs);
		base.Container.BindInstance(MenuSpriteMap);
		base.Container.BindInstance(TextureHelper);
	}
}
