/*
 * Keeps a list of the singletons created through Singleton<T> and disposes them in reverse
 * creation order when Dispose is called, as Program.Main does at exit. Its own single instance
 * also comes from Singleton<T>, which keeps it out of the list. Dispose runs the managed and
 * unmanaged cleanup once and suppresses finalization. The finalizer runs only the unmanaged part,
 * so registered objects are not touched from the finalizer thread.
 */
namespace OSLoader
{
    using System;
    using System.Collections.Generic;

    // *******************************************************************************
    // * Class: SingletonManager
    // **
    // * Description: Manages creation and destruction of a Singletin classes
    // **
    // * Notes: Singletons should be registered here through uniqie call to Register()
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public sealed class SingletonManager : IDisposable
    {
        /// <summary>
        /// Items are added in creation order, which DisposeManaged reverses; the list also serves
        /// as the lock object for Register.
        /// </summary>
        private List<Object> m_aclsSingletons = new List<Object>();
        /// <summary>
        /// Set after the first cleanup, so repeated Dispose calls or a later finalizer do nothing.
        /// </summary>
        private bool         m_bIsDisposed;
       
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
        public static SingletonManager Instance()
        {
            // just to make SingletonManager.Instance() call avail
            return Singleton<SingletonManager>.Instance();
        }

        // ***************************************************************************
        // * C'tor  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        private SingletonManager()
        {
        }

        // ***************************************************************************
        // * SingleTonMgr D'tor  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        ~SingletonManager()
        {
            // During finalization other managed objects may already be finalized, so only the
            // unmanaged part runs.
            Dispose(Utils.DisposeOption.eDISPOSE_UNMANAGED);
        }
        
        // ***************************************************************************
        // * Register  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        [System.Diagnostics.DebuggerHidden]
        public void Register(Object clsSingleton)
        {
            // Singleton<T> locks per type, so two different types can register at the same time;
            // this lock keeps their Add calls from overlapping.
            lock(m_aclsSingletons)
            {
               m_aclsSingletons.Add(clsSingleton);
            }
        }

        // ***************************************************************************
        // * MSingleTonMgr: On Dispose  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        public void Dispose()
        {
            // A public Dispose cleans up both managed and unmanaged parts.
            Dispose(Utils.DisposeOption.eDISPOSE_ALL);
            // After a full cleanup the finalizer has nothing left to do, so it is removed from
            // finalization.
            GC.SuppressFinalize(this);
        }

        // ***************************************************************************
        // * Dispose  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        private void Dispose(Utils.DisposeOption eDisposeOption)
        {
            // The flag makes cleanup run at most once, whichever of Dispose or the finalizer comes
            // first.
            if (!m_bIsDisposed)
            {
                switch(eDisposeOption)
                {
                    // This option comes from the finalizer.
                    case Utils.DisposeOption.eDISPOSE_UNMANAGED:
                    {
                        DisposeUnmanaged();
                        break;
                    }
                    // Any other option, including eDISPOSE_ALL from the public Dispose, cleans up
                    // the managed objects before the unmanaged part.
                    default:
                    {
                        DisposeManaged();
                        DisposeUnmanaged();
                        break;
                    }
                }
                
                // Set even when only the unmanaged part ran.
                m_bIsDisposed = true;
            }
        }

        // ***************************************************************************
        // * DisposeManaged  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        private void DisposeManaged()
        {
            // Reversing in place makes the most recently created singleton go first; for example,
            // with A registered before B, B is disposed before A.
            m_aclsSingletons.Reverse();

            // dispose all managed Singletons
            foreach (Object clsSingleton in m_aclsSingletons)
            {
                // Registered objects that don't implement IDisposable are skipped.
                IDisposable IfDisposable = clsSingleton as IDisposable;
                if (IfDisposable != null)
                {
                    // Each IDisposable singleton is disposed through Utils.SafeDispose.
                    Utils.SafeDispose(IfDisposable);
                }
            }

            // Clearing drops the references, so the disposed singletons are no longer held by the
            // manager.
            m_aclsSingletons.Clear();
        }

        // ***************************************************************************
        // * DisposeUnmanaged  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        private void DisposeUnmanaged()
        {
        }
    }
}
