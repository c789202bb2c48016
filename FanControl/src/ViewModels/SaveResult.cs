/*
 * Outcomes of a save prompt: no changes, cancelled, saved, or changes discarded.
 */
namespace FanControl.ViewModels;

public enum SaveResult
{
	NoChange,
	Cancel,
	Saved,
	Discarded
}
