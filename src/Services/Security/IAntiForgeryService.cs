/*
 * Validates anti-forgery for the current call, returning a bool and a string together.
 */
using System;

namespace SelteRo.Common2.Services.Security
{
    public interface IAntiForgeryService
    {
        Tuple<bool, string> Validate();
    }
}
