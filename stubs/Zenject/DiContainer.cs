// Stand-in for Zenject (no registry here serves it): the container, bindings, injection and factories that src/ uses.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// Only fields and methods can carry this attribute in this stub, whereas Zenject's attribute
    /// also marks properties, constructors and parameters for injection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method)]
    public class InjectAttribute : Attribute { }

    public interface IFactory<TParam, TValue>
    {
        TValue Create(TParam param);
    }

    /// <summary>Bound with DiContainer.BindFactory, which sets how Create makes a value.</summary>
    public class Factory<TParam, TValue> : IFactory<TParam, TValue>
    {
        internal Func<TParam, TValue> create;

        public virtual TValue Create(TParam param)
        {
            if (create == null) throw new InvalidOperationException(GetType().FullName + " was not made through its BindFactory binding");
            return create(param);
        }
    }

    public class DiContainer
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        readonly Dictionary<Type, ConcreteBinder> bindings = new Dictionary<Type, ConcreteBinder>();

        public DiContainer()
        {
            Bind<DiContainer>().AsSingle().instance = this;
        }

        public ConcreteBinder Bind<T>()
        {
            // Binding a contract again replaces its earlier binding in this stub, whereas Zenject
            // keeps every binding of a contract, so a single resolve of it then fails as
            // ambiguous.
            return bindings[typeof(T)] = new ConcreteBinder(this, typeof(T));
        }

        public FactoryBinder<TParam, TContract> BindFactory<TParam, TContract, TFactory>() where TFactory : Factory<TParam, TContract>
        {
            var binder = new FactoryBinder<TParam, TContract>(this);
            Bind<TFactory>().AsSingle().make = b =>
            {
                var factory = (TFactory)b.Keep(Instantiate(typeof(TFactory)));
                factory.create = p => binder.create(p);
                return factory;
            };
            return binder;
        }

        public T Instantiate<T>(params object[] args) => (T)Instantiate(typeof(T), args);

        /// <summary>A new object of a plain class: constructor parameters, then [Inject] fields and methods.</summary>
        public object Instantiate(Type type, params object[] args) => Inject(Construct(type, args), args);

        internal object Construct(Type type, object[] args)
        {
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null || type.IsAbstract) throw new InvalidOperationException("Cannot instantiate " + type.Name + ": no public constructor");
            return ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType, args, type)).ToArray());
        }

        /// <summary>Fills [Inject] fields (base classes' too, any visibility), then calls [Inject] methods.</summary>
        public object Inject(object obj, params object[] args)
        {
            var types = new List<Type>();
            for (var t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType) types.Insert(0, t);
            foreach (var f in types.SelectMany(t => t.GetFields(Members)).Where(f => f.IsDefined(typeof(InjectAttribute))))
                f.SetValue(obj, Resolve(f.FieldType, args, obj.GetType()));
            foreach (var m in types.SelectMany(t => t.GetMethods(Members)).Where(m => m.IsDefined(typeof(InjectAttribute))))
                m.Invoke(obj, m.GetParameters().Select(p => Resolve(p.ParameterType, args, obj.GetType())).ToArray());
            return obj;
        }

        object Resolve(Type type, object[] args, Type into)
        {
            var arg = args?.FirstOrDefault(a => type.IsInstanceOfType(a));
            if (arg != null) return arg;
            if (bindings.TryGetValue(type, out var binding)) return binding.Get();
            throw new InvalidOperationException("Unable to resolve " + type.Name + (into != null ? " while injecting " + into.Name : "") + ": nothing is bound to it");
        }

        internal void ResolveNonLazy()
        {
            foreach (var b in bindings.Values.ToList().Where(b => b.nonLazy)) b.Get();
        }

        /// <summary>A copy of the prefab made under an inactive parent, so every MonoBehaviour is injected before its Awake.</summary>
        internal object InstantiatePrefab(UnityEngine.Object prefab, Type type, ConcreteBinder binder, object[] args)
        {
            var holder = new GameObject("ZenjectTempHolder");
            holder.SetActive(false);
            var original = prefab as GameObject ?? ((Component)prefab).gameObject;
            var copy = (GameObject)UnityEngine.Object.Instantiate(original, holder.transform, false);
            var all = copy.GetComponentsInChildren<MonoBehaviour>(true);
            var main = all.FirstOrDefault(c => type.IsInstanceOfType(c));
            if (main == null) throw new InvalidOperationException("Prefab " + original.name + " has no " + type.Name);
            binder?.Keep(main);
            foreach (var mb in all) Inject(mb, mb == main ? args : null);
            copy.transform.SetParent(null, false);
            UnityEngine.Object.DestroyImmediate(holder);
            return main;
        }

        internal object NewComponentOnNewGameObject(Type type, ConcreteBinder binder)
        {
            var go = new GameObject(type.Name);
            go.SetActive(false);
            var component = binder.Keep(go.AddComponent(type));
            Inject(component);
            go.SetActive(true);
            return component;
        }
    }

    /// <summary>One binding: how its contract is made, and whether it is single and made when the scene starts.</summary>
    public class ConcreteBinder
    {
        readonly DiContainer container;
        readonly Type contract;
        internal Func<ConcreteBinder, object> make;
        internal object instance;
        internal bool single, nonLazy;
        bool making;

        internal ConcreteBinder(DiContainer container, Type contract)
        {
            this.container = container;
            this.contract = contract;
            To(contract);
        }

        public ConcreteBinder AsSingle() { single = true; return this; }

        public ConcreteBinder NonLazy() { nonLazy = true; return this; }

        public ConcreteBinder FromNewComponentOnNewGameObject()
        {
            make = b => container.NewComponentOnNewGameObject(contract, b);
            return this;
        }

        public ConcreteBinder FromComponentInNewPrefab(UnityEngine.Object prefab)
        {
            make = b => container.InstantiatePrefab(prefab, contract, b, null);
            return this;
        }

        /// <summary>To(x => x.AllTypes().DerivingFrom&lt;T&gt;()): the contract is made as the one concrete type found.</summary>
        public ConcreteBinder To(Func<TypeFilter, TypeFilter> select)
        {
            make = b =>
            {
                var types = select(new TypeFilter()).Types.ToList();
                // This stub throws unless exactly one type matches, whereas Zenject binds the
                // contract to each type the selection finds.
                if (types.Count != 1) throw new InvalidOperationException(types.Count + " types are bound to " + contract.Name + "; resolve one of them instead");
                return To(types[0]).make(b);
            };
            return this;
        }

        ConcreteBinder To(Type concrete)
        {
            make = b => container.Inject(b.Keep(container.Construct(concrete, null)));
            return this;
        }

        internal object Keep(object obj)
        {
            if (single) instance = obj;
            return obj;
        }

        internal object Get()
        {
            if (instance != null) return instance;
            if (making) throw new InvalidOperationException("Circular dependency while making " + contract.Name);
            making = true;
            try { return make(this); }
            finally { making = false; }
        }
    }

    public class TypeFilter
    {
        internal IEnumerable<Type> Types = Enumerable.Empty<Type>();

        public TypeFilter AllTypes()
        {
            Types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetTypes());
            return this;
        }

        public TypeFilter DerivingFrom<T>()
        {
            Types = Types.Where(t => t != typeof(T) && typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
            return this;
        }
    }

    public class FactoryBinder<TParam, TContract>
    {
        readonly DiContainer container;
        internal Func<TParam, TContract> create;

        internal FactoryBinder(DiContainer container)
        {
            this.container = container;
            create = p => (TContract)container.Instantiate(typeof(TContract), p);
        }

        /// <summary>Create goes to one TCustom, made by the container on first use.</summary>
        public FactoryBinder<TParam, TContract> FromFactory<TCustom>() where TCustom : IFactory<TParam, TContract>
        {
            IFactory<TParam, TContract> custom = null;
            create = p => (custom ??= container.Instantiate<TCustom>()).Create(p);
            return this;
        }

        /// <summary>Each Create copies the prefab; the argument goes to the TContract component's injection.</summary>
        public FactoryBinder<TParam, TContract> FromComponentInNewPrefab(UnityEngine.Object prefab)
        {
            create = p => (TContract)container.InstantiatePrefab(prefab, typeof(TContract), null, new object[] { p });
            return this;
        }
    }
}
