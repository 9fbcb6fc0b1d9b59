/*
 * Row type with no data of its own, derived from the row base. A single shared instance is created
 * when the type is first used and is reached through Instance.
 */
namespace Obvilin.ClientCommon.WPF 
{
    //---------------------------------------------------------------------------------------------//

    public class WinlogonNewEntryRow : WinlogonLoginFailRow
    {
        //---------------------------------------------------------------------+-----------------------//

        public WinlogonNewEntryRow()
        {
        }

        //---------------------------------------------------------------------+-----------------------//
        //---------------------------------------------------------------------+-----------------------//
        //-- Singleton section
        private static readonly WinlogonNewEntryRow _instance = new WinlogonNewEntryRow();

        /// <summary>
        /// The constructor is public, so other instances can still be created. A reference
        /// comparison against Instance recognizes only this shared object.
        /// </summary>
        public static WinlogonNewEntryRow Instance
        {
            get { return _instance; }
        }
        //---------------------------------------------------------------------+-----------------------//
    }

    //---------------------------------------------------------------------------------------------//
}
