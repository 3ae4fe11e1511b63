/*
 * Carries a proxy server address, port and credentials; the setters are internal, so only code in
 * this assembly can fill them in.
 */
using System;

namespace SelteRo.Common2.Model.Dnn
{
    public class ProxySettings
    {
        public String Server { get; internal set; }
        public int Port { get; internal set; }
        public String Username { get; internal set; }
        public String Password { get; internal set; }
    }
}
