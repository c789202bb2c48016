/*
 * Relays every add, remove, replace or reset of a shared fan curve collection as a parameterless
 * AvailableFanCurveChanged event, until Dispose detaches the handler.
 */
using FanControl.Domain;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FanControl.ViewModels.Utilities
{
	internal class FanCurveRepository : IFanCurveRepository, IDisposable
	{
		private ObservableCollection<IFanCurveViewModel> _fanCurves;
		public FanCurveRepository(ObservableCollection<IFanCurveViewModel> fanCurves)
		{
			_fanCurves = fanCurves;
			_fanCurves.CollectionChanged += FanCurves_CollectionChanged;
		}

		private void FanCurves_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			AvailableFanCurveChanged?.Invoke();
		}

		public event Action? AvailableFanCurveChanged;

		public void Dispose()
		{
			_fanCurves.CollectionChanged -= FanCurves_CollectionChanged;
		}

		public IEnumerable<IFanCurveId> GetAll()
		{
			// Returns the live collection itself, so enumerating it later reflects curves added
			// after this call.
			return _fanCurves;
		}
	}
}
