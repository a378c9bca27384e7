/*
 * Extends Window with SetWindowIcon, whose empty body leaves the window unchanged.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using WindowId = Microsoft.UI.WindowId;

namespace CymeMex;


/// <summary>
/// Hides this class from editor completion lists.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class WindowExtensions
{
	public static void SetWindowIcon(this Window window)
	{

	}
}
