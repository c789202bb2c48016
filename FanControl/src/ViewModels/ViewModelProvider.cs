/*
 * Maps a configurable fan curve to a matching view model by its runtime type.
 */
using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    public class ViewModelProvider
    {
        public ViewModelProvider(IFanControlEngine engine)
        {
        }

        public IFanCurveViewModel Get(IReadOnlyConfigurableFanCurve<IFanCurveConfig> configurableFanCurve)
        {
            switch (configurableFanCurve)
            {
                // Only flat fan curve configs are matched; any other kind falls through to
                // NotImplementedException.
                case IConfigurableFanCurve<IFlatFanCurveConfig> c: return new FlatFanCurveViewModel2(c);
            }
            throw new System.NotImplementedException();
        }
    }
}
