/*
 * Third license check result, adding a MaskData flag to v2 that defaults to false.
 */
namespace Obvilin.Common.BackendTypes {

    public class CheckLicenseResult_v3 : CheckLicenseResult_v2 {
        bool _maskData;

        public CheckLicenseResult_v3() {
        }

        public bool MaskData {
            get { return _maskData; }
            set { _maskData = value; }
        }
    }
}
