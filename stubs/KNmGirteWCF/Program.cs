// Stand-in for the Kactus application server: hosts IAppServiceWcf with ServiceHost over
// NetTcpBinding(SecurityMode.None) at net.tcp://localhost:port/, one KactusServer a session.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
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
}
