/*
 * Swaps the WCF DataContractSerializerOperationBehavior on an operation for a
 * PrimitiveContractSerializerOperationBehavior built from the same operation description. The swap
 * runs from both ApplyClientBehavior and ApplyDispatchBehavior, so client and service sides get it
 * alike, while the binding and validation hooks do nothing.
 */
using System;
using System.ServiceModel.Description;

public sealed class ReplaceDataContractBehaviorAttribute : Attribute, IOperationBehavior
{
    #region Public

    public ReplaceDataContractBehaviorAttribute()
    {
    }

    #endregion


    #region IOperationBehavior interface

    public void AddBindingParameters(OperationDescription _operationDesc, System.ServiceModel.Channels.BindingParameterCollection _bindingParameters)
    {
    }

    public void ApplyClientBehavior(OperationDescription _operationDesc, System.ServiceModel.Dispatcher.ClientOperation _clientOperation)
    {
        ReplaceDataContractSerializerOperationBehavior(_operationDesc);
    }

    public void ApplyDispatchBehavior(OperationDescription _operationDesc, System.ServiceModel.Dispatcher.DispatchOperation _dispatchOperation)
    {
        ReplaceDataContractSerializerOperationBehavior(_operationDesc);
    }

    public void Validate(OperationDescription _operationDesc)
    {
    }

    /// <summary>
    /// Replace the default ServiceModel behavior class with our own.
    /// </summary>
    private static void ReplaceDataContractSerializerOperationBehavior(OperationDescription _description)
    {
        DataContractSerializerOperationBehavior behavior =
            _description.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;

        // Nothing is added when the operation has no stock serializer behavior, so the swap
        // happens only where one existed.
        if (behavior != null)
        {
            // Removing first and then adding leaves the description with the replacement in place
            // of the stock behavior rather than beside it.
            _description.Behaviors.Remove(behavior);
            _description.Behaviors.Add(new PrimitiveContractSerializerOperationBehavior(_description));
        }
    }

    #endregion
}
