/*
 * Abstract base with no members, so different Winlogon row types can be held and handled as one
 * type.
 */
namespace Obvilin.ClientCommon.WPF
{
    //---------------------------------------------------------------------------------------------//

    public abstract class WinlogonLoginFailRow
    {
        protected WinlogonLoginFailRow()
        {
            
        }
    }

    //---------------------------------------------------------------------------------------------//
}
