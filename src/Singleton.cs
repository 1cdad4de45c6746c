namespace MELLAFEN
{
    /// <summary>
    /// A plain class with one shared instance, made on first use.
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T _instance;

        public static T Instance => _instance ??= new T();
    }
}
