/*
 * Carries the outcome of a backend call as one of three states, Successful, NotValidResponse or
 * Failure, together with a value that can only be read on success. AuthenticatedResult and
 * UnAuthenticatedResult are built the same way but keep separate outcome enums, so the two kinds
 * cannot be mixed. Instances come only from the static factories. Callers then read Result
 * directly, run a callback through WhenSuccessful, map the value with Pluck, or branch on all
 * three outcomes with HandleNonNull or HandleNonNullAsync.
 */
using System;
using System.Threading.Tasks;

namespace Obvilin.Backend.Client {
    /// <summary>
    /// The constructor is private, so the three factories are the only way to build one; the two
    /// non-successful factories store default(T), which is null for reference types and 0 for
    /// numbers.
    /// </summary>
    internal class AuthenticatedResult<T> {

        public AuthenticatedResultOutcome Outcome { get; }
        private readonly T _result;
        /// <summary>
        /// Guards the stored value: reading it on a NotValidResponse or Failure outcome throws
        /// InvalidOperationException instead of handing back the placeholder default.
        /// </summary>
        public T Result {
            get {
                if (Outcome == AuthenticatedResultOutcome.Successful) {
                    return _result;
                } else {
                    throw new InvalidOperationException("no result when authentication failed");
                }
            }
        }

        public static AuthenticatedResult<T> NotValidResponse() => new AuthenticatedResult<T>(default(T), AuthenticatedResultOutcome.NotValidResponse);
        public static AuthenticatedResult<T> Successful(T result) => new AuthenticatedResult<T>(result, AuthenticatedResultOutcome.Successful);
        public static AuthenticatedResult<T> Failure() => new AuthenticatedResult<T>(default(T), AuthenticatedResultOutcome.Failure);

        private AuthenticatedResult(T result, AuthenticatedResultOutcome outcome) {
            _result = result;
            Outcome = outcome;
        }

        /// <summary>
        /// Runs withResult on success and otherwise calls the optional otherwise callback. That
        /// callback receives the raw field, and so default(T), because a non-successful instance
        /// never holds a real value; passing no otherwise callback means failures are ignored.
        /// </summary>
        public void WhenSuccessful(
            Action<T> withResult,
            Action<T> otherwise = null
        ) {
            if (Outcome == AuthenticatedResultOutcome.Successful) {
                withResult(_result);
            } else {
                otherwise?.Invoke(_result);
            }
        }

    }

    /// <summary>
    /// Same shape as AuthenticatedResult, but WhenSuccessful has no fallback callback, so a
    /// non-successful outcome passes through it with no effect.
    /// </summary>
    internal class UnAuthenticatedResult<T> {

        public UnAuthenticatedResultOutcome Outcome { get; }
        private readonly T _result;
        public T Result {
            get {
                if (Outcome == UnAuthenticatedResultOutcome.Successful) {
                    return _result;
                } else {
                    throw new InvalidOperationException("no result when authentication failed");
                }
            }
        }

        public static UnAuthenticatedResult<T> NotValidResponse() => new UnAuthenticatedResult<T>(default(T), UnAuthenticatedResultOutcome.NotValidResponse);
        public static UnAuthenticatedResult<T> Successful(T result) => new UnAuthenticatedResult<T>(result, UnAuthenticatedResultOutcome.Successful);
        public static UnAuthenticatedResult<T> Failure() => new UnAuthenticatedResult<T>(default(T), UnAuthenticatedResultOutcome.Failure);

        private UnAuthenticatedResult(T result, UnAuthenticatedResultOutcome outcome) {
            _result = result;
            Outcome = outcome;
        }

        public void WhenSuccessful(
            Action<T> withResult
        ) {
            if (Outcome == UnAuthenticatedResultOutcome.Successful) {
                withResult(_result);
            }
        }

    }

    internal static class AuthenticatedResultExtensions {

