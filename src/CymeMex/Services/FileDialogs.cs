using CymeMex.ViewModels;

namespace CymeMex.Services;

/// <summary>
/// The open/save picker for a mapping file's path, starting in the documents library.
/// Yields <c>null</c> when cancelled. Hosted, so the screens' view models take it as an
/// abstraction.
/// </summary>
public sealed class FileDialogs : IFileDialogs
{
	/// <summary>
	/// Yields the chosen file's full path, or null when the picker is dismissed without a choice.
	/// </summary>
	public async Task<string?> PickOpenAsync()
	{
		var picker = new Windows.Storage.Pickers.FileOpenPicker
		{
			SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary
		};
		// Both spellings of the YAML extension are accepted on open, though save only offers the
		// longer one.
		picker.FileTypeFilter.Add(".yaml");
		picker.FileTypeFilter.Add(".yml");
		return (await picker.PickSingleFileAsync())?.Path;
	}

	public async Task<string?> PickSaveAsync(string suggestedName)
	{
		var picker = new Windows.Storage.Pickers.FileSavePicker
		{
			SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
			SuggestedFileName = Path.GetFileNameWithoutExtension(suggestedName)
		};
		picker.FileTypeChoices.Add("Re-Mapper mapping (YAML)", new List<string> { ".yaml" });
		return (await picker.PickSaveFileAsync())?.Path;
	}
}
