/*
 * Declares an empty configuration class with no members or behavior.
 */
using Newtonsoft.Json.Linq;

namespace SentryGame
{
    public class SentryRuntimeConfiguration
    {
    }
}
