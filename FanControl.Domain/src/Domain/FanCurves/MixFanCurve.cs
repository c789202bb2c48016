/*
 * Combines the commands of several other fan curves, chosen by id from a repository, using the
 * configured mix function: max, min, sum, average or subtract. The selected curves are looked up
 * again on every config update and whenever the repository's entities change. If the selection is
 * empty or any id fails to resolve, UpdateCommand returns null and clears Current. Current records
 * which curve won under max and min and is null under the other functions. When the name of a
 * selected curve changes, the mix rewrites its own config so that the stored id carries the new
 * name.
 */
using FanControl.Domain.Interfaces;
using FanControl.Domain.Utilities;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System;
using System.Linq;

namespace FanControl.Domain.FanCurves
{
    public class MixFanCurve : ConfigurableBaseFanCurve<IMixFanCurveConfig>, IDisposable, IConfigurableMixFanCurve
    {
        private readonly IFanCurveRepository<IConfiguredFanCurve<IFanCurveConfig>> _fanCurveRepository;
        /// <summary>
        /// Aligned by index with Config.SelectedFanCurves, with a null entry where the repository
        /// had no curve for that id.
        /// </summary>
        private IConfiguredFanCurve<IFanCurveConfig>[] _selectedFanCurves;
        /// <summary>
        /// True when the selection is empty or any id did not resolve; while set, UpdateCommand
        /// returns null without asking any curve.
        /// </summary>
        private bool _missingFanCurves;

        public MixFanCurve(IMixFanCurveConfig config, IFanCurveRepository<IConfiguredFanCurve<IFanCurveConfig>> fanCurveRepository) : base(config)
        {
            _fanCurveRepository = fanCurveRepository;
            fanCurveRepository.AvailableEntitiesChanged += UpdateSelectedFanCurves;
            OnUpdateConfig(config);
        }

        protected override void OnUpdateConfig(IMixFanCurveConfig config)
        {
            UpdateSelectedFanCurves();
            base.OnUpdateConfig(config);
        }

        public IFanCurveId? Current { get; private set; }

        public void Dispose()
        {
            _fanCurveRepository.AvailableEntitiesChanged -= UpdateSelectedFanCurves;

            if (_selectedFanCurves != null)
            {
                foreach (IConfiguredFanCurve<IFanCurveConfig>? fc in _selectedFanCurves)
                {
                    if (fc is not null)
                    {
                        fc.ConfigChanged -= SelectedFanCurve_ConfigChanged;
                    }
                }
            }
        }

