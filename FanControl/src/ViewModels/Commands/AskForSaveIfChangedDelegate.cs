/*
 * Asks about pending changes and returns a SaveResult; the flag asks for a reload when changes are
 * discarded.
 */
using System.Threading.Tasks;

namespace FanControl.ViewModels.Commands;

public delegate Task<SaveResult> AskForSaveIfChangedDelegate(bool reloadOnDiscard);
