// Stand-in for the ServiceWrapper channel helper, which no package registry serves: it opens a
// net.tcp session channel to net.tcp://{server}/{service}, where server is host:port.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace KactusDiscovery
{
  public class ServiceWrapper<T>
  {
    public T Channel { get; private set; }

    public ServiceWrapper(string server, string service)
    {
      var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + server + "/" + service));
      KnownTypesSerializerBehavior.Apply(factory.Endpoint);
      Channel = factory.CreateChannel();
    }
  }

  /// <summary>
  /// Hands each operation's known types to its serializer: Mono drops [ServiceKnownType] of
  /// synchronous operations, so an object[] inside an object slot would not serialize.
  /// </summary>
  public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
  {
    private readonly OperationDescription operation;

    public KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
    {
      this.operation = operation;
    }

    public static void Apply(ServiceEndpoint endpoint)
    {
      foreach (var operation in endpoint.Contract.Operations)
      {
        operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
        operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
      }
    }

    public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
    {
      return base.CreateSerializer(type, name, ns, knownTypes.Union(operation.KnownTypes).ToList());
    }

    public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
    {
      return base.CreateSerializer(type, name, ns, knownTypes.Union(operation.KnownTypes).ToList());
    }
  }
}
