/*
 * A starting change count paired with a callback. Each Done call passes this token to that
 * callback again.
 */
using DiffLib;
using System;

namespace Obvilin.Service.Shared.BlipData
{
    public class HoldChangesToken
    {
        int _startChangeCounter;
        readonly Action<HoldChangesToken> _whenDone;

        public HoldChangesToken(int startChangeCounter, Action<HoldChangesToken> whenDone)
        {
            _startChangeCounter = startChangeCounter;
            _whenDone = whenDone;
        }

        public void Done() => _whenDone(this);
    }
}