        protected override float? UpdateCommand(float? previousCommand)
        {
            if (_missingFanCurves)
            {
                Current = null;
                return null;
            }
            // Index 0 exists here because an empty selection sets _missingFanCurves; the first
            // curve's command mode picks the upper limit used as the start value for Min and for
            // clamping.
            var cm = _selectedFanCurves[0].CommandMode;
            var minSpeed = 0f;
            var maxSpeed = cm == CommandMode.RPM ? Constants.MAXIMUM_COMMAND_RPM : Constants.MAXIMUM_COMMAND_PERCENT;

            switch (Config.SelectedMixFunction)
            {
                case MixFunction.Max:
                    // Starts at 0, so a command is taken only if it is at least 0. A null command
                    // fails the lifted comparison and is skipped. On a tie the later curve wins:
                    // commands 40, null, 40 return 40, with Current set to the third curve.
                    float maxCommand = minSpeed;
                    bool anyCurveDefined = false;

                    foreach (IFanCurveCommand c in _selectedFanCurves)
                    {
                        float? speed = c.GetCommand();
                        if (speed >= maxCommand)
                        {
                            maxCommand = (float)speed;
                            Current = c;
                            anyCurveDefined = true;
                        }
                    }
                    if (!anyCurveDefined)
                    {
                        return null;
                    }
                    else
                    {
                        return maxCommand;
                    }

                case MixFunction.Min:
                    // Starts at the upper limit, so only commands at or below that limit can be
                    // chosen; a null command fails the comparison and is skipped.
                    float minCommand = maxSpeed;
                    bool anyMinCurveDefined = false;

                    foreach (IFanCurveCommand c in _selectedFanCurves)
                    {
                        float? speed = c.GetCommand();
                        if (speed <= minCommand)
                        {
                            minCommand = (float)speed!;
                            Current = c;
                            anyMinCurveDefined = true;
                        }
                    }
                    if (!anyMinCurveDefined)
                    {
                        return null;
                    }
                    else
                    {
                        return minCommand;
                    }

                case MixFunction.Sum:
                    Current = null;
                    // Null commands are skipped; for example 30 + null + 50 gives 80, and the
                    // total is then clamped to the range from 0 to the upper limit.
                    float sumCommand = 0;
                    bool anySumCurveDefined = false;
                    foreach (var c in _selectedFanCurves)
                    {
                        float? speed = c.GetCommand();
                        if (speed is not null)
                        {
                            anySumCurveDefined = true;
                            sumCommand += (float)speed;
                        }
                    }

                    if (!anySumCurveDefined)
                    {
                        return null;
                    }
                    else
                    {
                        return sumCommand.Clamp(minSpeed, maxSpeed);
                    }

                case MixFunction.Average:
                    Current = null;
                    // LINQ Average over nullable values ignores nulls, so 30, null and 60 average
                    // to 45.
                    return _selectedFanCurves.Average((fc) => fc.GetCommand()).Clamp(minSpeed, maxSpeed);

                case MixFunction.Subtract:
                    Current = null;
                    // The first curve is known to exist and be non-null here because
                    // _missingFanCurves is false.
                    float? firstCommand = _selectedFanCurves.FirstOrDefault()!.GetCommand();
                    // LINQ Sum over nullable floats skips nulls and yields 0 for no items. For
                    // example, 80 minus 30 with a null third curve gives 50, and a single selected
                    // curve gives its own command.
                    float? negatedRestSum = _selectedFanCurves.Skip(1).Sum((fc) =>
                    {
                        float? speed = fc.GetCommand();
                        if (speed is null)
                        {
                            return null;
                        }
                        else
                        {
                            return -((float)speed);
                        }
                    });

                    if (firstCommand != null && negatedRestSum != null)
                    {
                        return (float)firstCommand + (float)negatedRestSum;
                    }
                    else
                    {
                        return null;
                    }

                default:
                    throw new System.NotSupportedException();
            }
        }

        private void UpdateSelectedFanCurves()
        {
            // Unsubscribe previous components
            if (_selectedFanCurves != null)
            {
                foreach (IConfiguredFanCurve<IFanCurveConfig>? fc in _selectedFanCurves)
                {
                    if (fc is not null)
                    {
                        fc.ConfigChanged -= SelectedFanCurve_ConfigChanged;
                    }
                }
            }
            // Select keeps the configured order, and a null id list gives an empty array, which
            // then counts as missing.
            _selectedFanCurves = Config.SelectedFanCurves?.Select(_fanCurveRepository.Get).ToArray() ?? Array.Empty<IConfiguredFanCurve<IFanCurveConfig>>();

            _missingFanCurves = !_selectedFanCurves.Any() || _selectedFanCurves.Any(x => x == null);

            // Subscribe new components
            foreach (IConfiguredFanCurve<IFanCurveConfig>? fc in _selectedFanCurves)
            {
                if (fc is not null)
                {
                    fc.ConfigChanged += SelectedFanCurve_ConfigChanged;
                }
            }
        }

        private void SelectedFanCurve_ConfigChanged()
        {
            // Walks the configured ids together with their index into _selectedFanCurves and stops
            // after the first rewrite, since that rewrite replaces the config being enumerated.
            foreach ((IFanCurveId? fc, int i) in Config.SelectedFanCurves.Select((fc, i) => (fc, i)))
            {
                var selected = _selectedFanCurves[i];
                // Changed fan curve names
                if (selected is not null && selected.Name != fc.Name)
                {
                    UpdateConfig(new SerializableMixFanCurve(Config)
                    {
                        SelectedFanCurves = Config.SelectedFanCurves.Select((curve, index) => index == i ? selected : curve).ToArray()
                    });
                    break;
                }
            }
        }
    }
}
