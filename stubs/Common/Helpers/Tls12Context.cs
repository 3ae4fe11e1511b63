// Stand-in for the maker's PlantAnApp.Lib.Helpers.Security.Tls12Context: TLS 1.2 for outgoing calls while it is held.
using System;
using System.Net;

namespace PlantAnApp.Lib.Helpers.Security
{
    public sealed class Tls12Context : IDisposable
    {
        private readonly SecurityProtocolType previous;

        public Tls12Context()
        {
            previous = ServicePointManager.SecurityProtocol;
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        public void Dispose()
        {
            ServicePointManager.SecurityProtocol = previous;
        }
    }
}
