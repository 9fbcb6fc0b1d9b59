/*
 * Empty abstract base type whose only member is a protected parameterless constructor.
 */
using System.Net.Http;
using System.Net.WebSockets;
using Microsoft.Extensions.Logging;

public abstract class EntityBase2
{
    protected EntityBase2()
    {
    }
}
