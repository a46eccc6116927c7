/*
 * Gives each type T one lazily created shared Instance, built on first read through Activator with
 * non-public access allowed, so T may keep its parameterless constructor non-public.
 */
namespace zzShared.vpBaseClasses
{
    using System;
    public abstract class vpSingletonBase<T> where T : class
    {
        private static readonly Lazy<T> lazyInstance = new Lazy<T>(() => vpSingletonBase<T>.CreateInstanceOfT());
        public static T Instance
        {
            get
            {
                return lazyInstance.Value;
            }
        }
        static T CreateInstanceOfT()
        {
            var inst = Activator.CreateInstance(typeof(T), true);

            return inst is T ? inst as T : null;
        }
        protected vpSingletonBase() { }
    }
}
