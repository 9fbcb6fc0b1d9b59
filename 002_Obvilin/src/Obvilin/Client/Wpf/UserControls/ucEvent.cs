/*
 * Event arguments that carry a single string key, read and written through the lower-case key
 * property; the key starts as null.
 */
using System;

namespace Obvilin.Client.Wpf.UserControls
{
    public class ucEvent : EventArgs
    {
        private string _key;
        public ucEvent()
        {
        }

        public string key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }
    }
}
