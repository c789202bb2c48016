/*
 * Collects the names of providers that opened and of those that failed during initialization. The
 * constructor hands out the only writers as delegates, and readers see read-only views.
 */
using System.Collections.Generic;

namespace FanControl.Domain
{
    public class InitializationResult
    {
        private readonly List<string> failedProviders;
        private readonly List<string> openedProviders;

        public InitializationResult(out System.Action<string> addOpened, out System.Action<string> addFailed)
        {
            failedProviders = new List<string>();
            openedProviders = new List<string>();
            addOpened = openedProviders.Add;
            addFailed = failedProviders.Add;
        }

        public IReadOnlyList<string> FailedProviders => failedProviders;
        public IReadOnlyList<string> OpenedProviders => openedProviders;
    }
}
