// Part of the Zenject stand-in: what the container injects into one type (constructor, [Inject] members), found once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    internal class InjectTypeInfo
    {
        const BindingFlags DeclaredInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, InjectTypeInfo> cache = new Dictionary<Type, InjectTypeInfo>();

        public ConstructorInfo Constructor;
        /// <summary>Fields and properties, base classes first.</summary>
        public readonly List<MemberInfo> Members = new List<MemberInfo>();
        /// <summary>Methods, base classes first.</summary>
        public readonly List<MethodInfo> Methods = new List<MethodInfo>();

        public static InjectTypeInfo Get(Type type)
        {
            InjectTypeInfo info;
            if (!cache.TryGetValue(type, out info))
            {
                info = new InjectTypeInfo(type);
                cache[type] = info;
            }
            return info;
        }

        public static InjectAttributeBase Attribute(ICustomAttributeProvider member)
        {
            var attributes = member.GetCustomAttributes(typeof(InjectAttributeBase), true);
            return attributes.Length > 0 ? (InjectAttributeBase)attributes[0] : null;
        }

        InjectTypeInfo(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                chain.Insert(0, t);
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(DeclaredInstance))
                    if (Attribute(f) != null)
                        Members.Add(f);
                foreach (var p in t.GetProperties(DeclaredInstance))
                    if (Attribute(p) != null)
                        Members.Add(p);
                foreach (var m in t.GetMethods(DeclaredInstance))
                    if (Attribute(m) != null)
                        Methods.Add(m);
            }
            if (!type.IsAbstract && !type.IsInterface)
                Constructor = ChooseConstructor(type);
        }

        /// <summary>The one marked [Inject]; else the only one; else the only public one; else the one with the
        /// fewest parameters.</summary>
        static ConstructorInfo ChooseConstructor(Type type)
        {
            var all = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var marked = all.FirstOrDefault(c => Attribute(c) != null);
            if (marked != null)
                return marked;
            if (all.Length == 1)
                return all[0];
            var publicOnes = all.Where(c => c.IsPublic).ToArray();
            if (publicOnes.Length == 1)
                return publicOnes[0];
            return (publicOnes.Length > 0 ? publicOnes : all).OrderBy(c => c.GetParameters().Length).FirstOrDefault();
        }
    }
}
