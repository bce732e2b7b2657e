using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session channel of contract T to the application server at
    /// net.tcp://host:port/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        public ServiceWrapper(string host, string port)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            AddKnownTypes(factory.Endpoint.Contract);
        }

        /// <summary>
        /// Mono adds no serializer behaviour of its own, and without one its formatter knows none
        /// of an operation's [ServiceKnownType] types, so an object[] inside an object part can't
        /// be sent. .NET Framework always has one, and nothing changes there. The stand-in
        /// application server hosts the contract with this too.
        /// </summary>
        internal static void AddKnownTypes(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                if (operation.Behaviors.Find<DataContractSerializerOperationBehavior>() == null)
                {
                    operation.Behaviors.Add(new KnownTypesBehavior(operation));
                }
            }
        }

        public T Channel
        {
            get
            {
                return factory.CreateChannel();
            }
        }

        /// <summary>
        /// Builds each serializer of the operation with the operation's own known types.
        /// </summary>
        private class KnownTypesBehavior : DataContractSerializerOperationBehavior
        {
            private OperationDescription operation;

            public KnownTypesBehavior(OperationDescription operation) : base(operation)
            {
                this.operation = operation;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return base.CreateSerializer(type, name, ns, operation.KnownTypes);
            }
        }
    }
}
