/*
 * Holds the NvAPIWrapper library state shared by the provider and its sensors. Initialize sets
 * Opened or Failed, Unload sets Closed, and the handlers record failures. IsAvailable probes the
 * library once by initializing and unloading it, then caches the result for the life of the
 * instance. HandleNVIDIAApiException treats GPUNotPowered as recoverable and returns true without
 * touching the state. Every other exception sets Failed and keeps the exception.
 */
using System;
using NvAPIWrapper;
using NvAPIWrapper.Native.Exceptions;
using NvAPIWrapper.Native.General;

namespace FanControl.Domain.BackendProviders.NVApiWrapper
{
    public class NvAPIWrapperStateController
    {
        /// <summary>
        /// Null until the first probe; after that the cached answer is returned even if drivers
        /// change.
        /// </summary>
        private bool? _isAvailable;

        public NvAPIWrapperState State { get; private set; }
        public Exception Exception { get; private set; }

        public void Initialize()
        {
            try
            {
                NVIDIA.Initialize();
                State = NvAPIWrapperState.Opened;
            }
            catch (Exception)
            {
                State = NvAPIWrapperState.Failed;
                throw;
            }
        }

        public void Unload()
        {
            // Clears the stored failure so the next Open does not carry it over.
            Exception = null;
            NVIDIA.Unload();
            State = NvAPIWrapperState.Closed;
        }

        public bool IsAvailable()
        {
            if (_isAvailable.HasValue)
            {
                return _isAvailable.Value;
            }

            try
            {
                NVIDIA.Initialize();
                NVIDIA.Unload();
                _isAvailable = true;
                return true;
            }
            catch
            {
                _isAvailable = false;
                return false;
            }
        }

        public bool HandleNVIDIAApiException(NVIDIAApiException exception)
        {
            if (HandleNvidiaException(exception))
            {
                return true;
            }

            HandleException(exception);
            return false;
        }

        public void HandleException(Exception exception)
        {
            State = NvAPIWrapperState.Failed;
            Exception = exception;
        }
        private static bool HandleNvidiaException(NVIDIAApiException exception)
        {
            if (exception.Status == Status.GPUNotPowered)
            {
                return true;
            }

            return false;
        }
    }
}
