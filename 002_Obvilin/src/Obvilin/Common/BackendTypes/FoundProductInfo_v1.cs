/*
 * Pairs a product Guid with a display label, each marked for Json.NET under its own name.
 */
namespace Obvilin.Common.BackendTypes {
    using System;

    using Newtonsoft.Json;

    public class FoundProductInfo_v1 {
        Guid _foundProductID;
        string _foundProductLabel;

        public FoundProductInfo_v1() {
        }

        /// <summary>
        /// Guid.Empty unless set; Json.NET writes it as a hyphenated string.
        /// </summary>
        [JsonProperty]
        public Guid FoundProductID {
            get { return _foundProductID; }
            set { _foundProductID = value; }
        }

        [JsonProperty]
        public string FoundProductLabel {
            get { return _foundProductLabel; }
            set { _foundProductLabel = value; }
        }
    }
}