        /// <summary>
        /// Maps a successful value through select and carries either failure state across
        /// unchanged, without calling select. Example: a Successful result holding a response
        /// plucked with r =&gt; r.Name gives Successful(name), while a Failure stays a Failure of
        /// the new type.
        /// </summary>
        internal static AuthenticatedResult<TPlucked> Pluck<T, TPlucked>(this AuthenticatedResult<T> result, Func<T, TPlucked> select) {
            // The pattern only fails when result is null, so a null receiver becomes
            // NotValidResponse instead of throwing.
            if (result is AuthenticatedResult<T> typedResult) {
                if (typedResult.Outcome == AuthenticatedResultOutcome.NotValidResponse) {
                    return AuthenticatedResult<TPlucked>.NotValidResponse();
                } else if (typedResult.Outcome == AuthenticatedResultOutcome.Failure) {
                    return AuthenticatedResult<TPlucked>.Failure();
                } else {
                    return AuthenticatedResult<TPlucked>.Successful(select(typedResult.Result));
                }
            } else {
                return AuthenticatedResult<TPlucked>.NotValidResponse();
            }
        }

        /// <summary>
        /// Calls exactly one of the three handlers and returns its value. Failure and
        /// NotValidResponse are tested first, so only the remaining outcome reaches handleSuccess
        /// and the Result getter.
        /// </summary>
        internal static TResult HandleNonNull<T, TResult>(this AuthenticatedResult<T> result, Func<T, TResult> handleSuccess, Func<TResult> handleFailure, Func<TResult> handleNotValidResponse)
        {
            if (result.Outcome == AuthenticatedResultOutcome.Failure)
            {
                return handleFailure();
            }
            else if (result.Outcome == AuthenticatedResultOutcome.NotValidResponse)
            {
                return handleNotValidResponse();
            }
            else
            {
                return handleSuccess(result.Result);
            }
        }

        /// <summary>
        /// Only the success path is awaited; the two failure handlers are synchronous, and their
        /// values are wrapped in the returned task.
        /// </summary>
        internal static async Task<TResult> HandleNonNullAsync<T, TResult>(this AuthenticatedResult<T> result, Func<T, Task<TResult>> handleSuccess, Func<TResult> handleFailure, Func<TResult> handleNotValidResponse)
        {
            if (result.Outcome == AuthenticatedResultOutcome.Failure)
            {
                return handleFailure();
            }
            else if (result.Outcome == AuthenticatedResultOutcome.NotValidResponse)
            {
                return handleNotValidResponse();
            }
            else
            {
                return await handleSuccess(result.Result);
            }
        }


        /// <summary>
        /// Mirrors the authenticated Pluck for UnAuthenticatedResult, with the same rule that a
        /// null receiver becomes NotValidResponse.
        /// </summary>
        internal static UnAuthenticatedResult<TPlucked> Pluck<T, TPlucked>(this UnAuthenticatedResult<T> result, Func<T, TPlucked> select) {
            if (result is UnAuthenticatedResult<T> typedResult) {
                if (typedResult.Outcome == UnAuthenticatedResultOutcome.NotValidResponse) {
                    return UnAuthenticatedResult<TPlucked>.NotValidResponse();
                } else if (typedResult.Outcome == UnAuthenticatedResultOutcome.Failure) {
                    return UnAuthenticatedResult<TPlucked>.Failure();
                } else {
                    return UnAuthenticatedResult<TPlucked>.Successful(select(typedResult.Result));
                }
            } else {
                return UnAuthenticatedResult<TPlucked>.NotValidResponse();
            }
        }

        /// <summary>
        /// Same three-way dispatch as the authenticated version, keyed on
        /// UnAuthenticatedResultOutcome.
        /// </summary>
        internal static TResult HandleNonNull<T, TResult>(this UnAuthenticatedResult<T> result, Func<T, TResult> handleSuccess, Func<TResult> handleFailure, Func<TResult> handleNotValidResponse)
        {
            if (result.Outcome == UnAuthenticatedResultOutcome.Failure)
            {
                return handleFailure();
            }
            else if (result.Outcome == UnAuthenticatedResultOutcome.NotValidResponse)
            {
                return handleNotValidResponse();
            }
            else
            {
                return handleSuccess(result.Result);
            }
        }

        internal static async Task<TResult> HandleNonNullAsync<T, TResult>(this UnAuthenticatedResult<T> result, Func<T, Task<TResult>> handleSuccess, Func<TResult> handleFailure, Func<TResult> handleNotValidResponse)
        {
            if (result.Outcome == UnAuthenticatedResultOutcome.Failure)
            {
                return handleFailure();
            }
            else if (result.Outcome == UnAuthenticatedResultOutcome.NotValidResponse)
            {
                return handleNotValidResponse();
            }
            else
            {
                return await handleSuccess(result.Result);
            }
        }

    }

}
