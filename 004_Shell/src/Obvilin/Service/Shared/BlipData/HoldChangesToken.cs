/*
 * Carries a start counter and a callback; Done passes the token back to that callback, and each
 * further Done call invokes it again.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
    public class HoldChangesToken
    {
        private int _startChangeCounter;

        private readonly Action<HoldChangesToken> _whenDone;

        public HoldChangesToken(int startChangeCounter,
            Action<HoldChangesToken> whenDone)
        {
            _startChangeCounter = startChangeCounter;
            _whenDone = whenDone;
        }

        public void Done()
        {
            _whenDone(this);
        }
    }
}
