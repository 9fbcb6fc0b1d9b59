/*
 * Defines an empty abstract row base and one concrete row type that is shared as a single instance
 * through Instance.
 */
namespace Obvilin.Client.Wpf.UserControls
{
	public abstract class SMTPFailRow
	{
		protected SMTPFailRow()
		{
		}
	}

	public class SMTPNewEntryRow : SMTPFailRow
	{
		public SMTPNewEntryRow()
		{

		}

		static SMTPNewEntryRow _instance = new SMTPNewEntryRow();

		public static SMTPNewEntryRow Instance
		{
			get
			{
				return _instance;
			}
		}
	}
}
