/*
 * Provides one lazily created instance for each type T, built by reflection from T's non-public
 * parameterless constructor. Creation uses double-checked locking on a lock object that is
 * separate for each closed type T. Each new instance other than the SingletonManager itself is
 * registered with SingletonManager, so it can be disposed at shutdown.
 */
namespace OSLoader
{
    using System;
    using System.Reflection;

    // *******************************************************************************
    // * Class: Singleton<T>
    // **
    // * Description:
    // **
    // * Notes:   
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public static class Singleton<T> where T : class
    {
        /// <summary>
        /// Volatile, so a thread that sees a non-null value on the unlocked check also sees the
        /// fully constructed instance.
        /// </summary>
        private static volatile T      m_clsInstance;
        private static          object m_clsLockObj = new Object();
        
        // ***************************************************************************
        // * Instance  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        [System.Diagnostics.DebuggerHidden]
        public static T Instance()
        {
            // Once the instance exists, this check returns it without taking the lock.
            if (m_clsInstance == null)
            {
                lock (m_clsLockObj)
                {
                    // Checked again under the lock, because another thread may have created the
                    // instance while this one was waiting.
                    if (m_clsInstance == null)
                    {
                        // we're not using T() constructor because of compiler warning about it
                        // specifically to standart/generic (non-overloaded) T() constructors
                        Type clsType = typeof(T);
                        // Only non-public instance constructors without parameters are searched,
                        // so a type with just a public constructor fails here.
                        ConstructorInfo clsCtor = clsType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null,
                                                                         new Type[0], null);

                        if (clsCtor == null)
                        {
                            // Nothing is stored when this throws, so every later call throws the
                            // same way.
                            throw new NotSupportedException(String.Format("No private/static no-args constructor in {0}",clsType.Name));
                        }

                        // instantiate object
                        m_clsInstance = clsCtor.Invoke(null) as T;
                        
                        // register new singleton object in singleton manager
                        if (!(m_clsInstance is SingletonManager))
                        {
                            // The manager is left out so it never appears in its own list; it
                            // comes through Singleton<SingletonManager>, whose lock is separate
                            // from this T's.
                            SingletonManager.Instance().Register(m_clsInstance);
                        }
                    }
                }
            }

            // The same object is returned on every call for this T after the first creation.
            return m_clsInstance;
        }
    }
}
