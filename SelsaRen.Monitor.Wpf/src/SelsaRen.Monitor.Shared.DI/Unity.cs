namespace SelsaRen.Monitor.Shared.DI
{
    /// <summary>
    /// The application's Unity container. The package's namespace is also called Unity, so its
    /// types are named with global:: here.
    /// </summary>
    public static class Unity
    {
        private static readonly global::Unity.IUnityContainer s_container = new global::Unity.UnityContainer();

        public static global::Unity.IUnityContainer Container
        {
            get { return s_container; }
        }

        /// <summary>
        /// Registers T to be built by the container, a new instance on every resolve.
        /// </summary>
        public static void RegisterType<T>()
        {
            global::Unity.UnityContainerExtensions.RegisterType<T>(s_container);
        }
    }
}
