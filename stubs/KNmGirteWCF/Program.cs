// Stand-in for the Kactus application server: hosts IAppServiceWcf with ServiceHost over
// NetTcpBinding(SecurityMode.None) at net.tcp://localhost:port/, one KactusServer a session.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Collections.ObjectModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using ComBridge.ServiceReference;

namespace KNmGirteWCF
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8733";
            ServiceHost host = new ServiceHost(typeof(KactusServer), new Uri("net.tcp://localhost:" + port + "/"));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServiceWcf), new NetTcpBinding(SecurityMode.None), "");
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ObjectArraySerializerBehavior(operation));
            }
            host.Description.Behaviors.Add(new RelatedFaultBehavior());
            host.Open();
            Console.WriteLine("Kactus stand-in listening on " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    // Mono's WCF ignores [ServiceKnownType] on synchronous operations: object[] is added here.
    public class ObjectArraySerializerBehavior : DataContractSerializerOperationBehavior
    {
        public ObjectArraySerializerBehavior(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    // Mono's WCF sends a fault without RelatesTo, so the client never matches it to its call: set here.
    public class RelatedFaultBehavior : IServiceBehavior, IErrorHandler
    {
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (OperationContext.Current == null)
                return;
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
