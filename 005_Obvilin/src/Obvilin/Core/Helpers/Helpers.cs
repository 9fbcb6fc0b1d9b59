// The local database files import this namespace for helpers that now live elsewhere; it holds no
// types of its own.
namespace Obvilin.Core.Helpers
{
}
