/*
 * Result carrying an array of found product entries; the array is stored by reference and is null
 * until assigned.
 */
namespace Obvilin.Common.BackendTypes {
    using MsgPack.Serialization;

    public class FoundProductInfoResult_v1 : Result {
        FoundProductInfo_v1[] _foundProductInfos;

        public FoundProductInfoResult_v1() {
        }

        public FoundProductInfo_v1[] FoundProductInfos {
            get { return _foundProductInfos; }
            set { _foundProductInfos = value; }
        }
    }
}
