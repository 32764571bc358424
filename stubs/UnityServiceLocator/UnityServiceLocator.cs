// Stand-in for the UnityServiceLocator adapter (package Unity.ServiceLocation, not served here):
// a CommonServiceLocator 2 service locator that resolves everything through a Unity 5 container.
using System;
using System.Collections.Generic;
using CommonServiceLocator;

namespace Unity.ServiceLocation
{
    /// <summary>
    /// Service locator over an <see cref="IUnityContainer"/>.
    /// </summary>
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer m_container;

        public UnityServiceLocator(IUnityContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            m_container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return m_container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return m_container.ResolveAll(serviceType);
        }
    }
}
