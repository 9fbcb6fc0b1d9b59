/*
 * Declares an async evaluator with fourteen methods, each taking a ServiceUrl plus one input value
 * and returning a nullable tuple whose first item is a bool. Tuples have two to four items, and
 * some carry an optional result object as their second item.
 */
using System.Threading.Tasks;

internal interface IRuleEvaluator
{
    Task<(bool, bool, bool)?> EvaluateWithMvAsync(ServiceUrl serviceUrl, ResourceGroup value);
    Task<(bool, bool, bool)?> EvaluateWithBniAsync(ServiceUrl serviceUrl, bni value);
    Task<(bool, bool)?> EvaluateWithAicAsync(ServiceUrl serviceUrl, aic value);
    Task<(bool, bs?, bool)?> EvaluateWithBcnAsync(ServiceUrl serviceUrl, bcn value);
    Task<(bool, blx?, bool)?> EvaluateWithAmnAsync(ServiceUrl serviceUrl, GroupMembership value);
    Task<(bool, bool, bool)?> EvaluateWithApxAsync(ServiceUrl serviceUrl, apx value);
    Task<(bool, bool, bool)?> EvaluateWithBlzAsync(ServiceUrl serviceUrl, blz value);
    /// <summary>
    /// Has the same input and result types as EvaluateWithBlzAsync, so the two are interchangeable
    /// by type.
    /// </summary>
    Task<(bool, bool, bool)?> EvaluateWithBlzAlternateAsync(ServiceUrl serviceUrl, blz value);
    Task<(bool, bool)?> EvaluateWithGjAsync(ServiceUrl serviceUrl, GroupSnapshot value);
    Task<(bool, QueryResponse?, bool)?> EvaluateWithUdAsync(ServiceUrl serviceUrl, BatchResult value);
    Task<(bool, apf?, bool)?> EvaluateWithAtcAsync(ServiceUrl serviceUrl, ChangeBatch value);
    /// <summary>
    /// The only four-item result, with a second trailing bool after the optional bundle.
    /// </summary>
    Task<(bool, SnapshotBundle?, bool, bool)?> EvaluateWithAknAsync(ServiceUrl serviceUrl, akn value);
    Task<(bool, bool, bool)?> EvaluateWithAzwAsync(ServiceUrl serviceUrl, azw value);
    Task<(bool, aax?, bool)?> EvaluateWithCjAsync(ServiceUrl serviceUrl, cj value);
}
