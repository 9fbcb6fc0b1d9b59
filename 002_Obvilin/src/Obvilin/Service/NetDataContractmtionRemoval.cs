/*
 * Makes WCF operations marked with UseNetDataContractSerializerAttribute serialize with
 * NetDataContractSerializer instead of DataContractSerializer. Acting as an operation behavior,
 * the attribute swaps the operation's serializer behavior on both the client and the dispatch
 * side. The replacement behavior then hands out a NetDataContractSerializer for every type it is
 * asked about.
 */
namespace Obvilin.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.Xml;

    /// <remarks>
    /// Copied from http://stackoverflow.com/questions/1796572/sending-custom-exceptions-to-wcf-client-without-svcutil-exe-reference-modificati,
    /// which got it from https://wcfdataserializerhack.codeplex.com/SourceControl/changeset/view/00c50ab712c1#Src%2fNetDataContractSerializer.cs.
    /// </remarks>
    public class NetDataContractOperationBehavior : DataContractSerializerOperationBehavior
    {
        public NetDataContractOperationBehavior(OperationDescription operation)
            : base(operation)
        {
        }

        public NetDataContractOperationBehavior(OperationDescription operation, DataContractFormatAttribute dataContractFormatAttribute)
            : base(operation, dataContractFormatAttribute)
        {
        }

        /// <summary>
        /// The type and knownTypes arguments are ignored. NetDataContractSerializer writes CLR type
        /// information into the message, so both ends need the same types available.
        /// </summary>
        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new NetDataContractSerializer(name, ns);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new NetDataContractSerializer(name, ns);
        }
    }

    public class UseNetDataContractSerializerAttribute : Attribute, IOperationBehavior
    {
        #region Implementation of IOperationBehavior

        public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters)
        {
        }

        /// <summary>
        /// The swap runs on both the client proxy and the dispatcher, so each side reads and writes
        /// with the same serializer.
        /// </summary>
        public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy)
        {
            ReplaceDataContractSerializerOperationBehavior(description);
        }

        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch)
        {
            ReplaceDataContractSerializerOperationBehavior(description);
        }

        public void Validate(OperationDescription description)
        {
        }

        #endregion
        /// <summary>
        /// Only the first DataContractSerializerOperationBehavior found is replaced, and without
        /// one the description is left unchanged. The replacement is built from the description
        /// alone, with no DataContractFormatAttribute.
        /// </summary>
        private static void ReplaceDataContractSerializerOperationBehavior(OperationDescription description)
        {
            DataContractSerializerOperationBehavior dataContractBehavior = description.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
            if (dataContractBehavior != null)
            {
                description.Behaviors.Remove(dataContractBehavior);
                description.Behaviors.Add(new NetDataContractOperationBehavior(description));
            }
        }
    }
}
