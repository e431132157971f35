/*
 * Reads the QuickBooks export settings from the source database and copies them, property by
 * property, into a new QuickBooksSettings object, or yields null when the source has none.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using Shared.Storage.QuickBooksSettings;
using System.Threading;

internal class QuickBooksSettingsMapper
{
	/// <summary>
	/// The cancellation token is only passed on to the reader, and callers must expect a null
	/// result.
	/// </summary>
	public static QuickBooksSettings LoadQuickBooksSettings(SourceDatabaseReader sourceReader, CancellationToken cancelationToken)
	{
		SourceQuickBooksExportSettings exportSettings = sourceReader.ReadQuickBooksExportSettings(cancelationToken);
		// A null read means no export settings exist in the source, so no settings object is
		// built.
		if (exportSettings == null)
			return null;

		// Any QuickBooksSettings property not assigned here keeps whatever value the type gives it
		// at construction.
		var quickBooksSettings = new QuickBooksSettings
		{
			CentsRounding = exportSettings.CentsRounding,
			LaborData = exportSettings.LaborData,
			NonBillableTagFilter = exportSettings.NonBillableTagFilter,
			Vendor = exportSettings.Vendor,
			VendorBillData = exportSettings.VendorBillData,
			PrioritizeTags = exportSettings.PrioritizeTags,
			RoundQuantityDecimals = exportSettings.RoundQuantityDecimals,
			RoundRate = exportSettings.RoundRate,
			ServiceItem = exportSettings.ServiceItem,
			ServiceItemAsMainProject = exportSettings.ServiceItemAsMainProject,
			ServiceItemAsSubProject = exportSettings.ServiceItemAsSubProject,
			ServiceItemAsSubSubProject = exportSettings.ServiceItemAsSubSubProject,
			ServiceItemAsTag = exportSettings.ServiceItemAsTag,
		};

		return quickBooksSettings;
	}
}
