/*
 * Builds request URLs by joining a fixed base address with an endpoint path that must start with
 * '/'.
 */
using System;
using System.Net.Http;

namespace Obvilin.Backend.Client {

    internal class URLCombiner {

        private readonly string _base;

        public URLCombiner(string @base) {
            // Trailing slashes are trimmed so that joining with a leading-slash path never doubles
            // the slash: "srv/" plus "/a" gives "srv/a".
            _base = @base.TrimEnd('/');
        }

        public string PathToEndpoint(string absoluteEndpoint) {
            if (absoluteEndpoint == null) {
                throw new ArgumentNullException(nameof(absoluteEndpoint));
            }
            if (!absoluteEndpoint.StartsWith('/')) {
                throw new ArgumentException("Endpoint path must begin with '/'. Was: " + absoluteEndpoint, nameof(absoluteEndpoint));
            }
            // An endpoint containing "@fake=" ignores the base, and the text after the marker goes
            // first: "/a@fake=other" gives "other/a". Any text after a second marker is dropped.
            if (absoluteEndpoint.Contains("@fake=")) {
                var parts = absoluteEndpoint.Split("@fake=");
                var append = parts[0];
                var prepend = parts[1];
                return $"{prepend}{append}";
            } else {
                return $"{_base}{absoluteEndpoint}";
            }
        }

    }

}
