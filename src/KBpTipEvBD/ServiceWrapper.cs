using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal al servidor de aplicaciones en la dirección base seguida del nombre del servicio
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string direccion, string servicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress(direccion + "/" + servicio));
            // This must run before CreateChannel, because the factory opens there and its
            // description can no longer change.
            SerializadorTiposConocidos.Aplicar(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Serializador de cada operación hecho con los tipos conocidos de esa operación (Mono no los toma de ServiceKnownType)
    /// </summary>
    public class SerializadorTiposConocidos : DataContractSerializerOperationBehavior
    {
        private OperationDescription operacion;

        public SerializadorTiposConocidos(OperationDescription operacion) : base(operacion)
        {
            this.operacion = operacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            // The list is copied so the one WCF passes in is not modified.
            List<Type> tipos = new List<Type>(knownTypes);
            tipos.AddRange(operacion.KnownTypes);
            return new DataContractSerializer(type, name, ns, tipos);
        }

        /// <summary>
        /// Pone este serializador en lugar del de por defecto en cada operación del endpoint
        /// </summary>
        public static void Aplicar(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                // The default is removed first so each operation ends with exactly one serializer
                // behavior.
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorTiposConocidos(operacion));
            }
        }
    }
}
