using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Asp.Versioning;

namespace Valrarix.Api.Util
{
    public static class ApiVersionService
    {
        /// <summary>
        /// The route prefixes ("v1", "v2", ...) of the API versions the controllers declare.
        /// </summary>
        public static IEnumerable<string> ApiVersions { get; } = typeof(ApiVersionService).Assembly.GetTypes()
            .SelectMany(type => type.GetCustomAttributes<ApiVersionAttribute>())
            .SelectMany(attribute => attribute.Versions)
            .Select(version => "v" + version.MajorVersion)
            .Distinct()
            .ToList();
    }
}
