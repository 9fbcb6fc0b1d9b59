/*
 * Constants for association files and their open-file dialog filters.
 */
namespace Obvilin.Service.Shared
{
	internal static class FileConstants
	{
		public const string AssociationFileExtension = "obvilinAssociation";
		/// <summary>
		/// Uses the file dialog filter format of a description, a bar, then a pattern.
		/// </summary>
		public const string AssociationFileDialogFilter = "Obvilin Account Association file|*.obvilinAssociation";
		/// <summary>
		/// Accepts only a file named adopt.obvilinAssociation.
		/// </summary>
		public const string AssociationFileDialogFilterOnlyAdopt = "Obvilin Account Association file|adopt.obvilinAssociation";
	}
}
