/*
 * Zenject binding helpers that bind a type's interfaces and the type itself while leaving chosen
 * interfaces out. One variant binds a given instance; the other returns a binder so the caller
 * picks the target.
 */
using System;
using System.Linq;
using ModestTree;
using Zenject;

namespace ExtensionUtilities
{
	public static class ContainerExtension
	{
		public static ScopeConditionCopyNonLazyBinder BindInterfacesAndSelfToExcludingTypeFromInstance<TExclusion>(this DiContainer container, object instance)
		{
			var boundTypes = instance.GetType().Interfaces().ToList();

			// The containment check keeps RemoveWithConfirm from being called for an interface the
			// type lacks.
			if (boundTypes.ContainsItem(typeof(TExclusion)))
			{
				boundTypes.RemoveWithConfirm(typeof(TExclusion));
			}

			return container.Bind(boundTypes.Concat(new[] {instance.GetType()})).FromInstance(instance);
		}
		
		public static ConcreteIdBinderNonGeneric BindInterfacesAndSelfToExcludingTypes<TSourceType>(this DiContainer container, params Type[] excludedTypes)
		{
			var boundTypes = typeof(TSourceType).Interfaces().ToList();

			// Excluded types that the source type does not implement are skipped.
			if (excludedTypes != null)
			{
				foreach (var type in excludedTypes)
				{
					if (boundTypes.ContainsItem(type))
					{
						boundTypes.RemoveWithConfirm(type);
					}
				}
			}

			return container.Bind(boundTypes.Concat(new[] {typeof(TSourceType)}));
		}

		public static void BindAllInstallers(DiContainer container)
		{
			// No exclusions are passed, so every MainController interface is bound.
			container.BindInterfacesAndSelfToExcludingTypes<ContentTest.MainController>().To<ContentTest.MainController>();
		}
	}
}
