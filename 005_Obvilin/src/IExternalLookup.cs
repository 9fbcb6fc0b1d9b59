/*
 * Contract for two asynchronous external lookups, one by a three-string record and one by an id
 * query.
 */
using System.Threading.Tasks;

internal interface IExternalLookup
{
    Task<ReferenceMessage> LookupExternal(ThreeStringRecord record);

    Task<ExternalByIdResult> LookupExternalById(ExternalIdQuery query);
}
