using System.Net;

public static class EndpointExtensions
{
   /// <summary>
   /// True only when both endpoints are present and share an IP address, ports ignored; a missing
   /// endpoint pair yields false.
   /// </summary>
   public static bool HasSameAddress(this ConnectionInfo a)
   {
      (IPEndPoint, IPEndPoint)? endpoints = a.Endpoints;
      if (endpoints.HasValue)
      {
         (IPEndPoint, IPEndPoint) pair = endpoints.Value;
         if (pair.Item1.Address.Equals(pair.Item2.Address)) { return true; }
      }
      return false;
   }
}
