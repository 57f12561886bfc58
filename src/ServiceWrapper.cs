using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the application server at net.tcp://host:port/{contract name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            // The contract requires a session, which NetTcpBinding carries.
            ChannelFactory<T> lvFactory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            KnownTypesSerializerBehavior.Apply(lvFactory.Endpoint.Contract);
            Channel = lvFactory.CreateChannel();
        }

        public T Channel { get; private set; }
    }

    /// <summary>
    /// Mono's WCF drops the contract's [ServiceKnownType] for synchronous operations, so an object[]
    /// in a slot typed object would not serialize; this hands each operation's own known types to
    /// its serializer. Used by the client and by the server that hosts the contract.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        public KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }

        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription lvOperation in contract.Operations)
            {
                lvOperation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                lvOperation.Behaviors.Add(new KnownTypesSerializerBehavior(lvOperation));
            }
        }
    }
}
