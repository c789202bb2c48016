/*
 * Declares asynchronous pairing, calibration and dialog operations that each take a control view
 * model and finish when the returned task completes.
 */
using FanControl.Domain;
using FanControl.Models;
using FanControl.Serializable.Interfaces;
using System.Threading.Tasks;

namespace FanControl.ViewModels.Utilities;

public interface IControlUtilities
{
    Task<ISensorSource?> AutomaticPairSingleFan(ControlViewModel controlViewModel);
    Task<ISensorSource?> PairSingleFanDialog(ControlViewModel controlViewModel, bool suggestAuto);
    Task<bool> ShowForceApplyDialog(ControlViewModel controlViewModel);
    Task<IResult<Calibration>> AutomaticCalibration(ControlViewModel controlViewModel);
    /// <summary>
    /// The returned array is nullable, so callers must handle null instead of calibration points.
    /// </summary>
    Task<CalibrationPoint[]?> EditFanCalibration(ControlViewModel controlViewModel, bool suggestAuto);
    Task ShowInvalidCalibrationDialog(IControlConfig controlViewModel, IFanCurveId fanCurveCommand);
}
