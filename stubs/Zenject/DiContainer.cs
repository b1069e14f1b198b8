// Stand-in for Zenject's DiContainer: a working dependency-injection container with parent/child containers,
// bindings (see the binders), resolving, instantiating (plain classes, components, prefabs) and [Inject] injection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class DiContainer
    {
        readonly DiContainer parent;
        readonly List<BindInfo> bindings = new List<BindInfo>();
        /// <summary>Objects kept by AsSingle (key: concrete type and id) and AsCached (key: binding and type).</summary>
        readonly Dictionary<object, object> kept = new Dictionary<object, object>();
        readonly HashSet<object> underConstruction = new HashSet<object>();
        readonly List<object> injectQueue = new List<object>();

        public DiContainer() : this(null)
        {
        }

        public DiContainer(DiContainer parentContainer)
        {
            parent = parentContainer;
            // Each container answers for DiContainer with itself.
            Bind<DiContainer>().FromInstance(this);
        }

        public DiContainer ParentContainer
        {
            get { return parent; }
        }

        public DiContainer[] ParentContainers
        {
            get { return parent == null ? new DiContainer[0] : new[] { parent }; }
        }

        /// <summary>Validation runs are not made here: the container is always live.</summary>
        public bool IsValidating
        {
            get { return false; }
        }

        public DiContainer CreateSubContainer()
        {
            return new DiContainer(this);
        }

        // ---------------------------------------------------------------- binding

        internal BindInfo AddBinding(IEnumerable<Type> contractTypes)
        {
            var info = new BindInfo();
            info.ContractTypes.AddRange(contractTypes);
            bindings.Add(info);
            return info;
        }

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>()
        {
            return new ConcreteIdBinderGeneric<TContract>(this, AddBinding(new[] { typeof(TContract) }));
        }

        public ConcreteIdBinderNonGeneric Bind(params Type[] contractTypes)
        {
            return new ConcreteIdBinderNonGeneric(this, AddBinding(contractTypes));
        }

        public ConcreteIdBinderNonGeneric Bind(IEnumerable<Type> contractTypes)
        {
            return new ConcreteIdBinderNonGeneric(this, AddBinding(contractTypes.ToArray()));
        }

        public IdScopeConditionCopyNonLazyBinder BindInstance<TContract>(TContract instance)
        {
            var info = AddBinding(new[] { typeof(TContract) });
            info.HasInstance = true;
            info.Instance = instance;
            info.CreatesNew = false;
            return new IdScopeConditionCopyNonLazyBinder(this, info);
        }

        public FromBinderNonGeneric BindInterfacesTo<T>()
        {
            return BindInterfacesTo(typeof(T));
        }

        public FromBinderNonGeneric BindInterfacesTo(Type type)
        {
            var info = AddBinding(type.GetInterfaces());
            info.ToTypes.Add(type);
            return new FromBinderNonGeneric(this, info);
        }

        public FromBinderNonGeneric BindInterfacesAndSelfTo<T>()
        {
            return BindInterfacesAndSelfTo(typeof(T));
        }

        public FromBinderNonGeneric BindInterfacesAndSelfTo(Type type)
        {
            var info = AddBinding(type.GetInterfaces().Concat(new[] { type }));
            info.ToTypes.Add(type);
            return new FromBinderNonGeneric(this, info);
        }

        /// <summary>Binds TFactory (a PlaceholderFactory of TContract) as one object; how it makes each TContract is
        /// set on the returned binder (FromNew by default).</summary>
        public FactoryFromBinder<TContract> BindFactory<TContract, TFactory>() where TFactory : PlaceholderFactory<TContract>
        {
            return BindFactoryOf<TContract>(typeof(TFactory));
        }

        public FactoryFromBinder<TContract> BindFactory<TParam1, TContract, TFactory>() where TFactory : PlaceholderFactory<TParam1, TContract>
        {
            return BindFactoryOf<TContract>(typeof(TFactory));
        }

        FactoryFromBinder<TContract> BindFactoryOf<TContract>(Type factoryType)
        {
            var item = new BindInfo();
            item.ContractTypes.Add(typeof(TContract));
            var info = AddBinding(new[] { factoryType });
            info.Scope = BindScope.Cached;
            info.CreatesNew = false;
            info.Creator = (container, concrete, context, args, store) =>
            {
                var factory = (IPlaceholderFactory)container.Construct(concrete, args);
                factory.Attach(container, item);
                store(factory);
                container.InjectExplicit(factory, concrete, args, null);
                return factory;
            };
            return new FactoryFromBinder<TContract>(this, item);
        }

        /// <summary>Binds TPool (a MemoryPool of TItem) as one object, whose items are made as the returned binder says.</summary>
        public MemoryPoolInitialSizeBinder<TItem> BindMemoryPool<TItem, TPool>() where TPool : MemoryPool<TItem>
        {
            var item = new BindInfo();
            item.ContractTypes.Add(typeof(TItem));
            var settings = new MemoryPoolSettings();
            var info = AddBinding(new[] { typeof(TPool) });
            info.Scope = BindScope.Cached;
            info.CreatesNew = false;
            info.Creator = (container, concrete, context, args, store) =>
            {
                var pool = (MemoryPool<TItem>)container.Construct(concrete, args);
                store(pool);
                container.InjectExplicit(pool, concrete, args, null);
                pool.Setup(() => (TItem)container.CreateFromItemBinding(item, typeof(TItem), null, null), settings);
                return pool;
            };
            return new MemoryPoolInitialSizeBinder<TItem>(this, item, settings);
        }

        /// <summary>Removes every binding made in this container (its own DiContainer binding stays) and forgets
        /// the objects they made.</summary>
        public void UnbindAll()
        {
            bindings.RemoveAll(b => !(b.HasInstance && b.Instance == this));
            kept.Clear();
            injectQueue.Clear();
        }

        public void Install<TInstaller>() where TInstaller : InstallerBase
        {
            Install<TInstaller>(new object[0]);
        }

        public void Install<TInstaller>(object[] extraArgs) where TInstaller : InstallerBase
        {
            Instantiate<TInstaller>(extraArgs).InstallBindings();
        }

        /// <summary>Makes the NonLazy bindings and injects the objects queued with QueueForInject.</summary>
        public void ResolveRoots()
        {
            foreach (var info in bindings.ToArray())
                if (info.NonLazy)
                    Produce(info, info.ContractTypes.FirstOrDefault() ?? info.ToTypes[0], new InjectContext(this, info.ContractTypes.FirstOrDefault(), info.Identifier));
            FlushInjectQueue();
        }

        public void QueueForInject(object instance)
        {
            if (instance != null && !injectQueue.Contains(instance))
                injectQueue.Add(instance);
        }

        public void FlushInjectQueue()
        {
            while (injectQueue.Count > 0)
            {
                var next = injectQueue[0];
                injectQueue.RemoveAt(0);
                Inject(next);
            }
        }

        // ---------------------------------------------------------------- resolving

        public TContract Resolve<TContract>()
        {
            return (TContract)Resolve(typeof(TContract));
        }

        public object Resolve(Type contractType)
        {
            return Resolve(new InjectContext(this, contractType));
        }

        public TContract ResolveId<TContract>(object identifier)
        {
            return (TContract)ResolveId(typeof(TContract), identifier);
        }

        public object ResolveId(Type contractType, object identifier)
        {
            return Resolve(new InjectContext(this, contractType, identifier));
        }

        public TContract TryResolve<TContract>() where TContract : class
        {
            return (TContract)TryResolve(typeof(TContract));
        }

        public object TryResolve(Type contractType)
        {
            return Resolve(new InjectContext(this, contractType, null, true));
        }

        public TContract TryResolveId<TContract>(object identifier) where TContract : class
        {
            return (TContract)Resolve(new InjectContext(this, typeof(TContract), identifier, true));
        }

        public List<TContract> ResolveAll<TContract>()
        {
            return ResolveAll(new InjectContext(this, typeof(TContract))).Cast<TContract>().ToList();
        }

        public IList ResolveAll(Type contractType)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(contractType));
            foreach (var item in ResolveAll(new InjectContext(this, contractType)))
                list.Add(item);
            return list;
        }

        public bool HasBinding<TContract>()
        {
            return HasBinding(new InjectContext(this, typeof(TContract)));
        }

        public bool HasBinding(InjectContext context)
        {
            for (var c = this; c != null; c = c.parent)
                if (c.bindings.Any(b => b.Matches(context)))
                    return true;
            return false;
        }

        /// <summary>Resolves one object: the nearest container with a matching binding answers; of several matches
        /// in one container, the only one with a condition (WhenInjectedInto) wins, otherwise it is an error.</summary>
        public object Resolve(InjectContext context)
        {
            if (context.Container == null)
                context.Container = this;
            for (var c = this; c != null; c = c.parent)
            {
                var matches = c.bindings.Where(b => b.Matches(context)).ToList();
                if (matches.Count == 0)
                    continue;
                if (matches.Count > 1)
                {
                    var conditional = matches.Where(b => b.Condition != null).ToList();
                    if (conditional.Count != 1)
                        throw new ZenjectException("Found multiple matches when only one was expected for type '" + Describe(context) + "'");
                    matches = conditional;
                }
                return c.Produce(matches[0], context.MemberType, context);
            }

            // List<T>, IList<T>, IEnumerable<T> and T[] without a binding of their own get every T.
            var element = CollectionElement(context.MemberType);
            if (element != null)
            {
                var all = ResolveAll(new InjectContext(this, element, context.Identifier, true) { ObjectType = context.ObjectType, ObjectInstance = context.ObjectInstance });
                if (context.MemberType.IsArray)
                {
                    var array = Array.CreateInstance(element, all.Count);
                    for (int i = 0; i < all.Count; i++)
                        array.SetValue(all[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (var item in all)
                    list.Add(item);
                return list;
            }

            if (context.Optional)
                return null;
            throw new ZenjectException("Unable to resolve '" + Describe(context) + "'"
                + (context.ObjectType != null ? " while building object with type '" + context.ObjectType.FullName + "'" : "") + ".");
        }

        List<object> ResolveAll(InjectContext context)
        {
            var result = new List<object>();
            for (var c = this; c != null; c = c.parent)
                foreach (var b in c.bindings.ToArray())
                    if (b.Matches(context))
                        result.Add(c.Produce(b, context.MemberType, context));
            return result;
        }

        /// <summary>Every object bound to the contract in this container itself (not its parents), made now.</summary>
        internal List<T> ResolveAllLocal<T>()
        {
            var context = new InjectContext(this, typeof(T));
            return bindings.ToArray().Where(b => b.Matches(context)).Select(b => Produce(b, typeof(T), context)).OfType<T>().ToList();
        }

        static string Describe(InjectContext context)
        {
            return context.MemberType.FullName + (context.Identifier != null ? "' with ID '" + context.Identifier : "");
        }

        static Type CollectionElement(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            if (type.IsGenericType)
            {
                var def = type.GetGenericTypeDefinition();
                if (def == typeof(List<>) || def == typeof(IList<>) || def == typeof(IEnumerable<>) || def == typeof(ICollection<>))
                    return type.GetGenericArguments()[0];
            }
            return null;
        }

        /// <summary>The object of one binding of this container, for the contract asked.</summary>
        internal object Produce(BindInfo info, Type contractType, InjectContext context)
        {
            if (info.HasInstance)
            {
                if (info.Instance != null && injectQueue.Remove(info.Instance))
                    Inject(info.Instance);
                return info.Instance;
            }
            var concrete = info.ConcreteTypeFor(contractType);
            object key = null;
            if (info.Scope == BindScope.Single)
                key = info.CreatesNew ? (object)new KeyValuePair<Type, object>(concrete, info.Identifier) : new KeyValuePair<object, Type>(info, concrete);
            else if (info.Scope == BindScope.Cached)
                key = new KeyValuePair<object, Type>(info, concrete);

            object found;
            if (key != null && kept.TryGetValue(key, out found))
                return found;
            if (key != null && !underConstruction.Add(key))
                throw new ZenjectException("Circular dependency found while creating '" + concrete.FullName + "'.");
            try
            {
                return Create(info, concrete, context, obj => { if (key != null) kept[key] = obj; });
            }
            finally
            {
                if (key != null)
                    underConstruction.Remove(key);
            }
        }

        /// <summary>Makes an item of a factory or pool binding (which is not registered in the container).</summary>
        internal object CreateFromItemBinding(BindInfo item, Type contractType, InjectContext context, List<object> args)
        {
            var concrete = item.ConcreteTypeFor(contractType);
            if (item.HasInstance)
                return item.Instance;
            var all = new List<object>(item.Arguments);
            if (args != null)
                all.AddRange(args);
            return CreateWith(item, concrete, context ?? new InjectContext(this, contractType), all, obj => { });
        }

        object Create(BindInfo info, Type concrete, InjectContext context, Action<object> store)
        {
            return CreateWith(info, concrete, context, new List<object>(info.Arguments), store);
        }

        object CreateWith(BindInfo info, Type concrete, InjectContext context, List<object> args, Action<object> store)
        {
            if (info.Creator != null)
                return info.Creator(this, concrete, context, args, store);
            if (typeof(Component).IsAssignableFrom(concrete))
                throw new ZenjectException("'" + concrete.FullName + "' is a component: bind it with FromNewComponentOnNewGameObject, FromNewComponentOn, FromComponentInNewPrefab or FromInstance.");
            var obj = Construct(concrete, args);
            store(obj);
            InjectExplicit(obj, concrete, args, null);
            return obj;
        }

        // ---------------------------------------------------------------- instantiating and injecting

        public T Instantiate<T>()
        {
            return (T)Instantiate(typeof(T), new object[0]);
        }

        public T Instantiate<T>(IEnumerable<object> extraArgs)
        {
            return (T)Instantiate(typeof(T), extraArgs);
        }

        public object Instantiate(Type concreteType)
        {
            return Instantiate(concreteType, new object[0]);
        }

        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs)
        {
            var args = extraArgs == null ? new List<object>() : extraArgs.ToList();
            var obj = Construct(concreteType, args);
            // Extra arguments that no parameter or member took are dropped here without a word,
            // while Zenject throws when any are left unused.
            InjectExplicit(obj, concreteType, args, null);
            return obj;
        }

        /// <summary>Calls the constructor with its parameters from the extra arguments or the container.</summary>
        internal object Construct(Type concreteType, List<object> args)
        {
            if (concreteType.IsAbstract || concreteType.IsInterface)
                throw new ZenjectException("Unable to create abstract type '" + concreteType.FullName + "': bind it To a concrete type.");
            var info = InjectTypeInfo.Get(concreteType);
            if (info.Constructor == null)
            {
                if (concreteType.IsValueType)
                    return Activator.CreateInstance(concreteType);
                throw new ZenjectException("No constructor found for '" + concreteType.FullName + "'.");
            }
            var values = ResolveParameters(info.Constructor.GetParameters(), concreteType, null, args, info.Constructor.Name);
            try
            {
                return info.Constructor.Invoke(values);
            }
            catch (TargetInvocationException e)
            {
                throw new ZenjectException("Error while creating '" + concreteType.FullName + "': " + e.InnerException.Message, e.InnerException);
            }
        }

        object[] ResolveParameters(ParameterInfo[] parameters, Type objectType, object instance, List<object> args, string memberName)
        {
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                var attribute = InjectTypeInfo.Attribute(p);
                bool hasDefault = (p.Attributes & ParameterAttributes.HasDefault) != 0;
                values[i] = ResolveMember(p.ParameterType, attribute, hasDefault, hasDefault ? p.DefaultValue : null, objectType, instance, args, p.Name);
            }
            return values;
        }

        object ResolveMember(Type memberType, InjectAttributeBase attribute, bool optional, object defaultValue, Type objectType, object instance, List<object> args, string memberName)
        {
            object id = attribute != null ? attribute.Id : null;
            optional = optional || (attribute != null && attribute.Optional);
            if (id == null && args != null)
            {
                for (int i = 0; i < args.Count; i++)
                {
                    if (args[i] != null && memberType.IsAssignableFrom(args[i].GetType()))
                    {
                        var value = args[i];
                        args.RemoveAt(i);
                        return value;
                    }
                }
            }
            var context = new InjectContext(this, memberType, id, optional)
            {
                ObjectType = objectType,
                ObjectInstance = instance,
                MemberName = memberName,
            };
            var result = Resolve(context);
            if (result == null)
                return defaultValue ?? (memberType.IsValueType ? Activator.CreateInstance(memberType) : null);
            return result;
        }

        public void Inject(object injectable)
        {
            Inject(injectable, new object[0]);
        }

        public void Inject(object injectable, IEnumerable<object> extraArgs)
        {
            if (injectable == null)
                throw new ZenjectException("Inject: the object is null.");
            injectQueue.Remove(injectable);
            InjectExplicit(injectable, injectable.GetType(), extraArgs == null ? new List<object>() : extraArgs.ToList(), null);
        }

        /// <summary>Fills [Inject] fields and properties (base classes first), then calls [Inject] methods.</summary>
        internal void InjectExplicit(object injectable, Type type, List<object> args, InjectContext context)
        {
            var info = InjectTypeInfo.Get(type);
            foreach (var member in info.Members)
            {
                var attribute = InjectTypeInfo.Attribute(member);
                var field = member as FieldInfo;
                if (field != null)
                {
                    field.SetValue(injectable, ResolveMember(field.FieldType, attribute, false, null, type, injectable, args, field.Name));
                    continue;
                }
                var property = (PropertyInfo)member;
                var setter = property.GetSetMethod(true);
                if (setter == null)
                    throw new ZenjectException("Property '" + property.Name + "' of '" + type.FullName + "' has no setter to inject.");
                setter.Invoke(injectable, new[] { ResolveMember(property.PropertyType, attribute, false, null, type, injectable, args, property.Name) });
            }
            foreach (var method in info.Methods)
            {
                var values = ResolveParameters(method.GetParameters(), type, injectable, args, method.Name);
                try
                {
                    method.Invoke(injectable, values);
                }
                catch (TargetInvocationException e)
                {
                    throw new ZenjectException("Error in [Inject] method " + type.Name + "." + method.Name + ": " + e.InnerException.Message, e.InnerException);
                }
            }
        }

        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            return (T)InstantiateComponent(typeof(T), gameObject, new object[0]);
        }

        public T InstantiateComponent<T>(GameObject gameObject, IEnumerable<object> extraArgs) where T : Component
        {
            return (T)InstantiateComponent(typeof(T), gameObject, extraArgs);
        }

        /// <summary>AddComponent, then injection (as in Zenject, Awake has already run on an active object).</summary>
        public Component InstantiateComponent(Type componentType, GameObject gameObject, IEnumerable<object> extraArgs = null)
        {
            var component = gameObject.AddComponent(componentType);
            InjectExplicit(component, componentType, extraArgs == null ? new List<object>() : extraArgs.ToList(), null);
            return component;
        }

        public T InstantiateComponentOnNewGameObject<T>() where T : Component
        {
            return InstantiateComponentOnNewGameObject<T>(typeof(T).Name);
        }

        public T InstantiateComponentOnNewGameObject<T>(string gameObjectName, IEnumerable<object> extraArgs = null) where T : Component
        {
            return (T)NewComponentOnNewGameObject(typeof(T), gameObjectName, null, extraArgs == null ? new List<object>() : extraArgs.ToList(), c => { });
        }

        /// <summary>A new GameObject, kept inactive while its component is added and injected, so that Awake and
        /// OnEnable run after injection.</summary>
        internal Component NewComponentOnNewGameObject(Type componentType, string name, Transform parentTransform, List<object> args, Action<object> store)
        {
            var gameObject = new GameObject(name ?? componentType.Name);
            gameObject.SetActive(false);
            if (parentTransform != null)
                gameObject.transform.SetParent(parentTransform, false);
            var component = gameObject.AddComponent(componentType);
            store(component);
            InjectExplicit(component, componentType, args, null);
            gameObject.SetActive(true);
            return component;
        }

        public GameObject InstantiatePrefab(Object prefab)
        {
            return InstantiatePrefab(prefab, null, null);
        }

        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform)
        {
            return InstantiatePrefab(prefab, parentTransform, null);
        }

        /// <summary>Clones the prefab and injects every MonoBehaviour in the clone before it joins the scene, so its
        /// Awake runs after injection; the prefab itself is not touched. A missing (null) prefab gives a blank
        /// GameObject.</summary>
        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform, IEnumerable<object> extraArgs)
        {
            var clone = CloneUnderHolder(prefab, null);
            InjectGameObject(clone, extraArgs);
            ReleaseFromHolder(clone, parentTransform);
            return clone;
        }

        /// <summary>The clone (or a new blank GameObject for a missing prefab) under a new inactive holder object,
        /// so that nothing in it is awake yet; ReleaseFromHolder puts it in place.</summary>
        internal GameObject CloneUnderHolder(Object prefab, string name)
        {
            var holder = new GameObject("ZenjectInstantiateHolder");
            holder.hideFlags = HideFlags.HideInHierarchy;
            holder.SetActive(false);
            GameObject clone;
            var prefabObject = prefab as GameObject ?? (prefab is Component ? ((Component)prefab).gameObject : null);
            // A null prefab yields a blank GameObject in this stub, unlike Zenject, which throws
            // on a null prefab.
            if (prefabObject == null)
            {
                clone = new GameObject(name ?? "GameObject");
                clone.transform.SetParent(holder.transform, false);
            }
            else
            {
                clone = Object.Instantiate(prefabObject, holder.transform);
                if (name != null)
                    clone.name = name;
            }
            return clone;
        }

        /// <summary>Moves the clone under its parent (its Awake/OnEnable run now if it is active) and drops the holder.</summary>
        internal static void ReleaseFromHolder(GameObject clone, Transform parentTransform)
        {
            var holder = clone.transform.parent.gameObject;
            clone.transform.SetParent(parentTransform, false);
            Object.DestroyImmediate(holder);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab)
        {
            return InstantiatePrefabForComponent<T>(prefab, null, null);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform)
        {
            return InstantiatePrefabForComponent<T>(prefab, parentTransform, null);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform, IEnumerable<object> extraArgs)
        {
            return (T)(object)InstantiatePrefabForComponent(typeof(T), prefab, parentTransform, extraArgs, c => { });
        }

        /// <summary>A missing prefab gives a blank GameObject holding the component asked for.</summary>
        internal Component InstantiatePrefabForComponent(Type componentType, Object prefab, Transform parentTransform, IEnumerable<object> extraArgs, Action<object> store)
        {
            var clone = CloneUnderHolder(prefab, prefab == null ? componentType.Name : null);
            var component = clone.GetComponentInChildren(componentType, true);
            if (component == null && prefab == null && !componentType.IsAbstract && !componentType.IsInterface)
            {
                // The blank object a missing prefab stands for: the component, its serialized fields filled.
                component = clone.AddComponent(componentType);
                EngineLoop.FillPlaceholders(component);
            }
            if (component == null)
                throw new ZenjectException("Could not find component '" + componentType.Name + "' in prefab '" + clone.name + "'.");
            store(component);
            InjectGameObject(clone, extraArgs);
            ReleaseFromHolder(clone, parentTransform);
            return component;
        }

        public GameObject InstantiatePrefabResource(string resourcePath)
        {
            return InstantiatePrefabResource(resourcePath, null);
        }

        public GameObject InstantiatePrefabResource(string resourcePath, Transform parentTransform)
        {
            return InstantiatePrefab(Resources.Load<GameObject>(resourcePath), parentTransform);
        }

        public T InstantiatePrefabResourceForComponent<T>(string resourcePath)
        {
            return InstantiatePrefabForComponent<T>(Resources.Load<GameObject>(resourcePath));
        }

        public void InjectGameObject(GameObject gameObject)
        {
            InjectGameObject(gameObject, null);
        }

        public void InjectGameObject(GameObject gameObject, IEnumerable<object> extraArgs)
        {
            var args = extraArgs == null ? new List<object>() : extraArgs.ToList();
            foreach (var behaviour in InjectableBehaviours(gameObject))
                InjectExplicit(behaviour, behaviour.GetType(), args, null);
        }

        public T InjectGameObjectForComponent<T>(GameObject gameObject) where T : Component
        {
            InjectGameObject(gameObject);
            return gameObject.GetComponentInChildren<T>(true);
        }

        /// <summary>The MonoBehaviours under the object, children before their parents; below a GameObjectContext
        /// only the context itself (it injects its own hierarchy from its sub-container).</summary>
        internal static List<MonoBehaviour> InjectableBehaviours(GameObject gameObject)
        {
            var result = new List<MonoBehaviour>();
            CollectBehaviours(gameObject, result);
            return result;
        }

        static void CollectBehaviours(GameObject gameObject, List<MonoBehaviour> result)
        {
            var context = gameObject.ComponentAsIs<GameObjectContext>();
            if (context != null)
            {
                result.Add(context);
                return;
            }
            var transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++)
                CollectBehaviours(transform.GetChild(i).gameObject, result);
            foreach (var behaviour in gameObject.GetComponents<MonoBehaviour>())
                if (behaviour != null && !(behaviour is ContextKernel))
                    result.Add(behaviour);
        }
    }
}
