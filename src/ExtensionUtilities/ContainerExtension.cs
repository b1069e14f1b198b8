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
			var list = instance.GetType().Interfaces().ToList();

			// Only remove when present, because RemoveWithConfirm fails on a missing item.
			if (list.ContainsItem(typeof(TExclusion)))
			{
				list.RemoveWithConfirm(typeof(TExclusion));
			}

			// The concrete type is always bound along with its remaining interfaces.
			return container.Bind(list.Concat(new[] {instance.GetType()})).FromInstance(instance);
		}
		
		public static ConcreteIdBinderNonGeneric BindInterfacesAndSelfToExcludingTypes<TSourceType>(this DiContainer container, params Type[] excludedTypes)
		{
			var list = typeof(TSourceType).Interfaces().ToList();

			// A null exclusion list binds every interface.
			if (excludedTypes != null)
			{
				foreach (var type in excludedTypes)
				{
					if (list.ContainsItem(type))
					{
						list.RemoveWithConfirm(type);
					}
				}
			}

			return container.Bind(list.Concat(new[] {typeof(TSourceType)}));
		}

		public static void BindAllInstallers(DiContainer container)
		{
			container.BindInterfacesAndSelfToExcludingTypes<ContentTest.MainController>().To<ContentTest.MainController>();
		}
	}
}
