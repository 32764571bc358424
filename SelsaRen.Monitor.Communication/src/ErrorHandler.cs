using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.ObjectModel;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Common.Logging;

namespace SelsaRen.Monitor.Communication
{
    /// <summary>
    /// Class represents exception handling error in communication  
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class ErrorHandler : IErrorHandler, IServiceBehavior 
    {
        #region Events
        /// <summary>
        /// Event fired when exception occured
        /// </summary>
        public event EventHandler<EventArgs<Exception>> ExceptionOccured;
        #endregion

        #region Overriden methods
        /// <summary>
        /// Host configure binding paramters method
        /// </summary>
        /// <param name="serviceDescription">Host description</param>
        /// <param name="serviceHostBase">Basic host</param>
        /// <param name="endpoints">Endpoint</param>
        /// <param name="bindingParameters">Binding params</param>
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Apply dispatch behaviour
        /// </summary>
        /// <param name="serviceDescription">Service description</param>
        /// <param name="serviceHostBase">Host</param>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // WCF calls this while the host opens. The handler is added to every channel
            // dispatcher, so errors from any endpoint reach it.
            foreach (ChannelDispatcherBase cdb in serviceHostBase.ChannelDispatchers)
            {
                // Only ChannelDispatcher exposes ErrorHandlers. Other ChannelDispatcherBase kinds
                // are skipped.
                ChannelDispatcher cd = cdb as ChannelDispatcher;
                if (cd != null)
                {
                    cd.ErrorHandlers.Add(this);
                }
            }
        }

        /// <summary>
        /// Handle an error case
        /// </summary>
        /// <param name="error">Exception</param>
        /// <returns>True if handeled</returns>
        public bool HandleError(Exception error)
        {
            // With no subscribers the error is not reported anywhere, but it still counts as
            // handled.
            if (ExceptionOccured != null)
                ExceptionOccured(this, new EventArgs<Exception>(error));
            // Returning true tells WCF the error is handled, so it does not abort the session or
            // instance context.
            return true;
        }

        /// <summary>
        /// Provide fault to client
        /// </summary>
        /// <param name="error">Exception</param>
        /// <param name="version">Version</param>
        /// <param name="fault">Message fault</param>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // The fault message is left unchanged, so the client receives the default fault WCF
            // builds. This runs before HandleError.
            Logger.Exception(error);
        }

        /// <summary>
        /// Validate
        /// </summary>
        /// <param name="serviceDescription">Service description</param>
        /// <param name="serviceHostBase">Service host base</param>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
        #endregion
    }
}
