/*
 * Gives each class T one shared instance, created lazily with double-checked locking. ReInitialize
 * drops the instance so that the next Instance access runs T's constructor again.
 */
namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class Singleton<T> where T : class, new()
    {
        /// <summary>
        /// Shared with subclasses such as ScriptManager, which also lock on it.
        /// </summary>
        protected static object _syncRoot = new object();

        private static volatile T _instance = default(T);

        public static T Instance
        {
            get
            {
                // The second check inside the lock stops two threads that both saw null from each
                // creating an instance.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new T();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Existing references to the old instance stay usable; only later Instance calls get a new
        /// one.
        /// </summary>
        public static void ReInitialize()
        {
            lock (_syncRoot)
            {
                _instance = default(T);
            }
        }
    }
}
