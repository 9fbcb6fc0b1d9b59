/*
 * Binds the generic status result to PlainStatus; three result types here build on it.
 */
namespace Obvilin.Common.BackendTypes {
    public class PlainResult_v1 : ResultWithStatus<PlainStatus> {
        public PlainResult_v1() {
        }
    }
}
