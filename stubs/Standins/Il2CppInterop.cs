// Stand-in for Il2CppInterop: records the classes registered with IL2CPP, so
// that the engine stand-in refuses a mod component that was not registered.
using System;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        internal static readonly HashSet<Type> Registered = new();

        public static void RegisterTypeInIl2Cpp<T>() where T : class => Registered.Add(typeof(T));
    }
}
